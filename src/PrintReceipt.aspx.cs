/*
 * Builds printable receipts for emptying records. Each SQL string is signed with an MD5 hash of
 * the query plus a shared value and sent to one of two web service clients, which return DataSets.
 * Page_Load reads the print mode from the query string and the record keys from session. Single
 * mode fills one HTML template from web_settings with one record's values. All mode does this for
 * every record created today on the site and joins the receipts with page breaks. Any service
 * failure redirects to ServiceNotAvailable.aspx.
 */
using System;
using System.IO;
using System.Configuration;
using System.Data;
using System.Web;

public partial class PrintReceipt : System.Web.UI.Page
{   
    /// <summary>
    /// Appended to each SQL string in GetMd5Hash, so the hash changes whenever either the query or
    /// this value changes.
    /// </summary>
    static string secret = "YOUR_SHARED_SECRET";
    /// <summary>
    /// Primary client; used unless Page_Load switches the request to the substitute client.
    /// </summary>
    WebReference.Service_GeoEnvironWse webService = new WebReference.Service_GeoEnvironWse();
    WsGESubstitute.Service_Substitute wsSubstitute = new WsGESubstitute.Service_Substitute();

    /// <summary>
    /// Set per page instance in Page_Load, so the choice of client is made again on every request.
    /// </summary>
    bool useWsSubstitude = false;

