/*
 * Builds two printable septic-tank emptying reports as HTML and returns them to the browser
 * through an ASP.NET client callback. On the first page load the criteria controls are filled from
 * database queries. A callback argument such as "GetReport1:" followed by tab-separated criteria
 * is stored by RaiseCallbackEvent and dispatched by GetCallbackResult. The report method then
 * builds SQL text per site, per tank and (for report 2) per collection, and sends each query with
 * its MD5 digest to the configured web service. The returned rows are HTML-encoded and wrapped in
 * fixed-width tables, with a page-break div between sites.
 */
using System;
using System.Data;
using System.Security.Cryptography; 
using TextFromToFile;

using System.Collections;

public partial class Report : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState, System.Web.UI.ICallbackEventHandler
{
    /// <summary>
    /// Proxy for the real data service; Page_Load puts it under the "Signing" policy unless the
    /// substitute is configured.
    /// </summary>
    WebReference.Service_GeoEnvironWse webService = new WebReference.Service_GeoEnvironWse();
    /// <summary>
    /// Alternative proxy, used by every service call instead of webService when useWsSubstitude is
    /// true.
    /// </summary>
    WsGESubstitute.Service_Substitute wsSubstitute = new WsGESubstitute.Service_Substitute();
    /// <summary>
    /// Set once per request in Page_Load from the UseWsSubstitude app setting, before any service
    /// call is made; every Get/Set/ConnectedToDB wrapper branches on it.
    /// </summary>
    private bool useWsSubstitude = false;

    /// <summary>
    /// Client script that triggers the callback, produced in Page_Load; it is protected so the page
    /// markup, which derives from this class, can emit it.
    /// </summary>
    protected string _callbackstr;
    /// <summary>
    /// Holds the callback argument between RaiseCallbackEvent and GetCallbackResult; it starts
    /// empty so an unknown or missing command falls through to the error text.
    /// </summary>
    protected string _eventArgument = "";

    #region Functions creating SQL statements

    /// <summary>
    /// Whitelist of collection-status columns a report 2 filter may name; the order matches the
    /// status columns selected in Sql_Report2_Select_collect_Records and the labels in
    /// CreateCollectRecord and SetTankUnits.
    /// </summary>
    private static readonly string[] tankUnitColumns = { "problem_access", "problem_inlet", "drain_clog", "t_tube_mis", "problem_chambre", "heavy_cover", "impeded_access", "problem_bottom" };

    /// <summary>
    /// Doubles every single quote so the value stays inside a quoted SQL literal, e.g. O'Hara
    /// becomes O''Hara; null is passed back unchanged.
    /// </summary>
    private static string SqlText(string value)
    {
        return value == null ? value : value.Replace("'", "''");
    }
    /// <summary>
    /// Exact, case-sensitive match against tankUnitColumns; the tank unit is spliced into SQL as a
    /// column name, not as a quoted literal, so quote doubling would not apply to it.
    /// </summary>
    private static bool IsTankUnitColumn(string tankUnit)
    {
        return Array.IndexOf(tankUnitColumns, tankUnit) >= 0;
    }

