/*
 * Serves a page where a logged-in user searches for a site by address, views its contact and
 * coordinate data, and registers a new tank together with its collect-system record. The browser
 * talks to the page through ASP.NET client callbacks: each command arrives as "Name:payload", is
 * stored by RaiseCallbackEvent and dispatched by GetCallbackResult, and the answer goes back as
 * tab-separated text. All data access goes through wrapper methods that send raw SQL plus an MD5
 * hash of that SQL and a shared secret to one of two service clients, chosen per request in
 * Page_Load. When the session projection is not "geo", coordinates are converted between UTM and
 * latitude/longitude at each boundary.
 */
using System;
using System.Data;
using System.Configuration;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Text;
using System.Security.Cryptography;
using ConvertGPS;

public partial class NewTank : System.Web.UI.Page, System.Web.UI.ICallbackEventHandler
{
    /// <summary>
    /// Set in Page_Load from the "UseWsSubstitude" app setting. Every service wrapper reads it to
    /// decide which client to call, so it must be set before any data access in the request.
    /// </summary>
    private bool useWsSubstitude;

    /// <summary>
    /// Both clients are created with every page instance, but a request only calls the one selected
    /// by useWsSubstitude.
    /// </summary>
    WebReference.Service_GeoEnvironWse webService = new WebReference.Service_GeoEnvironWse();
    WsGESubstitute.Service_Substitute wsSubstitute = new WsGESubstitute.Service_Substitute();
    /// <summary>
    /// Appended to every hashed string in GetMd5Hash, so each hash depends on this value as well as
    /// on the text being sent.
    /// </summary>
    private static string secret = "YOUR_SHARED_SECRET";

    /// <summary>
    /// Built in Page_Load with GetCallbackEventReference. It names "CallBackHandler" as the client
    /// success function and "OnError" as the client error function.
    /// </summary>
    protected string _callbackstr;
    /// <summary>
    /// Holds the raw command between the two callback interface calls. ASP.NET always calls
    /// RaiseCallbackEvent before GetCallbackResult.
    /// </summary>
    protected string _eventArgument = "";
    /***********************************************
    *                                              *
    *            CALLBACK HANDLER                  *
    *                                              *
    ************************************************/
    #region Sql_api_matrikel

    private string Sql_Select_site_Record(string site_seq_no)
    {
        // Throws NullReferenceException if the session has no projection value. The value is
        // inserted into the SQL unescaped.
        string cMapSheetTypeOfProjection = Session["MapSheetTypeOfProjection"].ToString();
        // Returns six columns in a fixed order: name, address, postal code, postal town, x and y.
        // The x and y come from the coor_no 0 row in the session's projection. Contractor sessions
        // only see sites whose opc_status district belongs to their address_seq_no. Callers index
        // the columns 0 to 5 by position.
        return "SELECT s.site_name, s.site_address, s.postal_codes_id, (SELECT postal_codes_name FROM postal_codes " +
            "WHERE postal_codes_id = s.postal_codes_id), m.x_coor, m.y_coor FROM site s JOIN x_site_mapsheet m ON s.site_seq_no = m.site_seq_no " +
            "AND m.coor_no = 0 JOIN mapsheet maps ON maps.mapsheet_id = m.mapsheet_id AND maps.type_of_projection = '" + cMapSheetTypeOfProjection +
            "' WHERE s.site_seq_no = '" + SqlEscape(site_seq_no) + "'" + ((Session["Contractor"] == null) ? "" :
            " AND s.site_seq_no IN (SELECT site_seq_no FROM opc_status WHERE district_code IN (SELECT code FROM ind_district WHERE address_seq_no = " + Session["address_seq_no"].ToString() + "))");
    }
    #endregion
    /// <summary>
    /// Only records the argument; all work happens later in GetCallbackResult.
    /// </summary>
    void System.Web.UI.ICallbackEventHandler.RaiseCallbackEvent(string eventArgument)
    {
        _eventArgument = eventArgument;
    }

    /// <summary>
    /// Matches the command prefix and passes the text after the colon to the matching method. For
    /// example, "GetAddresses:Main" calls GetAddresses("Main"). Any unknown prefix returns the
    /// default error string.
    /// </summary>
    string System.Web.UI.ICallbackEventHandler.GetCallbackResult()
    {
        string retStr = "Error in callback";  // Default is error

        if (_eventArgument.StartsWith("GetCallBackTest:"))
        {
            return GetCallBackTest();
        }
        if (_eventArgument.StartsWith("GetAddresses:"))
        {
            return GetAddresses(_eventArgument.Substring("GetAddresses:".Length));
        }
        if (_eventArgument.StartsWith("GetSpecificAddress:"))
        {
            return GetSpecificAddress(_eventArgument.Substring("GetSpecificAddress:".Length));
        }
        if (_eventArgument.StartsWith("GetSaveNewTank:"))
        {
            return GetSaveNewTank(_eventArgument.Substring("GetSaveNewTank:".Length));
        }
        return retStr;
    }

