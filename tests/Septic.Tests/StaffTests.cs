using System.Text.RegularExpressions;
using Xunit;

namespace Septic.Tests;

// Staff pages: Locality.aspx, LocalityOverview.aspx, NewTank.aspx, TankDetails.aspx and TankInfo.aspx.
[Collection("site")]
public class StaffTests
{
    private readonly SiteFixture site;

    public StaffTests(SiteFixture site) { this.site = site; }

    [Fact]
    public void LocalityWithoutSignInGoesToLogin()
    {
        Assert.Equal("Login.aspx", new Browser(site.BaseUrl).Get("Locality.aspx").Url);
    }

    [Fact]
    public void LocalityShowsASiteWithTanksRoutesAndNotes()
    {
        Browser browser = site.SignIn("");
        Assert.Contains("<option value=\"950\">Henvendelse</option>", browser.Get("Locality.aspx").Body);
        Assert.Equal("2\t2\tBakkevej 3, 8660 Skanderborg\t1\tSkovvejen 12, 8660 Skanderborg", browser.Callback("Locality.aspx", "GetAddresses:8660"));
        string[] parts = browser.Callback("Locality.aspx", "GetSpecificAddress:1").Split('\t');
        Assert.Equal(new[] { "Skovvejen 12, 8660 Skanderborg", "Karen Skov", "Skovvejen 12", "8660 Skanderborg" }, parts[..4]);
        Assert.Contains("Transfer('101')", parts[9]);
        Assert.Contains(">I går</div>", parts[9]);
        Assert.Contains("Uge 10 - uge 12", parts[10]);
        Assert.Contains("Ejer ringede om t&#248;mning", parts[11]);
        parts = browser.Callback("Locality.aspx", "GetSpecificAddress:3").Split('\t');
        Assert.Contains(">01-06-2023</div>", parts[9]);
        Assert.Equal(new[] { "Ingen ruter!", "Ingen noter!" }, parts[10..]);
        Assert.StartsWith("Engvej 7, 8700 Horsens\t", browser.Callback("Locality.aspx", "GetOnLoad:"));
    }

    [Fact]
    public void ContactInfoIsSavedAndReadBack()
    {
        Browser browser = site.SignIn("");
        browser.Callback("Locality.aspx", "GetSpecificAddress:1");
        Assert.Equal("Kontaktinformationerne blev gemt.", browser.Callback("Locality.aspx", "GetSaveContactInfo:87 65 43 21\t\t0\tS\tLøs hund"));
        string[] parts = browser.Callback("Locality.aspx", "GetSpecificAddress:1").Split('\t');
        Assert.Equal(new[] { "87 65 43 21", "", "0", "S", "Løs hund" }, parts[4..9]);
        Assert.Equal("1", site.Db("SELECT count(*) FROM opc_status WHERE site_seq_no = 1 AND ref_email IS NULL"));
    }

    [Fact]
    public void AnAddedNoteComesFirst()
    {
        Browser browser = site.SignIn("");
        browser.Callback("Locality.aspx", "GetSpecificAddress:1");
        string notes = browser.Callback("Locality.aspx", "GetSaveNote:951\tKlage over lugt");
        Assert.Matches("^<div class=\"record1\"[^>]*><div class=\"recordCell\" style=\"width:80px;\">" + DateTime.Now.ToString("dd-MM-yyyy") + "</div><div[^>]*>Klage</div><div[^>]*>Klage over lugt</div>", notes);
        Assert.Contains("Ejer ringede", notes);
    }

    [Fact]
    public void TankDetailsIsReachedFromLocality()
    {
        Browser browser = site.SignIn("");
        browser.Callback("Locality.aspx", "GetSpecificAddress:1");
        (string url, string body) = browser.Post("Locality.aspx", ("HiddenField_tank_seq_no", "101"), ("Button_Select", ""));
        Assert.Equal("TankDetails.aspx", url);
        Assert.Contains("<span id=\"div_tank_seq_no\">101</span>", body);
        Assert.Contains("<span id=\"div_last_flushing_date\">I g&#229;r</span>", body);
        Assert.Contains("href=\"Locality.aspx\"", body);
        Assert.Contains("<a href=\"Pictures.aspx\">", body);
        Assert.Contains("disabled", Regex.Match(browser.Get("TankInfo.aspx").Body, "<input[^>]*id=\"Button_SaveTank\"[^>]*>").Value);
        Assert.Equal("Error in callback", browser.Callback("TankInfo.aspx", "GetSaveTank:Kingspan\tb\t3\t1990\t1,8\t2\t4,5\t\t\t"));
        Assert.Equal("NewTank.aspx", browser.Post("Locality.aspx", ("Button_NewTank", "Opret ny tank")).Url);
    }