    /// <summary>
    /// Report 1 site query: sites owning at least one tank on collect system 'j' that has no
    /// qualifying collection between the two dates. district_code and inVain arrive as the string
    /// "null" or "1" from the callback, not as C# null.
    /// </summary>
    private string Sql_Report1_Select_site_Records(string dateBegin, string dateEnd, string district_code, string inVain)
    {
        // Dates must be exactly dd-MM-yyyy as written by SetDates; characters 6-9, 3-4 and 0-1 are
        // rearranged into yyyy-MM-dd, so "dd-MM-yyyy" yields "yyyy-MM-dd". A string shorter than
        // 10 characters makes Substring throw.
        string dateBeginSql = SqlText(dateBegin.Substring(6, 4) + "-" + dateBegin.Substring(3, 2) + "-" + dateBegin.Substring(0, 2));
        string dateEndSql = SqlText(dateEnd.Substring(6, 4) + "-" + dateEnd.Substring(3, 2) + "-" + dateEnd.Substring(0, 2));
        string district_sql = "";
        // "null" is the value of the "alle" dropdown item, meaning no district filter.
        if (district_code != "null")
        {
            district_sql = "AND d.code = '" + SqlText(district_code) + "' ";
        }
        string inVain_sql = "";
        // With "1", collections whose collect_type is '0' are ignored, so a tank whose only visit
        // in the period was of that type still counts as not emptied and its site is listed.
        if (inVain == "1")
        {
            inVain_sql = "AND o.collect_type <> '0'";
        }
        // Returns six columns in the order CreateSiteRecord reads them: seq no, name, site address
        // with postal name, district name, district address name, and owner address falling back
        // to the site address. Session["MapSheetTypeOfProjection"] must be set or ToString throws;
        // only mapsheet rows with coor_no 0 join, and sites come ordered by address.
        string sql = "SELECT site.site_seq_no, site.site_name, " +
                "site.site_address + ', ' + site.postal_codes_id + ' ' + (SELECT p.postal_codes_name FROM postal_codes p WHERE p.postal_codes_id = site.postal_codes_id), " +
                "d.name, " +
                "a.address_name, " +
                "COALESCE(ind.owner_address, site_address) + ', ' + COALESCE(ind.owner_postal_code, (site.postal_codes_id + ' ' + (SELECT p2.postal_codes_name FROM postal_codes p2 WHERE p2.postal_codes_id = site.postal_codes_id))) " +
                "FROM site " +
                "JOIN opc_status stat ON stat.site_seq_no = site.site_seq_no " +
                "JOIN ind_district d ON d.code = stat.district_code AND d.sys_type = 'o' " +
                district_sql +
                "JOIN addresses a ON a.address_seq_no = d.address_seq_no " +
                "JOIN x_site_mapsheet m ON m.site_seq_no = site.site_seq_no AND m.coor_no = 0 " +
                "JOIN mapsheet maps ON maps.mapsheet_id = m.mapsheet_id AND maps.type_of_projection = '" + Session["MapSheetTypeOfProjection"].ToString() + "' " +
                "LEFT OUTER JOIN ind_x_site_build xInd ON site.site_seq_no = xInd.site_seq_no " +
                "LEFT OUTER JOIN ind_building ind ON xInd.building_no_1 = ind.building_no_1 AND xInd.building_no_2 = ind.building_no_2 " +
                "WHERE site.site_seq_no IN (" +
                    "SELECT t.site_seq_no FROM opc_tank t " +
                    "JOIN opc_collect_system s ON s.tank_seq_no = t.tank_seq_no AND s.collect_system = 'j' " +
                    "WHERE t.tank_seq_no NOT IN (" +
                        "SELECT o.tank_seq_no FROM opc_collect_firm o WHERE o.last_collect between '" + dateBeginSql + "' AND '" + dateEndSql + "' " + inVain_sql +
                    ")) " +
                    "ORDER BY site.site_address";
        return sql;
    }
    /// <summary>
    /// One row per 'j' tank on the site, describing its most recent collection: the latest
    /// last_collect wins and ties are broken by the highest collect_seq_no. Tanks never collected
    /// still appear through the outer join, showing 'Aldrig' and empty texts.
    /// </summary>
    private string Sql_Report1_Select_tank_Records(string site_seq_no, string dateBegin, string dateEnd)
    {
        string dateBeginSql = SqlText(dateBegin.Substring(6, 4) + "-" + dateBegin.Substring(3, 2) + "-" + dateBegin.Substring(0, 2));
        string dateEndSql = SqlText(dateEnd.Substring(6, 4) + "-" + dateEnd.Substring(3, 2) + "-" + dateEnd.Substring(0, 2));
        // The last column is '1' when that latest collection falls within the period and '0'
        // otherwise (also when there is none, since BETWEEN on NULL is not true); CreateTankRecord
        // highlights the '0' case. Style 105 formats the date as dd-mm-yyyy.
        string sql = "SELECT tank.tank_seq_no, (SELECT opc_tank_type.tank_type_name FROM opc_tank_type WHERE opc_tank_type.tank_type = tank.type_settling_tank), COALESCE(CONVERT(VARCHAR(10), col.last_collect , 105), 'Aldrig') last_collect, COALESCE((SELECT COALESCE(ref_name, username) FROM opc_operator WHERE op_id = col.collect_firm_id), ''), (CASE col.collect_type WHEN '0' THEN 'Forgæves kørsel' WHEN '1' THEN 'Ordinær' WHEN '2' THEN 'Ekstraordinær' WHEN '3' THEN 'Hasteudkald' ELSE '' END), (CASE WHEN col.last_collect BETWEEN '" + dateBeginSql + "' AND '" + dateEndSql + "' THEN '1' ELSE '0' END) " +
            "FROM opc_tank tank " +
            "JOIN opc_collect_system sys ON sys.tank_seq_no = tank.tank_seq_no AND sys.collect_system = 'j' " +
            "LEFT OUTER JOIN opc_collect_firm col ON col.collect_seq_no = (SELECT max(x.collect_seq_no) FROM opc_collect_firm x WHERE x.tank_seq_no = tank.tank_seq_no AND x.last_collect = (SELECT max(y.last_collect) FROM opc_collect_firm y WHERE y.tank_seq_no = tank.tank_seq_no)) " +
            "WHERE tank.site_seq_no = " + site_seq_no;
        return sql;
    }
    /// <summary>
    /// Report 2 site query: sites with at least one 'j' tank that has a collection in the period
    /// with tank_eval '2', optionally narrowed by district, collecting operator and one defective
    /// tank unit. The same operator and unit filters are repeated in the tank and collect queries
    /// so every level shows the same subset.
    /// </summary>
    private string Sql_Report2_Select_site_Records(string dateBegin, string dateEnd, string district_code, string operator_id, string tankUnit)
    {
        string dateBeginSql = SqlText(dateBegin.Substring(6, 4) + "-" + dateBegin.Substring(3, 2) + "-" + dateBegin.Substring(0, 2));
        string dateEndSql = SqlText(dateEnd.Substring(6, 4) + "-" + dateEnd.Substring(3, 2) + "-" + dateEnd.Substring(0, 2));
        string district_sql = "";
        if (district_code != "null")
        {
            district_sql = "AND d.code = '" + SqlText(district_code) + "' ";
        }
        string operator_sql = "";
        if (operator_id != "null")
        {
            operator_sql = "AND o.collect_firm_id = '" + SqlText(operator_id) + "' ";
        }
        string tankUnit_sql = "";
        // An unknown column name is silently dropped, which leaves the unit unfiltered rather than
        // failing.
        if (tankUnit != "null" && IsTankUnitColumn(tankUnit))
        {
            tankUnit_sql = "AND (o." + tankUnit + " <> 'n' AND o." + tankUnit + " <> '9') ";
        }
        // Same column layout as the report 1 site query, so CreateSiteRecord serves both reports;
        // only the tank subquery differs.
        string sql = "SELECT site.site_seq_no, site.site_name, " +
                "site.site_address + ', ' + site.postal_codes_id + ' ' + (SELECT p.postal_codes_name FROM postal_codes p WHERE p.postal_codes_id = site.postal_codes_id), " +
                "d.name, " +
                "a.address_name, " +
                "COALESCE(ind.owner_address, site_address) + ', ' + COALESCE(ind.owner_postal_code, (site.postal_codes_id + ' ' + (SELECT p2.postal_codes_name FROM postal_codes p2 WHERE p2.postal_codes_id = site.postal_codes_id))) " +
                "FROM site " +
                "JOIN opc_status stat ON stat.site_seq_no = site.site_seq_no " +
                "JOIN ind_district d ON d.code = stat.district_code AND d.sys_type = 'o' " +
                district_sql +
                "JOIN addresses a ON a.address_seq_no = d.address_seq_no " +
                "JOIN x_site_mapsheet m ON m.site_seq_no = site.site_seq_no AND m.coor_no = 0 " +
                "JOIN mapsheet maps ON maps.mapsheet_id = m.mapsheet_id AND maps.type_of_projection = '" + Session["MapSheetTypeOfProjection"].ToString() + "' " +
                "LEFT OUTER JOIN ind_x_site_build xInd ON site.site_seq_no = xInd.site_seq_no " +
                "LEFT OUTER JOIN ind_building ind ON xInd.building_no_1 = ind.building_no_1 AND xInd.building_no_2 = ind.building_no_2 " +
                "WHERE site.site_seq_no IN (" +
                    "SELECT t.site_seq_no FROM opc_tank t " +
                    "JOIN opc_collect_system s ON s.tank_seq_no = t.tank_seq_no AND s.collect_system = 'j' " +
                    "WHERE t.tank_seq_no IN (" +
                        "SELECT o.tank_seq_no FROM opc_collect_firm o WHERE o.last_collect BETWEEN '" + dateBeginSql + "' AND '" + dateEndSql + "' " + operator_sql + tankUnit_sql +
                        "AND o.tank_eval = '2'" +
                    ")) " +
                    "ORDER BY site.site_address";
        return sql;
    }
    /// <summary>
    /// Lists the site's 'j' tanks that have at least one collection matching the report 2 filters,
    /// returning seq no and tank type name for CreateTankRecord2.
    /// </summary>
    private string Sql_Report2_Select_tank_Records(string site_seq_no, string dateBegin, string dateEnd, string operator_id, string tankUnit)
    {
        string dateBeginSql = SqlText(dateBegin.Substring(6, 4) + "-" + dateBegin.Substring(3, 2) + "-" + dateBegin.Substring(0, 2));
        string dateEndSql = SqlText(dateEnd.Substring(6, 4) + "-" + dateEnd.Substring(3, 2) + "-" + dateEnd.Substring(0, 2));
        string operator_sql = "";
        if (operator_id != "null")
        {
            operator_sql = "AND o.collect_firm_id = '" + SqlText(operator_id) + "' ";
        }
        string tankUnit_sql = "";
        if (tankUnit != "null" && IsTankUnitColumn(tankUnit))
        {
            tankUnit_sql = "AND (o." + tankUnit + " <> 'n' AND o." + tankUnit + " <> '9') ";
        }
        // site_seq_no is inserted unquoted, as a number taken from column 0 of the site query.
        string sql = "SELECT tank.tank_seq_no, (SELECT opc_tank_type.tank_type_name FROM opc_tank_type WHERE opc_tank_type.tank_type = tank.type_settling_tank) " +
            "FROM opc_tank tank " +
            "JOIN opc_collect_system sys ON sys.tank_seq_no = tank.tank_seq_no AND sys.collect_system = 'j' " +
            "WHERE tank.site_seq_no = " + site_seq_no + " " +
            "AND tank.tank_seq_no IN (SELECT o.tank_seq_no FROM opc_collect_firm o WHERE o.last_collect BETWEEN '" + dateBeginSql + "' AND '" + dateEndSql + "' " + operator_sql + tankUnit_sql +
            "AND o.tank_eval = '2')";
        return sql;
    }
    /// <summary>
    /// All matching collections of one tank, newest first (collect_seq_no breaks ties on the same
    /// date).
    /// </summary>
    private string Sql_Report2_Select_collect_Records(string tank_seq_no, string dateBegin, string dateEnd, string operator_id, string tankUnit)
    {
        string dateBeginSql = SqlText(dateBegin.Substring(6, 4) + "-" + dateBegin.Substring(3, 2) + "-" + dateBegin.Substring(0, 2));
        string dateEndSql = SqlText(dateEnd.Substring(6, 4) + "-" + dateEnd.Substring(3, 2) + "-" + dateEnd.Substring(0, 2));
        string operator_sql = "";
        if (operator_id != "null")
        {
            operator_sql = "AND o.collect_firm_id = '" + SqlText(operator_id) + "' ";
        }
        string tankUnit_sql = "";
        if (tankUnit != "null" && IsTankUnitColumn(tankUnit))
        {
            tankUnit_sql = "AND (o." + tankUnit + " <> 'n' AND o." + tankUnit + " <> '9') ";
        }
        // Column order is fixed for CreateCollectRecord: 0-2 date, operator and collect type; 3-10
        // eight unit status texts; 11-18 the eight matching comment columns. Every CASE has ELSE
        // 'I orden', so unknown codes and NULL display as fine and are hidden by
        // CreateCollectRecord.
        string sql = "SELECT COALESCE(CONVERT(VARCHAR(10), o.last_collect , 105), 'Aldrig') last_collect, COALESCE((SELECT COALESCE(ref_name, username) FROM opc_operator WHERE op_id = o.collect_firm_id), '') operator_name, (CASE o.collect_type WHEN '0' THEN 'Forgæves kørsel' WHEN '1' THEN 'Ordinær' WHEN '2' THEN 'Ekstraordinær' WHEN '3' THEN 'Hasteudkald' ELSE '' END) collect_type, (CASE o.problem_access WHEN 'n' THEN 'I orden' WHEN 'j' THEN 'Ikke i orden' ELSE 'I orden' END) problem_access, (CASE o.problem_inlet WHEN '9' THEN 'I orden' WHEN '1' THEN 'Defekt' WHEN '2' THEN 'Tilstoppet' WHEN '3' THEN 'Ikke fritlagt' ELSE 'I orden' END) problem_inlet, (CASE o.drain_clog WHEN 'n' THEN 'I orden' WHEN 'j' THEN 'Defekt' WHEN 't' THEN 'Tilstoppet' WHEN 's' THEN 'Ikke fritlagt' WHEN 'r' THEN 'Vand retur' ELSE 'I orden' END) drain_clog, (CASE o.t_tube_mis WHEN 'n' THEN 'I orden' WHEN 'j' THEN 'Defekt' WHEN 'm' THEN 'Mangler' ELSE 'I orden' END) t_tube_mis, (CASE o.problem_chambre WHEN '9' THEN 'I orden' WHEN '1' THEN 'Defekt' WHEN '2' THEN 'Skillevægge mangler' ELSE 'I orden' END) problem_chambre, (CASE o.heavy_cover WHEN 'n' THEN 'I orden' WHEN 'j' THEN 'Ikke i orden' WHEN 'h' THEN 'For tungt' ELSE 'I orden' END) heavy_cover, (CASE o.impeded_access WHEN 'n' THEN 'I orden' WHEN 'j' THEN 'Ikke i orden' ELSE 'I orden' END) impeded_access, (CASE o.problem_bottom WHEN '9' THEN 'I orden' WHEN '1' THEN 'Bund utæt' WHEN '2' THEN 'Sider utætte' ELSE 'I orden' END) problem_bottom, problem_access_com, inlet_comments, drain_clog_com, t_tube_mis_com, chambre_comments, heavy_cover_com, impeded_access_com, bottom_comments " +
            "FROM opc_collect_firm o " +
            "WHERE o.last_collect BETWEEN '" + dateBeginSql + "' AND '" + dateEndSql + "' " + operator_sql + tankUnit_sql +
            "AND o.tank_eval = '2' AND o.tank_seq_no = " + tank_seq_no + " ORDER BY o.last_collect desc, o.collect_seq_no desc";
        return sql;
    }

