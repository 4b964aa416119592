/*
 * Shows and edits one tank, which is identified by the session value tank_seq_no. On the first
 * GET, Page_Load fills the two drop-downs and the form with SQL run through either the signed web
 * service or the substitute that an app setting selects. Stored UTM easting/northing becomes
 * longitude/latitude when the session projection is not "geo". Saving is done by client callback:
 * RaiseCallbackEvent stores the argument, GetCallbackResult dispatches on its prefix, and
 * GetSaveTank sends two UPDATE statements as one batch. Every service call carries a GetMd5Hash of
 * its SQL text.
 */
using System;
using WebReference;
using WsGESubstitute;
using System.Data;
using System.Security.Cryptography;
using System.Text;
using System.Configuration;
using ConvertGPS;
using System.Data.SqlTypes;
using System.Web.UI.WebControls;

public partial class TankInfo : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState, System.Web.UI.ICallbackEventHandler
{
    private Service_GeoEnvironWse webService = new Service_GeoEnvironWse();
    private Service_Substitute wsSubstitute = new Service_Substitute();
    protected string _eventArgument = "";
    /// <summary>
    /// Appended to every SQL text before hashing, so each hash sent with a call covers the SQL
    /// followed by this value.
    /// </summary>
    private static string secret = "YOUR_SHARED_SECRET";
    /// <summary>
    /// Set in Page_Load from the UseWsSubstitude app setting; while false, all three service
    /// wrappers call the signed web service.
    /// </summary>
    private bool useWsSubstitude;

    /// <summary>
    /// Client script that starts a callback, rebuilt on every Page_Load with Command as argument,
    /// CallBackHandler and OnError as client handlers, and asynchronous set to false.
    /// </summary>
    protected string _callbackstr;

    #region ICallbackEventHandler Members

    /// <summary>
    /// ASP.NET calls this before GetCallbackResult on the same page instance, so the field carries
    /// the argument from one call to the other.
    /// </summary>
    void System.Web.UI.ICallbackEventHandler.RaiseCallbackEvent(string eventArgument)
    {
        _eventArgument = eventArgument;
    }

    #endregion

    #region ICallbackEventHandler Members

    /// <summary>
    /// A save is only carried out while Session["Distribution"] is null, which matches the button
    /// Page_Load disables; an unknown prefix or a blocked save returns "Error in callback".
    /// </summary>
    string System.Web.UI.ICallbackEventHandler.GetCallbackResult()
    {
        string ret = "Error in callback";

        if (_eventArgument.StartsWith("GetCallBackTest:"))
        {
            return GetCallBackTest();
        }
        else if (_eventArgument.StartsWith("GetSaveTank:") && Session["Distribution"] == null)
        {
            return GetSaveTank(_eventArgument.Substring("GetSaveTank:".Length));
        }

        return ret;
    }

    #endregion

    private string GetCallBackTest()
    {
        return "Succes";
    }

    /// <summary>
    /// Doubles single quotes so a value can sit inside a quoted SQL literal, e.g. O'Neil becomes
    /// 'O''Neil'.
    /// </summary>
    private static string EscapeSql(string value)
    {
        return value.Replace("'", "''");
    }

