using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Septic.Tests;

[CollectionDefinition("site")]
public class SiteCollection : ICollectionFixture<SiteFixture> { }

// Serves a copy of the built site (src/) with a fresh demo database through the repo's run.sh
// on free loopback ports, and stops what it started.
public class SiteFixture : IDisposable
{
    private readonly Process server;
    public string SiteDir { get; }
    public string BaseUrl { get; }

    public SiteFixture()
    {
        string repo = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(repo, "run.sh")))
            repo = Path.GetDirectoryName(repo);
        SiteDir = Path.Combine(Path.GetTempPath(), "septic-site-" + Guid.NewGuid().ToString("N"));
        Copy(Path.Combine(repo, "src"), SiteDir);
        int port = FreePort(), fcgiPort = FreePort();
        BaseUrl = "http://127.0.0.1:" + port + "/";
        ProcessStartInfo start = new ProcessStartInfo("bash", Path.Combine(repo, "run.sh")) { RedirectStandardOutput = true, RedirectStandardError = true };
        start.Environment["PORT"] = port.ToString();
        start.Environment["FCGI_PORT"] = fcgiPort.ToString();
        start.Environment["SITE_DIR"] = SiteDir;
        server = Process.Start(start);
        server.OutputDataReceived += (s, e) => { };
        server.ErrorDataReceived += (s, e) => { };
        server.BeginOutputReadLine();
        server.BeginErrorReadLine();
        Browser browser = new Browser(BaseUrl);
        for (int i = 0; ; i++)
        {
            try
            {
                if (browser.Get("ModuleNotRegistered.aspx").Body.Contains("Modulet er ikke registreret"))
                    break;
            }
            catch (HttpRequestException) when (i < 120) { }
            Thread.Sleep(500);
        }
    }

    private static void Copy(string from, string to)
    {
        Directory.CreateDirectory(to);
        foreach (string file in Directory.GetFiles(from))
            File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
        foreach (string dir in Directory.GetDirectories(from))
            if (Path.GetFileName(dir) is not ("obj" or "App_Data"))
                Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
    }

    private static int FreePort()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    // Runs SQL on the site's database with the sqlite3 command and returns its output.
    public string Db(string sql)
    {
        ProcessStartInfo start = new ProcessStartInfo("sqlite3", new[] { Path.Combine(SiteDir, "App_Data", "septic.db"), sql }) { RedirectStandardOutput = true };
        using Process process = Process.Start(start);
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return output.Trim();
    }

    public string[] Mails()
    {
        string folder = Path.Combine(SiteDir, "App_Data", "Mail");
        return Directory.Exists(folder) ? Directory.GetFiles(folder).Select(File.ReadAllText).ToArray() : new string[0];
    }

    public void ClearMails()
    {
        foreach (string file in Directory.CreateDirectory(Path.Combine(SiteDir, "App_Data", "Mail")).GetFiles().Select(f => f.FullName))
            File.Delete(file);
    }

    public Browser SignIn(string user)
    {
        Browser browser = new Browser(BaseUrl);
        browser.Post("Login.aspx", ("DropDownList_User", user), ("Button_Login", "Log på"));
        return browser;
    }

    public void Dispose()
    {
        Process.Start("kill", "-TERM " + server.Id).WaitForExit();
        server.WaitForExit(20000);
        Directory.Delete(SiteDir, true);
    }
}

// A browser's side of the site: pages, forms and Web Forms callbacks on one session cookie.
public class Browser
{
    private readonly HttpClient client;
    private readonly Dictionary<string, string> lastPages = new Dictionary<string, string>();

    public Browser(string baseUrl)
    {
        client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = new Uri(baseUrl) };
    }

    private (string Url, string Body) Read(HttpResponseMessage response)
    {
        string body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
        return (response.RequestMessage.RequestUri.AbsolutePath.TrimStart('/'), body);
    }

    public (string Url, string Body) Get(string path)
    {
        (string Url, string Body) page = Read(client.GetAsync(path).GetAwaiter().GetResult());
        lastPages[path] = page.Url == path.Split('?')[0] ? page.Body : "";
        return page;
    }

    public static string Field(string html, string name)
    {
        Match match = Regex.Match(html, "<input[^>]*name=\"" + name + "\"[^>]*>");
        Match value = Regex.Match(match.Value, "value=\"([^\"]*)\"");
        return WebUtility.HtmlDecode(value.Groups[1].Value);
    }

    private List<KeyValuePair<string, string>> HiddenFields(string path)
    {
        if (!lastPages.ContainsKey(path))
            Get(path);
        return Regex.Matches(lastPages[path], "<input type=\"hidden\" name=\"([^\"]+)\"")
            .Select(m => new KeyValuePair<string, string>(m.Groups[1].Value, Field(lastPages[path], m.Groups[1].Value))).ToList();
    }

    public (string Url, string Body) Post(string path, params (string Name, string Value)[] fields)
    {
        MultipartFormDataContent form = new MultipartFormDataContent();
        foreach (KeyValuePair<string, string> field in HiddenFields(path).Where(f => !fields.Any(g => g.Name == f.Key)))
            form.Add(new StringContent(field.Value), field.Key);
        foreach ((string name, string value) in fields)
            form.Add(new StringContent(value), name);
        return Read(client.PostAsync(path, form).GetAwaiter().GetResult());
    }

    public byte[] PostForBytes(string path, params (string Name, string Value)[] fields)
    {
        FormUrlEncodedContent form = new FormUrlEncodedContent(HiddenFields(path).Where(f => !fields.Any(g => g.Name == f.Key)).Concat(fields.Select(f => KeyValuePair.Create(f.Name, f.Value))));
        return client.PostAsync(path, form).GetAwaiter().GetResult().Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
    }

    public (string Url, string Body) Upload(string path, string fileName, byte[] file, params (string Name, string Value)[] fields)
    {
        MultipartFormDataContent form = new MultipartFormDataContent();
        foreach (KeyValuePair<string, string> field in HiddenFields(path))
            form.Add(new StringContent(field.Value), field.Key);
        foreach ((string name, string value) in fields)
            form.Add(new StringContent(value), name);
        form.Add(new ByteArrayContent(file), "Fileupload_Picture", fileName);
        return Read(client.PostAsync(path, form).GetAwaiter().GetResult());
    }

    // Posts a Web Forms callback as the browser's script does and returns its result.
    public string Callback(string path, string argument)
    {
        List<KeyValuePair<string, string>> fields = HiddenFields(path);
        fields.Add(KeyValuePair.Create("__EVENTTARGET", ""));
        fields.Add(KeyValuePair.Create("__CALLBACKID", "__Page"));
        fields.Add(KeyValuePair.Create("__CALLBACKPARAM", argument));
        string body = client.PostAsync(path, new FormUrlEncodedContent(fields)).GetAwaiter().GetResult().Content.ReadAsStringAsync().GetAwaiter().GetResult();
        Assert.StartsWith("0|", body);
        return body.Substring(2);
    }
}
