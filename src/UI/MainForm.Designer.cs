using System.Drawing;
using System.Runtime.InteropServices;
using BrowserPro.Core;
using BrowserPro.Models;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace BrowserPro.UI;

public partial class MainForm : Form
{
    /// <summary>
    /// Builds the window; docking order relies on Controls.Add order, last added docks first.
    /// </summary>
    private void InitializeComponent()
    {
        tabFavicons = new ImageList
        {
            ImageSize = new Size(16, 16),
            ColorDepth = ColorDepth.Depth32Bit
        };

        toolbarPanel = new Panel
        {
            Dock = DockStyle.Top,
            Height = 44
        };

        toolbarLayout = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            ColumnCount = 17,
            RowCount = 1,
            Padding = new Padding(6)
        };
        toolbarLayout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        toolbarLayout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        toolbarLayout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        toolbarLayout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        toolbarLayout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        toolbarLayout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        toolbarLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
        for (int i = 7; i < 17; i++)
        {
            toolbarLayout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        }

        brandLogo = new PictureBox
        {
            Width = 34,
            Height = 30,
            SizeMode = PictureBoxSizeMode.Zoom,
            Margin = new Padding(0, 0, 4, 0),
            Cursor = Cursors.Hand,
            Visible = SettingsManager.Current.ShowBrandLogoInToolbar,
            AccessibleName = "TelteZo"
        };
        brandLogo.Image = BrandingService.GetLogoBitmap(SettingsManager.Current.BrandLogoSize);

        brandName = new Label
        {
            Text = "TelteZo",
            AutoSize = true,
            TextAlign = ContentAlignment.MiddleLeft,
            Anchor = AnchorStyles.Top | AnchorStyles.Left,
            Margin = new Padding(0, 0, 8, 0),
            Font = new Font(Font.FontFamily, 9.5f, FontStyle.Bold),
            Visible = SettingsManager.Current.ShowBrandNameInToolbar
        };

        brandMenu = new ContextMenuStrip();
        brandMenu.Items.Add("Tab mới", null, (_, _) => CreateTabAsync(null, _isIncognitoWindow, true));
        brandMenu.Items.Add("Trang chủ", null, (_, _) => NavigateCurrentTab(SettingsManager.Current.HomePage));
        brandMenu.Items.Add(new ToolStripSeparator());
        brandMenu.Items.Add("Quick Start", null, (_, _) => OpenQuickLauncher());
        brandMenu.Items.Add("Danh bạ Website", null, (_, _) => OpenWebsiteDirectory());
        brandMenu.Items.Add(new ToolStripSeparator());
        brandMenu.Items.Add("Cài đặt nhận diện", null, (_, _) => OpenBrandingSettings());
        brandMenu.Items.Add("Giới thiệu TelteZo", null, (_, _) => new AboutForm().Show(this));
        brandLogo.ContextMenuStrip = brandMenu;
        brandName.ContextMenuStrip = brandMenu;