    /// <summary>
    /// Returns a fixed string without touching the session or the services.
    /// </summary>
    private string GetCallBackTest()
    {
        return "Succes";
    }

    private string GetAddresses(string searchStr)
    {
        try
        {
            string cMapSheetTypeOfProjection = Session["MapSheetTypeOfProjection"].ToString();
            // By default the search is limited to districts with sys_type 'o'. A contractor
            // session replaces this with its own districts.
            string cKommuneFilter = "AND stat.district_code IN (SELECT district_code FROM ind_district WHERE sys_type = 'o') ";
            if (Session["Contractor"] != null)
            {
                cKommuneFilter = "AND stat.district_code IN (SELECT code FROM ind_district " +
                    "WHERE address_seq_no = " + Session["address_seq_no"].ToString() + ") ";
            }
            // Strips the search text to letters, digits, whitespace and punctuation, and removes
            // apostrophes, before it is placed inside the LIKE pattern.
            string searchStrClean = CleanString(searchStr);
            // Matches anywhere in the combined "address, zip town" text. It returns at most 50
            // rows, ordered by postal code and then address.
            string sqlStr = "SELECT TOP 50 site.site_seq_no, site.site_address + ', ' + site.postal_codes_id + ' ' + (SELECT postal_codes_name FROM postal_codes WHERE postal_codes_id = site.postal_codes_id) " +
                "FROM site JOIN x_site_mapsheet map ON map.site_seq_no = site.site_seq_no AND map.coor_no = 0 JOIN mapsheet maps ON maps.mapsheet_id = map.mapsheet_id AND maps.type_of_projection = '" + 
                cMapSheetTypeOfProjection + "' JOIN opc_status stat ON stat.site_seq_no = site.site_seq_no WHERE " +
                "site.site_address + ', ' + site.postal_codes_id + ' ' + (SELECT postal_codes_name FROM postal_codes WHERE postal_codes_id = site.postal_codes_id) " +
                "like '%" + searchStrClean + "%' " + cKommuneFilter + "ORDER BY site.postal_codes_id, site.site_address";
            DataSet sourceDS = GetDataFromService(sqlStr, GetMd5Hash(sqlStr));
            // The reply starts with the row count, followed by id/label pairs. Two rows give
            // "2\t101\tMain St 1, 8000 Town\t102\t...", and no rows give "0".
            string sourceCount = sourceDS.Tables[0].Rows.Count.ToString();
            for (int i = 0; i < sourceDS.Tables[0].Rows.Count; i++)
            {
                object[] sourceRecord = sourceDS.Tables[0].Rows[i].ItemArray;
                sourceCount += "\t" + sourceRecord[0] + "\t" + sourceRecord[1];
            }
            return sourceCount;
        }
        catch (Exception)
        {
            // Any failure, including the service wrapper's own exception, is replaced by this
            // generic message. The callback error handler shows it, and the original exception is
            // dropped.
            throw new ArgumentException("Der opstod desværre en fejl!\nPrøv venligst at indlæse siden igen.");
        }
    }

    private string GetSpecificAddress(string site_seq_no)
    {
        string sqlStr = Sql_Select_site_Record(site_seq_no);
        DataSet sourceDSMA = GetDataFromService(sqlStr, GetMd5Hash(sqlStr));
        // Throws if no row matches, for example when the contractor filter excludes the site.
        object[] sourceRecordMA = sourceDSMA.Tables[0].Rows[0].ItemArray;
        // Remembered only after the row was found. GetSaveNewTank later reads this value to link
        // the new tank to the site.
        Session["site_seq_no"] = site_seq_no;
        
        string cMapSheetTypeOfProjection = Session["MapSheetTypeOfProjection"].ToString();
        string cMapSheetTypeOfProjectionZone = Session["MapSheetTypeOfProjectionZone"].ToString();
        // For projections other than "geo", columns 4 and 5 hold easting and northing. They are
        // converted to longitude/latitude using the session zone.
        if (!cMapSheetTypeOfProjection.Equals("geo", StringComparison.OrdinalIgnoreCase))
        {                   
            GPS mygps = new GPS();                    
            double eastVal = double.Parse(sourceRecordMA[4].ToString());
            double northVal = double.Parse(sourceRecordMA[5].ToString());
            LatLng pLatLng = mygps.ToLatLng(new UTM(northVal, eastVal, int.Parse(cMapSheetTypeOfProjectionZone), UTMLat.V));

            sourceRecordMA[4] = pLatLng.Longitude.ToString();
            sourceRecordMA[5] = pLatLng.Latitude.ToString();
        }
     
        // Commas in the coordinates become dots, so a culture with decimal commas still sends
        // dot-decimal numbers to the client.
        return sourceRecordMA[0].ToString() + "\t" + sourceRecordMA[1] + "\t" + sourceRecordMA[2] + "\t" +
            sourceRecordMA[3] + "\t" + sourceRecordMA[4].ToString().Replace(",", ".") + "\t" +
                sourceRecordMA[5].ToString().Replace(",", ".");
    }

