/*
 * Drives the browser window's address bar and the features reached from it. Typing restarts a
 * debounce timer that ends in UpdateAddressSuggestions, which fills the dropdown from the open
 * tabs (GetOpenTabsInfo) and AddressSuggestionEngine. Keys and clicks move focus between the bar
 * and the list, and AcceptAddressSuggestion or Enter then switches to an existing tab, navigates
 * the current one, or opens a new tab. Typed text goes through TryOpenInternalPage and then
 * ResolveAddressBarInput, which turns it into a URL or a search. The same part also restores
 * session tabs, downloads detected media, keeps toolbar state in step, and rebuilds the bookmarks
 * bar, all reading SettingsManager.Current and the shared _tabs and tabControl.
 */
using BrowserPro.Core;
using BrowserPro.Models;
using Microsoft.Web.WebView2.Core;

namespace BrowserPro.UI;

public partial class MainForm : Form
{
    /// <summary>
    /// Opens each saved tab state as a new tab, in the saved order, and can then close the tabs
    /// that were open before. States with a blank URL are dropped, and if none remain nothing
    /// happens, not even the backup.
    /// </summary>
    public async Task OpenSessionStatesAsync(IEnumerable<SessionTabState> states, bool background, bool replaceCurrent)
    {
        var list = states.Where(x => !string.IsNullOrWhiteSpace(x.Url)).ToList();
        if (list.Count == 0) return;

        // Backup happens only when replacing and the setting is on; the live session is
        // snapshotted first, then backed up under a label.
        if (replaceCurrent && SettingsManager.Current.SessionAutoBackupBeforeReplace)
        {
            SaveSessionSnapshotNow();
            SessionManager.BackupCurrentSession("before-replace");
        }

        // Captured before any tab is created, so only the tabs that existed beforehand are closed
        // later; without replaceCurrent the list is empty and the closing loop does nothing.
        var oldPages = replaceCurrent ? _tabs.Select(x => x.Page).ToList() : new List<TabPage>();
        BrowserTab? firstNew = null, previous = null;
        foreach (var state in list)
        {
            // Only the first created tab can be selected, because firstNew is null only on the
            // first pass. For example, with three states and background false, the first tab opens
            // selected and the other two do not.
            var tab = await CreateTabAsync(state.Url, incognito: false, selectTab: !background && firstNew is null);
            firstNew ??= tab;
            // Each later tab is moved right after the one restored before it, so the tabs keep the
            // session's order wherever CreateTabAsync inserted them.
            if (previous is not null && tabControl.TabPages.IndexOf(tab.Page) != tabControl.TabPages.IndexOf(previous.Page) + 1)
            {
                tabControl.TabPages.Remove(tab.Page);
                tabControl.TabPages.Insert(tabControl.TabPages.IndexOf(previous.Page) + 1, tab.Page);
            }
            previous = tab;
            // Mute is stored on the tab and, if the WebView is already initialised, pushed to it
            // as well; any failure there is ignored so the remaining tabs still get restored.
            tab.IsPinned = state.IsPinned;
            tab.IsMuted = state.IsMuted;
            try
            {
                if (tab.WebView.CoreWebView2 is not null)
                    tab.WebView.CoreWebView2.IsMuted = state.IsMuted;
            }
            catch
            {
            }
        }

        // Pinned ordering is reapplied only if at least one restored tab is pinned.
        if (list.Any(x => x.IsPinned))
            RestorePinnedOrder();

        if (replaceCurrent)
        {
            foreach (var oldPage in oldPages)
            {
                // Each index is looked up again because every close shifts the positions of later
                // pages; pages that are already gone give -1 and are skipped.
                var index = tabControl.TabPages.IndexOf(oldPage);
                if (index >= 0) CloseTab(index, forcePinned: true);
            }
        }

        // Selects the first new tab again after the old tabs are closed, and only if its page is
        // still in the tab control.
        if (!background && firstNew is not null && tabControl.TabPages.Contains(firstNew.Page))
            tabControl.SelectedTab = firstNew.Page;

        // The status count is the number of states with a URL, not the number passed in.
        SaveSessionNow();
        statusLabel.Text = $"Đã mở {list.Count} tab từ Session Center.";
    }

