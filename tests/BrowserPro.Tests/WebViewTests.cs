/*
 * Integration tests drive a real WebView2 control against pages from PageServer. OpenView shows a
 * form and gives each control its own environment in a fresh data folder under
 * TestEnvironment.Root, so cookies, storage and profiles stay separate between tests. Load
 * navigates and pumps until NavigationCompleted fires. Each test checks one area: navigation
 * events plus the SEO audit, an extension content script and its storage, a download redirected by
 * DownloadStarting, and cookie listing and deletion. All waiting goes through Ui, because WebView2
 * events are delivered on the UI thread.
 */
using BrowserPro.Core;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace BrowserPro.Tests;

public class WebViewTests
{
    /// <summary>
    /// A control on a shown form with its own chromium, as MainForm.CreateTabAsync makes one.
    /// </summary>
    internal static (Form Form, WebView2 View) OpenView()
    {
        var form = new Form { Width = 800, Height = 600 };
        var view = new WebView2 { Dock = DockStyle.Fill };
        form.Controls.Add(view);
        // The form is shown first so the control has a window handle before the browser is created
        // in it.
        form.Show();
        // A new GUID folder per call gives every view a separate user-data folder.
        var env = Ui.Await(CoreWebView2Environment.CreateAsync(null, Path.Combine(TestEnvironment.Root, "wv-" + Guid.NewGuid().ToString("N"))));
        Ui.Await(view.EnsureCoreWebView2Async(env));
        return (form, view);
    }

    internal static void Load(WebView2 view, string url)
    {
        bool done = false;
        void Completed(object? s, CoreWebView2NavigationCompletedEventArgs e) => done = true;
        // The handler is attached before Navigate so a fast completion is not missed. It is
        // removed afterwards so later loads cannot set the flag. Completion counts whether or not
        // it succeeded.
        view.CoreWebView2!.NavigationCompleted += Completed;
        view.CoreWebView2.Navigate(url);
        Ui.PumpUntil(() => done);
        view.CoreWebView2.NavigationCompleted -= Completed;
    }

    [Fact]
    public void PageOnLoopbackLoadsRaisesEventsAndAnswersTheSeoAudit()
    {
        // The page has one image without alt and the server compresses it, which the audit
        // assertions below expect: one image, one missing alt, "gzip".
        using var server = new PageServer { Gzip = true }.Add("/", "<!doctype html><html lang=vi><head><title>Trang SEO</title><meta name=viewport content='width=device-width'></head><body><h1>Tiêu đề</h1><img src='x.png'><a href='/b'>b</a></body></html>");
        var (form, view) = OpenView();
        using var _ = form;
        var events = new List<string>();
        var core = view.CoreWebView2!;
        core.NavigationStarting += (_, e) => events.Add("starting " + e.Uri);
        core.SourceChanged += (_, _) => events.Add("source");
        core.DocumentTitleChanged += (_, _) => events.Add("title " + core.DocumentTitle);
        core.NavigationCompleted += (_, e) => events.Add("completed " + e.IsSuccess);
        core.Navigate(server.Root);

        // Waiting for a successful completion means the earlier events are already recorded when
        // they are asserted.
        Ui.PumpUntil(() => events.Contains("completed True"));
        Assert.Contains("starting " + server.Root, events);
        Assert.Contains("title Trang SEO", events);
        // Root ends with "/", so the control's source must match it exactly, slash included.
        Assert.Equal(server.Root, view.Source?.ToString());

        var audit = Ui.Await(SeoAuditService.AuditAsync(view), 60);
        Assert.Equal("Trang SEO", audit.Title);
        Assert.Equal(1, audit.Metrics.Images);
        Assert.Equal(1, audit.Metrics.MissingAlt);
        // The score must lie between 1 and 99 inclusive, not at either extreme.
        Assert.InRange(audit.Score, 1, 99);
        Assert.Equal("gzip", audit.Metrics.Compression);
        form.Close();
    }

