/*
 * Handles requests that come from outside the form. It opens a directory item in a tab, a new
 * window, a private window or an external program, and opens a workspace's tabs in turn. It also
 * refreshes the bookmarks bar and tab groups when they change, and applies toolbar button
 * visibility from settings. Change handlers return if the form is disposed and run their UI work
 * on the UI thread.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BrowserPro.Core;

namespace BrowserPro.UI;

public partial class MainForm : Form
{
    public void OpenWebsiteDirectoryItem(Models.WebsiteDirectoryItem item)
    {
        if (item == null || string.IsNullOrWhiteSpace(item.Url)) return;

        var normalizedUrl = item.Url.Contains("://", StringComparison.Ordinal)
            ? item.Url
            : "https://" + item.Url;

        // An OpenMode matching none of these cases does nothing.
        switch (item.OpenMode)
        {
            case Models.WebsiteOpenMode.NewTab:
                // The task is discarded, so this returns before the tab finishes opening.
                _ = CreateTabAsync(normalizedUrl, _isIncognitoWindow, true);
                break;
            case Models.WebsiteOpenMode.NewBrowserWindow:
                new MainForm(new List<string> { normalizedUrl }, false).Show();
                break;
            case Models.WebsiteOpenMode.PrivacyWindow:
                new MainForm(new List<string> { normalizedUrl }, true).Show();
                break;
            case Models.WebsiteOpenMode.ExternalBrowser:
                // Throws instead of falling back when the configured path is blank or missing.
                if (string.IsNullOrWhiteSpace(item.ExternalBrowserPath) || !File.Exists(item.ExternalBrowserPath))
                    throw new FileNotFoundException("Không tìm thấy trình duyệt ngoài đã cấu hình.", item.ExternalBrowserPath);
                var args = string.IsNullOrWhiteSpace(item.ExternalBrowserArgs)
                    ? $"\"{normalizedUrl}\""
                    : item.ExternalBrowserArgs.Replace("{url}", normalizedUrl, StringComparison.OrdinalIgnoreCase);
                Process.Start(new ProcessStartInfo(item.ExternalBrowserPath, args) { UseShellExecute = true });
                break;
        }
    }

    public async void OpenWorkspace(Models.WorkspaceEntry workspace)
    {
        // Each tab is awaited before the next, keeping workspace order; blank URLs are skipped.
        foreach (var tabEntry in workspace.Tabs.Where(x => !string.IsNullOrWhiteSpace(x.Url)))
            await CreateTabAsync(tabEntry.Url, _isIncognitoWindow, true);
        statusLabel.Text = $"Đã mở workspace '{workspace.Name}' ({workspace.Tabs.Count} tab).";
    }

    private void OnBookmarksChangedExternal()
    {
        if (IsDisposed) return;
        if (InvokeRequired) { BeginInvoke(new Action(RebuildBookmarksBar)); return; }
        RebuildBookmarksBar();
    }

    private void OnTabGroupsChangedExternal()
    {
        if (IsDisposed) return;
        // Re-enters on the UI thread so the cleanup below runs there.
        if (InvokeRequired) { BeginInvoke(new Action(OnTabGroupsChangedExternal)); return; }

        // Clear group references on tabs whose group no longer exists.
        var groupIds = BrowserPro.Core.TabGroupManager.Groups.Select(g => g.Id).ToHashSet();
        foreach (var tab in _tabs)
            if (tab.GroupId != null && !groupIds.Contains(tab.GroupId))
                tab.GroupId = null;

        tabControl.Invalidate();
    }

    private void ApplyToolbarVisibility()
    {
        // Reads settings at call time, so it must be called again after they change.
        btnHome.Visible = SettingsManager.Current.ShowHomeButton;
        btnDownloads.Visible = SettingsManager.Current.ShowDownloadsButton;
        btnMedia.Visible = SettingsManager.Current.ShowMediaButton;
        btnProductivity.Visible = SettingsManager.Current.ShowProductivityButton;
        btnExtensions.Visible = SettingsManager.Current.ShowExtensionsButton;
        btnAutofill.Visible = SettingsManager.Current.ShowAutofillButton;
    }
}