    /// <summary>
    /// Expects at least ten tab-separated fields in this order: 0 manufacturer, 1 collect/settle
    /// code, 2 tank type, 3 year, 4 diameter, 5 depth, 6 volume, 7 x/longitude, 8 y/latitude, 9
    /// total volume override. Fewer fields cause an IndexOutOfRangeException.
    /// </summary>
    private string GetSaveNewTank(string arguments)
    {
        string[] args = arguments.Split('\t');

        // Collect santank information
        String[] tableNames = { "opc_tank"};
        // Gets one new sequence number for opc_tank from the service. Both INSERTs and the
        // read-back query use it.
        string tank_seq_no = GetMultipleSeqNoFromService(tableNames, GetMd5Hash("opc_tank"))[0];
        // Kept in the session after saving, unless the Locality path clears it below.
        Session["tank_seq_no"] = tank_seq_no;

        // Tank Information
        string tankCreated = "'" + DateTime.Now.ToString("yyyy-MM-dd") + "'";
        string tankCreatedby = "'WEB'";
        // Requires a site_seq_no already stored in the session, either by GetSpecificAddress or
        // before the first page load.
        string tankSite_seq_no = "'" + SqlEscape(Session["site_seq_no"].ToString()) + "'";
        string tankCollectSettle = "'" + SqlEscape(args[1]) + "'";
        // Optional fields start as the SQL literal NULL and are replaced only when the client sent
        // a non-empty value.
        string tankManufactor = "NULL";
        string tankTypeSettling = "'" + SqlEscape(args[2]) + "'";
        string tankFormationYear = "NULL";
        string tankTotalVol = "'" + SqlEscape(args[6].Replace(",", ".")) + "'";
        string tankXcoor = "NULL";
        string tankYcoor = "NULL";

        if (args[0].Length > 0) tankManufactor = "'" + SqlEscape(args[0]) + "'";
        if (args[3].Length > 0) tankFormationYear = "'" + SqlEscape(args[3]) + "'";
        // With a "geo" projection, the client's coordinates are stored as sent, with dots as the
        // decimal separator.
        if (args[7].Length > 0) tankXcoor = "'" + SqlEscape(args[7].Replace(",", ".")) + "'";
        if (args[8].Length > 0) tankYcoor = "'" + SqlEscape(args[8].Replace(",", ".")) + "'";
        if (args[9].Length > 0) tankTotalVol = "'" + SqlEscape(args[9].Replace(",", ".")) + "'";

        string cMapSheetTypeOfProjection = Session["MapSheetTypeOfProjection"].ToString();
        string cMapSheetTypeOfProjectionZone = Session["MapSheetTypeOfProjectionZone"].ToString();
        // For other projections, a coordinate pair overwrites the values set above with UTM
        // easting/northing. A single coordinate is stored unconverted.
        if (!cMapSheetTypeOfProjection.Equals("geo", StringComparison.OrdinalIgnoreCase))
        {
            if (args[7].Length > 0 && args[8].Length > 0)
            {
                GPS mygps = new GPS();
                // Dots are turned into commas before double.Parse, so parsing expects the current
                // culture to use a decimal comma.
                double lngVal = double.Parse(args[7].Replace(".", ","));
                double latVal = double.Parse(args[8].Replace(".", ","));
                UTM utmPoint = mygps.ToUTM(new LatLng(latVal, lngVal, int.Parse(cMapSheetTypeOfProjectionZone)));
                // Easting goes to x_coor and northing to y_coor, written with dot decimals.
                tankXcoor = "'" + utmPoint.Easting.ToString().Replace(",", ".") + "'";
                tankYcoor = "'" + utmPoint.Northing.ToString().Replace(",", ".") + "'";
            }
        }

        // Collect system information       
        string systemCollectSystem = "'j'";
        // The comment records the creation time to the minute.
        string systemComCollectSystem = "'Oprettet via WEB den " + DateTime.Now.ToString("yyyy-MM-dd HH:mm") + "'";
        string systemDispensed = "'n'";
        string systemSmfMs = "'n'";
        string systemMeasureData = "'" + DateTime.Now.ToString("yyyy-MM-dd") + "'";
        string systemDiameter = "NULL";
        string systemDepth = "NULL";
        // The collect-system volume always comes from args[6]; args[9] only affects the tank's
        // total_vol.
        string systemVolume = "'" + SqlEscape(args[6].Replace(",", ".")) + "'";

        if (args[4].Length > 0) systemDiameter = "'" + SqlEscape(args[4].Replace(",", ".")) + "'";
        if (args[5].Length > 0) systemDepth = "'" + SqlEscape(args[5].Replace(",", ".")) + "'";

        // Dannelse af Sql-string
        string[] sqlArray = new string[2];
        // INSERT ... SELECT with literal values. The sequence number is inserted unquoted, and
        // every other value was already quoted or set to NULL above.
        sqlArray[0] = "INSERT INTO opc_tank(" +
            "tank_seq_no, " +
            "site_seq_no, " +
            "collect_settle, " +
            "manufactor, " +
            "type_settling_tank, " +
            "from_year, " +
            "total_vol, " +
            "x_coor, " +
            "y_coor, " +
            "comments, " +
            "created, " +
            "created_by) SELECT " +
            tank_seq_no + ", " +
            tankSite_seq_no + ", " +
            tankCollectSettle + ", " +
            tankManufactor + ", " +
            tankTypeSettling + ", " +
            tankFormationYear + ", " +
            tankTotalVol + ", " +
            tankXcoor + ", " +
            tankYcoor + ", " +
            "NULL, " +
            tankCreated + ", " +
            tankCreatedby;
        // The child row is keyed by the same tank_seq_no, so it must be sent together with the
        // opc_tank insert.
        sqlArray[1] = "INSERT INTO opc_collect_system(" +
            "tank_seq_no, " +
            "collect_system, " +
            "com_collect_system, " +
            "dispensed, " +
            "smf_ms, " +
            "measure_date, " +
            "diameter, " +
            "depth, " +
            "volume, " +
            "created, " +
            "created_by) SELECT " +
            tank_seq_no + ", " +
            systemCollectSystem + ", " +
            systemComCollectSystem + ", " +
            systemDispensed + ", " +
            systemSmfMs + ", " +
            systemMeasureData + ", " +
            systemDiameter + ", " +
            systemDepth + ", " +
            systemVolume + ", " +
            tankCreated + ", " +
            tankCreatedby;

        // Both statements go to the service in one call, hashed over their concatenation. A
        // negative return value means the save failed.
        int updateStatus = SetMultipleDataToService(sqlArray, GetMd5Hash(sqlArray[0] + sqlArray[1]));
        string done = "<a href='LocalityOverview.aspx'>Afslut</a>";
        // Throws if NewTankInit is missing from the session. The value decides which page the
        // finish link leads to.
        if (Session["NewTankInit"].ToString().Equals("Locality"))
        {
            done = "<a href='Locality.aspx'>Afslut</a>";
            // The Locality path forgets the new tank id; the overview path keeps it in the
            // session.
            Session["tank_seq_no"] = null;
        }
        // On failure, the error code and finish link are returned, and no read-back or mail
        // happens.
        if (updateStatus < 0)
        {
            return "ERROR: Tanken kunne IKKE oprettes. Fejlkode: " + updateStatus.ToString() + "<br />" + done;
        }
        // Reads the saved tank back with its site, collect system and optional status. It returns
        // fifteen columns in the order CreateNewTankMail indexes them. The LEFT JOIN leaves phone
        // and email empty when no status row exists.
        string sqlStr = "SELECT site.site_name, site.site_address, site.postal_codes_id, (SELECT postal_codes_name FROM postal_codes WHERE postal_codes_id = site.postal_codes_id), " +
            "stat.ref_phone, stat.ref_email, tank.manufactor, (SELECT tank_type_name FROM opc_tank_type WHERE tank_type = tank.type_settling_tank), tank.from_year, sys.diameter, sys.depth, tank.total_vol, tank.x_coor, tank.y_coor, tank.comments FROM site " +
            "JOIN opc_tank tank ON site.site_seq_no = tank.site_seq_no AND tank.tank_seq_no = " + tank_seq_no + " " +
            "JOIN opc_collect_system sys ON tank.tank_seq_no = sys.tank_seq_no LEFT OUTER JOIN opc_status stat ON site.site_seq_no = stat.site_seq_no WHERE site.site_seq_no = " + tankSite_seq_no;
        DataSet sourceDS = GetDataFromService(sqlStr, GetMd5Hash(sqlStr));
       
        object[] tankInfoArr = sourceDS.Tables[0].Rows[0].ItemArray;
        // Joins all columns with tabs. DBNull values turn into empty strings, so NULL columns
        // become empty fields.
        string tankInfoStr = tankInfoArr[0].ToString();
        for (int i = 1; i < tankInfoArr.Length; i++)
        {
            tankInfoStr += "\t" + tankInfoArr[i].ToString();
        }

        string mailBody = CreateNewTankMail(tankInfoStr);
        // The mail result is ignored, so the success text is returned even if no mail was sent.
        SendOfficerMail(mailBody);

        return "Der blev oprettet en ny tank.<br />" + done;
    }