    #endregion

    /// <summary>
    /// ASP.NET calls this before GetCallbackResult, so the argument only needs to be kept in a
    /// field.
    /// </summary>
    void System.Web.UI.ICallbackEventHandler.RaiseCallbackEvent(string eventArgument)
    {
        _eventArgument = eventArgument;
    }
    /// <summary>
    /// Dispatches on the command prefix and passes on the remainder after the colon; any other
    /// prefix gets "Error in callback". Exceptions thrown here, e.g. from the service wrappers,
    /// reach the client's OnError handler.
    /// </summary>
    string System.Web.UI.ICallbackEventHandler.GetCallbackResult()
    {
        string result = "Error in callback";
        // Plain round-trip check returning a fixed string with no data access.
        if (_eventArgument.StartsWith("GetCallBackTest:"))
        {
            return GetCallBackTest();
        }
        else if (_eventArgument.StartsWith("GetReport1:"))
        {
            return GetReport1(_eventArgument.Substring("GetReport1:".Length));
        }
        else if (_eventArgument.StartsWith("GetReport2:"))
        {
            return GetReport2(_eventArgument.Substring("GetReport2:".Length));
        }
        return result;
    }

    private string GetCallBackTest()
    {
        return "Succes";
    }
    /// <summary>
    /// Expects tab-separated begin date, end date, district code and inVain flag; a missing field
    /// makes the index throw. One query runs for the sites and then one per site for the tanks, so
    /// service calls grow with the number of sites.
    /// </summary>
    private string GetReport1(string arguments)
    {
        string[] arrayOfParameters = arguments.Split("\t".ToCharArray());

        // The digest is computed over the exact SQL text that is sent; any change to the string
        // must happen before hashing.
        string sql_select_site_records = Sql_Report1_Select_site_Records(arrayOfParameters[0], arrayOfParameters[1], arrayOfParameters[2], arrayOfParameters[3]);
        DataSet DSsite = GetDataFromService(sql_select_site_records, GetMd5Hash(sql_select_site_records));

        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        if (DSsite.Tables[0].Rows.Count == 0)
        {
            return "Ingen ejendomme.";
        }
        // Each site block is followed directly by its tank rows.
        for (int i = 0; i < DSsite.Tables[0].Rows.Count; i++)
        {
            Object[] objSite = DSsite.Tables[0].Rows[i].ItemArray;
            sb.Append(CreateSiteRecord(objSite));

            // The original date strings are passed again; each builder converts them itself.
            string sql_select_tank_records = Sql_Report1_Select_tank_Records(objSite[0].ToString(), arrayOfParameters[0], arrayOfParameters[1]);
            DataSet DStank = GetDataFromService(sql_select_tank_records, GetMd5Hash(sql_select_tank_records));
            for (int j = 0; j < DStank.Tables[0].Rows.Count; j++)
            {
                Object[] objTank = DStank.Tables[0].Rows[j].ItemArray;
                sb.Append(CreateTankRecord(objTank));
            }

            // A break goes only between sites, so n sites get n-1 breaks; with 3 sites, i = 0 and
            // 1 append one and i = 2 does not.
            if (i < DSsite.Tables[0].Rows.Count - 1)
            {
                sb.Append(CreatePageBreak());
            }
        }
        return sb.ToString();
    }
    /// <summary>
    /// Expects begin date, end date, district, operator and tank unit, tab-separated. Nests three
    /// levels of queries (site, tank, collection), one service call per tank and one per collection
    /// list.
    /// </summary>
    private string GetReport2(string arguments)
    {
        string[] arrayOfParameters = arguments.Split("\t".ToCharArray());

        // The district (index 2) is used only at site level; the operator and unit (3 and 4) are
        // passed down to every level.
        string sql_select_site_records = Sql_Report2_Select_site_Records(arrayOfParameters[0], arrayOfParameters[1], arrayOfParameters[2], arrayOfParameters[3], arrayOfParameters[4]);
        DataSet DSsite = GetDataFromService(sql_select_site_records, GetMd5Hash(sql_select_site_records));

        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        if (DSsite.Tables[0].Rows.Count == 0)
        {
            return "Ingen ejendomme.";

        }
        for (int i = 0; i < DSsite.Tables[0].Rows.Count; i++)
        {
            Object[] objSite = DSsite.Tables[0].Rows[i].ItemArray;
            sb.Append(CreateSiteRecord(objSite));

            // Only tanks with matching collections are returned, so a listed site always shows at
            // least one tank.
            string sql_select_tank_records = Sql_Report2_Select_tank_Records(objSite[0].ToString(), arrayOfParameters[0], arrayOfParameters[1], arrayOfParameters[3], arrayOfParameters[4]);
            DataSet DStank = GetDataFromService(sql_select_tank_records, GetMd5Hash(sql_select_tank_records));
            for (int j = 0; j < DStank.Tables[0].Rows.Count; j++)
            {
                Object[] objTank = DStank.Tables[0].Rows[j].ItemArray;
                sb.Append(CreateTankRecord2(objTank));

                // Collections print directly under their tank, newest first.
                string sql_select_collect_records = Sql_Report2_Select_collect_Records(objTank[0].ToString(), arrayOfParameters[0], arrayOfParameters[1], arrayOfParameters[3], arrayOfParameters[4]);
                DataSet DScollect = GetDataFromService(sql_select_collect_records, GetMd5Hash(sql_select_collect_records));
                for (int k = 0; k < DScollect.Tables[0].Rows.Count; k++)
                {
                    Object[] objCollect = DScollect.Tables[0].Rows[k].ItemArray;
                    sb.Append(CreateCollectRecord(objCollect));
                }
            }

            if (i < DSsite.Tables[0].Rows.Count - 1)
            {
                sb.Append(CreatePageBreak());
            }
        }
        return sb.ToString();
    }

