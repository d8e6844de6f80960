/*
 * Connects each tab's WebView2 instance to the browser window by subscribing handlers for
 * requests, responses, navigation, titles, popups, downloads, context menus and developer-protocol
 * events. WireWebViewEvents is the entry point and must run after the tab's CoreWebView2 is
 * initialized; it delegates to the helper methods further down. Every handler reads
 * SettingsManager.Current when it fires, so most toggles take effect on the next event without
 * rewiring. The exception is console capture, whose settings are checked only once at wiring time.
 * Per-tab state (BlockedCount, DetectedMedia, NavigationStartedAt) is reset when a navigation
 * starts and updated by the request and response handlers. Status-bar labels are touched only when
 * the event's tab is CurrentTab.
 */
using System.Text;
using System.Text.Json;
using BrowserPro.Core;
using BrowserPro.Models;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace BrowserPro.UI;

public partial class MainForm : Form
{
    private void WireWebViewEvents(BrowserTab tab)
    {
        var webView = tab.WebView;
        // core is dereferenced outside any try block below, so a tab whose CoreWebView2 is still
        // null makes this method throw before NavigationStarting is subscribed.
        var core = webView.CoreWebView2;

        // The console and exception receivers are attached before the request filters; that method
        // returns early when either capture setting is off.
        WireDeveloperProtocolEvents(tab, core);

        try
        {
            // WebResourceRequested is raised only for URIs matching a registered filter, so this
            // wildcard over all contexts is what makes the shield, header and media logic below
            // see every request.
            core.AddWebResourceRequestedFilter("*", CoreWebView2WebResourceContext.All);
            core.WebResourceRequested += (s, e) =>
            {
                // V2.0.0950: DevTools Network capture (Request).
                if (SettingsManager.Current.DeveloperCaptureNetwork)
                {
                    // Capture runs before any blocking decision, so requests that are later
                    // answered with 403 still appear in the network log.
                    try
                    {
                        DebugCaptureManager.Add(tab, DebugEventKind.Network, e.ResourceContext.ToString(), e.Request.Uri, e.Request.Method);
                    }
                    catch { }
                }

                // V2.0.0960: request headers DNT / GPC.
                try
                {
                    // Headers are added before the blocking checks, so they are set on every
                    // request, including ones that end up blocked.
                    if (SettingsManager.Current.SendDoNotTrackHeader) e.Request.Headers.SetHeader("DNT", "1");
                    if (SettingsManager.Current.GlobalPrivacyControlEnabled) e.Request.Headers.SetHeader("Sec-GPC", "1");
                }
                catch { }

                // Optional Image blocking
                if (SettingsManager.Current.BlockImages && e.ResourceContext == CoreWebView2WebResourceContext.Image)
                {
                    // Setting e.Response answers the request locally with an empty 403 body, so
                    // nothing goes to the network. The return below skips media detection and ad
                    // blocking for images.
                    e.Response = core.Environment.CreateWebResourceResponse(null, 403, "Blocked (image)", "");
                    tab.BlockedCount++;
                    DebugCaptureManager.Add(tab, DebugEventKind.Shield, "Blocked image", e.Request.Uri, e.Request.Method, 403);
                    // V2.1.0090-tab: Privacy stats.
                    if (SettingsManager.Current.PrivacyStatsEnabled)
                        PrivacyStatsManager.Record(tab.WebView.Source?.ToString(), "image");
                    // The shield counter still increments for background tabs; only the label
                    // refresh is limited to the visible tab.
                    if (tab == CurrentTab) shieldStatusLabel.Text = $"🛡 {tab.BlockedCount}";
                    return;
                }

                // V2.0.0800: optional media detection.
                if (SettingsManager.Current.MediaDetectorEnabled)
                {
                    var found = MediaDetector.TryDetect(e, tab.WebView.Source?.ToString());
                    if (found != null)
                    {
                        // Each clause passes unless its kind matches a disabled setting. For
                        // example, an Hls hit with DetectHlsStreams off fails the first clause and
                        // is dropped, while kinds other than Hls, Dash and Audio always pass.
                        bool enabledForKind =
                            (found.Kind != DetectedMediaKind.Hls || SettingsManager.Current.DetectHlsStreams) &&
                            (found.Kind != DetectedMediaKind.Dash || SettingsManager.Current.DetectDashStreams) &&
                            (found.Kind != DetectedMediaKind.Audio || SettingsManager.Current.DetectAudioStreams);

                        if (enabledForKind)
                        {
                            // The list is capped per tab by MaxDetectedMediaPerTab, and
                            // AddOrRefresh receives an existing entry or a new one.
                            MediaDetector.AddOrRefresh(tab.DetectedMedia, found, SettingsManager.Current.MaxDetectedMediaPerTab);
                            DebugCaptureManager.Add(tab, DebugEventKind.Media, found.Kind.ToString(), found.Url, null, null, found.ContentType ?? "");
                            if (tab == CurrentTab && SettingsManager.Current.AutoShowMediaButtonWhenDetected)
                            {
                                // The button update is queued on the form's message loop rather
                                // than run inside the request handler.
                                try { BeginInvoke(UpdateMediaButtonState); } catch { }
                            }
                        }
                    }
                }

                // Ad blocking (documents, stylesheets and fonts are never blocked).
                bool adBlockActive = SettingsManager.Current.AdBlockEnabled;
                // A per-host override can switch ad blocking on or off against the global setting.
                // The host comes from the tab's page URL, not from the request's URL.
                try
                {
                    var siteFromTab = tab.WebView.Source;
                    if (siteFromTab != null)
                    {
                        var site = SiteSettingsManager.GetOrDefault(siteFromTab.Host);
                        if (site.AdBlockOverride.HasValue) adBlockActive = site.AdBlockOverride.Value;
                    }
                }
                catch { }

                // Documents, stylesheets and fonts are never sent to the ad-block rules, whatever
                // the site setting.
                bool isPrimaryAppOrDataResource =
                    e.ResourceContext == CoreWebView2WebResourceContext.Document ||
                    e.ResourceContext == CoreWebView2WebResourceContext.Stylesheet ||
                    e.ResourceContext == CoreWebView2WebResourceContext.Font;
                if (adBlockActive && !isPrimaryAppOrDataResource)
                {
                    // Matching is done against the request URL together with the page URL, so
                    // rules can depend on the first-party site.
                    if (AdBlocker.ShouldBlock(e.Request.Uri, tab.WebView.Source?.ToString()))
                    {
                        e.Response = core.Environment.CreateWebResourceResponse(
                            null, 403, "Blocked by BrowserPro Shield V2", "");
                        tab.BlockedCount++;
                        DebugCaptureManager.Add(tab, DebugEventKind.Shield, "Blocked by Shield V2", e.Request.Uri, e.Request.Method, 403);
                        if (SettingsManager.Current.PrivacyStatsEnabled)
                            PrivacyStatsManager.Record(tab.WebView.Source?.ToString(), "ad");
                        if (tab == CurrentTab)
                            shieldStatusLabel.Text = $"🛡 {tab.BlockedCount}";
                    }
                }
            };
        }
        catch { }

        // V2.0.0950: Network Response capture (Content-Type).
        try
        {
            // Response events are handled separately from request events: the Content-Type header
            // only exists here, and media detection is repeated using it.
            core.WebResourceResponseReceived += (s, e) =>
            {
                if (SettingsManager.Current.DeveloperCaptureResponses)
                {
                    try
                    {
                        int status = e.Response.StatusCode;
                        string contentType = "";
                        // Content-Type falls back to an empty string when the header is missing or
                        // reading it throws, so the log entry is still written.
                        try { contentType = e.Response.Headers.GetHeader("Content-Type") ?? ""; } catch { }
                        DebugCaptureManager.Add(tab, DebugEventKind.Network, "Response " + contentType, e.Request.Uri, e.Request.Method, status);
                    }
                    catch { }
                }

                // Response capture above runs even when media detection is off; only the detection
                // part stops here.
                if (!SettingsManager.Current.MediaDetectorEnabled) return;
                try
                {
                    string contentType = "";
                    try { contentType = e.Response.Headers.GetHeader("Content-Type") ?? ""; } catch { }
                    var found = MediaDetector.TryDetectResponse(e.Request.Uri, contentType, tab.WebView.Source?.ToString());
                    if (found == null) return;

                    // These three early returns apply the same per-kind filter as the request
                    // handler.
                    if (found.Kind == DetectedMediaKind.Hls && !SettingsManager.Current.DetectHlsStreams) return;
                    if (found.Kind == DetectedMediaKind.Dash && !SettingsManager.Current.DetectDashStreams) return;
                    if (found.Kind == DetectedMediaKind.Audio && !SettingsManager.Current.DetectAudioStreams) return;

                    // A stream found on both the request and the response goes through
                    // AddOrRefresh twice, and the list is still bounded by the same per-tab cap.
                    MediaDetector.AddOrRefresh(tab.DetectedMedia, found, SettingsManager.Current.MaxDetectedMediaPerTab);
                    DebugCaptureManager.Add(tab, DebugEventKind.Media, "Response " + found.Kind.ToString(), found.Url, null, null, found.ContentType ?? "");
                    if (tab == CurrentTab && SettingsManager.Current.AutoShowMediaButtonWhenDetected)
                        BeginInvoke(UpdateMediaButtonState);
                }
                catch { }
            };
        }
        catch { }

        try
        {
            core.PermissionRequested += (s, e) =>
            {
                HandlePermissionRequested(e);
            };
        }
        catch { }

        try
        {
            core.ProcessFailed += (s, e) =>
            {
                // The failure kind is wrapped in a synthetic exception so ErrorLogger gets an
                // exception object even though no exception was thrown.
                ErrorLogger.Log($"WebView2 process failed ({e.ProcessFailedKind})", new Exception(e.ProcessFailedKind.ToString()));
                DebugCaptureManager.Add(tab, DebugEventKind.Process, "WebView2 process failed", null, null, null, e.ProcessFailedKind.ToString());
                if (tab == CurrentTab)
                    statusLabel.Text = "⚠ Trang gặp sự cố — thử tải lại (F5).";
            };
        }
        catch { }

        // The heavy logic lives in HandleNavigationStarting, which can cancel or redirect the
        // navigation.
        core.NavigationStarting += (s, e) =>
        {
            HandleNavigationStarting(tab, core, e);
        };

        core.NavigationCompleted += (s, e) =>
        {
            // The loading state is cleared for both successful and failed navigations.
            SetTabLoading(tab, false);
            // On success a status of 200 is recorded without reading the real HTTP status. On
            // failure the status is null and the WebErrorStatus name is stored as detail.
            DebugCaptureManager.Add(tab, DebugEventKind.Navigation, e.IsSuccess ? "Navigation completed" : "Navigation failed", webView.Source?.ToString(), null, e.IsSuccess ? 200 : null, e.IsSuccess ? "Success" : e.WebErrorStatus.ToString());
            // Incognito tabs and failed loads are never written to history.
            if (!tab.IsIncognito && e.IsSuccess)
            {
                HistoryManager.AddVisit(webView.Source?.ToString() ?? "", core.DocumentTitle);
            }
            if (tab == CurrentTab)
            {
                UpdateNavButtonsState();
                UpdateStarButtonState();
                shieldStatusLabel.Text = $"🛡 {tab.BlockedCount}";
                UpdateMediaButtonState();
                UpdateShortUrlActiveState();

                // V2.3.0120: concrete load time on tab status.
                if (e.IsSuccess && tab.NavigationStartedAt.HasValue)
                {
                    // NavigationStartedAt is set in HandleNavigationStarting. For a start 1.25
                    // seconds earlier this gives 1250; the int cast drops fractional milliseconds.
                    int ms = (int)(DateTime.Now - tab.NavigationStartedAt.Value).TotalMilliseconds;
                    statusLabel.Text = $"Xong ({ms} ms)";
                }
            }

            // V2.0.0900 i18n + v2.0.0870 + V2.0.0910: favicon + site zoom/CSS.
            UpdateFaviconAsync(tab);
            // Favicon, zoom and CSS are refreshed for every tab after each completed navigation,
            // not only for the current tab.
            ApplySiteZoomAndCss(tab);
        };

        core.DocumentTitleChanged += (s, e) =>
        {
            // A blank or whitespace title is replaced by a fixed default label for the tab header.
            // The window title below still receives the raw DocumentTitle.
            var raw = string.IsNullOrWhiteSpace(core.DocumentTitle) ? "Trang mới" : core.DocumentTitle;
            // The header gets the shorter limit (22) and the tooltip a longer one (80), followed
            // by the page URL on a second line.
            tab.Page.Text = Truncate(raw, 22);
            tab.Page.ToolTipText = Truncate(raw, 80) + "\n" + webView.Source?.ToString();
            if (tab == CurrentTab)
                Text = BuildWindowTitle(core.DocumentTitle);
            // The tab strip is invalidated so its custom drawing repaints with the new text.
            tabControl.Invalidate();
            RefreshVerticalTabs();
        };

        core.SourceChanged += (s, e) =>
        {
            // IsNewDocument separates full document loads from same-document changes such as
            // history or fragment updates.
            DebugCaptureManager.Add(tab, DebugEventKind.Navigation, "Source changed", webView.Source?.ToString(), null, null, e.IsNewDocument ? "New document" : "Same document");
            if (tab == CurrentTab)
            {
                UpdateAddressBar(webView.Source);
                UpdateStarButtonState();
                UpdateShortUrlActiveState();
            }
            RefreshVerticalTabs();
        };

        core.NewWindowRequested += (s, e) =>
        {
            // Handled is set before the popup check, so WebView2 never opens its own window; a
            // popup either becomes a new tab or is dropped.
            e.Handled = true;
            if (SettingsManager.Current.BlockPopups)
            {
                statusLabel.Text = "Đã chặn 1 cửa sổ bật lên";
                return;
            }
            // The new tab inherits the opener's incognito mode and is selected.
            CreateTabAsync(e.Uri, tab.IsIncognito, selectTab: true);
        };

        // V2.0.0460: Audio indicator — repaint the tab the moment audio starts/stops.
        try
        {
            // The audio state is drawn by the tab strip's painting, so a redraw is all that is
            // needed here.
            core.IsDocumentPlayingAudioChanged += (s, e) => tabControl.Invalidate();
        }
        catch { }

        core.DownloadStarting += (s, e) =>
        {
            HandleDownloadStarting(e);
        };

        // V1.0002.0050: Context Menu custom.
        try
        {
            core.ContextMenuRequested += (s, e) =>
            {
                BuildCustomContextMenuItems(tab, core, e);
            };
        }
        catch { }
    }

