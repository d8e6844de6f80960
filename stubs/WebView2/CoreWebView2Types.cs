// Stand-in for the WebView2 control: the event arguments, enums and small objects that the
// program uses, filled from the DevTools protocol by CoreWebView2.
using System.Net.Http;
using System.Text;
using System.Text.Json;

namespace Microsoft.Web.WebView2.Core;

public enum CoreWebView2WebResourceContext { All, Document, Stylesheet, Image, Media, Font, Script, XmlHttpRequest, Fetch, TextTrack, EventSource, Websocket, Manifest, SignedExchange, Ping, CspViolationReport, Other }
public enum CoreWebView2PermissionState { Default, Allow, Deny }
public enum CoreWebView2PermissionKind { UnknownPermission, Microphone, Camera, Geolocation, Notifications, OtherSensors, ClipboardRead }
[Flags]
public enum CoreWebView2BrowsingDataKinds { FileSystems = 1, IndexedDb = 2, LocalStorage = 4, WebSql = 8, CacheStorage = 16, AllDomStorage = 32, Cookies = 64, AllSite = 128, DiskCache = 256, DownloadHistory = 512, GeneralAutofill = 1024, PasswordAutosave = 2048, BrowsingHistory = 4096, Settings = 8192, AllProfile = 16384, ServiceWorkers = 32768 }
public enum CoreWebView2DownloadState { InProgress, Interrupted, Completed }
public enum CoreWebView2ContextMenuItemKind { Command, CheckBox, Radio, Separator, Submenu }
public enum CoreWebView2ContextMenuTargetKind { Page, Image, SelectedText, Audio, Video }
public enum CoreWebView2CapturePreviewImageFormat { Png, Jpeg }
public enum CoreWebView2ProcessFailedKind { BrowserProcessExited, RenderProcessExited, RenderProcessUnresponsive }
public enum CoreWebView2ProcessKind { Browser, Renderer, Utility, Gpu }
/// <summary>
/// This enum lacks several of WebView2's statuses, such as CertificateExpired. Casting numbers
/// between the two enums therefore gives other members.
/// </summary>
public enum CoreWebView2WebErrorStatus { Unknown, CertificateCommonNameIsIncorrect, ConnectionAborted, ConnectionReset, Disconnected, CannotConnect, HostNameNotResolved, OperationCanceled, Timeout, ServerUnreachable, ConnectionRefused }

/// <summary>
/// One class serves both requests and responses in this stub, where WebView2 has separate
/// CoreWebView2HttpRequestHeaders and CoreWebView2HttpResponseHeaders.
/// </summary>
public class CoreWebView2HttpHeaders
{
    internal readonly Dictionary<string, string> Values = new(StringComparer.OrdinalIgnoreCase);
    internal bool Changed;
    internal CoreWebView2HttpHeaders(JsonElement headers = default)
    {
        if (headers.ValueKind == JsonValueKind.Object)
            foreach (var h in headers.EnumerateObject()) Values[h.Name] = h.Value.ToString();
    }
    public string? GetHeader(string name) => Values.TryGetValue(name, out var v) ? v : null;
    public bool Contains(string name) => Values.ContainsKey(name);
    public void SetHeader(string name, string value) { Values[name] = value; Changed = true; }
    public void RemoveHeader(string name) { Changed |= Values.Remove(name); }
}

public class CoreWebView2WebResourceRequest
{
    internal CoreWebView2WebResourceRequest(string uri, string method, CoreWebView2HttpHeaders headers) { Uri = uri; Method = method; Headers = headers; }
    public string Uri { get; set; }
    public string Method { get; set; }
    public CoreWebView2HttpHeaders Headers { get; }
}