    /// <summary>
    /// Doubles single quotes so a value stays inside its SQL string literal; "O'Neil" becomes
    /// "O''Neil". A null input passes through unchanged.
    /// </summary>
    private static string SqlEscape(string input)
    {
        if (input == null) return input;
        return input.Replace("'", "''");
    }

    /// <summary>
    /// Used for the mail subject, which is sent as-is and not HTML-encoded.
    /// </summary>
    private string ReplaceDanishLetters(string input)
    {
        input = input.Replace("Æ", "AE");
        input = input.Replace("æ", "ae");
        input = input.Replace("Ø", "OE");
        input = input.Replace("ø", "oe");
        input = input.Replace("Å", "AA");
        input = input.Replace("å", "aa");
        return input;
    }

    /// <summary>
    /// Runs on the finished HTML so these letters survive the ASCII encoding in SendMail, which
    /// would otherwise turn them into '?'.
    /// </summary>
    private string ChangeSpecialCharToCode(string input)
    {
        input = input.Replace("Æ", "&AElig;");
        input = input.Replace("æ", "&aelig;");
        input = input.Replace("Ø", "&Oslash;");
        input = input.Replace("ø", "&oslash;");
        input = input.Replace("Å", "&Aring;");
        input = input.Replace("å", "&aring;");
        return input;
    }

