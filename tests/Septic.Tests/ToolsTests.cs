using System.Text.RegularExpressions;
using Xunit;

namespace Septic.Tests;

// Staff pages: Pictures.aspx, PreviousFlushings.aspx, RoutePlanning.aspx and Report.aspx.
[Collection("site")]
public class ToolsTests
{
    private readonly SiteFixture site;

    public ToolsTests(SiteFixture site) { this.site = site; }

    private Browser AtTank(string site_seq_no, string tank_seq_no)
    {
        Browser browser = site.SignIn("");
        browser.Callback("Locality.aspx", "GetSpecificAddress:" + site_seq_no);
        browser.Post("Locality.aspx", ("HiddenField_tank_seq_no", tank_seq_no), ("Button_Select", ""));
        return browser;
    }

    [Fact]
    public void PicturesAreListedUploadedAndDownloaded()
    {
        Browser browser = AtTank("1", "101");
        Assert.Contains("DownloadFile('1', 'daeksel.png')", browser.Get("Pictures.aspx").Body);
        byte[] png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAIAAAADCAIAAAA2iEnWAAAAEElEQVR4nGP4z8AARAwoFABE0AX7pM/egAAAAABJRU5ErkJggg==");
        string body = browser.Upload("Pictures.aspx", "brond.png", png, ("TextBox_Comment", "Brønden"), ("Button_Upload", "Upload")).Body;
        string pic_seq_no = Regex.Match(body, @"DownloadFile\('(\d+)', 'brond.png'\)").Groups[1].Value;
        Assert.Equal("2|3", site.Db("SELECT width, height FROM opc_tank_picture WHERE pic_seq_no = " + pic_seq_no));
        Assert.Equal(png, browser.PostForBytes("Pictures.aspx", ("HiddenField_pic_seq_no", pic_seq_no), ("HiddenField_file_name", "brond.png"), ("Button_DownloadFile", "")));
        (string url, string error) = browser.Upload("Pictures.aspx", "hack.php", "<?php ?>"u8.ToArray(), ("Button_Upload", "Upload"));
        Assert.Equal("Error.aspx", url);
        Assert.Contains("Filtypen .php m&#229; ikke uploades.", error);
        Assert.Contains("ERROR: tank_seq_no not specified.", new Browser(site.BaseUrl).Get("Pictures.aspx").Body);
    }

    [Fact]
    public void PreviousFlushingsShowsTheNewestAndAnotherOnRequest()
    {
        Browser browser = AtTank("1", "101");
        string body = browser.Get("PreviousFlushings.aspx").Body;
        Assert.Equal(DateTime.Now.AddDays(-1).ToString("dd-MM-yyyy"), Browser.Field(body, "TextBox_FlushDate"));
        Assert.Contains("<option selected=\"selected\" value=\"3\">Hel fuld</option>", body);
        string[] parts = browser.Callback("PreviousFlushings.aspx", "GetPreviousFlushing:1001").Split('\t');
        Assert.Contains("<div class=\"recordMark\" style=\"cursor:pointer;\" onmouseover=\"OnMouseOver(this)\" onmouseout=\"OnMouseOut(this, 'recordMark')\" onclick=\"GetPreviousFlushing(1001)\">", parts[0]);
        string date = DateTime.Now.AddDays(-400).ToString("dd-MM-yyyy");
        Assert.Equal(new[] { date, "09:15", "2", "1" }, parts[1..5]);
        Assert.Equal(date, browser.Callback("PreviousFlushings.aspx", "GetPreviousFlushing:1004").Split('\t')[1]);
        Assert.Contains("<td>T&oslash;mt den</td><td>" + date + "</td>", browser.Get("PrintReceipt.aspx?print=single").Body);
        Assert.Contains("Ingen tømninger!", AtTank("1", "102").Get("PreviousFlushings.aspx").Body.Replace("&#248;", "ø"));
        Assert.Equal("Login.aspx", new Browser(site.BaseUrl).Post("PreviousFlushings.aspx", ("__EVENTTARGET", ""), ("__CALLBACKID", "__Page"), ("__CALLBACKPARAM", "GetPreviousFlushing:1001")).Url);
    }

    [Fact]
    public void RoutePlanningShowsDistrictsRoutesAndMarkers()
    {
        Browser browser = site.SignIn("");
        Assert.Contains("<option value=\"1\">Slamsugeren A/S</option>", browser.Get("RoutePlanning.aspx").Body);
        string[] parts = browser.Callback("RoutePlanning.aspx", "GetDistricts:1").Split('\t');
        Assert.Equal(new[] { "1", "D1", "Skanderborg Nord" }, parts[..3]);
        Assert.Contains("GetMap('1')", parts[3]);
        Assert.Matches(@"^2\$2£9\.98\d+£56\.06\d+£.*£0\$1£9\.97\d+£56\.06\d+£", parts[4]);
        Assert.Contains("Skovvejen 12", parts[5]);
        Assert.Equal(new[] { "1", "D2", "Horsens Syd", "Ingen ruter", "0" }, browser.Callback("RoutePlanning.aspx", "GetDistricts:2").Split('\t'));
        Browser firm = site.SignIn("2");
        Assert.Equal(new[] { "1", "D2", "Horsens Syd", "Ingen ruter", "0" }, firm.Callback("RoutePlanning.aspx", "GetDistricts:1").Split('\t'));
        Assert.Equal("Ingen ruter\t0", firm.Callback("RoutePlanning.aspx", "GetRoutes:D1"));
    }