public class CoreWebView2WebResourceResponse
{
    internal CoreWebView2WebResourceResponse(Stream? content, int statusCode, string reasonPhrase, string headers)
    {
        Content = content; StatusCode = statusCode; ReasonPhrase = reasonPhrase; Headers = new CoreWebView2HttpHeaders();
        foreach (var line in (headers ?? "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
        {
            int colon = line.IndexOf(':');
            if (colon > 0) Headers.Values[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
        }
    }
    public Stream? Content { get; set; }
    public int StatusCode { get; set; }
    public string ReasonPhrase { get; set; }
    public CoreWebView2HttpHeaders Headers { get; }
}

public class CoreWebView2WebResourceResponseView
{
    internal CoreWebView2WebResourceResponseView(int statusCode, string reasonPhrase, CoreWebView2HttpHeaders headers) { StatusCode = statusCode; ReasonPhrase = reasonPhrase; Headers = headers; }
    public int StatusCode { get; }
    public string ReasonPhrase { get; }
    public CoreWebView2HttpHeaders Headers { get; }
}

public class CoreWebView2WebResourceRequestedEventArgs : EventArgs
{
    internal CoreWebView2WebResourceRequestedEventArgs(CoreWebView2WebResourceRequest request, CoreWebView2WebResourceContext context) { Request = request; ResourceContext = context; }
    public CoreWebView2WebResourceRequest Request { get; }
    public CoreWebView2WebResourceContext ResourceContext { get; }
    public CoreWebView2WebResourceResponse? Response { get; set; }
}

public class CoreWebView2WebResourceResponseReceivedEventArgs : EventArgs
{
    internal CoreWebView2WebResourceResponseReceivedEventArgs(CoreWebView2WebResourceRequest request, CoreWebView2WebResourceResponseView response) { Request = request; Response = response; }
    public CoreWebView2WebResourceRequest Request { get; }
    public CoreWebView2WebResourceResponseView Response { get; }
}

public class CoreWebView2NavigationStartingEventArgs : EventArgs
{
    internal CoreWebView2NavigationStartingEventArgs(string uri, bool isUserInitiated, bool isRedirected, CoreWebView2HttpHeaders headers) { Uri = uri; IsUserInitiated = isUserInitiated; IsRedirected = isRedirected; RequestHeaders = headers; }
    public string Uri { get; }
    public bool IsUserInitiated { get; }
    public bool IsRedirected { get; }
    public CoreWebView2HttpHeaders RequestHeaders { get; }
    public bool Cancel { get; set; }
    public ulong NavigationId { get; internal set; }
}

public class CoreWebView2NavigationCompletedEventArgs : EventArgs
{
    internal CoreWebView2NavigationCompletedEventArgs(bool isSuccess, CoreWebView2WebErrorStatus status, int httpStatusCode) { IsSuccess = isSuccess; WebErrorStatus = status; HttpStatusCode = httpStatusCode; }
    public bool IsSuccess { get; }
    public CoreWebView2WebErrorStatus WebErrorStatus { get; }
    public int HttpStatusCode { get; }
}

public class CoreWebView2SourceChangedEventArgs : EventArgs
{
    internal CoreWebView2SourceChangedEventArgs(bool isNewDocument) { IsNewDocument = isNewDocument; }
    public bool IsNewDocument { get; }
}

public class CoreWebView2NewWindowRequestedEventArgs : EventArgs
{
    internal CoreWebView2NewWindowRequestedEventArgs(string uri, bool isUserInitiated) { Uri = uri; IsUserInitiated = isUserInitiated; }
    public string Uri { get; }
    public bool IsUserInitiated { get; }
    public bool Handled { get; set; }
}

public class CoreWebView2WebMessageReceivedEventArgs : EventArgs
{
    internal CoreWebView2WebMessageReceivedEventArgs(string source, string json) { Source = source; WebMessageAsJson = json; }
    public string Source { get; }
    public string WebMessageAsJson { get; }
    public string TryGetWebMessageAsString()
    {
        using var doc = JsonDocument.Parse(WebMessageAsJson);
        if (doc.RootElement.ValueKind != JsonValueKind.String) throw new ArgumentException("Tin nhắn không phải chuỗi.");
        return doc.RootElement.GetString()!;
    }
}

public class CoreWebView2PermissionRequestedEventArgs : EventArgs
{
    internal CoreWebView2PermissionRequestedEventArgs(string uri, CoreWebView2PermissionKind kind) { Uri = uri; PermissionKind = kind; }
    public string Uri { get; }
    public CoreWebView2PermissionKind PermissionKind { get; }
    /// <summary>
    /// This is always true in this stub, whatever started the request. WebView2 reports whether a
    /// user gesture led to the request.
    /// </summary>
    public bool IsUserInitiated => true;
    public CoreWebView2PermissionState State { get; set; }
    public bool Handled { get; set; }
}

public class CoreWebView2ProcessFailedEventArgs : EventArgs
{
    internal CoreWebView2ProcessFailedEventArgs(CoreWebView2ProcessFailedKind kind) { ProcessFailedKind = kind; }
    public CoreWebView2ProcessFailedKind ProcessFailedKind { get; }
}

public class CoreWebView2DevToolsProtocolEventReceivedEventArgs : EventArgs
{
    internal CoreWebView2DevToolsProtocolEventReceivedEventArgs(string json, string? sessionId) { ParameterObjectAsJson = json; SessionId = sessionId ?? ""; }
    public string ParameterObjectAsJson { get; }
    public string SessionId { get; }
}

public class CoreWebView2DevToolsProtocolEventReceiver
{
    public event EventHandler<CoreWebView2DevToolsProtocolEventReceivedEventArgs>? DevToolsProtocolEventReceived;
    internal void Raise(object sender, CoreWebView2DevToolsProtocolEventReceivedEventArgs e) => DevToolsProtocolEventReceived?.Invoke(sender, e);
}

public class CoreWebView2ContextMenuItem
{
    internal CoreWebView2ContextMenuItem(string label, CoreWebView2ContextMenuItemKind kind) { Label = label; Kind = kind; }
    public string Label { get; }
    /// <summary>
    /// Name repeats the label in this stub. In WebView2 it is a separate, unlocalized name of the
    /// item.
    /// </summary>
    public string Name => Label;
    public CoreWebView2ContextMenuItemKind Kind { get; }
    public bool IsEnabled { get; set; } = true;
    public bool IsChecked { get; set; }
    public IList<CoreWebView2ContextMenuItem> Children { get; } = new List<CoreWebView2ContextMenuItem>();
    public event EventHandler<object>? CustomItemSelected;
    internal void Select() => CustomItemSelected?.Invoke(this, this);
}

public class CoreWebView2ContextMenuTarget
{
    public CoreWebView2ContextMenuTargetKind Kind { get; internal set; }
    public string PageUri { get; internal set; } = "";
    public string LinkUri { get; internal set; } = "";
    public string LinkText { get; internal set; } = "";
    public string SourceUri { get; internal set; } = "";
    public bool HasLinkUri => LinkUri.Length > 0;
    public bool HasSourceUri => SourceUri.Length > 0;
    public bool HasSelection => SelectionText.Length > 0;
    public string SelectionText { get; internal set; } = "";
    public bool IsEditable { get; internal set; }
}

public class CoreWebView2ContextMenuRequestedEventArgs : EventArgs
{
    internal CoreWebView2ContextMenuRequestedEventArgs(CoreWebView2ContextMenuTarget target, System.Drawing.Point location) { ContextMenuTarget = target; Location = location; }
    public IList<CoreWebView2ContextMenuItem> MenuItems { get; } = new List<CoreWebView2ContextMenuItem>();
    public CoreWebView2ContextMenuTarget ContextMenuTarget { get; }
    public System.Drawing.Point Location { get; }
    public bool Handled { get; set; }
    public int SelectedCommandId { get; set; } = -1;
}

public class CoreWebView2DownloadStartingEventArgs : EventArgs
{
    internal CoreWebView2DownloadStartingEventArgs(CoreWebView2DownloadOperation op) { DownloadOperation = op; ResultFilePath = op.ResultFilePath; }
    public CoreWebView2DownloadOperation DownloadOperation { get; }
    public string ResultFilePath { get; set; }
    public bool Cancel { get; set; }
    public bool Handled { get; set; }
}

public class CoreWebView2Cookie
{
    public string Name { get; internal set; } = "";
    public string Value { get; set; } = "";
    public string Domain { get; internal set; } = "";
    public string Path { get; internal set; } = "/";
    public DateTime Expires { get; set; }
    public bool IsHttpOnly { get; set; }
    public bool IsSecure { get; set; }
    public bool IsSession { get; internal set; }
}

public class CoreWebView2CookieManager
{
    private readonly CoreWebView2 _core;
    private Task _deleting = Task.CompletedTask;
    internal CoreWebView2CookieManager(CoreWebView2 core) { _core = core; }

    /// <summary>
    /// chromium may answer a read before a delete sent ahead of it is done; a WebView2 takes the
    /// calls in their order, so the deletes are awaited first.
    /// </summary>
    public async Task<List<CoreWebView2Cookie>> GetCookiesAsync(string uri)
    {
        try { await _deleting.ConfigureAwait(false); } catch { }
        var r = await _core.SendAsync("Network.getCookies", string.IsNullOrEmpty(uri) ? new { } : new { urls = new[] { uri } }).ConfigureAwait(false);
        var list = new List<CoreWebView2Cookie>();
        foreach (var c in r.GetProperty("cookies").EnumerateArray())
        {
            bool session = c.GetProperty("session").GetBoolean();
            list.Add(new CoreWebView2Cookie
            {
                Name = c.GetProperty("name").GetString() ?? "",
                Value = c.GetProperty("value").GetString() ?? "",
                Domain = c.GetProperty("domain").GetString() ?? "",
                Path = c.GetProperty("path").GetString() ?? "/",
                IsHttpOnly = c.GetProperty("httpOnly").GetBoolean(),
                IsSecure = c.GetProperty("secure").GetBoolean(),
                IsSession = session,
                Expires = session ? DateTime.MinValue : DateTimeOffset.FromUnixTimeMilliseconds((long)(c.GetProperty("expires").GetDouble() * 1000)).LocalDateTime,
            });
        }
        return list;
    }

    public void DeleteCookie(CoreWebView2Cookie cookie)
        => _deleting = Task.WhenAll(_deleting, _core.SendAsync("Network.deleteCookies", new { name = cookie.Name, domain = cookie.Domain, path = cookie.Path }));

    public void DeleteAllCookies() => _deleting = Task.WhenAll(_deleting, _core.SendAsync("Network.clearBrowserCookies"));
}

public class CoreWebView2Settings
{
    private readonly CoreWebView2 _core;
    private string? _userAgent;
    private bool _scripts = true;
    internal CoreWebView2Settings(CoreWebView2 core) { _core = core; }

    public string UserAgent
    {
        // Until a value is set, this stub's getter gives an empty string, where WebView2 gives the
        // browser's default user agent.
        get => _userAgent ?? "";
        set { _userAgent = value; _ = _core.SendAsync("Emulation.setUserAgentOverride", new { userAgent = value }); }
    }

    public bool IsScriptEnabled
    {
        get => _scripts;
        set { _scripts = value; _ = _core.SendAsync("Emulation.setScriptExecutionDisabled", new { value = !value }); }
    }

    /// <summary>
    /// These four are plain stored values in this stub and send nothing to chromium when set. In
    /// WebView2 each one turns the DevTools, the default context menu, the status bar or the zoom
    /// control on or off.
    /// </summary>
    public bool AreDevToolsEnabled { get; set; } = true;
    public bool AreDefaultContextMenusEnabled { get; set; } = true;
    public bool IsStatusBarEnabled { get; set; } = true;
    public bool IsZoomControlEnabled { get; set; } = true;
}

public class CoreWebView2Profile
{
    private readonly CoreWebView2 _core;
    internal CoreWebView2Profile(CoreWebView2 core) { _core = core; }

    public async Task ClearBrowsingDataAsync(CoreWebView2BrowsingDataKinds kinds)
    {
        // This stub clears only three things: all cookies, the browser cache, and the storage of
        // the current page's origin when Source is an http or https address. Other kinds do
        // nothing here, such as BrowsingHistory, DownloadHistory, GeneralAutofill and
        // PasswordAutosave, as do FileSystems, WebSql and ServiceWorkers when given on their own.
        // WebView2 clears each requested kind across the whole profile.
        if ((kinds & (CoreWebView2BrowsingDataKinds.Cookies | CoreWebView2BrowsingDataKinds.AllSite | CoreWebView2BrowsingDataKinds.AllProfile)) != 0)
            await _core.SendAsync("Network.clearBrowserCookies").ConfigureAwait(false);
        if ((kinds & (CoreWebView2BrowsingDataKinds.DiskCache | CoreWebView2BrowsingDataKinds.CacheStorage | CoreWebView2BrowsingDataKinds.AllProfile)) != 0)
            await _core.SendAsync("Network.clearBrowserCache").ConfigureAwait(false);
        if ((kinds & (CoreWebView2BrowsingDataKinds.LocalStorage | CoreWebView2BrowsingDataKinds.IndexedDb | CoreWebView2BrowsingDataKinds.AllDomStorage | CoreWebView2BrowsingDataKinds.AllSite | CoreWebView2BrowsingDataKinds.AllProfile)) != 0
            && Uri.TryCreate(_core.Source, UriKind.Absolute, out var u) && u.Scheme.StartsWith("http"))
            await _core.SendAsync("Storage.clearDataForOrigin", new { origin = u.GetLeftPart(UriPartial.Authority), storageTypes = "local_storage,indexeddb,websql,service_workers,cache_storage" }).ConfigureAwait(false);
    }
}

public class CoreWebView2ProcessInfo
{
    internal CoreWebView2ProcessInfo(int id, CoreWebView2ProcessKind kind) { ProcessId = id; Kind = kind; }
    public int ProcessId { get; }
    public CoreWebView2ProcessKind Kind { get; }
}

/// <summary>
/// A download of the page, saved by chromium under the environment's pending folder and moved to
/// ResultFilePath when done. Pause stops it; Resume fetches the address again into the same file.
/// </summary>
public class CoreWebView2DownloadOperation
{
    private static readonly Dictionary<string, CoreWebView2DownloadOperation> Active = new();
    private readonly CoreWebView2 _core;
    private readonly string _guid;
    private readonly string _pendingFile;
    private bool _paused;

    internal CoreWebView2DownloadOperation(CoreWebView2 core, string guid, string uri, string resultFilePath, string pendingFile)
    {
        _core = core; _guid = guid; Uri = uri; ResultFilePath = resultFilePath; _pendingFile = pendingFile;
        lock (Active) Active[guid] = this;
    }

    public string Uri { get; }
    public string ResultFilePath { get; internal set; }
    public long BytesReceived { get; private set; }
    public ulong? TotalBytesToReceive { get; private set; }
    public CoreWebView2DownloadState State { get; private set; } = CoreWebView2DownloadState.InProgress;
    public bool CanResume => State == CoreWebView2DownloadState.Interrupted && _paused;
    public event EventHandler<object>? BytesReceivedChanged;
    public event EventHandler<object>? StateChanged;

    internal static void OnProgress(JsonElement p)
    {
        CoreWebView2DownloadOperation? op;
        lock (Active) Active.TryGetValue(p.GetProperty("guid").GetString()!, out op);
        op?._core.Post(() => op.Apply(p));
    }

    private void Apply(JsonElement p)
    {
        if (_paused) return;
        double total = p.GetProperty("totalBytes").GetDouble();
        if (total > 0) TotalBytesToReceive = (ulong)total;
        long received = (long)p.GetProperty("receivedBytes").GetDouble();
        if (received != BytesReceived) { BytesReceived = received; BytesReceivedChanged?.Invoke(this, this); }
        switch (p.GetProperty("state").GetString())
        {
            case "completed":
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(ResultFilePath))!);
                    if (File.Exists(ResultFilePath)) File.Delete(ResultFilePath);
                    File.Move(_pendingFile, ResultFilePath);
                    SetState(CoreWebView2DownloadState.Completed);
                }
                catch { SetState(CoreWebView2DownloadState.Interrupted); }
                break;
            case "canceled":
                SetState(CoreWebView2DownloadState.Interrupted);
                break;
        }
    }

