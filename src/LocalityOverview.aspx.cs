using System;
using System.Data;
using System.Web.UI.WebControls;
using System.Text;
using System.Security.Cryptography;
using System.Configuration;

// The contractors' overview: the tanks and the sites of the signed-in contractor's districts.
public partial class LocalityOverview : System.Web.UI.Page
{
    private WebReference.Service_GeoEnvironWse webService = new WebReference.Service_GeoEnvironWse();
    private WsGESubstitute.Service_Substitute wsSubstitute = new WsGESubstitute.Service_Substitute();
    private bool useWsSubstitude = false;
    private static string secret = @"YOUR_SHARED_SECRET";

    protected DropDownList DropDownList_Tank;
    protected DropDownList DropDownList_Site;

    // The data service takes SQL text only: every 'o' district's sites and tanks, with the
    // district's contractor, of whom Page_Load keeps the signed-in one.
    private const string Sql_Select_district_Tanks =
        "SELECT site.site_seq_no, site.site_address + ', ' + site.postal_codes_id + ' ' + (SELECT postal_codes_name FROM postal_codes WHERE postal_codes_id = site.postal_codes_id), " +
            "tank.tank_seq_no, dist.address_seq_no " +
        "FROM site JOIN opc_status stat ON stat.site_seq_no = site.site_seq_no " +
            "JOIN ind_district dist ON dist.code = stat.district_code AND dist.sys_type = 'o' " +
            "LEFT OUTER JOIN opc_tank tank ON tank.site_seq_no = site.site_seq_no " +
        "ORDER BY site.postal_codes_id, site.site_address, tank.tank_seq_no";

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

        if (Session["Contractor"] == null)
        {
            Response.Redirect("Login.aspx");
            return;
        }

        if (IsPostBack) return;

        DataSet ds = GetDataFromService(Sql_Select_district_Tanks, GetMd5Hash(Sql_Select_district_Tanks));
        foreach (DataRow row in ds.Tables[0].Rows)
        {
            if (row[3].ToString() != Session["address_seq_no"].ToString()) continue;
            if (DropDownList_Site.Items.FindByValue(row[0].ToString()) == null)
                DropDownList_Site.Items.Add(new ListItem(row[1].ToString(), row[0].ToString()));
            if (row[2] != DBNull.Value)
                DropDownList_Tank.Items.Add(new ListItem("Tank " + row[2] + ": " + row[1], row[2].ToString()));
        }
    }

    protected void Button_Select_Click(object sender, EventArgs e)
    {
        Session["tank_seq_no"] = DropDownList_Tank.SelectedValue;
        Response.Redirect("~/TankDetails.aspx");
    }

    protected void Button_NewTank_Click(object sender, EventArgs e)
    {
        Session["site_seq_no"] = DropDownList_Site.SelectedValue;
        Session["tank_seq_no"] = "Unknown";
        Session["NewTankInit"] = "LocalityOverview";
        Response.Redirect("~/NewTank.aspx");
    }

    // Create a GetMD5 hash from string.
    private static string GetMd5Hash(string input)
    {
        MD5 md5 = MD5.Create();
        byte[] hash = md5.ComputeHash(Encoding.ASCII.GetBytes(input + secret));
        md5.Dispose();
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < hash.Length; i++)
        {
            sb.Append(hash[i].ToString("x2"));
        }
        return sb.ToString();
    }

    private DataSet GetDataFromService(string sql, string hash)
    {
        try
        {
            if (useWsSubstitude)
            {
                return wsSubstitute.Get(sql, hash);
            }
            return webService.Get(sql, hash);
        }
        catch
        {
            Response.Redirect("~/ServiceNotAvailable.aspx");
            throw new ArgumentException("Servicen er ikke tilgængelig i øjeblikket.\nPrøv venligst igen senere.");
        }
    }
}
