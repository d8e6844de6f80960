/*
 * A companion window for MainForm with three pages: actions on the current page, a filterable list
 * of all open tabs, and session and library shortcuts. Most buttons only call a MainForm method.
 * The tab list and page labels are rebuilt from MainForm's data by RefreshAll, which runs at
 * startup, after state-changing actions, on page switches and on a timer. Each tab row stores
 * MainForm's zero-based tab index in its Tag, and every per-tab action reads that index back from
 * the current selection.
 */
using BrowserPro.Core;
using BrowserPro.Models;

namespace BrowserPro.UI;

public class ProductivityHubForm : Form
{
    /// <summary>
    /// Source of all page and tab data and target of every page, tab and session action. RefreshAll
    /// does nothing while this window is hidden.
    /// </summary>
    private readonly MainForm _owner;
    /// <summary>
    /// WinForms timer, so ticks run on the UI thread and can touch controls directly.
    /// </summary>
    private readonly System.Windows.Forms.Timer _refreshTimer;
    /// <summary>
    /// Fields marked null! are all assigned in InitializeComponent, which the constructor calls
    /// before anything reads them.
    /// </summary>
    private TabControl tabs = null!;
    private TabPage tabPageActions = null!;
    private TabPage tabTabs = null!;
    private TabPage tabSession = null!;
    private Label lblPageTitle = null!;
    private Label lblPageUrl = null!;
    private Label lblPageStatus = null!;
    private FlowLayoutPanel pageActions = null!;
    private Button btnReload = null!;
    private Button btnStop = null!;
    private Button btnHome = null!;
    private Button btnCopyUrl = null!;
    private Button btnCopyTitle = null!;
    private Button btnCopyTitleUrl = null!;
    private Button btnBookmark = null!;
    private Button btnReadingList = null!;
    private Button btnNotes = null!;
    private Button btnQr = null!;
    private Button btnPrint = null!;
    private Button btnSavePage = null!;
    private Button btnScreenshot = null!;
    private Button btnReader = null!;
    private Button btnFind = null!;
    private Button btnPageInfo = null!;
    private Button btnSiteControl = null!;
    private Button btnMedia = null!;
    private Button btnViewSource = null!;
    private Button btnNativeSource = null!;
    private Button btnDeveloper = null!;
    private Button btnDebugLab = null!;
    private Button btnDevTools = null!;
    private Button btnDuplicate = null!;
    private Button btnPin = null!;
    private Button btnMute = null!;
    private Button btnSleep = null!;
    /// <summary>
    /// A row's Tag is MainForm's tab index, not the row position. With a filter active, row 0 may
    /// hold tab 7.
    /// </summary>
    private ListView lvTabs = null!;
    private ColumnHeader colIndex = null!;
    private ColumnHeader colTitle = null!;
    private ColumnHeader colHost = null!;
    private ColumnHeader colState = null!;
    private FlowLayoutPanel tabFilterPanel = null!;
    private TextBox txtTabFilter = null!;
    private CheckBox chkPinnedOnly = null!;
    private CheckBox chkSleepingOnly = null!;
    private FlowLayoutPanel tabActions = null!;
    private Button btnActivate = null!;
    private Button btnReloadTab = null!;
    private Button btnDuplicateTab = null!;
    private Button btnPinTab = null!;
    private Button btnMuteTab = null!;
    private Button btnSleepTab = null!;
    private Button btnCloseTab = null!;
    private Button btnCloseOthers = null!;
    private Button btnCloseLeft = null!;
    private Button btnCloseRight = null!;
    private Button btnCloseDuplicates = null!;
    private Button btnBatchPin = null!;
    private Button btnBatchMute = null!;
    private Button btnBatchSleep = null!;
    private Button btnBatchClose = null!;
    private Button btnCopySelectedUrls = null!;
    private Button btnRefreshTabs = null!;
    private FlowLayoutPanel sessionActions = null!;
    private Button btnNewTab = null!;
    private Button btnReopenClosed = null!;
    private Button btnSaveSession = null!;
    private Button btnOpenSessions = null!;
    private Button btnHistory = null!;
    private Button btnDownloads = null!;
    private Button btnBookmarks = null!;
    private Button btnSettings = null!;
    private Label lblSessionHelp = null!;
    private Button btnClose = null!;

