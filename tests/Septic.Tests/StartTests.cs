using Xunit;

namespace Septic.Tests;

// Default.aspx's start checks and the pages the others send to.
[Collection("site")]
public class StartTests
{
    private readonly SiteFixture site;

    public StartTests(SiteFixture site) { this.site = site; }

    [Fact]
    public void DefaultGoesToModuleNotRegisteredWithTheDemoData()
    {
        (string url, string body) = new Browser(site.BaseUrl).Get("");
        Assert.Equal("ModuleNotRegistered.aspx", url);
        Assert.Contains("Modulet er ikke registreret", body);
    }

    [Fact]
    public void DefaultNamesAnEmptySetting()
    {
        string value = site.Db("SELECT settings_value FROM web_settings WHERE settings_code = '11'");
        site.Db("UPDATE web_settings SET settings_value = NULL WHERE settings_code = '11'");
        try
        {
            (string url, string body) = new Browser(site.BaseUrl).Get("Default.aspx");
            Assert.Equal("Default.aspx", url);
            Assert.Contains("Følgende opsætningsparametre er ikke defineret:<br /> * Google Maps API-nøgle<br />", body);
        }
        finally
        {
            site.Db("UPDATE web_settings SET settings_value = '" + value + "' WHERE settings_code = '11'");
        }
    }

    [Fact]
    public void DefaultRefusesAnExpiredVersion()
    {
        site.Db("INSERT INTO geo_ext_appl_version_expired VALUES ('web_Septic', '1.0.0')");
        try
        {
            (string url, string body) = new Browser(site.BaseUrl).Get("Default.aspx");
            Assert.Equal("Default.aspx", url);
            Assert.Contains("Denne version (1.0.0) af sitet er forældet og skal opgraderes!", body);
        }
        finally
        {
            site.Db("DELETE FROM geo_ext_appl_version_expired");
        }
    }

    [Fact]
    public void ErrorPageShowsItsText()
    {
        Assert.Contains("Filen er tom &amp; for lille", new Browser(site.BaseUrl).Get("Error.aspx?text=Filen+er+tom+%26+for+lille").Body);
    }
}
