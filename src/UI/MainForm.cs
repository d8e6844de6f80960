/*
 * Builds the main browser window: the constructor stores the startup options, builds and themes
 * the controls, subscribes to shared bookmark, tab-group and short-URL change events, and starts
 * the timers for the loading spinner, tab discarding with auto-lock, session auto-save, address
 * suggestions and tab hover cards. Each subscription to a shared event is paired with a FormClosed
 * handler that removes it. The public methods serve the tool windows this form opens and passes
 * itself to, such as the command center, tab manager and productivity hub. They map to the tab
 * helpers through tab-page indexes or through the current tab. Tabs are tracked in _tabs and
 * matched to tab pages by reference, and a sleeping tab reports its saved URL and title instead of
 * its web view's.
 */
using System;
using BrowserPro.Core;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using BrowserPro.Extensions;
using Forms = System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using WinFormsControl = System.Windows.Forms.Control;
using BrowserPro.Models;

namespace BrowserPro.UI;

public partial class MainForm : Form
{
    private readonly List<BrowserTab> _tabs = new();
    private readonly bool _isIncognitoWindow;
    private readonly List<string> _pendingStartupUrls;
    private readonly string? _profileName;
    private readonly bool _skipSessionRestore;
    private readonly bool _useFreshRecoveryProfile;
    private readonly bool _forceBlankStartup;
    private readonly bool _sessionRestoreAlreadyConfirmed;
    private bool _handlingTabSelectionChange;
    private bool _refreshingVerticalTabs;
    private string? _recoveryDataFolder;
    private string? _incognitoDataFolder;
    private Task<CoreWebView2Environment>? _sharedEnvTask;
    private Task<CoreWebView2Environment>? _incognitoEnvTask;
    private FindBarPanel? _activeFindBar;
    private BrowserTab? _activeFindBarTab;
    private bool _isFullScreen;
    private FormWindowState _preFullScreenState;
    private FormBorderStyle _preFullScreenBorder;
    private bool _isFocusMode;
    private Forms.Button? _focusExitButton;
    private int _spinnerFrame;
    private readonly Forms.Timer _spinnerTimer;
    private readonly Forms.Timer _discardTimer;
    private readonly Forms.Timer _autoSaveTimer;
    private readonly Forms.Timer _addressSuggestionTimer;
    private readonly Forms.Timer _tabHoverTimer;
    /// <summary>
    /// Keys are compared without regard to case, so two spellings of a key differing only in letter
    /// case share one cached image index.
    /// </summary>
    private readonly Dictionary<string, int> _faviconIndexCache = new(StringComparer.OrdinalIgnoreCase);
    private TabHoverCardForm? _tabHoverCard;
    /// <summary>
    /// Holds -1 while no hover card is waiting to be shown.
    /// </summary>
    private int _pendingHoverTabIndex = -1;
    private bool _refreshingShortUrls;
    private bool _shortUrlFavoritesOnly;
    private readonly List<Image> _shortUrlImages = new();

    private BrowserTabControl tabControl = null!;
    private ImageList tabFavicons = null!;
    private Panel toolbarPanel = null!;
    private TableLayoutPanel toolbarLayout = null!;
    private PictureBox brandLogo = null!;
    private Label brandName = null!;
    private ContextMenuStrip brandMenu = null!;
    private Button btnBack = null!, btnForward = null!, btnReload = null!, btnHome = null!;
    private Label lblSecure = null!;
    private TextBox addressBar = null!;
    private ListBox addressSuggestions = null!;
    private Button btnStar = null!, btnAutofill = null!, btnDownloads = null!, btnMedia = null!;
    private Button btnDebug = null!, btnProductivity = null!, btnExtensions = null!, btnSeo = null!, btnStart = null!;
    private Button btnMenu = null!;
    private FlowLayoutPanel bookmarksBar = null!;
    private StatusStrip statusStrip = null!;
    private ToolStripStatusLabel statusLabel = null!, zoomLabel = null!, tabCountLabel = null!, shieldStatusLabel = null!;
    private ContextMenuStrip mainMenu = null!;
    private ToolTip mediaTip = null!;
    private Panel proSidebar = null!;
    private Button btnCommandCenter = null!;
    private Button btnWorkspaces = null!;
    private Button btnSiteNotes = null!;
    private Button btnPrivacyCenter = null!;
    private Button btnVerticalTabs = null!;
    private Button btnSiteControl = null!;
    private VerticalTabsControl verticalTabsControl = null!;
    private Panel leftShortUrlBar = null!;
    private Button btnShortUrlToggle = null!;
    private Panel shortUrlSearchPanel = null!;
    private TextBox txtShortUrlSearch = null!;
    private Button btnShortUrlFavoriteFilter = null!;
    private FlowLayoutPanel shortUrlItemsPanel = null!;
    private Panel shortUrlBottomPanel = null!;
    private Button btnShortUrlAdd = null!;
    private Button btnShortUrlSettings = null!;
    private ToolTip shortUrlToolTip = null!;
    /// <summary>
    /// Finds the tab whose page is the selected page by reference; yields null when the selected
    /// page belongs to no tracked tab, for example the add-tab page or an empty strip.
    /// </summary>
    private BrowserTab? CurrentTab => _tabs.FirstOrDefault(t => ReferenceEquals(t.Page, tabControl.SelectedTab));
    private BrowserPro.Core.QuickLaunchAutoLearner? _quickLaunchAutoLearner;

