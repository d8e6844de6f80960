/*
 * Runs the short-URL sidebar in the main window: it opens groups, linked workspaces and hotkey
 * items, adds, edits and deletes entries through dialogs, reorders them by drag and drop, and
 * highlights the button whose host matches the current tab. It also restores and saves zoom per
 * host, injects custom CSS, builds the extension quick menu and opens the settings dialogs.
 * Settings live in SettingsManager.Current, and each toggle changes a value, saves it, then
 * re-applies it to the UI. Theming runs in a chain: ApplyAppearanceSettings calls ApplyTheme,
 * which calls the bookmarks-bar and sidebar theming, and the sidebar theming ends by recomputing
 * the active highlight.
 */
using BrowserPro.Core;
using BrowserPro.Models;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace BrowserPro.UI
{
    public partial class MainForm
    {
        /// <summary>
        /// Matches entries that are enabled, not separators and whose Group equals the argument,
        /// ignoring case under the current culture. It then sorts them by ascending Order. An
        /// unknown or empty group matches nothing, and the status line then reports a count of
        /// zero.
        /// </summary>
        private void OpenShortUrlGroup(string group)
        {
            var items = ShortUrlManager.Items
                .Where(x => x.Enabled && !x.IsSeparator &&
                    string.Equals(
                        x.Group,
                        group,
                        StringComparison.CurrentCultureIgnoreCase))
                .OrderBy(x => x.Order)
                .ToList();

            foreach (var item in items)
            {
                // CreateTabAsync is not awaited, so each tab is started in Order sequence without
                // waiting for the previous one to finish loading. Each tab inherits this window's
                // incognito mode.
                CreateTabAsync(item.Url, _isIncognitoWindow, false);
            }

            statusLabel.Text = $"Đã mở {items.Count} shortcut của nhóm '{group}' ở nền.";
        }

        /// <summary>
        /// Reloads the workspace list on each call and takes the first name that matches, ignoring
        /// case, so when names are duplicated the earliest one wins.
        /// </summary>
        private void OpenLinkedShortUrlWorkspace(string workspaceName)
        {
            var workspace = WorkspaceManager.Load()
                .FirstOrDefault(x =>
                    string.Equals(
                        x.Name,
                        workspaceName,
                        StringComparison.CurrentCultureIgnoreCase));

            if (workspace == null)
            {
                statusLabel.Text = "Không tìm thấy workspace '" + workspaceName + "'.";
                return;
            }

            OpenWorkspace(workspace);
        }

        private void AddShortUrlFromCurrentPage()
        {
            var page = GetCurrentPageForShortUrl();

            var entry = new ShortUrlEntry
            {
                Name = string.IsNullOrWhiteSpace(page.Item1)
                    ? "Website"
                    : page.Item1,
                Url = string.IsNullOrWhiteSpace(page.Item2)
                    ? "https://"
                    : page.Item2
            };

            // The page getter is passed as a delegate rather than a value, so the dialog can fetch
            // the current page again itself. Only the dialog's Entry is stored, and only when the
            // user confirms with OK.
            using var form = new ShortUrlEditForm(
                entry,
                GetCurrentPageForShortUrl);

            if (form.ShowDialog(this) == DialogResult.OK)
            {
                ShortUrlManager.Add(form.Entry);
            }
        }

        /// <summary>
        /// The existing entry goes into the dialog, and on OK its result is handed to Update.
        /// Cancelling never calls the manager.
        /// </summary>
        private void EditShortUrl(ShortUrlEntry item)
        {
            using var form = new ShortUrlEditForm(
                item,
                GetCurrentPageForShortUrl);

            if (form.ShowDialog(this) == DialogResult.OK)
            {
                ShortUrlManager.Update(form.Entry);
            }
        }

        private void DeleteShortUrl(ShortUrlEntry item)
        {
            // Asks only when the confirm-delete setting is on, and any answer other than Yes
            // aborts. With the setting off, the entry is removed at once by its Id.
            if (SettingsManager.Current.ShortUrlConfirmDelete &&
                MessageBox.Show(
                    this,
                    "Xóa '" + item.Name + "' khỏi Short URL?",
                    "Short URL",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return;
            }

            ShortUrlManager.Remove(item.Id);
        }

        /// <summary>
        /// The setting is saved before it is applied, so the sidebar state on screen matches the
        /// persisted value.
        /// </summary>
        private void ToggleShortUrlSidebarExpanded()
        {
            SettingsManager.Current.ShortUrlSidebarExpanded =
                !SettingsManager.Current.ShortUrlSidebarExpanded;

            SettingsManager.Save();
            ApplyShortUrlSettings();
        }

        private void ToggleShortUrlSidebarVisible()
        {
            SettingsManager.Current.ShowShortUrlSidebar =
                !SettingsManager.Current.ShowShortUrlSidebar;

            SettingsManager.Save();
            ApplyShortUrlSettings();
        }

        /// <summary>
        /// ApplyShortUrlSettings runs whatever the dialog returns, because the settings form
        /// receives this window and may already have changed settings.
        /// </summary>
        public void OpenShortUrlSettings()
        {
            using var form = new ShortUrlSettingsForm(this);
            form.ShowDialog(this);
            ApplyShortUrlSettings();
        }

        private void ShortUrlItemsPanel_DragEnter(
            object? sender,
            DragEventArgs e)
        {
            // Only drags that carry string data get the Move effect; the drag handler reads that
            // string as the source entry Id.
            if (e.Data?.GetDataPresent(typeof(string)) == true)
            {
                e.Effect = DragDropEffects.Move;
            }
        }

        private void ShortUrlItemsPanel_DragDrop(
            object? sender,
            DragEventArgs e)
        {
            // Drops with no data, non-string data or a blank Id are ignored before any hit
            // testing.
            if (e.Data?.GetData(typeof(string)) is not string sourceId ||
                string.IsNullOrWhiteSpace(sourceId))
            {
                return;
            }

            // e.X and e.Y are screen coordinates, so they are converted to panel client
            // coordinates before the child under the cursor is looked up.
            Point point = shortUrlItemsPanel.PointToClient(
                new Point(e.X, e.Y));

            Control? child = shortUrlItemsPanel.GetChildAtPoint(point);

            // Dropping on empty space, or on a control whose Tag is not an entry, does nothing.
            // Otherwise the source is moved in front of the target entry.
            if (child?.Tag is not ShortUrlEntry target)
            {
                return;
            }

            ShortUrlManager.MoveBefore(sourceId, target.Id);
        }

        private void UpdateShortUrlActiveState()
        {
            // Returns early when highlighting is off or the sidebar panel has not been created.
            if (!SettingsManager.Current.ShortUrlHighlightActiveSite ||
                shortUrlItemsPanel == null)
            {
                return;
            }

            string activeHost = "";

            // If the host cannot be read, activeHost stays empty and any exception is ignored.
            try
            {
                activeHost =
                    CurrentTab?.WebView.Source?.Host ??
                    "";
            }
            catch
            {
            }

            foreach (Control control in shortUrlItemsPanel.Controls)
            {
                if (control is not Button button ||
                    button.Tag is not ShortUrlEntry entry)
                {
                    continue;
                }

                bool active = false;

                try
                {
                    if (Uri.TryCreate(entry.Url, UriKind.Absolute, out var uri))
                    {
                        active = string.Equals(
                            uri.Host,
                            activeHost,
                            StringComparison.OrdinalIgnoreCase);
                    }
                }
                catch
                {
                }

                Color accent = Color.FromArgb(
                    SettingsManager.Current.AccentColorArgb);

                // An active button gets the accent colour lightened by 0.70 and a one-pixel accent
                // border. An inactive one returns to the toolbar background with no border, so its
                // border colour can be left unchanged.
                button.BackColor = active
                    ? ControlPaint.Light(accent, 0.70f)
                    : ThemeManager.ToolbarBackground;

                button.FlatAppearance.BorderSize = active ? 1 : 0;

                if (active)
                {
                    button.FlatAppearance.BorderColor = Color.FromArgb(
                        SettingsManager.Current.AccentColorArgb);
                }
            }
        }

        private void ApplyThemeToShortUrlSidebar()
        {
            // A null leftShortUrlBar means the sidebar was never built. The rest of this method
            // assumes that all the other sidebar controls exist whenever the bar does.
            if (leftShortUrlBar == null)
            {
                return;
            }

            leftShortUrlBar.BackColor = ThemeManager.ToolbarBackground;
            shortUrlItemsPanel.BackColor = ThemeManager.ToolbarBackground;
            shortUrlBottomPanel.BackColor = ThemeManager.ToolbarBackground;
            shortUrlSearchPanel.BackColor = ThemeManager.ToolbarBackground;

            txtShortUrlSearch.BackColor = ThemeManager.InputBackground;
            txtShortUrlSearch.ForeColor = ThemeManager.TextColor;

            foreach (var button in new[]
            {
                btnShortUrlToggle,
                btnShortUrlFavoriteFilter,
                btnShortUrlAdd,
                btnShortUrlSettings
            })
            {
                button.BackColor = ThemeManager.ToolbarBackground;
                button.ForeColor = ThemeManager.TextColor;
            }

            // This pass resets every item to the plain toolbar colours, which wipes any highlight.
            // That is why the active state is recomputed afterwards.
            foreach (Control control in shortUrlItemsPanel.Controls)
            {
                control.BackColor = ThemeManager.ToolbarBackground;
                control.ForeColor = ThemeManager.TextColor;
            }

            UpdateShortUrlActiveState();
        }

        /// <summary>
        /// Returns true only when a numbered shortcut was opened, and false to let other key
        /// handling continue.
        /// </summary>
        private bool TryOpenShortUrlHotkey(
            Keys keyData)
        {
            if (!SettingsManager.Current.ShortUrlHotkeysEnabled)
            {
                return false;
            }

            // The modifiers must be exactly Alt, so Ctrl+Alt or Alt+Shift combinations are
            // rejected.
            if ((keyData & Keys.Modifiers) != Keys.Alt)
            {
                return false;
            }

            Keys key = keyData & Keys.KeyCode;

            // Keys.D0 to D9 and NumPad0 to NumPad9 are consecutive values, so subtracting the zero
            // key gives the digit. For example, Alt+D3 gives 3 and opens items[2], while Alt+D0
            // gives 0 and returns false.
            int number = key >= Keys.D1 && key <= Keys.D9
                ? key - Keys.D0
                : 0;

            if (number == 0 &&
                key >= Keys.NumPad1 &&
                key <= Keys.NumPad9)
            {
                number = key - Keys.NumPad0;
            }

            if (number <= 0)
            {
                return false;
            }

            // Uses the same ordering as the sidebar and keeps at most the first nine entries. With
            // only two entries, Alt+3 fails the count check below and returns false.
            var items = ShortUrlManager.Items
                .Where(x => x.Enabled && !x.IsSeparator)
                .OrderBy(x => x.Order)
                .Take(9)
                .ToList();

            if (number > items.Count)
            {
                return false;
            }

            OpenShortUrl(items[number - 1], false);
            return true;
        }

        /// <summary>
        /// This is async void and its whole body is inside a catch-all, so a failure anywhere,
        /// including in the script call, leaves the tab unchanged and is not reported.
        /// </summary>
        private async void ApplySiteZoomAndCss(
            BrowserTab tab)
        {
            try
            {
                var uri = tab.WebView.Source;

                if (uri == null)
                {
                    return;
                }

                string host = uri.Host;

                var zoom = SiteZoomManager.Get(host);

                // The zoom is applied only when a value is stored for this host; otherwise the tab
                // keeps its current zoom.
                if (zoom.HasValue)
                {
                    tab.WebView.ZoomFactor = zoom.Value;
                }

                // Only the current tab updates the label, so a background tab finishing navigation
                // does not overwrite the zoom shown for the visible one.
                if (tab == CurrentTab)
                {
                    // The label is the factor as a rounded percentage: 1.25 shows "125%" and 0.333
                    // shows "33%".
                    zoomLabel.Text =
                        $"{(int)Math.Round(tab.WebView.ZoomFactor * 100)}%";
                }

                var setting = SiteSettingsManager.GetOrDefault(host);

                if (!string.IsNullOrWhiteSpace(setting.CustomCss) &&
                    tab.WebView.CoreWebView2 != null)
                {
                    // Serialising the CSS as JSON yields a quoted string literal with escaped
                    // quotes and newlines, which the script can embed directly.
                    string jsCss = System.Text.Json.JsonSerializer.Serialize(
                        setting.CustomCss);

                    // Each run appends a new style element to the document head.
                    await tab.WebView.CoreWebView2.ExecuteScriptAsync(
                        "(function(){" +
                        "var s=document.createElement('style');" +
                        "s.textContent=" + jsCss + ";" +
                        "document.head.appendChild(s);" +
                        "})();");
                }
            }
            catch
            {
            }
        }

        private void ChangeZoom(double delta)
        {
            var tab = CurrentTab;

            if (tab == null)
            {
                return;
            }

            // The new zoom is clamped to between 0.25 and 3.0. For example, 2.9 plus 0.25 gives
            // 3.15, which becomes 3.0 and shows "300%".
            double zoom = Math.Clamp(
                tab.WebView.ZoomFactor + delta,
                0.25,
                3.0);

            tab.WebView.ZoomFactor = zoom;
            zoomLabel.Text = $"{(int)Math.Round(zoom * 100)}%";

            var uri = tab.WebView.Source;

            // The zoom is saved per host so that ApplySiteZoomAndCss restores it later. Without a
            // source, the zoom changes but is not stored.
            if (uri != null)
            {
                SiteZoomManager.Set(uri.Host, zoom);
            }
        }

        private void ResetZoom()
        {
            var tab = CurrentTab;

            if (tab == null)
            {
                return;
            }

            tab.WebView.ZoomFactor = 1.0;
            zoomLabel.Text = "100%";

            var uri = tab.WebView.Source;

            if (uri != null)
            {
                // Stores 1.0 explicitly for the host, so later visits restore 100% rather than an
                // older value.
                SiteZoomManager.Set(uri.Host, 1.0);
            }
        }

        public void OpenOmniboxProSettings()
        {
            new OmniboxProSettingsForm().ShowDialog(this);
        }

        public void OpenTabIntelligenceSettings()
        {
            new TabIntelligenceSettingsForm().ShowDialog(this);
        }

        private void OpenExtensionQuickMenu()
        {
            var menu = new ContextMenuStrip();

            if (SettingsManager.Current.ExtensionsEnabled)
            {
                // Pinned extensions come first, because descending order on a bool puts true
                // before false, and each group is then sorted by name.
                foreach (var ext in ExtensionManager.GetEnabled(_isIncognitoWindow)
                             .OrderByDescending(x => x.PinnedToToolbar)
                             .ThenBy(x => x.Manifest.Name))
                {
                    string prefix = ext.PinnedToToolbar ? "📌 " : "🧩 ";
                    string badge = string.IsNullOrWhiteSpace(ext.BadgeText) ? "" : " [" + ext.BadgeText + "]";
                    // An item is enabled only when the manifest declares a default popup. The
                    // tooltip explains a missing popup, or otherwise shows the action title,
                    // falling back to the description.
                    var item = new ToolStripMenuItem(prefix + ext.Manifest.Name + badge)
                    {
                        Enabled = !string.IsNullOrWhiteSpace(ext.Manifest.Action?.DefaultPopup),
                        ToolTipText = string.IsNullOrWhiteSpace(ext.Manifest.Action?.DefaultPopup) ? "Extension không có action.default_popup" : ext.Manifest.Action?.DefaultTitle ?? ext.Manifest.Description
                    };

                    item.Click += (_, _) => new ExtensionPopupForm(ext).Show(this);
                    menu.Items.Add(item);
                }

                // The separator is added only when at least one extension item was listed. The two
                // management entries are always present.
                if (menu.Items.Count > 0)
                {
                    menu.Items.Add(new ToolStripSeparator());
                }
            }

            menu.Items.Add("Quản lý Extensions...", null, (_, _) => OpenExtensionManager());
            menu.Items.Add("Cài đặt Extension System...", null, (_, _) =>
            {
                using var form = new ExtensionSettingsForm();
                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    ApplyToolbarVisibility();
                }
            });
            // The menu opens at the bottom-left corner of the extensions button.
            menu.Show(btnExtensions, new Point(0, btnExtensions.Height));
        }

        public void OpenSeoInspector()
        {
            var tab = CurrentTab;

            // Requires CoreWebView2 to be initialised, not just a tab to exist; otherwise only the
            // status line changes.
            if (tab == null || tab.WebView.CoreWebView2 == null)
            {
                statusLabel.Text = "Bật SEO: chưa có trang web sẵn sàng để kiểm tra.";
                return;
            }

            new SeoInspectorForm(tab.WebView).Show(this);
        }

        public void OpenExtensionManager()
        {
            // When extensions are disabled, the user is asked first. Declining opens nothing, and
            // accepting saves the enabled flag before the manager opens.
            if (!SettingsManager.Current.ExtensionsEnabled)
            {
                if (MessageBox.Show(this, "Hệ thống extension đang tắt. Bật lại?", "BrowserPro Extensions", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                {
                    return;
                }

                SettingsManager.Current.ExtensionsEnabled = true;
                SettingsManager.Save();
            }

            new ExtensionManagerForm(this).Show(this);
        }

        private void OpenNewTabProSettings()
        {
            using var form = new NewTabProSettingsForm();
            if (form.ShowDialog(this) == DialogResult.OK)
            {
                tabControl.AdaptiveWidthEnabled = SettingsManager.Current.AdaptiveTabWidth;
                tabControl.RefreshTabMetrics();
                statusLabel.Text = "Đã cập nhật New Tab Pro.";

                var tab = CurrentTab;
                // A tab with no source or one on about:blank is showing the start page, so it is
                // rebuilt to reflect the new settings. Failures here are ignored.
                if (tab != null && (tab.WebView.Source == null || tab.WebView.Source.ToString() == "about:blank"))
                {
                    try
                    {
                        tab.WebView.CoreWebView2?.NavigateToString(SpeedDialPage.Build());
                    }
                    catch
                    {
                    }
                }
            }
        }

        private void OpenFontAppearanceSettings()
        {
            using var form = new FontAppearanceSettingsForm();
            // The dialog can raise AppearanceApplied while it is open to apply changes live. After
            // it closes, everything is applied once more whatever the result.
            form.AppearanceApplied += (_, _) => ApplyAppearanceSettings(); form.ShowDialog(this);
            ApplyAppearanceSettings();
        }

        private void ApplyAppearanceSettings()
        {
            // The palette must be set before ApplyTheme reads its colours, and typography and
            // fonts are applied after them.
            ThemeManager.Apply(SettingsManager.Current.Theme);
            ApplyTheme();
            ThemeManager.ApplyTypography(this);
            addressBar.Font = ThemeManager.CreateOmniboxFont();
            addressSuggestions.Font = ThemeManager.CreateOmniboxFont();
            tabControl.Font = ThemeManager.CreateTabFont();
            mainMenu.Font = ThemeManager.CreateMenuFont();
            // The button size is clamped to 28–52 and the toolbar height to 36–64. For example,
            // settings of 60 and 40 give buttons 52 wide and min(52, 32) = 32 tall.
            int buttonSize = Math.Clamp(SettingsManager.Current.ToolbarButtonSize, 28, 52);
            toolbarPanel.Height = Math.Clamp(SettingsManager.Current.ToolbarHeight, 36, 64);

            foreach (var button in new[] { btnBack, btnForward, btnReload, btnHome, btnStar, btnAutofill, btnDownloads, btnMedia, btnDebug, btnProductivity, btnExtensions, btnSeo, btnStart, btnMenu })
            {
                // btnMedia is at least 48 wide. The height stays 8 pixels under the toolbar height
                // so that the buttons fit inside it.
                button.Width = Math.Max(buttonSize, button == btnMedia ? 48 : buttonSize); button.Height = Math.Min(buttonSize, toolbarPanel.Height - 8);
                button.FlatAppearance.BorderSize = SettingsManager.Current.UseSoftBorders ? 0 : 1;
                // Hover and press use the accent colour at alpha 35 and 65, so pressing looks
                // stronger than hovering.
                button.FlatAppearance.MouseOverBackColor = Color.FromArgb(35, ThemeManager.AccentColor);
                button.FlatAppearance.MouseDownBackColor = Color.FromArgb(65, ThemeManager.AccentColor);
            }

            // The padding is 3 for "Compact", 9 for "Spacious" and 6 for any other value. The
            // bookmarks bar height follows the same pattern with 26, 36 and 30.
            int density = SettingsManager.Current.UiDensity switch { "Compact" => 3, "Spacious" => 9, _ => 6 };
            toolbarLayout.Padding = new Padding(density);
            bookmarksBar.Height = SettingsManager.Current.UiDensity switch { "Compact" => 26, "Spacious" => 36, _ => 30 };
            tabControl.Invalidate();
            Refresh();
        }

        private void OpenSettings()
        {
            using var form = new SettingsForm();
            // After OK, the theme, appearance, toolbar, tab, sidebar, bookmarks and menu are all
            // re-applied from the saved settings. The menu is rebuilt, so it needs its font
            // assigned again.
            if (form.ShowDialog(this) == DialogResult.OK)
            {
                ThemeManager.Apply(SettingsManager.Current.Theme);
                ApplyAppearanceSettings();
                ApplyToolbarVisibility();
                tabControl.AdaptiveWidthEnabled = SettingsManager.Current.AdaptiveTabWidth;
                tabControl.SetCompactMode(SettingsManager.Current.CompactTabs);
                ApplyTabExperienceSettings();
                ApplyShortUrlSettings();
                RebuildBookmarksBar();
                mainMenu = BuildMainMenu();
                mainMenu.Font = ThemeManager.CreateMenuFont();
                statusStrip.Visible = SettingsManager.Current.ShowStatusBar;
            }
        }

        /// <summary>
        /// Sets the window and toolbar colours first; the sidebar theming called at the end then
        /// refreshes the active-site highlight.
        /// </summary>
        private void ApplyTheme()
        {
            BackColor = ThemeManager.WindowBackground;
            toolbarPanel.BackColor = ThemeManager.ToolbarBackground;
            toolbarLayout.BackColor = ThemeManager.ToolbarBackground;
            addressBar.BackColor = ThemeManager.InputBackground;
            addressBar.ForeColor = ThemeManager.TextColor;
            lblSecure.BackColor = ThemeManager.ToolbarBackground;
            statusStrip.BackColor = ThemeManager.ToolbarBackground;
            statusLabel.ForeColor = ThemeManager.TextColor;
            zoomLabel.ForeColor = ThemeManager.TextColor;
            brandName.BackColor = ThemeManager.ToolbarBackground;
            brandName.ForeColor = ThemeManager.TextColor;
            brandLogo.BackColor = ThemeManager.ToolbarBackground;

            foreach (var button in new[]
            {
                btnBack, btnForward, btnReload, btnHome,
                btnStar, btnAutofill, btnDownloads, btnMedia,
                btnDebug, btnProductivity, btnExtensions, btnSeo, btnStart, btnMenu
            })
            {
                button.BackColor = ThemeManager.ToolbarBackground;
                button.ForeColor = ThemeManager.TextColor;
            }

            ApplyThemeToBookmarksBar();
            ApplyThemeToShortUrlSidebar();
            tabControl.BackColor = ThemeManager.WindowBackground;
            tabControl.Invalidate();
        }

        /// <summary>
        /// Recolours every current child of the bookmarks bar, so buttons added later need this
        /// call again.
        /// </summary>
        private void ApplyThemeToBookmarksBar()
        {
            bookmarksBar.BackColor = ThemeManager.ToolbarBackground;

            foreach (Control control in bookmarksBar.Controls)
            {
                control.BackColor = ThemeManager.ToolbarBackground;
                control.ForeColor = ThemeManager.TextColor;
            }
        }
    }
}
