/*
 * Connects MainForm's menu items and toolbar buttons to browser actions. Most handlers forward to
 * a MainForm method or open a new tool or settings form, and a few refresh toolbar or button state
 * only when their dialog returns OK. Reader mode runs a script in the current tab's WebView2,
 * decodes the JSON result twice, and loads rebuilt HTML into a new tab. MasterPasswordPromptForm
 * is a modal dialog that unlocks MasterPasswordManager. Its static EnsureUnlocked skips the prompt
 * when a session is already unlocked and notes activity whenever it returns true.
 */
using System;
using System.Buffers;
using System.Buffers.Text;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Web;
using System.Windows.Forms;
using BrowserPro.Core;
using BrowserPro.Models;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace BrowserPro.UI
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Builds a flat, borderless 34x30 toolbar button with 2-pixel side margins, using the
        /// form's font family at 11pt so short glyph labels stay legible.
        /// </summary>
        private Button MakeToolButton(string text) => new Button { Text = text, Width = 34, Height = 30, FlatStyle = FlatStyle.Flat, Margin = new Padding(2, 0, 2, 0), Font = new Font(this.Font.FontFamily, 11f), FlatAppearance = { BorderSize = 0 } };

        /// <summary>
        /// Static, so one client is shared by every MainForm window instead of one per window;
        /// requests running past the 5-second timeout are cancelled with an exception.
        /// </summary>
        private static readonly HttpClient FaviconHttpClient = new HttpClient(new HttpClientHandler()) { Timeout = TimeSpan.FromSeconds(5) };

        // Tat ca MainForm dang mo.
        public static readonly List<MainForm> OpenWindows = new List<MainForm>();

        /// <summary>
        /// Creates and shows a whole new MainForm, with arguments null, true, null and four false
        /// values, rather than adding a tab to this window.
        /// </summary>
        private void BtnNewTab_Click(object? sender, EventArgs e)
            => new MainForm(null, true, null, false, false, false, false).Show();

        private void BtnExtensions_Click(object? sender, EventArgs e)
        {
            try
            {
                // UseShellExecute lets explorer.exe open the extensions folder. The empty catch
                // means a missing folder or a failed launch does nothing visible.
                Process.Start(new ProcessStartInfo("explorer.exe", AppPaths.ExtensionsRoot)
                {
                    UseShellExecute = true
                });
            }
            catch
            {
            }
        }

        /// <summary>
        /// The reopen item restores the most recently closed tab.
        /// </summary>
        private void ReopenItem_Click(object? sender, EventArgs e) => ReopenClosedTab();
        /// <summary>
        /// Shares ReopenClosedTab with the plain reopen item, so both entries restore the same tab.
        /// </summary>
        private void RecentlyClosedReopenItem_Click(object? sender, EventArgs e) => ReopenClosedTab();
        /// <summary>
        /// Runs on each menu opening, so the enabled state and the submenu reflect tabs closed
        /// since the menu was last shown.
        /// </summary>
        private void ContextMenu_Opening(ToolStripMenuItem reopenItem, ToolStripMenuItem recentlyClosedMenu)
        {
            reopenItem.Enabled = ClosedTabsManager.HasAny;
            RebuildRecentlyClosedMenu(recentlyClosedMenu);
        }
        private void DuplicateWindowItem_Click(object? sender, EventArgs e) => DuplicateWindow();
        private void NewWindowProfileItem_Click(object? sender, EventArgs e) => OpenNewWindowWithProfile();
        private void MergeWindowsItem_Click(object? sender, EventArgs e) => MergeAllWindowsIntoThis();
        private void QuickSwitcherItem_Click(object? sender, EventArgs e) => OpenQuickTabSwitcher();
        private void SuspendTabsItem_Click(object? sender, EventArgs e) => SuspendAllOtherTabsNow();
        private void CloseDupTabsItem_Click(object? sender, EventArgs e) => CloseDuplicateTabs();
        private void OpenHomepagesItem_Click(object? sender, EventArgs e) => OpenAllHomePages();

        /// <summary>
        /// Each call creates a fresh, non-modal, unowned form, so repeated calls open separate
        /// windows.
        /// </summary>
        private void ShowShortcutsCheatSheet()
        {
            new ShortcutsCheatSheetForm().Show();
        }

        private void ShowErrorLog()
        {
            new ErrorLogForm().Show();
        }

        private void BtnOpenCommandCenter_Click(object? sender, EventArgs e) => OpenCommandCenter();
        private void BtnOpenQuickLauncher_Click(object? sender, EventArgs e) => OpenQuickLauncher();
        /// <summary>
        /// Passing this as both constructor argument and owner keeps the workspaces window above
        /// this browser window and ties its lifetime to it.
        /// </summary>
        private void BtnOpenWorkspaces_Click(object? sender, EventArgs e) => new WorkspacesForm(this).Show(this);
        private void BtnOpenSiteNotes_Click(object? sender, EventArgs e) => OpenSiteNotes();
        private void BtnOpenPrivacyCenter_Click(object? sender, EventArgs e) => new PrivacyCenterForm().Show(this);
        private void OpenTabSearchItem_Click(object? sender, EventArgs e) => OpenTabSearch();
        private void ToggleVerticalTabsItem_Click(object? sender, EventArgs e) => ToggleVerticalTabs();
        private void CustomizeFontItem_Click(object? sender, EventArgs e) => OpenFontAppearanceSettings();
        private void NewTabProSettingsItem_Click(object? sender, EventArgs e) => OpenNewTabProSettings();
        /// <summary>
        /// Shown modally. The result is not checked, so nothing in this window is refreshed after
        /// it closes.
        /// </summary>
        private void OmniboxProSettingsItem_Click(object? sender, EventArgs e) => new OmniboxProSettingsForm().ShowDialog(this);
        private void TabExperienceItem_Click(object? sender, EventArgs e) => OpenTabExperienceSettings();
        private void BtnOpenProductivityHub_Click(object? sender, EventArgs e) => OpenProductivityHub();
        private void BtnOpenSessionCenter_Click(object? sender, EventArgs e) => OpenSessionCenter();
        private void ShortUrlSettingsItem_Click(object? sender, EventArgs e) => OpenShortUrlSettings();
        private void ToolbarActionsItem_Click(object? sender, EventArgs e)
        {
            // Toolbar visibility is reapplied only when the dialog closes with OK; cancelling
            // leaves the current toolbar as it is.
            if (new ProductivitySettingsForm().ShowDialog(this) == DialogResult.OK)
            {
                ApplyToolbarVisibility();
            }
        }
        private void BtnSiteControl_Click(object? sender, EventArgs e) => OpenSiteControl();

        private void BtnOpenTabGroups_Click(object? sender, EventArgs e)
            => new TabGroupsManagerForm().Show(this);

        private void MuteAllItem_Click(object? sender, EventArgs e) => MuteAllTabs(true);
        private void UnmuteAllItem_Click(object? sender, EventArgs e) => MuteAllTabs(false);
        private void PinAllItem_Click(object? sender, EventArgs e) => PinAllTabs(true);
        private void UnpinAllItem_Click(object? sender, EventArgs e) => PinAllTabs(false);
        private void ReloadAllItem_Click(object? sender, EventArgs e) => ReloadAllTabs();
        private void ResetZoomAllItem_Click(object? sender, EventArgs e) => ResetZoomAllTabs();
        private void SaveSessionItem_Click(object? sender, EventArgs e) => SaveCurrentSessionAsNamed();
        private void NamedSessionsItem_Click(object? sender, EventArgs e) => OpenSessionCenter();

        private void BookmarkButton_Click(object? sender, EventArgs e) => ToggleBookmarkForCurrentTab();
        private void BookmarksItem_Click(object? sender, EventArgs e) => new BookmarksForm(this).Show();
        private void ExportBookmarksItem_Click(object? sender, EventArgs e) => ExportBookmarks();
        private void ImportBookmarksItem_Click(object? sender, EventArgs e) => ImportBookmarks();
        private void HistoryButton_Click(object? sender, EventArgs e) => new HistoryForm(this).Show();
        private void DownloadsButton_Click(object? sender, EventArgs e) => new DownloadsForm(this).Show();
        private void BtnMediaDetector_Click(object? sender, EventArgs e) => OpenMediaDetector();
        private void BtnMediaSettings_Click(object? sender, EventArgs e)
        {
            // The media button is refreshed only after OK, so settings changes show on the toolbar
            // immediately.
            if (new MediaDetectorSettingsForm().ShowDialog(this) == DialogResult.OK)
            {
                UpdateMediaButtonState();
            }
        }
        private void BtnShield_Click(object? sender, EventArgs e) => new ShieldProForm().ShowDialog(this);
        private void BtnPasswordManager_Click(object? sender, EventArgs e) => OpenPasswordManager();
        private void BtnAutofillPage_Click(object? sender, EventArgs e) => AutofillCurrentPage();
        private void BtnExportPasswords_Click(object? sender, EventArgs e) => ExportPasswords();
        private void BtnImportPasswords_Click(object? sender, EventArgs e) => ImportPasswords();
        private void ExtensionManagerItem_Click(object? sender, EventArgs e) => OpenExtensionManager();

        private void ExtensionsEnabledItem_Click(object? sender, EventArgs e)
        {
            // Flips the flag and saves before updating the status text. The message tells the user
            // to reload tabs, because pages that are already open keep their current extension
            // state until reloaded.
            SettingsManager.Current.ExtensionsEnabled = !SettingsManager.Current.ExtensionsEnabled;
            SettingsManager.Save();
            statusLabel.Text = SettingsManager.Current.ExtensionsEnabled
                ? "Đã bật Extensions. Reload tab để áp dụng."
                : "Đã tắt Extensions. Reload tab để áp dụng.";
        }

        private void SeoInspectorButton_Click(object? sender, EventArgs e) => OpenSeoInspector();
        private void WebsiteDirectoryButton_Click(object? sender, EventArgs e) => OpenWebsiteDirectory();

        private void ShortUrlToggleButton_Click(object? sender, EventArgs e) => ToggleShortUrlSidebarVisible();

        private void ShortUrlAddItem_Click(object? sender, EventArgs e) => AddShortUrlFromCurrentPage();

        private void FindItem_Click(object? sender, EventArgs e) => ToggleFindBar();
        private void ViewSourceItem_Click(object? sender, EventArgs e) => ViewSourceCurrentTab();
        private void BtnDeveloperCenter_Click(object? sender, EventArgs e) => OpenDeveloperCenter();
        private void BtnDebugLab_Click(object? sender, EventArgs e) => OpenDebugLab();
        private void DeveloperSettingsItem_Click(object? sender, EventArgs e) => new DeveloperSettingsForm().ShowDialog(this);
        private void NativeViewSourceItem_Click(object? sender, EventArgs e) => OpenNativeViewSourceCurrentTab();
        private void PrintItem_Click(object? sender, EventArgs e) => PrintCurrentTab();
        private void SavePageItem_Click(object? sender, EventArgs e) => SaveCurrentPage();
        private void ScreenshotItem_Click(object? sender, EventArgs e)
        {
            // Captures CurrentTab once, so the screenshot targets the tab that was active when the
            // item was clicked.
            var tab = CurrentTab;
            // The task is discarded, so the click returns at once and exceptions from the capture
            // are not observed here. With no current tab nothing happens.
            if (tab != null) _ = CaptureScreenshotAsync(tab);
        }
        private void CopyUrlItem_Click(object? sender, EventArgs e) => CopyCurrentUrl();
        private void QrCodeItem_Click(object? sender, EventArgs e) => OpenQrCodeForCurrentPage();
        private void CopyMarkdownItem_Click(object? sender, EventArgs e) => CopyPageAsMarkdown();
        /// <summary>
        /// The null-conditional chain makes this a no-op when there is no tab or its CoreWebView2
        /// is not initialized yet.
        /// </summary>
        private void DevToolsItem_Click(object? sender, EventArgs e) => CurrentTab?.WebView.CoreWebView2?.OpenDevToolsWindow();
        private void ConsoleItem_Click(object? sender, EventArgs e) => OpenConsoleViewer();
        /// <summary>
        /// Passes GetSharedEnvironmentAsync as a delegate, so the task manager can obtain the
        /// WebView2 environment itself when it needs it.
        /// </summary>
        private void TaskManagerItem_Click(object? sender, EventArgs e) => new TaskManagerForm(GetSharedEnvironmentAsync).Show();
        private void PageInfoItem_Click(object? sender, EventArgs e) => OpenPageInfo();
        private void PermissionsOverviewItem_Click(object? sender, EventArgs e) => new PermissionsOverviewForm().Show(this);
        private void SplitViewItem_Click(object? sender, EventArgs e) => ToggleSplitView();
        private void FocusModeItem_Click(object? sender, EventArgs e) => ToggleFocusMode();
        private void ReaderModeItem_Click(object? sender, EventArgs e) => OpenReaderMode();
        private void ReadingListItem_Click(object? sender, EventArgs e) => new ReadingListForm(this).Show();
        private void AddToReadingListItem_Click(object? sender, EventArgs e) => AddCurrentPageToReadingList();
        private void ClearDataItem_Click(object? sender, EventArgs e) => OpenClearBrowsingData();
        /// <summary>
        /// Each click passes a fixed step of 0.1 (negative for zoom out) to ChangeZoom.
        /// </summary>
        private void ZoomIn_Click(object? sender, EventArgs e)   => ChangeZoom(0.1);
        private void ZoomOut_Click(object? sender, EventArgs e)  => ChangeZoom(-0.1);
        private void FullScreenItem_Click(object? sender, EventArgs e) => ToggleFullScreen();

        private void SettingsItem_Click(object? sender, EventArgs e) => OpenSettings();
        private void BrandingItem_Click(object? sender, EventArgs e) => OpenBrandingSettings();
        private void AboutItem_Click(object? sender, EventArgs e) => new AboutForm().Show(this);
        /// <summary>
        /// Closes only this window; other MainForm windows stay open.
        /// </summary>
        private void ExitItem_Click(object? sender, EventArgs e) => Close();

        /// <summary>
        /// async void, so the try block below is the only place failures after the await are
        /// handled.
        /// </summary>
        private async void OpenReaderMode()
        {
            var core = CurrentTab?.WebView.CoreWebView2;
            if (core == null) return;

            try
            {
                // The script uses the first article element, else main, else body, and returns its
                // innerText with the title as one JSON.stringify string.
                string raw = await core.ExecuteScriptAsync(@"
(function() {
    var el = document.querySelector('article') || document.querySelector('main') || document.body;
    var text = el ? el.innerText : document.body.innerText;
    return JSON.stringify({ title: document.title, text: text });
})();");

                // ExecuteScriptAsync returns the script result JSON-encoded, so a returned string
                // arrives as a quoted JSON literal. For example, "{\"title\":\"A\"}" first becomes
                // {"title":"A"} and is then parsed. A null result falls back to "{}", giving an
                // empty title and empty text.
                string json = JsonSerializer.Deserialize<string>(raw) ?? "{}";
                using var doc = JsonDocument.Parse(json);
                // A missing or null property becomes an empty string, so BuildReaderHtml always
                // receives non-null values.
                string title = doc.RootElement.TryGetProperty("title", out var t) ? t.GetString() ?? "" : "";
                string text = doc.RootElement.TryGetProperty("text", out var x) ? x.GetString() ?? "" : "";

                string readerPage = BuildReaderHtml(title, text);
                // Uses this window's incognito flag, so the reader tab opens in the same privacy
                // mode as the source tab.
                var readerTab = await CreateTabAsync(null, _isIncognitoWindow, true);
                // NavigateToString loads the built HTML directly without a URL; if the new tab's
                // CoreWebView2 is not ready, the null-conditional skips it.
                readerTab.WebView.CoreWebView2?.NavigateToString(readerPage);
            }
            catch (Exception ex)
            {
                // Script, JSON and tab-creation failures all end here as a single warning that
                // includes the exception message.
                MessageBox.Show(this, "Không trích được nội dung bài viết: " + ex.Message, "BrowserPro", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
    }
}

namespace BrowserPro.UI
{
    /// <summary>
    /// Modal unlock dialog. It closes with OK only after MasterPasswordManager.TryUnlock accepts
    /// the typed password.
    /// </summary>
    public class MasterPasswordPromptForm : Form
    {
        private readonly TextBox _passwordBox;
        /// <summary>
        /// Starts empty and is filled only after a failed unlock attempt.
        /// </summary>
        private readonly Label _errorLabel;

        public MasterPasswordPromptForm()
        {
            Text = "Mở khóa mật khẩu";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ClientSize = new Size(380, 170);
            ShowInTaskbar = false;

            var prompt = new Label { Text = "Nhập Master Password để xem/điền mật khẩu đã lưu:", Left = 16, Top = 16, Width = 348 };
            // UseSystemPasswordChar masks the typed master password.
            _passwordBox = new TextBox { Left = 16, Top = 44, Width = 348, UseSystemPasswordChar = true };
            _errorLabel = new Label { Left = 16, Top = 72, Width = 348, ForeColor = Color.IndianRed, Text = "" };

            var ok = new Button { Text = "Mở khóa", Left = 176, Top = 110, Width = 90 };
            // Setting DialogResult on the cancel button closes the modal dialog automatically. The
            // OK button has no DialogResult, so its click handler decides whether the dialog
            // closes.
            var cancel = new Button { Text = "Hủy", Left = 272, Top = 110, Width = 90, DialogResult = DialogResult.Cancel };

            ok.Click += (s, e) =>
            {
                // On a wrong password the dialog stays open and the typed text is kept so the user
                // can correct it; only the error label changes.
                if (MasterPasswordManager.TryUnlock(_passwordBox.Text))
                {
                    // DialogResult must be OK before Close, because EnsureUnlocked checks it.
                    DialogResult = DialogResult.OK;
                    Close();
                }
                else
                {
                    _errorLabel.Text = "Sai mật khẩu, thử lại.";
                }
            };

            // Enter triggers the unlock attempt and Esc acts as cancel.
            AcceptButton = ok;
            CancelButton = cancel;

            Controls.Add(prompt);
            Controls.Add(_passwordBox);
            Controls.Add(_errorLabel);
            Controls.Add(ok);
            Controls.Add(cancel);

            // Called after every Controls.Add, so all child controls already belong to the form
            // when the theme is applied.
            ThemeManager.ApplyToControl(this);

            // Focus is set on Load, just before the dialog appears, so typing goes straight into
            // the password box.
            Load += (s, e) => { _passwordBox.Focus(); };
        }

        // Dùng lại Master Password đang mở khóa nếu còn hiệu lực; nếu chưa thì hỏi lại.
        // Trả true nếu mở khóa thành công.
        public static bool EnsureUnlocked(IWin32Window owner)
        {
            // Fast path: an existing unlock is reused without prompting, and the activity is
            // recorded.
            if (MasterPasswordManager.IsUnlocked)
            {
                MasterPasswordManager.NoteActivity();
                return true;
            }

            // using disposes the dialog after ShowDialog, since a modal form is not disposed when
            // it closes.
            using var prompt = new MasterPasswordPromptForm();
            // Both checks are required: OK from the dialog and an unlocked manager. Any other
            // close, such as Cancel or the title-bar close button, returns false.
            bool ok = prompt.ShowDialog(owner) == DialogResult.OK && MasterPasswordManager.IsUnlocked;
            if (ok) MasterPasswordManager.NoteActivity();
            return ok;
        }
    }
}