    [Fact]
    public void ANewTankIsStoredInUtmAndMailed()
    {
        Browser browser = site.SignIn("");
        browser.Callback("Locality.aspx", "GetSpecificAddress:3");
        browser.Post("Locality.aspx", ("Button_NewTank", "Opret ny tank"));
        Assert.Contains("<span id=\"div_address\">Engvej 7</span>", browser.Get("NewTank.aspx").Body);
        site.ClearMails();
        string answer = browser.Callback("NewTank.aspx", "GetSaveNewTank:Wavin\tb\t2\t2015\t1,2\t1,5\t2,5\t9,8358\t55,8689\t3,5");
        Assert.Equal("Der blev oprettet en ny tank.<br /><a href='Locality.aspx'>Afslut</a>", answer);
        string[] tank = site.Db("SELECT t.x_coor, t.y_coor, t.total_vol, s.volume FROM opc_tank t JOIN opc_collect_system s ON s.tank_seq_no = t.tank_seq_no WHERE t.site_seq_no = 3 AND t.manufactor = 'Wavin'").Split('|');
        Assert.InRange(double.Parse(tank[0], System.Globalization.CultureInfo.InvariantCulture), 552290, 552310);
        Assert.InRange(double.Parse(tank[1], System.Globalization.CultureInfo.InvariantCulture), 6191790, 6191810);
        Assert.Equal(new[] { "3.5", "2.5" }, tank[2..]);
        Assert.Equal(2, site.Mails().Count(m => m.Contains("Subject: Ny tank oprettet") && m.Contains("Fabrikat: Wavin")));
    }

    [Fact]
    public void AContractorOpensSavesAndCreatesTanksFromTheOverview()
    {
        Assert.Equal("Login.aspx", site.SignIn("").Get("LocalityOverview.aspx").Url);
        Browser browser = site.SignIn("2");
        string body = browser.Get("LocalityOverview.aspx").Body;
        Assert.Contains("<option value=\"301\">Tank 301: Engvej 7, 8700 Horsens</option>", body);
        Assert.DoesNotContain("<option value=\"101\">", body);
        Assert.DoesNotContain("<option value=\"201\">", body);
        (string url, body) = browser.Post("LocalityOverview.aspx", ("DropDownList_Tank", "301"), ("Button_Select", "Vis tank"));
        Assert.Equal("TankDetails.aspx", url);
        Assert.Contains("href=\"LocalityOverview.aspx\"", body);
        body = browser.Get("TankInfo.aspx").Body;
        Assert.DoesNotContain("disabled", Regex.Match(body, "<input[^>]*id=\"Button_SaveTank\"[^>]*>").Value);
        Assert.Equal("Tankoplysningerne er blevet gemt.", browser.Callback("TankInfo.aspx", "GetSaveTank:Kingspan\tb\t3\t1990\t1,8\t2\t4,5\t9,8358\t55,8689\tBag huset"));
        body = browser.Get("TankInfo.aspx").Body;
        Assert.Equal("4,5", Browser.Field(body, "TextBox_TankVolume"));
        Assert.Equal("55,868", Browser.Field(body, "TextBox_TankLat").Substring(0, 6));
        Assert.Equal("NewTank.aspx", browser.Post("LocalityOverview.aspx", ("DropDownList_Site", "3"), ("Button_NewTank", "Opret ny tank")).Url);
        Assert.DoesNotContain("Skovvejen", browser.Post("NewTank.aspx", ("__CALLBACKID", "__Page"), ("__CALLBACKPARAM", "GetSpecificAddress:1")).Body);
        site.ClearMails();
        Assert.Equal("Der blev oprettet en ny tank.<br /><a href='LocalityOverview.aspx'>Afslut</a>", browser.Callback("NewTank.aspx", "GetSaveNewTank:Roth\tb\t2\t2020\t1\t1\t1\t\t\t1"));
        Assert.Equal("3", site.Db("SELECT site_seq_no FROM opc_tank WHERE manufactor = 'Roth'"));
        Assert.Equal(2, site.Mails().Length);
    }
}