    // V1.0002.0050: Custom context menu (Search / Translate / Copy URL)
    private void BuildCustomContextMenuItems(BrowserTab tab, CoreWebView2 core, CoreWebView2ContextMenuRequestedEventArgs e)
    {
        // Any exception while building the menu leaves the default menu, plus whatever was already
        // inserted, in place.
        try
        {
            var env = core.Environment;
            var items = e.MenuItems;

            // With a non-blank selection, search, translate and a separator go at positions 0 to 2
            // ahead of the default items. Otherwise a page target gets only a copy-URL item at 0.
            if (e.ContextMenuTarget.HasSelection && !string.IsNullOrWhiteSpace(e.ContextMenuTarget.SelectionText))
            {
                var selection = e.ContextMenuTarget.SelectionText;
                var shortDisplay = Truncate(selection, 28);

                var searchItem = env.CreateContextMenuItem("🔍 Tìm kiếm \"" + shortDisplay + "\"", null, CoreWebView2ContextMenuItemKind.Command);
                searchItem.CustomItemSelected += (s2, e2) =>
                {
                    // The full selection is captured, not the truncated display text.
                    OpenInNewTab(SettingsManager.Current.GetSearchUrl(selection));
                };
                items.Insert(0, searchItem);

                var trItem = env.CreateContextMenuItem("🌐 Dịch văn bản đã chọn", null, CoreWebView2ContextMenuItemKind.Command);
                trItem.CustomItemSelected += (s2, e2) =>
                {
                    // The selection is percent-encoded into the query, with automatic source
                    // language and Vietnamese as the target.
                    OpenInNewTab("https://translate.google.com/?sl=auto&tl=vi&text=" + Uri.EscapeDataString(selection) + "&op=translate");
                };
                items.Insert(1, trItem);

                items.Insert(2, env.CreateContextMenuItem("", null, CoreWebView2ContextMenuItemKind.Separator));
            }
            else if (e.ContextMenuTarget.Kind == CoreWebView2ContextMenuTargetKind.Page)
            {
                var copyItem = env.CreateContextMenuItem("🔗 Sao chép URL trang", null, CoreWebView2ContextMenuItemKind.Command);
                copyItem.CustomItemSelected += (s2, e2) =>
                {
                    // This reads PageUri from the captured event args when the item is clicked.
                    TrySetClipboardText(e.ContextMenuTarget.PageUri);
                };
                items.Insert(0, copyItem);
            }

            // V2.0.0940: Explicit View Source Pro entry for normal web pages.
            var viewSourceItem = env.CreateContextMenuItem("</> View Source Pro", null, CoreWebView2ContextMenuItemKind.Command);
            viewSourceItem.CustomItemSelected += (s2, e2) =>
            {
                // The form is opened through BeginInvoke so it is created on the UI thread after
                // the menu callback returns.
                try { BeginInvoke(() => new ViewSourceProForm(tab, OpenInNewTab).Show(this)); } catch { }
            };
            // Math.Min keeps the index within 0..Count, because List.Insert throws past Count.
            // After the selection items it lands at 3, right after the separator.
            items.Insert(Math.Min(3, items.Count), viewSourceItem);

            // V2.0.0950: Developer Center action.
            var devItem = env.CreateContextMenuItem("🐞 Developer Center", null, CoreWebView2ContextMenuItemKind.Command);
            devItem.CustomItemSelected += (s2, e2) =>
            {
                try { BeginInvoke(() => new DeveloperCenterForm(tab, OpenInNewTab).Show(this)); } catch { }
            };
            // This goes one slot after View Source Pro, clamped the same way.
            items.Insert(Math.Min(4, items.Count), devItem);

            // V1.0002.0060: Extension Context menus API (action contextMenus).
            if (SettingsManager.Current.ExtensionsEnabled && SettingsManager.Current.AllowExtensionContextMenusApi)
            {
                // These three flags select which registered extension entries apply to this
                // right-click target.
                bool selectedText = e.ContextMenuTarget.HasSelection;
                bool link = !string.IsNullOrWhiteSpace(e.ContextMenuTarget.LinkUri);
                bool source = !string.IsNullOrWhiteSpace(e.ContextMenuTarget.SourceUri);
                var extEntries = ExtensionContextMenuRegistry.GetFor(selectedText, link, source);
                if (extEntries.Count > 0)
                {
                    // The separator is appended once, before any entry is checked for an installed
                    // and enabled extension.
                    items.Insert(items.Count, env.CreateContextMenuItem("", null, CoreWebView2ContextMenuItemKind.Separator));
                    foreach (var entry in extEntries)
                    {
                        var installed = ExtensionManager.Find(entry.ExtensionId);
                        // Entries whose extension is missing or disabled are skipped.
                        if (installed == null || !installed.Enabled) continue;
                        var item = env.CreateContextMenuItem("🧩 " + entry.Title, null, CoreWebView2ContextMenuItemKind.Command);
                        item.CustomItemSelected += (s2, e2) =>
                        {
                            ExtensionManager.Log(entry.ExtensionId, "Context menu clicked: " + entry.Id + " @ " + core.Source);
                            try
                            {
                                // The page receives a JSON message with a marker property, the
                                // entry's ids, and the selection, link and source captured from
                                // this right-click.
                                core.PostWebMessageAsJson(JsonSerializer.Serialize(new
                                {
                                    browserProExtensionContextMenu = true,
                                    extensionId = entry.ExtensionId,
                                    menuItemId = entry.Id,
                                    pageUrl = core.Source,
                                    selectionText = e.ContextMenuTarget.SelectionText,
                                    linkUrl = e.ContextMenuTarget.LinkUri,
                                    sourceUrl = e.ContextMenuTarget.SourceUri
                                }));
                            }
                            catch { }
                        };
                        items.Insert(items.Count, item);
                    }
                }
            }

            // V1.0003.0170: Screenshot
            var screenshotItem = env.CreateContextMenuItem("📷 Chụp ảnh trang hiện tại...", null, CoreWebView2ContextMenuItemKind.Command);
            screenshotItem.CustomItemSelected += (s2, e2) =>
            {
                // The task is discarded, so the menu returns at once and the capture completes on
                // its own.
                _ = CaptureScreenshotAsync(tab);
            };
            items.Insert(items.Count, screenshotItem);
        }
        catch { }
    }

