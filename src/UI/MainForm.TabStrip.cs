using BrowserPro.Core;
using BrowserPro.Models;
using Microsoft.Web.WebView2.Core;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace BrowserPro.UI;

public partial class MainForm
{
    /// <summary>
    /// Applies a stored decision for a camera/mic/location/notification/clipboard request,
    /// or pops the modal permission prompt when the user wants to be asked. If the prompt
    /// is not confirmed, the request keeps its default state.
    /// </summary>
    private void HandlePermissionRequested(CoreWebView2PermissionRequestedEventArgs e)
    {
        var kind = e.PermissionKind.ToString();
        // When the URI does not parse as absolute, the raw URI string becomes the key, so its
        // stored decisions are kept apart from any host's.
        var host = Uri.TryCreate(e.Uri, UriKind.Absolute, out var uriObj) ? uriObj.Host : e.Uri;

        var stored = SitePermissionsManager.GetDecision(host, kind);
        if (stored.HasValue)
        {
            e.State = stored.Value
                ? CoreWebView2PermissionState.Allow
                : CoreWebView2PermissionState.Deny;
            return;
        }

        // With asking turned off, the state is never set and WebView2 applies its default handling
        // for this kind.
        if (!SettingsManager.Current.AskBeforeSitePermissions) return;

        // Only the label shown in the prompt is mapped; storage and lookup always use the raw enum
        // name in kind.
        var label = kind switch
        {
            "Camera" => "Camera",
            "Microphone" => "Micro",
            "Geolocation" => "Vị trí của bạn",
            "Notifications" => "Gửi thông báo",
            "ClipboardRead" => "Đọc Clipboard",
            _ => kind
        };

        using var prompt = new PermissionPromptForm(host, label);
        // A cancelled or closed prompt leaves the state unchanged and stores nothing, so the next
        // request asks again.
        if (prompt.ShowDialog(this) == DialogResult.OK)
        {
            e.State = prompt.Allowed
                ? CoreWebView2PermissionState.Allow
                : CoreWebView2PermissionState.Deny;

            if (prompt.Remember)
                SitePermissionsManager.Remember(host, kind, prompt.Allowed);
        }
    }

    /// <summary>
    /// Redirects every download to the configured download folder, keeping its original
    /// file name. Also reports minimal status messages so the user knows something is happening.
    /// </summary>
    private void HandleDownloadStarting(CoreWebView2DownloadStartingEventArgs e)
    {
        try
        {
            var folder = SettingsManager.Current.DownloadFolder;
            // This does nothing if the folder exists. If it throws, the catch leaves
            // ResultFilePath at WebView2's own suggestion.
            Directory.CreateDirectory(folder);

            // Only the file name is kept from WebView2's suggested path; the folder always comes
            // from settings.
            var suggested = Path.GetFileName(e.ResultFilePath);
            // The fallback name has no extension, so auto-open never matches it.
            if (string.IsNullOrWhiteSpace(suggested)) suggested = "download_" + DateTime.Now.Ticks;

            var target = Path.Combine(folder, suggested);
            e.ResultFilePath = target;

            var op = e.DownloadOperation;
            // TotalBytesToReceive is null when the server gives no size; it is registered as 0.
            var info = DownloadManager.Register(suggested, target, op.Uri, (long)(op.TotalBytesToReceive ?? 0u));
            DownloadManager.TrackOperation(info, op);

            // These handlers capture info, op and target, so progress and completion go to this
            // download's record.
            op.BytesReceivedChanged += (_, _) => DownloadManager.UpdateProgress(info, op.BytesReceived);
            op.StateChanged += (_, _) =>
            {
                if (op.State == CoreWebView2DownloadState.Completed)
                {
                    DownloadManager.MarkCompleted(info);
                    ToastNotification.Show("Tải xuống hoàn tất", suggested);
                    TryAutoOpenDownloadedFile(target);
                }
                else if (op.State == CoreWebView2DownloadState.Interrupted)
                {
                    DownloadManager.MarkInterrupted(info);
                }
            };

            statusLabel.Text = "Đang tải xuống: " + suggested;
        }
        catch { /* never let a hook exception break navigation */ }
    }