    private string CreateNewTankMail(string arguments)
    {
        string[] args = arguments.Split('\t');

        string cMapSheetTypeOfProjection = Session["MapSheetTypeOfProjection"].ToString();
        string cMapSheetTypeOfProjectionZone = Session["MapSheetTypeOfProjectionZone"].ToString();
        // Converts only when both coordinates are present. Empty values stay empty in the mail.
        if (!cMapSheetTypeOfProjection.Equals("geo", StringComparison.OrdinalIgnoreCase) && args[12].Length > 0 && args[13].Length > 0)
        {
            GPS mygps = new GPS();
            double eastVal = double.Parse(args[12]);
            double northVal = double.Parse(args[13]);
            LatLng pLatLng = mygps.ToLatLng(new UTM(northVal, eastVal, int.Parse(cMapSheetTypeOfProjectionZone), UTMLat.V));
            args[12] = pLatLng.Longitude.ToString();
            args[13] = pLatLng.Latitude.ToString();
        }

        // The mail body template comes from web_settings. Its #name; style placeholders are filled
        // below.
        string strHtml = GetWebSetting("08");
        // A placeholder replaces empty comments before encoding, so it is encoded like every other
        // field.
        if (args[14].Length == 0) args[14] = "(ingen bemærkning)";
        for (int i = 0; i < args.Length; i++)
        {
            // Encodes every field so database text cannot add markup to the template.
            args[i] = HttpUtility.HtmlEncode(args[i]);
        }
        strHtml = strHtml.Replace("#name;", args[0]);
        strHtml = strHtml.Replace("#address;", args[1]);
        strHtml = strHtml.Replace("#zipTown;", args[2] + " " + args[3]);
        strHtml = strHtml.Replace("#phone;", args[4]);
        strHtml = strHtml.Replace("#email;", args[5]);
        strHtml = strHtml.Replace("#manufactor;", args[6]);
        strHtml = strHtml.Replace("#tankType;", args[7]);
        strHtml = strHtml.Replace("#formationYear;", args[8]);
        strHtml = strHtml.Replace("#diameter;", args[9]);
        strHtml = strHtml.Replace("#depth;", args[10]);
        strHtml = strHtml.Replace("#volume;", args[11]);
        strHtml = strHtml.Replace("#lng;", args[12]);
        strHtml = strHtml.Replace("#lat;", args[13]);
        strHtml = strHtml.Replace("#comments;", args[14]);
        // The link placeholders get dot-decimal coordinates, while the displayed values keep the
        // culture's format.
        strHtml = strHtml.Replace("#linkLng;", args[12].Replace(",", "."));
        strHtml = strHtml.Replace("#linkLat;", args[13].Replace(",", "."));
        // Also applied to the template text itself, not only to the inserted fields.
        return ChangeSpecialCharToCode(strHtml);
    }

