using BrowserPro.Core;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace BrowserPro.Tests;

public class WebViewTests
{
    [Fact]
    public void PageOnLoopbackLoadsRaisesEventsAndAnswersTheSeoAudit()
    {
        using var server = new PageServer().Add("/", "<!doctype html><html lang=vi><head><title>Trang SEO</title><meta name=viewport content='width=device-width'></head><body><h1>Tiêu đề</h1><img src='x.png'><a href='/b'>b</a></body></html>");
        using var form = new Form { Width = 800, Height = 600 };
        var view = new WebView2 { Dock = DockStyle.Fill };
        form.Controls.Add(view);
        form.Show();

        var env = Ui.Await(CoreWebView2Environment.CreateAsync(null, Path.Combine(TestEnvironment.Root, "wv-" + Guid.NewGuid().ToString("N"))));
        Ui.Await(view.EnsureCoreWebView2Async(env));
        var events = new List<string>();
        var core = view.CoreWebView2!;
        core.NavigationStarting += (_, e) => events.Add("starting " + e.Uri);
        core.SourceChanged += (_, _) => events.Add("source");
        core.DocumentTitleChanged += (_, _) => events.Add("title " + core.DocumentTitle);
        core.NavigationCompleted += (_, e) => events.Add("completed " + e.IsSuccess);
        core.Navigate(server.Root);

        Ui.PumpUntil(() => events.Contains("completed True"));
        Assert.Contains("starting " + server.Root, events);
        Assert.Contains("title Trang SEO", events);
        Assert.Equal(server.Root, view.Source?.ToString());

        var audit = Ui.Await(SeoAuditService.AuditAsync(view), 60);
        Assert.Equal("Trang SEO", audit.Title);
        Assert.Equal(1, audit.Metrics.Images);
        Assert.Equal(1, audit.Metrics.MissingAlt);
        Assert.InRange(audit.Score, 1, 99);
        form.Close();
    }
}
