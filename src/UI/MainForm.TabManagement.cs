/*
 * Handles tab management for the browser window: duplicating, pinning, muting and reordering tabs,
 * closing them singly or in batches, reopening closed tabs, switching tabs quickly, moving tabs
 * between windows, and saving or restoring named sessions. Two collections must stay in step: the
 * `_tabs` list of `BrowserTab` objects and `tabControl.TabPages`, matched through each tab's
 * `Page`. The page for which `IsAddTab` is true is skipped everywhere. Batch closes first collect
 * the pages and then close each one through `CloseTabByPage` and `CloseTab`, so every page goes
 * through the same pinned guard, audio prompt, closed-tab history and disposal.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using BrowserPro.Core;
using BrowserPro.Models;

namespace BrowserPro.UI;

public partial class MainForm
{
    // ═══════════════════ Phát triển: duplicate, pin, mute, reorder tab ═══════════════════

    private async void DuplicateTab(BrowserTab tab)
    {
        // A discarded tab has no live page, so its stored `DiscardedUrl` stands in for
        // `WebView.Source`. The same pattern is used throughout this file. If neither gives a URL,
        // nothing is duplicated.
        var url = tab.IsDiscarded ? tab.DiscardedUrl : tab.WebView.Source?.ToString();
        if (string.IsNullOrEmpty(url)) return;
        // The setting asks for the background, so its negation is passed as selectTab.
        var newTab = await CreateTabAsync(url, tab.IsIncognito, selectTab: !SettingsManager.Current.DuplicateTabInBackground);
        if (SettingsManager.Current.DuplicateTabInheritGroup) newTab.GroupId = tab.GroupId;
        if (SettingsManager.Current.DuplicateTabInheritMute)
        {
            // The flag is always copied. The live `CoreWebView2` is updated only when it has
            // already been created, and any exception from it is swallowed so the duplicate still
            // completes.
            newTab.IsMuted = tab.IsMuted;
            try { if (newTab.WebView.CoreWebView2 is not null) newTab.WebView.CoreWebView2.IsMuted = newTab.IsMuted; } catch { }
        }
        if (tab.IsPinned && SettingsManager.Current.DuplicateTabInheritPin)
        {
            // The flag is set before `RestorePinnedOrder` runs, so that call sees the new tab as
            // pinned.
            newTab.IsPinned = true;
            RestorePinnedOrder();
        }
        tabControl.Invalidate();
        RefreshVerticalTabs();
    }

    /// <summary>
    /// Pinning moves the tab to the end of the leading run of pinned tabs. Unpinning only flips the
    /// flag and leaves the tab where it is.
    /// </summary>
    private void TogglePinCurrentTab()
    {
        var tab = CurrentTab; if (tab is null) return;
        tab.IsPinned = !tab.IsPinned;
        if (tab.IsPinned)
        {
            int curIdx = tabControl.TabPages.IndexOf(tab.Page);
            int targetIdx = 0;
            // The scan stops at the first unpinned page, the "+" page or the tab itself, so
            // `targetIdx` never exceeds `curIdx`. Example: A and B are pinned, C is unpinned and D
            // is being pinned at index 3. The scan passes 0 and 1 and stops at C, so `targetIdx`
            // is 2 and D moves to index 2.
            while (targetIdx < tabControl.TabPages.Count && !tabControl.IsAddTab(targetIdx))
            {
                var p = _tabs.FirstOrDefault(x => x.Page == tabControl.TabPages[targetIdx]);
                if (p is null || !p.IsPinned || p == tab) break;
                targetIdx++;
            }
            if (curIdx != targetIdx)
            {
                // Because `targetIdx` is not greater than `curIdx`, removing first does not shift
                // the target position. The page is reselected because removing the selected page
                // changes the selection.
                tabControl.TabPages.RemoveAt(curIdx);
                tabControl.TabPages.Insert(targetIdx, tab.Page);
                tabControl.SelectedTab = tab.Page;
            }
        }
        tabControl.Invalidate();
    }

    private void ToggleMute(BrowserTab tab)
    {
        // The model flag is flipped first, and the WebView follows only if it is initialized. The
        // tab strip is invalidated so the mute indicator redraws.
        tab.IsMuted = !tab.IsMuted;
        try { if (tab.WebView.CoreWebView2 is not null) tab.WebView.CoreWebView2.IsMuted = tab.IsMuted; } catch { }
        tabControl.Invalidate();
    }

    /// <summary>Kéo-thả hoán đổi/chèn tab. <paramref name="fromIndex"/>/<paramref name="toIndex"/> là index trong
    /// <c>tabControl.TabPages</c> (bỏ qua tab "+"). Dùng RemoveAt + Insert.</summary>
    private void ReorderTabs(int fromIndex, int toIndex)
    {
        // Out-of-range indexes and any move that involves the "+" page are ignored silently.
        if (fromIndex == toIndex) return;
        if (fromIndex < 0 || fromIndex >= tabControl.TabPages.Count) return;
        if (toIndex < 0 || toIndex >= tabControl.TabPages.Count) return;
        if (tabControl.IsAddTab(fromIndex) || tabControl.IsAddTab(toIndex)) return;

        var movingPage = tabControl.TabPages[fromIndex];
        // Removing the selected page moves the selection elsewhere. The earlier state is captured
        // here so the selection can be restored after the insert.
        bool wasSelected = tabControl.SelectedTab == movingPage;
        tabControl.TabPages.RemoveAt(fromIndex);
        // Removing the page first shifts every later index down by one, so inserting at toIndex
        // places the page just after the drop target on a rightward move. For example, moving
        // from 1 to 4 removes index 1 and then inserts at 4.
        // The clamp keeps the insert position within 0..Count of the shortened collection.
        int insertAt = Math.Clamp(toIndex, 0, tabControl.TabPages.Count);
        tabControl.TabPages.Insert(insertAt, movingPage);
        if (wasSelected) tabControl.SelectedTab = movingPage;
        tabControl.Invalidate();
    }

    // ═══════════════════ Quản lý tab ═══════════════════

    private void CloseTab(int index) => CloseTab(index, forcePinned: false);

    private void CloseTab(int index, bool forcePinned)
    {
        // `CloseTab` runs in this order: validate, check the pinned guard, confirm if audio is
        // playing, record history, detach split view, choose the next selection, remove, dispose,
        // and open a blank tab if needed. The URL must be read before disposal.
        if (index < 0 || index >= tabControl.TabPages.Count) return;
        if (tabControl.IsAddTab(index)) return;
        var page = tabControl.TabPages[index];
        var tab = _tabs.FirstOrDefault(t => t.Page == page);
        if (tab is null) return;
        // `forcePinned` lets the explicit close-pinned command bypass the protection setting.
        // Otherwise the reason goes to the status bar and the tab stays open.
        if (tab.IsPinned && SettingsManager.Current.ProtectPinnedTabsFromClose && !forcePinned)
        {
            statusLabel.Text = "Tab đang được ghim. Bỏ ghim hoặc dùng 'Đóng tab ghim' trong menu chuột phải.";
            return;
        }

        // The dialog appears only while the tab is playing audio, and any answer other than Yes
        // cancels the close.
        if (IsTabPlayingAudioNow(tab) && MessageBox.Show(this,
                "Tab \"" + Truncate(page.Text, 40) + "\" đang phát âm thanh/video. Vẫn đóng tab này?",
                "BrowserPro", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
            return;

        // Incognito tabs are never added to the closed-tab history, so `ReopenClosedTab` cannot
        // bring them back.
        if (!tab.IsIncognito)
        {
            var closedUrl = tab.IsDiscarded ? tab.DiscardedUrl : tab.WebView.Source?.ToString();
            if (!string.IsNullOrEmpty(closedUrl))
                ClosedTabsManager.Push(closedUrl, tab.Page.Text, tab.IsPinned, tab.IsMuted, tab.GroupId);
        }

        if (tab.SplitHost is not null) CloseSplitView(tab);

        TabPage? pageToSelectAfter = null;
        // The most recently active other tab is chosen before removal. Setting it after the page
        // is removed overrides whatever selection the control picked.
        if (SettingsManager.Current.SelectMostRecentlyUsedTabAfterClose)
            pageToSelectAfter = _tabs.Where(t => t != tab).OrderByDescending(t => t.LastActiveAt).Select(t => t.Page).FirstOrDefault();

        _tabs.Remove(tab);
        tabControl.TabPages.Remove(page);
        // The `Contains` check guards against a candidate page that is no longer in the control.
        if (pageToSelectAfter is not null && tabControl.TabPages.Contains(pageToSelectAfter))
            tabControl.SelectedTab = pageToSelectAfter;
        tabControl.RefreshTabMetrics();
        UpdateTabCountLabel();

        if (_activeFindBarTab == tab) CloseFindBar();
        // The WebView is disposed before its page. Exceptions during disposal are ignored so the
        // page is still disposed.
        try { if (!tab.WebView.IsDisposed) tab.WebView.Dispose(); } catch { }
        page.Dispose();

        // A count of 1 or less means at most one page is left, for example only the "+" page. A
        // blank tab is then opened with the window's incognito mode.
        if (tabControl.TabPages.Count <= 1 && SettingsManager.Current.OpenBlankTabAfterClosingLastTab)
            _ = CreateTabAsync(null, selectTab: true, incognito: _isIncognitoWindow);
    }

    private void CloseTabByPage(TabPage page)
    {
        var idx = tabControl.TabPages.IndexOf(page);
        if (idx >= 0) CloseTab(idx);
    }

    /// <summary>
    /// Pinned tabs, the kept index and the "+" page survive. Pages are collected first because
    /// closing them while looping would shift the indexes.
    /// </summary>
    private void CloseOtherTabs(int keepIndex)
    {
        var toClose = new List<TabPage>();
        for (int i = 0; i < tabControl.TabPages.Count; i++)
        {
            if (i == keepIndex || tabControl.IsAddTab(i)) continue;
            var keepTab = _tabs.FirstOrDefault(t => t.Page == tabControl.TabPages[i]);
            if (keepTab is not null && keepTab.IsPinned) continue;
            toClose.Add(tabControl.TabPages[i]);
        }
        foreach (var p in toClose) CloseTabByPage(p);
    }

    /// <summary>
    /// Only indexes below `fromIndex` are considered, and pinned tabs are kept.
    /// </summary>
    private void CloseTabsToLeft(int fromIndex)
    {
        var toClose = new List<TabPage>();
        for (int i = 0; i < fromIndex; i++)
        {
            if (tabControl.IsAddTab(i)) continue;
            var keepTab = _tabs.FirstOrDefault(t => t.Page == tabControl.TabPages[i]);
            if (keepTab is not null && keepTab.IsPinned) continue;
            toClose.Add(tabControl.TabPages[i]);
        }
        foreach (var p in toClose) CloseTabByPage(p);
    }

    private void CloseDuplicateTabs(int keepIndex)
    {
        // This overload compares whole URLs case-insensitively against the tab at `keepIndex`,
        // without trimming slashes. The kept tab and pinned tabs are never closed.
        if (keepIndex < 0 || keepIndex >= tabControl.TabPages.Count || tabControl.IsAddTab(keepIndex)) return;
        var keep = TabAt(keepIndex);
        var target = keep is null ? null : keep.IsDiscarded ? keep.DiscardedUrl : keep.WebView.Source?.ToString();
        if (string.IsNullOrWhiteSpace(target)) return;

        var toClose = _tabs.Where(t => t != keep && !t.IsPinned)
            .Where(t => string.Equals(t.IsDiscarded ? t.DiscardedUrl : t.WebView.Source?.ToString(), target, StringComparison.OrdinalIgnoreCase))
            .Select(t => t.Page).ToList();
        foreach (var page in toClose) CloseTabByPage(page);
        statusLabel.Text = toClose.Count > 0 ? $"Đã đóng {toClose.Count} tab trùng URL." : "Không có tab trùng URL.";
    }

    /// <summary>
    /// The scan starts just after `fromIndex`, so the tab the command came from is kept along with
    /// pinned tabs.
    /// </summary>
    private void CloseTabsToRight(int fromIndex)
    {
        var toClose = new List<TabPage>();
        for (int i = fromIndex + 1; i < tabControl.TabPages.Count; i++)
        {
            if (tabControl.IsAddTab(i)) continue;
            var keepTab = _tabs.FirstOrDefault(t => t.Page == tabControl.TabPages[i]);
            if (keepTab is not null && keepTab.IsPinned) continue;
            toClose.Add(tabControl.TabPages[i]);
        }
        foreach (var p in toClose) CloseTabByPage(p);
    }

    private void CloseCurrentTab()
    {
        if (tabControl.SelectedIndex >= 0) CloseTab(tabControl.SelectedIndex);
    }

    private void ReopenClosedTab()
    {
        // `PopLast` takes the latest entry. An empty history yields null, and nothing opens.
        var entry = ClosedTabsManager.PopLast();
        if (entry is not null) _ = ReopenClosedTabEntryAsync(entry);
    }

    private async Task ReopenClosedTabEntryAsync(ClosedTabEntry entry)
    {
        // The tab is restored in this window's mode, not in the mode it had when closed. Group,
        // mute and pin are reapplied only when their settings allow it.
        var tab = await CreateTabAsync(entry.Url, incognito: _isIncognitoWindow, selectTab: !SettingsManager.Current.ReopenClosedTabInBackground);
        if (SettingsManager.Current.ReopenTabInheritGroup) tab.GroupId = entry.GroupId;
        if (SettingsManager.Current.ReopenTabInheritMute)
        {
            tab.IsMuted = entry.WasMuted;
            try { if (tab.WebView.CoreWebView2 is not null) tab.WebView.CoreWebView2.IsMuted = tab.IsMuted; } catch { }
        }
        if (entry.WasPinned && SettingsManager.Current.ReopenTabInheritPin)
        {
            tab.IsPinned = true;
            RestorePinnedOrder();
        }
        tabControl.Invalidate();
        RefreshVerticalTabs();
    }

    // ───── Chuyển tab nhanh / phím tắt thêm / một số tiện ích tab nhắm tới nhiều tab ─────

    private void SelectAdjacentTab(int direction)
    {
        // `lastBrowserIndex` is the number of real tabs. Adding it before the modulo keeps the
        // value non-negative, so moving left from 0 with 4 tabs gives (0 - 1 + 4) % 4 = 3, and
        // moving right from 3 gives 0. With one tab or none, nothing changes.
        int lastBrowserIndex = tabControl.IsAddTab(tabControl.TabPages.Count - 1) ? tabControl.TabPages.Count - 1 : tabControl.TabPages.Count;
        if (lastBrowserIndex <= 1) return;
        int next = (tabControl.SelectedIndex + direction + lastBrowserIndex) % lastBrowserIndex;
        tabControl.SelectedIndex = next;
    }

    private int BrowsableTabCount()
    {
        // Tab cuối có thể là tab "+" – không phải tab thực.
        return tabControl.IsAddTab(tabControl.TabPages.Count - 1) ? tabControl.TabPages.Count - 1 : tabControl.TabPages.Count;
    }

    private void SelectLastTab()
    {
        int count = BrowsableTabCount();
        // With 3 real tabs, index 2 is selected. With none, nothing happens.
        if (count > 0) tabControl.SelectedIndex = count - 1;
    }

    private void SelectTabByPosition(int zeroBasedIndex)
    {
        int count = BrowsableTabCount();
        // Positions outside the real tabs, including the "+" page, are ignored.
        if (zeroBasedIndex >= 0 && zeroBasedIndex < count) tabControl.SelectedIndex = zeroBasedIndex;
    }

    private void CopyCurrentUrl() => TrySetClipboardText(CurrentTab?.WebView.Source?.ToString());

    private void OpenQuickTabSwitcher()
    {
        var items = new List<(string, string)>();
        for (int i = 0; i < BrowsableTabCount(); i++)
        {
            var t = TabAt(i);
            if (t is null) continue;
            // The title falls back from the discarded title to the discarded URL to an empty
            // string. An empty title is then replaced by the URL, so each entry shows some text.
            string title = t.IsDiscarded ? t.DiscardedTitle ?? t.DiscardedUrl ?? "" : t.Page.Text;
            string url = t.IsDiscarded ? t.DiscardedUrl ?? "" : t.WebView.Source?.ToString() ?? "";
            items.Add((string.IsNullOrWhiteSpace(title) ? url : title, url));
        }
        using var dlg = new TabSwitcherForm(items);
        // The returned index is checked again against the current tab count before it is used to
        // select a tab.
        if (dlg.ShowDialog(this) == DialogResult.OK && dlg.SelectedIndex >= 0 && dlg.SelectedIndex < BrowsableTabCount())
            tabControl.SelectedIndex = dlg.SelectedIndex;
    }

    /// <summary>Cảnh báo khi số tab khớp đúng ngưỡng cấu hình (chặn spam cảnh báo bằng Equal — mở thêm nữa thì cảnh báo 1 lần).</summary>
    private void WarnIfManyTabs()
    {
        int threshold = SettingsManager.Current.ManyTabsWarningThreshold;
        // A threshold of 0 or less turns the warning off.
        if (threshold > 0 && _tabs.Count == threshold)
            statusLabel.Text = $"Bạn đang mở khá nhiều tab ({_tabs.Count}) — cân nhắc đóng bớt hoặc bật tự động ngủ tab trong Cài đặt.";
    }

    private void OpenAllHomePages()
    {
        // Each home page opens as a selected tab, so the last one started stays in front. The
        // calls are not awaited, so their completion order is not controlled here.
        foreach (var home in SettingsManager.Current.AllHomePages().ToList())
            _ = CreateTabAsync(home, incognito: _isIncognitoWindow, selectTab: true);
    }

    private void MuteAllTabs(bool mute)
    {
        // `ToList` iterates over a snapshot so that changes to `_tabs` do not break the loop.
        foreach (var t in _tabs.ToList())
        {
            t.IsMuted = mute;
            try { if (t.WebView.CoreWebView2 is not null) t.WebView.CoreWebView2.IsMuted = mute; } catch { }
        }
        tabControl.Invalidate();
    }

    private void PinAllTabs(bool pin)
    {
        foreach (var t in _tabs.ToList()) t.IsPinned = pin;
        if (pin) RestorePinnedOrder();
        tabControl.Invalidate();
    }

    private void ReloadAllTabs()
    {
        foreach (var t in _tabs.ToList())
        {
            // Discarded tabs have no loaded page to reload and are skipped.
            if (t.IsDiscarded) continue;
            try { t.WebView.CoreWebView2?.Reload(); } catch { }
        }
    }

    private void ResetZoomAllTabs()
    {
        foreach (var t in _tabs.ToList())
        {
            if (t.IsDiscarded) continue;
            // Each live tab is reset to 100% and its host is recorded in `SiteZoomManager` with
            // factor 1.0. Tabs without a host, such as some local pages, are reset without being
            // recorded.
            t.WebView.ZoomFactor = 1.0;
            var host = t.WebView.Source?.Host;
            if (host is not null) SiteZoomManager.Set(host, 1.0);
        }
        if (CurrentTab is not null) zoomLabel.Text = "100%";
    }

    private void CloseDuplicateTabs()
    {
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var toClose = new List<TabPage>();
        foreach (var t in _tabs.ToList())
        {
            if (t.IsPinned) continue;
            var url = t.IsDiscarded ? t.DiscardedUrl : t.WebView.Source?.ToString();
            if (string.IsNullOrEmpty(url)) continue;
            var normalized = url.TrimEnd('/');
            if (!seen.Add(normalized)) toClose.Add(t.Page);
        }
        foreach (var page in toClose) CloseTabByPage(page);
        statusLabel.Text = toClose.Count > 0 ? $"Đã đóng {toClose.Count} tab trùng URL." : "Không có tab nào trùng URL.";
    }

    // ───── Chuyển tab/gộp cửa sổ/nhân đôi cửa sổ/phiên làm việc theo tên ─────

    private void SendCurrentTabToWindow(MainForm target)
    {
        var tab = CurrentTab;
        // Incognito tabs are not sent. The URL is opened in the target window before the local tab
        // is closed.
        if (tab is null || tab.IsIncognito) return;
        var url = tab.IsDiscarded ? tab.DiscardedUrl : tab.WebView.Source?.ToString();
        if (string.IsNullOrEmpty(url)) return;
        target.OpenInNewTab(url);
        target.Activate();
        ToastNotification.Show("Đã gửi tab", $"Đã chuyển sang cửa sổ \"{target.Text}\".");
        // Closing goes through `CloseTab`, so pinned protection or declining the audio prompt
        // keeps the tab open here as well as in the target window.
        CloseTabByPage(tab.Page);
    }

    private void MergeAllWindowsIntoThis()
    {
        // Incognito windows and this window are excluded. Each remaining window's tabs are
        // reopened here by URL, and then that window is closed.
        var others = OpenWindows.Where(w => w != this && !w._isIncognitoWindow).ToList();
        if (others.Count == 0)
        {
            MessageBox.Show(this, "Không có cửa sổ BrowserPro nào khác đang mở.", "BrowserPro",
                MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        int total = 0;
        foreach (var other in others)
        {
            foreach (var (_, url) in other.GetOpenTabsInfo())
            {
                OpenInNewTab(url);
                total++;
            }
            other.Close();
        }

        ToastNotification.Show("Đã gộp cửa sổ", $"Đã chuyển {total} tab từ {others.Count} cửa sổ vào đây.");
    }

    private void DuplicateWindow()
    {
        // Only non-incognito tabs with a URL are copied. If none qualify, a default new window
        // opens instead.
        var urls = _tabs.Where(t => !t.IsIncognito)
            .Select(t => t.IsDiscarded ? t.DiscardedUrl : t.WebView.Source?.ToString())
            .Where(u => !string.IsNullOrEmpty(u))
            .Select(u => u!)
            .ToList();
        if (urls.Count == 0) { new MainForm().Show(); return; }
        new MainForm(urls, isIncognitoWindow: false).Show();
    }

    private void OpenNewWindowWithProfile()
    {
        // Cửa sổ mới với một hồ sơ phụ.
        var existing = Directory.Exists(AppPaths.ProfilesRoot)
            ? Directory.GetDirectories(AppPaths.ProfilesRoot).Select(Path.GetFileName).Where(n => !string.IsNullOrEmpty(n)).Cast<string>().ToList()
            : new List<string>();
        string hint = existing.Count > 0
            ? "Hồ sơ có sẵn: " + string.Join(", ", existing)
            : "Chưa có hồ sơ phụ nào — nhập tên để tạo mới.";
        string? name = InputDialog.Show(this, "Cửa sổ mới với hồ sơ", $"Tên hồ sơ (dữ liệu hoàn toàn độc lập với hồ sơ mặc định):\n{hint}",
            "Hồ sơ B");
        if (string.IsNullOrWhiteSpace(name)) return;
        new MainForm(dataProfileName: name.Trim()).Show();
    }

    private void UpdateTabCountLabel()
    {
        // This returns early when the label field is null. Otherwise it shows the count of real
        // tabs, which excludes the "+" page.
        if (tabCountLabel is null) return;
        int n = BrowsableTabCount();
        tabCountLabel.Text = n == 1 ? "1 tab" : $"{n} tab";
    }

    private void SaveCurrentSessionAsNamed()
    {
        // The suggested name is the current date and time, for example "Phiên 05-03 14:20" on 5
        // March at 14:20. A blank or cancelled name aborts the save.
        string? name = InputDialog.Show(this, "Lưu phiên làm việc", "Đặt tên cho phiên làm việc hiện tại:", $"Phiên {DateTime.Now:dd-MM HH:mm}");
        if (string.IsNullOrWhiteSpace(name)) return;
        // Incognito tabs and tabs without a URL are left out. If nothing remains, a message is
        // shown and nothing is saved.
        var states = _tabs.Where(t => !t.IsIncognito)
            .Select(t => new SessionTabState { Url = (t.IsDiscarded ? t.DiscardedUrl : t.WebView.Source?.ToString()) ?? "", IsPinned = t.IsPinned, IsMuted = t.IsMuted })
            .Where(st => !string.IsNullOrEmpty(st.Url)).ToList();
        if (states.Count == 0) { MessageBox.Show(this, "Không có tab nào (không ẩn danh) để lưu.", "BrowserPro", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
        SessionManager.SaveNamed(name.Trim(), states);
        statusLabel.Text = $"Đã lưu phiên \"{name.Trim()}\".";
    }

    private async void OpenNamedSessionsManager()
    {
        using var dlg = new NamedSessionsForm();
        if (dlg.ShowDialog(this) != DialogResult.OK || dlg.SelectedSession is null) return;
        // Each `CreateTabAsync` is awaited before the next one starts, so tabs open in the saved
        // order. Pin order is restored once at the end, only if some tab was pinned.
        foreach (var st in dlg.SelectedSession.Tabs)
        {
            var tab = await CreateTabAsync(st.Url, incognito: false, selectTab: true);
            tab.IsPinned = st.IsPinned; tab.IsMuted = st.IsMuted;
            if (st.IsMuted) { try { if (tab.WebView.CoreWebView2 is not null) tab.WebView.CoreWebView2.IsMuted = true; } catch { } }
        }
        if (dlg.SelectedSession.Tabs.Any(t => t.IsPinned)) RestorePinnedOrder();
    }

    /// <summary>
    /// This captures what is saved as the session: non-incognito tabs with their URL, pin and mute
    /// flags. Entries with an empty or whitespace-only URL are dropped.
    /// </summary>
    public List<SessionTabState> CaptureCurrentSessionState() =>
        _tabs.Where(t => !t.IsIncognito)
            .Select(t => new SessionTabState
            {
                Url = (t.IsDiscarded ? t.DiscardedUrl : t.WebView.Source?.ToString()) ?? string.Empty,
                IsPinned = t.IsPinned, IsMuted = t.IsMuted
            })
            .Where(x => !string.IsNullOrWhiteSpace(x.Url))
            .ToList();

    public void SaveSessionSnapshotNow()
    {
        var states = CaptureCurrentSessionState();
        // Nothing is written when no tab qualifies.
        if (states.Count > 0) SessionManager.SaveSession(states);
    }
}