    [Fact]
    public void ExtensionContentScriptChangesThePageAndKeepsItsStorage()
    {
        using var server = new PageServer().Add("/", "<!doctype html><title>Ext</title><body><p id=p>gốc</p></body>");
        string folder = Path.Combine(TestEnvironment.Root, "ext-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        // The content script matches loopback and all URLs but excludes paths ending in "/khac",
        // runs at document end, and has storage permission.
        File.WriteAllText(Path.Combine(folder, "manifest.json"), "{\"manifest_version\":3,\"name\":\"Thử nội dung\",\"version\":\"1.0\",\"permissions\":[\"storage\"],\"content_scripts\":[{\"matches\":[\"http://127.0.0.1/*\",\"<all_urls>\"],\"js\":[\"c.js\"],\"exclude_matches\":[\"*/khac\"],\"run_at\":\"document_end\"}]}");
        File.WriteAllText(Path.Combine(folder, "c.js"), "document.getElementById('p').textContent='đã đổi';chrome.storage.local.set({lan:location.pathname});");
        var ext = ExtensionManager.InstallFromFolder(folder);
        // This page posts a storage 'set' message for key "gia" itself, not through the content
        // script. The test later asserts that this key never reaches the extension's storage.
        server.Add("/khac", $"<!doctype html><script>chrome.webview.postMessage(JSON.stringify({{bpExt:true,ext:'{ext.Id}',op:'set',key:'gia',value:1}}))</script>");

        var (form, view) = OpenView();
        using var _ = form;
        Ui.Await(ExtensionRuntime.AttachAsync(view.CoreWebView2!, false));
        // The excluded page loads first, so the exclusion and the page's own message are in play
        // before the script runs on "/".
        Load(view, server.Root + "khac");
        Load(view, server.Root);

        // ExecuteScriptAsync returns JSON, so the expected text is compared with its quotes.
        Ui.PumpUntil(() => Ui.Await(view.ExecuteScriptAsync("document.getElementById('p').textContent")) == "\"đã đổi\"");
        Ui.PumpUntil(() => ExtensionStorage.GetAll(ext.Id).ContainsKey("lan"));
        // The content script stored location.pathname, which is "/" for the root page.
        Assert.Equal("/", ExtensionStorage.GetAll(ext.Id)["lan"].GetString());
        Assert.False(ExtensionStorage.GetAll(ext.Id).ContainsKey("gia"));
        ExtensionManager.Uninstall(ext.Id);
    }

    [Fact]
    public void DownloadOfAPageIsSavedWhereTheHandlerSays()
    {
        // Seed 1 makes the 150000 random bytes the same on every run.
        var body = new byte[150_000];
        new Random(1).NextBytes(body);
        using var server = new PageServer().Add("/", "<!doctype html><a id=d href='/tep.bin' download>tải</a>").Add("/tep.bin", body, "application/octet-stream");
        var (form, view) = OpenView();
        using var _ = form;
        Load(view, server.Root);
        string target = Path.Combine(TestEnvironment.Root, "tai-" + Guid.NewGuid().ToString("N") + ".bin");
        CoreWebView2DownloadOperation? operation = null;
        // The handler sends the file to a unique path in the test folder and keeps the operation
        // so its state can be polled.
        view.CoreWebView2!.DownloadStarting += (_, e) => { e.ResultFilePath = target; operation = e.DownloadOperation; };

        // The click on the download link is not awaited; the DownloadStarting handler picks up the
        // download.
        view.CoreWebView2.ExecuteScriptAsync("document.getElementById('d').click()");
        // The operation stays null until DownloadStarting fires, so the predicate is false until
        // then.
        Ui.PumpUntil(() => operation?.State == CoreWebView2DownloadState.Completed);
        Assert.Equal(body, File.ReadAllBytes(target));
        Assert.Equal(server.Root + "tep.bin", operation!.Uri);
    }

    [Fact]
    public void CookiesOfThePageAreListedAndDeleted()
    {
        using var server = new PageServer().Add("/", "<!doctype html><script>document.cookie='phien=abc; path=/'</script>");
        var (form, view) = OpenView();
        using var _ = form;
        Load(view, server.Root);
        var cookies = view.CoreWebView2!.CookieManager;
        // Assert.Single with a predicate requires exactly one cookie named "phien" for the page's
        // URL.
        var cookie = Assert.Single(Ui.Await(cookies.GetCookiesAsync(server.Root)), c => c.Name == "phien");
        Assert.Equal("abc", cookie.Value);
        cookies.DeleteCookie(cookie);
        // Deletion is checked by polling until no cookie named "phien" is listed.
        Ui.PumpUntil(() => Ui.Await(cookies.GetCookiesAsync(server.Root)).All(c => c.Name != "phien"));
    }
}
