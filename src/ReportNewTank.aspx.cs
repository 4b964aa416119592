/*
 * Code-behind for a page where a visitor reports a new tank for the site stored in session. On
 * first load it reads settings, site address and coordinates, and tank types from a data web
 * service, then fills the form. The browser then sends the finished report through an ASP.NET
 * client callback. The callback is turned into an HTML mail from a stored template and sent to
 * each configured recipient. The Page_Load configuration decides whether the main service or its
 * substitute handles every data and mail call.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.SessionState;
using System.Data;
using System.Security.Cryptography;
using System.Text;
using System.Web.Services.Protocols;
using System.Collections;
using System.IO;

using System.Configuration;

using Microsoft.Web.Services3;

public partial class ReportNewTank : System.Web.UI.Page, IRequiresSessionState, System.Web.UI.ICallbackEventHandler
{  
    WsGESubstitute.Service_Substitute wsSubstitute = new WsGESubstitute.Service_Substitute();
    WebReference.Service_GeoEnvironWse webService = new WebReference.Service_GeoEnvironWse();
    /// <summary>
    /// Set in Page_Load from the UseWsSubstitude app setting; every service wrapper below branches
    /// on it.
    /// </summary>
    bool useWsSubstitude = false;

    private static String secret = "YOUR_SHARED_SECRET";

    protected new System.Web.Profile.DefaultProfile Profile
    {
        get { return (System.Web.Profile.DefaultProfile)Context.Profile; }
    }

    new protected HttpApplication ApplicationInstance
    {
        get
        {
            return Context.ApplicationInstance;
        }
    }

    /// <summary>
    /// Client script expression built in Page_Load: it starts a callback carrying Command and
    /// routes the reply to CallBackHandler, or to OnError if the server throws.
    /// </summary>
    protected string _callbackstr;
    protected string _eventArgument = "";

    #region -ICallbackEventHandler

    /// <summary>
    /// ASP.NET calls this before GetCallbackResult, so the argument is only stored here and handled
    /// there.
    /// </summary>
    void System.Web.UI.ICallbackEventHandler.RaiseCallbackEvent(string eventArgument)
    {
        _eventArgument = eventArgument;
    }

    /// <summary>
    /// Dispatches on the argument's prefix. A GetReport request is served only when the session
    /// still holds site_seq_no; otherwise, like any unknown prefix, the client gets "Error in
    /// callback".
    /// </summary>
    String System.Web.UI.ICallbackEventHandler.GetCallbackResult()
    {
        String result = "Error in callback";

        if (_eventArgument.StartsWith("GetCallBackTest:"))
        {
            result = GetCallBackTest();
        }
        else if (_eventArgument.StartsWith("GetReport:") && Session["site_seq_no"] != null)
        {
            result = GetReport(_eventArgument.Substring("GetReport:".Length));
        }
        return result;
    }
    #endregion

    //Callback functions!
    private String GetCallBackTest()
    {
        return "Succes";
    }

    private String GetReport(String arguments)
    {
        String report = CreateReportMail(arguments);
        if (SendOfficerMail(report))
        {
            return "Tak for din anmeldelse!<br />Anmeldelsen vil blive behandlet hurtigst muligt.";
        }
        else
        {
            return "Der opstod en fejl i forbindelse med afsendelsen af anmeldelsen!<br />Prøv venligst igen senere.";
        }

    }

    /// <summary>
    /// Appends the shared secret to the input before hashing. MD5's 16 bytes come out as 32
    /// lowercase hex characters, and this hash travels with each SQL string or mail so the service
    /// can check it.
    /// </summary>
    private static String GetMd5Hash(String input)
    {
        System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
        byte[] hash = md5.ComputeHash(System.Text.Encoding.ASCII.GetBytes(input + secret));
        md5.Dispose();
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        for (int i = 0; i < hash.Length; i++)
        {
            sb.Append(hash[i].ToString("x2"));
        }
        return sb.ToString();
    }

    private void SetProgVers()
    {
        //Read version from file
        TextFromToFile.TextFromFile tff = new TextFromToFile.TextFromFile(this.Page, "");
        System.Collections.ArrayList arr = tff.GetTextFromFileAsArray("Version.txt", false);
        // Only the first line of Version.txt is shown.
        div_progVers.InnerText = arr[0].ToString();
    }

    /// <summary>
    /// The three service wrappers share one failure rule: any exception redirects a normal request
    /// to ServiceNotAvailable.aspx, which ends the response. During a callback there is no
    /// redirect, and the ArgumentException reaches the client's OnError handler instead.
    /// </summary>
    private String ConnectedToDB()
    {
        try
        {
            if (useWsSubstitude)
            {
                return wsSubstitute.ConnectedToDB();
            }
            else
            {
                return webService.ConnectedToDB();
            }
        }
        catch
        {
            if (!IsCallback)
                Response.Redirect("~/ServiceNotAvailable.aspx");
            throw new System.ArgumentException("Servicen er ikke tilgængelig i øjeblikket.\nPrøv venligst igen senere.");
        }
    }

    private DataSet GetDataFromService(String sql, String hash)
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
            throw new System.ArgumentException("Servicen er ikke tilgængelig i øjeblikket.\nPrøv venligst igen senere.");
        }
    }

    private Int32 SetDataToService(String sql, String hash)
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
            throw new System.ArgumentException("Servicen er ikke tilgængelig i øjeblikket.\nPrøv venligst igen senere.");
        }
    }

    private void SetContactInfo()
    {
        //Get session parameters!
        String proj = Session["MapSheetTypeOfProjection"].ToString();
        String zone = Session["MapSheetTypeOfProjectionZone"].ToString();

        //Get site info
        String sql = "SELECT s.site_name, s.site_address, s.postal_codes_id, (SELECT postal_codes_name FROM postal_codes WHERE postal_codes_id = s.postal_codes_id), m.x_coor, m.y_coor " +
                     "FROM site s " +
                     "JOIN x_site_mapsheet m ON s.site_seq_no = m.site_seq_no AND m.coor_no = 0 " +
                     "JOIN mapsheet maps ON maps.mapsheet_id = m.mapsheet_id AND maps.type_of_projection = '" + proj.Replace("'", "''") + "' " +
                     "WHERE s.site_seq_no = " + Session["site_seq_no"].ToString();
        // Rows[0] requires the site to have a coordinate with coor_no 0 on a mapsheet of the
        // session's projection; with no such row this throws.
        DataSet dsSite = GetDataFromService(sql, GetMd5Hash(sql));

        Object[] site_row = dsSite.Tables[0].Rows[0].ItemArray;

        //Convert x & y til wgs84!
        if (!proj.Equals("geo", StringComparison.OrdinalIgnoreCase))
        {
            ConvertGPS.GPS gps = new ConvertGPS.GPS();

            Double x = Double.Parse(site_row[4].ToString());
            Double y = Double.Parse(site_row[5].ToString());

            ConvertGPS.LatLng latlng = gps.ToLatLng(new ConvertGPS.UTM(y, x, int.Parse(zone), ConvertGPS.UTMLat.Latitude));
            site_row[4] = latlng.Longitude.ToString();
            site_row[5] = latlng.Latitude.ToString();
        }


        //Edit page
        HiddenField_SiteName.Value = site_row[0].ToString();
        div_contactAddress.InnerText = site_row[1].ToString();
        div_contactZip.InnerText = site_row[2].ToString();
        div_contactTown.InnerText = site_row[3].ToString();
        // The decimal separator can be a comma under the server culture, so it is forced to a dot
        // for client-side use.
        HiddenField_SiteLng.Value = site_row[4].ToString().Replace(",", ".");
        HiddenField_SiteLat.Value = site_row[5].ToString().Replace(",", ".");
        
    }

    private void SetTankType()
    {
        //Get tank types
        String sql = "SELECT tank_type, tank_type_name " +
                     "FROM opc_tank_type " +
                     "ORDER BY tank_type";
        DataSet dsTankType = GetDataFromService(sql, GetMd5Hash(sql));

        // The placeholder's value is the text "null", so a real selection can be told apart from
        // the default.
        DropDownList_TankTanktype.Items.Add(new ListItem("<Vælg tanktype>", "null"));
        for (Int32 i = 0; i < dsTankType.Tables[0].Rows.Count; i++)
        {
            Object[] tank_type_row = dsTankType.Tables[0].Rows[i].ItemArray;
            DropDownList_TankTanktype.Items.Add(new ListItem(tank_type_row[1].ToString(), tank_type_row[0].ToString()));
        }
    }

    private void SetGoogleMapsScript()
    {
        String googleKey = GetWebSetting("11");
        // The stored key goes into the script URL, and the scheme follows the request so secure
        // pages load the script over https.
        string googleSource = "<script src='" + (this.Page.Request.IsSecureConnection ? "https" : "http") + "://maps.google.com/maps?file=api&amp;v=2&amp;key=" + googleKey + "' type='text/javascript'></script>";
        this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "googleSource", googleSource);
    }

    private void SetTopImage()
    {
        string image_type = GetWebSetting(WebSettings.SEPTIK.Image);
        // Only the value "b" changes the page; any other value keeps the default title and image.
        if (image_type == "b")
        {
            this.Title = "GeoEnviron WEB - Tømning af bundfældningstanke";
            div_image.Attributes.Add("style", "width:902px; height:96px; font-family:Verdana; font-size:8pt; background-image:url(Septic_bf.jpg);");

        }
    }

    private String GetWebSetting(String settings_code)
    {
        String sql = "SELECT settings_value FROM web_settings WHERE module_code = 'SEPTIK' AND settings_code = '" + settings_code.Replace("'", "''") + "'";
        DataSet ds = GetDataFromService(sql, GetMd5Hash(sql));
        // Requires exactly one stored setting at least; a missing settings_code throws at Rows[0].
        return ds.Tables[0].Rows[0].ItemArray[0].ToString();
    }



    private String ReplaceDanishLetters(String input)
    {
        input = input.Replace("Æ", "AE");
        input = input.Replace("æ", "ae");
        input = input.Replace("Ø", "OE");
        input = input.Replace("ø", "oe");
        input = input.Replace("Å", "AA");
        input = input.Replace("å", "aa");
        return input;
    }

    private String ChangeSpecialCharToCode(String input)
    {
        input = input.Replace("Æ", "&AElig;");
        input = input.Replace("æ", "&aelig;");
        input = input.Replace("Ø", "&Oslash;");
        input = input.Replace("ø", "&oslash;");
        input = input.Replace("Å", "&Aring;");
        input = input.Replace("å", "&aring;");
        return input;
    }

    /// <summary>
    /// Expects a tab-separated argument of at least 15 fields, in the order of the placeholders
    /// below. Each field is HTML-encoded before it enters the template, which is read from setting
    /// 10.
    /// </summary>
    private String CreateReportMail(String arguments)
    {
        String[] split = arguments.Split('\t');
        String body = GetWebSetting("10");

        for (Int32 i = 0; i < split.Length; i++)
        {
            split[i] = HttpUtility.HtmlEncode(split[i]);
        }

        // An empty last field is replaced: for "...\t12,5\t55,6\t" the comments become "(ingen
        // bemærkning)".
        if (split[14].Length == 0)
        {
            split[14] = "(ingen bemærkning)";
        }

        body = body.Replace("#name;", split[0]);
        body = body.Replace("#address;", split[1]);
        body = body.Replace("#zipTown;", split[2] + " " + split[3]);
        body = body.Replace("#phone;", split[4]);
        body = body.Replace("#email;", split[5]);
        body = body.Replace("#manufactor;", split[6]);
        body = body.Replace("#tankType;", split[7]);
        body = body.Replace("#formationYear;", split[8]);
        body = body.Replace("#diameter;", split[9]);
        body = body.Replace("#depth;", split[10]);
        body = body.Replace("#volume;", split[11]);
        body = body.Replace("#lng;", split[12]);
        body = body.Replace("#lat;", split[13]);
        body = body.Replace("#comments;", split[14]);

        // The link placeholders get the same coordinates with dots, e.g. "12,5" becomes "12.5",
        // while #lng; and #lat; keep the text as sent.
        body = body.Replace("#linkLng;", split[12].Replace(",", "."));
       
        body = body.Replace("#linkLat;", split[13].Replace(",", "."));

        // Danish letters become HTML entities so they survive the ASCII encoding in SendMail.
        return ChangeSpecialCharToCode(body);
    }

    private Boolean SendMail(String from, String to, String subject, String body)
    {
        // Any character still outside ASCII becomes '?'. The hash is computed over the
        // round-tripped string, so it matches the bytes actually sent.
        Byte[] byteBody = System.Text.Encoding.ASCII.GetBytes(body);
        String bodyStr = System.Text.Encoding.ASCII.GetString(byteBody);

        String hash = GetMd5Hash(from + to + subject + bodyStr);

        if (useWsSubstitude)
        {
            // The substitute also receives the local Config folder path; the main service gets
            // only the hash.
            if (wsSubstitute.SendMail(from, to, subject, byteBody, hash, Server.MapPath("Config")))
            {
                return true;
            }
        }
        else
        {
            if (webService.SendMail(from, to, subject, byteBody, hash))
            {
                return true;
            }
        }
        return false;
    }

    private Boolean SendOfficerMail(String body)
    {
        // Setting 01 is the sender, 09 the subject with Danish letters spelled out, and 02 a
        // comma-separated recipient list with spaces removed.
        String from = GetWebSetting("01");
        String subject = ReplaceDanishLetters(GetWebSetting("09"));
        String[] split = GetWebSetting("02").Replace(" ", "").Split(',');

        Boolean sended = true;

        for (Int32 i = 0; i < split.Length; i++)
        {
            // SendMail is called before the && test, so every recipient is tried even after a
            // failure. The result is true only if all sends succeeded, e.g. "a@x, b@y" gives two
            // sends, and one failure returns false.
            sended = SendMail(from, split[i], subject, body) && sended;
        }
        return sended;
    }

    protected void Page_Load(object sender, EventArgs e)
    {

        // Only the main service gets the "Signing" policy; the substitute is called without it.
        if (System.Configuration.ConfigurationManager.AppSettings["UseWsSubstitude"] == "true")
        {
            useWsSubstitude = true;
        }
        else
        {
            webService.SetPolicy("Signing");
        }

        
        // Built on every request, including postbacks and callbacks.
        _callbackstr = this.Page.ClientScript.GetCallbackEventReference(this, "Command", "CallBackHandler", "context", "OnError", false);

        if (!(IsPostBack || IsCallback))
        {
            // Runs before the session check, so the settings query happens even when no site is
            // chosen.
            SetGoogleMapsScript();

            //Check if user is allowed here!
            if (Session["site_seq_no"] == null)
            {
                div_error.Attributes.Add("style", "display:block; color:red");
                div_main.Attributes.Add("style", "display:none;");
                return;
            }

            //Set topimage!
            SetTopImage();

            //Set program version!
            SetProgVers();

            //Check internet and web-service connection!
            div_connectedTo.InnerText = ConnectedToDB();

            //Set contact info!
            SetContactInfo();

            //Set tank type!
            SetTankType();
        }
    }
}