    /// <summary>
    /// Copies text to the clipboard and reports success on the status bar.
    /// </summary>
    private void TrySetClipboardText(string? text)
    {
        // WinForms Clipboard.SetText rejects null or empty text, so this returns early and leaves
        // the status text unchanged.
        if (string.IsNullOrEmpty(text)) return;
        try
        {
            Clipboard.SetText(text);
            statusLabel.Text = "Đã sao chép URL.";
        }
        catch { }
    }

    // V1.0002.0140: browserpro://history / downloads / bookmarks / reopen / newtab-settings / shorturls
    private void HandleBrowserProAction(string uri)
    {
        var action = uri.Substring("browserpro://".Length).Trim('/').ToLowerInvariant();
        // An action with no matching case does nothing, and the caller has already cancelled the
        // navigation.
        switch (action)
        {
            case "history":
                new HistoryForm(this).Show(this);
                break;
            case "downloads":
                new DownloadsForm(this).Show(this);
                break;
            case "bookmarks":
                new BookmarksForm(this).Show(this);
                break;
            case "reopen":
                ReopenClosedTab();
                break;
            case "newtab-settings":
                OpenNewTabProSettings();
                break;
            case "shorturls":
                OpenShortUrlSettings();
                break;
        }
    }

    /// <summary>
    /// Forwards page console output and uncaught script exceptions from the DevTools protocol into
    /// DebugCaptureManager.
    /// </summary>
    private void WireDeveloperProtocolEvents(BrowserTab tab, CoreWebView2 core)
    {
        // Both flags are read only once, when the tab is wired; changing them later does not
        // attach or detach receivers on existing tabs.
        if (!SettingsManager.Current.DeveloperCaptureEnabled || !SettingsManager.Current.DeveloperCaptureConsole) return;
        try
        {
            // The Runtime domain must be enabled before the DevTools protocol emits
            // consoleAPICalled and exceptionThrown events.
            core.CallDevToolsProtocolMethodAsync("Runtime.enable", "{}");
            core.GetDevToolsProtocolEventReceiver("Runtime.consoleAPICalled").DevToolsProtocolEventReceived += (_, e) =>
            {
                try
                {
                    using var doc = JsonDocument.Parse(e.ParameterObjectAsJson);
                    var root = doc.RootElement;
                    // type is the console method name, such as log or error, and defaults to
                    // "console" when absent.
                    var kind = root.TryGetProperty("type", out var t) ? (t.GetString() ?? "console") : "console";
                    var args = new List<string>();
                    if (root.TryGetProperty("args", out var arr) && arr.ValueKind == JsonValueKind.Array)
                    {
                        foreach (var a in arr.EnumerateArray())
                        {
                            // Primitive values use value, objects use their description, and
                            // anything else uses its type in brackets. For example,
                            // console.log("a", 5, undefined) gives "a 5 [undefined]".
                            if (a.TryGetProperty("value", out var v)) args.Add(v.ToString());
                            else if (a.TryGetProperty("description", out var d)) args.Add(d.GetString() ?? "");
                            else if (a.TryGetProperty("type", out var ty)) args.Add("[" + (ty.GetString() ?? "value") + "]");
                        }
                    }
                    string url = "";
                    // The source URL comes from the first call frame, and it stays empty when
                    // there is no stack trace.
                    if (root.TryGetProperty("stackTrace", out var st) &&
                        st.TryGetProperty("callFrames", out var cf) && cf.ValueKind == JsonValueKind.Array && cf.GetArrayLength() > 0)
                    {
                        var frame0 = cf[0];
                        if (frame0.TryGetProperty("url", out var u)) url = u.GetString() ?? "";
                    }
                    DebugCaptureManager.Add(tab, DebugEventKind.Console, kind, url, null, null, string.Join(" ", args));
                }
                catch { }
            };

            core.GetDevToolsProtocolEventReceiver("Runtime.exceptionThrown").DevToolsProtocolEventReceived += (_, e) =>
            {
                try
                {
                    using var doc = JsonDocument.Parse(e.ParameterObjectAsJson);
                    var root = doc.RootElement;
                    string msg = "JavaScript exception";
                    string url = "";
                    // Events without exceptionDetails are not recorded. The raw details JSON is
                    // kept as the entry's detail.
                    if (root.TryGetProperty("exceptionDetails", out var details))
                    {
                        if (details.TryGetProperty("text", out var text)) msg = text.GetString() ?? msg;
                        if (details.TryGetProperty("url", out var u)) url = u.GetString() ?? "";
                        DebugCaptureManager.Add(tab, DebugEventKind.JavaScriptError, msg, url, null, null, details.GetRawText());
                    }
                }
                catch { }
            };
        }
        catch { }
    }

