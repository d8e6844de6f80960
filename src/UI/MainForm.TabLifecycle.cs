/*
 * Manages the lifetime of browser tabs in the main window. On load it chooses the first tabs:
 * incognito tabs, pending startup URLs, a blank crash-recovery tab, a restored session or the home
 * pages. On closing it saves the session and removes the private profile folder. Every tab goes
 * through CreateTabAsync, which adds a TabPage with a WebView2 and registers it in _tabs. It then
 * awaits a WebView2 environment that is created once per window and cached as a task, one for
 * regular tabs and one for incognito tabs, before wiring and navigating. Discarding swaps a tab's
 * WebView2 for a placeholder and keeps its URL, and ReviveTabAsync rebuilds the control from that
 * URL through the same environment path.
 */
using System.Drawing;
using BrowserPro.Core;
using BrowserPro.Models;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace BrowserPro.UI;

public partial class MainForm : Form
{
    /// <summary>
    /// The startup branches are checked in priority order and only one runs: an incognito window
    /// ignores the session and home pages, pending URLs come before everything else, forced blank
    /// startup comes next, and only then session restore or home pages. Each tab creation is
    /// awaited, so tabs are created one at a time in list order.
    /// </summary>
    private async void MainForm_Load(object? sender, EventArgs e)
    {
        RebuildBookmarksBar();
        ApplyShortUrlSettings();

        if (_isIncognitoWindow)
        {
            if (_pendingStartupUrls is { Count: > 0 })
            {
                foreach (var url in _pendingStartupUrls)
                    await CreateTabAsync(url, incognito: true);
            }
            else
            {
                await CreateTabAsync(null, incognito: true);
            }
        }
        else if (_pendingStartupUrls is { Count: > 0 })
        {
            foreach (var url in _pendingStartupUrls)
                await CreateTabAsync(url, incognito: false);
        }
        else if (_forceBlankStartup)
        {
            await CreateTabAsync("about:blank", incognito: false);
            statusLabel.Text = _useFreshRecoveryProfile
                ? "Safe Start: profile WebView2 sạch, không khôi phục phiên cũ."
                : "Crash Recovery: đã bỏ qua phiên cũ và mở tab trắng.";
        }
        else
        {
            if (!_skipSessionRestore && SettingsManager.Current.RestoreSessionOnStartup)
            {
                var savedTabs = SessionManager.LoadSession();
                if (savedTabs.Count > 0)
                {
                    // A confirmation given earlier skips the prompt; otherwise restoring needs
                    // both a Yes result and RestoreRequested on the dialog.
                    bool restore = _sessionRestoreAlreadyConfirmed;
                    if (!restore)
                    {
                        using var prompt = new SessionRestorePromptForm(savedTabs);
                        restore = prompt.ShowDialog(this) == DialogResult.Yes && prompt.RestoreRequested;
                    }

                    if (restore)
                    {
                        foreach (var savedTab in savedTabs)
                        {
                            // CreateTabAsync still returns the tab when WebView2 fails to start,
                            // so CoreWebView2 can be null here; this is why muting is null-checked
                            // and any exception is swallowed.
                            var tab = await CreateTabAsync(savedTab.Url, incognito: false);
                            tab.IsPinned = savedTab.IsPinned;
                            tab.IsMuted = savedTab.IsMuted;
                            if (savedTab.IsMuted)
                            {
                                try
                                {
                                    if (tab.WebView.CoreWebView2 != null)
                                        tab.WebView.CoreWebView2.IsMuted = true;
                                }
                                catch
                                {
                                }
                            }
                        }

                        // Tabs are created in saved order and flagged as pinned only afterwards,
                        // so pinned tabs can sit anywhere until RestorePinnedOrder moves them to
                        // the front.
                        if (savedTabs.Any(t => t.IsPinned))
                            RestorePinnedOrder();
                        // Returning here keeps the home pages from opening on top of a restored
                        // session.
                        return;
                    }

                    // Người dùng từ chối phục hồi lần này: lưu lại phiên cũ vào bản sao lưu.
                    SessionManager.BackupCurrentSession("skipped");
                }
            }

            // This is reached when restore is off, when nothing was saved, or when the user
            // declined restore. The fallback address means a normal window always opens at least
            // one tab.
            var homePages = SettingsManager.Current.AllHomePages().ToList();
            if (homePages.Count == 0) homePages.Add("https://www.google.com");
            foreach (var url in homePages)
                await CreateTabAsync(url, incognito: false);
        }
    }