        btnBack = MakeToolButton("◀");
        btnForward = MakeToolButton("▶");
        btnReload = MakeToolButton("⟳");
        btnHome = MakeToolButton("⌂");
        lblSecure = new Label
        {
            Text = "🔓",
            Width = 24,
            TextAlign = ContentAlignment.MiddleCenter,
            Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
            Cursor = Cursors.Hand
        };
        lblSecure.Click += (s, e) => OpenPageInfo();
        addressBar = new TextBox
        {
            Dock = DockStyle.Fill,
            Font = new Font(Font.FontFamily, 11f),
            AutoCompleteMode = AutoCompleteMode.None,
            AutoCompleteSource = AutoCompleteSource.None
        };
        addressSuggestions = new ListBox
        {
            Visible = false,
            IntegralHeight = false,
            Height = 260,
            Left = 150,
            Top = 42,
            Width = 900,
            Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
            BorderStyle = BorderStyle.FixedSingle,
            Font = new Font(Font.FontFamily, 10f),
            TabStop = false,
            HorizontalScrollbar = true
        };
        var addressWrapper = new Panel { Dock = DockStyle.Fill, Padding = new Padding(4, 6, 4, 6) };
        var addressTable = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            ColumnCount = 2,
            RowCount = 1
        };
        addressTable.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        addressTable.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
        addressTable.Controls.Add(lblSecure, 0, 0);
        addressTable.Controls.Add(addressBar, 1, 0);
        addressWrapper.Controls.Add(addressTable);
        btnStar = MakeToolButton("☆");
        btnAutofill = MakeToolButton("🔑");
        btnAutofill.Click += (s, e) => AutofillCurrentPage();
        btnDownloads = MakeToolButton("⬇");
        btnDownloads.Click += (s, e) => new DownloadsForm(this).Show();
        btnMedia = MakeToolButton("🎬");
        btnMedia.Width = 54;
        mediaTip = new ToolTip();
        mediaTip.SetToolTip(btnMedia, "Video / Media Detector (Ctrl+Shift+D)");
        btnMedia.Visible = SettingsManager.Current.ShowMediaButton;
        btnMedia.Enabled = false;
        btnMedia.Click += (s, e) => OpenMediaDetector();
        btnDebug = MakeToolButton("🐞");
        btnDebug.Width = 42;
        mediaTip.SetToolTip(btnDebug, "Developer Center (Ctrl+Shift+F12)");
        btnDebug.Click += (s, e) => OpenDeveloperCenter();
        btnProductivity = MakeToolButton("⚡");
        btnProductivity.Width = 42;
        btnProductivity.Visible = SettingsManager.Current.ShowProductivityButton;
        mediaTip.SetToolTip(btnProductivity, "Productivity Hub Pro (Ctrl+Shift+Space)");
        btnProductivity.Click += (s, e) => OpenProductivityHub();
        btnExtensions = MakeToolButton("🧩");
        btnExtensions.Width = 42;
        btnExtensions.Visible = SettingsManager.Current.ShowExtensionsButton;
        mediaTip.SetToolTip(btnExtensions, "Extension Manager Pro (Ctrl+Shift+E)");
        btnExtensions.Click += (s, e) => OpenExtensionQuickMenu();
        btnSeo = MakeToolButton("SEO");
        btnSeo.Width = 48;
        btnSeo.Font = new Font("Segoe UI", 8.5f, FontStyle.Bold);
        mediaTip.SetToolTip(btnSeo, "Bật SEO – kiểm tra & chấm điểm SEO trang hiện tại (Ctrl+Alt+E)");
        btnSeo.Click += (s, e) => OpenSeoInspector();
        btnStart = MakeToolButton("⚡");
        btnStart.Width = 42;
        mediaTip.SetToolTip(btnStart, "Quick Start / Run (Ctrl+Alt+Space)");
        btnStart.Click += (s, e) => OpenQuickLauncher();
        btnMenu = MakeToolButton("☰");

        toolbarLayout.Controls.Add(brandLogo, 0, 0);
        toolbarLayout.Controls.Add(brandName, 1, 0);
        toolbarLayout.Controls.Add(btnBack, 2, 0);
        toolbarLayout.Controls.Add(btnForward, 3, 0);
        toolbarLayout.Controls.Add(btnReload, 4, 0);
        toolbarLayout.Controls.Add(btnHome, 5, 0);
        toolbarLayout.Controls.Add(addressWrapper, 6, 0);
        toolbarLayout.Controls.Add(btnStar, 7, 0);
        toolbarLayout.Controls.Add(btnAutofill, 8, 0);
        toolbarLayout.Controls.Add(btnDownloads, 9, 0);
        toolbarLayout.Controls.Add(btnMedia, 10, 0);
        toolbarLayout.Controls.Add(btnDebug, 11, 0);
        toolbarLayout.Controls.Add(btnProductivity, 12, 0);
        toolbarLayout.Controls.Add(btnExtensions, 13, 0);
        toolbarLayout.Controls.Add(btnSeo, 14, 0);
        toolbarLayout.Controls.Add(btnStart, 15, 0);
        toolbarLayout.Controls.Add(btnMenu, 16, 0);
        toolbarPanel.Controls.Add(toolbarLayout);

        bookmarksBar = new FlowLayoutPanel
        {
            Dock = DockStyle.Top,
            Height = 30,
            FlowDirection = FlowDirection.LeftToRight,
            WrapContents = false,
            AutoScroll = true
        };

        tabControl = new BrowserTabControl
        {
            Dock = DockStyle.Fill,
            ImageList = tabFavicons
        };
        var addTabPage = new TabPage
        {
            Name = "__add_tab__",
            Text = "+"
        };
        tabControl.TabPages.Add(addTabPage);
        tabControl.AddTabRequested += () => CreateTabAsync(null, _isIncognitoWindow, true);
        tabControl.CloseTabRequested += i => CloseTab(i);
        tabControl.SelectedIndexChanged += TabControl_SelectedIndexChanged;
        tabControl.ReorderRequested += (from, to) => ReorderTabs(from, to);
        tabControl.MouseDown += TabControl_MouseDown;
        tabControl.IsTabLoading = i =>
        {
            var t = TabAt(i);
            return t?.IsLoading ?? false;
        };
        tabControl.IsTabPinned = i => TabAt(i)?.IsPinned ?? false;
        tabControl.IsTabMuted = i => TabAt(i)?.IsMuted ?? false;
        tabControl.IsTabPlayingAudio = i =>
        {
            var t = TabAt(i);
            if (t == null || t.IsDiscarded) return false;
            try { return t.WebView.CoreWebView2?.IsDocumentPlayingAudio ?? false; }
            catch { return false; }
        };
        tabControl.SpinnerFrame = () => _spinnerFrame;
        tabControl.AdaptiveWidthEnabled = SettingsManager.Current.AdaptiveTabWidth;
        tabControl.GetTabToolTip = i =>
        {
            var t = TabAt(i);
            if (t == null) return string.Empty;
            var title = string.IsNullOrWhiteSpace(t.Page.Text) ? "Trang mới" : t.Page.Text;
            var url = t.IsDiscarded ? (t.DiscardedUrl ?? string.Empty) : (t.WebView.Source?.ToString() ?? string.Empty);
            var status = t.IsPinned ? "📌 Ghim" : t.IsDiscarded ? "💤 Đang ngủ" : t.IsMuted ? "🔇 Tắt tiếng" : "Đang hoạt động";
            return $"{title}\n{url}\n{status}";
        };
        tabControl.GetTabGroupColor = i =>
        {
            var t = TabAt(i);
            if (t?.GroupId == null) return null;
            var group = TabGroupManager.Find(t.GroupId);
            return group == null ? null : Color.FromArgb(group.ColorArgb);
        };
        tabControl.SpeakerClicked += idx =>
        {
            var t = TabAt(idx);
            if (t != null) ToggleMute(t);
        };

        statusStrip = new StatusStrip
        {
            Dock = DockStyle.Bottom,
            Visible = SettingsManager.Current.ShowStatusBar
        };
        statusLabel = new ToolStripStatusLabel { Text = "Sẵn sàng", Spring = true, TextAlign = ContentAlignment.MiddleLeft };
        tabCountLabel = new ToolStripStatusLabel { Text = "1 tab" };
        shieldStatusLabel = new ToolStripStatusLabel { Text = "🛡 0" };
        zoomLabel = new ToolStripStatusLabel { Text = "100%" };
        statusStrip.Items.Add(statusLabel);
        statusStrip.Items.Add(tabCountLabel);
        statusStrip.Items.Add(shieldStatusLabel);
        statusStrip.Items.Add(zoomLabel);

        verticalTabsControl = new VerticalTabsControl
        {
            Dock = DockStyle.Left,
            Width = 270,
            Visible = false
        };

        leftShortUrlBar = new Panel
        {
            Dock = DockStyle.Left,
            Width = SettingsManager.Current.ShortUrlSidebarExpanded ? SettingsManager.Current.ShortUrlExpandedWidth : SettingsManager.Current.ShortUrlCompactWidth,
            Visible = SettingsManager.Current.ShowShortUrlSidebar,
            Padding = new Padding(4),
            BorderStyle = BorderStyle.FixedSingle
        };
        btnShortUrlToggle = new Button
        {
            Dock = DockStyle.Top,
            Height = 30,
            Text = SettingsManager.Current.ShortUrlSidebarExpanded ? "◀" : "▶",
            FlatStyle = FlatStyle.Flat,
            TabStop = false,
            AccessibleName = "Thu gọn hoặc mở rộng Short URL"
        };
        btnShortUrlToggle.FlatAppearance.BorderSize = 0;
        shortUrlSearchPanel = new Panel
        {
            Dock = DockStyle.Top,
            Height = 34,
            Padding = new Padding(1, 3, 1, 3),
            Visible = SettingsManager.Current.ShortUrlShowSearchBox
        };
        txtShortUrlSearch = new TextBox { Dock = DockStyle.Fill, PlaceholderText = "Tìm shortcut..." };
        txtShortUrlSearch.BorderStyle = BorderStyle.FixedSingle;
        txtShortUrlSearch.TabStop = true;
        btnShortUrlFavoriteFilter = new Button { Dock = DockStyle.Right, Width = 30, Text = "☆", FlatStyle = FlatStyle.Flat, TabStop = false, AccessibleName = "Chỉ hiện Short URL Favorite" };
        btnShortUrlFavoriteFilter.FlatAppearance.BorderSize = 0;
        shortUrlSearchPanel.Controls.Add(txtShortUrlSearch);
        shortUrlSearchPanel.Controls.Add(btnShortUrlFavoriteFilter);
        shortUrlItemsPanel = new FlowLayoutPanel
        {
            Dock = DockStyle.Fill,
            FlowDirection = FlowDirection.TopDown,
            WrapContents = false,
            AutoScroll = true,
            AllowDrop = true,
            Padding = new Padding(0, 4, 0, 4)
        };
        shortUrlBottomPanel = new Panel
        {
            Dock = DockStyle.Bottom,
            Height = 72,
            Padding = new Padding(0, 4, 0, 0)
        };
        btnShortUrlAdd = new Button
        {
            Dock = DockStyle.Top,
            Height = 30,
            Text = "+",
            FlatStyle = FlatStyle.Flat,
            TabStop = false,
            AccessibleName = "Thêm Short URL"
        };
        btnShortUrlAdd.FlatAppearance.BorderSize = 0;
        btnShortUrlSettings = new Button
        {
            Dock = DockStyle.Bottom,
            Height = 32,
            Text = "⚙",
            FlatStyle = FlatStyle.Flat,
            TabStop = false,
            AccessibleName = "Cài đặt Short URL"
        };
        btnShortUrlSettings.FlatAppearance.BorderSize = 0;
        shortUrlBottomPanel.Controls.Add(btnShortUrlAdd);
        shortUrlBottomPanel.Controls.Add(btnShortUrlSettings);
        leftShortUrlBar.Controls.Add(shortUrlItemsPanel);
        leftShortUrlBar.Controls.Add(shortUrlBottomPanel);
        leftShortUrlBar.Controls.Add(shortUrlSearchPanel);
        leftShortUrlBar.Controls.Add(btnShortUrlToggle);
        shortUrlToolTip = new ToolTip { InitialDelay = 250, ReshowDelay = 100, AutoPopDelay = 8000 };
        shortUrlToolTip.SetToolTip(btnShortUrlToggle, "Thu gọn / mở rộng Short URL");
        shortUrlToolTip.SetToolTip(btnShortUrlFavoriteFilter, "Lọc chỉ Favorite");
        shortUrlToolTip.SetToolTip(btnShortUrlAdd, "Thêm website vào Short URL");
        shortUrlToolTip.SetToolTip(btnShortUrlSettings, "Cài đặt Short URL Sidebar Pro");

        Controls.Add(tabControl);
        Controls.Add(verticalTabsControl);
        Controls.Add(bookmarksBar);
        Controls.Add(toolbarPanel);
        Controls.Add(addressSuggestions);
        Controls.Add(statusStrip);
        addressSuggestions.BringToFront();

        btnBack.Click += (s, e) => CurrentTab?.WebView.CoreWebView2?.GoBack();
        btnForward.Click += (s, e) => CurrentTab?.WebView.CoreWebView2?.GoForward();
        btnHome.Click += (s, e) => NavigateCurrentTab(SettingsManager.Current.HomePage);
        btnReload.Click += (s, e) =>
        {
            var tab = CurrentTab;
            var wv = tab?.WebView.CoreWebView2;
            if (wv == null) return;
            if (tab!.IsLoading) wv.Stop(); else wv.Reload();
        };
        btnStar.Click += (s, e) => ToggleBookmarkForCurrentTab();

        mainMenu = BuildMainMenu();
        btnMenu.Click += (s, e) => mainMenu.Show(btnMenu, new Point(0, btnMenu.Height));

        addressBar.KeyDown += AddressBar_KeyDown;
        addressBar.TextChanged += AddressBar_TextChanged;
        addressBar.Enter += AddressBar_Enter;
        addressBar.Leave += AddressBar_Leave;
        addressSuggestions.MouseUp += AddressSuggestions_MouseClick;
        addressSuggestions.KeyDown += AddressSuggestions_KeyDown;

        proSidebar = new Panel { Dock = DockStyle.Right, Width = 42, Padding = new Padding(3, 6, 3, 6) };
        btnCommandCenter = new Button { Text = "⌘", Dock = DockStyle.Top, Height = 38, FlatStyle = FlatStyle.Flat, TabStop = false };
        btnWorkspaces = new Button { Text = "▦", Dock = DockStyle.Top, Height = 38, FlatStyle = FlatStyle.Flat, TabStop = false };
        btnSiteNotes = new Button { Text = "📝", Dock = DockStyle.Top, Height = 38, FlatStyle = FlatStyle.Flat, TabStop = false };
        btnPrivacyCenter = new Button { Text = "🛡", Dock = DockStyle.Top, Height = 38, FlatStyle = FlatStyle.Flat, TabStop = false };
        btnSiteControl = new Button { Text = "⚙", Dock = DockStyle.Top, Height = 38, FlatStyle = FlatStyle.Flat, TabStop = false };
        btnVerticalTabs = new Button { Text = "☷", Dock = DockStyle.Top, Height = 38, FlatStyle = FlatStyle.Flat, TabStop = false };
        btnCommandCenter.FlatAppearance.BorderSize = 0;
        btnWorkspaces.FlatAppearance.BorderSize = 0;
        btnSiteNotes.FlatAppearance.BorderSize = 0;
        btnPrivacyCenter.FlatAppearance.BorderSize = 0;
        btnSiteControl.FlatAppearance.BorderSize = 0;
        btnVerticalTabs.FlatAppearance.BorderSize = 0;
        btnCommandCenter.AccessibleName = "Command Center";
        btnWorkspaces.AccessibleName = "Workspaces";
        btnSiteNotes.AccessibleName = "Ghi chú website";
        btnPrivacyCenter.AccessibleName = "Privacy Center";
        btnSiteControl.AccessibleName = "Điều khiển website";
        btnVerticalTabs.AccessibleName = "Vertical Tabs";
        var proTips = new ToolTip();
        proTips.SetToolTip(btnCommandCenter, "Command Center (Ctrl+K)");
        proTips.SetToolTip(btnWorkspaces, "Workspaces (Ctrl+Shift+W)");
        proTips.SetToolTip(btnSiteNotes, "Ghi chú theo website (Ctrl+Shift+M)");
        proTips.SetToolTip(btnPrivacyCenter, "Privacy Center (Ctrl+Shift+P)");
        proTips.SetToolTip(btnSiteControl, "Điều khiển website (Ctrl+Shift+I)");
        proTips.SetToolTip(btnVerticalTabs, "Vertical Tabs (Ctrl+Shift+V)");
        proSidebar.Controls.Add(btnPrivacyCenter);
        proSidebar.Controls.Add(btnSiteControl);
        proSidebar.Controls.Add(btnVerticalTabs);
        proSidebar.Controls.Add(btnSiteNotes);
        proSidebar.Controls.Add(btnWorkspaces);
        proSidebar.Controls.Add(btnCommandCenter);
        Controls.Add(proSidebar);
        Controls.Add(leftShortUrlBar);
        leftShortUrlBar.BringToFront();
        proSidebar.BringToFront();
        tabControl.BringToFront();
        addressSuggestions.BringToFront();

        Text = "TelteZo";
        Width = 1280;
        Height = 800;
        MinimumSize = new Size(760, 520);
        StartPosition = FormStartPosition.CenterScreen;
        ApplyToolbarVisibility();
        tabControl.SetCompactMode(SettingsManager.Current.CompactTabs);
    }
}