    /// <summary>
    /// Expects at least ten tab-separated fields in this order: manufacturer, collect/settle code,
    /// tank type, year, diameter, depth, volume, x/longitude, y/latitude, comments; fewer throws
    /// IndexOutOfRangeException. Fields 1, 2 and 6 are always quoted, even when empty, while the
    /// other optional fields become NULL when empty.
    /// </summary>
    private string GetSaveTank(string arguments)
    {
        string[] values = arguments.Split('\t');
        // Throws NullReferenceException if the session holds no tank_seq_no.
        string tank_seq_no = Session["tank_seq_no"].ToString();
        #region Udfyld felter
        string change = "'" + DateTime.Now.ToString("yyyy-MM-dd") + "'";
        string changeBy = "'WEB'";
        string valueManufactor = "NULL";
        string valueCollectSettle = "'" + EscapeSql(values[1]) + "'";
        string valueTankType = "'" + EscapeSql(values[2]) + "'";
        string valueFormation = "NULL";
        // A decimal comma becomes a point for SQL, e.g. "12,5" is written as '12.5'.
        string valueTotalVol = "'" + EscapeSql(values[6].Replace(",", ".")) + "'";
        string valueX_Coor = "NULL";
        string valueY_Coor = "NULL";
        string valueComments = "NULL";
        if (values[0].Length > 0)
        {
            valueManufactor = "'" + EscapeSql(values[0]) + "'";
        }
        if (values[3].Length > 0)
        {
            valueFormation = "'" + EscapeSql(values[3]) + "'";
        }
        if (values[7].Length > 0)
        {
            valueX_Coor = "'" + EscapeSql(values[7].Replace(",", ".")) + "'";
        }
        if (values[8].Length > 0)
        {
            valueY_Coor = "'" + EscapeSql(values[8].Replace(",", ".")) + "'";
        }
        if (values[9].Length > 0)
        {
            valueComments = "'" + EscapeSql(values[9]) + "'";
        }
        #endregion

        #region Comput UTM koordinat evt.
        string projection = Session["MapSheetTypeOfProjection"].ToString();
        string zone = Session["MapSheetTypeOfProjectionZone"].ToString();
        
        #region Beregn UTM koordinater hvis det er lat/lng som er indtastet
        // Only for a non-geo projection, and only when both coordinates are present: the typed
        // values are read as longitude (7) and latitude (8) and replaced by UTM easting/northing
        // in the session zone. Under "geo", the values from the block above are stored as entered.
        if (!projection.Equals("geo", StringComparison.OrdinalIgnoreCase) && values[7].Length > 0 && values[8].Length > 0)
        {
            GPS gps = new GPS();
            double x;
            double y;
            // Points are turned into commas before double.Parse, so the parse assumes the thread
            // culture uses a comma as decimal separator.
            x = double.Parse(values[7].Replace(".", ","));
            y = double.Parse(values[8].Replace(".", ","));
            // LatLng takes latitude (y) first, then longitude (x).
            UTM utm = gps.ToUTM( (new LatLng(y,x,Convert.ToInt32(zone))));
            // Easting/northing are formatted by the current culture, so the comma is switched back
            // to a point for SQL.
            valueX_Coor = "'" + utm.Easting.ToString().Replace(",",".") + "'";
            valueY_Coor = "'" + utm.Northing.ToString().Replace(",", ".") + "'";
        }
        #endregion
        #endregion

        #region udfyld felter for annen del
        string diameter = "NULL";
        string depth = "NULL";
        // The same field 6 that feeds total_vol is also written as the collect system volume.
        string valueVolume = "'" + EscapeSql(values[6].Replace(",", ".")) + "'";
        if (values[4].Length > 0)
        {
            diameter = "'" + EscapeSql(values[4].Replace(",", ".")) + "'";
        }
        if (values[5].Length > 0)
        {
            depth = "'" + EscapeSql(values[5].Replace(",", ".")) + "'";
        }
        #endregion

        string[] command = new string[2];

        #region sql 1
        command[0] =
            "UPDATE opc_tank " +
            "SET " +
                "manufactor = " + valueManufactor + ", " +
                "collect_settle = " + valueCollectSettle + ", " +
                "type_settling_tank = " + valueTankType + ", " +
                "from_year = " + valueFormation + ", " +
                "total_vol = " + valueTotalVol + ", " +
                "x_coor = " + valueX_Coor + ", " +
                "y_coor = " + valueY_Coor + ", " +
                "comments = " + valueComments + ", " +
                "changed = " + change + ", " +
                "changed_by = " + changeBy + " " +
            "WHERE " +
                "tank_seq_no = " + tank_seq_no + "";
        #endregion

        #region sql 2
        command[1] =
            "UPDATE opc_collect_system " +
            "SET " +
                "diameter = " + diameter + ", " +
                "depth = " + depth + ", " +
                "volume = " + valueVolume + ", " +
                "changed = " + change + ", " +
                "changed_by = " + changeBy + " " +
            "WHERE " +
                "tank_seq_no = " + tank_seq_no + "";
        #endregion

        // The hash covers command[0] followed by command[1], so their order must match the array
        // sent. A negative result is shown as a failure with its code; zero or more counts as
        // saved.
        int returnInt = SetMultipleDataToService(command, GetMd5Hash(command[0] + command[1]));
        if (returnInt < 0)
        {
            return "ERROR: Tankoplysningerne kunne IKKE opdateres! Fejlkode: " + returnInt;

        }
        else
        {
            return "Tankoplysningerne er blevet gemt.";
        }

    }

    /// <summary>
    /// Hashes the ASCII bytes of input plus secret and returns lower-case hex, two digits per byte
    /// (32 characters). ASCII encoding turns characters such as æ or ø into '?' before hashing.
    /// </summary>
    private static string GetMd5Hash(string input)
    {
        MD5 md5Hash = MD5.Create();

        byte[] data = md5Hash.ComputeHash(ASCIIEncoding.ASCII.GetBytes(input + secret));
        md5Hash.Dispose();

        StringBuilder sBuilder = new StringBuilder();

        for (int i = 0; i < data.Length; i++)
            sBuilder.Append(data[i].ToString("x2"));

        return sBuilder.ToString();
    }