    /// <summary>
    /// Auto-opens a freshly downloaded file if its extension is on the auto-open list.
    /// Uses ShellExecute (UseShellExecute = true) so Windows picks the default app.
    /// Guarded by a File.Exists check so a missing file never triggers an open.
    /// </summary>
    private void TryAutoOpenDownloadedFile(string fullPath)
    {
        try
        {
            // Only the last extension counts and the dot is dropped: "Report.TAR.GZ" gives "gz".
            var ext = Path.GetExtension(fullPath).TrimStart('.').ToLowerInvariant();
            if (string.IsNullOrEmpty(ext)) return;

            // List entries may carry a leading dot or spaces, so ".PDF " still matches "pdf".
            var hasMatch = SettingsManager.Current.AutoOpenExtensions
                .Any(x => string.Equals(x.Trim().TrimStart('.'), ext, StringComparison.OrdinalIgnoreCase));

            if (!hasMatch || !File.Exists(fullPath)) return;

            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(fullPath) { UseShellExecute = true });
        }
        catch { /* a bad extension or a locked/moved file shouldn't surface a scary error on a silent download */ }
    }

    private BrowserTab? TabAt(int index)
    {
        if (index < 0 || index >= tabControl.TabPages.Count) return null;

        var page = tabControl.TabPages[index];
        // The add-tab page has no BrowserTab, so it yields null like an out-of-range index.
        return _tabs.FirstOrDefault(t => t.Page == page);
    }

    private void TabControl_SelectedIndexChanged(object? sender, EventArgs e)
    {
        // Handlers below can change the selection and raise this event again; the flag stops that
        // nested run.
        if (_handlingTabSelectionChange || IsDisposed || Disposing) return;

        _handlingTabSelectionChange = true;
        try
        {
            if (tabControl.IsAddTab(tabControl.SelectedIndex))
            {
                // Creation is deferred until this event has finished. The check is repeated
                // because the selection may have moved by the time the call runs.
                BeginInvoke(new Action(() =>
                {
                    if (!IsDisposed && !Disposing && tabControl.IsAddTab(tabControl.SelectedIndex))
                        CreateTabAsync(null, _isIncognitoWindow, true);
                }));
                return;
            }

            if (CurrentTab is not { } tab) return;

            RefreshVerticalTabs();

            tab.LastActiveAt = DateTime.Now;

            // The inline find bar belongs to the tab it was opened on.
            if (_activeFindBar != null && _activeFindBarTab != tab)
                CloseFindBar();

            // Nothing else is refreshed here; the widgets are left to the revive path.
            if (tab.IsDiscarded)
            {
                // A discarded tab is revived instead of pushing its state to the
                // address bar/zoom/shield widgets here.
                _ = ReviveTabAsync(tab);
                return;
            }

            UpdateAddressBar(tab.WebView.Source);
            UpdateNavButtonsState();
            UpdateStarButtonState();
            btnReload.Text = tab.IsLoading ? "✕" : "⟳";
            // ZoomFactor 1.25 shows as "125%".
            zoomLabel.Text = $"{(int)Math.Round(tab.WebView.ZoomFactor * 100)}%";
            shieldStatusLabel.Text = $"🛡 {tab.BlockedCount}";
            UpdateMediaButtonState();
            UpdateShortUrlActiveState();

            // CoreWebView2 is null until the control has initialised, so the title falls back to
            // empty.
            Text = BuildWindowTitle(tab.WebView.CoreWebView2?.DocumentTitle ?? "");
        }
        finally
        {
            _handlingTabSelectionChange = false;
        }
    }

    private void TabControl_MouseDown(object? sender, MouseEventArgs e)
    {
        if (e.Button != MouseButtons.Right) return;

        for (int i = 0; i < tabControl.TabPages.Count; i++)
        {
            if (!tabControl.GetTabRect(i).Contains(e.Location) || tabControl.IsAddTab(i)) continue;

            ShowTabContextMenu(i, e.Location);
            return;
        }
    }

    private void ShowTabContextMenu(int index, Point location)
    {
        var page = tabControl.TabPages[index];
        // The tab is found through its page, but the close items below use index. That index is
        // fixed when the menu opens.
        var tab = _tabs.FirstOrDefault(t => t.Page == page);
        if (tab is null) return;

        var menu = new ContextMenuStrip();
        menu.Items.Add("Tab mới", null, (_, _) => _ = CreateTabAsync(null, _isIncognitoWindow, true));
        menu.Items.Add("Tùy biến Tab mới Pro...", null, (_, _) => OpenNewTabProSettings());
        menu.Items.Add("Tab Intelligence V2...", null, (_, _) => new TabIntelligenceSettingsForm().ShowDialog(this));
        menu.Items.Add("Tab Experience Pro...", null, (_, _) => OpenTabExperienceSettings());
        menu.Items.Add("Nhân bản tab", null, (_, _) => DuplicateTab(tab));
        menu.Items.Add("Tab mới ngay sau tab này", null, (_, _) =>
        {
            // This tab is made current before the create call, so the new tab is created with this
            // tab active.
            tabControl.SelectedTab = page;
            _ = CreateTabAsync(null, _isIncognitoWindow, true);
        });
        menu.Items.Add("Di chuyển tab về đầu", null, (_, _) => MoveTabToEdge(tab, toStart: true));
        menu.Items.Add("Di chuyển tab về cuối", null, (_, _) => MoveTabToEdge(tab, toStart: false));
        menu.Items.Add("Sao chép tiêu đề tab", null, (_, _) => TrySetClipboardText(tab.Page.Text));
        menu.Items.Add("Sao chép tiêu đề + URL", null, (_, _) =>
            TrySetClipboardText(BuildTabClipboardText(tab)));
        menu.Items.Add(tab.IsPinned ? "Bỏ ghim tab" : "Ghim tab", null, (_, _) =>
        {
            // TogglePinCurrentTab acts on the selected tab, so this tab is selected first.
            tabControl.SelectedTab = page;
            TogglePinCurrentTab();
        });
        menu.Items.Add(tab.IsMuted ? "Bật tiếng tab" : "Tắt tiếng tab", null, (_, _) =>
            ToggleMute(tab));
        menu.Items.Add(tab.IsDiscarded ? "Đánh thức tab" : "Cho tab ngủ ngay", null, (_, _) =>
            ToggleTabSleep(tab));
        menu.Items.Add(new ToolStripSeparator());

        // ── Tab Groups ────────────────────────────────────────────────
        var groupMenu = new ToolStripMenuItem("Thêm vào nhóm");
        foreach (var grp in TabGroupManager.Groups)
        {
            var captured = grp;
            groupMenu.DropDownItems.Add(captured.Name, null, (_, _) =>
                AssignTabToGroup(tab, captured.Id));
        }
        // The separator appears only when there are groups to set it apart from "Nhóm mới...".
        if (TabGroupManager.Groups.Count > 0) groupMenu.DropDownItems.Add(new ToolStripSeparator());
        groupMenu.DropDownItems.Add("Nhóm mới...", null, (_, _) => CreateGroupAndAssign(tab));
        menu.Items.Add(groupMenu);

        if (tab.GroupId is not null)
        {
            menu.Items.Add("Xóa khỏi nhóm", null, (_, _) =>
            {
                tab.GroupId = null;
                tabControl.Invalidate();
            });
            menu.Items.Add("Đóng tất cả tab trong nhóm", null, (_, _) => CloseAllTabsInGroup(tab.GroupId));
        }

        // ── Đẩy tab sang cửa sổ khác ─────────────────────────────────
        // Only meaningful for a normal tab (Incognito stays isolated) and only when there's
        // at least one OTHER open window to send it to.
        if (!tab.IsIncognito && OpenWindows.Count > 1)
        {
            var sendMenu = new ToolStripMenuItem("Gửi tab sang cửa sổ khác");
            foreach (var other in OpenWindows.Where(w => !ReferenceEquals(w, this)))
            {
                var captured = other;
                sendMenu.DropDownItems.Add(Truncate(captured.Text, 40), null,
                    (_, _) =>
                    {
                        tabControl.SelectedTab = page; // act on this specific tab, not whichever was already current
                        SendCurrentTabToWindow(captured);
                    });
            }
            menu.Items.Add(sendMenu);
        }

        menu.Items.Add(new ToolStripSeparator());
        menu.Items.Add("Đóng tab", null, (_, _) => CloseTab(index));
        menu.Items.Add("Đóng các tab khác", null, (_, _) => CloseOtherTabs(index));
        menu.Items.Add("Đóng các tab bên trái", null, (_, _) => CloseTabsToLeft(index));
        menu.Items.Add("Đóng các tab bên phải", null, (_, _) => CloseTabsToRight(index));
        menu.Items.Add("Đóng tab trùng URL", null, (_, _) => CloseDuplicateTabs(index));
        menu.Items.Add("Đóng các tab cùng website", null, (_, _) => CloseOtherTabsSameDomain(tab));
        // This item is offered only when a plain close is blocked by pinned-tab protection; the
        // true argument passes that protection.
        if (tab.IsPinned && SettingsManager.Current.ProtectPinnedTabsFromClose)
            menu.Items.Add("Đóng tab ghim (bỏ bảo vệ)", null, (_, _) => CloseTab(index, true));

        var reopenItem = new ToolStripMenuItem(
            "Mở lại tab đã đóng",
            null,
            (_, _) => ReopenClosedTab())
        {
            Enabled = ClosedTabsManager.HasAny
        };
        menu.Items.Add(reopenItem);

        menu.Show(tabControl, location);
    }

    /// <summary>
    /// Applies the user's current tab settings to the tab strip and the hover-card timer,
    /// then refreshes the tab metrics so the change shows up immediately.
    /// </summary>
    private void ApplyTabExperienceSettings()
    {
        var s = SettingsManager.Current;
        tabControl.CloseButtonOnlyOnHover = s.TabCloseButtonOnlyOnHover;
        tabControl.MiddleClickCloseEnabled = s.TabMiddleClickCloseEnabled;
        tabControl.WheelSwitchEnabled = s.TabWheelSwitchEnabled;
        tabControl.MinimumTabWidth = s.TabMinWidth;
        tabControl.MaximumTabWidth = s.TabMaxWidth;
        // The floor keeps a zero or negative setting out of Timer.Interval, which rejects values
        // below 1.
        _tabHoverTimer.Interval = Math.Max(150, s.TabHoverCardDelayMs);
        tabControl.RefreshTabMetrics();
    }

    private void OpenTabExperienceSettings()
    {
        using var form = new TabExperienceSettingsForm();
        if (form.ShowDialog(this) == DialogResult.OK)
        {
            ApplyTabExperienceSettings();
            statusLabel.Text = "Đã cập nhật Tab Experience Pro.";
        }
    }

    /// <summary>
    /// Schedules the hover card for a tab. The delay comes from the settings (at least
    /// 150 ms) so a fast pass across several tabs never strobes a card window in and out.
    /// </summary>
    private void BeginTabHoverCard(int index)
    {
        // Hiding first stops any pending timer and closes an open card, so only one card can be
        // pending.
        HideTabHoverCard();
        if (!SettingsManager.Current.TabHoverCardEnabled) return;
        _pendingHoverTabIndex = index;
        _tabHoverTimer.Interval = Math.Max(150, SettingsManager.Current.TabHoverCardDelayMs);
        _tabHoverTimer.Start();
    }

    private void ShowPendingTabHoverCard()
    {
        int index = _pendingHoverTabIndex;
        // The index was stored when the timer started, and tabs may have been closed since, so it
        // is checked again.
        if (index < 0 || index >= tabControl.TabPages.Count || tabControl.IsAddTab(index)) return;

        var tab = TabAt(index);
        if (tab is null) return;

        // A sleeping tab has released its content, so its stored URL and title are used.
        string url = !tab.IsDiscarded ? tab.WebView.Source?.ToString() ?? "" : tab.DiscardedUrl ?? "";
        string title = !tab.IsDiscarded ? tab.Page.Text : tab.DiscardedTitle ?? tab.Page.Text;

        var metaParts = new System.Collections.Generic.List<string>();
        if (SettingsManager.Current.ShowTabDomainInHoverCard && Uri.TryCreate(url, UriKind.Absolute, out var uriObj))
            metaParts.Add(uriObj.Host);
        if (tab.IsPinned) metaParts.Add("📌 Ghim");
        if (tab.IsMuted) metaParts.Add("🔇 Tắt tiếng");
        if (tab.IsDiscarded) metaParts.Add("💤 Đang ngủ");
        if (tab.GroupId is not null)
            metaParts.Add("Nhóm: " + (TabGroupManager.Find(tab.GroupId)?.Name ?? "Tab Group"));
        if (SettingsManager.Current.ShowTabAgeInHoverCard)
            metaParts.Add("Mở " + FormatAge(DateTime.Now - tab.CreatedAt));

        Image? preview = null;
        if (tab.Page.ImageIndex >= 0 && tab.Page.ImageIndex < tabFavicons.Images.Count)
            preview = tabFavicons.Images[tab.Page.ImageIndex];

        _tabHoverCard = new TabHoverCardForm();
        _tabHoverCard.SetContent(title, url, string.Join("  •  ", metaParts), preview);

        var tabRect = tabControl.GetTabRect(index);
        // Tabs scrolled past the left edge are anchored at x = 0. The card sits 4 px below the
        // tab.
        var anchor = tabControl.PointToScreen(new Point(Math.Max(0, tabRect.Left), tabRect.Bottom + 4));

        // Keep the card fully on-screen near the right/bottom edge of the display.
        var screen = Screen.FromControl(this).WorkingArea;
        // With a work area right edge of 1920, a card width of 300 and anchor x 1800, x becomes
        // 1620. The Max below pins a card wider than the screen to the left edge.
        int x = Math.Min(anchor.X, screen.Right - _tabHoverCard.Width);
        int y = Math.Min(anchor.Y, screen.Bottom - _tabHoverCard.Height);
        _tabHoverCard.Location = new Point(Math.Max(screen.Left, x), Math.Max(screen.Top, y));

        _tabHoverCard.Show(this);
    }

    private void HideTabHoverCard()
    {
        _tabHoverTimer.Stop();
        _pendingHoverTabIndex = -1;
        if (_tabHoverCard is not null)
        {
            // Close, then dispose; the field is cleared so the next hover always builds
            // a fresh card.
            try { _tabHoverCard.Close(); _tabHoverCard.Dispose(); } catch { }
            _tabHoverCard = null;
        }
    }

    private static string FormatAge(TimeSpan age)
    {
        if (age.TotalMinutes < 1) return "vừa xong";
        // Counts are truncated: 90 minutes gives "1 giờ trước", and 59 seconds gives "vừa xong".
        if (age.TotalHours < 1) return $"{Math.Max(1, (int)age.TotalMinutes)} phút trước";
        if (age.TotalDays < 1) return $"{Math.Max(1, (int)age.TotalHours)} giờ trước";
        return $"{Math.Max(1, (int)age.TotalDays)} ngày trước";
    }

    /// <summary>
    /// Double-click on a tab — closes it (if that setting is on), through the same
    /// CloseTab path the "Đóng tab" context menu item uses.
    /// </summary>
    private void HandleTabDoubleClick(int index)
    {
        if (!SettingsManager.Current.TabDoubleClickCloseEnabled)
            return;

        CloseTab(index);
    }

    /// <summary>
    /// Repositions a tab to the very start or very end of the tab order (detach TabPage,
    /// reattach at a clamped index, keep it selected). A pinned tab is refused for an
    /// end target, and an unpinned tab moved to the start lands after the pinned tabs.
    /// </summary>
    private void MoveTabToEdge(BrowserTab tab, bool toStart)
    {
        // A tab whose page is no longer in the strip is ignored.
        if (tabControl.TabPages.IndexOf(tab.Page) == -1) return;
        if (tab.IsPinned && !toStart)
        {
            statusLabel.Text = "Tab ghim luôn được giữ ở đầu thanh tab.";
            return;
        }

        tabControl.TabPages.Remove(tab.Page);
        // Inserting at Count - 1 puts the tab before the page that is now last. For example, with
        // 5 pages, removal leaves 4 and the tab goes back at index 3.
        int lastIndex = Math.Max(0, tabControl.TabPages.Count - 1);
        // An unpinned tab moving to the start goes after the other pinned tabs. With 2 pinned
        // tabs, the target is index 2.
        int targetIndex = toStart
            ? (tab.IsPinned ? 0 : _tabs.Count(t => t.IsPinned && !ReferenceEquals(t, tab)))
            : lastIndex;
        targetIndex = Math.Clamp(targetIndex, 0, lastIndex);
        tabControl.TabPages.Insert(targetIndex, tab.Page);
        tabControl.SelectedTab = tab.Page;
        tabControl.RefreshTabMetrics();
    }

    /// <summary>Builds the "Sao chép tiêu đề + URL" clipboard payload — title, CRLF, then URL.</summary>
    private string BuildTabClipboardText(BrowserTab tab)
    {
        string url = !tab.IsDiscarded ? tab.WebView.Source?.ToString() ?? "" : tab.DiscardedUrl ?? "";
        return tab.Page.Text + "\r\n" + url;
    }

    /// <summary>
    /// Manually puts a live tab to sleep now (releases its content) or wakes a sleeping
    /// one. The currently viewed tab is never slept directly, and pinned, audible or
    /// never-discard tabs are protected.
    /// </summary>
    private void ToggleTabSleep(BrowserTab tab)
    {
        if (tab.IsDiscarded)
        {
            _ = ReviveTabAsync(tab);
            return;
        }

        // The tab being viewed is refused here; it has to lose focus first.
        if (ReferenceEquals(tab.Page, tabControl.SelectedTab))
        {
            statusLabel.Text = "Không thể cho tab đang xem ngủ. Hãy chuyển sang tab khác trước.";
            return;
        }

        if (tab.IsPinned || IsTabPlayingAudioNow(tab) || IsNeverDiscardTab(tab))
        {
            statusLabel.Text = "Tab này đang được bảo vệ khỏi chế độ ngủ.";
            return;
        }

        DiscardTab(tab);
    }

    /// <summary>
    /// Closes every unpinned tab other than <paramref name="keep"/> that shares its URL
    /// host. Runs through CloseTabByPage per tab.
    /// </summary>
    private void CloseOtherTabsSameDomain(BrowserTab keep)
    {
        // If the URL is not absolute, nothing is closed and the status text is left unchanged.
        if (!Uri.TryCreate(keep.IsDiscarded ? keep.DiscardedUrl : keep.WebView.Source?.ToString(), UriKind.Absolute, out var keepUri)) return;

        // The list is built in full before closing, because CloseTabByPage changes _tabs while it
        // runs.
        var pagesToClose = _tabs
            .Where(t => !ReferenceEquals(t, keep) && !t.IsPinned)
            .Where(t =>
            {
                var url = t.IsDiscarded ? t.DiscardedUrl : t.WebView.Source?.ToString();
                return Uri.TryCreate(url, UriKind.Absolute, out var u)
                       && string.Equals(u.Host, keepUri.Host, StringComparison.OrdinalIgnoreCase);
            })
            .Select(t => t.Page)
            .ToList();

        foreach (var page in pagesToClose)
            CloseTabByPage(page);

        statusLabel.Text = pagesToClose.Count > 0 ? $"Đã đóng {pagesToClose.Count} tab cùng website {keepUri.Host}." : "Không có tab cùng website để đóng.";
    }

    // ── Tab Groups ────────────────────────────────────────────────────

    private void AssignTabToGroup(BrowserTab tab, string groupId)
    {
        tab.GroupId = groupId;

        // Gather any tabs already in the group and move this tab next to them.
        var groupTabs = _tabs.Where(t => !ReferenceEquals(t, tab) && t.GroupId == groupId)
            .Select(t => t.Page).ToList();
        if (groupTabs.Count > 0)
        {
            // The anchor is the rightmost page already in the group.
            var anchor = groupTabs.Max(p => tabControl.TabPages.IndexOf(p));
            int myIndex = tabControl.TabPages.IndexOf(tab.Page);
            if (myIndex >= 0 && myIndex != anchor)
            {
                tabControl.TabPages.RemoveAt(myIndex);
                // If the anchor was to the right, removing this page shifted it left by one.
                // Inserting at the old anchor index then lands just after it: from myIndex 1 and
                // anchor 4, the anchor page moves to 3 and this tab goes to 4.
                int insertAt = anchor > myIndex ? anchor : anchor + 1;
                insertAt = Math.Clamp(insertAt, 0, tabControl.TabPages.Count);
                tabControl.TabPages.Insert(insertAt, tab.Page);
                tabControl.SelectedTab = tab.Page;
            }
        }
        tabControl.Invalidate();
    }

    private void CreateGroupAndAssign(BrowserTab tab)
    {
        var name = InputDialog.Show(this, "Nhóm tab mới", "Đặt tên cho nhóm tab:", "Nhóm mới", false);
        if (string.IsNullOrWhiteSpace(name)) return;

        int[] palette =
        {
            0xE53935,
            0xFB8C00,
            0xFDD835,
            0x43A047,
            0x1E88E5,
            0x8E24AA,
            0x546E7A,
        };
        // OR-ing in 0xFF alpha makes the colour opaque ARGB. unchecked is needed because
        // 0xFF000000 exceeds int.MaxValue; 0x1E88E5 becomes 0xFF1E88E5, a negative int.
        int color = unchecked((int)0xFF000000) | palette[System.Random.Shared.Next(palette.Length)];
        var group = TabGroupManager.Create(name.Trim(), color);
        AssignTabToGroup(tab, group.Id);
    }

    private void CloseAllTabsInGroup(string groupId)
    {
        // The pages are gathered before any close, for the same reason as above.
        var pages = _tabs.Where(t => t.GroupId == groupId).Select(t => t.Page).ToList();
        foreach (var page in pages)
            CloseTabByPage(page);
    }

    /// <summary>
    /// Rebuilds the "mở lại tab đã đóng" submenu fresh on each open, showing at most
    /// the 10 most recent entries.
    /// </summary>
    private void RebuildRecentlyClosedMenu(ToolStripMenuItem parent)
    {
        // The submenu is rebuilt on each open so it matches the current closed-tab list.
        parent.DropDownItems.Clear();

        var entries = ClosedTabsManager.PeekAll();
        if (entries.Count == 0)
        {
            parent.DropDownItems.Add(new ToolStripMenuItem("(Không có tab nào)") { Enabled = false });
            return;
        }

        foreach (var entry in entries.Take(10))
        {
            // An entry with no title shows its URL instead, cut to 40 characters.
            var title = Truncate(string.IsNullOrWhiteSpace(entry.Title) ? entry.Url : entry.Title, 40);
            parent.DropDownItems.Add(title, null, (_, _) =>
            {
                // The entry is removed from the store before reopening, so it cannot be reopened
                // twice from a stale menu.
                ClosedTabsManager.Remove(entry);
                ReopenClosedTabEntryAsync(entry);
            });
        }
    }
}
