/*
 * Drives the main window against pages served locally by PageServer. Loading is asynchronous, so
 * each step pumps the WinForms message loop with Ui.PumpUntil until the expected titles appear.
 * Every test turns off session restore first, so only the addresses given to the constructor open.
 * Results are then read through the window's tab and page info methods.
 */
using BrowserPro.Core;
using BrowserPro.Models;
using BrowserPro.UI;

namespace BrowserPro.Tests;

public class MainWindowTests
{
    /// <summary>
    /// Title of the page the window reports as current.
    /// </summary>
    private static string Title(MainForm window) => window.GetProductivityPageInfo().Title;

    [Fact]
    public void WindowOpensCommandLineAddressesAndNewTabs()
    {
        using var server = new PageServer()
            .Add("/", "<!doctype html><title>Trang đầu</title><article><p>Đoạn một của bài.</p><p>Đoạn hai.</p></article>")
            .Add("/b", "<!doctype html><title>Trang sau</title><p>b</p>");
        SettingsManager.Current.RestoreSessionOnStartup = false;
        using var window = new MainForm(new List<string> { server.Root }, false);
        window.Show();
        Ui.PumpUntil(() => Title(window) == "Trang đầu", 60);
        Assert.Equal(server.Root, window.GetProductivityPageInfo().Url);

        window.OpenInNewTab(server.Root + "b");
        Ui.PumpUntil(() => window.GetOpenTabInfos().Any(t => t.Title == "Trang sau"), 60);
        Assert.Equal(2, window.GetOpenTabInfos().Count);
        // The tab opened with OpenInNewTab also becomes the current page, and its visit is
        // recorded in history with its title.
        Assert.Equal("Trang sau", Title(window));
        Assert.Contains(HistoryManager.Entries, e => e.Url == server.Root + "b" && e.Title == "Trang sau");

        // The tab is closed by the index reported in the tab infos, and the count only drops once
        // the pump has processed the close.
        window.CloseTabFromManager(window.GetOpenTabInfos().Single(t => t.Title == "Trang sau").Index);
        Ui.PumpUntil(() => window.GetOpenTabInfos().Count == 1);
        window.Close();
    }

    [Fact]
    public void ReaderModeOpensTheArticleTextInANewTab()
    {
        using var server = new PageServer().Add("/", "<!doctype html><title>Bài báo</title><nav>menu</nav><article><p>Câu chuyện chính.</p></article>");
        SettingsManager.Current.RestoreSessionOnStartup = false;
        using var window = new MainForm(new List<string> { server.Root }, false);
        window.Show();
        Ui.PumpUntil(() => Title(window) == "Bài báo", 60);

        window.ProductivityReader();
        Ui.PumpUntil(() => window.GetOpenTabInfos().Count == 2 && Title(window).Contains("Bài báo"), 60);
        // The reader tab shows generated content, so its address is about:blank while its title
        // still contains the article's title.
        Assert.Equal("about:blank", window.GetProductivityPageInfo().Url);
        window.Close();
    }

    [Fact]
    public void SessionTabsReopenInTheSessionsOrderInTheForegroundAndTheBackground()
    {
        using var server = new PageServer().Add("/", "<!doctype html><title>đầu</title>");
        foreach (var name in new[] { "alpha", "beta", "gamma", "x", "y", "z" }) server.Add("/" + name, $"<!doctype html><title>{name}</title>");
        SettingsManager.Current.RestoreSessionOnStartup = false;
        SettingsManager.Current.NewTabAtEnd = false;
        SettingsManager.Current.OpenNewTabNextToCurrent = true;
        using var window = new MainForm(new List<string> { server.Root }, false);
        window.Show();
        Ui.PumpUntil(() => Title(window) == "đầu", 60);
        // Builds session entries that carry only an address under the server root, one per name.
        List<SessionTabState> States(params string[] names) => names.Select(n => new SessionTabState { Url = server.Root + n }).ToList();

        Ui.Await(window.OpenSessionStatesAsync(States("alpha", "beta", "gamma"), false, false), 60);
        Ui.Await(window.OpenSessionStatesAsync(States("x", "y", "z"), true, false), 60);
        // With new tabs placed next to the current one, the first batch goes after "đầu" and
        // leaves alpha selected. The second batch goes right after alpha without taking the
        // selection, which pushes beta and gamma to the end.
        var expected = new[] { "đầu", "alpha", "x", "y", "z", "beta", "gamma" };
        Ui.PumpUntil(() => window.GetOpenTabInfos().Select(t => t.Title).SequenceEqual(expected), 60);
        Assert.Equal("alpha", Title(window));
        window.Close();
    }
}
