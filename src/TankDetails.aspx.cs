/*
 * Code-behind for a page that shows one tank's details (number, type, last emptying and a
 * shortened site address) for a logged-in session. Page_Load picks the real or substitute web
 * service from configuration, redirects if the session lacks a login or a selected tank, then
 * fills the page. Each query is built as SQL text and sent to the service together with an MD5
 * hash of that text plus a shared secret. ConnectedToDB and GetDataFromService share the same
 * switch on useWsSubstitude and the same failure handling.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using TextFromToFile;
using System.Text;
using System.Security.Cryptography;
using System.Globalization;

public partial class TankDetails : System.Web.UI.Page
{
    private WebReference.Service_GeoEnvironWse webService = new WebReference.Service_GeoEnvironWse();
    private WsGESubstitute.Service_Substitute wsSubstitute = new WsGESubstitute.Service_Substitute();
    /// <summary>
    /// Set only in Page_Load, so every service call depends on Page_Load running first.
    /// </summary>
    private bool useWsSubstitude;

    private static string secret = "YOUR_SHARED_SECRET";

    /// <summary>
    /// Hashes the input with the secret appended, ASCII-encoded, and returns the 16 digest bytes as
    /// 32 lowercase hex characters.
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

    private void SetProgVers()
    {
        TextFromFile textFromFile = new TextFromFile(this.Page,"");
        ArrayList textFile = textFromFile.GetTextFromFileAsArray("Version.txt", false);

        // Only the first line of Version.txt is shown; an empty file makes this index fail.
        div_progVers.InnerText = textFile[0].ToString();

    }

    private string ConnectedToDB()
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
            // Response.Redirect ends the response, so the throw below is reached only during a
            // callback, where a redirect cannot be used.
            if (!IsCallback)
            {
                Response.Redirect("~/ServiceNotAvailable.aspx");
            }
            throw new ArgumentException("Servicen er ikke tilgængelig i øjeblikket." + "\n" +
                                        "Prøv venligst igen senere.");
        }
    }
    
    private void SetTankData()
    {
        string strSql;
        string tankLastFlushing;
        // Page_Load has already redirected when this session value is null, so it is present here.
        long tankSeqNo = Convert.ToInt64(Session["tank_seq_no"], CultureInfo.InvariantCulture);

        strSql = "SELECT t.tank_seq_no, "
               + "       COALESCE(ttype.tank_type_name, '(Ikke oplyst)'), "
               + "       COALESCE(CONVERT(VARCHAR(10), "
               + "                        (SELECT max(last_collect) "
               + "                         FROM opc_collect_firm "
               + "                         WHERE opc_collect_firm.tank_seq_no = t.tank_seq_no) , 105), 'Aldrig'),"
               + "       s.site_address + ', ' + s.postal_codes_id + ' '"
               + "           + (SELECT x.postal_codes_name"
               + "             FROM postal_codes x"
               + "             WHERE x.postal_codes_id = s.postal_codes_id) "
               + "FROM opc_tank t "
               + "     LEFT OUTER JOIN opc_tank_type ttype ON ttype.tank_type = t.type_settling_tank "
               + "     JOIN site s ON s.site_seq_no = t.site_seq_no"
               + "  WHERE t.tank_seq_no = " + tankSeqNo.ToString(CultureInfo.InvariantCulture);
        
        // Rows[0] below assumes the tank exists; an empty result throws.
        DataSet dsData = GetDataFromService(strSql, GetMd5Hash(strSql));

        DataRow myRow = dsData.Tables[0].Rows[0];

        object[] rowValues = myRow.ItemArray;

        tankLastFlushing = rowValues[2].ToString();
        // The query yields either "Aldrig" or a dd-mm-yyyy string (SQL Server CONVERT style 105),
        // which the substrings below split into year, month and day.
        if (tankLastFlushing != "Aldrig")
        {
            DateTime last_collect = new DateTime(int.Parse(tankLastFlushing.Substring(6, 4)), int.Parse(tankLastFlushing.Substring(3, 2)), int.Parse(tankLastFlushing.Substring(0, 2)));
            // last_collect is midnight of that day, so Days counts whole days since then; any time
            // today gives 0.
            TimeSpan timeSpan = DateTime.Now.Subtract(last_collect);

            if (timeSpan.Days == 0) // today
            {
                tankLastFlushing = "I dag";
            }
            else if (timeSpan.Days == 1) // yesterday
            {
                tankLastFlushing = "I går";
            }
            else if (timeSpan.Days < int.Parse(Session["EmptiedTimeSpanMarkInDays"].ToString()))
            {
                tankLastFlushing = timeSpan.Days.ToString() + " dage siden";
            }
        }
       
        // Shorten long address
        string address = rowValues[3].ToString();
        // Keeps the shown text at 35 characters or less: 32 characters plus the three dots.
        if (address.Length > 35) 
        {
            address = address.Substring(0, 32) + "...";
        }

        div_tank_seq_no.InnerText = rowValues[0].ToString();
        div_tank_type_name.InnerText = rowValues[1].ToString();
        div_last_flushing_date.InnerText = tankLastFlushing;
        div_address.InnerText = address;
    }

    /// <summary>
    /// Sends the SQL and its hash to whichever service is selected; any failure redirects to the
    /// unavailable page or, in a callback, throws ArgumentException.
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
            if (!IsCallback)
            {
                Response.Redirect("~/ServiceNotAvailable.aspx");
            }
            throw new ArgumentException("Servicen er ikke tilgængelig i øjeblikket." + "\n" +
                                        "Prøv venligst igen senere.");
        }
    }

    private void SetTopImage()
    {
        // Only the setting value "b" changes the title and background image; any other value
        // leaves the page defaults.
        if (GetWebSetting(WebSettings.SEPTIK.Image) == "b")
        {
            Title = "GeoEnviron WEB - Tømning af bundfældningstanke";
            div_image.Attributes.Add("style", "width:902px; height:96px; font-family:Verdana; font-size:8pt; background-image:url(Septic_bf.jpg);");
        }
    }


    /// <summary>
    /// Single quotes in the code are doubled and null becomes an empty string before it goes into
    /// the SQL literal; a missing setting row throws at Rows[0].
    /// </summary>
    private string GetWebSetting(string settings_code)
    {
        string strSql;
        strSql = "SELECT settings_value "
               + "FROM web_settings "
               + "WHERE module_code = 'SEPTIK' AND settings_code = '" + (settings_code ?? "").Replace("'", "''") + "'";

        DataSet dsData = GetDataFromService(strSql, GetMd5Hash(strSql));
        object[] rowValues = dsData.Tables[0].Rows[0].ItemArray;

        return rowValues[0].ToString();
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        if (ConfigurationManager.AppSettings["UseWsSubstitude"] == "true")
        {
            useWsSubstitude = true;
        }
        else
        {
            // The signing policy is set only on the real service, never on the substitute.
            webService.SetPolicy("Signing");
        }

        // A session needs either a contractor or a distribution value to stay on this page.
        if ((Session["Contractor"] == null) && (Session["Distribution"] == null))
        {
            Response.Redirect("~/Login.aspx");
            return;
        }

        if (Session["tank_seq_no"] == null)
        {
            // A session without a selected tank is sent back to the overview page for contractors
            // and to the locality page otherwise.
            if (Session["Contractor"] != null)
            {
                Response.Redirect("~/LocalityOverview.aspx");
                return;
            }

            Response.Redirect("~/Locality.aspx");
            return;
        }
          
        // Distribution sessions get a different back link and have the file panel shown instead of
        // the notification panel.
        if (Session["Distribution"] != null)
        {
            a_backLink.Attributes.Add("href", "Locality.aspx");
            div_noti.Attributes.Add("style", "display:none; z-index:1; left:11px; position:absolute; top:128px;");
            div_file.Attributes.Add("style", "display:block; z-index:1; left:11px; position:absolute; top:128px;");          
        }
      
        SetTankData();

        SetProgVers();

        SetTopImage();
        div_connectedTo.InnerText = ConnectedToDB();
    }
}