    #region Webservice

    /// <summary>
    /// The body is converted to ASCII bytes, which turns any non-ASCII character into '?'. The hash
    /// uses the round-tripped text, so it matches the bytes actually sent.
    /// </summary>
    private bool SendMail(string from, string to, string subject, string body)
    {
        byte[] encodedBody = System.Text.Encoding.ASCII.GetBytes(body);
        string tmpBody = System.Text.Encoding.ASCII.GetString(encodedBody);
        string md5Hash = GetMd5Hash(from + to + subject + tmpBody);

        if (useWsSubstitude)
        {
            // The substitute client also receives the physical path of the Config folder.
            if (wsSubstitute.SendMail(from, to, subject, encodedBody, md5Hash, Server.MapPath("Config")))
            {
                return true;
            }
        }
        else
        {
            if (webService.SendMail(from, to, subject, encodedBody, md5Hash))
            {
                return true;
            }
        }

        // Returns false when the selected client reports failure.
        return false;
    }

    private bool SendOfficerMail(string body)
    {
        string from = GetWebSetting("01");
        string subject = ReplaceDanishLetters(GetWebSetting("07"));
        // Recipients come from one comma-separated setting, with spaces removed. An empty setting
        // still produces one empty address.
        string[] toArr = GetWebSetting("02").Replace(" ", "").Split(',');
        bool status = false;
        for (int i = 0; i < toArr.Length; i++)
        {
            // The status is overwritten on each pass, so the result reflects only the last
            // recipient.
            status = SendMail(from, toArr[i], subject, body);
        }
        return status;
    }

    /// <summary>
    /// Hashes the ASCII bytes of input plus the secret. It always returns 32 lowercase hex
    /// characters.
    /// </summary>
    static string GetMd5Hash(string input)
    {
        MD5 md5Hash = MD5.Create();

        // Convert the input string to a byte array and compute the hash.
        byte[] data = md5Hash.ComputeHash(System.Text.Encoding.ASCII.GetBytes(input + secret));
        md5Hash.Dispose();

        // Create a new Stringbuilder to collect the bytes
        // and create a string.
        StringBuilder sBuilder = new StringBuilder();

        // Loop through each byte of the hashed data 
        // and format each one as a hexadecimal string.
        for (int i = 0; i < data.Length; i++)
        {
            // "x2" writes each byte as two lowercase hex digits, so 10 becomes "0a".
            sBuilder.Append(data[i].ToString("x2"));
        }

        // Return the hexadecimal string.
        return sBuilder.ToString();
    }

    #endregion

    private void SetProgVers()
    {
        TextFromToFile.TextFromFile tff = new TextFromToFile.TextFromFile(this.Page, "");
        System.Collections.ArrayList aryTxt = tff.GetTextFromFileAsArray("Version.txt", false);
        // Shows the first line of Version.txt. An empty file makes this index throw.
        div_progVers.InnerText = aryTxt[0].ToString();
    }

    /// <summary>
    /// Like the other wrappers, a normal request that hits a failure is sent to
    /// ServiceNotAvailable.aspx. During a callback, a redirect cannot be used, so the exception
    /// message reaches the client's OnError function instead.
    /// </summary>
    private string ConnectedToDB()
    {
        try
        {
            if (useWsSubstitude) return wsSubstitute.ConnectedToDB();
            else return webService.ConnectedToDB();
        }
        catch
        {           
            if (!IsCallback)
            {
                // Response.Redirect ends the request here, so the throw below only runs for
                // callbacks.
                Response.Redirect("~/ServiceNotAvailable.aspx");
            }
            throw new ArgumentException("Servicen er ikke tilgængelig i øjeblikket.\nPrøv venligst igen senere.");
        }
    }

    /// <summary>
    /// All reads in this page go through this method. The hash must be computed over exactly the
    /// sql text passed.
    /// </summary>
    private DataSet GetDataFromService(string sql, string hash)
    {
        try
        {
            if (useWsSubstitude) return wsSubstitute.Get(sql, hash);
            else return webService.Get(sql, hash);
        }
        catch
        {           
            if (!IsCallback)
            {
                Response.Redirect("~/ServiceNotAvailable.aspx");
            }
            throw new ArgumentException("Servicen er ikke tilgængelig i øjeblikket.\nPrøv venligst igen senere.");
        }
    }

