/*
 * Maps keyboard shortcuts in the main browser window to their actions before the focused control
 * sees them, and builds the window title text. ProcessCmdKey first offers each key to the
 * short-URL hotkey handler, then to a fixed table of combinations, and passes anything unclaimed
 * to the base form. It relies on window state held elsewhere in the partial class, such as the
 * incognito flag, the full-screen flag, the profile name and the current tab.
 */
using BrowserPro.Core;
using BrowserPro.Extensions;
using Microsoft.Web.WebView2.Core;
using System.Windows.Forms;

namespace BrowserPro.UI
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// keyData carries the key plus its modifier flags, so a case matches only that exact
        /// combination. For example, Ctrl+Alt+Shift+F matches none of the cases and falls through
        /// to the base handler.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Short-URL hotkeys are checked before the table. A combination claimed there never
            // reaches any case below, even if a case lists it.
            if (TryOpenShortUrlHotkey(keyData)) return true;

            // Returning true marks the key as handled, so neither the focused control nor the base
            // form processes it. A case that reaches break leaves the key to base.ProcessCmdKey.
            switch (keyData)
            {
                case Keys.Control | Keys.Alt | Keys.Space: OpenQuickLauncher(); return true;
                case Keys.Control | Keys.K: OpenCommandCenter(); return true;
                case Keys.Control | Keys.Alt | Keys.F: OpenFontAppearanceSettings(); return true;
                case Keys.Control | Keys.Alt | Keys.B: OpenBrandingSettings(); return true;
                case Keys.Control | Keys.Alt | Keys.D: OpenWebsiteDirectory(); return true;
                case Keys.Control | Keys.Alt | Keys.E: OpenSeoInspector(); return true;
                case Keys.Control | Keys.Shift | Keys.L: ToggleShortUrlSidebarVisible(); return true;
                case Keys.Control | Keys.Alt | Keys.L: OpenShortUrlSettings(); return true;
                case Keys.Control | Keys.Shift | Keys.W: new WorkspacesForm(this).Show(this); return true;
                case Keys.Control | Keys.Shift | Keys.M: OpenSiteNotes(); return true;
                case Keys.Control | Keys.Shift | Keys.P: new PrivacyCenterForm().Show(this); return true;
                case Keys.Control | Keys.Shift | Keys.A: OpenTabSearch(); return true;
                case Keys.Control | Keys.Shift | Keys.V: ToggleVerticalTabs(); return true;
                case Keys.Control | Keys.Shift | Keys.I: OpenSiteControl(); return true;
                // The tab is created in the same mode as this window, so Ctrl+T in an incognito
                // window opens another incognito tab.
                case Keys.Control | Keys.T: CreateTabAsync(null, _isIncognitoWindow, true); return true;
                case Keys.Control | Keys.W: CloseCurrentTab(); return true;
                case Keys.Control | Keys.Shift | Keys.T: ReopenClosedTab(); return true;
                case Keys.Control | Keys.Tab: SelectAdjacentTab(1); return true;
                case Keys.Control | Keys.Shift | Keys.Tab: SelectAdjacentTab(-1); return true;
                // Ctrl+Shift+PageDown and Ctrl+Shift+PageUp switch tabs only when the setting is
                // on. Otherwise the key goes to normal processing, for example to the page.
                case Keys.Control | Keys.Shift | Keys.PageDown:
                    if (SettingsManager.Current.CtrlShiftPageSwitchTabs) { SelectAdjacentTab(1); return true; }
                    break;
                case Keys.Control | Keys.Shift | Keys.PageUp:
                    if (SettingsManager.Current.CtrlShiftPageSwitchTabs) { SelectAdjacentTab(-1); return true; }
                    break;
                case Keys.Control | Keys.L: addressBar.Focus(); addressBar.SelectAll(); return true;
                case Keys.F5:
                // F5 and Ctrl+R share one action. The null-conditional calls make reload, back,
                // forward and dev tools do nothing when there is no current tab or its WebView2
                // core is not ready, yet the key is still consumed.
                case Keys.Control | Keys.R: CurrentTab?.WebView.CoreWebView2?.Reload(); return true;
                case Keys.Control | Keys.D: ToggleBookmarkForCurrentTab(); return true;
                case Keys.Control | Keys.H: new HistoryForm(this).Show(); return true;
                case Keys.Control | Keys.J: new DownloadsForm(this).Show(); return true;
                case Keys.Control | Keys.Shift | Keys.D: OpenMediaDetector(); return true;
                // In an incognito window this combination is swallowed without opening anything.
                // The flag passed as true opens the new window as incognito.
                case Keys.Control | Keys.Shift | Keys.N:
                    if (!_isIncognitoWindow) new MainForm(null, true, null, false, false, false, false).Show();
                    return true;
                case Keys.Control | Keys.F: ToggleFindBar(); return true;
                case Keys.Control | Keys.U: ViewSourceCurrentTab(); return true;
                case Keys.Control | Keys.P: PrintCurrentTab(); return true;
                case Keys.Control | Keys.Alt | Keys.S: OpenSessionCenter(); return true;
                case Keys.Control | Keys.S: SaveCurrentPage(); return true;
                case Keys.F11: ToggleFullScreen(); return true;
                case Keys.F12: CurrentTab?.WebView.CoreWebView2?.OpenDevToolsWindow(); return true;
                case Keys.Control | Keys.Shift | Keys.F12: OpenDeveloperCenter(); return true;
                case Keys.Control | Keys.Alt | Keys.F12: OpenDebugLab(); return true;
                case Keys.Control | Keys.Shift | Keys.Space: OpenProductivityHub(); return true;
                case Keys.Control | Keys.Shift | Keys.E: OpenExtensionManager(); return true;
                case Keys.Control | Keys.OemQuestion: new ShortcutsCheatSheetForm().Show(); return true;
                case Keys.Alt | Keys.Left: CurrentTab?.WebView.CoreWebView2?.GoBack(); return true;
                case Keys.Alt | Keys.Right: CurrentTab?.WebView.CoreWebView2?.GoForward(); return true;
                // Both the main-keyboard keys and the numeric-keypad keys change the zoom by a
                // fixed step of 0.1 in either direction.
                case Keys.Control | Keys.Oemplus:
                case Keys.Control | Keys.Add:
                    ChangeZoom(0.1); return true;
                case Keys.Control | Keys.OemMinus:
                case Keys.Control | Keys.Subtract:
                    ChangeZoom(-0.1); return true;
                case Keys.Control | Keys.D0:
                case Keys.Control | Keys.NumPad0:
                    ResetZoom(); return true;
                case Keys.Control | Keys.D9:
                case Keys.Control | Keys.NumPad9:
                    SelectLastTab(); return true;
                case Keys.Control | Keys.Shift | Keys.Q: OpenQuickTabSwitcher(); return true;
                case Keys.Control | Keys.Shift | Keys.C: CopyCurrentUrl(); return true;
                case Keys.Control | Keys.Shift | Keys.G: new TabGroupsManagerForm().Show(this); return true;
                // Alt+1 through Alt+8 pass zero-based positions, so Alt+3 selects index 2. Ctrl+9
                // instead selects the last tab, whatever the tab count.
                case Keys.Alt | Keys.D1: SelectTabByPosition(0); return true;
                case Keys.Alt | Keys.D2: SelectTabByPosition(1); return true;
                case Keys.Alt | Keys.D3: SelectTabByPosition(2); return true;
                case Keys.Alt | Keys.D4: SelectTabByPosition(3); return true;
                case Keys.Alt | Keys.D5: SelectTabByPosition(4); return true;
                case Keys.Alt | Keys.D6: SelectTabByPosition(5); return true;
                case Keys.Alt | Keys.D7: SelectTabByPosition(6); return true;
                case Keys.Alt | Keys.D8: SelectTabByPosition(7); return true;
                // Escape is taken only to leave full screen. Outside full screen it passes
                // through, so pages still receive it.
                case Keys.Escape:
                    if (_isFullScreen) { ToggleFullScreen(); return true; }
                    break;
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// A null or empty string comes back unchanged. A longer string is cut to its first max
        /// characters plus an ellipsis, so Truncate("Hello world", 5) gives "Hello…", which is max
        /// + 1 characters long.
        /// </summary>
        private static string Truncate(string s, int max) =>
            string.IsNullOrEmpty(s) || s.Length <= max ? s : s[..max] + "…";

        private string BuildWindowTitle(string pageTitle)
        {
            // The incognito flag is checked before the profile name, so an incognito window never
            // shows a profile name in its title.
            string tag =
                _isIncognitoWindow ? " — BrowserPro (Ẩn danh)" :
                _profileName != null ? " — BrowserPro (Hồ sơ: " + _profileName + ")" :
                " — BrowserPro";
            // A null, empty or whitespace page title is replaced by the plain product name before
            // the suffix is appended.
            return string.IsNullOrWhiteSpace(pageTitle) ? "BrowserPro" + tag : pageTitle + tag;
        }
    }
}