    [Fact]
    public void ARouteIsCreatedReloadedUpdatedAndDeleted()
    {
        Browser browser = site.SignIn("");
        browser.Callback("RoutePlanning.aspx", "GetDistricts:1");
        Assert.Equal("0", browser.Callback("RoutePlanning.aspx", "GetAddresses:1\t8660"));
        Assert.Equal("2\t2\tBakkevej 3, 8660 Skanderborg\t1\tSkovvejen 12, 8660 Skanderborg", browser.Callback("RoutePlanning.aspx", "GetAddresses:0\t8660"));
        Assert.Contains("Efter&#229;rsrute", browser.Callback("RoutePlanning.aspx", "GetRouteSave:create\tEfterårsrute\t40\t42\t1\t2"));
        Assert.Equal("Efterårsrute\t40\t42\t1\t2\tBakkevej 3, 8660 Skanderborg", browser.Callback("RoutePlanning.aspx", "GetRouteElements:"));
        browser.Callback("RoutePlanning.aspx", "GetRouteSave:update\tVinterrute\t50\t52\t2\t1\t2");
        Assert.Equal("Vinterrute\t50\t52\t2\t2\tBakkevej 3, 8660 Skanderborg\t1\tSkovvejen 12, 8660 Skanderborg", browser.Callback("RoutePlanning.aspx", "GetRouteElements:"));
        Assert.DoesNotContain("Vinterrute", browser.Callback("RoutePlanning.aspx", "GetRouteDelete:"));
        Assert.Equal("0", site.Db("SELECT count(*) FROM ind_district_route WHERE route_name = 'Vinterrute'"));
        Browser firm = site.SignIn("2");
        firm.Callback("RoutePlanning.aspx", "GetDistricts:2");
        Assert.Contains(">Nord &amp; Syd</div>", firm.Callback("RoutePlanning.aspx", "GetRouteSave:create\tNord & Syd\t10\t11\t0"));
        firm.Callback("RoutePlanning.aspx", "GetMap:1");
        Assert.Equal("Nord & Syd\t10\t11\t0", firm.Callback("RoutePlanning.aspx", "GetRouteElements:"));
        firm.Callback("RoutePlanning.aspx", "GetRouteDelete:");
    }

    [Fact]
    public void Report1ListsTheSitesNotEmptiedInThePeriod()
    {
        Browser browser = site.SignIn("");
        Assert.Contains("<option value=\"OP2\">Tankservice ApS - Per Larsen</option>", browser.Get("Report.aspx").Body);
        string period = DateTime.Now.AddDays(-30).ToString("dd-MM-yyyy") + "\t" + DateTime.Now.ToString("dd-MM-yyyy");
        string report = browser.Callback("Report.aspx", "GetReport1:" + period + "\tnull\t0");
        Assert.Contains(">Enghuset</td>", report);
        Assert.Contains("class=\"printTextAlert\" style=\"width:72px; height: 20px;\">01-06-2023</td>", report);
        Assert.DoesNotContain("Bakkeg", report);
        Assert.DoesNotContain("Skovhuset", report);
        Assert.Equal("Ingen ejendomme.", browser.Callback("Report.aspx", "GetReport1:" + period + "\tD3\t0"));
    }

    [Fact]
    public void Report2ListsTheFaultsFoundAndFiltersThem()
    {
        Browser browser = site.SignIn("");
        string period = DateTime.Now.AddDays(-30).ToString("dd-MM-yyyy") + "\t" + DateTime.Now.ToString("dd-MM-yyyy");
        string report = browser.Callback("Report.aspx", "GetReport2:" + period + "\tnull\tnull\tnull");
        Assert.Contains("Bakkeg&#229;rden", report);
        Assert.Contains("Indløb:</td><td class=\"printText\" style=\"width:138px; height: 20px;\">Defekt</td><td class=\"printLabel\" style=\"width:40px; height: 20px;\">Bmrk:</td><td class=\"printText\" style=\"width:410px; height: 20px;\">Indl&#248;b kn&#230;kket", report);
        Assert.Contains("For tungt", report);
        Assert.Contains("Bakkeg&#229;rden", browser.Callback("Report.aspx", "GetReport2:" + period + "\tD1\tOP1\theavy_cover"));
        Assert.Equal("Ingen ejendomme.", browser.Callback("Report.aspx", "GetReport2:" + period + "\tnull\tOP2\tnull"));
        Assert.Equal("Ingen ejendomme.", browser.Callback("Report.aspx", "GetReport2:" + period + "\tnull\tnull\tt_tube_mis"));
    }
}
