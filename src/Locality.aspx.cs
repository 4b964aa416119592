/*
 * Serves a page for finding a site by address and showing its contact details, tanks, routes and
 * notes, mostly through client callbacks rather than postbacks. Page_Load picks the data service
 * and, on the first plain request, fills the page's lists. After that, RaiseCallbackEvent stores
 * the callback argument and GetCallbackResult dispatches on its prefix. Every read or write builds
 * a SQL string, signs it with an MD5 hex of the SQL plus a shared secret, and sends both to the
 * chosen service. The selected site number lives in Session["site_seq_no"]: GetSpecificAddress
 * sets it, and GetOnLoad and the save handlers read it, so a site must be chosen before saving.
 * Results return as tab-separated text, with some fields holding prebuilt HTML rows.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Text;
using System.Security.Cryptography;
using System.Configuration;
using System.IO;

public partial class Locality : System.Web.UI.Page, ICallbackEventHandler
{
    /// <summary>
    /// Main remote service; Page_Load sets its "Signing" policy unless the substitute service is
    /// configured.
    /// </summary>
    private WebReference.Service_GeoEnvironWse webService = new WebReference.Service_GeoEnvironWse();
    private WsGESubstitute.Service_Substitute wsSubstitute = new WsGESubstitute.Service_Substitute();
    /// <summary>
    /// False unless Page_Load finds AppSettings "UseWsSubstitude" equal to exactly "true"; every
    /// service wrapper below then routes calls to wsSubstitute instead.
    /// </summary>
    private bool useWsSubstitude = false;
    /// <summary>
    /// Row classes alternated by row index i % 2, so rows 0, 2, 4 get "record1" and rows 1, 3 get
    /// "record2".
    /// </summary>
    private string[] cssClass = { "record1", "record2" };

    // *****************************       CALL BACK       ***************************** //
    protected string _callbackstr;
    /// <summary>
    /// Carries the argument from RaiseCallbackEvent to GetCallbackResult, which ASP.NET calls in
    /// that order within one callback request.
    /// </summary>
    protected string _eventArgument = "";
    /// <summary>
    /// Appended to every SQL text before hashing in GetMd5Hash, so each hash sent to the service
    /// depends on both the statement and this value.
    /// </summary>
    private static string secret = @"YOUR_SHARED_SECRET";

    /// <summary>
    /// Builds the query for one site's nine display columns. The inner joins mean a site needs a
    /// mapsheet row at coor_no 0 for the session's projection type and an opc_status row, or no row
    /// comes back. Owner fields fall back to the site's own name, address and postal town through
    /// COALESCE, and the email receipt flag defaults to '0'. Callers pass a number already
    /// normalised by SqlNumber.
    /// </summary>
    private String Sql_Select_site_Record(string site_seq_no)
    {
        // Requires Session["MapSheetTypeOfProjection"] to be set; calling ToString on a missing
        // session value throws.
        string typeOfProjection = Session["MapSheetTypeOfProjection"].ToString();
        return "SELECT " +
                    "site_address + ', ' + site.postal_codes_id + ' ' + (SELECT postal_codes_name FROM postal_codes WHERE postal_codes_id = site.postal_codes_id), " +
                    "COALESCE(ind.owner_name, site_name), " +
                    "COALESCE(ind.owner_address, site_address), " +
                    "COALESCE(ind.owner_postal_code, (site.postal_codes_id + ' ' + (SELECT postal_codes_name FROM postal_codes WHERE postal_codes_id = site.postal_codes_id))), " +
                    "opc.ref_phone, " +
                    "opc.ref_email, " +
                    "COALESCE(opc.ref_email_receipt, '0'), " +
                    "opc.util_code, " +
                    "opc.comments " + 
               "FROM " +
                    "site JOIN x_site_mapsheet map ON site.site_seq_no = map.site_seq_no AND map.coor_no = 0 JOIN mapsheet maps ON maps.mapsheet_id = map.mapsheet_id AND maps.type_of_projection = '" + typeOfProjection + "' " +
                    "JOIN opc_status opc ON site.site_seq_no = opc.site_seq_no " +
                    "LEFT OUTER JOIN ind_x_site_build xInd ON site.site_seq_no = xInd.site_seq_no " +
                    "LEFT OUTER JOIN ind_building ind ON xInd.building_no_1 = ind.building_no_1 AND xInd.building_no_2 = ind.building_no_2 " +
                "WHERE " +
                    "site.site_seq_no = " + site_seq_no;
    }

    /// <summary>
    /// Only records the argument; the work happens later in GetCallbackResult.
    /// </summary>
    public void RaiseCallbackEvent(string eventArgument)
    {
        _eventArgument = eventArgument;
    }

    public string GetCallbackResult()
    {
        // Returned when the argument matches none of the known prefixes.
        String ret = "Error in callback";

        // Each branch strips its prefix and passes the remainder on, e.g. "GetAddresses:Main"
        // calls GetAddresses("Main"). No prefix here begins another, so the order of the checks
        // does not change which branch runs.
        if (_eventArgument.StartsWith("GetCallBackTest:"))
            return GetCallBackTest();
        if (_eventArgument.StartsWith("GetOnLoad:"))
            return GetOnLoad();
        if (_eventArgument.StartsWith("GetAddresses:"))
            return GetAddresses(_eventArgument.Substring("GetAddresses:".Length));
        if (_eventArgument.StartsWith("GetSpecificAddress:"))
            return GetSpecificAddress(_eventArgument.Substring("GetSpecificAddress:".Length));
        if (_eventArgument.StartsWith("GetSaveContactInfo:"))
            return GetSaveContactInfo(_eventArgument.Substring("GetSaveContactInfo:".Length));
        if (_eventArgument.StartsWith("GetSaveNote:"))
            return GetSaveNote(_eventArgument.Substring("GetSaveNote:".Length));

        return ret;
    }

    private string GetCallBackTest()
    {
        return "Succes";
    }

    /// <summary>
    /// Restores the last selected site from the session, or returns an empty string when none has
    /// been chosen.
    /// </summary>
    private string GetOnLoad()
    {
        if (Session["site_seq_no"] == null)
            return "";
        return GetSpecificAddress(Session["site_seq_no"].ToString());
    }

    /// <summary>
    /// Finds up to 50 sites whose "address, postcode town" text contains the cleaned search text,
    /// within the allowed districts, ordered by postcode and address. The reply is the row count
    /// followed by tab-separated id and label pairs, so two hits give "2\t17\tAddr A\t42\tAddr B".
    /// </summary>
    private string GetAddresses(string searchStr)
    {
        try
        {
            string typeOfProjection = Session["MapSheetTypeOfProjection"].ToString();
 
            // The default filter allows districts with sys_type 'o'. A contractor session instead
            // limits results to districts linked to its address_seq_no, which must then also be
            // present in the session.
            string sqlDistrictCond = "AND stat.district_code IN (SELECT district_code FROM ind_district WHERE sys_type = 'o') ";
            if (Session["Contractor"] != null) {
                sqlDistrictCond = "AND stat.district_code IN (SELECT code FROM ind_district WHERE address_seq_no = " + Session["address_seq_no"].ToString() + ") ";
            }
            

            // Keeps letters, digits, whitespace and punctuation but drops apostrophes and symbol
            // characters such as + or $. For example, "Main St + 3" becomes "Main St  3".
            string s = CleanString(searchStr);
            string sql = "SELECT TOP 50 site.site_seq_no, site.site_address + ', ' + site.postal_codes_id + ' ' + (SELECT postal_codes_name FROM postal_codes WHERE postal_codes_id = site.postal_codes_id) FROM site " +
                         "JOIN x_site_mapsheet map ON map.site_seq_no = site.site_seq_no AND map.coor_no = 0 JOIN mapsheet maps ON maps.mapsheet_id = map.mapsheet_id AND maps.type_of_projection = '" + typeOfProjection + "' " +
                         "JOIN opc_status stat ON stat.site_seq_no = site.site_seq_no " +
                         "WHERE site.site_address + ', ' + site.postal_codes_id + ' ' + (SELECT postal_codes_name FROM postal_codes WHERE postal_codes_id = site.postal_codes_id) like '%" +
                         s + "%' " + sqlDistrictCond + "ORDER BY site.postal_codes_id, site.site_address";

            DataSet ds = GetDataFromService(sql, GetMd5Hash(sql));

            // The count comes first so the client knows how many id and label pairs follow.
            string ret = ds.Tables[0].Rows.Count.ToString();
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                object[] parms = ds.Tables[0].Rows[i].ItemArray;
                ret = ret + "\t" + parms[0] + "\t" + parms[1];
            }

            return ret;
        }
        catch (Exception)
        {
            // Any failure, including a missing session value, becomes an ArgumentException
            // carrying a Danish user message that asks for a reload. The original exception is
            // discarded.
            throw new ArgumentException("Der opstod desværre en fejl!\nPrøv venligst at indlæse siden igen.");
        }
    }

    /// <summary>
    /// Loads everything shown for one site by chaining GetTanks, GetRoutes and GetNotes. Each adds
    /// its part after a tab, giving nine site fields, then tank HTML, route HTML and note HTML.
    /// </summary>
    private string GetSpecificAddress(string site_seq_no)
    {
        // Non-numeric input becomes "NULL". That value is still stored in the session and placed
        // in the WHERE clause, where it matches no row.
        site_seq_no = SqlNumber(site_seq_no);
        // Stored before querying, so later saves target this site even if the query below fails.
        Session["site_seq_no"] = site_seq_no;

        string sql = Sql_Select_site_Record(site_seq_no);

        DataSet ds = GetDataFromService(sql, GetMd5Hash(sql));
        // Assumes the query returned a row; an unknown site or "NULL" leaves the table empty, and
        // this indexing throws.
        object[] parms = ds.Tables[0].Rows[0].ItemArray;

        // site_address + postal_codes_id, COALESCE(ind.owner_name,site_name), COALESCE(ind.owner_address,site_address), COALESCE(ind.owner_postal_code,(site.postal_codes_id + ' ' +  (SELECT postal_codes_name FROM postal_codes WHERE postal_codes_id = site.postal_codes_id))), ref_phone, ref_email, ref_email_receipt, util_code, comments
        // site_address, owner_name, owner_address, owner_postal_code, ref_phone, ref_email, ref_email_receipt, util_code, comments
        string ret =  parms[0] + "\t" +
                      parms[1] + "\t" +
                      parms[2] + "\t" +
                      parms[3] + "\t" +
                      parms[4] + "\t" +
                      parms[5] + "\t" +
                      parms[6] + "\t" +
                      parms[7] + "\t" +
                      parms[8];

        return ret + "\t" + GetTanks(site_seq_no);
    }
    
    /// <summary>
    /// Lists tanks with collect_system 'j', showing the type name, the volume (the collect-system
    /// volume first, then the tank total), and the latest collection date. CONVERT style 105
    /// formats that date as dd-mm-yyyy, and "Aldrig" is used when there is none. Each row becomes
    /// HTML through CreateRecord_Tank.
    /// </summary>
    private string GetTanks(string site_seq_no)
    {
        string sql = "SELECT tank.tank_seq_no, (SELECT opc_tank_type.tank_type_name FROM opc_tank_type WHERE opc_tank_type.tank_type = tank.type_settling_tank), COALESCE(sys.volume, tank.total_vol), " +
                       "COALESCE(CONVERT(VARCHAR(10), (SELECT max(last_collect) FROM opc_collect_firm WHERE opc_collect_firm.tank_seq_no = tank.tank_seq_no) , 105), 'Aldrig') last_collect " +
                     "FROM opc_tank tank "+
                     "JOIN opc_collect_system sys ON sys.tank_seq_no = tank.tank_seq_no " +
                     "WHERE sys.collect_system = 'j' AND tank.site_seq_no = " + site_seq_no;                 

        DataSet ds = GetDataFromService(sql, GetMd5Hash(sql));

        // With no tanks this field stays empty, but the tab and the route part still follow.
        string tanks = "";
        for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
        {
            object[] parms = ds.Tables[0].Rows[i].ItemArray;
            tanks += CreateRecord_Tank(parms, cssClass[i % 2]);
        }

        return tanks + "\t" + GetRoutes(site_seq_no); // Data delimited by Tab ==> \t
    }

    /// <summary>
    /// Lists the routes that contain this site, ordered by start week, end week and name. The
    /// placeholder text "Ingen ruter!" is used when there are none.
    /// </summary>
    private string GetRoutes(string site_seq_no)
    {
        string sql = "SELECT r.route_name, r.week_begin, r.week_end FROM ind_district_route r WHERE r.route_seq_no IN " +
                     "(SELECT e.route_seq_no FROM ind_district_route_element e WHERE e.site_seq_no = " + site_seq_no + ") ORDER BY r.week_begin, r.week_end, r.route_name";

        DataSet ds = GetDataFromService(sql, GetMd5Hash(sql));

        StringBuilder routes = new StringBuilder();

        if (ds.Tables[0].Rows.Count > 0)
        {
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                object[] parms = ds.Tables[0].Rows[i].ItemArray;
                routes.Append(CreateRecord_Route(parms, cssClass[i % 2]));
            }
        }
        else
        {
            routes.Append("Ingen ruter!");
        }

        return routes.ToString() + "\t" + GetNotes(site_seq_no); // Data delimited by Tab ==> \t
    }

    /// <summary>
    /// Newest notes come first, and notes with the same date are ordered by sort_key descending. As
    /// the last part of the chain, it adds no trailing tab.
    /// </summary>
    private string GetNotes(string site_seq_no)
    {
        string sql = "SELECT n.note_date, (SELECT t.note_title FROM note_titles t WHERE t.note_title_seq_no = n.note_title_seq_no), n.note FROM x_site_note n " +
                     "WHERE n.site_seq_no = " + site_seq_no + " ORDER BY n.note_date desc, n.sort_key desc";

        DataSet ds = GetDataFromService(sql, GetMd5Hash(sql));

        StringBuilder notes = new StringBuilder();

        if (ds.Tables[0].Rows.Count > 0)
        {
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                object[] parms = ds.Tables[0].Rows[i].ItemArray;
                notes.Append(CreateRecord_Note(parms, cssClass[i % 2]));
            }
        }
        else
        {
            notes.Append("Ingen noter!");
        }

        return notes.ToString();
    }

    /// <summary>
    /// Expects five tab-separated fields: phone, email, email receipt, utility code and comments.
    /// Fewer fields make the indexing below throw. It updates the opc_status row of the session's
    /// site and stamps the change date and 'WEB'.
    /// </summary>
    private string GetSaveContactInfo(string arguments)
    {
        string[] aArgument = arguments.Split('\t');

        string phone = "NULL";
        string email = "NULL";
        // Unlike the other fields, the receipt flag is always quoted, so an empty value is stored
        // as '' rather than NULL.
        string email_receipt = SqlQuote(aArgument[2]);
        string util_code = "NULL";
        string comments = "NULL";
        // Date only, in yyyy-MM-dd form, taken from the server's local clock.
        string changed = "'" + System.DateTime.Now.ToString("yyyy-MM-dd") + "'";
        string changed_by = "'WEB'";

        // Avoid empty strings
        if (aArgument[0].Length > 0)
            phone = SqlQuote(aArgument[0]);
        if (aArgument[1].Length > 0)
            email = SqlQuote(aArgument[1]);
        if (aArgument[3].Length > 0)
            util_code = SqlQuote(aArgument[3]);
        if (aArgument[4].Length > 0)
            comments = SqlQuote(aArgument[4]);

        // Uses the session's site; with no site selected, the Session lookup is null and ToString
        // throws.
        string sql = "UPDATE opc_status SET " +
                        "ref_phone = " + phone + ", " +
                        "ref_email = " + email + ", " +
                        "ref_email_receipt = " + email_receipt + ", " +
                        "util_code = " + util_code + ", " +
                        "comments = " + comments + ", " +
                        "changed = " + changed + ", " +
                        "changed_by = " + changed_by +  " " +
                     "WHERE site_seq_no = " + Session["site_seq_no"].ToString();

        // Only a negative service result counts as failure, so an update that touches zero rows is
        // still reported as saved.
        if (SetDataToService(sql, GetMd5Hash(sql)) < 0)
            return "FEJL\nDer opstod en fejl i forsøget på\nat gemme kontaktinformationerne!";

        return "Kontaktinformationerne blev gemt.";
    }

    /// <summary>
    /// Expects a note title number and the note text, separated by a tab. On success it returns the
    /// refreshed note HTML so the client can replace the list, and on failure it returns a Danish
    /// error message.
    /// </summary>
    private string GetSaveNote(string arguments)
    {
        string[] aArgument = arguments.Split('\t');

        string site_seq_no = Session["site_seq_no"].ToString();
        string note_title_seq_no = SqlNumber(aArgument[0]);
        string note = SqlQuote(aArgument[1]);
        // Evaluated inside the INSERT ... SELECT. It takes one more than the site's highest
        // sort_key, or 1 for the first note, so keys 1, 2, 3 lead to 4.
        string sort_key = "(SELECT COALESCE(max(sort_key) + 1, 1) FROM x_site_note WHERE site_seq_no = " + site_seq_no + ") ";
        // note_date includes hours and minutes, while created holds only the date.
        // CreateRecord_Note later shows the first ten characters of note_date.
        string note_stamp = "'" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm") + "'";
        string created = "'" + System.DateTime.Now.ToString("yyyy-MM-dd") + "'";
        string created_by = "'WEB'";

        string sql = "INSERT INTO x_site_note (site_seq_no, note_title_seq_no, note, sort_key, note_date, created, created_by) SELECT "+
                        site_seq_no + ", " +
                        note_title_seq_no + ", " +
                        note + ", " +
                        sort_key + ", " +
                        note_stamp + ", " +
                        created + ", " +
                        created_by;

        if (SetDataToService(sql, GetMd5Hash(sql)) < 0)
            return "FEJL\nDer opstod en fejl i forsøget på\nat gemme noten!";

        return GetNotes(site_seq_no);
    }
    
    // **********************        Helpers        ********************** //

    private void FillEmptyCells(ref object[] parms)
    {
        // Replaces cells whose text is empty with &nbsp; so the row's divs keep their height.
        // DBNull also converts to an empty string, so NULL columns are covered too.
        for (int i = 0; i < parms.Length; i++)
        {
            if (parms[i].ToString().Length == 0)
                parms[i] = "&nbsp;";
        }
    }

    private string CreateRecord_Tank(object[] parms, string cssClass)
    {
        FillEmptyCells(ref parms);
        string color = "color:Red;";
        string sDate = parms[3].ToString();
        if (sDate != "Aldrig")
        {
            // Reads the dd-mm-yyyy text from style 105: the year starts at index 6, the month at 3
            // and the day at 0.
            DateTime date = new DateTime(int.Parse(sDate.Substring(6, 4)), int.Parse(sDate.Substring(3, 2)), int.Parse(sDate.Substring(0, 2)));
            DateTime now = DateTime.Now;
            // The parsed date is at midnight while now includes the time of day, so Days counts
            // whole days elapsed. Any collection yesterday gives 1 today.
            TimeSpan ts = now.Subtract(date);
            if (ts.Days == 0)
            {
                sDate = "I dag";
                color = "color:Green;";
            }
            else if (ts.Days == 1)
            {
                sDate = "I går";
                color = "color:Green;";
            }
            else if (ts.Days < int.Parse(Session["EmptiedTimeSpanMarkInDays"].ToString()))
            {
                sDate = ts.Days + " dage siden";
                color = "color:Green;";
            }
        }
        return "<div class=\"" + cssClass + "\" style=\"cursor:pointer;\" onmouseover=\"OnMouseOver(this)\" onmouseout=\"OnMouseOut(this, '" + cssClass + "')\" " +
               "onclick=\"if(!windowopen()){Transfer('" + parms[0].ToString() + "');}\">" +
               "<div class=\"recordCell\" style=\"width:80px;\">" + parms[0].ToString() + "</div>" +
               "<div class=\"recordCell\" style=\"width:100px;\">" + parms[1].ToString() + "</div>" +
               "<div class=\"recordCell\" style=\"width:80px;text-align:right;padding-right:10px;\">" + parms[2].ToString() + "</div>" +
               "<div class=\"recordCell\" style=\"" + color + "width:96px;padding-left:10px;\">" + sDate + "</div><br style=\"clear:both;\" /></div>";
    }

    /// <summary>
    /// Builds one route row with an HTML-encoded name and a "Uge begin - uge end" week span.
    /// </summary>
    private string CreateRecord_Route(object[] parms, string cssClass)
    {
        return "<div class=\"" + cssClass + "\" onmouseover=\"OnMouseOver(this)\" onmouseout=\"OnMouseOut(this, '" + cssClass + "')\">" +
               "<div class=\"recordCell\" style=\"width:255px;\">" + HttpUtility.HtmlEncode(parms[0].ToString()) + "</div>" +
               "<div class=\"recordCell\" style=\"width:100px;\">Uge " + parms[1].ToString() + " - uge " + parms[2].ToString() + "</div><br style=\"clear:both;\" /></div>";
    }

    private string CreateRecord_Note(object[] parms, string cssClass)
    {
        // Shows the first ten characters of the note date's string form; a shorter string would
        // make Substring throw.
        return "<div class=\"" + cssClass + "\" onmouseover=\"OnMouseOver(this)\" onmouseout=\"OnMouseOut(this, '" + cssClass + "')\">" +
               "<div class=\"recordCell\" style=\"width:80px;\">" + parms[0].ToString().Substring(0, 10) + "</div>" +
               "<div class=\"recordCell\" style=\"width:130px;\">" + HttpUtility.HtmlEncode(parms[1].ToString()) + "</div>" +
               "<div class=\"recordCell\" style=\"width:614px;\">" + HttpUtility.HtmlEncode(parms[2].ToString()) + "</div><br style=\"clear:both;\" /></div>";
    }

    // Create a GetMD5 hash from string.
    private static string GetMd5Hash(string input)
    {
        // Step 1, calculate MD5 hash from input.
        MD5 md5 = MD5.Create();
        // Hashes the ASCII bytes of the SQL plus the secret. ASCII encoding turns non-ASCII
        // characters, such as Danish letters, into '?', so texts differing only in those letters
        // hash alike.
        byte[] hash = md5.ComputeHash(Encoding.ASCII.GetBytes(input + secret));
        md5.Dispose();

         // Step 2, convert byte array to hex string.
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < hash.Length; i++)
        {
            // "x2" writes each byte as two lowercase hex digits, so the 16-byte MD5 result becomes
            // 32 characters.
            sb.Append(hash[i].ToString("x2"));
        }

        return sb.ToString();
    }

    /// <summary>
    /// Shows the first entry that TextFromFile reads from Version.txt; if that read yields no
    /// entries, indexing aVersion[0] throws.
    /// </summary>
    private void SetProgVers()
    {
        //  Get and show the program version from file
        TextFromToFile.TextFromFile tf = new TextFromToFile.TextFromFile(this.Page, "");
        System.Collections.ArrayList aVersion = tf.GetTextFromFileAsArray("Version.txt", false);
        div_progVers.InnerText = aVersion[0].ToString();
    }

    /// <summary>
    /// All four service wrappers share one failure path. In a normal request they redirect to
    /// ServiceNotAvailable.aspx, whose Response.Redirect ends the response with a
    /// ThreadAbortException before the throw is reached. In a callback, where redirecting is not
    /// possible, they throw an ArgumentException with a Danish message.
    /// </summary>
    private string ConnectedToDB()
    {
        try
        {
            if (useWsSubstitude)
            {
                return (wsSubstitute.ConnectedToDB());
            }
            else
            {
                return (webService.ConnectedToDB());
            }
        }
        catch
        {
            if (!IsCallback)
                Response.Redirect("~/ServiceNotAvailable.aspx");

            throw new ArgumentException("Servicen er ikke tilgængelig i øjeblikket.\nPrøv venligst igen senere.");
        }
    }

    private DataSet GetDataFromService(string sql, string hash)
    {
        try
        {
            if (useWsSubstitude)
            {
                return wsSubstitute.Get(sql, hash);
            }
            else
            {
                return webService.Get(sql, hash);
            }
        }
        catch
        {
            if (!IsCallback)
                Response.Redirect("~/ServiceNotAvailable.aspx");

            throw new ArgumentException("Servicen er ikke tilgængelig i øjeblikket.\nPrøv venligst igen senere.");
        }
    }

    private int SetDataToService(string sql, string hash)
    {
        try
        {
            if (useWsSubstitude)
            {
                return wsSubstitute.Set(sql, hash);
            }
            else
            {
                return webService.Set(sql, hash);
            }
        }
        catch
        {
            if (!IsCallback)
                Response.Redirect("~/ServiceNotAvailable.aspx");

            throw new ArgumentException("Servicen er ikke tilgængelig i øjeblikket.\nPrøv venligst igen senere.");
        }
    }

    /// <summary>
    /// Sends several statements with a single hash to the selected service.
    /// </summary>
    private int SetMultipleDataToService(string[] sql, string hash)
    {
        try
        {
            if (useWsSubstitude)
            {
                return wsSubstitute.SetMultiple(sql, hash);
            }
            else
            {
                return webService.SetMultiple(sql, hash);
            }
        }
        catch
        {
            if (!IsCallback)
                Response.Redirect("~/ServiceNotAvailable.aspx");

            throw new ArgumentException("Servicen er ikke tilgængelig i øjeblikket.\nPrøv venligst igen senere.");
        }
    }

    /// <summary>
    /// Builds the result one character at a time, keeping only the allowed character classes.
    /// </summary>
    private string CleanString(string input)
    { // Remove illegal characters (Avoid SQL Injection)
        string ret = "";
        for (int i = 0; i < input.Length; i++)
        {
            if (Char.IsLetter(input[i]) || Char.IsNumber(input[i]) || Char.IsWhiteSpace(input[i]) || Char.IsPunctuation(input[i]))
            {
                if (input[i] != char.Parse("'")) // Avoid SQL Injection
                    ret = ret + input[i];
            }
        }
        return ret;
    }

    /// <summary>
    /// Null becomes '', and O'Brien becomes 'O''Brien'.
    /// </summary>
    private string SqlQuote(string value)
    { // Quoted SQL text literal with embedded apostrophes doubled
        return "'" + (value ?? "").Replace("'", "''") + "'";
    }

    /// <summary>
    /// long.TryParse allows surrounding whitespace and a sign, so " 42 " gives "42", "-7" gives
    /// "-7" and "4a" gives "NULL".
    /// </summary>
    private string SqlNumber(string value)
    { // Numeric SQL literal, NULL when the value is not a number
        long number;
        if (long.TryParse(value, out number))
            return number.ToString();
        return "NULL";
    }

    /// <summary>
    /// Fills the utility code list with an empty first item, so nothing is preselected, followed by
    /// the codes sorted by name, each with its code as the value.
    /// </summary>
    private void SetHouseType()
    {
        string sql = "SELECT util_code, util_code_name FROM opc_utilize_code ORDER BY util_code_name";

        DataSet ds = GetDataFromService(sql, GetMd5Hash(sql));

        // Add empty item
        DropDownList_ContactHouseType.Items.Add(new ListItem("", ""));

        for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
        {
            object[] parms = ds.Tables[0].Rows[i].ItemArray;
            DropDownList_ContactHouseType.Items.Add(new ListItem(parms[1].ToString(), parms[0].ToString()));
        }
    }

    private void SetNoteType()
    {
        // Only active note titles numbered 900 to 1000 are offered.
        string sql = "SELECT t.note_title_seq_no, t.note_title FROM note_titles t WHERE t.active = '1' AND t.note_title_seq_no BETWEEN 900 AND 1000 ORDER BY t.note_title";

        DataSet ds = GetDataFromService(sql, GetMd5Hash(sql));

        for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
        {
            object[] parms = ds.Tables[0].Rows[i].ItemArray;
            DropDownList_NoteType.Items.Add(new ListItem(parms[1].ToString(), parms[0].ToString()));
        }
    }


    /// <summary>
    /// Only the setting value "b" changes the page title and banner style; any other value leaves
    /// the defaults.
    /// </summary>
    private void SetTopImage()
    {
        // Theming Images
        string imageType = GetWebSetting(WebSettings.SEPTIK.Image);
        if (imageType == "b") // Bundfældningstank
        {
            this.Title = "GeoEnviron WEB - Tømning af bundfældningstanke";
            div_image.Attributes.Add("style", "width:902px; height:96px; font-family:Verdana; font-size:8pt; background-image:url(" + "Septic_bf.jpg" + ");");
        }
    }

    /// <summary>
    /// Returns the first row's value for a SEPTIK setting; if the setting is missing, Rows[0]
    /// throws.
    /// </summary>
    private string GetWebSetting(string settings_code)
    {
        string sql = "SELECT settings_value FROM web_settings WHERE module_code = 'SEPTIK' AND settings_code = '" + settings_code + "'";
        DataSet ds = GetDataFromService(sql, GetMd5Hash(sql));

        return ds.Tables[0].Rows[0].ItemArray[0].ToString();
    }


    /// <summary>
    /// The service choice comes first because every later step calls the service. The callback
    /// script is then built, and a session without "Distribution" is sent to Login.aspx. The lists
    /// and headers are filled only on the first plain request, since postbacks keep drop-down items
    /// in view state and callbacks render no controls.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        if (System.Configuration.ConfigurationManager.AppSettings["UseWsSubstitude"] == "true")
        {
            useWsSubstitude = true;
        }
        else
        {
            webService.SetPolicy("Signing");
        }

        // Holds client script that sends the value of the client variable Command to this page and
        // routes the reply to CallBackHandler, or to OnError when the server throws.
        _callbackstr = Page.ClientScript.GetCallbackEventReference(this, "Command", "CallBackHandler", "context", "OnError", false);

        if (Session["Distribution"] == null)
        {
            Response.Redirect("Login.aspx");
            return;
        }

        if (!IsPostBack && !IsCallback)
        {
            SetTopImage();
            SetProgVers();
            div_connectedTo.InnerText = ConnectedToDB();
            SetHouseType();
            SetNoteType();
        }
    }

    protected void Button_Select_Click(object sender, EventArgs e)
    {
        // Hands the tank number from the hidden field to TankDetails.aspx through the session.
        Session["tank_seq_no"] = HiddenField_tank_seq_no.Value;
        Response.Redirect("~/TankDetails.aspx");
    }


    protected void Button_NewTank_Click(object sender, EventArgs e)
    {
        // Stores the tank number "Unknown" and NewTankInit "Locality" in the session before
        // redirecting to NewTank.aspx.
        Session["tank_seq_no"] = "Unknown";
        Session["NewTankInit"] = "Locality";
        Response.Redirect("~/NewTank.aspx");
    }

    protected System.Web.Profile.DefaultProfile Profile
    {
        // Casts the context's profile to DefaultProfile, so it throws if the configured profile is
        // of another type.
        get { return (System.Web.Profile.DefaultProfile)this.Context.Profile; }
    }

    protected System.Web.HttpApplication ApplicationInstance
    {
        get { return this.Context.ApplicationInstance; }
    }
}