    /// <summary>
    /// InitializeComponent must come before WireActions and RefreshAll, because both use the
    /// controls. The interval is clamped to 500–10000 ms, so a setting of 100 becomes 500 and 30000
    /// becomes 10000. The auto-refresh flag is read only here, when the window opens.
    /// </summary>
    public ProductivityHubForm(MainForm owner)
    {
        _owner = owner;
        InitializeComponent();
        WireActions();
        RefreshAll();
        _refreshTimer = new System.Windows.Forms.Timer
        {
            Interval = Math.Clamp(SettingsManager.Current.ProductivityRefreshMs, 500, 10000),
            Enabled = SettingsManager.Current.ProductivityAutoRefreshTabs
        };
        // Passes true so the periodic rebuild keeps the user's selection instead of clearing it
        // every tick.
        _refreshTimer.Tick += (_, _) => RefreshAll(true);
        FormClosed += (_, _) => _refreshTimer.Dispose();
    }

    private void WireActions()
    {
        btnReload.Click += (_, _) => _owner.ProductivityReload();
        btnStop.Click += (_, _) => _owner.ProductivityStop();
        btnHome.Click += (_, _) => _owner.ProductivityHome();
        btnCopyUrl.Click += (_, _) => _owner.ProductivityCopyUrl();
        btnCopyTitle.Click += (_, _) => _owner.ProductivityCopyTitle();
        btnCopyTitleUrl.Click += (_, _) => _owner.ProductivityCopyTitleUrl();
        btnBookmark.Click += (_, _) => _owner.ProductivityBookmark();
        btnReadingList.Click += (_, _) => _owner.ProductivityReadingList();
        btnNotes.Click += (_, _) => _owner.ProductivityNotes();
        btnQr.Click += (_, _) => _owner.ProductivityQr();
        btnPrint.Click += (_, _) => _owner.ProductivityPrintPdf();
        btnSavePage.Click += (_, _) => _owner.ProductivitySavePage();
        btnScreenshot.Click += (_, _) => _owner.ProductivityScreenshot();
        btnReader.Click += (_, _) => _owner.ProductivityReader();
        btnFind.Click += (_, _) => _owner.ProductivityFind();
        btnPageInfo.Click += (_, _) => _owner.ProductivityPageInfo();
        btnSiteControl.Click += (_, _) => _owner.ProductivitySiteControl();
        btnMedia.Click += (_, _) => _owner.ProductivityMedia();
        btnViewSource.Click += (_, _) => _owner.ProductivityViewSource();
        btnNativeSource.Click += (_, _) => _owner.ProductivityNativeSource();
        btnDeveloper.Click += (_, _) => _owner.ProductivityDeveloperCenter();
        btnDebugLab.Click += (_, _) => _owner.ProductivityDebugLab();
        btnDevTools.Click += (_, _) => _owner.ProductivityDevTools();
        btnDuplicate.Click += (_, _) => _owner.ProductivityDuplicateCurrent();
        // These change the current tab's state, so the status label and list are rebuilt. The
        // selection is not kept.
        btnPin.Click += (_, _) => { _owner.ProductivityTogglePin(); RefreshAll(); };
        btnMute.Click += (_, _) => { _owner.ProductivityToggleMute(); RefreshAll(); };
        btnSleep.Click += (_, _) => { _owner.ProductivityToggleSleep(); RefreshAll(); };

        // Single-tab actions act only on the first selected row, even when several rows are
        // selected.
        btnActivate.Click += (_, _) => WithSelectedTab(_owner.ActivateTabFromManager);
        btnReloadTab.Click += (_, _) => WithSelectedTab(_owner.ProductivityReloadTab);
        btnDuplicateTab.Click += (_, _) => WithSelectedTab(_owner.DuplicateTabFromManager);
        // Pin, mute and sleep leave indices unchanged, so the selection is kept. Close uses
        // RefreshAll() without it, because the old index may now point at another tab.
        btnPinTab.Click += (_, _) => WithSelectedTab(i => { _owner.TogglePinFromManager(i); RefreshAll(true); });
        btnMuteTab.Click += (_, _) => WithSelectedTab(i => { _owner.ToggleMuteFromManager(i); RefreshAll(true); });
        btnSleepTab.Click += (_, _) => WithSelectedTab(i => { _owner.ProductivitySleepTab(i); RefreshAll(true); });
        btnCloseTab.Click += (_, _) => WithSelectedTab(i => { _owner.CloseTabFromManager(i); RefreshAll(); });
        btnCloseOthers.Click += (_, _) => WithSelectedTab(i => { if (ConfirmBatch("đóng tất cả tab khác")) { _owner.ProductivityCloseOtherTabs(i); RefreshAll(); } });
        btnCloseLeft.Click += (_, _) => WithSelectedTab(i => { if (ConfirmBatch("đóng các tab bên trái")) { _owner.ProductivityCloseTabsLeft(i); RefreshAll(); } });
        btnCloseRight.Click += (_, _) => WithSelectedTab(i => { if (ConfirmBatch("đóng các tab bên phải")) { _owner.ProductivityCloseTabsRight(i); RefreshAll(); } });
        // Needs no selection, since MainForm decides which tabs count as duplicates.
        btnCloseDuplicates.Click += (_, _) => { if (ConfirmBatch("đóng các tab trùng URL")) { _owner.ProductivityCloseDuplicates(); RefreshAll(); } };
        btnClose.Click += (_, _) => Close();
        // Each selected tab is toggled on its own, so a mix of pinned and unpinned tabs is
        // inverted tab by tab. The refresh here drops the selection.
        btnBatchPin.Click += (_, _) => ForSelectedTabs(i => _owner.TogglePinFromManager(i), refresh: true);
        btnBatchMute.Click += (_, _) => ForSelectedTabs(i => _owner.ToggleMuteFromManager(i), refresh: true);
        btnBatchSleep.Click += (_, _) => ForSelectedTabs(i => _owner.ProductivitySleepTab(i), refresh: true);
        btnBatchClose.Click += (_, _) => CloseSelectedTabs();
        btnCopySelectedUrls.Click += (_, _) => CopySelectedUrls();
        btnRefreshTabs.Click += (_, _) => RefreshAll(true);
        lvTabs.DoubleClick += (_, _) => WithSelectedTab(_owner.ActivateTabFromManager);
        // A filter change rebuilds the list and reselects only the first selected tab, and only if
        // it still passes the filter.
        txtTabFilter.TextChanged += (_, _) => RefreshTabs(GetFirstSelectedIndex());
        chkPinnedOnly.CheckedChanged += (_, _) => RefreshTabs(GetFirstSelectedIndex());
        chkSleepingOnly.CheckedChanged += (_, _) => RefreshTabs(GetFirstSelectedIndex());

        btnNewTab.Click += (_, _) => { _owner.ProductivityNewTab(); RefreshAll(); };
        btnReopenClosed.Click += (_, _) => { _owner.ProductivityReopenClosed(); RefreshAll(); };
        btnSaveSession.Click += (_, _) => _owner.ProductivitySaveSession();
        btnOpenSessions.Click += (_, _) => _owner.ProductivityOpenSessions();
        btnHistory.Click += (_, _) => _owner.ProductivityOpenHistory();
        btnDownloads.Click += (_, _) => _owner.ProductivityOpenDownloads();
        btnBookmarks.Click += (_, _) => _owner.ProductivityOpenBookmarks();
        btnSettings.Click += (_, _) => _owner.ProductivityOpenSettings();
        tabs.SelectedIndexChanged += (_, _) => RefreshAll(true);
    }
    /// <summary>
    /// Returns true without asking when confirmation is turned off. Otherwise only an explicit Yes
    /// proceeds.
    /// </summary>
    private bool ConfirmBatch(string action)
    {
        return !SettingsManager.Current.ProductivityConfirmBatchClose
            || MessageBox.Show(this, $"Bạn có chắc muốn {action}?", "BrowserPro Productivity Hub", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
    }

    /// <summary>
    /// Does nothing when no row is selected or the first row's Tag is not an int.
    /// </summary>
    private void WithSelectedTab(Action<int> action)
    {
        if (lvTabs.SelectedItems.Count == 0) return;
        if (lvTabs.SelectedItems[0].Tag is int index) action(index);
    }

    private int? GetFirstSelectedIndex()
        => lvTabs.SelectedItems.Count > 0 && lvTabs.SelectedItems[0].Tag is int value ? value : null;

    /// <summary>
    /// Tab indices of all selected rows with duplicates removed, in the order the ListView reports
    /// them.
    /// </summary>
    private List<int> GetSelectedIndices()
        => lvTabs.SelectedItems.Cast<ListViewItem>()
            .Select(x => x.Tag)
            .OfType<int>()
            .Distinct()
            .ToList();

    private void ForSelectedTabs(Action<int> action, bool refresh)
    {
        foreach (var index in GetSelectedIndices()) action(index);
        if (refresh) RefreshAll();
    }

    /// <summary>
    /// Closes from the highest index down. With tabs 2 and 5 selected, 5 is closed first, so index
    /// 2 still names the same tab. If a close shifts later tabs down, ascending order would close
    /// the wrong tab at the second step.
    /// </summary>
    private void CloseSelectedTabs()
    {
        var indexes = GetSelectedIndices().OrderByDescending(x => x).ToList();
        if (indexes.Count == 0) return;
        if (!ConfirmBatch($"đóng {indexes.Count} tab đã chọn")) return;
        foreach (var index in indexes) _owner.CloseTabFromManager(index);
        RefreshAll();
    }

    /// <summary>
    /// Matches the selected indices against a fresh tab list from MainForm. Blank URLs are skipped,
    /// and URLs differing only in case are copied once. With nothing to copy, the clipboard is left
    /// as it was.
    /// </summary>
    private void CopySelectedUrls()
    {
        var selected = GetSelectedIndices().ToHashSet();
        var urls = _owner.GetOpenTabInfos()
            .Where(x => selected.Contains(x.Index) && !string.IsNullOrWhiteSpace(x.Url))
            .Select(x => x.Url)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
        if (urls.Count > 0)
        {
            Clipboard.SetText(string.Join(Environment.NewLine, urls));
        }
    }

    /// <summary>
    /// Returns early once the form is disposed or MainForm is hidden. The selection is read before
    /// RefreshTabs clears the list. Afterwards every earlier index still present is reselected, not
    /// just the first.
    /// </summary>
    private void RefreshAll(bool preserveSelection = false)
    {
        if (IsDisposed || Disposing || !_owner.Visible) return;
        var restore = preserveSelection ? GetFirstSelectedIndex() : null;
        var restoreAll = preserveSelection ? GetSelectedIndices() : new List<int>();
        RefreshPageInfo();
        RefreshTabs(restore);
        foreach (ListViewItem item in lvTabs.Items)
            if (item.Tag is int i && restoreAll.Contains(i)) item.Selected = true;
    }

    /// <summary>
    /// The status line is the host followed by state flags joined with bullets, or "sẵn sàng" when
    /// there are no flags. For host h, loading with 3 blocked items, it reads "h  •  đang tải  •  🛡
    /// 3 chặn". When the show-status setting is off, it is blank.
    /// </summary>
    private void RefreshPageInfo()
    {
        var info = _owner.GetProductivityPageInfo();
        lblPageTitle.Text = string.IsNullOrWhiteSpace(info.Title) ? "Trang hiện tại" : info.Title;
        lblPageUrl.Text = info.Url;
        if (!SettingsManager.Current.ProductivityShowPageStatus)
        {
            lblPageStatus.Text = "";
            return;
        }
        var flags = new List<string>();
        if (info.IsLoading) flags.Add("đang tải");
        if (info.IsPinned) flags.Add("ghim");
        if (info.IsMuted) flags.Add("tắt tiếng");
        if (info.IsSleeping) flags.Add("đang ngủ");
        if (info.BlockedCount > 0) flags.Add($"🛡 {info.BlockedCount} chặn");
        if (info.MediaCount > 0) flags.Add($"🎬 {info.MediaCount} media");
        lblPageStatus.Text = $"{(string.IsNullOrWhiteSpace(info.Host) ? "" : info.Host + "  •  ")}{(flags.Count == 0 ? "sẵn sàng" : string.Join("  •  ", flags))}";
    }

    /// <summary>
    /// Returns an empty string for a null, relative or unparsable URL, so callers can always call
    /// Contains on the result.
    /// </summary>
    private static string GetHost(string? url)
    {
        try
        {
            return Uri.TryCreate(url, UriKind.Absolute, out var uri) ? uri.Host : "";
        }
        catch
        {
            return "";
        }
    }

    /// <summary>
    /// The local variable tabs hides the TabControl field of the same name. The filters combine
    /// with AND: the text must match title, URL or host, ignoring case, then the pinned-only and
    /// sleeping-only checks apply. A query of only whitespace is ignored.
    /// </summary>
    private void RefreshTabs(int? restoreIndex)
    {
        IEnumerable<OpenTabInfo> tabs = _owner.GetOpenTabInfos();
        var q = txtTabFilter.Text.Trim();
        if (!string.IsNullOrWhiteSpace(q))
            tabs = tabs.Where(x => (x.Title ?? "").Contains(q, StringComparison.OrdinalIgnoreCase)
                || (x.Url ?? "").Contains(q, StringComparison.OrdinalIgnoreCase)
                || GetHost(x.Url).Contains(q, StringComparison.OrdinalIgnoreCase)).ToList();
        if (chkPinnedOnly.Checked) tabs = tabs.Where(x => x.IsPinned).ToList();
        if (chkSleepingOnly.Checked) tabs = tabs.Where(x => x.IsDiscarded).ToList();
        // Batches the rebuild so the list does not repaint after each row. The finally block makes
        // sure EndUpdate runs even if adding a row throws.
        lvTabs.BeginUpdate();
        try
        {
            lvTabs.Items.Clear();
            foreach (var tab in tabs)
            {
                var host = GetHost(tab.Url);
                var flags = new List<string>();
                if (tab.IsPinned) flags.Add("📌");
                if (tab.IsMuted) flags.Add("🔇");
                if (tab.IsDiscarded) flags.Add("💤");
                if (!string.IsNullOrWhiteSpace(tab.GroupName)) flags.Add("▣ " + tab.GroupName);
                // The # column shows a one-based number, while the Tag keeps the zero-based index
                // that MainForm's methods take.
                var item = new ListViewItem((tab.Index + 1).ToString()) { Tag = tab.Index };
                item.SubItems.Add(tab.Title);
                item.SubItems.Add(host);
                item.SubItems.Add(string.Join(" ", flags));
                item.ToolTipText = tab.Url;
                lvTabs.Items.Add(item);
                // Only the one tab whose index matches is reselected here; RefreshAll restores the
                // rest of a multi-selection. A tab removed by the filter stays
                // unselected.
                if (restoreIndex == tab.Index) item.Selected = true;
            }
        }
        finally
        {
            lvTabs.EndUpdate();
        }
    }

    /// <summary>
    /// Docked controls are laid out in reverse order of adding. So the Fill panel is added first
    /// and the top labels last, which puts the title at the very top with URL and status below it.
    /// In the same way, the form adds tabs before btnClose so the button takes the bottom edge.
    /// </summary>
    private void InitializeComponent()
    {
        tabs = new TabControl();
        tabPageActions = new TabPage();
        tabTabs = new TabPage();
        tabSession = new TabPage();
        lblPageTitle = new Label();
        lblPageUrl = new Label();
        lblPageStatus = new Label();
        pageActions = new FlowLayoutPanel();
        btnReload = ActionButton("⟳  Tải lại");
        btnStop = ActionButton("■  Dừng tải");
        btnHome = ActionButton("⌂  Trang chủ");
        btnCopyUrl = ActionButton("🔗  Copy URL");
        btnCopyTitle = ActionButton("T  Copy tiêu đề");
        btnCopyTitleUrl = ActionButton("📋  Copy tiêu đề + URL");
        btnBookmark = ActionButton("☆  Bookmark");
        btnReadingList = ActionButton("📚  Đọc sau");
        btnNotes = ActionButton("📝  Ghi chú site");
        btnQr = ActionButton("▦  Mã QR");
        btnPrint = ActionButton("🖨  In / PDF");
        btnSavePage = ActionButton("💾  Lưu trang");
        btnScreenshot = ActionButton("📷  Screenshot");
        btnReader = ActionButton("📖  Reader Mode");
        btnFind = ActionButton("🔎  Tìm trong trang");
        btnPageInfo = ActionButton("ⓘ  Thông tin trang");
        btnSiteControl = ActionButton("⚙  Điều khiển site");
        btnMedia = ActionButton("🎬  Media Detector");
        btnViewSource = ActionButton("</>  View Source Pro");
        btnNativeSource = ActionButton("{}  Source gốc");
        btnDeveloper = ActionButton("🐞  Developer Center");
        btnDebugLab = ActionButton("🧪  Debug Lab");
        btnDevTools = ActionButton("F12  Chromium DevTools");
        btnDuplicate = ActionButton("⧉  Nhân bản tab");
        btnPin = ActionButton("📌  Ghim/Bỏ ghim");
        btnMute = ActionButton("🔊  Tắt/Bật tiếng");
        btnSleep = ActionButton("💤  Ngủ/Đánh thức");
        lvTabs = new ListView();
        colIndex = new ColumnHeader();
        colTitle = new ColumnHeader();
        colHost = new ColumnHeader();
        colState = new ColumnHeader();
        tabFilterPanel = new FlowLayoutPanel();
        txtTabFilter = new TextBox();
        chkPinnedOnly = new CheckBox();
        chkSleepingOnly = new CheckBox();
        tabActions = new FlowLayoutPanel();
        btnActivate = SmallButton("Chuyển đến");
        btnReloadTab = SmallButton("Tải lại");
        btnDuplicateTab = SmallButton("Nhân bản");
        btnPinTab = SmallButton("Ghim");
        btnMuteTab = SmallButton("Âm thanh");
        btnSleepTab = SmallButton("Ngủ/Wake");
        btnCloseTab = SmallButton("Đóng");
        btnCloseOthers = SmallButton("Đóng tab khác");
        btnCloseLeft = SmallButton("Đóng bên trái");
        btnCloseRight = SmallButton("Đóng bên phải");
        btnCloseDuplicates = SmallButton("Đóng trùng URL");
        btnBatchPin = SmallButton("Ghim đã chọn");
        btnBatchMute = SmallButton("Mute đã chọn");
        btnBatchSleep = SmallButton("Ngủ đã chọn");
        btnBatchClose = SmallButton("Đóng đã chọn");
        btnCopySelectedUrls = SmallButton("Copy URL đã chọn");
        btnRefreshTabs = SmallButton("Làm mới DS");
        sessionActions = new FlowLayoutPanel();
        btnNewTab = ActionButton("＋  Tab mới");
        btnReopenClosed = ActionButton("↶  Mở lại tab vừa đóng");
        btnSaveSession = ActionButton("💾  Lưu phiên hiện tại");
        btnOpenSessions = ActionButton("🗂  Phiên đã lưu");
        btnHistory = ActionButton("🕘  Lịch sử");
        btnDownloads = ActionButton("⬇  Tải xuống");
        btnBookmarks = ActionButton("★  Bookmark Manager");
        btnSettings = ActionButton("⚙  Cài đặt");
        lblSessionHelp = new Label();
        btnClose = new Button();

        SuspendLayout();
        tabs.Dock = DockStyle.Fill;
        tabs.Controls.Add(tabPageActions);
        tabs.Controls.Add(tabTabs);
        tabs.Controls.Add(tabSession);

        tabPageActions.Text = "⚡ Trang hiện tại";
        tabPageActions.Padding = new Padding(12);
        tabPageActions.Controls.Add(pageActions);
        tabPageActions.Controls.Add(lblPageStatus);
        tabPageActions.Controls.Add(lblPageUrl);
        tabPageActions.Controls.Add(lblPageTitle);

        lblPageTitle.Dock = DockStyle.Top;
        lblPageTitle.Height = 30;
        lblPageTitle.Font = new Font(Font.FontFamily, 12f, FontStyle.Bold);
        lblPageTitle.Text = "Trang hiện tại";
        lblPageUrl.Dock = DockStyle.Top;
        lblPageUrl.Height = 28;
        lblPageUrl.AutoEllipsis = true;
        lblPageStatus.Dock = DockStyle.Top;
        lblPageStatus.Height = 26;
        lblPageStatus.ForeColor = SystemColors.GrayText;
        pageActions.Dock = DockStyle.Fill;
        pageActions.AutoScroll = true;
        pageActions.WrapContents = true;
        pageActions.Padding = new Padding(4, 10, 4, 4);
        pageActions.Controls.AddRange(new Control[]
        {
            btnReload, btnStop, btnHome, btnCopyUrl, btnCopyTitle, btnCopyTitleUrl, btnBookmark,
            btnReadingList, btnNotes, btnQr,
            btnPrint, btnSavePage, btnScreenshot, btnReader, btnFind, btnPageInfo,
            btnSiteControl, btnMedia, btnViewSource, btnNativeSource, btnDeveloper, btnDebugLab, btnDevTools,
            btnDuplicate, btnPin, btnMute, btnSleep
        });

        tabTabs.Text = "☷ Tất cả tab";
        tabTabs.Padding = new Padding(8);
        tabTabs.Controls.Add(lvTabs);
        tabTabs.Controls.Add(tabActions);
        tabTabs.Controls.Add(tabFilterPanel);

        tabFilterPanel.Dock = DockStyle.Top;
        tabFilterPanel.Height = 42;
        tabFilterPanel.Padding = new Padding(4, 6, 4, 4);
        txtTabFilter.Width = 360;
        txtTabFilter.PlaceholderText = "Lọc tab theo tiêu đề, URL hoặc website...";
        chkPinnedOnly.Text = "Chỉ tab ghim";
        chkPinnedOnly.AutoSize = true;
        chkPinnedOnly.Margin = new Padding(12, 6, 4, 4);
        chkSleepingOnly.Text = "Chỉ tab ngủ";
        chkSleepingOnly.AutoSize = true;
        chkSleepingOnly.Margin = new Padding(12, 6, 4, 4);
        tabFilterPanel.Controls.Add(txtTabFilter);
        tabFilterPanel.Controls.Add(chkPinnedOnly);
        tabFilterPanel.Controls.Add(chkSleepingOnly);
        lvTabs.Dock = DockStyle.Fill;
        lvTabs.View = View.Details;
        lvTabs.FullRowSelect = true;
        lvTabs.HideSelection = false;
        lvTabs.MultiSelect = true;
        lvTabs.ShowItemToolTips = true;
        lvTabs.Columns.AddRange(new[] { colIndex, colTitle, colHost, colState });
        colIndex.Text = "#"; colIndex.Width = 45;
        colTitle.Text = "Tiêu đề"; colTitle.Width = 360;
        colHost.Text = "Website"; colHost.Width = 220;
        colState.Text = "Trạng thái"; colState.Width = 180;
        tabActions.Dock = DockStyle.Bottom;
        tabActions.Height = 78;
        tabActions.AutoScroll = true;
        tabActions.Padding = new Padding(4);
        tabActions.Controls.AddRange(new Control[] { btnActivate, btnReloadTab, btnDuplicateTab, btnPinTab, btnMuteTab, btnSleepTab, btnCloseTab, btnCloseOthers, btnCloseLeft, btnCloseRight, btnCloseDuplicates, btnBatchPin, btnBatchMute, btnBatchSleep, btnBatchClose, btnCopySelectedUrls, btnRefreshTabs });

        tabSession.Text = "▦ Phiên & thư viện";
        tabSession.Padding = new Padding(12);
        tabSession.Controls.Add(sessionActions);
        tabSession.Controls.Add(lblSessionHelp);
        lblSessionHelp.Dock = DockStyle.Top;
        lblSessionHelp.Height = 58;
        lblSessionHelp.Text = "Quản lý nhanh phiên làm việc và các thư viện BrowserPro. Việc phục hồi session vẫn luôn tuân theo cơ chế hỏi xác nhận trước khi mở lại tab cũ.";
        lblSessionHelp.AutoEllipsis = true;
        sessionActions.Dock = DockStyle.Fill;
        sessionActions.AutoScroll = true;
        sessionActions.Padding = new Padding(4, 12, 4, 4);
        sessionActions.Controls.AddRange(new Control[]
        {
            btnNewTab, btnReopenClosed, btnSaveSession, btnOpenSessions,
            btnHistory, btnDownloads, btnBookmarks, btnSettings
        });

        btnClose.Dock = DockStyle.Bottom;
        btnClose.Height = 36;
        btnClose.Text = "Đóng Productivity Hub";
        btnClose.DialogResult = DialogResult.Cancel;
        AutoScaleMode = AutoScaleMode.Dpi;
        ClientSize = new Size(980, 620);
        MinimumSize = new Size(760, 480);
        StartPosition = FormStartPosition.CenterParent;
        Text = "BrowserPro — Productivity Hub Pro";
        Controls.Add(tabs);
        Controls.Add(btnClose);
        CancelButton = btnClose;
        ResumeLayout(false);
    }

    /// <summary>
    /// A fixed 190×42 size makes the wrapping FlowLayoutPanels line the large buttons up in an even
    /// grid.
    /// </summary>
    private Button ActionButton(string text) => new()
    {
        Text = text,
        Width = 190,
        Height = 42,
        Margin = new Padding(5),
        FlatStyle = FlatStyle.System,
        TextAlign = ContentAlignment.MiddleLeft
    };

    /// <summary>
    /// Small buttons size themselves to their text, and the tab action bar scrolls when they
    /// overflow its 78-pixel height.
    /// </summary>
    private Button SmallButton(string text) => new()
    {
        Text = text,
        AutoSize = true,
        Height = 30,
        Margin = new Padding(3)
    };
}
