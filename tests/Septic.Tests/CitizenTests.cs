using System.Text.RegularExpressions;
using Xunit;

namespace Septic.Tests;

// Sign-in stand-in and the citizen pages: Default.aspx's search and site view, Message.aspx,
// ReportNewTank.aspx and PrintReceipt.aspx.
[Collection("site")]
public class CitizenTests
{
    private readonly SiteFixture site;

    public CitizenTests(SiteFixture site) { this.site = site; }

    [Fact]
    public void SignInSetsTheSessionAndGoesToTheRightPage()
    {
        Browser staff = site.SignIn("");
        (string url, string body) = staff.Get("Locality.aspx");
        Assert.Equal("Locality.aspx", url);
        Assert.Contains("Skovvejen 12", staff.Callback("Locality.aspx", "GetSpecificAddress:1"));

        Browser firm = new Browser(site.BaseUrl);
        Assert.Equal("LocalityOverview.aspx", firm.Post("Login.aspx", ("DropDownList_User", "2"), ("Button_Login", "Log på")).Url);
        Assert.Matches("<option selected=\"selected\" value=\"2\">Tankservice ApS</option>", firm.Get("RoutePlanning.aspx").Body);
        Assert.Equal("Login.aspx", firm.Get("Locality.aspx").Url);
    }

    [Fact]
    public void AddressSearchFindsADemoSiteAndNothingForNonsense()
    {
        Browser browser = site.SignIn("");
        Assert.Equal("1\t1\tSkovvejen 12, 8660 Skanderborg", browser.Callback("Default.aspx", "GetAddresses:skovvej"));
        Assert.Equal("0", browser.Callback("Default.aspx", "GetAddresses:xyzzy"));
    }

    [Fact]
    public void SiteViewShowsTanksWeeksMarkersAndFirm()
    {
        string[] parts = site.SignIn("").Callback("Default.aspx", "GetTank:1").Split('\t');
        Assert.Contains(">101</div>", parts[0]);
        Assert.Contains("Uge 10 - 12", parts[1]);
        Assert.Matches(@"^2\$1£9\.971\d+£56\.062\d+£", parts[2]);
        Assert.Equal(new[] { "Slamsugeren A/S", "Industrivej 1", "8660 Skanderborg", "86 52 11 11", "info@slamsugeren.example" }, parts[3..]);
    }

    [Fact]
    public void MessageUpdatesTheSiteAndMailsOfficersAndCitizen()
    {
        Browser browser = site.SignIn("");
        browser.Callback("Default.aspx", "GetTank:2");
        Assert.Contains("<span id=\"div_contactAddress\">Bakkevej 3</span>", browser.Get("Message.aspx").Body);
        site.ClearMails();
        string answer = browser.Callback("Message.aspx", "GetReport:Bakkegården\tBakkevej 3\t8660\tSkanderborg\t11 22 33 44\tborger@example.dk\t1\tRing før I kommer");
        Assert.StartsWith("Tak for din tilmelding.", answer);
        Assert.Equal("11 22 33 44|borger@example.dk|1", site.Db("SELECT ref_phone, ref_email, ref_email_receipt FROM opc_status WHERE site_seq_no = 2"));
        string[] mails = site.Mails();
        Assert.Equal(3, mails.Length);
        Assert.Equal(2, mails.Count(m => m.Contains("To: sagsbehandler") && m.Contains("Ring f&oslash;r I kommer") && m.Contains("Kvitteringsmail: Ja")));
        Assert.Single(mails, m => m.Contains("To: borger@example.dk") && m.Contains("Tak for din tilmelding."));
    }

    [Fact]
    public void MessageAndReportNewTankWithoutASiteShowTheError()
    {
        Browser browser = new Browser(site.BaseUrl);
        Assert.Contains("id=\"div_error\" class=\"error\" style=\"display:block; color:red\"", browser.Get("Message.aspx").Body);
        Assert.Contains("id=\"div_error\" class=\"error\" style=\"display:block; color:red\"", browser.Get("ReportNewTank.aspx").Body);
        site.ClearMails();
        Assert.Equal("Error in callback", browser.Callback("ReportNewTank.aspx", "GetReport:Karen Skov\tSkovvejen 12\t8660\tSkanderborg\t20304050\tkaren@example.dk\tWavin\tPlasttank\t2015\t1,2\t1,5\t2,5\t9,97\t56,06\t"));
        Assert.Empty(site.Mails());
    }

    [Fact]
    public void ReportNewTankMailsTheOfficersTheTank()
    {
        Browser browser = site.SignIn("");
        browser.Callback("Default.aspx", "GetTank:1");
        Assert.Contains("<option value=\"2\">Plasttank</option>", browser.Get("ReportNewTank.aspx").Body);
        site.ClearMails();
        string answer = browser.Callback("ReportNewTank.aspx", "GetReport:Karen Skov\tSkovvejen 12\t8660\tSkanderborg\t20304050\tkaren@example.dk\tWavin\tPlasttank\t2015\t1,2\t1,5\t2,5\t9,97\t56,06\t");
        Assert.StartsWith("Tak for din anmeldelse!", answer);
        string[] mails = site.Mails();
        Assert.Equal(2, mails.Length);
        Assert.All(mails, m => Assert.Contains("Fabrikat: Wavin<br />Type: Plasttank<br />&Aring;rgang: 2015<br />Diameter: 1,2", m));
        Assert.All(mails, m => Assert.Contains("?q=56.06,9.97", m));
    }

    [Fact]
    public void PrintReceiptShowsTodaysEmptyingsOfTheSite()
    {
        Browser browser = site.SignIn("");
        browser.Callback("Default.aspx", "GetTank:2");
        string body = browser.Get("PrintReceipt.aspx?print=all").Body;
        Assert.Contains("<td>T&oslash;mt den</td><td>" + DateTime.Now.ToString("dd-MM-yyyy") + "</td>", body);
        Assert.Contains("<td>Tanknr.</td><td>201</td>", body);
        browser.Callback("Default.aspx", "GetTank:3");
        Assert.Contains("Ingen t&oslash;mninger registreret dags dato!", browser.Get("PrintReceipt.aspx?print=all").Body);
        Assert.Contains("Unintended use of page!", new Browser(site.BaseUrl).Get("PrintReceipt.aspx?print=all").Body);
    }
}