    /// <summary>
    /// Column order is positional: GetReceiptTextSingle reads the result by index, so inserting or
    /// removing a column shifts every later placeholder.
    /// </summary>
    private string Sql_Select_opc_collect_firm_Record(string collect_seq_no)
    {
        long number;
        // Non-numeric keys become the SQL literal NULL. For example, "12a" yields "WHERE
        // c.collect_seq_no = NULL", which matches no row under standard NULL comparison, while
        // "42" yields "= 42".
        if (!long.TryParse(collect_seq_no, out number))
        {
            collect_seq_no = "NULL";
        }
        // Columns 0-2 are council texts with bracketed fallbacks when the setting is missing.
        // Column 3 is last_collect in SQL Server style 105 (dd-mm-yyyy). The CASE columns turn
        // stored codes into display labels, and unknown codes become empty strings. The final
        // column, index 41, is the collecting operator's address name.
        return
            "SELECT " +
            "COALESCE((SELECT app_value FROM app_settings WHERE app_section = 'Kunde' AND app_key = 'adressetekst1'), '[navn]') as council_name, " +
            "COALESCE((SELECT app_value FROM app_settings WHERE app_section = 'Kunde' AND app_key = 'adressetekst2'), '[afdeling]') as council_department, " +
            "COALESCE((SELECT app_value FROM app_settings WHERE app_section = 'Kunde' AND app_key = 'adressetekst3'), '[adresse]') as council_address, " +
            "CONVERT(VARCHAR(10), c.last_collect , 105), " +
            "c.last_collect_time, " +
            "t.tank_seq_no, " +
            "s.site_name, " +
            "s.site_address + ', ' + s.postal_codes_id + ' ' + (SELECT postal_codes_name FROM postal_codes WHERE postal_codes_id = s.postal_codes_id) as site_address, " +
            "(CASE c.cartype WHEN '1' THEN 'Lille bil' WHEN '2' THEN 'Stor bil' WHEN '3' THEN 'Traktor' WHEN '4' THEN 'KSA-bil' ELSE '' END) car_type_name, " +
            "(CASE c.collect_type WHEN '1' THEN 'Ordinær' WHEN '2' THEN 'Ekstraordinær' WHEN '3' THEN 'Hasteudkald' WHEN '0' THEN 'Forgæves kørsel' ELSE '' END) collect_type_name, " +
            "c.floating_sludge, " +
            "c.bottom_sludge, " +
            "c.volume_collected, " +
            "c.volume_filled_up, " +
            "(CASE c.fill_degree WHEN '1' THEN 'Mindre end ½' WHEN '2' THEN 'Trekvart 3/4' WHEN '3' THEN 'Hel fuld' WHEN '4' THEN '' ELSE '' END) fill_degree_name, " +
            "(SELECT a.address_name FROM opc_dump o LEFT OUTER JOIN addresses a ON a.address_seq_no = o.address_seq_no WHERE o.dump_id = c.dump_id) dump_id_name, " +
            "c.comments, " +
            "(CASE c.tank_evaluated WHEN '1' THEN 'Ja' ELSE 'Nej' END) tank_evaluated_name, " +
            "(CASE c.problem_access WHEN 'n' THEN 'I orden' WHEN 'j' THEN 'Ikke i orden' ELSE '' END) problem_access_name, " +
            "(CASE c.problem_inlet WHEN '9' THEN 'I orden' WHEN '1' THEN 'Defekt' WHEN '2' THEN 'Tilstoppet' WHEN '3' THEN 'Ikke fritlagt' ELSE '' END) problem_inlet_name, " +
            "(CASE c.drain_clog WHEN 'n' THEN 'I orden' WHEN 'j' THEN 'Defekt' WHEN 't' THEN 'Tilstoppet' WHEN 's' THEN 'Ikke fritlagt' WHEN 'r' THEN 'Vand retur' ELSE '' END) drain_clog_name, " +
            "(CASE c.t_tube_mis WHEN 'n' THEN 'I orden' WHEN 'j' THEN 'Defekt' WHEN 'm' THEN 'Mangler' ELSE '' END) t_tube_mis_name, " +
            "(CASE c.problem_chambre WHEN '9' THEN 'I orden' WHEN '1' THEN 'Defekt' WHEN '2' THEN 'Skillevægge mangler' ELSE '' END) problem_chambre_name, " +
            "(CASE c.heavy_cover WHEN 'n' THEN 'I orden' WHEN 'j' THEN 'Ikke i orden' WHEN 'h' THEN 'For tungt' ELSE '' END) heavy_cover_name, "+
            "(CASE c.impeded_access WHEN 'n' THEN 'I orden' WHEN 'j' THEN 'Ikke i orden' ELSE '' END) impeded_access_name, " +
            "(CASE c.problem_bottom WHEN '9' THEN 'I orden' WHEN '1' THEN 'Bund utæt' WHEN '2' THEN 'Sider utætte' ELSE '' END) problem_bottom_name, " +
            "c.problem_access_com, " +
            "c.inlet_comments, " +
            "c.drain_clog_com, " +
            "c.t_tube_mis_com, " +
            "c.chambre_comments, " +
            "c.heavy_cover_com, "+
            "c.impeded_access_com, " +
            "c.bottom_comments, "+
            "t.manufactor, " +
            "(SELECT tank_type_name FROM opc_tank_type WHERE tank_type = t.type_settling_tank), " +
            "t.from_year, " +
            "sys.diameter, " +
            "sys.depth, " +
            "t.total_vol, " +
            "t.comments, " +
            "(SELECT address_name FROM addresses WHERE address_seq_no = (SELECT address_seq_no FROM opc_operator WHERE op_id = c.collect_firm_id)) " +
            "FROM opc_collect_firm c " +
            "JOIN opc_tank t ON t.tank_seq_no = c.tank_seq_no " +
            "JOIN opc_collect_system sys ON t.tank_seq_no = sys.tank_seq_no " +
            "JOIN site s ON s.site_seq_no = t.site_seq_no " +
            "WHERE c.collect_seq_no = " + collect_seq_no;
    }