    public MainForm() : this(null, false) { }

    public MainForm(
        List<string>? startupUrls = null,
        bool isIncognitoWindow = false,
        string? dataProfileName = null,
        bool skipSessionRestore = false,
        bool useFreshRecoveryProfile = false,
        bool forceBlankStartup = false,
        bool sessionRestoreAlreadyConfirmed = false)
    {
        // The field holds null when the caller passes no startup list.
        _pendingStartupUrls = startupUrls!;
        _isIncognitoWindow = isIncognitoWindow;
        // A blank or whitespace profile name becomes null, and any other name is trimmed, so "
        // Work " is stored as "Work".
        _profileName = string.IsNullOrWhiteSpace(dataProfileName) ? null : dataProfileName.Trim();
        _skipSessionRestore = skipSessionRestore;
        _useFreshRecoveryProfile = useFreshRecoveryProfile;
        _forceBlankStartup = forceBlankStartup;
        _sessionRestoreAlreadyConfirmed = sessionRestoreAlreadyConfirmed;
        InitializeComponent();
        BrowserPro.Core.BrandingService.ApplyToForm(this);
        ConfigureDesignerUi();
        ThemeManager.Apply(SettingsManager.Current.Theme);
        ApplyTheme();
        ApplyAppearanceSettings();
        BrowserPro.Core.BookmarkManager.BookmarksChanged += OnBookmarksChangedExternal;
        // The managers' events are reached through their type names, so they are static and keep a
        // reference to this form; removing the handler on close lets a closed window be collected
        // and stops callbacks into disposed controls.
        FormClosed += (_, _) => BrowserPro.Core.BookmarkManager.BookmarksChanged -= OnBookmarksChangedExternal;
        BrowserPro.Core.TabGroupManager.GroupsChanged += OnTabGroupsChangedExternal;
        FormClosed += (_, _) => BrowserPro.Core.TabGroupManager.GroupsChanged -= OnTabGroupsChangedExternal;
        BrowserPro.Core.ShortUrlManager.Changed += OnShortUrlsChangedExternal;
        FormClosed += (_, _) => BrowserPro.Core.ShortUrlManager.Changed -= OnShortUrlsChangedExternal;
        // The window joins OpenWindows here and leaves on close, so the list holds only windows
        // that have not closed.
        OpenWindows.Add(this);
        FormClosed += (_, _) => OpenWindows.Remove(this);
        // 120 ms gives about 8.3 frames per second.
        _spinnerTimer = new Forms.Timer { Interval = 120 };  // ~8fps — enough for a spinner, not whole-tab-strip thrash
        _spinnerTimer.Tick += (_, _) =>
        {
            // The frame counter advances on every tick, even when nothing repaints, so the
            // spinner's phase keeps moving between loads.
            _spinnerFrame++;
            // Throttle: only repaint the tab strip when at least one tab is still loading.
            if (_tabs.Any(t => t.IsLoading)) tabControl.Invalidate();
        };
        _spinnerTimer.Start();
        // Every 60 seconds, tabs are checked for discarding and the master-password lock is
        // checked against the configured idle minutes.
        _discardTimer = new Forms.Timer { Interval = 60_000 }; // kiểm tra discard + khóa trộm mỗi 60s
        _discardTimer.Tick += (_, _) =>
        {
            CheckTabDiscarding();
            // Tự khóa trộm theo thiết lập.
            BrowserPro.Core.MasterPasswordManager.CheckAutoLock(SettingsManager.Current.PasswordAutoLockMinutes);
        };
        _discardTimer.Start();
        _autoSaveTimer = new Forms.Timer { Interval = 60_000 };
        _autoSaveTimer.Tick += (_, _) =>
        {
            // Incognito windows never auto-save, and a value of zero or less turns saving off.
            int minutes = SettingsManager.Current.AutoSaveSessionMinutes;
            if (minutes <= 0 || _isIncognitoWindow) return;
            // Tick mỗi phút; chỉ lưu khi phút hiện tại là bội số của "số phút" đã cấu hình.
            if (DateTime.Now.Minute % Math.Max(1, minutes) == 0) SaveSessionNow();
        };
        _autoSaveTimer.Start();
        // WinForms timers reject intervals below 1 ms, so a zero or negative debounce setting is
        // raised to 1.
        _addressSuggestionTimer = new Forms.Timer { Interval = Math.Max(1, SettingsManager.Current.AddressSuggestionDebounceMs) };
        _addressSuggestionTimer.Tick += (_, _) =>
        {
            // The timer stops itself before updating, so each start yields a single suggestion
            // refresh, the usual debounce pattern.
            _addressSuggestionTimer.Stop();
            UpdateAddressSuggestions();
        };
        // The delay never drops below 150 ms; a setting of 50 still waits 150 ms before a hover
        // card appears.
        _tabHoverTimer = new Forms.Timer { Interval = Math.Max(150, SettingsManager.Current.TabHoverCardDelayMs) };
        _tabHoverTimer.Tick += (_, _) =>
        {
            _tabHoverTimer.Stop();
            ShowPendingTabHoverCard();
        };
        ApplyTabExperienceSettings();
        BrowserPro.Core.QuickLaunchRepository.Initialize();
        _quickLaunchAutoLearner = new BrowserPro.Core.QuickLaunchAutoLearner();
        _quickLaunchAutoLearner.Learned += alias =>
        {
            // BeginInvoke needs a window handle and fails on a disposed form, so learned aliases
            // arriving before the handle exists or after close are dropped. Otherwise the status
            // text is set on the UI thread.
            if (!IsDisposed && IsHandleCreated)
                BeginInvoke(new Action(() => statusLabel.Text = "Quick Start đã học ứng dụng: " + alias));
        };
        _quickLaunchAutoLearner.Start();
        FormClosed += (_, _) =>
        {
            // Exceptions from disposing the learner are swallowed so that closing the window is
            // never interrupted.
            try { _quickLaunchAutoLearner?.Dispose(); } catch { }
        };
        Load += MainForm_Load;
        FormClosing += MainForm_FormClosing;
    }