    public void OpenSessionCenter()
    {
        var form = new SessionCenterForm(this);
        form.Show(this);
    }

    /// <summary>
    /// With the list showing, Down enters it at the current item or at item 0 (SelectedIndex -1
    /// becomes 0), and Up enters it at the last item. Enter is handled below, and any other key
    /// passes through.
    /// </summary>
    private void AddressBar_KeyDown(object? sender, KeyEventArgs e)
    {
        if (e.KeyCode == Keys.Down && addressSuggestions.Visible && addressSuggestions.Items.Count > 0)
        {
            addressSuggestions.SelectedIndex = Math.Max(0, addressSuggestions.SelectedIndex);
            addressSuggestions.Focus();
            e.Handled = true;
            e.SuppressKeyPress = true;
            return;
        }
        if (e.KeyCode == Keys.Up && addressSuggestions.Visible && addressSuggestions.Items.Count > 0)
        {
            addressSuggestions.SelectedIndex = addressSuggestions.Items.Count - 1;
            addressSuggestions.Focus();
            e.Handled = true;
            e.SuppressKeyPress = true;
            return;
        }
        if (e.KeyCode == Keys.Escape && addressSuggestions.Visible)
        {
            HideAddressSuggestions();
            e.Handled = true;
            e.SuppressKeyPress = true;
            return;
        }

        if (e.KeyCode != Keys.Enter)
            return;

        // Suppressed for every Enter so the key never reaches the text box itself.
        e.SuppressKeyPress = true;
        var input = addressBar.Text;
        var altOpensNewTab = e.Alt && SettingsManager.Current.AltEnterAddressOpensNewTab;
        var forceBackground = e.Control && e.Shift;
        HideAddressSuggestions();

        // Ctrl+Shift takes priority over Alt. Both new-tab paths resolve the input directly, so
        // browserpro: pages are only handled on the current-tab path, through NavigateCurrentTab.
        if (forceBackground)
            CreateTabAsync(ResolveAddressBarInput(input), incognito: _isIncognitoWindow, selectTab: false);
        else if (altOpensNewTab)
            CreateTabAsync(ResolveAddressBarInput(input), incognito: _isIncognitoWindow, selectTab: true);
        else
            NavigateCurrentTab(input);

        // For a background tab CurrentTab is still the old tab, so focus goes to the page that was
        // already showing.
        CurrentTab?.WebView.Focus();
    }

    /// <summary>
    /// Only reacts while the bar has focus, so text written by UpdateAddressBar (which runs only
    /// when the bar is not focused) never brings up suggestions. Each change restarts the timer:
    /// with 150 ms, typing "abc" quickly gives a single update 150 ms after "c"; a delay of zero or
    /// less updates at once.
    /// </summary>
    private void AddressBar_TextChanged(object? sender, EventArgs e)
    {
        if (!addressBar.Focused || !SettingsManager.Current.SmartAddressSuggestionsEnabled)
            return;

        _addressSuggestionTimer.Stop();
        int delay = SettingsManager.Current.AddressSuggestionDebounceMs;
        if (delay <= 0)
        {
            UpdateAddressSuggestions();
            return;
        }
        _addressSuggestionTimer.Interval = Math.Max(1, delay);
        _addressSuggestionTimer.Start();
    }

    /// <summary>
    /// Selects all the text so typing replaces it, and shows suggestions for text already in the
    /// bar.
    /// </summary>
    private void AddressBar_Enter(object? sender, EventArgs e)
    {
        addressBar.SelectAll();
        if (SettingsManager.Current.SmartAddressSuggestionsEnabled && addressBar.TextLength > 0)
            UpdateAddressSuggestions();
    }

    /// <summary>
    /// Deferred with BeginInvoke so the check runs after focus has moved; if focus went into the
    /// suggestion list, the list stays open for the click or key that follows.
    /// </summary>
    private void AddressBar_Leave(object? sender, EventArgs e)
    {
        BeginInvoke(new Action(() =>
        {
            if (!addressSuggestions.Focused)
                HideAddressSuggestions();
        }));
    }