    /// <summary>
    /// Lists the collect records for all tanks on the site whose creation day equals the database
    /// server's current day.
    /// </summary>
    private string Sql_Select_collect_seq_nos(string site_seq_no)
    {
        long number;
        if (!long.TryParse(site_seq_no, out number))
        {
            site_seq_no = "NULL";
        }
        // DATEADD(day, 0, DATEDIFF(day, 0, x)) truncates x to midnight. A record created at 14:30
        // and GETDATE() at 09:00 on the same day therefore both reduce to that day's midnight and
        // compare equal.
        return "SELECT c.collect_seq_no FROM opc_collect_firm c JOIN opc_tank t ON t.tank_seq_no = c.tank_seq_no WHERE t.site_seq_no = " + site_seq_no + " AND DATEADD(day, 0, DATEDIFF(day, 0, c.created)) = DATEADD(day, 0, DATEDIFF(day, 0, GETDATE()))";
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        // Only the exact string "true" selects the substitute; "True", any other value or a
        // missing key keeps the primary client.
        if (ConfigurationManager.AppSettings["UseWsSubstitude"] == "true")
        {
            useWsSubstitude = true;
        }
        else
        {
            // Applied only to the primary client, and before any query is sent.
            webService.SetPolicy("Signing");
        }
        string print_what = Request.QueryString.Get("print");
        // A missing print parameter means all, and any value other than "single" also takes the
        // all branch below.
        if (print_what == null)
        {
            print_what = "all";
        }
        // Every mode needs site_seq_no in session, and single mode also needs collect_seq_no.
        // Without them the print button is hidden and only the warning is shown.
        if ((print_what == "single" && Session["collect_seq_no"] == null) || Session["site_seq_no"] == null)
        {
            div_printButton.Attributes.Add("style", "display:none;");
            div_main.InnerHtml = "Unintended use of page!";
            div_main.Attributes.Add("style", "color:Red;");
        }
        else if (print_what == "single")
        {
            // InnerHtml is used because the receipt is template markup; the field values were
            // already HTML-encoded while being filled in.
            div_main.InnerHtml = GetReceiptTextSingle(Session["collect_seq_no"].ToString());
        }
        else
        {
            div_main.InnerHtml = GetReceiptTextAll(Session["site_seq_no"].ToString());
            
        }
    }

    /// <summary>
    /// Hashes the ASCII bytes of input plus secret; non-ASCII characters in either are encoded as
    /// '?' before hashing.
    /// </summary>
    private static string GetMd5Hash(string input)
    {
        System.Security.Cryptography.MD5 md5Hash = System.Security.Cryptography.MD5.Create();
        byte[] data = md5Hash.ComputeHash(System.Text.Encoding.ASCII.GetBytes(input + secret));
        md5Hash.Dispose();
        System.Text.StringBuilder sBuilder = new System.Text.StringBuilder();
        for (int i = 0; i < data.Length; i++)
        {
            // "x2" writes each of the 16 digest bytes as two lowercase hex digits, for example 10
            // becomes "0a", giving a 32-character string.
            sBuilder.Append(data[i].ToString("x2"));
        }
        return sBuilder.ToString();
    }