    private void ConfigureDesignerUi()
    {
        brandLogo.Click += (_, e) =>
        {
            // Click also fires for non-mouse activation. The pattern only returns early for a
            // mouse click with a button other than left, so keyboard activation still proceeds.
            if (e is MouseEventArgs { Button: not MouseButtons.Left }) return;
            // Logo: mở tab mới hoặc quay về trang chủ, tùy BrandLogoOpensNewTab.
            if (SettingsManager.Current.BrandLogoOpensNewTab)
                CreateTabAsync(null, _isIncognitoWindow, true);
            else
                NavigateCurrentTab(SettingsManager.Current.HomePage);
        };
        brandLogo.DoubleClick += (_, _) =>
        {
            if (SettingsManager.Current.BrandLogoDoubleClickOpensAbout)
                new AboutForm().Show(this);
        };
        brandName.Click += (_, e) =>
        {
            // Same rule as the logo: only non-left mouse clicks are ignored.
            if (e is MouseEventArgs { Button: not MouseButtons.Left }) return;
            CreateTabAsync(null, _isIncognitoWindow, true);
        };

        btnCommandCenter.Click += (_, _) => OpenCommandCenter();
        btnWorkspaces.Click += (_, _) => new WorkspacesForm(this).Show(this);
        btnSiteNotes.Click += (_, _) => OpenSiteNotes();
        btnPrivacyCenter.Click += (_, _) => new PrivacyCenterForm().Show(this);
        btnVerticalTabs.Click += (_, _) => ToggleVerticalTabs();
        btnSiteControl.Click += (_, _) => OpenSiteControl();
        // The vertical tab list is handed this form, so it can read and act on this window's tabs.
        verticalTabsControl.Attach(this);
        tabControl.HoverTabChanged += BeginTabHoverCard;
        tabControl.HoverTabCleared += HideTabHoverCard;
        tabControl.TabWheelRequested += SelectAdjacentTab;
        tabControl.TabDoubleClicked += HandleTabDoubleClick;

        btnShortUrlToggle.Click += (_, _) => ToggleShortUrlSidebarExpanded();
        btnShortUrlAdd.Click += (_, _) => AddShortUrlFromCurrentPage();
        btnShortUrlSettings.Click += (_, _) => OpenShortUrlSettings();
        // The saved search text is restored before the TextChanged handler is attached, so
        // restoring neither writes the settings back nor refreshes twice; the call at the end of
        // this method does the first fill.
        txtShortUrlSearch.Text = SettingsManager.Current.ShortUrlRememberSearch ? SettingsManager.Current.ShortUrlLastSearch : string.Empty;
        txtShortUrlSearch.TextChanged += (_, _) =>
        {
            // While remembering is on, every keystroke stores the text and saves the settings.
            if (SettingsManager.Current.ShortUrlRememberSearch)
            {
                SettingsManager.Current.ShortUrlLastSearch = txtShortUrlSearch.Text;
                SettingsManager.Save();
            }
            RefreshShortUrlSidebar();
        };
        txtShortUrlSearch.KeyDown += (_, e) =>
        {
            if (e.KeyCode == Keys.Escape)
            {
                // Clearing raises TextChanged, which refreshes the list and, if enabled, saves the
                // empty search. Suppressing the key press keeps Escape from reaching the text box.
                txtShortUrlSearch.Clear();
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
        };
        btnShortUrlFavoriteFilter.Click += (_, _) =>
        {
            // The filter is a plain toggle; the star glyph shows its state, filled when only
            // favorites are listed.
            _shortUrlFavoritesOnly = !_shortUrlFavoritesOnly;
            btnShortUrlFavoriteFilter.Text = _shortUrlFavoritesOnly ? "★" : "☆";
            RefreshShortUrlSidebar();
        };
        shortUrlItemsPanel.DragEnter += ShortUrlItemsPanel_DragEnter;
        shortUrlItemsPanel.DragDrop += ShortUrlItemsPanel_DragDrop;
        RefreshShortUrlSidebar();
    }

    private void OpenBrandingSettings()
    {
        // The dialog is disposed when the method ends, and branding is reapplied only when the
        // user confirms with OK.
        using var dialog = new BrandingSettingsForm();
        if (dialog.ShowDialog(this) == DialogResult.OK)
            ApplyBrandingSettings();
    }

    private void ApplyBrandingSettings()
    {
        brandLogo.Visible = SettingsManager.Current.ShowBrandLogoInToolbar;
        brandName.Visible = SettingsManager.Current.ShowBrandNameInToolbar;
        try
        {
            // The old logo is detached before it is disposed, so the picture box never paints a
            // disposed image. If loading the new bitmap throws, the catch leaves the logo empty.
            var oldLogo = brandLogo.Image;
            brandLogo.Image = null;
            oldLogo?.Dispose();
            brandLogo.Image = BrandingService.GetLogoBitmap(SettingsManager.Current.BrandLogoSize);
        }
        catch { }
        BrandingService.ApplyToForm(this);
        // The title is rebuilt from the current tab's page text, which is null when no tab is
        // selected.
        Text = BrandingService.BuildWindowTitle(CurrentTab?.Page.Text, _isIncognitoWindow);
    }

    public void OpenNewTabFromCommandCenter() => CreateTabAsync(null, _isIncognitoWindow, true);
    public void ToggleBookmarkFromCommandCenter() => ToggleBookmarkForCurrentTab();
    public void OpenSettingsFromCommandCenter() => OpenSettings();
    public void OpenSiteControlFromCommandCenter() => OpenSiteControl();

    /// <summary>
    /// Builds one entry per real tab. Index is the tab-page index, with the add-tab page skipped
    /// but still counted, so it matches what ActivateTabFromManager and the other index-based
    /// methods expect.
    /// </summary>
    public IReadOnlyList<OpenTabInfo> GetOpenTabInfos()
    {
        var result = new List<OpenTabInfo>();
        for (int i = 0; i < tabControl.TabPages.Count; i++)
        {
            if (tabControl.IsAddTab(i)) continue;
            var tab = TabAt(i);
            if (tab == null) continue;
            // A sleeping tab's web view holds no live page, so its saved URL is reported; a
            // missing URL becomes an empty string.
            string url = tab.IsDiscarded ? tab.DiscardedUrl ?? "" : tab.WebView.Source?.ToString() ?? "";
            string title = tab.IsDiscarded ? tab.DiscardedTitle ?? tab.Page.Text : tab.Page.Text ?? "Trang mới";
            // The group name is empty when the tab has no group or its group can no longer be
            // found.
            string group = tab.GroupId == null ? "" : BrowserPro.Core.TabGroupManager.Find(tab.GroupId)?.Name ?? "";
            result.Add(new OpenTabInfo
            {
                Index = i,
                Title = title,
                Url = url,
                IsPinned = tab.IsPinned,
                IsMuted = tab.IsMuted,
                IsDiscarded = tab.IsDiscarded,
                GroupName = group
            });
        }
        return result;
    }

    public void ActivateTabFromManager(int index)
    {
        // Out-of-range indexes and the add-tab page are ignored, so a stale index from a tool
        // window selects nothing.
        if (index >= 0 && index < tabControl.TabPages.Count && !tabControl.IsAddTab(index))
            tabControl.SelectedIndex = index;
    }

    public void CloseTabFromManager(int index)
    {
        // The vertical list is refreshed after closing, so it no longer shows the removed tab.
        CloseTab(index);
        RefreshVerticalTabs();
    }

    public void DuplicateTabFromManager(int index)
    {
        var tab = TabAt(index);
        if (tab == null) return;
        // Duplicating keeps the source tab's incognito state, and a tab without a URL is not
        // duplicated.
        string url = tab.IsDiscarded ? tab.DiscardedUrl ?? "" : tab.WebView.Source?.ToString() ?? "";
        if (!string.IsNullOrWhiteSpace(url)) CreateTabAsync(url, tab.IsIncognito, true);
    }

    public void TogglePinFromManager(int index)
    {
        var tab = TabAt(index);
        if (tab == null) return;
        tab.IsPinned = !tab.IsPinned;
        // Invalidating repaints the tab strip so the pin state shows at once.
        tabControl.Invalidate();
        RefreshVerticalTabs();
    }

    public void ToggleMuteFromManager(int index)
    {
        var tab = TabAt(index);
        if (tab == null) return;
        ToggleMute(tab);
        RefreshVerticalTabs();
    }

    public void ReloadCurrentTabFromSiteControl() => CurrentTab?.WebView.CoreWebView2?.Reload();

    public ProductivityPageInfo GetProductivityPageInfo()
    {
        var tab = CurrentTab;
        // With no current tab, an empty info object is returned instead of null.
        if (tab == null) return new ProductivityPageInfo();
        string url = tab.IsDiscarded ? tab.DiscardedUrl ?? "" : tab.WebView.Source?.ToString() ?? "";
        string host = "";
        try { if (Uri.TryCreate(url, UriKind.Absolute, out var uri)) host = uri.Host; } catch { }
        return new ProductivityPageInfo
        {
            Title = tab.IsDiscarded ? tab.DiscardedTitle ?? tab.Page.Text : tab.WebView.CoreWebView2?.DocumentTitle ?? tab.Page.Text ?? "Trang mới",
            Url = url,
            Host = host,
            IsPinned = tab.IsPinned,
            IsMuted = tab.IsMuted,
            IsSleeping = tab.IsDiscarded,
            IsLoading = tab.IsLoading,
            BlockedCount = tab.BlockedCount,
            MediaCount = tab.DetectedMedia.Count
        };
    }

    public void ProductivityNewTab() => CreateTabAsync(null, _isIncognitoWindow, true);
    public void ProductivityReload() => CurrentTab?.WebView.CoreWebView2?.Reload();
    public void ProductivityStop() => CurrentTab?.WebView.CoreWebView2?.Stop();
    public void ProductivityHome() => NavigateCurrentTab(SettingsManager.Current.HomePage);
    public void ProductivityCopyUrl() => CopyCurrentUrl();
    public void ProductivityCopyTitle()
    {
        var tab = CurrentTab;
        var title = tab?.WebView.CoreWebView2?.DocumentTitle ?? tab?.Page.Text ?? "";
        // Clipboard.SetText rejects null or empty text, so nothing is copied when there is no
        // title.
        if (!string.IsNullOrWhiteSpace(title)) Clipboard.SetText(title);
    }
    public void ProductivityCopyTitleUrl()
    {
        var info = GetProductivityPageInfo();
        // Title and URL go on two lines joined by CRLF; with no title, only the URL is copied.
        var text = string.IsNullOrWhiteSpace(info.Title) ? info.Url : info.Title + "\r\n" + info.Url;
        if (!string.IsNullOrWhiteSpace(text)) Clipboard.SetText(text);
    }
    public void ProductivityBookmark() => ToggleBookmarkForCurrentTab();
    public void ProductivityReadingList() => AddCurrentPageToReadingList();
    public void ProductivityNotes() => OpenSiteNotes();
    public void ProductivityQr() => OpenQrCodeForCurrentPage();
    public void ProductivityPrintPdf() => PrintCurrentTab();
    public void ProductivitySavePage() => SaveCurrentPage();
    public void ProductivityScreenshot()
    {
        var tab = CurrentTab;
        // The screenshot task is started and discarded, so this method returns before the capture
        // completes.
        if (tab != null) _ = CaptureScreenshotAsync(tab);
    }
    public void ProductivityReader() => OpenReaderMode();
    public void ProductivityViewSource() => ViewSourceCurrentTab();
    public void ProductivityNativeSource() => OpenNativeViewSourceCurrentTab();
    public void ProductivityDeveloperCenter() => OpenDeveloperCenter();
    public void ProductivityDebugLab() => OpenDebugLab();
    public void ProductivityDevTools() => CurrentTab?.WebView.CoreWebView2?.OpenDevToolsWindow();
    public void ProductivityMedia() => OpenMediaDetector();
    public void ProductivityPageInfo() => OpenPageInfo();
    public void ProductivitySiteControl() => OpenSiteControl();
    public void ProductivityFind() => ToggleFindBar();
    public void ProductivityDuplicateCurrent()
    {
        var tab = CurrentTab;
        if (tab != null) DuplicateTab(tab);
    }
    /// <summary>
    /// Pinning acts on the current tab, so nothing happens when none is selected.
    /// </summary>
    public void ProductivityTogglePin() { if (CurrentTab != null) TogglePinCurrentTab(); }
    public void ProductivityToggleMute()
    {
        var tab = CurrentTab;
        if (tab != null) ToggleMute(tab);
    }
    public void ProductivityToggleSleep()
    {
        var tab = CurrentTab;
        if (tab != null) ToggleTabSleep(tab);
    }
    public void ProductivityCloseDuplicates() => CloseDuplicateTabs();
    public void ProductivityReopenClosed() => ReopenClosedTab();
    public void ProductivitySaveSession() => SaveCurrentSessionAsNamed();
    public void ProductivityOpenSessions() => OpenNamedSessionsManager();
    public void ProductivityOpenHistory() => new HistoryForm(this).Show(this);
    public void ProductivityOpenDownloads() => new DownloadsForm(this).Show(this);
    public void ProductivityOpenBookmarks() => new BookmarksForm(this).Show(this);
    public void ProductivityOpenSettings() => OpenSettings();
    public void ProductivityCloseOtherTabs(int index) => CloseOtherTabs(index);
    public void ProductivityCloseTabsLeft(int index) => CloseTabsToLeft(index);
    public void ProductivityCloseTabsRight(int index) => CloseTabsToRight(index);
    public void ProductivitySleepTab(int index)
    {
        var tab = TabAt(index);
        if (tab != null) ToggleTabSleep(tab);
    }
    public void ProductivityReloadTab(int index)
    {
        var tab = TabAt(index);
        // Sleeping tabs are not reloaded by this call.
        if (tab != null && !tab.IsDiscarded) tab.WebView.CoreWebView2?.Reload();
    }
    /// <summary>
    /// Whether the hub stays above other windows follows the setting at the moment the hub opens.
    /// </summary>
    public void OpenProductivityHub() => new ProductivityHubForm(this) { TopMost = SettingsManager.Current.ProductivityHubTopMost }.Show(this);

    public void ToggleVerticalTabs()
    {
        verticalTabsControl.Visible = !verticalTabsControl.Visible;
        // The list is refreshed only when it becomes visible, so a hidden list is not rebuilt.
        if (verticalTabsControl.Visible) verticalTabsControl.RefreshTabs();
    }

    private void RefreshVerticalTabs()
    {
        // The flag blocks a nested refresh started while one is running, and hidden or closing
        // lists are skipped; the finally block clears the flag even if the refresh throws.
        if (_refreshingVerticalTabs || !verticalTabsControl.Visible || IsDisposed || Disposing)
            return;
        _refreshingVerticalTabs = true;
        try { verticalTabsControl.RefreshTabs(); }
        finally { _refreshingVerticalTabs = false; }
    }

    private void OpenTabSearch() => new TabSearchForm(this).Show(this);
    private void OpenSiteControl()
    {
        // The site-control window receives the live web view source, which is an empty string when
        // there is no current tab.
        var url = CurrentTab?.WebView.Source?.ToString() ?? "";
        new SiteControlForm(this, url).Show(this);
    }
    public void OpenSiteNotes()
    {
        var tab = CurrentTab;
        var url = tab?.WebView.Source?.ToString() ?? "";
        var title = tab?.WebView.CoreWebView2?.DocumentTitle ?? tab?.Page.Text ?? "";
        new SiteNotesForm(url, title).Show(this);
    }
    private void OpenCommandCenter() => new CommandCenterForm(this).Show(this);

    public void OpenQuickLauncher()
    {
        new QuickLauncherForm(this).Show(this);
    }

    public void RefreshQuickLaunchAutoLearning()
    {
        if (_quickLaunchAutoLearner == null) return;
        // Auto-learning is on unless the stored flag is explicitly false, since the default passed
        // here is true.
        if (QuickLaunchRepository.GetBool("AutoLearnApplications", true)) _quickLaunchAutoLearner.Start();
        else _quickLaunchAutoLearner.Stop();
    }

    public void ExecuteQuickLaunchCommand(QuickLaunchCommand command)
    {
        // A null command does nothing, and command kinds not listed below fall through without any
        // action.
        if (command == null) return;
        switch (command.Kind)
        {
            case QuickLaunchKind.Application:
                // An application command without a target throws, so callers must be ready to
                // catch and report the error.
                if (string.IsNullOrWhiteSpace(command.Target))
                    throw new InvalidOperationException("Lệnh chưa có đường dẫn ứng dụng.");
                // Shell execution opens the target through its file association, so documents and
                // links work as well as executables; arguments are set only when given.
                var psi = new ProcessStartInfo(command.Target) { UseShellExecute = true };
                if (!string.IsNullOrWhiteSpace(command.Arguments))
                    psi.Arguments = command.Arguments;
                Process.Start(psi);
                break;
            case QuickLaunchKind.Website:
                if (!string.IsNullOrWhiteSpace(command.Target))
                    CreateTabAsync(command.Target.Contains("://", StringComparison.Ordinal) ? command.Target : "https://" + command.Target, _isIncognitoWindow, true);
                break;
            case QuickLaunchKind.BrowserPro:
                // A new non-incognito window opens with this window's profile name and is not
                // owned by this form.
                new MainForm(null, false, _profileName).Show();
                break;
            case QuickLaunchKind.InternalCommand:
                // An unknown internal page name throws, with the rejected target in the message.
                if (!TryOpenInternalPage(command.Target ?? string.Empty))
                    throw new InvalidOperationException("Command nội bộ không hợp lệ: " + command.Target);
                break;
        }
    }

    public void OpenWebsiteDirectory()
    {
        new WebsiteDirectoryForm(this).Show(this);
    }
}