    /// <summary>
    /// Only left and middle clicks count. A click on an empty area leaves the earlier selection in
    /// place, and with nothing selected the click does nothing. A middle click opens a background
    /// tab only when the setting is on; otherwise it acts like a left click.
    /// </summary>
    private void AddressSuggestions_MouseClick(object? sender, MouseEventArgs e)
    {
        if (e.Button != MouseButtons.Left && e.Button != MouseButtons.Middle)
            return;

        var idx = addressSuggestions.IndexFromPoint(e.Location);
        if (idx >= 0)
            addressSuggestions.SelectedIndex = idx;

        if (addressSuggestions.SelectedItem is not AddressSuggestionItem item)
            return;

        bool middle = e.Button == MouseButtons.Middle;
        var openNew = middle && SettingsManager.Current.MiddleClickSuggestionOpensNewTab;
        AcceptAddressSuggestion(item, openInNewTab: openNew, background: openNew);
    }

    /// <summary>
    /// Plain Enter uses the current tab. Ctrl+Enter (with the setting on) opens a new selected tab,
    /// and Shift+Enter opens a new tab with background set, so it is not selected.
    /// </summary>
    private void AddressSuggestions_KeyDown(object? sender, KeyEventArgs e)
    {
        if (e.KeyCode == Keys.Enter && addressSuggestions.SelectedItem is AddressSuggestionItem item)
        {
            bool forceForeground = e.Shift;
            bool newTab = (e.Control && SettingsManager.Current.CtrlEnterSuggestionOpensNewTab) || forceForeground;
            AcceptAddressSuggestion(item, openInNewTab: newTab, background: forceForeground);
            e.Handled = true;
            e.SuppressKeyPress = true;
            return;
        }

        if (e.KeyCode == Keys.Down && addressSuggestions.SelectedIndex < addressSuggestions.Items.Count - 1)
        {
            addressSuggestions.SelectedIndex++;
            e.Handled = true;
            return;
        }

        // Up on the first item, or with nothing selected, returns focus to the bar with the caret
        // at the end of the text.
        if (e.KeyCode == Keys.Up)
        {
            if (addressSuggestions.SelectedIndex <= 0)
            {
                addressBar.Focus();
                addressBar.SelectionStart = addressBar.TextLength;
            }
            else
            {
                addressSuggestions.SelectedIndex--;
            }
            e.Handled = true;
            return;
        }

        if (e.KeyCode == Keys.Escape)
        {
            HideAddressSuggestions();
            addressBar.Focus();
            e.Handled = true;
            e.SuppressKeyPress = true;
        }
    }

    /// <summary>
    /// Records the accepted URL for learning before acting on it. An open-tab suggestion in
    /// current-tab mode switches to a matching tab when the setting allows, and falls back to
    /// normal navigation if no tab matches.
    /// </summary>
    private void AcceptAddressSuggestion(AddressSuggestionItem item, bool openInNewTab = false, bool background = false)
    {
        HideAddressSuggestions();
        addressBar.Text = item.Url;
        addressBar.SelectionStart = addressBar.TextLength;
        AddressLearningManager.RecordAccepted(item.Url);

        if (!openInNewTab && item.Kind == AddressSuggestionKind.OpenTab &&
            SettingsManager.Current.AddressOpenTabSuggestionActivatesExisting &&
            TryActivateExistingTab(item.Url))
        {
            CurrentTab?.WebView.Focus();
            return;
        }

        if (openInNewTab)
            CreateTabAsync(item.Url, incognito: _isIncognitoWindow, selectTab: !background);
        else
            NavigateCurrentTab(item.Url);

        CurrentTab?.WebView.Focus();
    }

    private bool TryActivateExistingTab(string url)
    {
        foreach (var tab in _tabs.OrderByDescending(t => t.LastActiveAt))
        {
            var tabUrl = tab.IsDiscarded ? tab.DiscardedUrl : tab.WebView.Source?.ToString();
            if (!string.Equals(tabUrl, url, StringComparison.OrdinalIgnoreCase))
                continue;
            tabControl.SelectedTab = tab.Page;
            tab.LastActiveAt = DateTime.Now;
            return true;
        }
        return false;
    }