    #region Common Functions

    /// <summary>
    /// Appended to every SQL string before hashing; only the resulting digest is sent with the
    /// query.
    /// </summary>
    private static string secret = "YOUR_SHARED_SECRET";
    /// <summary>
    /// Produces a 32-character lowercase hex MD5 of the input followed by secret: 16 digest bytes
    /// at two hex digits each. Encoding.ASCII turns characters outside ASCII, such as the Danish
    /// letters in the CASE texts, into '?' before hashing.
    /// </summary>
    private static string GetMd5Hash(string input)
    {
        // A new hasher is created per call and disposed right after use, so nothing is shared
        // between concurrent requests.
        MD5 md5Hash = MD5.Create();

        // Convert the input string to a byte array and compute the hash.
        byte[] data = md5Hash.ComputeHash(System.Text.Encoding.ASCII.GetBytes(input + secret));
        md5Hash.Dispose();

        // Create a new Stringbuilder to collect the bytes and create a string.
        System.Text.StringBuilder sBuilder = new System.Text.StringBuilder();

        // Loop through each byte of the hashed data and format each one as a hexadecimal string.
        for (int i = 0; i < data.Length; i++)
        {
            // "x2" pads each byte to two lowercase digits, e.g. 10 becomes "0a", keeping the
            // length fixed.
            sBuilder.Append(data[i].ToString("x2"));
        }

        // Return the hexadecimal string.
        return sBuilder.ToString();
    }
    /// <summary>
    /// Runs on every request, including callbacks, and shows the first element read from
    /// Version.txt; an empty result makes arrText[0] throw.
    /// </summary>
    private void SetProgVers()
    {
        // Bestem version nr. ud fra fil på serveren
        TextFromFile txtFromfile = new TextFromFile(this.Page, "");
        ArrayList arrText = txtFromfile.GetTextFromFileAsArray("Version.txt", false);
        div_progVers.InnerText = arrText[0].ToString();
    }
    /// <summary>
    /// Returns the service's description of the connected database for display in the page header.
    /// </summary>
    private string ConnectedToDB()
    {
        try
        {
            if (useWsSubstitude)
                return wsSubstitute.ConnectedToDB();
            else
                return webService.ConnectedToDB();
        }
        catch
        {
            // On a normal request Response.Redirect ends the response by throwing, so the
            // ArgumentException below is only reached during callbacks, where a redirect is not
            // possible and the message goes to the client error handler instead.
            if (!IsCallback)
                Response.Redirect("~/ServiceNotAvailable.aspx");
            throw new ArgumentException("Servicen er ikke tilgængelig i øjeblikket.\nPrøv venligst igen senere.");
        }
    }
    /// <summary>
    /// Single path for every read in this page; any failure, including a rejected query, is
    /// reported as the service being unavailable.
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
            if (!IsCallback)
                Response.Redirect("~/ServiceNotAvailable.aspx");
            throw new ArgumentException("Servicen er ikke tilgængelig i øjeblikket.\nPrøv venligst igen senere.");
        }
    }
    /// <summary>
    /// Write counterpart of GetDataFromService with the same error handling; it returns the
    /// service's integer result.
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
            if (!IsCallback)
                Response.Redirect("~/ServiceNotAvailable.aspx");
            throw new ArgumentException("Servicen er ikke tilgængelig i øjeblikket.\nPrøv venligst igen senere.");
        }
    }

    /// <summary>
    /// Defaults both reports to the period from 1 January of the current year to today, in the
    /// dd-MM-yyyy form that the SQL builders slice by position.
    /// </summary>
    private void SetDates()
    {
        string year = DateTime.Now.Year.ToString();
        // The "dd-MM-yyyy" pattern uses the thread culture's date separator in place of '-', so
        // the server culture must yield '-' for the Substring positions in the SQL builders to
        // line up.
        string dateNow = DateTime.Now.ToString("dd-MM-yyyy");

        TextBox_Report1_DateBegin.Text = "01-01-" + year;
        TextBox_Report1_DateEnd.Text = dateNow;

        TextBox_Report2_DateBegin.Text = "01-01-" + year;
        TextBox_Report2_DateEnd.Text = dateNow;
    }
    /// <summary>
    /// Only operators whose address belongs to some district are listed; the item text is the
    /// address name plus the reference name, or the username when there is none, and the value is
    /// op_id.
    /// </summary>
    private void SetOperators()
    {
        string sql_selectOperators = "SELECT o.op_id, a.address_name + ' - ' + COALESCE(o.ref_name, o.username) FROM opc_operator o JOIN addresses a ON a.address_seq_no = o.address_seq_no WHERE o.address_seq_no IN (SELECT address_seq_no FROM ind_district) ORDER BY a.address_name, COALESCE(o.ref_name, o.username)";
        DataSet DSOperators = GetDataFromService(sql_selectOperators, GetMd5Hash(sql_selectOperators));

        // Added first, with value "null", which the report 2 builders treat as no operator filter.
        DropDownList_Report2_ExecutedBy.Items.Add(new System.Web.UI.WebControls.ListItem("alle", "null"));

        for (int i = 0; i < DSOperators.Tables[0].Rows.Count; i++)
        {
            Object[] obj = DSOperators.Tables[0].Rows[i].ItemArray;
            DropDownList_Report2_ExecutedBy.Items.Add(new System.Web.UI.WebControls.ListItem(obj[1].ToString(), obj[0].ToString()));
        }
    }
    /// <summary>
    /// The same district list fills both reports' dropdowns; districts with sys_type 'o' and no
    /// address are left out, matching the join on d.address_seq_no in the site queries.
    /// </summary>
    private void SetDistricts()
    {
        string sql_selectDistricts = "SELECT ind_district.code, ind_district.name FROM ind_district WHERE ind_district.sys_type = 'o' AND ind_district.address_seq_no IS NOT NULL ORDER BY ind_district.name";
        DataSet DSDistricts = GetDataFromService(sql_selectDistricts, GetMd5Hash(sql_selectDistricts));

        DropDownList_Report1_District.Items.Add(new System.Web.UI.WebControls.ListItem("alle", "null"));
        DropDownList_Report2_District.Items.Add(new System.Web.UI.WebControls.ListItem("alle", "null"));

        for (int i = 0; i < DSDistricts.Tables[0].Rows.Count; i++)
        {
            Object[] obj = DSDistricts.Tables[0].Rows[i].ItemArray;
            DropDownList_Report1_District.Items.Add(new System.Web.UI.WebControls.ListItem(obj[1].ToString(), obj[0].ToString()));
            DropDownList_Report2_District.Items.Add(new System.Web.UI.WebControls.ListItem(obj[1].ToString(), obj[0].ToString()));
        }
    }
    /// <summary>
    /// Values must match tankUnitColumns exactly, or IsTankUnitColumn drops the filter; the labels
    /// follow the same order as descriptions in CreateCollectRecord.
    /// </summary>
    private void SetTankUnits()
    {
        DropDownList_Report2_TankUnit.Items.Add(new System.Web.UI.WebControls.ListItem("alle", "null"));
        DropDownList_Report2_TankUnit.Items.Add(new System.Web.UI.WebControls.ListItem("Adgangsvej", "problem_access"));
        DropDownList_Report2_TankUnit.Items.Add(new System.Web.UI.WebControls.ListItem("Indløb", "problem_inlet"));
        DropDownList_Report2_TankUnit.Items.Add(new System.Web.UI.WebControls.ListItem("Udløb", "drain_clog"));
        DropDownList_Report2_TankUnit.Items.Add(new System.Web.UI.WebControls.ListItem("T-rør", "t_tube_mis"));
        DropDownList_Report2_TankUnit.Items.Add(new System.Web.UI.WebControls.ListItem("Kamre", "problem_chambre"));
        DropDownList_Report2_TankUnit.Items.Add(new System.Web.UI.WebControls.ListItem("Dæksel", "heavy_cover"));
        DropDownList_Report2_TankUnit.Items.Add(new System.Web.UI.WebControls.ListItem("Dæksel ikke fritlagt", "impeded_access"));
        DropDownList_Report2_TankUnit.Items.Add(new System.Web.UI.WebControls.ListItem("Tank", "problem_bottom"));
    }

    /// <summary>
    /// Called only on the first GET; the operator and district calls each make one service request.
    /// </summary>
    private void SetReportCriteria()
    {
        SetDates();
        SetOperators();
        SetDistricts();
        SetTankUnits();
    }
    /// <summary>
    /// Reads the SEPTIK Image setting; only the value "b" changes the title and banner, and any
    /// other value leaves the markup defaults.
    /// </summary>
    private void SetTopImage()
    {
        string image_string = GetWebSetting(WebSettings.SEPTIK.Image);
        // The setting must exist, since GetWebSetting reads row 0 without checking.
        if (image_string == "b")
        {
            this.Title = "GeoEnviron WEB - Tømning af bundfældningstanke";
            div_image.Attributes.Add("style", "width:902px; height:96px; font-family:Verdana; font-size:8pt; background-image:url(Septic_bf.jpg);");
        }
    }
    /// <summary>
    /// Looks up one SEPTIK web setting; the code is inserted without quote doubling, and an empty
    /// result makes Rows[0] throw IndexOutOfRangeException.
    /// </summary>
    private string GetWebSetting(string settings_code)
    {
        string sql = "SELECT settings_value FROM web_settings WHERE module_code = 'SEPTIK' AND settings_code = '" + settings_code + "'";
        DataSet DSreturn_value = GetDataFromService(sql, GetMd5Hash(sql));
        return DSreturn_value.Tables[0].Rows[0].ItemArray[0].ToString();
    }

    #endregion

    #region Create Functions

    /// <summary>
    /// Rewrites the row values in place into HTML-ready strings: empty values, including DBNull
    /// whose ToString is empty, become &amp;nbsp; so table cells keep their height, and everything
    /// else is HTML-encoded.
    /// </summary>
    private void FillEmptyCells(ref object[] parms)
    {
        for (int i = 0; i < parms.Length; i++)
        {
            if (parms[i].ToString().Length == 0)
            {
                parms[i] = "&nbsp;";
            }
            else
            {
                parms[i] = System.Web.HttpUtility.HtmlEncode(parms[i].ToString());
            }
        }
    }
    /// <summary>
    /// Column 0 (the seq no) is not shown; columns 1-5 fill a two-column layout of name/district,
    /// address/firm and owner address.
    /// </summary>
    private string CreateSiteRecord(object[] parms)
    {
        FillEmptyCells(ref parms);
        return "<table style=\"font-weight:bold;\" cellpadding=\"0\" cellspacing=\"0\"><tr><td style=\"height:24px; text-decoration:underline;\">Lokalitet</td></tr></table>" +
            "<table cellpadding=\"0\" cellspacing=\"0\"><tr><td class=\"printLabel\" style=\"width:80px; height: 20px;\">Navn:</td><td class=\"printText\" style=\"width:280px; height: 20px;\">" + parms[1] + "</td><td class=\"printLabel\" style=\"width:60px; height: 20px;\">Distrikt:</td><td class=\"printText\" style=\"width:200px; height: 20px;\">" + parms[3] + "</td></tr>" +
                    "<tr><td class=\"printLabel\" style=\"width:80px; height: 20px;\">Adresse:</td><td class=\"printText\" style=\"width:280px; height: 20px;\">" + parms[2] + "</td><td class=\"printLabel\" style=\"width:60px; height: 20px;\">Firma:</td><td class=\"printText\" style=\"width:200px; height: 20px;\">" + parms[4] + "</td></tr>" +
                    "<tr><td class=\"printLabel\" style=\"width:80px; height: 20px;\">Ejeradresse:</td><td class=\"printText\" style=\"width:280px; height: 20px;\">" + parms[5] + "</td><td class=\"printLabel\" style=\"width:60px; height: 20px;\">&nbsp;</td><td class=\"printText\" style=\"width:200px; height: 20px;\">&nbsp;</td></tr></table>";

    }
    /// <summary>
    /// Renders one report 1 tank row; parms[5] is the in-period flag from the tank query.
    /// </summary>
    private string CreateTankRecord(object[] parms)
    {
        FillEmptyCells(ref parms);
        string txtClass = "printText";
        // "0" means the latest collection is outside the period or missing, so the date cell gets
        // the alert class.
        if (parms[5].ToString().Equals("0")) txtClass = "printTextAlert";
        return "<table style=\"font-family:Verdana; font-size:8pt;\" cellpadding=\"0\" cellspacing=\"0\"><tr><td style=\"width:40px; height: 20px; font-weight:bold; text-decoration:underline;\">Tank</td>" +
            "<td class=\"printLabel\" style=\"width:30px; height: 20px;\">Nr.:</td><td class=\"printText\" style=\"width:80px; height: 20px;\">" + parms[0] + "</td>" +
            "<td class=\"printLabel\" style=\"width:40px; height: 20px;\">Type:</td><td class=\"printText\" style=\"width:120px; height: 20px;\">" + parms[1] + "</td>" +
            "<td class=\"printLabel\" style=\"width:70px; height: 20px;\">Sidst tømt:</td><td class=\"" + txtClass + "\" style=\"width:72px; height: 20px;\">" + parms[2] + "</td>" +
            "<td class=\"printLabel\" style=\"width:20px; height: 20px;\">af</td><td class=\"printText\" style=\"width:168px; height: 20px;\">" + parms[3] + "</td>" +
            "<td class=\"printLabel\" style=\"width:90px; height: 20px;\">Tømningstype:</td><td class=\"printText\" style=\"width:110px; height: 20px;\">" + parms[4] + "</td></tr></table>";

    }
    /// <summary>
    /// Report 2 tank header with only number and type; its collections follow as separate
    /// CreateCollectRecord tables.
    /// </summary>
    private string CreateTankRecord2(object[] parms)
    {
        FillEmptyCells(ref parms);
        return "<table style=\"font-family:Verdana; font-size:8pt;\" cellpadding=\"0\" cellspacing=\"0\"><tr><td style=\"width:40px; height: 20px; font-weight:bold; text-decoration:underline;\">Tank</td>" +
            "<td class=\"printLabel\" style=\"width:30px; height: 20px;\">Nr.:</td><td class=\"printText\" style=\"width:80px; height: 20px;\">" + parms[0] + "</td>" +
            "<td class=\"printLabel\" style=\"width:40px; height: 20px;\">Type:</td><td class=\"printText\" style=\"width:120px; height: 20px;\">" + parms[1] + "</td></tr></table>";

    }
    private string CreateCollectRecord(object[] parms)
    {
        // Indexed by i - 3, so entry 0 labels column 3 (problem_access) and entry 7 labels column
        // 10 (problem_bottom).
        string[] descriptions = {"Adgangsvej", "Indløb", "Udløb", "T-rør", "Kamre", "Dæksel", "Dæksel ikke fritlagt", "Tank" };

        FillEmptyCells(ref parms);

        System.Text.StringBuilder sb = new System.Text.StringBuilder();

        sb.Append("<table style=\"font-family:Verdana; font-size:8pt;\" cellpadding=\"0\" cellspacing=\"0\">" +
            "<tr><td style=\"width:40px; height: 20px;\">&nbsp;</td><td style=\"width:70px; height: 20px; font-weight:bold;\">Tømning</td><td class=\"printLabel\" style=\"width:46px; height: 20px;\">Udført:</td><td class=\"printText\" style=\"width:72px; height: 20px;\">" + parms[0] + "</td><td class=\"printLabel\" style=\"width:20px; height: 20px;\">af</td><td class=\"printText\" style=\"width:178px; height: 20px;\">" + parms[1] + "</td>" +
            "<td class=\"printLabel\" style=\"width:90px; height: 20px;\">Tømningstype:</td><td class=\"printText\" style=\"width:110px; height: 20px;\">" + parms[2] + "</td></tr></table>");

        sb.Append("<table style=\"font-family:Verdana; font-size:8pt;\" cellpadding=\"0\" cellspacing=\"0\">");
        // Columns 3-10 are the eight status texts; the comment for status column i is at i + 8,
        // e.g. status 3 pairs with comment 11 and status 10 with comment 18.
        for (int i = 3; i < 11; i++)
        {
            // A collection with every unit in order still outputs an empty table, leaving just the
            // header line.
            if (!parms[i].ToString().Equals("I orden"))
            {
                sb.Append("<tr><td style=\"width:110px; height: 20px;\">&nbsp;</td><td class=\"printLabel\" style=\"width:138px; height: 20px;\">" + descriptions[i - 3] + ":</td><td class=\"printText\" style=\"width:138px; height: 20px;\">" + parms[i] + "</td>" +
                    "<td class=\"printLabel\" style=\"width:40px; height: 20px;\">Bmrk:</td><td class=\"printText\" style=\"width:410px; height: 20px;\">" + parms[i + 8] + "</td></tr>");
            }
        }
        sb.Append("</table>");

        return sb.ToString();

    }
    /// <summary>
    /// "auto" leaves breaking to the browser; the 30px height gives visible spacing between sites
    /// on screen.
    /// </summary>
    private string CreatePageBreak()
    {
        return "<div style=\"page-break-after:auto; height:30px;\"></div>";
    }

    #endregion

    /// <summary>
    /// Order matters: the service choice and signing policy must be set before SetProgVers and
    /// ConnectedToDB, which already call the service on every request, callbacks included.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        #region Create webservice connection

        // Any value other than exactly "true", or a missing setting, selects the real service.
        if (System.Configuration.ConfigurationManager.AppSettings["UseWsSubstitude"] == "true")
        {
            useWsSubstitude = true;
        }
        else
        {
            // Signing is applied only to the real proxy; the substitute is used without a policy.
            webService.SetPolicy("Signing");
        }
        #endregion

        // Builds the script that sends the client-side Command value to this page and routes the
        // result to CallBackHandler, or errors to OnError.
        _callbackstr = this.Page.ClientScript.GetCallbackEventReference(this, "Command", "CallBackHandler", "context", "OnError", false);

        // A missing Distribution session value ends the request with a redirect to the login page
        // before any data is loaded.
        if (Session["Distribution"] == null)
        {
            Response.Redirect("Login.aspx");
        }
        else
        {
            SetProgVers();

            // Runs on every request, so an unreachable service redirects (or, in a callback,
            // throws) before the page or report is built.
            div_connectedTo.InnerText = ConnectedToDB();

            // Criteria and client handlers are set only on the first GET, so dropdown items are
            // not added again on postbacks and callbacks.
            if (!IsPostBack && !IsCallback)
            {
                SetTopImage();

                SetReportCriteria();

                TextBox_Report1_DateBegin.Attributes.Add("onchange", "IntelligentDate(this)");
                TextBox_Report1_DateBegin.Attributes.Add("onfocus", "HideCalendar()");
                TextBox_Report1_DateEnd.Attributes.Add("onchange", "IntelligentDate(this)");
                TextBox_Report1_DateEnd.Attributes.Add("onfocus", "HideCalendar()");

                TextBox_Report2_DateBegin.Attributes.Add("onchange", "IntelligentDate(this)");
                TextBox_Report2_DateBegin.Attributes.Add("onfocus", "HideCalendar()");
                TextBox_Report2_DateEnd.Attributes.Add("onchange", "IntelligentDate(this)");
                TextBox_Report2_DateEnd.Attributes.Add("onfocus", "HideCalendar()");
            }
        }
    }
}