    private int SetDataToService(string sql, string hash)
    {
        try
        {
            if (useWsSubstitude) return wsSubstitute.Set(sql, hash);
            else return webService.Set(sql, hash);
        }
        catch
        {            
            if (!IsCallback)
            {
                Response.Redirect("~/ServiceNotAvailable.aspx");
            }
            throw new ArgumentException("Servicen er ikke tilgængelig i øjeblikket.\nPrøv venligst igen senere.");
        }
    }

    /// <summary>
    /// Sends several statements in one call, and the caller treats a negative result as failure.
    /// </summary>
    private int SetMultipleDataToService(string[] sql, string hash)
    {
        try
        {
            if (useWsSubstitude) return wsSubstitute.SetMultiple(sql, hash);
            else return webService.SetMultiple(sql, hash);
        }
        catch
        {           
            if (!IsCallback)
            {
                Response.Redirect("~/ServiceNotAvailable.aspx");
            }
            throw new ArgumentException("Servicen er ikke tilgængelig i øjeblikket.\nPrøv venligst igen senere.");
        }
    }

    /// <summary>
    /// Returns one sequence number per table name. GetSaveNewTank asks for one and uses element 0.
    /// </summary>
    private string[] GetMultipleSeqNoFromService(string[] tableName, string hash)
    {
        try
        {
            if (useWsSubstitude) return wsSubstitute.GetMultipleSeq_no(tableName, hash);
            else return webService.GetMultipleSeq_no(tableName, hash);
        }
        catch
        {            
            if (!IsCallback)
            {
                Response.Redirect("~/ServiceNotAvailable.aspx");
            }
            throw new ArgumentException("Servicen er ikke tilgængelig i øjeblikket.\nPrøv venligst igen senere.");
        }
    }

    /// <summary>
    /// Keeps letters, digits, whitespace and punctuation, but drops apostrophes. Symbols are
    /// removed, so "O'Brien St. 4+" becomes "OBrien St. 4". % and _ count as punctuation, so they
    /// remain and act as LIKE wildcards.
    /// </summary>
    private string CleanString(string input)
    {
        // Behold bogstaver, tal, mellemrum og tegnsætning, dog ikke apostrof
        string tmp = "";
        for (int i = 0; i < input.Length; i++)
        {
            if (char.IsLetter(input[i]) || char.IsNumber(input[i]) || char.IsWhiteSpace(input[i]) || char.IsPunctuation(input[i]))
            {
                if (input[i] != char.Parse("'"))
                {
                    tmp += input[i];
                }
            }
        }
        return tmp;
    }

    private void SetCollectSettle()
    {
        // The stored codes are "b" and "s"; the selected value is sent to GetSaveNewTank as
        // args[1].
        DropDownList_TankCollectSettle.Items.Add(new ListItem("Bundfældningstank", "b"));
        DropDownList_TankCollectSettle.Items.Add(new ListItem("Samletank", "s"));
    }

    private void SetTankType()
    {
        string sqlStr = "SELECT opc_tank_type.tank_type, opc_tank_type.tank_type_name FROM opc_tank_type ORDER BY opc_tank_type.tank_type";
        DataSet sourceDS = GetDataFromService(sqlStr, GetMd5Hash(sqlStr));
        for (int i = 0; i < sourceDS.Tables[0].Rows.Count; i++)
        {
            object[] sourceRecord = sourceDS.Tables[0].Rows[i].ItemArray;
            // The list shows the type name and submits the tank_type code, which becomes args[2]
            // on save.
            DropDownList_TankTanktype.Items.Add(new ListItem(sourceRecord[1].ToString(), sourceRecord[0].ToString()));
        }
    }

    private void SetContactInfo()
    {
        // Runs on the first load, so the session must already hold site_seq_no. Rows[0] throws if
        // the site is not visible to the user.
        string sqlStr = Sql_Select_site_Record(Session["site_seq_no"].ToString());
        DataSet sourceDSMA = GetDataFromService(sqlStr, GetMd5Hash(sqlStr));
        object[] sourceRecordMA = sourceDSMA.Tables[0].Rows[0].ItemArray;
        // The read-only address box shows "address, zip town", matching the format of the search
        // results.
        TextBox_Address.Text = sourceRecordMA[1].ToString() + ", " + sourceRecordMA[2] + " " + sourceRecordMA[3];
        div_name.InnerText = sourceRecordMA[0].ToString();
        div_address.InnerText = sourceRecordMA[1].ToString();
        div_zip.InnerText = sourceRecordMA[2].ToString();
        div_town.InnerText = sourceRecordMA[3].ToString();
        // change to lat/lng
        string cMapSheetTypeOfProjection = Session["MapSheetTypeOfProjection"].ToString();
        string cMapSheetTypeOfProjectionZone = Session["MapSheetTypeOfProjectionZone"].ToString();
        // Converted the same way as in GetSpecificAddress, so the map always gets
        // longitude/latitude.
        if (!cMapSheetTypeOfProjection.Equals("geo", StringComparison.OrdinalIgnoreCase))
        {
            GPS mygps = new GPS();
            double eastVal = double.Parse(sourceRecordMA[4].ToString());
            double northVal = double.Parse(sourceRecordMA[5].ToString());
            LatLng pLatLng = mygps.ToLatLng(new UTM(northVal, eastVal, int.Parse(cMapSheetTypeOfProjectionZone), UTMLat.V));
            sourceRecordMA[4] = pLatLng.Longitude.ToString();
            sourceRecordMA[5] = pLatLng.Latitude.ToString();
        }

        // Sæt site koordinater til hidden felt for senere brug ved opstart af map server
        HiddenField_SiteLng.Value = sourceRecordMA[4].ToString().Replace(",", ".");
        HiddenField_SiteLat.Value = sourceRecordMA[5].ToString().Replace(",", ".");
    }