    private void HideAddressSuggestions()
    {
        if (addressSuggestions.Visible)
            addressSuggestions.Visible = false;
    }

    /// <summary>
    /// Internal pages are tried first. Otherwise nothing happens if there is no current tab or its
    /// WebView is not initialised yet.
    /// </summary>
    private void NavigateCurrentTab(string input)
    {
        if (TryOpenInternalPage(input))
            return;

        var tab = CurrentTab;
        if (tab?.WebView.CoreWebView2 is null) return;
        tab.WebView.CoreWebView2.Navigate(ResolveAddressBarInput(input));
    }

    private bool TryOpenInternalPage(string input)
    {
        var normalized = input.Trim().TrimEnd('/').Replace("browserpro://", "browserpro:", StringComparison.OrdinalIgnoreCase).ToLowerInvariant();
        switch (normalized)
        {
            case "browserpro:settings":
                OpenSettings();
                return true;
            case "browserpro:downloads":
                new DownloadsForm(this).Show();
                return true;
            case "browserpro:history":
                new HistoryForm(this).Show();
                return true;
            case "browserpro:bookmarks":
                new BookmarksForm(this).Show();
                return true;
            case "browserpro:passwords":
                OpenPasswordManager();
                return true;
            case "browserpro:permissions":
                new PermissionsOverviewForm().Show(this);
                return true;
            case "browserpro:groups":
                new TabGroupsManagerForm().Show(this);
                return true;
            case "browserpro:sessions":
                OpenSessionCenter();
                return true;
            case "browserpro:extensions":
                OpenExtensionManager();
                return true;
            case "browserpro:start":
                OpenQuickLauncher();
                return true;
            case "browserpro:about":
                new AboutForm().Show();
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// OpenInNewTab and OpenUrlInNewTab pass the URL to CreateTabAsync unresolved and inherit the
    /// window's incognito state.
    /// </summary>
    public void NavigateCurrentTabTo(string url) => NavigateCurrentTab(url);
    public void OpenInNewTab(string url) => CreateTabAsync(url, incognito: _isIncognitoWindow, selectTab: true);
    public void OpenUrlInNewTab(string url, bool background) => CreateTabAsync(url, incognito: _isIncognitoWindow, selectTab: !background);

    /// <summary>
    /// Skipped once the form is being disposed. The button label caps the count at 99, while the
    /// tooltip shows the full count.
    /// </summary>
    private void UpdateMediaButtonState()
    {
        if (IsDisposed || Disposing) return;
        int count = CurrentTab?.DetectedMedia.Count ?? 0;
        btnMedia.Visible = SettingsManager.Current.ShowMediaButton;
        btnMedia.Enabled = count > 0;
        btnMedia.Text = count > 0 ? $"🎬 {Math.Min(count, 99)}" : "🎬";
        mediaTip.SetToolTip(btnMedia, count > 0 ? $"Phát hiện {count} media trong tab này" : "Chưa phát hiện media");
    }

    private void OpenMediaDetector()
    {
        var tab = CurrentTab;
        if (tab is null) return;
        var form = new MediaDetectorForm(this, tab);
        form.Show(this);
    }

    /// <summary>
    /// Checks happen in order: the setting and the direct-file flag, the optional confirmation, the
    /// save dialog, and then the current tab's CoreWebView2, which is used for the download. The
    /// Progress&lt;int&gt; is created on the UI thread, so its callbacks update the status label
    /// there.
    /// </summary>
    public async Task DownloadDetectedMediaAsync(DetectedMediaItem media, IWin32Window owner)
    {
        if (!SettingsManager.Current.AllowDirectMediaDownloads || !media.IsDirectFile)
        {
            MessageBox.Show(owner, "Luồng này là playlist/stream hoặc tính năng tải trực tiếp đang bị tắt. BrowserPro không vượt DRM hay cơ chế bảo vệ nội dung.", "BrowserPro Media", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        if (SettingsManager.Current.ConfirmBeforeMediaDownload)
        {
            var confirm = MessageBox.Show(owner, "Tải media này?\n\n" + media.SuggestedFileName + "\n" + media.Host, "Tải video/media", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (confirm != DialogResult.Yes) return;
        }

        // Starts in the configured download folder only if it exists, otherwise in the user
        // profile folder.
        using var dialog = new SaveFileDialog
        {
            FileName = media.SuggestedFileName,
            InitialDirectory = Directory.Exists(SettingsManager.Current.DownloadFolder) ? SettingsManager.Current.DownloadFolder : Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
            Filter = "Media files|*.mp4;*.webm;*.mov;*.m4v;*.mp3;*.m4a;*.aac;*.ogg;*.wav;*.flac|All files|*.*"
        };
        if (dialog.ShowDialog(owner) != DialogResult.OK)
            return;

        var core = CurrentTab?.WebView.CoreWebView2;
        if (core is null)
            return;

        try
        {
            statusLabel.Text = "Đang tải media...";
            var progress = new Progress<int>(p => statusLabel.Text = $"Đang tải media... {p}%");
            await VideoDownloadService.DownloadDirectAsync(core, media, dialog.FileName, progress);
            statusLabel.Text = "Đã tải media.";
            MessageBox.Show(owner, "Tải media hoàn tất.", "BrowserPro Media", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        catch (Exception ex)
        {
            // The failure is logged and shown with the exception message, and the status label
            // keeps its in-progress text.
            ErrorLogger.Log("Video/media download failed", ex);
            MessageBox.Show(owner, "Không tải được media trực tiếp. URL có thể cần token ngắn hạn, header đặc biệt, hoặc là luồng được bảo vệ.\n\n" + ex.Message, "BrowserPro Media", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }

    /// <summary>
    /// Skips incognito tabs and tabs with no URL. The title falls back to the URL: for discarded
    /// tabs when no title was stored, and for live tabs when the document title is empty.
    /// </summary>
    public List<(string Title, string Url)> GetOpenTabsInfo()
    {
        var result = new List<(string, string)>();
        foreach (var tab in _tabs)
        {
            if (tab.IsIncognito) continue;
            var url = tab.IsDiscarded ? tab.DiscardedUrl : tab.WebView.Source?.ToString();
            if (string.IsNullOrEmpty(url)) continue;
            var title = tab.IsDiscarded ? (tab.DiscardedTitle ?? url) : (tab.WebView.CoreWebView2?.DocumentTitle is { Length: > 0 } t ? t : url);
            result.Add((title, url));
        }
        return result;
    }

    private static string ResolveAddressBarInput(string input)
    {
        input = input.Trim();
        if (input.Length == 0) return SettingsManager.Current.HomePage;
        if (input.StartsWith("view-source:", StringComparison.OrdinalIgnoreCase)) return input;
        if (input.StartsWith("about:", StringComparison.OrdinalIgnoreCase)) return input;
        if (Uri.TryCreate(input, UriKind.Absolute, out var direct))
        {
            if (direct.Scheme == Uri.UriSchemeHttp || direct.Scheme == Uri.UriSchemeHttps || direct.Scheme == Uri.UriSchemeFile)
                return input;
        }
        if (!input.Contains(' ') && input.Contains('.') && Uri.TryCreate("https://" + input, UriKind.Absolute, out _)) return "https://" + input;
        return SettingsManager.Current.GetSearchUrl(input);
    }

    /// <summary>
    /// The one-character rule lets suggestions wait for a second character unless the setting
    /// allows the first.
    /// </summary>
    private void UpdateAddressSuggestions()
    {
        if (IsDisposed || Disposing || addressSuggestions.IsDisposed) return;
        if (!SettingsManager.Current.SmartAddressSuggestionsEnabled)
        {
            HideAddressSuggestions();
            return;
        }
        var query = addressBar.Text.Trim();
        if (query.Length == 0)
        {
            HideAddressSuggestions();
            return;
        }
        if (query.Length == 1 && !SettingsManager.Current.AddressSuggestOnFirstCharacter)
        {
            HideAddressSuggestions();
            return;
        }

        addressSuggestions.BeginUpdate();
        try
        {
            addressSuggestions.Items.Clear();
            // Clamped, so a setting of 50 gives 30 and a setting of 2 gives 4.
            int suggestionCount = Math.Clamp(SettingsManager.Current.AddressSuggestionCount, 4, 30);
            var openTabs = GetOpenTabsInfo();
            foreach (var item in AddressSuggestionEngine.GetSuggestions(query, openTabs, suggestionCount))
            {
                addressSuggestions.Items.Add(item);
            }
            // Shown only if the bar still has focus, since a timer tick can arrive after focus has
            // left; nothing is preselected, so the first Down lands on item 0.
            addressSuggestions.Visible = addressBar.Focused && addressSuggestions.Items.Count > 0;
            if (addressSuggestions.Visible)
            {
                addressSuggestions.SelectedIndex = -1;
                int visibleItems = Math.Min(addressSuggestions.Items.Count, 10);
                // Sized for at most 10 rows of max(28, ItemHeight + 7) plus 6. For example, 3
                // items with ItemHeight 15 give rows of 28 and a height of 3 × 28 + 6 = 90, never
                // less than 42.
                addressSuggestions.Height = Math.Max(42, visibleItems * Math.Max(28, addressSuggestions.ItemHeight + 7) + 6);
                addressSuggestions.BringToFront();
            }
        }
        catch
        {
            addressSuggestions.Visible = false;
        }
        finally
        {
            addressSuggestions.EndUpdate();
        }
    }

    private void UpdateAddressBar(Uri? uri) => UpdateAddressBar(uri?.ToString());
    private void UpdateAddressBar(string? url)
    {
        if (addressBar.Focused) return; // Do not stomp the user's typing
        addressBar.Text = url ?? "";
        bool secure = !string.IsNullOrEmpty(url) && url.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
        lblSecure.Text = secure ? "🔒" : "🔓";
    }

    /// <summary>
    /// Both buttons are disabled when there is no current tab or its WebView is not initialised.
    /// </summary>
    private void UpdateNavButtonsState()
    {
        var core = CurrentTab?.WebView.CoreWebView2;
        btnBack.Enabled = core?.CanGoBack ?? false;
        btnForward.Enabled = core?.CanGoForward ?? false;
    }

    private void SetTabLoading(BrowserTab tab, bool loading)
    {
        tab.IsLoading = loading;
        // The spinner timer repaints the strip only while a tab loads, so the end of a load
        // repaints it once more.
        tabControl.Invalidate();
        // The reload button and status text follow only the current tab; background tabs change
        // just the strip.
        if (tab != CurrentTab) return;
        btnReload.Text = loading ? "✕" : "⟳";
        statusLabel.Text = loading ? "Đang tải..." : "Xong";
    }

    /// <summary>
    /// Does nothing if the page has no Source yet. The title falls back to the URL, and the star is
    /// refreshed even when the toggle throws.
    /// </summary>
    private void ToggleBookmarkForCurrentTab()
    {
        var tab = CurrentTab;
        var uri = tab?.WebView.Source;
        if (uri is null) return;
        var url = uri.ToString();
        var title = tab!.WebView.CoreWebView2?.DocumentTitle ?? url;
        try { BookmarkManager.Toggle(url, title); }
        catch (Exception ex) { MessageBox.Show(this, "Lỗi: " + ex.Message, "BrowserPro"); }
        UpdateStarButtonState();
    }

    /// <summary>
    /// Uses the same Source and title fallback as bookmarking, but without error handling.
    /// </summary>
    private void AddCurrentPageToReadingList()
    {
        var tab = CurrentTab;
        var uri = tab?.WebView.Source;
        if (uri is null) return;
        var title = tab!.WebView.CoreWebView2?.DocumentTitle ?? uri.ToString();
        ReadingListManager.Add(uri.ToString(), title);
        statusLabel.Text = "Đã thêm vào Đọc sau.";
    }

    private void UpdateStarButtonState()
    {
        var uri = CurrentTab?.WebView.Source;
        bool bookmarked = uri is not null && BookmarkManager.IsBookmarked(uri.ToString());
        btnStar.Text = bookmarked ? "★" : "☆";
    }

    /// <summary>
    /// Throws away and recreates every button, with layout suspended so the bar is laid out once.
    /// Each button keeps its URL in Tag and shows a title cut to 18 characters.
    /// </summary>
    private void RebuildBookmarksBar()
    {
        bookmarksBar.SuspendLayout();
        bookmarksBar.Controls.Clear();
        bookmarksBar.Visible = SettingsManager.Current.ShowBookmarksBar;
        if (bookmarksBar.Visible)
        {
            foreach (var entry in BookmarkManager.Entries)
            {
                var btn = new Button
                {
                    Text = Truncate(entry.Title, 18),
                    FlatStyle = FlatStyle.Flat,
                    AutoSize = true,
                    Margin = new Padding(3, 3, 0, 0),
                    Padding = new Padding(6, 2, 6, 2),
                    Tag = entry.Url,
                    AllowDrop = true
                };
                btn.FlatAppearance.BorderSize = 0;
                btn.Click += (s, e) => NavigateCurrentTab((string)((Control)s!).Tag!);
                // The drag starts only once the pressed mouse has moved past the system drag size,
                // so a plain click still reaches Click.
                var pressedAt = Point.Empty;
                // pressedAt is captured per button, so each button measures its drag from its own
                // press point.
                btn.MouseDown += (s, e) => pressedAt = e.Location;
                btn.MouseMove += (s, e) =>
                {
                    if (e.Button == MouseButtons.Left && (Math.Abs(e.X - pressedAt.X) > SystemInformation.DragSize.Width || Math.Abs(e.Y - pressedAt.Y) > SystemInformation.DragSize.Height))
                        btn.DoDragDrop(btn.Tag!, DragDropEffects.Move);
                };
                btn.DragEnter += (s, e) =>
                {
                    if (e.Data?.GetDataPresent(typeof(string)) == true)
                        e.Effect = DragDropEffects.Move;
                };
                // The dragged button's URL is moved to the drop target's position in the bar.
                btn.DragDrop += (s, e) =>
                {
                    if (e.Data?.GetData(typeof(string)) is not string url) return;
                    var targetIndex = bookmarksBar.Controls.IndexOf(btn);
                    try { if (targetIndex >= 0) BookmarkManager.Reorder(url, targetIndex); }
                    catch (Exception ex) { MessageBox.Show(this, "Lỗi: " + ex.Message, "BrowserPro"); }
                };
                bookmarksBar.Controls.Add(btn);
            }
        }
        ApplyThemeToBookmarksBar();
        bookmarksBar.ResumeLayout();
    }

    /// <summary>
    /// Export and import report errors in a message box instead of letting them escape; import
    /// shows the count of new bookmarks that ImportFromFile returns.
    /// </summary>
    private void ExportBookmarks()
    {
        using var dlg = new SaveFileDialog { Filter = "Bookmark HTML (*.html)|*.html", FileName = "bookmarks.html" };
        if (dlg.ShowDialog(this) != DialogResult.OK) return;
        try { BookmarkImportExport.ExportToFile(dlg.FileName); MessageBox.Show(this, "Đã xuất bookmark.", "BrowserPro"); }
        catch (Exception ex) { MessageBox.Show(this, "Lỗi: " + ex.Message, "BrowserPro"); }
    }

    private void ImportBookmarks()
    {
        using var dlg = new OpenFileDialog { Filter = "Bookmark HTML (*.html;*.htm)|*.html;*.htm|Tất cả file (*.*)|*.*" };
        if (dlg.ShowDialog(this) != DialogResult.OK) return;
        try
        {
            int n = BookmarkImportExport.ImportFromFile(dlg.FileName);
            MessageBox.Show(this, $"Đã nhập {n} bookmark mới.", "BrowserPro");
        }
        catch (Exception ex) { MessageBox.Show(this, "Lỗi: " + ex.Message, "BrowserPro"); }
    }

    /// <summary>
    /// The password manager opens only after the master password check reports success.
    /// </summary>
    private void OpenPasswordManager()
    {
        if (!MasterPasswordPromptForm.EnsureUnlocked(this))
            return;

        new PasswordManagerForm().Show();
    }
}