    /// <summary>
    /// Runs for every navigation of the tab and applies these steps in order: internal actions,
    /// threat check, HTTPS upgrade, incognito redirect, per-site settings, then state reset. Each
    /// earlier step that cancels returns, so a cancelled navigation leaves the counters and loading
    /// state untouched.
    /// </summary>
    private void HandleNavigationStarting(BrowserTab tab, CoreWebView2 core, CoreWebView2NavigationStartingEventArgs e)
    {
        var uri0 = e.Uri;
        // The method is always logged as GET, whatever request starts the navigation.
        DebugCaptureManager.Add(tab, DebugEventKind.Navigation, "Navigation starting", uri0, "GET");

        // V1.0002.0140: browserpro:// protocol handler.
        if (uri0.StartsWith("browserpro://", StringComparison.OrdinalIgnoreCase))
        {
            // URIs with the custom scheme never reach the network; the action is dispatched
            // locally instead.
            e.Cancel = true;
            HandleBrowserProAction(uri0);
            return;
        }

        // V2.0.0870: Safe Browsing deny navigation.
        if (SettingsManager.Current.SafeBrowsingEnabled && SafeBrowsing.IsDangerous(uri0))
        {
            e.Cancel = true;
            // The navigation is replaced in the same tab by an HTML warning page.
            core.NavigateToString(SafeBrowsing.BuildWarningPageHtml(uri0));
            return;
        }

        // Only the two exact loopback prefixes are exempt; every other plain-http URI is upgraded.
        if (SettingsManager.Current.HttpsOnlyMode &&
            uri0.StartsWith("http://", StringComparison.OrdinalIgnoreCase) &&
            !uri0.StartsWith("http://localhost", StringComparison.OrdinalIgnoreCase) &&
            !uri0.StartsWith("http://127.0.0.1", StringComparison.OrdinalIgnoreCase))
        {
            e.Cancel = true;
            core.Navigate("https://" + uri0.Substring("http://".Length));
            return;
        }

        // V1.0003.0100: always incognito.
        try
        {
            // This is skipped for tabs that are already incognito, so the new incognito tab loads
            // the URI normally instead of being redirected again. The original tab stays on its
            // current page.
            if (!tab.IsIncognito && Uri.TryCreate(uri0, UriKind.Absolute, out var u) &&
                SiteSettingsManager.GetOrDefault(u.Host).AlwaysIncognito)
            {
                e.Cancel = true;
                CreateTabAsync(uri0, incognito: true, selectTab: true);
                return;
            }
        }
        catch { }

        // V1.0002.0120: per-site JS + User-Agent
        try
        {
            // Relative or malformed URIs fail TryCreate and keep the tab's current script and
            // user-agent settings.
            if (Uri.TryCreate(uri0, UriKind.Absolute, out var u))
            {
                var siteConfig = SiteSettingsManager.GetOrDefault(u.Host);
                // Scripting is reassigned on every parsed navigation, so leaving a site with
                // JavaScript disabled turns it back on for the next site.
                core.Settings.IsScriptEnabled = siteConfig.JavaScriptEnabled;
                // A site's custom user agent wins over the global override, and UserAgent is
                // assigned only when the chosen value is non-blank.
                var ua = !string.IsNullOrWhiteSpace(siteConfig.CustomUserAgent) ? siteConfig.CustomUserAgent : SettingsManager.Current.UserAgentOverride;
                if (!string.IsNullOrWhiteSpace(ua)) core.Settings.UserAgent = ua;
            }
        }
        catch { }

        // The blocked count and media list are reset here, before the new page's requests arrive,
        // so counts and detections apply to the current page only.
        tab.BlockedCount = 0;
        tab.DetectedMedia.Clear();
        // This timestamp is read by NavigationCompleted to show the load time.
        tab.NavigationStartedAt = DateTime.Now;
        if (tab == CurrentTab) UpdateMediaButtonState();
        SetTabLoading(tab, true);
        if (tab == CurrentTab)
        {
            UpdateAddressBar(e.Uri);
            shieldStatusLabel.Text = "🛡 0";
        }
    }
}