    /// <summary>
    /// On any exception, a normal request is redirected to ServiceNotAvailable.aspx;
    /// Response.Redirect ends the response there. In a callback the ArgumentException is thrown
    /// instead and reaches the client OnError handler. SetDataToService and
    /// SetMultipleDataToService handle failures the same way.
    /// </summary>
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
            if(!this.IsCallback)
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
            if (!this.IsCallback)
                Response.Redirect("~/ServiceNotAvailable.aspx");
            throw new ArgumentException("Servicen er ikke tilgængelig i øjeblikket.\nPrøv venligst igen senere.");
        }
    }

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
            if (!this.IsCallback)
                Response.Redirect("~/ServiceNotAvailable.aspx");
            throw new ArgumentException("Servicen er ikke tilgængelig i øjeblikket.\nPrøv venligst igen senere.");
        }
    }

    /// <summary>
    /// The values "b" and "s" must match the collect_settle codes stored in opc_tank, because
    /// SetTankInfo selects the list item by value.
    /// </summary>
    private void SetCollectSettle()
    {
        DropDownList_TankCollectSettle.Items.Add(new ListItem("Bundfældningstank", "b"));
        DropDownList_TankCollectSettle.Items.Add(new ListItem("Samletank", "s"));
    }

    /// <summary>
    /// The list item text is tank_type_name (column 1) and its value is tank_type (column 0), so
    /// SetTankInfo can select it by the stored code.
    /// </summary>
    private void SetTankType()
    {
        string sql =
            "SELECT " +
                "opc_tank_type.tank_type, " +
                "opc_tank_type.tank_type_name " +
            "FROM " +
                "opc_tank_type " +
            "ORDER BY " +
                "opc_tank_type.tank_type";

        DataSet ds = GetDataFromService(sql, GetMd5Hash(sql));
        for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
        {
            object[] row = ds.Tables[0].Rows[i].ItemArray;
            DropDownList_TankTanktype.Items.Add(new ListItem(row[1].ToString(), row[0].ToString()));
        }
    }

    /// <summary>
    /// Must run after both drop-downs are filled, since setting SelectedValue to a value not in the
    /// list throws. If the mapsheet join finds no row for the session projection, Rows[0] throws.
    /// </summary>
    private void SetTankInfo()
    {
        string projection = Session["MapSheetTypeOfProjection"].ToString();
        string zone = Session["MapSheetTypeOfProjectionZone"].ToString();
        GPS gps = new GPS();

        string sql = 
            "SELECT " +
                "t.manufactor, " +
                "t.collect_settle, " +
                "t.type_settling_tank, " +
                "t.from_year, " +
                "s.diameter, " +
                "s.depth, " +
                "t.total_vol, " +
                "t.x_coor, " +
                "t.y_coor, " +
                "t.comments, " +
                "m.x_coor, " +
                "m.y_coor " +
            "FROM " +
                "opc_tank t " +
                "JOIN opc_collect_system s ON " +
                    "t.tank_seq_no = s.tank_seq_no " +
                "JOIN x_site_mapsheet m ON " +
                    "m.site_seq_no = t.site_seq_no AND m.coor_no = 0 " +
                "JOIN mapsheet maps ON " +
                    "maps.mapsheet_id = m.mapsheet_id AND maps.type_of_projection = '" + projection + "' " +
            "WHERE " +
                "t.tank_seq_no = " + Session["tank_seq_no"].ToString();

        // Indexes follow the SELECT order: 0–9 are the form fields and 10–11 are the site's
        // coordinates from x_site_mapsheet.
        object[] row = GetDataFromService(sql, GetMd5Hash(sql)).Tables[0].Rows[0].ItemArray;

        #region Convert coordinates
        #region Site Coordinates
        // The site point is always converted here, and the tank point only when both of its
        // coordinates are non-empty. UTM takes northing before easting, and the results overwrite
        // x with longitude and y with latitude.
        if (!projection.Equals("geo", StringComparison.OrdinalIgnoreCase))
        {
            double easting = double.Parse(row[10].ToString());
            double northing = double.Parse(row[11].ToString());
            LatLng result = gps.ToLatLng(new UTM(northing, easting, Convert.ToInt32(zone)));

            row[10] = result.Longitude.ToString();
            row[11] = result.Latitude.ToString();

            #region Comput lat lon fra UTM koordinat evt.
            if (row[7].ToString().Length > 0 && row[8].ToString().Length > 0)
            {
                easting = double.Parse(row[7].ToString());
                northing = double.Parse(row[8].ToString());
                result = gps.ToLatLng(new UTM(northing, easting, Convert.ToInt32(zone)));

                row[7] = result.Longitude.ToString();
                row[8] = result.Latitude.ToString();
            }
            #endregion
        }
        #endregion
        #endregion



        TextBox_TankManufactor.Text = row[0].ToString();
        DropDownList_TankCollectSettle.SelectedValue = row[1].ToString();
        DropDownList_TankTanktype.SelectedValue = row[2].ToString();
        TextBox_TankFormationYear.Text = row[3].ToString();
        TextBox_TankDiameter.Text = row[4].ToString();
        TextBox_TankDepth.Text = row[5].ToString();
        TextBox_TankVolume.Text = row[6].ToString();
        TextBox_TankLng.Text = row[7].ToString();
        TextBox_TankLat.Text = row[8].ToString();
        TextBox_TankComments.Text = row[9].ToString();

        // A point separator is used so client script can read the values regardless of the server
        // culture.
        HiddenField_SiteLng.Value = row[10].ToString().Replace(",", ".");
        HiddenField_SiteLat.Value = row[11].ToString().Replace(",", ".");

        // Selects the other tanks on the same site that have both coordinates, excluding the
        // current tank.
        sql =
            "SELECT " +
                "t.x_coor, " +
                "t.y_coor " +
            "FROM " +
                "opc_tank t " +
            "WHERE " +
                "t.tank_seq_no <> " + Session["tank_seq_no"].ToString() + " AND " +
                "t.x_coor IS NOT NULL AND " +
                "t.y_coor IS NOT NULL AND " +
                "t.site_seq_no = (SELECT x.site_seq_no FROM opc_tank x WHERE x.tank_seq_no = " + Session["tank_seq_no"].ToString() + ")";

        DataSet ds = GetDataFromService(sql, GetMd5Hash(sql));

        // Result format is the row count, then "$lng£lat" for each tank, e.g. two tanks give
        // "2$9.5£56.1$9.6£56.2"; with no tanks it is "0".
        string otherTanks = ds.Tables[0].Rows.Count.ToString();
        for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
        {
            #region Convert coordinates
            object[] otherRow = ds.Tables[0].Rows[i].ItemArray;
            if (!projection.Equals("geo", StringComparison.OrdinalIgnoreCase))
            {
                double easting = double.Parse(otherRow[0].ToString());
                double northing = double.Parse(otherRow[1].ToString());
                LatLng result = gps.ToLatLng(new UTM(northing, easting, Convert.ToInt32(zone)));
                otherRow[0] = result.Longitude.ToString();
                otherRow[1] = result.Latitude.ToString();
            }
            #endregion
            otherTanks += "$" + otherRow[0].ToString().Replace(",", ".") + "£" + otherRow[1].ToString().Replace(",", ".");
        }
        HiddenField_OtherTankLngLat.Value = otherTanks;
    }

    /// <summary>
    /// The API key is the web setting with code "11", and the script URL uses https or http to
    /// match the current request.
    /// </summary>
    private void SetGoogleMapsScript()
    {
        string key = GetWebSetting("11");
        string scriptString = "<script src='" + ((this.Page.Request.IsSecureConnection) ? "https" : "http") + "://maps.google.com/maps?file=api&amp;v=2&amp;key=" + key + "' type='text/javascript'></script>";
        this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "googleSource", scriptString);
    }

    /// <summary>
    /// Returns the first column of the first row for this code under module SEPTIK; no matching row
    /// throws.
    /// </summary>
    private string GetWebSetting(string settings_code)
    {
        string sql =
                "SELECT  " +
                    "settings_value " +
                "FROM " +
                    "web_settings " +
                "WHERE " +
                    "module_code = 'SEPTIK' AND " +
                    "settings_code = '" + settings_code + "'";

        DataSet ds = GetDataFromService(sql, GetMd5Hash(sql));

        return ds.Tables[0].Rows[0].ItemArray[0].ToString();
    }

    /// <summary>
    /// Runs on every request, callbacks included, so the service choice and the Signing policy are
    /// in place before any service call.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        if (ConfigurationManager.AppSettings["UseWsSubstitude"] == "true")
        {
            useWsSubstitude = true;
        }
        else
        {
            webService.SetPolicy("Signing");
        }

        this._callbackstr = this.Page.ClientScript.GetCallbackEventReference(this,
                "Command", "CallBackHandler", "context", "OnError", false);

        // Data loading is skipped on postbacks and callbacks. SetCollectSettle and SetTankType
        // must come before SetTankInfo, which selects items in those lists.
        if (!IsPostBack && !IsCallback)
        {
            SetGoogleMapsScript();
            SetCollectSettle();
            SetTankType();
            SetTankInfo();

            // Matches the Distribution check in GetCallbackResult, which refuses a save even if
            // the callback is sent anyway.
            if (Session["Distribution"] != null)
            {
                Button_SaveTank.Disabled = true;
            }
        }
    }
}
