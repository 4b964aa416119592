/*
 * Serves a route-planning page where users group sites into weekly collection routes within a
 * district and see them on a map. On the first plain request, Page_Load fills the firm and week
 * dropdowns, the map script, the header image, the version and the connection text. After that,
 * browser callbacks send "Command:payload" strings; GetCallbackResult dispatches them to handlers
 * that build SQL, send it with a keyed MD5 hash to a web service, and return tab-separated text
 * mixed with HTML fragments. Session carries the shared state: address_seq_no, district_code,
 * route_seq_no and the map projection values. Handlers read what earlier handlers stored, so
 * districts must be loaded before routes, maps or saves work.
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
using System.Security.Cryptography;
using System.Text;
using TextFromToFile;
using System.IO;
using System.Data.SqlClient;
using ConvertGPS;

public class RoutePlanning : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState, System.Web.UI.ICallbackEventHandler
{
    protected HtmlAnchor div_progVers;
    protected HtmlGenericControl div_image;
    protected HtmlGenericControl keepFirmDisabled;
    protected DropDownList DropDownList_Firm;
    protected DropDownList DropDownList_District;
    protected HtmlGenericControl div_routes;
    protected HtmlGenericControl div_connectedTo;
    protected TextBox TextBox_RouteName;
    protected DropDownList DropDownList_WeekBegin;
    protected DropDownList DropDownList_WeekEnd;
    protected TextBox TextBox_Address;
    protected HtmlForm form1;

    /// <summary>
    /// Main outgoing service. Each service wrapper uses it unless useWsSubstitude is true;
    /// Page_Load sets a signing policy on it only in that case.
    /// </summary>
    private WebReference.Service_GeoEnvironWse webService = new WebReference.Service_GeoEnvironWse();       		    // Udgående webservice.
    /// <summary>
    /// Alternative service, used by every wrapper instead of webService when useWsSubstitude is
    /// true.
    /// </summary>
    private WsGESubstitute.Service_Substitute wsSubstitute = new WsGESubstitute.Service_Substitute();               // Udgående webservice til remote test.
    /// <summary>
    /// Alternating row classes, indexed with i % 2, so rows 0, 1, 2 get record1, record2, record1.
    /// </summary>
    private string[] cssClass = { "record1", "record2" };
    /// <summary>
    /// Starts false on every request; Page_Load sets it from the UseWsSubstitude app setting before
    /// any service call.
    /// </summary>
    private bool useWsSubstitude = false;
    /// <summary>
    /// Client-side call expression built in Page_Load. It names CallBackHandler as the success
    /// handler and OnError as the error handler.
    /// </summary>
    protected string _callbackstr;
    /// <summary>
    /// Written by RaiseCallbackEvent and read by GetCallbackResult, which the framework calls in
    /// that order. It stays "" on non-callback requests.
    /// </summary>
    protected string _eventArgument = "";
    /// <summary>
    /// Appended to every string hashed in GetMd5Hash, so each hash depends on this value as well as
    /// on the statement text.
    /// </summary>
    private static string secret = "YOUR_SHARED_SECRET";

    #region private functions

    /// <summary>
    /// Returns "" for null and otherwise doubles each single quote, so "O'Hara" becomes "O''Hara".
    /// Callers add the surrounding quotes themselves.
    /// </summary>
    private static string SqlText(string value)
    {
        return (value == null) ? "" : value.Replace("'", "''");
    }
    /// <summary>
    /// Returns the parsed number in canonical form, or the bare keyword NULL when parsing fails.
    /// For example, "007" gives "7" and "12a" gives "NULL".
    /// </summary>
    private static string SqlNumber(string value)
    {
        long number;
        return long.TryParse(value, out number) ? number.ToString() : "NULL";
    }
    /// <summary>
    /// Builds an INSERT ... SELECT of literal values. route_seq_no and district_code come from
    /// Session, so both must be set first; GetRouteSave stores a fresh route number before calling
    /// this. The date is the server's local date as yyyy-MM-dd.
    /// </summary>
    private string Sql_Insert_ind_district_route_Record(string a_route_name, string a_week_begin, string a_week_end)
    {
        string insertCreated_route_seq_no = Session["route_seq_no"].ToString();
        string insertCreated_district_code = "'" + SqlText(Session["district_code"].ToString()) + "'";
        string insertCreated_route_name = "'" + SqlText(a_route_name) + "'";
        string insertCreated_week_begin = "'" + SqlText(a_week_begin) + "'";
        string insertCreated_week_end = "'" + SqlText(a_week_end) + "'";
        string insertCreated_created = "'" + DateTime.Now.ToString("yyyy-MM-dd") + "'";
        string insertCreated_created_by = "'WEB'";

        return "INSERT INTO ind_district_route (route_seq_no, district_code, route_name, week_begin, week_end" +
                ", created, created_by) SELECT " +
                insertCreated_route_seq_no + ", " + insertCreated_district_code + ", " + insertCreated_route_name + ", " +
                insertCreated_week_begin + ", " + insertCreated_week_end + ", " +
                insertCreated_created + ", " + insertCreated_created_by;
    }
    /// <summary>
    /// Updates name and weeks of the route in Session["route_seq_no"] and stamps
    /// changed/changed_by; created fields are left untouched.
    /// </summary>
    private string Sql_Update_ind_district_route_Record(string a_route_name, string a_week_begin, string a_week_end)
    {
        string updateCreated_route_seq_no = Session["route_seq_no"].ToString();
        string updateCreated_route_name = "'" + SqlText(a_route_name) + "'";
        string updateCreated_week_begin = "'" + SqlText(a_week_begin) + "'";
        string updateCreated_week_end = "'" + SqlText(a_week_end) + "'";
        string updateCreated_changed = "'" + DateTime.Now.ToString("yyyy-MM-dd") + "'";
        string updateCreated_changed_by = "'WEB'";

        return "UPDATE ind_district_route SET route_name = " + updateCreated_route_name + ", week_begin = " + updateCreated_week_begin +
                ", week_end = " + updateCreated_week_end + ", changed = " + updateCreated_changed + ", changed_by = " + updateCreated_changed_by +
                " WHERE route_seq_no = " + updateCreated_route_seq_no;
    }
    /// <summary>
    /// Removes every element of the session route; GetRouteSave runs this before reinserting the
    /// submitted sites.
    /// </summary>
    private string Sql_Delete_ind_district_route_element_Records()
    {
        return "DELETE FROM ind_district_route_element WHERE route_seq_no = " + Session["route_seq_no"].ToString();
    }
    /// <summary>
    /// One element row for the session route. A non-numeric site number becomes the NULL keyword
    /// through SqlNumber.
    /// </summary>
    private string Sql_Insert_ind_district_route_element_Record(string a_site_seq_no)
    {
        string insertCreated_route_seq_no = Session["route_seq_no"].ToString();
        string insertCreated_site_seq_no = SqlNumber(a_site_seq_no);
        string insertCreated_created = "'" + DateTime.Now.ToString("yyyy-MM-dd") + "'";
        string insertCreated_created_by = "'WEB'";

        return "INSERT INTO ind_district_route_element (route_seq_no, site_seq_no" +
                ", created, created_by) SELECT " +
                insertCreated_route_seq_no + ", " + insertCreated_site_seq_no + ", " +
                insertCreated_created + ", " + insertCreated_created_by;
    }

    #endregion

    #region callback functions

    /// <summary>
    /// Only stores the argument; all work happens in GetCallbackResult.
    /// </summary>
    void System.Web.UI.ICallbackEventHandler.RaiseCallbackEvent(string eventArgument)
    {
        _eventArgument = eventArgument;
    }

    /// <summary>
    /// Dispatches on the command prefix and passes the text after the prefix to the handler.
    /// GetRouteDelete and GetRouteElements ignore the payload and act on Session["route_seq_no"].
    /// An unknown prefix returns the error text below.
    /// </summary>
    string System.Web.UI.ICallbackEventHandler.GetCallbackResult()
    {
        string returnValue = "Error in callback";

        if (_eventArgument.StartsWith("GetCallBackTest:"))
        {
            return GetCallBackTest();
        }
        else if (_eventArgument.StartsWith("GetDistricts:"))
        {
            return GetDistricts(_eventArgument.Substring("GetDistricts:".Length));
        }
        else if (_eventArgument.StartsWith("GetRoutes:"))
        {
            return GetRoutes(_eventArgument.Substring("GetRoutes:".Length), true);
        }
        else if (_eventArgument.StartsWith("GetMap:"))
        {
            return GetMap(_eventArgument.Substring("GetMap:".Length));
        }
        else if (_eventArgument.StartsWith("GetAddresses:"))
        {
            return GetAddresses(_eventArgument.Substring("GetAddresses:".Length));
        }
        else if (_eventArgument.StartsWith("GetRouteSave:"))
        {
            return GetRouteSave(_eventArgument.Substring("GetRouteSave:".Length));
        }
        else if (_eventArgument.StartsWith("GetRouteDelete:"))
        {
            return GetRouteDelete();
        }
        else if (_eventArgument.StartsWith("GetRouteElements:"))
        {
            return GetRouteElements();
        }

        return returnValue;
    }

    private string GetCallBackTest()
    {
        // Fixed reply that lets the client confirm the callback path works.
        return "Succes";
    }
    /// <summary>
    /// Without a "Distribution" session the argument is replaced by the session's own
    /// address_seq_no, so such users only reach their own firm's districts. The reply is the row
    /// count followed by tab-separated code/name pairs. For two districts it looks like
    /// "2\tA\tNorth\tB\tSouth\t", followed by the routes of the first district.
    /// </summary>
    private string GetDistricts(string address_seq_no)
    {
        if (Session["Distribution"] == null)
            address_seq_no = Session["address_seq_no"].ToString();
        Session["address_seq_no"] = address_seq_no;

        string sql = "SELECT ind_district.code, ind_district.name FROM ind_district WHERE ind_district.sys_type = 'o' AND ind_district.address_seq_no = " + SqlNumber(address_seq_no) + " ORDER BY ind_district.name";
        DataSet myDataSet = GetDataFromService(sql, GetMd5Hash(sql));

        StringBuilder theOutput = new StringBuilder(myDataSet.Tables[0].Rows.Count.ToString());
        for (int i = 0; i < myDataSet.Tables[0].Rows.Count; i++)
        {
            object[] parms = myDataSet.Tables[0].Rows[i].ItemArray;
            theOutput.Append("\t" + parms[0].ToString() + "\t" + parms[1].ToString());
        }

        // Vis ruter under de fundne zoner.
        if (myDataSet.Tables[0].Rows.Count > 0)
        {
            // initRouteList true makes GetRoutes select the first route of the first district.
            return theOutput.ToString() + "\t" + GetRoutes(myDataSet.Tables[0].Rows[0].ItemArray[0].ToString(), true);
        }

        return theOutput.ToString();
    }
    /// <summary>
    /// For non-Distribution sessions the district must belong to the session address; otherwise it
    /// answers as if there were no routes. On success it stores the district, lists its routes with
    /// element counts, and appends the map part for Session["route_seq_no"]. With initRouteList
    /// true the first listed route becomes the selection; with false the current selection is kept.
    /// </summary>
    private string GetRoutes(string district_code, bool initRouteList)
    {
        string sqlFirm = "SELECT code FROM ind_district WHERE code = '" + SqlText(district_code) + "' AND address_seq_no = " + SqlNumber((string)Session["address_seq_no"]);
        if (Session["Distribution"] == null && GetDataFromService(sqlFirm, GetMd5Hash(sqlFirm)).Tables[0].Rows.Count == 0)
            return "Ingen ruter\t0";

        Session["district_code"] = district_code;

        string sql = "SELECT route_seq_no, route_name, week_begin, week_end, (SELECT count(*) FROM ind_district_route_element WHERE ind_district_route_element.route_seq_no = ind_district_route.route_seq_no) FROM ind_district_route WHERE district_code = '" + SqlText(district_code) + "' ORDER BY week_begin, week_end, route_name";
        DataSet myDataSet = GetDataFromService(sql, GetMd5Hash(sql));

        StringBuilder theOutput = new StringBuilder();
        if (myDataSet.Tables[0].Rows.Count > 0)
        {
            if (initRouteList)
                Session["route_seq_no"] = myDataSet.Tables[0].Rows[0].ItemArray[0].ToString();

            for (int i = 0; i < myDataSet.Tables[0].Rows.Count; i++)
            {
                object[] parms = myDataSet.Tables[0].Rows[i].ItemArray;
                theOutput.Append(CreateRecord_Route(parms, cssClass[i % 2]));
            }

            return theOutput.ToString() + "\t" + GetMapElements(Session["route_seq_no"].ToString());
        }

        // The "0" takes the place of the map element count that a non-empty reply carries after
        // the tab.
        return "Ingen ruter\t0";
    }
    /// <summary>
    /// Builds the three-row HTML block shown for one site on the map: name, address, and postal
    /// code with town.
    /// </summary>
    private string CreateMapMessage(string site_seq_no, string name, string address, string zipTown)
    {
        return "<table border=\"0\" cellpadding=\"1\" cellspacing=\"1\" style=\"font-family:Verdana; font-size:8pt;\"><tr><td style=\"width:200px; padding-left:4px;\">" + name + "</td></tr>" +
                    "<tr><td style=\"width:200px; padding-left:4px;\">" + address + "</td></tr>" +
                    "<tr><td style=\"width:200px; padding-left:4px;\">" + zipTown + "</td></tr></table>";
    }
    /// <summary>
    /// Needs both projection values in Session. It selects each site of the route with its first
    /// coordinate (coor_no 0) on a map sheet of that projection, ordered by road name (or address)
    /// and house numbers. Each site becomes "$seq£x£y£html£0"; the reply is the count, the records,
    /// a tab, then the address list.
    /// </summary>
    private string GetMapElements(string route_seq_no)
    {
        string map_Projection = Session["MapSheetTypeOfProjection"].ToString();
        string map_Zone = Session["MapSheetTypeOfProjectionZone"].ToString();

        GPS gps = new GPS();

        string sql = "SELECT site.site_seq_no, x_site_mapsheet.x_coor, x_site_mapsheet.y_coor" +
                        ", site.site_name, site.site_address, site.postal_codes_id" +
                        ", (SELECT postal_codes_name FROM postal_codes WHERE postal_codes_id = site.postal_codes_id)" +
                        " FROM site JOIN x_site_mapsheet ON x_site_mapsheet.site_seq_no = site.site_seq_no AND x_site_mapsheet.coor_no = 0" +
                        " JOIN mapsheet ON mapsheet.mapsheet_id = x_site_mapsheet.mapsheet_id AND mapsheet.type_of_projection = '" + map_Projection + "'" +
                        " LEFT OUTER JOIN road_codes ON road_codes.road_code = site.road_code" +
                        " WHERE site.site_seq_no IN (SELECT site_seq_no FROM ind_district_route_element WHERE route_seq_no = " + route_seq_no + ")" +
                        " ORDER BY COALESCE(road_codes.road_name_1, site.site_address), site.house_no_1, site.house_no_2";
        DataSet myDataSet = GetDataFromService(sql, GetMd5Hash(sql));

        StringBuilder theOutput = new StringBuilder(myDataSet.Tables[0].Rows.Count.ToString());
        for (int i = 0; i < myDataSet.Tables[0].Rows.Count; i++)
        {
            object[] parms = myDataSet.Tables[0].Rows[i].ItemArray;

            // Konvertere UTM-koordinater til GPS.
            if (!map_Projection.Equals("geo", StringComparison.OrdinalIgnoreCase))
            {
                double x_coor = double.Parse(parms[1].ToString());
                double y_coor = double.Parse(parms[2].ToString());

                LatLng latLng = gps.ToLatLng(new UTM(y_coor, x_coor, Int32.Parse(map_Zone), UTMLat.Default));

                parms[1] = latLng.Longitude.ToString();
                parms[2] = latLng.Latitude.ToString();
            }

            // Decimal commas become dots, so "12,5683" is sent as "12.5683" whatever the server
            // culture.
            theOutput.Append("$" + parms[0].ToString() + "£" + parms[1].ToString().Replace(",", ".") + "£" + parms[2].ToString().Replace(",", ".") +
                            "£" + CreateMapMessage(parms[0].ToString(), parms[3].ToString(), parms[4].ToString(), parms[5].ToString() + " " + parms[6].ToString()) + "£0");
        }

        // Vis liste over alle adresser.
        return theOutput.ToString() + "\t" + GetListElements(myDataSet);
    }
    /// <summary>
    /// Reuses the map DataSet, so list rows appear in the same order as the map markers.
    /// </summary>
    private string GetListElements(DataSet myDataSet)
    {
        StringBuilder theOutput = new StringBuilder();
        for (int i = 0; i < myDataSet.Tables[0].Rows.Count; i++)
        {
            object[] parms = myDataSet.Tables[0].Rows[i].ItemArray;
            theOutput.Append(CreateRecord_Address(parms, cssClass[i % 2]));
        }

        return theOutput.ToString();
    }
    /// <summary>
    /// Switches the selection only when the route belongs to the session district; otherwise the
    /// old selection stays. The list is then rebuilt without resetting it.
    /// </summary>
    private string GetMap(string route_seq_no)
    {
        string sql = "SELECT route_seq_no FROM ind_district_route WHERE route_seq_no = " + SqlNumber(route_seq_no) + " AND district_code = '" + SqlText(Session["district_code"].ToString()) + "'";
        if (GetDataFromService(sql, GetMd5Hash(sql)).Tables[0].Rows.Count > 0)
            Session["route_seq_no"] = SqlNumber(route_seq_no);

        return GetRoutes(Session["district_code"].ToString(), false);
    }
    /// <summary>
    /// Sends both queries in one call, hashed over their concatenation. The first result must have
    /// a row, so the session route must exist. Reply: name, week begin, week end, site count, then
    /// seq/text pairs, all tab-separated.
    /// </summary>
    private string GetRouteElements()
    {
        string[] sql = { "SELECT route_name, week_begin, week_end FROM ind_district_route WHERE route_seq_no = " + Session["route_seq_no"].ToString(),
                            "SELECT site.site_seq_no, site.site_address + ', ' + site.postal_codes_id + ' ' + (SELECT postal_codes_name FROM postal_codes WHERE postal_codes_id = site.postal_codes_id) FROM site WHERE site.site_seq_no IN (SELECT site_seq_no FROM ind_district_route_element WHERE route_seq_no = " + Session["route_seq_no"].ToString() + ") ORDER BY site.postal_codes_id, site.site_address" };

        DataSet myDataSet = GetMultipleDataFromService(sql, GetMd5Hash(sql[0] + sql[1]));

        // Retunere data for valgte rute.
        object[] parms = myDataSet.Tables[0].Rows[0].ItemArray;
        string resultString = parms[0].ToString() + "\t" + parms[1].ToString() + "\t" + parms[2].ToString();

        // Tilføje antal/data til ruten.
        resultString = resultString + "\t" + myDataSet.Tables[1].Rows.Count.ToString();
        for (int i = 0; i < myDataSet.Tables[1].Rows.Count; i++)
        {
            parms = myDataSet.Tables[1].Rows[i].ItemArray;
            resultString = resultString + "\t" + parms[0].ToString() + "\t" + parms[1].ToString();
        }

        return resultString;
    }
    /// <summary>
    /// arguments is "flag\tsearch". Flag "0" includes sites already in any route; any other value
    /// excludes them. Results are limited to 100 sites that have a status in the session district,
    /// a coordinate in the current projection, and a tank whose collect_system is 'j'.
    /// </summary>
    private string GetAddresses(string arguments)
    {
        string map_Projection = Session["MapSheetTypeOfProjection"].ToString();

        string[] getParms = arguments.Split('\t');

        // The trailing space separates this clause from the ORDER BY appended after it.
        string whereRouteElement = "AND site.site_seq_no NOT IN (SELECT site_seq_no FROM ind_district_route_element) ";
        if (getParms[0].Equals("0"))
            whereRouteElement = "";

        string district_code = "'" + SqlText(Session["district_code"].ToString()) + "'";
        // The search text is wrapped in % wildcards, so it matches anywhere in the combined
        // "address, postcode town" text.
        string address = "'%" + SqlText(getParms[1]) + "%'";

        string sql = "SELECT TOP 100 site.site_seq_no, site.site_address + ', ' + site.postal_codes_id + ' ' + (SELECT postal_codes_name FROM postal_codes WHERE postal_codes_id = site.postal_codes_id)" +
                        " FROM site" +
                        " JOIN x_site_mapsheet map ON map.site_seq_no = site.site_seq_no AND map.coor_no = 0" +
                        " JOIN mapsheet maps ON maps.mapsheet_id = map.mapsheet_id AND maps.type_of_projection = '" + map_Projection + "'" +
                        " JOIN opc_status stat ON stat.site_seq_no = site.site_seq_no AND stat.district_code = " + district_code +
                        " WHERE site.site_address + ', ' + site.postal_codes_id + ' ' + (SELECT postal_codes_name FROM postal_codes WHERE postal_codes_id = site.postal_codes_id) like " + address +
                        " AND EXISTS (SELECT * FROM opc_tank tank JOIN opc_collect_system sys ON sys.tank_seq_no = tank.tank_seq_no WHERE tank.site_seq_no = site.site_seq_no AND sys.collect_system = 'j')" +
                        whereRouteElement +
                        "ORDER BY site.postal_codes_id, site.site_address";
        DataSet myDataSet = GetDataFromService(sql, GetMd5Hash(sql));

        StringBuilder theOutput = new StringBuilder(myDataSet.Tables[0].Rows.Count.ToString());
        for (int i = 0; i < myDataSet.Tables[0].Rows.Count; i++)
        {
            object[] parms = myDataSet.Tables[0].Rows[i].ItemArray;
            theOutput.Append("\t" + parms[0].ToString() + "\t" + parms[1].ToString());
        }

        return theOutput.ToString();
    }
    /// <summary>
    /// arguments is "mode\tname\tbegin\tend\tcount\tsite1...", and it needs at least count + 5
    /// fields. For example, "create\tTour A\t05\t09\t2\t101\t102" gives elements 101 and 102. On
    /// success it returns the route list with the current selection kept.
    /// </summary>
    private string GetRouteSave(string arguments)
    {
        // Hent/gennemså argumenter.
        string[] getParms = arguments.Split('\t');

        string save_routeName = getParms[1];
        string save_week_begin = getParms[2];
        string save_week_end = getParms[3];
        int save_siteCount = Int32.Parse(getParms[4]);
        string[] save_routeElements = new string[save_siteCount];
        for (int i = 0; i < save_siteCount; i++)
        {
            save_routeElements[i] = getParms[i + 5];
        }

        string[] sqlArr;

        // Opret/opdater...
        if (getParms[0].Equals("create"))
        {
            sqlArr = new string[save_siteCount + 1];

            // Hent nyt ID til rute.
            string[] tabels = { "ind_district_route" };
            // A new route number is fetched first and stored in Session, because
            // Sql_Insert_ind_district_route_Record reads it from there.
            string[] seqNoArr = GetMultipleSeqNoFromService(tabels, GetMd5Hash(tabels[0]));

            Session["route_seq_no"] = seqNoArr[0];

            // Opret Sql.
            sqlArr[0] = Sql_Insert_ind_district_route_Record(save_routeName, save_week_begin, save_week_end);
            for (int i = 0; i < save_routeElements.Length; i++)
            {
                sqlArr[i + 1] = Sql_Insert_ind_district_route_element_Record(save_routeElements[i]);
            }
        }
        else
        {
            // Update path: one update, one delete of all old elements, then one insert per site,
            // hence count + 2 statements.
            sqlArr = new string[save_siteCount + 2];

            // Opret Sql.
            sqlArr[0] = Sql_Update_ind_district_route_Record(save_routeName, save_week_begin, save_week_end);
            sqlArr[1] = Sql_Delete_ind_district_route_element_Records();

            for (int i = 0; i < save_routeElements.Length; i++)
            {
                sqlArr[i + 2] = Sql_Insert_ind_district_route_element_Record(save_routeElements[i]);
            }
        }

        // Læg alle sql-statements sammen og send til Hash-beregning.
        string hashString = "";
        // The hash covers every statement joined in array order, so it must be built from exactly
        // the array that is sent.
        for (int i = 0; i < sqlArr.Length; i++)
        {
            hashString = hashString + sqlArr[i];
        }

        int returnValue = SetMultipleDataToService(sqlArr, GetMd5Hash(hashString));
        // Only a negative service result counts as failure.
        if (returnValue < 0) return "ERROR: Oprettelse/opdatering af rute mislykkedes!";

        return GetRoutes(Session["district_code"].ToString(), false);
    }
    /// <summary>
    /// Deletes the route row of the session route, clears the selection, then rebuilds the list
    /// with initRouteList true so the first remaining route is selected. The service's return value
    /// is ignored here.
    /// </summary>
    private string GetRouteDelete()
    {
        string sql = "DELETE FROM ind_district_route WHERE route_seq_no = " + Session["route_seq_no"].ToString();

        SetDataToService(sql, GetMd5Hash(sql));

        Session["route_seq_no"] = null;

        return GetRoutes(Session["district_code"].ToString(), true);
    }
    /// <summary>
    /// The session route gets "recordMark", and the same class is passed to OnMouseOut so the row
    /// keeps its mark after hover. Only the route name is HTML-encoded. Clicking calls GetMap with
    /// the route number unless windowopen() returns true.
    /// </summary>
    private string CreateRecord_Route(object[] parms, string cssClass)
    {
        // Markere valgte rute ud fra seq_no.
        if (Session["route_seq_no"].ToString().Equals(parms[0].ToString()))
        {
            cssClass = "recordMark";
        }

        return "<div class=\"" + cssClass + "\" style=\"cursor:pointer;\" onmouseover=\"OnMouseOver(this)\" onmouseout=\"OnMouseOut(this, '" + cssClass + "')\" onclick=\"if(!windowopen()){GetMap('" + parms[0].ToString() + "');}\"><div class=\"recordCell\" style=\"width:255px;\">" +
                    HttpUtility.HtmlEncode(parms[1].ToString()) + "</div><div class=\"recordCell\" style=\"width:100px;\">Uge " + parms[2].ToString() + " - uge " + parms[3].ToString() + "</div><div class=\"recordCell\" style=\"width:30px;text-align:right;\">" +
                    parms[4].ToString() + "</div><br style=\"clear:both;\" /></div>";
    }
    /// <summary>
    /// Reads columns 4–6 of a GetMapElements row: address, postal code and town name.
    /// </summary>
    private string CreateRecord_Address(object[] parms, string cssClass)
    {
        return "<div class=\"" + cssClass + "\" style=\"cursor:pointer;\" onmouseover=\"OnMouseOver(this)\" onmouseout=\"OnMouseOut(this, '" + cssClass + "')\"><div class=\"recordCell\" style=\"width:180px;\">" +
                    parms[4].ToString() + "</div><div class=\"recordCell\" style=\"width:180px;\">" + parms[5].ToString() + " " + parms[6].ToString() + "</div><br style=\"clear:both;\" /></div>";
    }
    /// <summary>
    /// Hashes input plus secret as ASCII, so characters outside ASCII (such as æ, ø, å) are all
    /// encoded as '?'. It returns 32 lowercase hex characters.
    /// </summary>
    private static string GetMd5Hash(string input)
    {
        MD5 md5Hash = MD5.Create();

        byte[] data = md5Hash.ComputeHash(Encoding.ASCII.GetBytes(input + secret));
        md5Hash.Dispose();

        StringBuilder sBuilder = new StringBuilder();

        for (int i = 0; i < data.Length; i++)
        {
            sBuilder.Append(data[i].ToString("x2"));
        }

        return sBuilder.ToString();
    }
    /// <summary>
    /// Shows the first entry read from Version.txt in the version anchor.
    /// </summary>
    private void SetProgVers()
    {
        TextFromToFile.TextFromFile textFromFile = new TextFromToFile.TextFromFile(this.Page, "");
        ArrayList arrList = textFromFile.GetTextFromFileAsArray("Version.txt", false);

        div_progVers.InnerText = arrList[0].ToString();
    }

    #region Sql-sever functions

    /// <summary>
    /// Each service wrapper below follows the same pattern. On any failure in a normal request, it
    /// redirects; Response.Redirect ends the request there. In a callback, the ArgumentException is
    /// raised instead and reaches the client's OnError handler.
    /// </summary>
    private string ConnectedToDB()
    {
        try
        {
            return (useWsSubstitude) ? wsSubstitute.ConnectedToDB() : webService.ConnectedToDB();
        }
        catch
        {
            // Only if this is not a callback call, redirect to the "ServiceNotAvailable.aspx".
            if (!IsCallback)
                Response.Redirect("~/ServiceNotAvailable.aspx");

            throw new System.ArgumentException("Servicen er ikke tilgængelig i øjeblikket.\nPrøv venligst igen senere.");
        }
    }
    /// <summary>
    /// Returns one new sequence number per table name, in the same order as the names.
    /// </summary>
    private string[] GetMultipleSeqNoFromService(string[] tableName, string hash)
    {
        try
        {
            return (useWsSubstitude) ? wsSubstitute.GetMultipleSeq_no(tableName, hash) : webService.GetMultipleSeq_no(tableName, hash);
        }
        catch
        {
            // Only if this is not a callback call, redirect to the "ServiceNotAvailable.aspx".
            if (!IsCallback)
                Response.Redirect("~/ServiceNotAvailable.aspx");

            throw new System.ArgumentException("Servicen er ikke tilgængelig i øjeblikket.\nPrøv venligst igen senere.");
        }
    }
    /// <summary>
    /// Returns the query result as a DataSet; callers read Tables[0].
    /// </summary>
    private DataSet GetDataFromService(string sql, string hash)
    {
        try
        {
            return (useWsSubstitude) ? wsSubstitute.Get(sql, hash) : webService.Get(sql, hash);
        }
        catch
        {
            // Only if this is not a callback call, redirect to the "ServiceNotAvailable.aspx".
            if (!IsCallback)
                Response.Redirect("~/ServiceNotAvailable.aspx");

            throw new System.ArgumentException("Servicen er ikke tilgængelig i øjeblikket.\nPrøv venligst igen senere.");
        }
    }
    /// <summary>
    /// Returns one table per statement, in statement order.
    /// </summary>
    private DataSet GetMultipleDataFromService(string[] sql, string hash)
    {
        try
        {
            return (useWsSubstitude) ? wsSubstitute.GetMultiple(sql, hash) : webService.GetMultiple(sql, hash);
        }
        catch
        {
            // Only if this is not a callback call, redirect to the "ServiceNotAvailable.aspx".
            if (!IsCallback)
                Response.Redirect("~/ServiceNotAvailable.aspx");

            throw new System.ArgumentException("Servicen er ikke tilgængelig i øjeblikket.\nPrøv venligst igen senere.");
        }
    }
    /// <summary>
    /// Result is an int from the service; GetRouteDelete discards it.
    /// </summary>
    private int SetDataToService(string sql, string hash)
    {
        try
        {
            return (useWsSubstitude) ? wsSubstitute.Set(sql, hash) : webService.Set(sql, hash);
        }
        catch
        {
            // Only if this is not a callback call, redirect to the "ServiceNotAvailable.aspx".
            if (!IsCallback)
                Response.Redirect("~/ServiceNotAvailable.aspx");

            throw new System.ArgumentException("Servicen er ikke tilgængelig i øjeblikket.\nPrøv venligst igen senere.");
        }
    }
    /// <summary>
    /// GetRouteSave treats a negative result as failure.
    /// </summary>
    private int SetMultipleDataToService(string[] sql, string hash)
    {
        try
        {
            return (useWsSubstitude) ? wsSubstitute.SetMultiple(sql, hash) : webService.SetMultiple(sql, hash);
        }
        catch
        {
            // Only if this is not a callback call, redirect to the "ServiceNotAvailable.aspx".
            if (!IsCallback)
                Response.Redirect("~/ServiceNotAvailable.aspx");

            throw new System.ArgumentException("Servicen er ikke tilgængelig i øjeblikket.\nPrøv venligst igen senere.");
        }
    }

    #endregion

    /// <summary>
    /// Reads the key from web setting "11" and matches the script URL's scheme to the current
    /// request. The fixed key "googleSource" means the block is registered only once per page.
    /// </summary>
    private void SetGoogleMapsScript()
    {
        string apiKey = GetWebSetting("11");

        string googleScrip = "<script src='" + (this.Page.Request.IsSecureConnection ? "https" : "http") + "://maps.google.com/maps?file=api&amp;v=2&amp;key=" + apiKey + "' type='text/javascript'></script>";

        this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "googleSource", googleScrip);
    }
    private void SetTopImage()
    {
        // Only the value "b" changes the title and background; any other value keeps the defaults
        // from the markup.
        string projektType = GetWebSetting(WebSettings.SEPTIK.Image);

        if (projektType == "b")
        {
            this.Title = "GeoEnviron WEB - Tømning af bundfældningstanke";
            this.div_image.Attributes.Add("style", "width:902px; height:96px; font-family:Verdana; font-size:8pt; background-image:url(Septic_bf.jpg);");
        }
    }
    /// <summary>
    /// Returns the first column of the first row, so a missing setting throws instead of returning
    /// a default.
    /// </summary>
    private string GetWebSetting(string settings_code)
    {
        string sql = "SELECT settings_value FROM web_settings WHERE module_code = 'SEPTIK' AND settings_code = '" + settings_code + "'";
        return GetDataFromService(sql, GetMd5Hash(sql)).Tables[0].Rows[0].ItemArray[0].ToString();
    }
    /// <summary>
    /// Lists only firms that own at least one district, with the address number as each item's
    /// value. When preSelect is true, the session's address is selected.
    /// </summary>
    private void SetFirm(bool preSelect)
    {
        string sql = "SELECT addresses.address_seq_no, addresses.address_name FROM addresses WHERE addresses.address_seq_no IN " +
                        "(SELECT address_seq_no FROM ind_district) ORDER BY addresses.address_name";

        DataSet myDataSet = GetDataFromService(sql, GetMd5Hash(sql));

        for (int i = 0; i < myDataSet.Tables[0].Rows.Count; i++)
        {
            object[] parms = myDataSet.Tables[0].Rows[i].ItemArray;

            this.DropDownList_Firm.Items.Add(new ListItem(parms[1].ToString(), parms[0].ToString()));
        }

        if (preSelect)
            this.DropDownList_Firm.SelectedValue = Session["address_seq_no"].ToString();
        return;
    }
    /// <summary>
    /// Fills both week lists with "01" to "53", using the same zero-padded text for display and
    /// value.
    /// </summary>
    private void SetWeek()
    {
        for (int i = 0; i < 53; i++)
        {
            string weekNr = (i + 1).ToString();
            if (i + 1 < 10) { weekNr = "0" + (i + 1).ToString(); }

            this.DropDownList_WeekBegin.Items.Add(new ListItem(weekNr, weekNr));
            this.DropDownList_WeekEnd.Items.Add(new ListItem(weekNr, weekNr));
        }
    }

    #endregion

    /// <summary>
    /// Chooses the service before anything else, because the login check and setup below may call
    /// it. The callback reference is built on every request, callbacks included.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        // Tjekke om der bruges en lokal WS: WsGESubstitute
        if (ConfigurationManager.AppSettings["UseWsSubstitude"] == "true")
        {
            useWsSubstitude = true;
        }
        else
        {
            // Vælg SignaturePolicy som skal bruges ved modtagelse af beskeder.
            this.webService.SetPolicy("Signing");
        }

        // Set Reference for the GetCallBackRef(...).
        _callbackstr = this.Page.ClientScript.GetCallbackEventReference(this, "Command", "CallBackHandler", "context", "OnError", false);


        // A user needs either a "Contractor" or a "Distribution" session entry; without one the
        // request is sent to login.
        if (Session["Contractor"] == null && Session["Distribution"] == null)
        {
            Response.Redirect("~/Login.aspx");
            return;
        }

        //	Skal kun hentes den første gang siden køres.
        if (!IsPostBack && !IsCallback)
        {
            SetGoogleMapsScript();

            // Distribution users get an enabled firm list with no preselection and "0" in
            // keepFirmDisabled. Other users get their own firm preselected.
            if (Session["Distribution"] != null)
            {
                DropDownList_Firm.Enabled = true;
                keepFirmDisabled.InnerHtml = "0";
                SetFirm(false);
            }
            else
            {
                SetFirm(true);
            }
            SetWeek();

            SetProgVers();
            SetTopImage();

            // If the service is unreachable, ConnectedToDB redirects before this text is set.
            div_connectedTo.InnerText = ConnectedToDB();
        }
    }
}