    private void SetState(CoreWebView2DownloadState state)
    {
        if (State == state) return;
        State = state;
        if (state != CoreWebView2DownloadState.InProgress) lock (Active) Active.Remove(_guid);
        StateChanged?.Invoke(this, this);
    }

    public void Cancel()
    {
        _paused = false;
        _ = _core.Environment.Connection.SendAsync("Browser.cancelDownload", new { guid = _guid });
        SetState(CoreWebView2DownloadState.Interrupted);
    }

    public void Pause()
    {
        if (State != CoreWebView2DownloadState.InProgress) return;
        _ = _core.Environment.Connection.SendAsync("Browser.cancelDownload", new { guid = _guid });
        _paused = true;
        SetState(CoreWebView2DownloadState.Interrupted);
    }

    /// <summary>
    /// This stub starts the whole download over with a new HttpClient. That client bypasses
    /// chromium and sends none of the page's cookies or headers. WebView2 instead continues the
    /// interrupted download inside the browser.
    /// </summary>
    public async void Resume()
    {
        if (!CanResume) return;
        SetState(CoreWebView2DownloadState.InProgress);
        try
        {
            using var http = new HttpClient();
            using var response = await http.GetAsync(Uri, HttpCompletionOption.ResponseHeadersRead);
            response.EnsureSuccessStatusCode();
            TotalBytesToReceive = (ulong?)response.Content.Headers.ContentLength;
            using var source = await response.Content.ReadAsStreamAsync();
            using var target = File.Create(ResultFilePath);
            var buffer = new byte[81920];
            int n;
            BytesReceived = 0;
            while ((n = await source.ReadAsync(buffer, 0, buffer.Length)) > 0)
            {
                await target.WriteAsync(buffer, 0, n);
                BytesReceived += n;
                BytesReceivedChanged?.Invoke(this, this);
            }
            _paused = false;
            SetState(CoreWebView2DownloadState.Completed);
        }
        catch
        {
            SetState(CoreWebView2DownloadState.Interrupted);
        }
    }
}
