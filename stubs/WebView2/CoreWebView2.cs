// Stand-in for the WebView2 control: one page target of the environment's headless chromium,
// attached with a flat session. Members and events map onto the DevTools protocol; events are
// raised on the thread that created the control (the UI thread).
using System.Text;
using System.Text.Json;

namespace Microsoft.Web.WebView2.Core;

public class CoreWebView2
{
    private const string Binding = "__bpWebViewPost";
    private const string Shim = @"(()=>{const post=globalThis.__bpWebViewPost;if(!post||window.chrome&&window.chrome.webview)return;
const send=(t,d)=>post(JSON.stringify({t,d}));const listeners=[];
const wv={postMessage:m=>send('msg',m),addEventListener:(n,f)=>{if(n==='message')listeners.push(f)},removeEventListener:(n,f)=>{const i=listeners.indexOf(f);if(i>=0)listeners.splice(i,1)},
__dispatch:d=>{const ev=new MessageEvent('message',{data:d});listeners.slice().forEach(f=>{try{f(ev)}catch(e){console.error(e)}})}};
window.chrome=window.chrome||{};Object.defineProperty(window.chrome,'webview',{value:wv,configurable:true});
let muted=false,playing=false;const media=()=>[...document.querySelectorAll('audio,video')];
const report=()=>{const p=media().some(m=>!m.paused&&!m.ended);if(p!==playing){playing=p;send('audio',p)}};
window.__bpSetMuted=v=>{muted=v;media().forEach(m=>m.muted=v)};
document.addEventListener('play',e=>{if(muted&&e.target)e.target.muted=true;report()},true);
['pause','ended','emptied'].forEach(n=>document.addEventListener(n,report,true));
let pid=0;const pend={};window.__bpPermResolve=(id,s)=>{const f=pend[id];delete pend[id];if(f)f(s)};
const ask=k=>new Promise(r=>{const id=++pid;pend[id]=r;send('perm',{id,k})});
if(window.Notification){Notification.requestPermission=cb=>ask('Notifications').then(s=>{const v=s==='allow'?'granted':s==='deny'?'denied':'default';if(cb)cb(v);return v})}
const g=navigator.geolocation;if(g){const gc=g.getCurrentPosition.bind(g);g.getCurrentPosition=(ok,err,o)=>{ask('Geolocation').then(s=>s==='deny'?(err&&err({code:1,message:'User denied Geolocation'})):gc(ok,err,o))}}
const md=navigator.mediaDevices;if(md&&md.getUserMedia){const gum=md.getUserMedia.bind(md);md.getUserMedia=c=>{const ks=[];if(c&&c.video)ks.push('Camera');if(c&&c.audio)ks.push('Microphone');
return ks.reduce((p,k)=>p.then(()=>ask(k).then(s=>{if(s==='deny')throw new DOMException('Permission denied','NotAllowedError')})),Promise.resolve()).then(()=>gum(c))}}
document.addEventListener('click',e=>{const a=e.target&&e.target.closest?e.target.closest('a[href]'):null;
if(a&&!e.defaultPrevented&&!/^(https?|javascript|data|blob|about|file):$/.test(a.protocol)){e.preventDefault();send('nav',a.href)}});
let title;new MutationObserver(()=>{if(document.readyState!=='loading'&&document.title!==title){title=document.title;send('title',title)}}).observe(document,{subtree:true,childList:true,characterData:true});
})();";

    private static readonly JsonSerializerOptions ScriptResultJson = new() { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    private readonly SynchronizationContext? _ui;
    private readonly List<(string pattern, CoreWebView2WebResourceContext context)> _filters = new();
    private readonly Dictionary<string, CoreWebView2DevToolsProtocolEventReceiver> _receivers = new();
    private readonly Dictionary<string, CoreWebView2WebResourceRequest> _requests = new();
    private string? _documentRequestId;
    private int _documentStatus;
    private bool _skipNextLoad;
    private int _historyIndex;
    private JsonElement[] _history = Array.Empty<JsonElement>();
    private bool _muted;

    internal string TargetId { get; }
    internal string SessionId { get; }
    internal event Action? ContentChanged;

    private CoreWebView2(CoreWebView2Environment environment, string targetId, string sessionId, SynchronizationContext? ui)
    {
        Environment = environment; TargetId = targetId; SessionId = sessionId; _ui = ui;
        CookieManager = new CoreWebView2CookieManager(this);
        Settings = new CoreWebView2Settings(this);
        Profile = new CoreWebView2Profile(this);
    }

    internal static async Task<CoreWebView2> CreateAsync(CoreWebView2Environment env, SynchronizationContext? ui, int width, int height, double zoom)
    {
        var conn = env.Connection;
        var target = await conn.SendAsync("Target.createTarget", new { url = "about:blank" }).ConfigureAwait(false);
        string targetId = target.GetProperty("targetId").GetString()!;
        var attached = await conn.SendAsync("Target.attachToTarget", new { targetId, flatten = true }).ConfigureAwait(false);
        var core = new CoreWebView2(env, targetId, attached.GetProperty("sessionId").GetString()!, ui);
        lock (env.Views) env.Views.Add(core);
        await core.SendAsync("Page.enable").ConfigureAwait(false);
        await core.SendAsync("Runtime.enable").ConfigureAwait(false);
        await core.SendAsync("Network.enable").ConfigureAwait(false);
        await core.SendAsync("Runtime.addBinding", new { name = Binding }).ConfigureAwait(false);
        await core.SendAsync("Page.addScriptToEvaluateOnNewDocument", new { source = Shim }).ConfigureAwait(false);
        await core.SendAsync("Fetch.enable", new { patterns = new[] { new { urlPattern = "*", requestStage = "Request" } } }).ConfigureAwait(false);
        await core.ResizeAsync(width, height, zoom).ConfigureAwait(false);
        return core;
    }

    internal Task<JsonElement> SendAsync(string method, object? parameters = null) => Environment.Connection.SendAsync(method, parameters, SessionId);

    internal void Post(Action action)
    {
        if (_ui == null) action();
        else _ui.Post(_ => { try { action(); } catch { } }, null);
    }

    public CoreWebView2Environment Environment { get; }
    public CoreWebView2CookieManager CookieManager { get; }
    public CoreWebView2Settings Settings { get; }
    public CoreWebView2Profile Profile { get; }
    public string Source { get; private set; } = "about:blank";
    public string DocumentTitle { get; private set; } = "";
    public bool CanGoBack => _historyIndex > 0;
    public bool CanGoForward => _historyIndex < _history.Length - 1;
    public bool IsDocumentPlayingAudio { get; private set; }
    public int BrowserProcessId => Environment.Connection.ProcessId;

    public bool IsMuted
    {
        get => _muted;
        // Muting in this stub only sets the muted flag of the page's audio and video elements
        // through the injected script, so sound from other sources such as Web Audio keeps
        // playing, unlike WebView2, which mutes all audio of the document.
        set { _muted = value; _ = ExecuteScriptAsync("window.__bpSetMuted&&window.__bpSetMuted(" + (value ? "true" : "false") + ")"); }
    }

    public event EventHandler<CoreWebView2NavigationStartingEventArgs>? NavigationStarting;
    public event EventHandler<CoreWebView2NavigationCompletedEventArgs>? NavigationCompleted;
    public event EventHandler<CoreWebView2SourceChangedEventArgs>? SourceChanged;
    public event EventHandler<object>? DocumentTitleChanged;
    public event EventHandler<object>? HistoryChanged;
    public event EventHandler<CoreWebView2NewWindowRequestedEventArgs>? NewWindowRequested;
    public event EventHandler<CoreWebView2WebMessageReceivedEventArgs>? WebMessageReceived;
    public event EventHandler<CoreWebView2WebResourceRequestedEventArgs>? WebResourceRequested;
    public event EventHandler<CoreWebView2WebResourceResponseReceivedEventArgs>? WebResourceResponseReceived;
    public event EventHandler<CoreWebView2PermissionRequestedEventArgs>? PermissionRequested;
    public event EventHandler<CoreWebView2ProcessFailedEventArgs>? ProcessFailed;
    public event EventHandler<CoreWebView2DownloadStartingEventArgs>? DownloadStarting;
    public event EventHandler<CoreWebView2ContextMenuRequestedEventArgs>? ContextMenuRequested;
    public event EventHandler<object>? IsDocumentPlayingAudioChanged;

    /// <summary>
    /// A malformed address is passed on to chromium unchecked in this stub, unlike WebView2, whose
    /// Navigate throws an ArgumentException for an address it cannot parse.
    /// </summary>
    public void Navigate(string uri)
    {
        if (!IsFetched(uri) && RaiseStartingCancelled(uri)) return;
        _ = SendAsync("Page.navigate", new { url = uri });
    }

    /// <summary>
    /// Only http(s) documents pass through Fetch; for other schemes NavigationStarting is raised
    /// here, before chromium is asked.
    /// </summary>
    private static bool IsFetched(string uri) => uri.StartsWith("http:", StringComparison.OrdinalIgnoreCase) || uri.StartsWith("https:", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// A document given as a string (a data: address) is reported as about:blank, as Source is.
    /// </summary>
    private bool RaiseStartingCancelled(string uri)
    {
        var nav = new CoreWebView2NavigationStartingEventArgs(uri.StartsWith("data:", StringComparison.OrdinalIgnoreCase) ? "about:blank" : uri, false, false, new CoreWebView2HttpHeaders());
        NavigationStarting?.Invoke(this, nav);
        if (nav.Cancel) NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs(false, CoreWebView2WebErrorStatus.OperationCanceled, 0));
        return nav.Cancel;
    }

    /// <summary>
    /// Content of any size is encoded into a data: address in this stub, unlike WebView2, which
    /// refuses htmlContent larger than 2 MB.
    /// </summary>
    public void NavigateToString(string htmlContent)
        => Navigate("data:text/html;charset=utf-8;base64," + Convert.ToBase64String(Encoding.UTF8.GetBytes(htmlContent)));

    public void Reload() => _ = SendAsync("Page.reload");
    public void Stop() => _ = SendAsync("Page.stopLoading");
    public void GoBack() => _ = GoToHistoryAsync(-1);
    public void GoForward() => _ = GoToHistoryAsync(1);

    /// <summary>
    /// The entry is counted from the history as chromium holds it now, whose current index is
    /// already the target of a back or forward still under way.
    /// </summary>
    private async Task GoToHistoryAsync(int step)
    {
        var (entries, current) = await GetHistoryAsync().ConfigureAwait(false);
        int index = current + step;
        if (index >= 0 && index < entries.Length)
            await SendAsync("Page.navigateToHistoryEntry", new { entryId = entries[index].GetProperty("id").GetInt32() }).ConfigureAwait(false);
    }

    /// <summary>
    /// chromium keeps the about:blank a new target is created on as its first entry; a WebView2
    /// starts on no entry, so that one is left out.
    /// </summary>
    private async Task<(JsonElement[] entries, int index)> GetHistoryAsync()
    {
        var r = await SendAsync("Page.getNavigationHistory").ConfigureAwait(false);
        var entries = r.GetProperty("entries");
        int skip = entries.GetArrayLength() > 0 && entries[0].GetProperty("url").GetString() == "about:blank" ? 1 : 0;
        return (entries.EnumerateArray().Skip(skip).Select(e => e.Clone()).ToArray(), r.GetProperty("currentIndex").GetInt32() - skip);
    }

    public async Task<string> ExecuteScriptAsync(string javaScript)
    {
        try
        {
            var r = await SendAsync("Runtime.evaluate", new { expression = javaScript, returnByValue = true }).ConfigureAwait(false);
            if (r.TryGetProperty("exceptionDetails", out _)) return "null";
            var result = r.GetProperty("result");
            return result.TryGetProperty("value", out var value) ? JsonSerializer.Serialize(value, ScriptResultJson) : "null";
        }
        catch { return "null"; }
    }

    public async Task<string> AddScriptToExecuteOnDocumentCreatedAsync(string javaScript)
    {
        var r = await SendAsync("Page.addScriptToEvaluateOnNewDocument", new { source = javaScript }).ConfigureAwait(false);
        return r.GetProperty("identifier").GetString() ?? "";
    }

    public void RemoveScriptToExecuteOnDocumentCreated(string id) => _ = SendAsync("Page.removeScriptToEvaluateOnNewDocument", new { identifier = id });

    public async Task<string> CallDevToolsProtocolMethodAsync(string methodName, string parametersAsJson)
    {
        var r = await SendAsync(methodName, string.IsNullOrWhiteSpace(parametersAsJson) ? "{}" : parametersAsJson).ConfigureAwait(false);
        return r.ValueKind == JsonValueKind.Undefined ? "{}" : r.GetRawText();
    }

    public CoreWebView2DevToolsProtocolEventReceiver GetDevToolsProtocolEventReceiver(string eventName)
    {
        lock (_receivers)
        {
            if (!_receivers.TryGetValue(eventName, out var r)) _receivers[eventName] = r = new CoreWebView2DevToolsProtocolEventReceiver();
            return r;
        }
    }

    public void PostWebMessageAsJson(string webMessageAsJson)
        => _ = ExecuteScriptAsync("window.chrome&&window.chrome.webview&&window.chrome.webview.__dispatch(" + webMessageAsJson + ")");

    public void PostWebMessageAsString(string webMessageAsString) => PostWebMessageAsJson(JsonSerializer.Serialize(webMessageAsString));

    public void AddWebResourceRequestedFilter(string uri, CoreWebView2WebResourceContext resourceContext)
    {
        lock (_filters) _filters.Add((uri, resourceContext));
    }

    public void RemoveWebResourceRequestedFilter(string uri, CoreWebView2WebResourceContext resourceContext)
    {
        lock (_filters) _filters.Remove((uri, resourceContext));
    }

    public async Task CapturePreviewAsync(CoreWebView2CapturePreviewImageFormat imageFormat, Stream imageStream)
    {
        var bytes = await CaptureAsync(imageFormat == CoreWebView2CapturePreviewImageFormat.Png ? "png" : "jpeg").ConfigureAwait(false);
        await imageStream.WriteAsync(bytes, 0, bytes.Length).ConfigureAwait(false);
    }

    /// <summary>
    /// Headless chromium paints only the page in front, so the page is brought there first.
    /// </summary>
    internal async Task<byte[]> CaptureAsync(string format = "png")
    {
        await SendAsync("Page.bringToFront").ConfigureAwait(false);
        var r = await SendAsync("Page.captureScreenshot", new { format }).ConfigureAwait(false);
        return Convert.FromBase64String(r.GetProperty("data").GetString()!);
    }

    /// <summary>
    /// The printSettings argument is ignored in this stub and backgrounds are always printed,
    /// unlike WebView2, which applies the orientation, scale, margins and background setting given
    /// in its print settings.
    /// </summary>
    public async Task<bool> PrintToPdfAsync(string resultFilePath, object? printSettings = null)
    {
        try
        {
            var r = await SendAsync("Page.printToPDF", new { printBackground = true }).ConfigureAwait(false);
            File.WriteAllBytes(resultFilePath, Convert.FromBase64String(r.GetProperty("data").GetString()!));
            return true;
        }
        catch { return false; }
    }

    /// <summary>The renderer's own DevTools window cannot be shown by the headless stand-in; nothing opens.</summary>
    public void OpenDevToolsWindow() { }

    internal Task ResizeAsync(int width, int height, double zoom)
    {
        zoom = zoom <= 0 ? 1 : zoom;
        return SendAsync("Emulation.setDeviceMetricsOverride", new
        {
            width = Math.Max(1, (int)Math.Round(width / zoom)),
            height = Math.Max(1, (int)Math.Round(height / zoom)),
            deviceScaleFactor = zoom,
            mobile = false,
        });
    }

    internal async Task<CoreWebView2ContextMenuRequestedEventArgs> RequestContextMenuAsync(double x, double y, System.Drawing.Point location)
    {
        string js = "((x,y)=>{const e=document.elementFromPoint(x,y);const a=e&&e.closest?e.closest('a[href]'):null;const m=e&&e.closest?e.closest('img,video,audio'):null;" +
            "return {link:a?a.href:'',linkText:a?(a.innerText||''):'',src:m?(m.currentSrc||m.src||''):'',tag:m?m.tagName:'',sel:String(getSelection()||''),editable:!!(e&&(e.isContentEditable||/^(INPUT|TEXTAREA)$/.test(e.tagName)))}})("
            + x.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + y.ToString(System.Globalization.CultureInfo.InvariantCulture) + ")";
        using var doc = JsonDocument.Parse(await ExecuteScriptAsync(js).ConfigureAwait(true));
        var r = doc.RootElement;
        string S(string n) => r.ValueKind == JsonValueKind.Object && r.TryGetProperty(n, out var v) ? v.GetString() ?? "" : "";
        var target = new CoreWebView2ContextMenuTarget
        {
            PageUri = Source, LinkUri = S("link"), LinkText = S("linkText"), SourceUri = S("src"), SelectionText = S("sel"),
            IsEditable = r.ValueKind == JsonValueKind.Object && r.TryGetProperty("editable", out var ed) && ed.ValueKind == JsonValueKind.True,
        };
        target.Kind = S("sel").Length > 0 ? CoreWebView2ContextMenuTargetKind.SelectedText
            : S("tag") switch { "IMG" => CoreWebView2ContextMenuTargetKind.Image, "VIDEO" => CoreWebView2ContextMenuTargetKind.Video, "AUDIO" => CoreWebView2ContextMenuTargetKind.Audio, _ => CoreWebView2ContextMenuTargetKind.Page };
        var args = new CoreWebView2ContextMenuRequestedEventArgs(target, location);
        ContextMenuRequested?.Invoke(this, args);
        return args;
    }

    internal void OnProcessExited() => Post(() => ProcessFailed?.Invoke(this, new CoreWebView2ProcessFailedEventArgs(CoreWebView2ProcessFailedKind.BrowserProcessExited)));

    internal void OnTargetInfoChanged(JsonElement info)
    {
        string title = info.GetProperty("title").GetString() ?? "";
        Post(() =>
        {
            if (title == DocumentTitle) return;
            DocumentTitle = title;
            DocumentTitleChanged?.Invoke(this, this);
        });
    }

    internal void OnDownloadWillBegin(JsonElement p)
    {
        string guid = p.GetProperty("guid").GetString()!;
        string name = p.GetProperty("suggestedFilename").GetString() ?? guid;
        string folder = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), "Downloads");
        // The suggested path, as chromium's, does not name a file that is already there.
        string path = Path.Combine(folder, name);
        for (int i = 1; File.Exists(path); i++) path = Path.Combine(folder, $"{Path.GetFileNameWithoutExtension(name)} ({i}){Path.GetExtension(name)}");
        var op = new CoreWebView2DownloadOperation(this, guid, p.GetProperty("url").GetString() ?? "", path, Path.Combine(Environment.DownloadFolder, guid));
        // As in WebView2, a navigation that turns into a download ends, unsuccessful, before the
        // download starts; the page stays.
        bool navigation = p.TryGetProperty("frameId", out var frame) && frame.GetString() == TargetId && Interlocked.Exchange(ref _documentRequestId, null) != null;
        Post(() =>
        {
            if (navigation) NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs(false, CoreWebView2WebErrorStatus.ConnectionAborted, 0));
            var args = new CoreWebView2DownloadStartingEventArgs(op);
            DownloadStarting?.Invoke(this, args);
            op.ResultFilePath = args.ResultFilePath;
            if (args.Cancel) op.Cancel();
        });
    }

    internal void OnEvent(string method, JsonElement p)
    {
        lock (_receivers)
            if (_receivers.TryGetValue(method, out var receiver))
            {
                var args = new CoreWebView2DevToolsProtocolEventReceivedEventArgs(p.GetRawText(), SessionId);
                Post(() => receiver.Raise(this, args));
            }
        switch (method)
        {
            case "Fetch.requestPaused": OnRequestPaused(p); break;
            case "Network.requestWillBeSent":
                var req = p.GetProperty("request");
                string requestId = p.GetProperty("requestId").GetString()!;
                lock (_requests) _requests[requestId] = new CoreWebView2WebResourceRequest(req.GetProperty("url").GetString()!, req.GetProperty("method").GetString()!, new CoreWebView2HttpHeaders(req.GetProperty("headers")));
                if (IsMainDocument(p)) { _documentRequestId = requestId; _documentStatus = 0; }
                break;
            case "Network.responseReceived":
                OnResponseReceived(p);
                break;
            case "Network.loadingFailed":
                if (p.GetProperty("requestId").GetString() == _documentRequestId)
                {
                    // A stopped load ends with no error page, so there is no load event to skip.
                    bool canceled = p.TryGetProperty("canceled", out var c) && c.GetBoolean();
                    _skipNextLoad = !canceled;
                    var status = canceled ? CoreWebView2WebErrorStatus.OperationCanceled : MapError(p.GetProperty("errorText").GetString() ?? "");
                    Post(() => NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs(false, status, 0)));
                }
                break;
            case "Page.frameNavigated":
                var frame = p.GetProperty("frame");
                if (frame.TryGetProperty("parentId", out _)) break;
                string url = frame.TryGetProperty("unreachableUrl", out var unreachable) ? unreachable.GetString()!
                    : frame.GetProperty("url").GetString() + (frame.TryGetProperty("urlFragment", out var frag) ? frag.GetString() : "");
                Post(() => { Source = url.StartsWith("data:", StringComparison.OrdinalIgnoreCase) ? "about:blank" : url; SourceChanged?.Invoke(this, new CoreWebView2SourceChangedEventArgs(true)); });
                // A page restored from the back-forward cache fires no load event.
                if (p.TryGetProperty("type", out var type) && type.GetString() == "BackForwardCacheRestore") _ = OnLoadedAsync(200);
                break;
            case "Page.navigatedWithinDocument":
                string within = p.GetProperty("url").GetString()!;
                Post(() => { Source = within; SourceChanged?.Invoke(this, new CoreWebView2SourceChangedEventArgs(false)); });
                _ = RefreshHistoryAsync();
                break;
            case "Page.loadEventFired":
                _documentRequestId = null;
                if (_skipNextLoad) { _skipNextLoad = false; _ = RefreshHistoryAsync(); break; }
                _ = OnLoadedAsync(_documentStatus);
                break;
            case "Page.domContentEventFired":
                _ = RefreshTitleAsync();
                break;
            case "Page.windowOpen":
                var nw = new CoreWebView2NewWindowRequestedEventArgs(p.GetProperty("url").GetString() ?? "", p.TryGetProperty("userGesture", out var ug) && ug.GetBoolean());
                // An unhandled request loads the new address into this same page in this stub,
                // unlike WebView2, which opens a separate popup window when no handler marks the
                // request handled.
                Post(() => { NewWindowRequested?.Invoke(this, nw); if (!nw.Handled) Navigate(nw.Uri); });
                break;
            case "Page.frameRequestedNavigation":
                string requested = p.GetProperty("url").GetString() ?? "";
                if (p.GetProperty("frameId").GetString() == TargetId && !IsFetched(requested) && !requested.StartsWith("javascript:", StringComparison.OrdinalIgnoreCase))
                    Post(() => RaiseStartingCancelled(requested));
                break;
            case "Page.javascriptDialogOpening":
                // Every alert, confirm or prompt is accepted at once with no dialog shown in this
                // stub, unlike WebView2, which shows its default script dialog or raises
                // ScriptDialogOpening when default dialogs are turned off.
                _ = SendAsync("Page.handleJavaScriptDialog", new { accept = true });
                break;
            case "Inspector.targetCrashed":
                Post(() => ProcessFailed?.Invoke(this, new CoreWebView2ProcessFailedEventArgs(CoreWebView2ProcessFailedKind.RenderProcessExited)));
                break;
            case "Runtime.bindingCalled":
                if (p.GetProperty("name").GetString() == Binding) OnBinding(p.GetProperty("payload").GetString() ?? "");
                break;
        }
    }

    /// <summary>
    /// The history is read once the page has loaded, when chromium has committed its entry, and
    /// before NavigationCompleted, whose handlers read CanGoBack and CanGoForward.
    /// </summary>
    private async Task OnLoadedAsync(int status)
    {
        if (_muted) IsMuted = true;
        await RefreshHistoryAsync().ConfigureAwait(false);
        await RefreshTitleAsync().ConfigureAwait(false);
        Post(() => NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs(true, CoreWebView2WebErrorStatus.Unknown, status)));
    }

    /// <summary>
    /// Reads document.title (the address when the page has none) and raises DocumentTitleChanged
    /// when it differs; the control repaints.
    /// </summary>
    private async Task RefreshTitleAsync()
    {
        using var doc = JsonDocument.Parse(await ExecuteScriptAsync("document.title||location.href").ConfigureAwait(false));
        string title = doc.RootElement.ValueKind == JsonValueKind.String ? doc.RootElement.GetString()! : DocumentTitle;
        Post(() =>
        {
            if (title != DocumentTitle) { DocumentTitle = title; DocumentTitleChanged?.Invoke(this, this); }
            ContentChanged?.Invoke();
        });
    }

    private bool IsMainDocument(JsonElement p)
        => p.TryGetProperty("type", out var t) && t.GetString() == "Document" && p.TryGetProperty("frameId", out var f) && f.GetString() == TargetId;

    private void OnResponseReceived(JsonElement p)
    {
        string requestId = p.GetProperty("requestId").GetString()!;
        var response = p.GetProperty("response");
        int status = response.GetProperty("status").GetInt32();
        if (requestId == _documentRequestId) _documentStatus = status;
        CoreWebView2WebResourceRequest? request;
        lock (_requests) { _requests.TryGetValue(requestId, out request); _requests.Remove(requestId); }
        request ??= new CoreWebView2WebResourceRequest(response.GetProperty("url").GetString()!, "GET", new CoreWebView2HttpHeaders());
        var view = new CoreWebView2WebResourceResponseView(status, response.TryGetProperty("statusText", out var st) ? st.GetString() ?? "" : "", new CoreWebView2HttpHeaders(response.GetProperty("headers")));
        Post(() => WebResourceResponseReceived?.Invoke(this, new CoreWebView2WebResourceResponseReceivedEventArgs(request, view)));
    }

    private void OnBinding(string payload)
    {
        using var doc = JsonDocument.Parse(payload);
        var root = doc.RootElement;
        var data = root.GetProperty("d").Clone();
        switch (root.GetProperty("t").GetString())
        {
            case "msg":
                string source = Source;
                Post(() => WebMessageReceived?.Invoke(this, new CoreWebView2WebMessageReceivedEventArgs(source, data.GetRawText())));
                break;
            case "audio":
                Post(() => { IsDocumentPlayingAudio = data.ValueKind == JsonValueKind.True; IsDocumentPlayingAudioChanged?.Invoke(this, this); });
                break;
            case "perm":
                Post(() => OnPermission(data.GetProperty("id").GetInt32(), data.GetProperty("k").GetString() ?? ""));
                break;
            case "nav":
                string link = data.GetString() ?? "";
                Post(() => RaiseStartingCancelled(link));
                break;
            case "title":
                _ = RefreshTitleAsync();
                break;
        }
    }

    private async void OnPermission(int id, string kind)
    {
        var args = new CoreWebView2PermissionRequestedEventArgs(Source, Enum.TryParse<CoreWebView2PermissionKind>(kind, out var k) ? k : CoreWebView2PermissionKind.UnknownPermission);
        PermissionRequested?.Invoke(this, args);
        string answer = args.State switch { CoreWebView2PermissionState.Allow => "allow", CoreWebView2PermissionState.Deny => "deny", _ => "default" };
        string? name = args.PermissionKind switch
        {
            CoreWebView2PermissionKind.Geolocation => "geolocation",
            CoreWebView2PermissionKind.Notifications => "notifications",
            CoreWebView2PermissionKind.Camera => "videoCapture",
            CoreWebView2PermissionKind.Microphone => "audioCapture",
            _ => null,
        };
        if (args.State == CoreWebView2PermissionState.Allow && name != null && Uri.TryCreate(Source, UriKind.Absolute, out var u))
            try { await Environment.Connection.SendAsync("Browser.grantPermissions", new { origin = u.GetLeftPart(UriPartial.Authority), permissions = new[] { name } }); } catch { }
        await ExecuteScriptAsync($"window.__bpPermResolve&&window.__bpPermResolve({id},'{answer}')");
    }

    private void OnRequestPaused(JsonElement p)
    {
        string id = p.GetProperty("requestId").GetString()!;
        var req = p.GetProperty("request");
        string url = req.GetProperty("url").GetString()! + (req.TryGetProperty("urlFragment", out var frag) ? frag.GetString() : "");
        var headers = new CoreWebView2HttpHeaders(req.GetProperty("headers"));
        var request = new CoreWebView2WebResourceRequest(url, req.GetProperty("method").GetString()!, headers);
        var context = MapContext(p.GetProperty("resourceType").GetString());
        // A link with a download attribute fetches a document with no navigation, and so with no
        // request in the Network domain.
        bool mainDocument = context == CoreWebView2WebResourceContext.Document && p.GetProperty("frameId").GetString() == TargetId && p.TryGetProperty("networkId", out _);
        Post(() =>
        {
            try
            {
                if (mainDocument)
                {
                    var nav = new CoreWebView2NavigationStartingEventArgs(url, true, false, headers);
                    NavigationStarting?.Invoke(this, nav);
                    if (nav.Cancel)
                    {
                        _documentRequestId = null;
                        _ = SendAsync("Fetch.failRequest", new { requestId = id, errorReason = "Aborted" });
                        NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs(false, CoreWebView2WebErrorStatus.OperationCanceled, 0));
                        return;
                    }
                }
                CoreWebView2WebResourceRequestedEventArgs? args = null;
                if (Matches(url, context))
                {
                    args = new CoreWebView2WebResourceRequestedEventArgs(request, context);
                    WebResourceRequested?.Invoke(this, args);
                }
                if (args?.Response is { } response) Fulfill(id, response);
                else if (headers.Changed || request.Uri != url || request.Method != req.GetProperty("method").GetString())
                    _ = SendAsync("Fetch.continueRequest", new { requestId = id, url = request.Uri, method = request.Method, headers = headers.Values.Select(h => new { name = h.Key, value = h.Value }).ToArray() });
                else
                    _ = SendAsync("Fetch.continueRequest", new { requestId = id });
            }
            catch
            {
                _ = SendAsync("Fetch.continueRequest", new { requestId = id });
            }
        });
    }

    private void Fulfill(string requestId, CoreWebView2WebResourceResponse response)
    {
        byte[] body = Array.Empty<byte>();
        if (response.Content != null)
        {
            using var ms = new MemoryStream();
            response.Content.CopyTo(ms);
            body = ms.ToArray();
        }
        _ = SendAsync("Fetch.fulfillRequest", new
        {
            requestId,
            responseCode = response.StatusCode,
            responsePhrase = string.IsNullOrEmpty(response.ReasonPhrase) ? null : response.ReasonPhrase,
            responseHeaders = response.Headers.Values.Select(h => new { name = h.Key, value = h.Value }).ToArray(),
            body = Convert.ToBase64String(body),
        });
    }

    private bool Matches(string url, CoreWebView2WebResourceContext context)
    {
        lock (_filters)
            return _filters.Any(f => (f.context == CoreWebView2WebResourceContext.All || f.context == context) && WildcardMatch(url, f.pattern));
    }

    private static bool WildcardMatch(string text, string pattern)
        => pattern == "*" || System.Text.RegularExpressions.Regex.IsMatch(text, "^" + System.Text.RegularExpressions.Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

    private static CoreWebView2WebResourceContext MapContext(string? type) => type switch
    {
        "Document" => CoreWebView2WebResourceContext.Document,
        "Stylesheet" => CoreWebView2WebResourceContext.Stylesheet,
        "Image" => CoreWebView2WebResourceContext.Image,
        "Media" => CoreWebView2WebResourceContext.Media,
        "Font" => CoreWebView2WebResourceContext.Font,
        "Script" => CoreWebView2WebResourceContext.Script,
        "XHR" => CoreWebView2WebResourceContext.XmlHttpRequest,
        "Fetch" => CoreWebView2WebResourceContext.Fetch,
        "TextTrack" => CoreWebView2WebResourceContext.TextTrack,
        "EventSource" => CoreWebView2WebResourceContext.EventSource,
        "WebSocket" => CoreWebView2WebResourceContext.Websocket,
        "Manifest" => CoreWebView2WebResourceContext.Manifest,
        "SignedExchange" => CoreWebView2WebResourceContext.SignedExchange,
        "Ping" => CoreWebView2WebResourceContext.Ping,
        "CSPViolationReport" => CoreWebView2WebResourceContext.CspViolationReport,
        _ => CoreWebView2WebResourceContext.Other,
    };

    private static CoreWebView2WebErrorStatus MapError(string errorText) => errorText switch
    {
        "net::ERR_CONNECTION_REFUSED" => CoreWebView2WebErrorStatus.ConnectionRefused,
        "net::ERR_NAME_NOT_RESOLVED" => CoreWebView2WebErrorStatus.HostNameNotResolved,
        "net::ERR_CONNECTION_RESET" => CoreWebView2WebErrorStatus.ConnectionReset,
        "net::ERR_CONNECTION_ABORTED" => CoreWebView2WebErrorStatus.ConnectionAborted,
        "net::ERR_TIMED_OUT" or "net::ERR_CONNECTION_TIMED_OUT" => CoreWebView2WebErrorStatus.Timeout,
        "net::ERR_INTERNET_DISCONNECTED" => CoreWebView2WebErrorStatus.Disconnected,
        "net::ERR_ABORTED" => CoreWebView2WebErrorStatus.OperationCanceled,
        "net::ERR_ADDRESS_UNREACHABLE" => CoreWebView2WebErrorStatus.ServerUnreachable,
        "net::ERR_CERT_COMMON_NAME_INVALID" => CoreWebView2WebErrorStatus.CertificateCommonNameIsIncorrect,
        _ => CoreWebView2WebErrorStatus.Unknown,
    };

    private async Task RefreshHistoryAsync()
    {
        try
        {
            var (entries, index) = await GetHistoryAsync().ConfigureAwait(false);
            Post(() => { _history = entries; _historyIndex = index; HistoryChanged?.Invoke(this, this); });
        }
        catch { }
    }

    internal void Close()
    {
        lock (Environment.Views) Environment.Views.Remove(this);
        _ = Environment.Connection.SendAsync("Target.closeTarget", new { targetId = TargetId });
    }
}
