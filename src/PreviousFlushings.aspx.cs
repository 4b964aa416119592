/*
 * Shows the collection history for the tank whose number is held in session, and the full details
 * of one selected collection. Every query is built as SQL text, signed with an MD5 hash of the
 * text plus a shared secret, and sent to either a web service or a substitute service, chosen by
 * an app setting. On first load the dropdowns are filled, the list is rendered, and the newest
 * collection is selected and copied into the form. Later clicks in the list use ASP.NET client
 * callbacks. Each callback returns the rebuilt list plus the selected record's fields.
 * Session["tank_seq_no"] must be present, and Session["collect_seq_no"] tracks which record is
 * selected.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Configuration;

/// <summary>
/// Implements ICallbackEventHandler so client script can fetch another collection without a full
/// postback, and IRequiresSessionState because every query depends on session values.
/// </summary>
public class PreviousFlushings : System.Web.UI.Page, System.Web.UI.ICallbackEventHandler, System.Web.SessionState.IRequiresSessionState
{
    /// <summary>
    /// Receives the generated HTML rows of the collection list, or a no-collections message when
    /// the tank has none.
    /// </summary>
    protected System.Web.UI.HtmlControls.HtmlGenericControl div_flushings;
    protected TextBox TextBox_FlushDate;
    protected TextBox TextBox_FlushTime;
    protected DropDownList DropDownList_FlushCarType;
    protected DropDownList DropDownList_FlushCollectType;
    protected TextBox TextBox_FlushVolume;
    protected TextBox TextBox_FlushFloatingSludge;
    protected TextBox TextBox_FlushVolumeFilledUp;
    protected TextBox TextBox_FlushBottomSludge;
    protected DropDownList DropDownList_FlushFillDegree;
    protected DropDownList DropDownList_FlushDumpId;
    protected System.Web.UI.HtmlControls.HtmlInputButton Button_Print;
    protected TextBox TextBox_FlushComments;
    protected TextBox TextBox_FlushOrderDate;
    protected CheckBox CheckBox_Condition;
    protected DropDownList DropDownList_ConditionAccessRoad;
    protected TextBox TextBox_ConditionAccessRoadComments;
    protected DropDownList DropDownList_ConditionInlet;
    protected TextBox TextBox_ConditionInletComments;
    protected DropDownList DropDownList_ConditionClog;
    protected TextBox TextBox_ConditionClogComments;
    protected DropDownList DropDownList_ConditionTTube;
    protected TextBox TextBox_ConditionTTubeComments;
    protected DropDownList DropDownList_ConditionChambre;
    protected TextBox TextBox_ConditionChambreComments;
    protected DropDownList DropDownList_ConditionCover;
    protected TextBox TextBox_ConditionCoverComments;
    protected DropDownList DropDownList_ConditionImpededAccess;
    protected TextBox TextBox_ConditionImpededAccessComments;
    protected DropDownList DropDownList_ConditionBottom;
    protected TextBox TextBox_ConditionBottomComments;
    protected System.Web.UI.HtmlControls.HtmlForm form1;

    #region Inleded - sql

    /// <summary>
    /// Lets only an integer into the SQL text: "42" stays "42", "-3" stays "-3", " 7" becomes "7"
    /// because TryParse allows surrounding whitespace, and "4a" or an empty string becomes NULL.
    /// Under standard SQL null semantics an equality test against NULL matches no rows.
    /// </summary>
    private static string SqlNumber(string value)
    {
        long number;
        return long.TryParse(value, out number) ? number.ToString() : "NULL";
    }

    /// <summary>
    /// Column order here gives the indices used by CreateRecord_Flushing. The CASE turns the stored
    /// type codes 0–3 into display labels, and style 105 formats the date as dd-mm-yyyy. Sorting
    /// newest first makes row 0 the latest collection, which SetFlushings selects by default.
    /// </summary>
    private string Sql_Select_opc_collect_firm_Records(string tank_seq_no)
    {
        return "SELECT " +
                "c.collect_seq_no, " +
                "CONVERT(VARCHAR(10), c.last_collect , 105), " +
                "c.last_collect_time, " +
                "(" +
                    "CASE c.collect_type " +
                    "WHEN '0' THEN 'Forgæves kørsel' " +
                    "WHEN '1' THEN 'Ordinær' " +
                    "WHEN '2' THEN 'Ekstraordinær' " +
                    "WHEN '3' THEN 'Hasteudkald' " +
                    "END" +
                ") collect_type, " +
                "c.floating_sludge, " +
                "c.bottom_sludge, " +
                "c.volume_collected, " +
                "c.comments " +
            "FROM opc_collect_firm c " +
            "WHERE c.tank_seq_no = " + SqlNumber(tank_seq_no) + " " +
            "ORDER BY c.last_collect desc, c.last_collect_time desc";
    }

    /// <summary>
    /// The 29 columns, in this order, are indices 0–28 read by SetFlushings and sent in the same
    /// order by GetPreviousFlushing. The extra tank_seq_no filter means an id belonging to another
    /// tank returns no rows.
    /// </summary>
    private string Sql_Select_opc_collect_firm_Record(string collect_seq_no)
    {
        return "SELECT " +
                "CONVERT(VARCHAR(10), last_collect , 105), " +
                "last_collect_time, " +
                "cartype, " +
                "collect_type, " +
                "floating_sludge, " +
                "bottom_sludge, " +
                "volume_collected, " +
                "volume_filled_up, " +
                "fill_degree, " +
                "dump_id, " +
                "comments, " +
                "CONVERT(VARCHAR(10), date_order , 105), " +
                "tank_evaluated, " +
                "problem_access, " +
                "problem_inlet, " +
                "drain_clog, " +
                "t_tube_mis, " +
                "problem_chambre, " +
                "heavy_cover, " +
                "impeded_access, " +
                "problem_bottom, " +
                "problem_access_com, " +
                "inlet_comments, " +
                "drain_clog_com, " +
                "t_tube_mis_com, " +
                "chambre_comments, " +
                "heavy_cover_com, " +
                "impeded_access_com, " +
                "bottom_comments " +
            "FROM opc_collect_firm " +
            "WHERE collect_seq_no = " + SqlNumber(collect_seq_no) + " AND tank_seq_no = " + SqlNumber(Session["tank_seq_no"].ToString());
    }

    #endregion

    /// <summary>
    /// Both proxies are created with every page instance, although only the one chosen by
    /// useWsSubstitude is called.
    /// </summary>
    private WebReference.Service_GeoEnvironWse webService = new WebReference.Service_GeoEnvironWse();
    private WsGESubstitute.Service_Substitute wsSubstitute = new WsGESubstitute.Service_Substitute();
    /// <summary>
    /// Set in Page_Load, which runs before any query, including those made during a callback.
    /// </summary>
    private bool useWsSubstitude;

    /// <summary>
    /// Alternating row classes: row i gets record1 when i is even and record2 when i is odd.
    /// </summary>
    private string[] cssClass = new string[] { "record1", "record2" };

    protected string _callbackstr;
    /// <summary>
    /// Appended to every SQL string before hashing, so the hash depends on both the query and this
    /// value.
    /// </summary>
    private static string secret = "YOUR_SHARED_SECRET";
    /// <summary>
    /// Filled by RaiseCallbackEvent and read by GetCallbackResult. ASP.NET calls them in that order
    /// on the same page instance.
    /// </summary>
    protected string _eventArgument = "";

    #region ICallbackEventHandler Members

    void System.Web.UI.ICallbackEventHandler.RaiseCallbackEvent(string eventArgument)
    {
        _eventArgument = eventArgument;
    }

    /// <summary>
    /// Dispatches on a command prefix in the callback argument. An unknown prefix returns the error
    /// text instead of data.
    /// </summary>
    string System.Web.UI.ICallbackEventHandler.GetCallbackResult()
    {
        string result = "Error in callback";

        if (_eventArgument.StartsWith("GetCallBackTest:"))
            return GetCallBackTest();

        if (_eventArgument.StartsWith("GetPreviousFlushing:"))
            return GetPreviousFlushing(_eventArgument.Substring("GetPreviousFlushing:".Length));

        return result;
    }

    #endregion

    private string GetCallBackTest()
    {
        return "Succes";
    }

    /// <summary>
    /// Returns the list HTML followed by one tab-prefixed value per detail column. Splitting on
    /// tabs gives the list as part 0 and columns 0–28 as parts 1–29.
    /// </summary>
    private string GetPreviousFlushing(string collect_seq_no)
    {
        string sqlRecord = Sql_Select_opc_collect_firm_Record(collect_seq_no);
        // Changes the selection only if the id exists for this tank. Otherwise the previous
        // collect_seq_no stays and its details are returned again.
        if (GetDataFromService(sqlRecord, GetMd5Hash(sqlRecord)).Tables[0].Rows.Count > 0)
            Session["collect_seq_no"] = collect_seq_no;

        #region Inleded - Flushings

        // The list is rebuilt after the selection is updated, so the recordMark highlight moves to
        // the clicked row.
        string sql = Sql_Select_opc_collect_firm_Records(Session["tank_seq_no"].ToString());
        DataSet ds = GetDataFromService(sql, GetMd5Hash(sql));
        System.Text.StringBuilder sb = new System.Text.StringBuilder();

        for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
        {
            object[] parms = ds.Tables[0].Rows[i].ItemArray;
            sb.Append(CreateRecord_Flushing(parms, cssClass[i % 2]));
        }
        #endregion

        #region Header

        // Reads the session value rather than the argument, so a rejected id still yields the
        // currently selected record.
        sql = Sql_Select_opc_collect_firm_Record(Session["collect_seq_no"].ToString());
        ds = GetDataFromService(sql, GetMd5Hash(sql));
        object[] parms_flushings_Header = ds.Tables[0].Rows[0].ItemArray;

        for (int i = 0; i < parms_flushings_Header.Length; i++)
            sb.Append("\t" + parms_flushings_Header[i].ToString());

        #endregion

        return sb.ToString();
    }

    /// <summary>
    /// Hashes the ASCII bytes of the query plus the secret and returns the 16-byte digest as 32
    /// lowercase hex characters. Characters outside ASCII are encoded as '?' before hashing.
    /// </summary>
    private static string GetMd5Hash(string input)
    {
        // Create a new instance of the MD5CryptoServiceProvider object.
        System.Security.Cryptography.MD5 md5Hasher = System.Security.Cryptography.MD5.Create();

        // Convert the input string to a byte array and compute the hash.
        byte[] data = md5Hasher.ComputeHash(System.Text.Encoding.ASCII.GetBytes(input + secret));
        md5Hasher.Dispose();

        // Create a new Stringbuilder to collect the bytes
        // and create a string.
        System.Text.StringBuilder sBuilder = new System.Text.StringBuilder();

        // Loop through each byte of the hashed data 
        // and format each one as a hexadecimal string.
        for (int i = 0; i < data.Length; i++)
            sBuilder.Append(data[i].ToString("x2"));

        // Return the hexadecimal string.
        return sBuilder.ToString();
    }

    /// <summary>
    /// Every read goes through here. On any exception, a normal request is redirected to the
    /// unavailable page; Response.Redirect ends the response, so the throw is reached only during a
    /// callback.
    /// </summary>
    private DataSet GetDataFromService(string sql, string hash)
    {
        try
        {
            if (useWsSubstitude)
                return wsSubstitute.Get(sql, hash);
            else
                return webService.Get(sql, hash);
        }
        catch
        {
            if (!this.IsCallback)
                Response.Redirect("~/ServiceNotAvailable.aspx");
            // During a callback this exception's message is passed to the client error handler
            // named in Page_Load (OnError).
            throw new System.ArgumentException("Servicen er ikke tilgængelig i øjeblikket.\nPrøv venligst igen senere.");
        }
    }

    /// <summary>
    /// Write counterpart of GetDataFromService: returns the integer from Set and handles failures
    /// the same way.
    /// </summary>
    private int SetDataToService(string sql, string hash)
    {
        try
        {
            if (useWsSubstitude)
                return wsSubstitute.Set(sql, hash);
            else
                return webService.Set(sql, hash);
        }
        catch
        {
            if (!this.IsCallback)
                Response.Redirect("~/ServiceNotAvailable.aspx");
            throw new System.ArgumentException("Servicen er ikke tilgængelig i øjeblikket.\nPrøv venligst igen senere.");
        }
    }

    /// <summary>
    /// Each item's value must match the code stored in the database, because SetFlushings assigns
    /// stored values to SelectedValue. Some lists use n/j codes and others use 9 for the OK state,
    /// so the codes are not interchangeable between lists.
    /// </summary>
    private void SetConditionElements()
    {
        DropDownList_ConditionAccessRoad.Items.Add(new ListItem("I orden", "n"));
        DropDownList_ConditionAccessRoad.Items.Add(new ListItem("Ikke i orden", "j"));

        DropDownList_ConditionInlet.Items.Add(new ListItem("I orden", "9"));
        DropDownList_ConditionInlet.Items.Add(new ListItem("Defekt", "1"));
        DropDownList_ConditionInlet.Items.Add(new ListItem("Tilstoppet", "2"));
        DropDownList_ConditionInlet.Items.Add(new ListItem("Ikke fritlagt", "3"));

        DropDownList_ConditionClog.Items.Add(new ListItem("I orden", "n"));
        DropDownList_ConditionClog.Items.Add(new ListItem("Defekt", "j"));
        DropDownList_ConditionClog.Items.Add(new ListItem("Tilstoppet", "t"));
        DropDownList_ConditionClog.Items.Add(new ListItem("Ikke fritlagt", "s"));
        DropDownList_ConditionClog.Items.Add(new ListItem("Vand retur", "r"));

        DropDownList_ConditionTTube.Items.Add(new ListItem("I orden", "n"));
        DropDownList_ConditionTTube.Items.Add(new ListItem("Defekt", "j"));
        DropDownList_ConditionTTube.Items.Add(new ListItem("Mangler", "m"));

        DropDownList_ConditionChambre.Items.Add(new ListItem("I orden", "9"));
        DropDownList_ConditionChambre.Items.Add(new ListItem("Defekt", "1"));
        DropDownList_ConditionChambre.Items.Add(new ListItem("Skillevægge mangler", "2"));

        DropDownList_ConditionCover.Items.Add(new ListItem("I orden", "n"));
        DropDownList_ConditionCover.Items.Add(new ListItem("Ikke i orden", "j"));
        DropDownList_ConditionCover.Items.Add(new ListItem("For tungt", "h"));

        DropDownList_ConditionImpededAccess.Items.Add(new ListItem("I orden", "n"));
        DropDownList_ConditionImpededAccess.Items.Add(new ListItem("Ikke i orden", "j"));

        DropDownList_ConditionBottom.Items.Add(new ListItem("I orden", "9"));
        DropDownList_ConditionBottom.Items.Add(new ListItem("Bund utæt", "1"));
        DropDownList_ConditionBottom.Items.Add(new ListItem("Sider utætte", "2"));
    }

    /// <summary>
    /// The blank first item has an empty value, which matches an empty stored car type.
    /// </summary>
    private void SetCarType()
    {
        DropDownList_FlushCarType.Items.Add(new ListItem("", ""));
        DropDownList_FlushCarType.Items.Add(new ListItem("Lille bil", "1"));
        DropDownList_FlushCarType.Items.Add(new ListItem("Stor bil", "2"));
        DropDownList_FlushCarType.Items.Add(new ListItem("Traktor", "3"));
        DropDownList_FlushCarType.Items.Add(new ListItem("KSA-bil", "4"));
    }

    /// <summary>
    /// Uses the same codes 0–3 as the CASE in the list query. The empty item allows an empty stored
    /// value.
    /// </summary>
    private void SetCollectType()
    {
        DropDownList_FlushCollectType.Items.Add(new ListItem("", ""));
        DropDownList_FlushCollectType.Items.Add(new ListItem("Ordinær", "1"));
        DropDownList_FlushCollectType.Items.Add(new ListItem("Ekstraordinær", "2"));
        DropDownList_FlushCollectType.Items.Add(new ListItem("Hasteudkald", "3"));
        DropDownList_FlushCollectType.Items.Add(new ListItem("Forgæves kør.", "0"));
    }

    /// <summary>
    /// The blank item carries value 4 rather than an empty string, so a stored 4 is shown as blank.
    /// </summary>
    private void SetFillDegree()
    {
        DropDownList_FlushFillDegree.Items.Add(new ListItem("", "4"));
        DropDownList_FlushFillDegree.Items.Add(new ListItem("Hel fuld", "3"));
        DropDownList_FlushFillDegree.Items.Add(new ListItem("< 1/2", "1"));
        DropDownList_FlushFillDegree.Items.Add(new ListItem("3/4", "2"));
    }

    /// <summary>
    /// The LEFT OUTER JOIN keeps dumps that have no address. Their names come back as DBNull, and
    /// ToString turns that into empty item text.
    /// </summary>
    private void SetDump()
    {
        string sql = "SELECT o.dump_id, a.address_name " +
                        "FROM opc_dump o " +
                        "LEFT OUTER JOIN addresses a ON a.address_seq_no = o.address_seq_no " +
                        "ORDER BY a.address_name";

        DataSet ds = GetDataFromService(sql, GetMd5Hash(sql));

        DropDownList_FlushDumpId.Items.Add(new ListItem("", ""));

        for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
        {
            object[] parms = ds.Tables[0].Rows[i].ItemArray;
            // Column 1 (address name) is the visible text and column 0 (dump_id) the value matched
            // against the stored dump_id.
            DropDownList_FlushDumpId.Items.Add(new ListItem(parms[1].ToString(), parms[0].ToString()));
        }
    }

    /// <summary>
    /// Turns every empty value into a non-breaking space so an empty cell div still takes up space
    /// in the row.
    /// </summary>
    private void FillEmptyCells(ref object[] parms)
    {
        for (int i = 0; i < parms.Length; i++)
        {
            if (parms[i].ToString().Length == 0)
                parms[i] = "&nbsp;";
        }
    }

    #region Inleded - create records

    /// <summary>
    /// Builds one clickable list row from a list-query row: index 0 is the id passed to the client
    /// GetPreviousFlushing, and indices 1–7 fill the seven cells.
    /// </summary>
    private string CreateRecord_Flushing(object[] parms, string cssClass)
    {
        // Encoding runs before FillEmptyCells, so the inserted &nbsp; reaches the browser as an
        // entity and is not escaped.
        for (int i = 0; i < parms.Length; i++)
            parms[i] = System.Web.HttpUtility.HtmlEncode(parms[i].ToString());

        FillEmptyCells(ref parms);

        // The selected row gets recordMark in place of its alternating class. Because the mouseout
        // handler receives this value too, hovering off restores the highlight.
        if (Session["collect_seq_no"].ToString().Equals(parms[0].ToString()))
            cssClass = "recordMark";

        return "<div class=\"" + cssClass + "\" style=\"cursor:pointer;\" onmouseover=\"OnMouseOver(this)\" " +
            "onmouseout=\"OnMouseOut(this, '" + cssClass + "')\" " +
            "onclick=\"GetPreviousFlushing(" + parms[0].ToString() + ")\">" +
            "<div class=\"recordCell\" style=\"width:72px;\">" + parms[1].ToString() + "</div>" +
            "<div class=\"recordCell\" style=\"width:40px;\">" + parms[2].ToString() + "</div>" +
            "<div class=\"recordCell\" style=\"width:120px;\">" + parms[3].ToString() + "</div>" +
            "<div class=\"recordCell\" style=\"width:66px;text-align:right;\">" + parms[4].ToString() + "</div>" +
            "<div class=\"recordCell\" style=\"width:66px;text-align:right;\">" + parms[5].ToString() + "</div>" +
            "<div class=\"recordCell\" style=\"width:66px;text-align:right;\">" + parms[6].ToString() + "</div>" +
            "<div class=\"recordCell\" style=\"width:356px;padding-left:10px;\">" + parms[7].ToString() + "</div>" +
            "<br style=\"clear:both;\" />" +
            "</div>";
    }

    #endregion

    /// <summary>
    /// Runs only on first load, after the dropdowns are filled, because it assigns SelectedValue on
    /// them.
    /// </summary>
    private void SetFlushings()
    {
        string sql = Sql_Select_opc_collect_firm_Records(Session["tank_seq_no"].ToString());
        DataSet ds = GetDataFromService(sql, GetMd5Hash(sql));

        System.Text.StringBuilder sb = new System.Text.StringBuilder();

        // With no rows the Print button keeps its initial style and no record is selected.
        if (ds.Tables[0].Rows.Count > 0)
        {
            Button_Print.Attributes.Add("style", "display:block;");

            // Selects the newest collection (row 0 of the descending sort) as the initial
            // selection.
            Session["collect_seq_no"] = ds.Tables[0].Rows[0].ItemArray[0].ToString();

            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                object[] parms = ds.Tables[0].Rows[i].ItemArray;
                sb.Append(CreateRecord_Flushing(parms, cssClass[i % 2]));
            }

            div_flushings.InnerHtml = sb.ToString();

            #region Inleded - Header

            // Field assignments below follow the column order of
            // Sql_Select_opc_collect_firm_Record: 0–11 are collection data, 12 is the evaluated
            // flag, 13–20 are condition codes, and 21–28 are their comments.
            sql = Sql_Select_opc_collect_firm_Record(Session["collect_seq_no"].ToString());
            ds = GetDataFromService(sql, GetMd5Hash(sql));
            object[] parms_flushings_Header = ds.Tables[0].Rows[0].ItemArray;

            TextBox_FlushDate.Text = parms_flushings_Header[0].ToString();
            TextBox_FlushTime.Text = parms_flushings_Header[1].ToString();
            DropDownList_FlushCarType.SelectedValue = parms_flushings_Header[2].ToString();
            DropDownList_FlushCollectType.SelectedValue = parms_flushings_Header[3].ToString();

            TextBox_FlushFloatingSludge.Text = parms_flushings_Header[4].ToString();
            TextBox_FlushBottomSludge.Text = parms_flushings_Header[5].ToString();
            TextBox_FlushVolume.Text = parms_flushings_Header[6].ToString();
            TextBox_FlushVolumeFilledUp.Text = parms_flushings_Header[7].ToString();

            DropDownList_FlushFillDegree.SelectedValue = parms_flushings_Header[8].ToString();
            DropDownList_FlushDumpId.SelectedValue = parms_flushings_Header[9].ToString();

            TextBox_FlushComments.Text = parms_flushings_Header[10].ToString();
            TextBox_FlushOrderDate.Text = parms_flushings_Header[11].ToString();

            // Only the value "1" ticks the box. Any other value leaves the checkbox in its initial
            // state.
            if (parms_flushings_Header[12].ToString().Equals("1"))
                CheckBox_Condition.Checked = true;

            // Each stored code must be one of the values added in SetConditionElements; assigning
            // a SelectedValue not present in Items throws.
            DropDownList_ConditionAccessRoad.SelectedValue = parms_flushings_Header[13].ToString();
            DropDownList_ConditionInlet.SelectedValue = parms_flushings_Header[14].ToString();
            DropDownList_ConditionClog.SelectedValue = parms_flushings_Header[15].ToString();
            DropDownList_ConditionTTube.SelectedValue = parms_flushings_Header[16].ToString();
            DropDownList_ConditionChambre.SelectedValue = parms_flushings_Header[17].ToString();
            DropDownList_ConditionCover.SelectedValue = parms_flushings_Header[18].ToString();
            DropDownList_ConditionImpededAccess.SelectedValue = parms_flushings_Header[19].ToString();
            DropDownList_ConditionBottom.SelectedValue = parms_flushings_Header[20].ToString();

            TextBox_ConditionAccessRoadComments.Text = parms_flushings_Header[21].ToString();
            TextBox_ConditionInletComments.Text = parms_flushings_Header[22].ToString();
            TextBox_ConditionClogComments.Text = parms_flushings_Header[23].ToString();
            TextBox_ConditionTTubeComments.Text = parms_flushings_Header[24].ToString();
            TextBox_ConditionChambreComments.Text = parms_flushings_Header[25].ToString();
            TextBox_ConditionCoverComments.Text = parms_flushings_Header[26].ToString();
            TextBox_ConditionImpededAccessComments.Text = parms_flushings_Header[27].ToString();
            TextBox_ConditionBottomComments.Text = parms_flushings_Header[28].ToString();

            #endregion
        }
        else
        {
            div_flushings.InnerHtml = "Ingen tømninger!";
        }
    }

    /// <summary>
    /// Runs on callbacks too, before RaiseCallbackEvent, so the service choice and the session
    /// check apply to callback queries as well.
    /// </summary>
    protected void Page_Load(object sender, System.EventArgs e)
    {
        // Only the real web service gets the Signing policy. The substitute is used when the
        // setting is exactly "true".
        if (System.Configuration.ConfigurationManager.AppSettings["UseWsSubstitude"] == "true")
            useWsSubstitude = true;       
        else
            webService.SetPolicy("Signing");

        // Script that sends the client's Command value as the callback argument. CallBackHandler
        // gets the result and OnError gets failures, such as the exception thrown in
        // GetDataFromService.
        _callbackstr = Page.ClientScript.GetCallbackEventReference(this, "Command", "CallBackHandler", "context", "OnError", false);

        // Every query filters on this tank number, so without it the user is sent to the login
        // page.
        if (Session["tank_seq_no"] == null)
        {
            Response.Redirect("~/Login.aspx");
            return;
        }

        // Lists and the default selection are built only on the first GET. Postbacks and callbacks
        // skip this, and callbacks return their data through GetCallbackResult.
        if (!IsPostBack && !IsCallback)
        {
            SetCarType();
            SetCollectType();
            SetFillDegree();
            SetDump();
            SetConditionElements();

            // Must follow the dropdown fillers, since it selects stored values in those lists.
            SetFlushings();
        }
    }
}