    /// <summary>
    /// Sau khi phục hồi phiên, ép các tab đã ghim nằm ở đầu thanh tab.
    /// </summary>
    private void RestorePinnedOrder()
    {
        // Pinned tabs are taken in _tabs order, and each is moved into the next front slot.
        // Example: pages [A, P1, B, P2] with P1 and P2 pinned: P1 moves from 1 to 0, giving [P1,
        // A, B, P2], then P2 moves from 3 to 1, giving [P1, P2, A, B].
        var pinnedPages = _tabs.Where(t => t.IsPinned).Select(t => t.Page).ToList();
        int target = 0;
        foreach (var page in pinnedPages)
        {
            int current = tabControl.TabPages.IndexOf(page);
            // The target slot advances even when the page is missing or already in place, so later
            // pinned pages go after it.
            if (current < 0 || current == target) { target++; continue; }
            tabControl.TabPages.RemoveAt(current);
            tabControl.TabPages.Insert(target, page);
            target++;
        }
        tabControl.Invalidate();
    }

    private void MainForm_FormClosing(object? sender, FormClosingEventArgs e)
    {
        // A threshold of zero or less turns the prompt off. Cancelling the close returns before
        // any of the cleanup below.
        int threshold = SettingsManager.Current.ConfirmCloseTabThreshold;
        if (threshold > 0 && _tabs.Count >= threshold)
        {
            var answer = MessageBox.Show(this,
                $"Cửa sổ đang có {_tabs.Count} tab đang mở. Bạn có chắc muốn đóng tất cả?",
                "BrowserPro", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            if (answer != DialogResult.Yes)
            {
                e.Cancel = true;
                return;
            }
        }

        // The timers are stopped before the session is saved and the tabs are torn down, so none
        // of them fires again during shutdown.
        _spinnerTimer.Stop();
        _discardTimer.Stop();
        _autoSaveTimer.Stop();
        _tabHoverTimer.Stop();
        HideTabHoverCard();
        SaveSessionNow();
        PrivacyStatsManager.Flush();
        try
        {
            // The private profile stays locked while its WebView2 controls are open, so they are
            // closed first and the folder is deleted again once the browser process exits.
            if (_incognitoDataFolder != null)
            {
                var folder = _incognitoDataFolder;
                // The exit handler is attached only when the incognito environment finished
                // successfully, because reading Result otherwise would block or throw. The
                // immediate delete can fail while the browser process still holds files, and the
                // handler retries it once that process exits.
                if (_incognitoEnvTask is { Status: TaskStatus.RanToCompletion })
                    _incognitoEnvTask.Result.BrowserProcessExited += (_, _) => DeleteFolderQuietly(folder);
                foreach (var tab in _tabs.Where(t => t.IsIncognito))
                    if (!tab.WebView.IsDisposed) tab.WebView.Dispose();
                DeleteFolderQuietly(folder);
            }
        }
        catch { }
    }

    /// <summary>
    /// A missing folder is skipped, and any delete error is ignored, so this never throws.
    /// </summary>
    private static void DeleteFolderQuietly(string folder)
    {
        try
        {
            if (Directory.Exists(folder))
                Directory.Delete(folder, recursive: true);
        }
        catch { }
    }

    private void SaveSessionNow()
    {
        try
        {
            // Only a normal window that started normally with restore enabled writes the session,
            // so incognito, safe-start and skip-restore windows never overwrite the stored one.
            if (!_isIncognitoWindow && !_skipSessionRestore && !_forceBlankStartup
                && SettingsManager.Current.RestoreSessionOnStartup)
            {
                // Incognito tabs are left out, and any tab whose URL resolves to empty is dropped
                // instead of being saved.
                var states = _tabs.Where(t => !t.IsIncognito)
                    .Select(t => new SessionTabState
                    {
                        // Tab bị tạm ngưng chưa nạp, không có WebView thật; dùng URL đã
                        // lưu lúc tạm ngưng để phiên vẫn đúng (thay vì rỗng và bị bỏ qua khi lưu).
                        Url = (t.IsDiscarded ? t.DiscardedUrl : t.WebView.Source?.ToString()) ?? "",
                        IsPinned = t.IsPinned,
                        IsMuted = t.IsMuted
                    })
                    .Where(st => !string.IsNullOrEmpty(st.Url))
                    .ToList();
                SessionManager.SaveSession(states);
            }
        }
        catch { }
    }

    private Task<CoreWebView2Environment> GetSharedEnvironmentAsync()
    {
        string dataFolder;
        if (_useFreshRecoveryProfile)
        {
            // The fresh recovery folder is created on the first call and reused for the rest of
            // the window's life.
            _recoveryDataFolder ??= StartupRecoveryManager.CreateFreshWebView2ProfileFolder();
            dataFolder = _recoveryDataFolder;
        }
        else
        {
            dataFolder = _profileName != null
                ? AppPaths.GetProfileDataFolder(_profileName)
                : AppPaths.WebView2UserDataFolder;
        }
        Directory.CreateDirectory(dataFolder);
        // Because of ??=, the environment is built from the folder seen on the first call, and
        // later calls return that same task. CreateDirectory runs every time and does nothing when
        // the folder already exists.
        return _sharedEnvTask ??= CreateEnvironmentAsync(dataFolder);
    }

    private Task<CoreWebView2Environment> GetIncognitoEnvironmentAsync()
    {
        if (_incognitoEnvTask == null)
        {
            // Each incognito window gets its own folder, named by a new GUID in 32-hex-digit "N"
            // form, created on the first request only.
            _incognitoDataFolder = Path.Combine(AppPaths.IncognitoTempRoot, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_incognitoDataFolder);
            _incognitoEnvTask = CreateEnvironmentAsync(_incognitoDataFolder);
        }
        return _incognitoEnvTask;
    }

    /// <summary>
    /// The proxy setting is read only when an environment is created, so a change affects only
    /// environments created afterwards. A null browser folder makes WebView2 use the installed
    /// runtime.
    /// </summary>
    private static Task<CoreWebView2Environment> CreateEnvironmentAsync(string userDataFolder)
    {
        // Proxy chỉ cấu hình được lúc khởi tạo môi trường WebView2.
        CoreWebView2EnvironmentOptions? options = null;
        var proxy = SettingsManager.Current.ProxyServer;
        if (!string.IsNullOrWhiteSpace(proxy))
            options = new CoreWebView2EnvironmentOptions { AdditionalBrowserArguments = "--proxy-server=" + proxy };
        return CoreWebView2Environment.CreateAsync(null, userDataFolder, options);
    }

    /// <summary>
    /// Áp dụng các cài đặt theo từng tab.
    /// </summary>
    private void ApplyPerTabCoreSettings(CoreWebView2 core)
    {
        try
        {
            // A blank override keeps WebView2's default user agent, and any failure while setting
            // it is ignored.
            if (!string.IsNullOrWhiteSpace(SettingsManager.Current.UserAgentOverride))
                core.Settings.UserAgent = SettingsManager.Current.UserAgentOverride;
        }
        catch { }
    }

    private void ShowWebView2InitError(Exception ex)
    {
        ErrorLogger.Log("WebView2 init failed", ex);
        MessageBox.Show(this,
            "Không thể khởi tạo WebView2 Runtime.\n\n" +
            "Hãy cài đặt \"Microsoft Edge WebView2 Runtime\" (Evergreen Bootstrapper) từ trang chủ Microsoft rồi thử lại.\n\n" +
            $"Chi tiết lỗi: {ex.Message}",
            "BrowserPro - Thiếu WebView2 Runtime",
            MessageBoxButtons.OK,
            MessageBoxIcon.Error);
    }

    private async Task<BrowserTab> CreateTabAsync(string? url, bool incognito,
        bool selectTab = true)
    {
        var page = new TabPage();
        var webView = new WebView2 { Dock = DockStyle.Fill };
        page.Controls.Add(webView);

        // The index never exceeds Count - 1, so the new page goes before whatever page is
        // currently last. Example: with 4 pages, "next to current" and index 1 selected, it goes
        // to 2; with index 3 selected, Min(4, 3) gives 3.
        int lastTabPage = Math.Max(0, tabControl.TabPages.Count - 1);
        int insertIndex = lastTabPage;
        // The opener is captured before the new page is inserted and selected, because selecting
        // it changes CurrentTab.
        var opener = CurrentTab;
        if (!SettingsManager.Current.NewTabAtEnd
            && SettingsManager.Current.OpenNewTabNextToCurrent
            && tabControl.SelectedIndex >= 0 && !tabControl.IsAddTab(tabControl.SelectedIndex))
            insertIndex = Math.Min(tabControl.SelectedIndex + 1, lastTabPage);
        tabControl.TabPages.Insert(insertIndex, page);
        tabControl.RefreshTabMetrics();

        var tab = new BrowserTab
        {
            Page = page,
            WebView = webView,
            IsIncognito = incognito,
            LastActiveAt = DateTime.Now
        };
        // Mở liên kết trong tab mới: tab đó cùng nhóm với tab mở ra nó, tắt được trong Settings.
        if (SettingsManager.Current.NewTabInheritGroup && !SettingsManager.Current.NewTabAtEnd
            && opener is { GroupId: not null })
            tab.GroupId = opener.GroupId;
        // The tab is registered and shown before WebView2 starts, so the UI reflects it at once;
        // if startup fails it stays in _tabs without a CoreWebView2.
        _tabs.Add(tab);
        if (selectTab) tabControl.SelectedTab = page;
        UpdateTabCountLabel();
        RefreshVerticalTabs();
        statusLabel.Text = "Đang khởi tạo trình duyệt...";
        WarnIfManyTabs();

        try
        {
            var env = incognito ? await GetIncognitoEnvironmentAsync() : await GetSharedEnvironmentAsync();
            await webView.EnsureCoreWebView2Async(env);
        }
        catch (Exception ex)
        {
            ShowWebView2InitError(ex);
            // On failure the tab is returned without settings, extensions or event handlers.
            return tab;
        }

        // Settings, extension scripts and event handlers are all attached before the first
        // Navigate call.
        ApplyPerTabCoreSettings(webView.CoreWebView2);
        if (SettingsManager.Current.ExtensionsEnabled && SettingsManager.Current.AllowExtensionContentScripts)
            await ExtensionRuntime.AttachAsync(webView.CoreWebView2, incognito);
        WireWebViewEvents(tab);
        webView.ZoomFactor = SettingsManager.Current.DefaultZoom;

        // An empty address opens about:blank in incognito tabs and the generated speed-dial HTML
        // in normal tabs.
        if (string.IsNullOrWhiteSpace(url))
        {
            if (incognito)
                webView.CoreWebView2.Navigate("about:blank");
            else
                webView.CoreWebView2.NavigateToString(SpeedDialPage.Build());
        }
        else
        {
            webView.CoreWebView2.Navigate(ResolveAddressBarInput(url));
        }

        return tab;
    }

    private async Task ReviveTabAsync(BrowserTab tab)
    {
        // Without a saved URL only the flag is cleared, and the placeholder label stays in place.
        string? url = tab.DiscardedUrl;
        if (string.IsNullOrEmpty(url)) { tab.IsDiscarded = false; return; }

        // Clearing the page removes the placeholder label, and the new WebView2 then replaces the
        // reference to the disposed one.
        tab.Page.Controls.Clear();
        var webView = new WebView2 { Dock = DockStyle.Fill };
        tab.Page.Controls.Add(webView);
        tab.WebView = webView;
        tab.IsDiscarded = false;
        statusLabel.Text = "Đang tải lại tab...";

        try
        {
            var env = tab.IsIncognito ? await GetIncognitoEnvironmentAsync() : await GetSharedEnvironmentAsync();
            await webView.EnsureCoreWebView2Async(env);
        }
        catch (Exception ex)
        {
            ShowWebView2InitError(ex);
            return;
        }

        ApplyPerTabCoreSettings(webView.CoreWebView2);
        if (SettingsManager.Current.ExtensionsEnabled && SettingsManager.Current.AllowExtensionContentScripts)
            await ExtensionRuntime.AttachAsync(webView.CoreWebView2, tab.IsIncognito);
        WireWebViewEvents(tab);
        // The saved URL came from the old WebView's Source, so it is navigated as is rather than
        // passed through ResolveAddressBarInput.
        webView.CoreWebView2.Navigate(url);
        webView.ZoomFactor = SettingsManager.Current.DefaultZoom;
    }

    private void DiscardTab(BrowserTab tab)
    {
        try
        {
            // A tab with no Source is left as it is, since there would be no URL to revive it
            // from.
            var url = tab.WebView.Source?.ToString();
            if (string.IsNullOrEmpty(url)) return;
            tab.DiscardedUrl = url;
            tab.DiscardedTitle = tab.Page.Text;
            tab.Page.Controls.Clear();
            // Disposing the WebView2 releases its browser resources, and IsDiscarded makes session
            // saving use DiscardedUrl instead.
            if (!tab.WebView.IsDisposed) tab.WebView.Dispose();
            var placeholder = new Label
            {
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter,
                Font = new Font(Font.FontFamily, 11),
                Text = "💤 Tab đã tạm ngưng để tiết kiệm RAM\nBấm vào tab để tải lại",
                BackColor = ThemeManager.WindowBackground,
                ForeColor = ThemeManager.SubTextColor
            };
            tab.Page.Controls.Add(placeholder);
            tab.IsDiscarded = true;
            tabControl.Invalidate();
        }
        catch { }
    }

    /// <summary>
    /// A setting of zero or less turns auto-discard off. Pinned, already discarded, incognito and
    /// selected tabs are skipped, as are tabs used within the limit. Example: with a 30-minute
    /// limit, a tab last active 45 minutes ago is discarded unless it plays audio or its site is
    /// marked NeverDiscard.
    /// </summary>
    private void CheckTabDiscarding()
    {
        int minutes = SettingsManager.Current.TabDiscardAfterMinutes;
        if (minutes <= 0) return;

        foreach (var tab in _tabs.ToList())
        {
            if (tab.IsPinned || tab.IsDiscarded || tab.IsIncognito) continue;
            if (ReferenceEquals(tab.Page, tabControl.SelectedTab)) continue;
            if ((DateTime.Now - tab.LastActiveAt).TotalMinutes < minutes) continue;

            bool playing = false;
            // A tab without a CoreWebView2 counts as silent, and any error reading the flag leaves
            // it false.
            try { playing = tab.WebView.CoreWebView2?.IsDocumentPlayingAudio ?? false; }
            catch { }
            if (!playing && !IsNeverDiscardTab(tab))
                DiscardTab(tab);
        }
    }

    /// <summary>
    /// Muted and discarded tabs are reported as not playing without querying WebView2.
    /// </summary>
    private static bool IsTabPlayingAudioNow(BrowserTab tab)
    {
        if (tab.IsMuted || tab.IsDiscarded) return false;
        try { return tab.WebView.CoreWebView2?.IsDocumentPlayingAudio ?? false; }
        catch { return false; }
    }

    private static bool IsNeverDiscardTab(BrowserTab tab)
    {
        try
        {
            var source = tab.WebView.Source;
            if (source == null) return false;
            // The per-site rule is looked up by host, and a tab without a Source, or any lookup
            // error, counts as discardable.
            return SiteSettingsManager.GetOrDefault(source.Host).NeverDiscard;
        }
        catch { return false; }
    }

    /// <summary>
    /// Applies the same exclusions as CheckTabDiscarding but ignores idle time and the discard
    /// setting, and reports how many tabs it suspended.
    /// </summary>
    private void SuspendAllOtherTabsNow()
    {
        var suspended = 0;
        foreach (var tab in _tabs.ToList())
        {
            if (tab.IsPinned || tab.IsDiscarded || tab.IsIncognito
                || ReferenceEquals(tab.Page, tabControl.SelectedTab) || IsNeverDiscardTab(tab))
                continue;

            bool playing = false;
            try { playing = tab.WebView.CoreWebView2?.IsDocumentPlayingAudio ?? false; }
            catch { }
            if (!playing)
            {
                DiscardTab(tab);
                suspended++;
            }
        }

        statusLabel.Text = suspended > 0
            ? $"Đã tạm ngưng {suspended} tab."
            : "Không có tab nào để tạm ngưng.";
    }
}
