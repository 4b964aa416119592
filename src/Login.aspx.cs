using System;
using System.Configuration;
using System.Data;
using System.Security.Cryptography;
using System.Text;
using System.Web.UI.WebControls;

// Stand-in for the sign-in of the utility's staff and the contractors (not rebuilt): no password.
// "Forsyning" signs in as the utility, a firm that owns a district as that contractor; both get
// the session values that the signed-in pages read.
public partial class Login : System.Web.UI.Page
{
    protected DropDownList DropDownList_User;
    protected Button Button_Login;

    private DataTable GetData(string sql)
    {
        byte[] hash = MD5.Create().ComputeHash(Encoding.ASCII.GetBytes(sql + ConfigurationManager.AppSettings["SharedSecret"]));
        return new WebReference.Service_GeoEnvironWse().Get(sql, BitConverter.ToString(hash).Replace("-", "").ToLower()).Tables[0];
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        if (IsPostBack)
            return;
        DropDownList_User.Items.Add(new ListItem("Forsyning", ""));
        DataTable firms = GetData("SELECT address_seq_no, address_name FROM addresses WHERE address_seq_no IN (SELECT address_seq_no FROM ind_district WHERE sys_type = 'o') ORDER BY address_name");
        foreach (DataRow firm in firms.Rows)
            DropDownList_User.Items.Add(new ListItem(firm[1].ToString(), firm[0].ToString()));
    }

    protected void Button_Login_Click(object sender, EventArgs e)
    {
        Session.Clear();
        DataTable settings = GetData("SELECT settings_value FROM web_settings WHERE module_code = 'SEPTIK' AND settings_code IN ('12', '13') ORDER BY settings_code");
        string projection = settings.Rows[0][0].ToString();
        string normalized = projection.Replace(" ", "").Replace(",", "").Replace("-", "").ToUpper();
        Session["MapSheetTypeOfProjection"] = projection;
        Session["MapSheetTypeOfProjectionZone"] = normalized.StartsWith("UTM32") || normalized.StartsWith("UTMZONE32") ? "32" : normalized.StartsWith("UTM33") || normalized.StartsWith("UTMZONE33") ? "33" : "0";
        Session["EmptiedTimeSpanMarkInDays"] = settings.Rows[1][0].ToString();
        if (DropDownList_User.SelectedValue.Length == 0)
        {
            Session["Distribution"] = "Forsyning";
            Response.Redirect("~/Locality.aspx");
        }
        Session["Contractor"] = DropDownList_User.SelectedItem.Text;
        Session["address_seq_no"] = DropDownList_User.SelectedValue;
        Response.Redirect("~/LocalityOverview.aspx");
    }
}
