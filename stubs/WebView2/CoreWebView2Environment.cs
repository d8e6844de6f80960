// Stand-in for the WebView2 control: an environment is one headless chromium process with its own
// user-data folder; every CoreWebView2 of the environment is one page target in it.
using System.Text.Json;

namespace Microsoft.Web.WebView2.Core;

public class CoreWebView2EnvironmentOptions
{
    public string? AdditionalBrowserArguments { get; set; }
}

public class CoreWebView2Environment
{
    internal CdpConnection Connection { get; }
    internal string DownloadFolder { get; }
    internal readonly List<CoreWebView2> Views = new();
    public string UserDataFolder { get; }
    public string BrowserVersionString { get; private set; } = "";
    /// <summary>
    /// In this stub the event is raised with the environment itself as its argument. WebView2
    /// instead passes a CoreWebView2BrowserProcessExitedEventArgs carrying the exit kind and the
    /// process id.
    /// </summary>
    public event EventHandler<object>? BrowserProcessExited;

    private CoreWebView2Environment(CdpConnection connection, string userDataFolder)
    {
        Connection = connection;
        UserDataFolder = userDataFolder;
        DownloadFolder = Path.Combine(userDataFolder, "PendingDownloads");
        Directory.CreateDirectory(DownloadFolder);
        connection.EventReceived += OnEvent;
        connection.Exited += () =>
        {
            _exited = true;
            if (!connection.Closing) foreach (var v in ViewsSnapshot()) v.OnProcessExited();
            BrowserProcessExited?.Invoke(this, this);
        };
    }

    private static readonly Dictionary<string, Task<CoreWebView2Environment>> Running = new();
    private bool _exited;

    /// <summary>
    /// One chromium serves one user-data folder (it refuses a second on the same folder), so a
    /// folder already in use gets the environment that runs it.
    /// </summary>
    public static Task<CoreWebView2Environment> CreateAsync(string? browserExecutableFolder = null, string? userDataFolder = null, CoreWebView2EnvironmentOptions? options = null)
    {
        // With no folder given, this stub uses WebView2Data under the temp path. WebView2 defaults
        // to a folder beside the host executable.
        userDataFolder = Path.GetFullPath(userDataFolder ?? Path.Combine(Path.GetTempPath(), "WebView2Data"));
        lock (Running)
        {
            if (Running.TryGetValue(userDataFolder, out var existing) && !(existing.IsFaulted || existing.IsCanceled || existing.IsCompleted && existing.Result._exited))
                return existing;
            return Running[userDataFolder] = StartAsync(browserExecutableFolder, userDataFolder, options);
        }
    }

    private static async Task<CoreWebView2Environment> StartAsync(string? browserExecutableFolder, string userDataFolder, CoreWebView2EnvironmentOptions? options)
    {
        string exe = string.IsNullOrEmpty(browserExecutableFolder) ? "chromium" : Path.Combine(browserExecutableFolder, "chromium");
        Directory.CreateDirectory(userDataFolder);
        var env = new CoreWebView2Environment(CdpConnection.Start(exe, userDataFolder, options?.AdditionalBrowserArguments), userDataFolder);
        var version = await env.Connection.SendAsync("Browser.getVersion").ConfigureAwait(false);
        env.BrowserVersionString = version.GetProperty("product").GetString() ?? "";
        await env.Connection.SendAsync("Target.setDiscoverTargets", new { discover = true }).ConfigureAwait(false);
        await env.Connection.SendAsync("Browser.setDownloadBehavior", new { behavior = "allowAndName", downloadPath = env.DownloadFolder, eventsEnabled = true }).ConfigureAwait(false);
        return env;
    }

    internal CoreWebView2[] ViewsSnapshot() { lock (Views) return Views.ToArray(); }

    private void OnEvent(string method, JsonElement p, string? sessionId)
    {
        if (sessionId != null)
        {
            foreach (var v in ViewsSnapshot()) if (v.SessionId == sessionId) v.OnEvent(method, p);
            return;
        }
        switch (method)
        {
            case "Target.targetInfoChanged":
                var info = p.GetProperty("targetInfo");
                string id = info.GetProperty("targetId").GetString()!;
                foreach (var v in ViewsSnapshot()) if (v.TargetId == id) v.OnTargetInfoChanged(info);
                break;
            case "Target.targetCreated":
                var created = p.GetProperty("targetInfo");
                // A page opened by one of the views is closed as soon as it appears. WebView2, by
                // default, shows such a page in a new window.
                if (created.TryGetProperty("openerId", out var opener) && ViewsSnapshot().Any(v => v.TargetId == opener.GetString()))
                    _ = Connection.SendAsync("Target.closeTarget", new { targetId = created.GetProperty("targetId").GetString() });
                break;
            case "Browser.downloadWillBegin":
                string frame = p.TryGetProperty("frameId", out var f) ? f.GetString() ?? "" : "";
                var views = ViewsSnapshot();
                (views.FirstOrDefault(v => v.TargetId == frame) ?? views.FirstOrDefault())?.OnDownloadWillBegin(p);
                break;
            case "Browser.downloadProgress":
                CoreWebView2DownloadOperation.OnProgress(p);
                break;
        }
    }

    public CoreWebView2WebResourceResponse CreateWebResourceResponse(Stream? content, int statusCode, string reasonPhrase, string headers)
        => new(content, statusCode, reasonPhrase, headers);

    /// <summary>
    /// The icon stream is ignored in this stub, whereas WebView2 shows the icon beside the item.
    /// </summary>
    public CoreWebView2ContextMenuItem CreateContextMenuItem(string label, Stream? iconStream, CoreWebView2ContextMenuItemKind kind)
        => new(label, kind);

    /// <summary>
    /// chromium names the kinds "browser", "renderer", "GPU", "utility"; any other counts as a utility.
    /// </summary>
    public IReadOnlyList<CoreWebView2ProcessInfo> GetProcessInfos()
    {
        var r = Connection.SendAsync("SystemInfo.getProcessInfo").GetAwaiter().GetResult();
        return r.GetProperty("processInfo").EnumerateArray().Select(p => new CoreWebView2ProcessInfo(p.GetProperty("id").GetInt32(), p.GetProperty("type").GetString() switch
        {
            "browser" => CoreWebView2ProcessKind.Browser,
            "renderer" => CoreWebView2ProcessKind.Renderer,
            "GPU" => CoreWebView2ProcessKind.Gpu,
            _ => CoreWebView2ProcessKind.Utility,
        })).ToArray();
    }
}
