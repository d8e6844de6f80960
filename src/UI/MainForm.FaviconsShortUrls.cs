/*
 * Handles the window's clear-browsing-data command, the favicons shown on tabs, and the left
 * sidebar of saved shortcut URLs. A tab's favicon is looked up by lower-cased host: a host already
 * in _faviconIndexCache reuses its image-list index. Otherwise the page's declared icon link, the
 * site's /favicon.ico and a public favicon service are tried in turn, and the first image that
 * loads is scaled into the shared tab image list. RefreshShortUrlSidebar rebuilds the sidebar from
 * scratch, disposing old controls and the bitmaps tracked in _shortUrlImages, then gives each
 * entry a locally drawn icon and starts a background fetch that may swap in a cached remote
 * favicon. Button clicks, drags and context-menu items route to OpenShortUrl, tab creation or
 * ShortUrlManager calls.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using BrowserPro.Core;
using BrowserPro.Models;
using Microsoft.Web.WebView2.Core;

namespace BrowserPro.UI;

public partial class MainForm : Form
{
    /// <summary>
    /// Runs the dialog and clears each chosen category in turn. Cookies and cache are cleared only
    /// through the current tab's WebView; with no tab open that step is skipped, yet the closing
    /// confirmation still appears.
    /// </summary>
    internal async void OpenClearBrowsingData()
    {
        using var dlg = new ClearBrowsingDataForm();
        if (dlg.ShowDialog(this) != DialogResult.OK || dlg.Result is null) return;

        var r = dlg.Result;
        if (r.History) HistoryManager.ClearAll();
        if (r.Passwords)
        {
            // Iterates a snapshot, so removals made through Remove cannot disturb the sequence
            // being enumerated.
            foreach (var p in PasswordManager.Entries.ToList())
                PasswordManager.Remove(p.Site, p.Username);
        }
        if (r.Downloads) DownloadManager.ClearCompleted();
        if (r.Cookies || r.Cache)
        {
            var core = CurrentTab?.WebView.CoreWebView2;
            if (core is not null)
            {
                try
                {
                    // Flags start empty and are OR-ed together; choosing both cookies and cache
                    // yields three flags in one call.
                    CoreWebView2BrowsingDataKinds kinds = 0;
                    if (r.Cookies) kinds |= CoreWebView2BrowsingDataKinds.Cookies;
                    if (r.Cache) kinds |= CoreWebView2BrowsingDataKinds.DiskCache | CoreWebView2BrowsingDataKinds.CacheStorage;
                    // Clearing goes through the WebView2 profile, so it covers that profile's data
                    // rather than only the current page.
                    await core.Profile.ClearBrowsingDataAsync(kinds);
                }
                catch (Exception ex)
                {
                    // A failure here is only a warning; execution continues to the general
                    // confirmation below.
                    MessageBox.Show(this, "Một phần dữ liệu (cookie/cache) không xóa được: " + ex.Message, "BrowserPro", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }
        MessageBox.Show(this, "Đã xóa dữ liệu đã chọn.", "BrowserPro", MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    /// <summary>
    /// Any exception is swallowed, so a failed lookup leaves the tab with whatever icon it already
    /// had.
    /// </summary>
    private async Task UpdateFaviconAsync(BrowserTab tab)
    {
        try
        {
            var pageUri = tab.WebView.Source;
            // Pages without a host, or with a scheme other than http and https, get no favicon
            // lookup.
            if (pageUri is null || string.IsNullOrWhiteSpace(pageUri.Host)) return;
            if (pageUri.Scheme != Uri.UriSchemeHttp && pageUri.Scheme != Uri.UriSchemeHttps) return;

            // The lower-cased host is both the cache key and the image-list key, so every tab on
            // one host shares a single image.
            var host = pageUri.Host.ToLowerInvariant();
            if (_faviconIndexCache.TryGetValue(host, out var cachedIndex))
            {
                ApplyFaviconToTab(tab, cachedIndex);
                return;
            }

            // Each download attempt returns null on any failure, and ??= runs the next source only
            // while no image has loaded yet.
            string? declaredUrl = await TryGetDeclaredFaviconUrlAsync(tab);
            var image = await TryDownloadFaviconImageAsync(declaredUrl, pageUri);
            image ??= await TryDownloadFaviconImageAsync(new Uri(pageUri.GetLeftPart(UriPartial.Authority) + "/favicon.ico").ToString(), pageUri);
            image ??= await TryDownloadFaviconImageAsync("https://www.google.com/s2/favicons?sz=32&domain=" + Uri.EscapeDataString(host), pageUri);

            // The form may have closed during the awaits above.
            if (image is null || IsDisposed) return;
            using (image)
            {
                // Makes a separate 16x16 copy, so the downloaded image can be disposed when the
                // using block ends.
                var icon = new Bitmap(image, new Size(16, 16));
                // Another tab on the same host can finish its lookup first while this one was
                // awaiting; its image is reused and the new copy is dropped.
                if (tabFavicons.Images.ContainsKey(host))
                {
                    int existingIndex = tabFavicons.Images.IndexOfKey(host);
                    _faviconIndexCache[host] = existingIndex;
                    icon.Dispose();
                    ApplyFaviconToTab(tab, existingIndex);
                    return;
                }

                tabFavicons.Images.Add(host, icon);
                int imageIndex = tabFavicons.Images.IndexOfKey(host);
                if (imageIndex < 0) return;
                _faviconIndexCache[host] = imageIndex;
                ApplyFaviconToTab(tab, imageIndex);
            }
        }
        catch { }
    }

    /// <summary>
    /// Ignores closed tabs, a disposed form and negative indexes. Off the UI thread it re-queues
    /// itself with BeginInvoke, so the checks run again on the UI thread before anything is
    /// touched.
    /// </summary>
    private void ApplyFaviconToTab(BrowserTab tab, int imageIndex)
    {
        if (IsDisposed || !_tabs.Contains(tab) || imageIndex < 0) return;
        if (InvokeRequired)
        {
            BeginInvoke(() => ApplyFaviconToTab(tab, imageIndex));
            return;
        }

        tab.Page.ImageIndex = imageIndex;
        // Both the tab strip and the vertical tab list are redrawn so they show the new icon.
        tabControl.Invalidate();
        RefreshVerticalTabs();
    }

    /// <summary>
    /// The script returns the href of the first link whose rel contains icon, shortcut icon or
    /// apple-touch-icon as a whole word; the DOM href property is already absolute.
    /// ExecuteScriptAsync returns JSON text, hence the deserialize. A page without such a link
    /// yields an empty string, which the download helper rejects.
    /// </summary>
    private static async Task<string?> TryGetDeclaredFaviconUrlAsync(BrowserTab tab)
    {
        try
        {
            if (tab.WebView.CoreWebView2 is null) return null;
            string script = @"(() => { const links=[...document.querySelectorAll('link[rel]')]; const x=links.find(e => /(^|\s)(icon|shortcut icon|apple-touch-icon)(\s|$)/i.test(e.rel||'')); return x && x.href ? x.href : ''; })()";
            var raw = await tab.WebView.CoreWebView2.ExecuteScriptAsync(script);
            return System.Text.Json.JsonSerializer.Deserialize<string>(raw);
        }
        catch { return null; }
    }

    private static async Task<Image?> TryDownloadFaviconImageAsync(string? url, Uri pageUri)
    {
        // Only absolute http or https URLs are fetched; anything else, including an empty string,
        // returns null.
        if (string.IsNullOrWhiteSpace(url)) return null;
        if (!Uri.TryCreate(url, UriKind.Absolute, out var iconUri)) return null;
        if (iconUri.Scheme != Uri.UriSchemeHttp && iconUri.Scheme != Uri.UriSchemeHttps) return null;
        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, iconUri);
            request.Headers.Referrer = pageUri;
            request.Headers.TryAddWithoutValidation("User-Agent", "Mozilla/5.0 BrowserPro/1.0");
            // Reading only the headers first lets a failing status return before any body is
            // downloaded.
            using var response = await FaviconHttpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead);
            if (!response.IsSuccessStatusCode) return null;
            var bytes = await response.Content.ReadAsByteArrayAsync();
            // Empty bodies and bodies over 2 MiB (2,097,152 bytes) are rejected before decoding.
            if (bytes.Length == 0 || bytes.Length > 2 * 1024 * 1024) return null;
            using var memory = new MemoryStream(bytes);
            using var downloaded = Image.FromStream(memory);
            // Copying into a new Bitmap detaches the result from the memory stream, which GDI+
            // otherwise needs kept open for the image's lifetime.
            return new Bitmap(downloaded);
        }
        catch { return null; }
    }

    /// <summary>
    /// Gives the title and URL for a new shortcut, or two empty strings when no tab exists. The
    /// title falls back to the tab header text when the WebView is not initialised, and a discarded
    /// tab reports its stored URL.
    /// </summary>
    public (string title, string url) GetCurrentPageForShortUrl()
    {
        var tab = CurrentTab;
        if (tab is null) return ("", "");
        string title = tab.WebView.CoreWebView2?.DocumentTitle ?? tab.Page.Text ?? "";
        string url = tab.IsDiscarded
            ? tab.DiscardedUrl ?? ""
            : tab.WebView.Source?.ToString() ?? "";
        return (title, url);
    }

    /// <summary>
    /// May be raised from outside the UI thread; BeginInvoke defers the refresh onto it, and the
    /// catch covers a window whose handle is gone or not yet created.
    /// </summary>
    private void OnShortUrlsChangedExternal()
    {
        if (IsDisposed || Disposing) return;
        try { BeginInvoke(RefreshShortUrlSidebar); }
        catch { }
    }

    /// <summary>
    /// Widths have floors: an expanded width of 100 becomes 130, a compact width of 30 becomes 44.
    /// The bar is hidden in focus mode, and the search box appears only when expanded. The closing
    /// refresh is needed because button widths derive from the bar width.
    /// </summary>
    public void ApplyShortUrlSettings()
    {
        var s = SettingsManager.Current;
        leftShortUrlBar.Visible = s.ShowShortUrlSidebar && !_isFocusMode;
        leftShortUrlBar.Width = s.ShortUrlSidebarExpanded
            ? Math.Max(130, s.ShortUrlExpandedWidth)
            : Math.Max(44, s.ShortUrlCompactWidth);
        btnShortUrlToggle.Text = s.ShortUrlSidebarExpanded ? "◀" : "▶";
        shortUrlSearchPanel.Visible = s.ShortUrlShowSearchBox && s.ShortUrlSidebarExpanded;
        btnShortUrlFavoriteFilter.Text = _shortUrlFavoritesOnly ? "★" : "☆";
        btnShortUrlAdd.Visible = s.ShortUrlShowAddButton;
        shortUrlBottomPanel.Height = s.ShortUrlShowAddButton ? 72 : 38;
        RefreshShortUrlSidebar();
    }

    public void RefreshShortUrlSidebar()
    {
        // The flag blocks nested refreshes while a rebuild is running; finally always resets it.
        if (_refreshingShortUrls || IsDisposed || Disposing || shortUrlItemsPanel is null) return;
        _refreshingShortUrls = true;
        try
        {
            shortUrlItemsPanel.SuspendLayout();
            // ToList is required because disposing a child control removes it from the Controls
            // collection being walked.
            foreach (var old in shortUrlItemsPanel.Controls.Cast<Control>().ToList()) old.Dispose();
            // Disposing buttons does not dispose their images, so the sidebar frees the bitmaps it
            // tracks itself.
            foreach (var image in _shortUrlImages)
            {
                try { image.Dispose(); } catch { }
            }
            _shortUrlImages.Clear();
            var settings = SettingsManager.Current;
            bool expanded = settings.ShortUrlSidebarExpanded;
            // Buttons are 12 pixels narrower than the bar with a minimum of 32, e.g. a compact bar
            // of 44 gives 32.
            int buttonWidth = Math.Max(32, leftShortUrlBar.Width - 12);
            IEnumerable<ShortUrlEntry> items = ShortUrlManager.Search(txtShortUrlSearch.Text, _shortUrlFavoritesOnly, true);
            // Favorites sort ahead of others, and Order decides within each group.
            items = settings.ShortUrlFavoritesFirst
                ? items.OrderByDescending(x => x.IsFavorite).ThenBy(x => x.Order)
                : items.OrderBy(x => x.Order);
            // The limit is applied after sorting and counts separators as well as buttons.
            if (settings.ShortUrlMaxVisibleItems > 0) items = items.Take(settings.ShortUrlMaxVisibleItems);

            foreach (var item in items)
            {
                // Separators become a label only when grouping is on; compact mode shows a dash
                // instead of the group name.
                if (item.IsSeparator)
                {
                    if (settings.ShortUrlGroupSeparators)
                    {
                        var separator = new Label { Width = buttonWidth, Height = expanded ? 26 : 10, Text = expanded ? item.Name : "—", TextAlign = ContentAlignment.MiddleCenter, AutoEllipsis = true, ForeColor = ThemeManager.TextColor, BackColor = ThemeManager.ToolbarBackground, Margin = new Padding(1, 3, 1, 3), Tag = item };
                        shortUrlItemsPanel.Controls.Add(separator);
                    }
                    continue;
                }

                var btn = new Button
                {
                    Width = buttonWidth,
                    Height = Math.Max(28, settings.ShortUrlButtonHeight),
                    FlatStyle = FlatStyle.Flat,
                    TextAlign = expanded ? ContentAlignment.MiddleLeft : ContentAlignment.MiddleCenter,
                    ImageAlign = expanded ? ContentAlignment.MiddleLeft : ContentAlignment.MiddleCenter,
                    TextImageRelation = expanded ? TextImageRelation.ImageBeforeText : TextImageRelation.Overlay,
                    AutoEllipsis = true,
                    Tag = item,
                    Margin = new Padding(1, 2, 1, 2),
                    Padding = expanded ? new Padding(5, 0, 3, 0) : Padding.Empty,
                    TabStop = false,
                    AccessibleName = "Short URL " + item.Name,
                    BackColor = ThemeManager.ToolbarBackground,
                    ForeColor = ThemeManager.TextColor
                };
                btn.FlatAppearance.BorderSize = 0;

                // Compact buttons carry no text, only the centred icon.
                if (expanded)
                {
                    if (settings.ShortUrlShowLabelsWhenExpanded)
                    {
                        string star = settings.ShortUrlShowFavoriteStar && item.IsFavorite ? "★ " : string.Empty;
                        string usage = settings.ShortUrlShowUsageCount && item.OpenCount > 0 ? $"  · {item.OpenCount}" : string.Empty;
                        btn.Text = "  " + star + item.Name + usage;
                    }
                }
                // A local icon is always set first; TryApplyRemoteShortUrlFaviconAsync may replace
                // it later.
                var bitmap = BuildShortUrlFallbackIcon(item, settings.ShortUrlIconSize);
                _shortUrlImages.Add(bitmap);
                btn.Image = bitmap;
                if (settings.ShortUrlShowTooltips)
                {
                    string lastOpened = item.LastOpenedUtc is null ? "Chưa mở" : item.LastOpenedUtc.Value.ToLocalTime().ToString("g");
                    shortUrlToolTip.SetToolTip(btn, $"{item.Name}\n{item.Url}\nNhóm: {item.Group ?? "-"} | Tags: {item.Tags ?? "-"}\nMở: {item.OpenMode} | Lượt mở: {item.OpenCount} | Gần nhất: {lastOpened}\n{item.Notes ?? string.Empty}");
                }

                // Each button captures its own drag origin; Point.Empty means no left-button press
                // is pending.
                Point dragStart = Point.Empty;
                btn.Click += (_, _) => OpenShortUrl(item, false);
                btn.MouseUp += (_, e) =>
                {
                    // Settings are read at click time, so toggling middle-click behaviour needs no
                    // rebuild.
                    if ((e.Button == MouseButtons.Middle) && SettingsManager.Current.ShortUrlMiddleClickBackground)
                    {
                        OpenShortUrl(item, true);
                        return;
                    }
                    if (e.Button == MouseButtons.Right) ShowShortUrlContextMenu(item, btn);
                };
                btn.MouseDown += (_, e) =>
                {
                    if (e.Button == MouseButtons.Left) dragStart = e.Location;
                };
                btn.MouseMove += (_, e) =>
                {
                    if ((e.Button & MouseButtons.Left) == 0 || dragStart == Point.Empty) return;
                    var drag = SystemInformation.DragSize;
                    // A drag starts only once the pointer moves at least half the system drag size
                    // on either axis, e.g. 2 pixels for a 4x4 drag size; the data carried is the
                    // entry Id.
                    if (Math.Abs(e.X - dragStart.X) < drag.Width / 2 && Math.Abs(e.Y - dragStart.Y) < drag.Height / 2) return;
                    dragStart = Point.Empty;
                    btn.DoDragDrop(item.Id, DragDropEffects.Move);
                };
                shortUrlItemsPanel.Controls.Add(btn);
                // Fire-and-forget; the task handles its own errors and button disposal.
                _ = TryApplyRemoteShortUrlFaviconAsync(btn, item);
            }

            // The placeholder appears when nothing was added: no matching entries, or only
            // separators with grouping off.
            if (shortUrlItemsPanel.Controls.Count == 0)
            {
                var empty = new Label { Width = buttonWidth, Height = 68, Text = expanded ? "Chưa có shortcut.\nBấm + để thêm website." : "+", TextAlign = ContentAlignment.MiddleCenter, ForeColor = SystemColors.GrayText, BackColor = ThemeManager.ToolbarBackground };
                shortUrlItemsPanel.Controls.Add(empty);
            }
            UpdateShortUrlActiveState();
        }
        finally
        {
            shortUrlItemsPanel.ResumeLayout();
            _refreshingShortUrls = false;
        }
    }

    /// <summary>
    /// Size is clamped to 16–40. A custom icon file is read into memory before decoding, so the
    /// file itself is not held open. Otherwise it draws an accent-coloured circle with IconText,
    /// the name's first letter upper-cased (github gives G), or a bullet.
    /// </summary>
    private Image BuildShortUrlFallbackIcon(ShortUrlEntry item, int size)
    {
        size = Math.Clamp(size, 16, 40);
        if (!string.IsNullOrWhiteSpace(item.IconPath) && File.Exists(item.IconPath))
        {
            try
            {
                using var memory = new MemoryStream(File.ReadAllBytes(item.IconPath));
                using var image = Image.FromStream(memory);
                return new Bitmap(image, new Size(size, size));
            }
            catch { }
        }
        string text = !string.IsNullOrWhiteSpace(item.IconText) ? item.IconText!
            : (!string.IsNullOrWhiteSpace(item.Name) ? item.Name.Substring(0, 1).ToUpperInvariant() : "•");
        var bitmap = new Bitmap(size, size);
        using var graphics = Graphics.FromImage(bitmap);
        graphics.Clear(Color.Transparent);
        using var brush = new SolidBrush(Color.FromArgb(SettingsManager.Current.AccentColorArgb));
        graphics.FillEllipse(brush, 1, 1, size - 2, size - 2);
        using var font = new Font("Segoe UI Emoji", Math.Max(8f, size * 0.42f), FontStyle.Bold, GraphicsUnit.Pixel);
        TextRenderer.DrawText(graphics, text, font, new Rectangle(0, 0, size, size), Color.White, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
        return bitmap;
    }

    /// <summary>
    /// Runs only with auto-fetch on and no custom icon path or text. The cache file name is the
    /// lower-case hex SHA-256 of the host, so every entry on one host shares one file. Staleness
    /// uses the configured days clamped to 1–180, so a setting of 0 counts as one day.
    /// </summary>
    private async Task TryApplyRemoteShortUrlFaviconAsync(Button button, ShortUrlEntry item)
    {
        if (!SettingsManager.Current.ShortUrlAutoFetchFavicons || !string.IsNullOrWhiteSpace(item.IconPath) || !string.IsNullOrWhiteSpace(item.IconText)) return;
        if (!Uri.TryCreate(item.Url, UriKind.Absolute, out var uri) || string.IsNullOrWhiteSpace(uri.Host)) return;
        try
        {
            string hash = Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(Encoding.UTF8.GetBytes(uri.Host))).ToLowerInvariant();
            string cache = Path.Combine(AppPaths.ShortUrlIconsFolder, hash + ".png");
            bool stale = false;
            if (File.Exists(cache))
            {
                try { stale = File.GetLastWriteTimeUtc(cache) < DateTime.UtcNow.AddDays(-Math.Clamp(SettingsManager.Current.ShortUrlFaviconCacheDays, 1, 180)); }
                catch { }
            }
            if (!File.Exists(cache) || stale)
            {
                var favicon = "https://www.google.com/s2/favicons?sz=64&domain_url=" + Uri.EscapeDataString(uri.GetLeftPart(UriPartial.Authority));
                byte[] bytes = await FaviconHttpClient.GetByteArrayAsync(favicon);
                // An empty response leaves the previous cache file, even a stale one, in use.
                if (bytes.Length > 0) await File.WriteAllBytesAsync(cache, bytes);
            }
            // A sidebar refresh during the awaits disposes the button, so the result is discarded.
            if (!File.Exists(cache) || button.IsDisposed) return;
            using var memory = new MemoryStream(await File.ReadAllBytesAsync(cache));
            using var loaded = Image.FromStream(memory);
            int size = Math.Clamp(SettingsManager.Current.ShortUrlIconSize, 16, 40);
            var img = new Bitmap(loaded, new Size(size, size));
            if (button.IsDisposed) { img.Dispose(); return; }
            // The swap is queued on the UI thread and disposal is checked again there, since a
            // refresh may run before the delegate does.
            BeginInvoke(() =>
            {
                if (button.IsDisposed) { img.Dispose(); return; }
                var old = button.Image;
                button.Image = img;
                _shortUrlImages.Add(img);
                // The old image is disposed only if it was tracked in _shortUrlImages, i.e. owned
                // by the sidebar.
                if (old is not null && _shortUrlImages.Remove(old)) { try { old.Dispose(); } catch { } }
            });
        }
        catch { }
    }

    /// <summary>
    /// Usage is recorded before opening, even when an existing tab is merely activated. Order:
    /// reuse an open tab unless forced to background, then a background tab, then the current tab
    /// if one exists, else a new foreground tab; the last CreateTabAsync argument is false for
    /// background and true otherwise.
    /// </summary>
    private void OpenShortUrl(ShortUrlEntry item, bool forceBackground)
    {
        if (item.IsSeparator || string.IsNullOrWhiteSpace(item.Url)) return;
        if (SettingsManager.Current.ShortUrlAutoTrackUsage) ShortUrlManager.RecordOpened(item.Id);
        if (!forceBackground && SettingsManager.Current.ShortUrlOpenExistingTabWhenPossible && TryActivateExistingTab(item.Url)) return;
        if (forceBackground || item.OpenMode == ShortUrlOpenMode.BackgroundTab)
        {
            _ = CreateTabAsync(item.Url, _isIncognitoWindow, false);
            return;
        }
        if (item.OpenMode == ShortUrlOpenMode.CurrentTab && CurrentTab is not null)
        {
            NavigateCurrentTab(item.Url);
            return;
        }
        _ = CreateTabAsync(item.Url, _isIncognitoWindow, true);
    }

    /// <summary>
    /// A fresh menu is built per right-click and shown at the owner's right edge. Group and
    /// workspace items appear only when those values are set; the favorite and show/hide items
    /// invert the flags as they were when the menu was built.
    /// </summary>
    private void ShowShortUrlContextMenu(ShortUrlEntry item, Control owner)
    {
        var menu = new ContextMenuStrip();
        menu.Items.Add("Mở tab mới", null, (_, _) => _ = CreateTabAsync(item.Url, _isIncognitoWindow, true));
        menu.Items.Add("Mở tab nền", null, (_, _) => _ = CreateTabAsync(item.Url, _isIncognitoWindow, false));
        menu.Items.Add("Mở trong tab hiện tại", null, (_, _) => NavigateCurrentTab(item.Url));
        if (!string.IsNullOrWhiteSpace(item.Group))
            menu.Items.Add("Mở cả nhóm trong nền", null, (_, _) => OpenShortUrlGroup(item.Group!));
        if (!string.IsNullOrWhiteSpace(item.Workspace))
            menu.Items.Add("Mở Workspace: " + item.Workspace, null, (_, _) => OpenLinkedShortUrlWorkspace(item.Workspace!));
        menu.Items.Add(new ToolStripSeparator());
        menu.Items.Add(item.IsFavorite ? "☆ Bỏ Favorite" : "★ Favorite", null, (_, _) => ShortUrlManager.SetFavorite(new[] { item.Id }, !item.IsFavorite));
        menu.Items.Add(item.Enabled ? "Ẩn shortcut" : "Hiện shortcut", null, (_, _) => ShortUrlManager.SetEnabled(new[] { item.Id }, !item.Enabled));
        menu.Items.Add("Sửa...", null, (_, _) => EditShortUrl(item));
        menu.Items.Add("Nhân bản", null, (_, _) => ShortUrlManager.Duplicate(item.Id));
        menu.Items.Add(new ToolStripSeparator());
        menu.Items.Add("Di chuyển lên", null, (_, _) => ShortUrlManager.Move(item.Id, -1));
        menu.Items.Add("Di chuyển xuống", null, (_, _) => ShortUrlManager.Move(item.Id, 1));
        menu.Items.Add("Đưa lên đầu", null, (_, _) => ShortUrlManager.MoveToTop(item.Id));
        menu.Items.Add("Đưa xuống cuối", null, (_, _) => ShortUrlManager.MoveToBottom(item.Id));
        menu.Items.Add("Sao chép URL", null, (_, _) => { try { Clipboard.SetText(item.Url); } catch { } });
        menu.Items.Add("Xóa", null, (_, _) => DeleteShortUrl(item));
        menu.Show(owner, new Point(owner.Width, 0));
    }
}