    private void SetGoogleMapsScript()
    {
        string apiKey = GetWebSetting("11");
        // The script scheme follows the request, so a secure page loads the map script over https
        // too. The key comes from web settings.
        string googleMapSrc = "<script src='" + ((this.Page.Request.IsSecureConnection) ? "https" : "http") + "://maps.google.com/maps?file=api&amp;v=2&amp;key=" + apiKey + "' type='text/javascript'></script>";
        this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "googleSource", googleMapSrc);
    }

    private void SetTopImage()
    {
        string imageType = GetWebSetting(WebSettings.SEPTIK.Image);
        // Only the "b" image setting changes the title and header image; any other value keeps the
        // markup defaults.
        if (imageType == "b")
        {
            this.Title = "GeoEnviron WEB - Tømning af bundfældningstanke";
            div_image.Attributes.Add("style", "width:902px; height:96px; font-family:Verdana; font-size:8pt; background-image:url(Septic_bf.jpg);");
        }
    }

    private string GetWebSetting (string settings_code)
    {
        // Reads one value from the SEPTIK module. Rows[0] throws when the code has no row.
        string sqlStr = "SELECT settings_value FROM web_settings WHERE module_code = 'SEPTIK' " +
            "AND settings_code = '" + settings_code + "'";
        
        DataSet sourceDs = GetDataFromService(sqlStr, GetMd5Hash(sqlStr));
        return sourceDs.Tables[0].Rows[0].ItemArray[0].ToString();
    }

    /***********************************************
    *                                              *
    *            PAGE EVENTS                       *
    *                                              *
    ************************************************/
    protected void Page_Load(object sender, EventArgs e)
    {
	
        // Only the exact string "true" selects the substitute client. Otherwise the main client is
        // set to signing before any service call. After this, the callback reference is built for
        // every request type, including callbacks.
        if (System.Configuration.ConfigurationManager.AppSettings["UseWsSubstitude"] == "true")
        {
            useWsSubstitude = true;
        }
        else
        {
            // Set Web Service client Policy to 'Signing'
            webService.SetPolicy("Signing");

        }
        // koden der skal kaldes for at igangsætte callback. Første param er det objekt der skal modtage svaret, og andet param er metodens navn som skal kaldes
        _callbackstr = this.Page.ClientScript.GetCallbackEventReference(this, "Command", "CallBackHandler", "context", "OnError", false);

        // Hvis der ikke findes en session redirectes der
        if ((Session["Contractor"] == null) && (Session["Distribution"] == null))
        {
            // Requires a Contractor or Distribution session, otherwise the user is sent to login.
            // Callbacks are also checked here.
            Response.Redirect("Login.aspx");
            return;
        }

        // Postbacks and callbacks skip the setup below. Callback work runs later in
        // GetCallbackResult.
        if (IsPostBack || IsCallback) return;

        // hvis alt er ok, sættes der parametre op til pag-load. Begynd kun på oprettelse
        
        SetGoogleMapsScript();
        SetTopImage();
        SetProgVers();
        // A failure here redirects to ServiceNotAvailable.aspx, because this is never a callback.
        div_connectedTo.InnerText = ConnectedToDB();
        SetCollectSettle();
        SetTankType();

        // The address search is shown read-only, since the site is taken from the session.
        div_searchText.Attributes.Add("class", "labelReadOnly");
        div_searchAddress.Attributes.Add("class", "labelReadOnly");
        TextBox_Address.CssClass = "textBoxReadOnly";
        TextBox_Address.ReadOnly = true;

        // Runs last and needs the session's site and projection values.
        SetContactInfo();
    }
}