    /// <summary>
    /// Sends the query and its hash to the client chosen in Page_Load and returns the resulting
    /// DataSet.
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
            // The one-argument Response.Redirect ends the response by throwing
            // ThreadAbortException. The ArgumentException below is therefore reached only during
            // callbacks, where no redirect is attempted.
            if (!IsCallback)
                Response.Redirect("~/ServiceNotAvailable.aspx");
            throw new ArgumentException("Servicen er ikke tilgængelig i øjeblikket.\nPrøv venligst igen senere.");
        }
    }

    /// <summary>
    /// Replaces six specific letters with named HTML entities across the whole filled receipt,
    /// covering template text and values alike.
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

    private string CreatePageBreak()
    {
        // The CSS page-break-after rule starts the next receipt on a new printed page; the 40px
        // height adds screen spacing.
        return "<div style=\"page-break-after:always; height:40px;\"></div>";
    }

    /// <summary>
    /// Builds one receipt from template setting "04" and the record's single result row.
    /// </summary>
    private string GetReceiptTextSingle(string collect_seq_no)
    {
        string result;
        result = GetWebSetting("04");
        // Keeps the span from the first "<table" through the last "</table>"; the +8 is the length
        // of "</table>". A template without "<table" makes IndexOf return -1, and Substring then
        // throws.
        result = result.Substring(result.IndexOf("<table"));
        result = result.Remove(result.LastIndexOf("</table>") + 8);
        string sql = Sql_Select_opc_collect_firm_Record(collect_seq_no);
        string hash = GetMd5Hash(sql);
        // Reads only the first row of the first table, so a key that matches no record throws
        // here.
        object[] row = GetDataFromService(sql, hash).Tables[0].Rows[0].ItemArray;
        for (int i = 0; i < row.Length; i++)
        {
            // Empty values, including database nulls whose ToString is empty, become &nbsp; so
            // table cells keep their height. Every other value is HTML-encoded before insertion.
            if (row[i].ToString().Length == 0)
            {
                row[i] = "&nbsp;";
            }
            else
            {
                row[i] = HttpUtility.HtmlEncode(row[i].ToString());
            }
        }
        // Placeholders have the form "#name;", and each index follows the SELECT column order in
        // Sql_Select_opc_collect_firm_Record.
        result = result.Replace("#council_name;", row[0].ToString());
        result = result.Replace("#council_department;", row[1].ToString());
        result = result.Replace("#council_address;", row[2].ToString());
        result = result.Replace("#date;", row[3].ToString());
        result = result.Replace("#tank_seq_no;", row[5].ToString());
        result = result.Replace("#site_name;", row[6].ToString());
        result = result.Replace("#site_address;", row[7].ToString());
        result = result.Replace("#cartype;", row[8].ToString());
        result = result.Replace("#collect_type;", row[9].ToString());
        result = result.Replace("#floating_sludge;", row[10].ToString());
        result = result.Replace("#bottom_sludge;", row[11].ToString());
        result = result.Replace("#volume_collected;", row[12].ToString());
        result = result.Replace("#volume_filled_up;", row[13].ToString());
        result = result.Replace("#fill_degree;", row[14].ToString());
        result = result.Replace("#dump_id_name;", row[15].ToString());
        result = result.Replace("#comments;", row[16].ToString());
        result = result.Replace("#tank_evaluated;", row[17].ToString());
        result = result.Replace("#problem_access;", row[18].ToString());
        result = result.Replace("#problem_inlet;", row[19].ToString());
        result = result.Replace("#drain_clog;", row[20].ToString());
        result = result.Replace("#t_tube_mis;", row[21].ToString());
        result = result.Replace("#problem_chambre;", row[22].ToString());
        result = result.Replace("#heavy_cover;", row[23].ToString());
        result = result.Replace("#impeded_access;", row[24].ToString());
        result = result.Replace("#problem_bottom;", row[25].ToString());
        result = result.Replace("#problem_access_com;", row[26].ToString());
        result = result.Replace("#inlet_comments;", row[27].ToString());
        result = result.Replace("#drain_clog_com;", row[28].ToString());
        result = result.Replace("#t_tube_mis_com;", row[29].ToString());
        result = result.Replace("#chambre_comments;", row[30].ToString());
        result = result.Replace("#heavy_cover_com;", row[31].ToString());
        result = result.Replace("#impeded_access_com;", row[32].ToString());
        result = result.Replace("#bottom_comments;", row[33].ToString());
        result = result.Replace("#manufactor;", row[34].ToString());
        result = result.Replace("#tank_type_name;", row[35].ToString());
        result = result.Replace("#from_year;", row[36].ToString());
        result = result.Replace("#diameter;", row[37].ToString());
        result = result.Replace("#depth;", row[38].ToString());
        result = result.Replace("#total_vol;", row[39].ToString());
        result = result.Replace("#tank_comments;", row[40].ToString());
        // The #drain_comp; placeholder receives column 41, the operator's address name.
        result = result.Replace("#drain_comp;", row[41].ToString());
        result = ChangeSpecialCharToCode(result);
        return result;
    }

    private string GetReceiptTextAll(string site_seq_no)
    {
        string result;
        string sql = Sql_Select_collect_seq_nos(site_seq_no);
        DataTable collect_seq_nos = GetDataFromService(sql, GetMd5Hash(sql)).Tables[0];
        // No records today gives a plain message, already written with the &oslash; entity.
        if (collect_seq_nos.Rows.Count == 0)
        {
            result = "Ingen t&oslash;mninger registreret dags dato!";
        }
        else
        {
            // The first receipt has no leading break, and each later one is prefixed with a break.
            // Three records give receipt, break, receipt, break, receipt.
            result = GetReceiptTextSingle(collect_seq_nos.Rows[0].ItemArray[0].ToString());
            for (int i = 1; i < collect_seq_nos.Rows.Count; i++)
            {
                result += CreatePageBreak() + GetReceiptTextSingle(collect_seq_nos.Rows[i].ItemArray[0].ToString());
            }
        }
        return result;
    }

    private string GetWebSetting(string settings_code)
    {
        // The settings code is quoted into the SQL as given; the only caller passes "04".
        string sql = "SELECT settings_value FROM web_settings WHERE module_code = 'SEPTIK' AND settings_code = '" + settings_code + "'";
        string hash = GetMd5Hash(sql);
        // Returns the first column of the first row, so a missing setting throws rather than
        // returning an empty value.
        return GetDataFromService(sql, hash).Tables[0].Rows[0].ItemArray[0].ToString();
    }
}
