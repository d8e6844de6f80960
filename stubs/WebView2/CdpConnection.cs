// Stand-in for the WebView2 control: one headless chromium driven through the Chrome DevTools
// Protocol over --remote-debugging-pipe (commands on fd 3, replies and events on fd 4, each JSON
// message ended by a NUL byte).
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Microsoft.Web.WebView2.Core;

internal sealed class CdpConnection
{
    private readonly Process _process;
    private readonly Stream _input;
    private readonly object _writeLock = new();
    private readonly ConcurrentDictionary<int, TaskCompletionSource<JsonElement>> _pending = new();
    private int _nextId;
    private volatile bool _closing;
    private readonly Thread _reader;

    /// <summary>Events as (method, params, sessionId); raised on the reader thread.</summary>
    public event Action<string, JsonElement, string?>? EventReceived;
    /// <summary>Raised on the reader thread once chromium has ended, after a failure or a Close.</summary>
    public event Action? Exited;
    public bool Closing => _closing;
    public int ProcessId => _process.Id;

    private CdpConnection(Process process)
    {
        _process = process;
        _input = process.StandardInput.BaseStream;
        _reader = new Thread(ReadLoop) { IsBackground = true, Name = "cdp-reader" };
        _reader.Start();
        AppDomain.CurrentDomain.ProcessExit += (_, _) => Close();
    }

    public static CdpConnection Start(string executable, string userDataFolder, string? extraArguments)
    {
        var args = new StringBuilder("exec ").Append(Quote(executable))
            .Append(" --headless --no-sandbox --disable-gpu --no-first-run --disable-background-networking --disable-component-update --disable-breakpad --disable-crash-reporter")
            .Append(" --user-data-dir=").Append(Quote(userDataFolder))
            .Append(" --remote-debugging-pipe");
        if (!string.IsNullOrWhiteSpace(extraArguments)) args.Append(' ').Append(extraArguments);
        args.Append(" 3<&0 4>&1 </dev/null >/dev/null 2>&1");
        var psi = new ProcessStartInfo("/bin/sh")
        {
            Arguments = "-c " + Quote(args.ToString()),
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            CreateNoWindow = true,
        };
        var process = Process.Start(psi) ?? throw new InvalidOperationException("Không khởi động được chromium.");
        return new CdpConnection(process);
    }

    private static string Quote(string s) => "'" + s.Replace("'", "'\\''") + "'";

    public Task<JsonElement> SendAsync(string method, object? parameters = null, string? sessionId = null)
    {
        var message = new JsonObject
        {
            ["id"] = Interlocked.Increment(ref _nextId),
            ["method"] = method,
            ["params"] = parameters switch
            {
                null => new JsonObject(),
                JsonNode node => node,
                string json => JsonNode.Parse(json),
                _ => JsonSerializer.SerializeToNode(parameters),
            },
        };
        if (sessionId != null) message["sessionId"] = sessionId;
        int id = (int)message["id"]!;
        var tcs = new TaskCompletionSource<JsonElement>(TaskCreationOptions.RunContinuationsAsynchronously);
        if (_closing) { tcs.SetException(new InvalidOperationException("chromium đã đóng.")); return tcs.Task; }
        _pending[id] = tcs;
        var bytes = Encoding.UTF8.GetBytes(message.ToJsonString());
        try
        {
            lock (_writeLock)
            {
                _input.Write(bytes, 0, bytes.Length);
                _input.WriteByte(0);
                _input.Flush();
            }
        }
        catch (Exception ex)
        {
            _pending.TryRemove(id, out _);
            tcs.TrySetException(ex);
        }
        return tcs.Task;
    }

    private void ReadLoop()
    {
        var stream = _process.StandardOutput.BaseStream;
        var buffer = new MemoryStream();
        var chunk = new byte[65536];
        try
        {
            int n;
            while ((n = stream.Read(chunk, 0, chunk.Length)) > 0)
            {
                int start = 0;
                for (int i = 0; i < n; i++)
                {
                    if (chunk[i] != 0) continue;
                    buffer.Write(chunk, start, i - start);
                    Dispatch(buffer.ToArray());
                    buffer.SetLength(0);
                    start = i + 1;
                }
                buffer.Write(chunk, start, n - start);
            }
        }
        catch { }
        foreach (var p in _pending) p.Value.TrySetException(new InvalidOperationException("chromium đã đóng."));
        _pending.Clear();
        Exited?.Invoke();
    }

    private void Dispatch(byte[] data)
    {
        JsonElement root;
        try { root = JsonDocument.Parse(data).RootElement; } catch { return; }
        if (root.TryGetProperty("id", out var idProp))
        {
            if (!_pending.TryRemove(idProp.GetInt32(), out var tcs)) return;
            if (root.TryGetProperty("error", out var error))
                tcs.TrySetException(new InvalidOperationException(error.TryGetProperty("message", out var m) ? m.GetString() : error.GetRawText()));
            else
                tcs.TrySetResult(root.TryGetProperty("result", out var r) ? r : default);
            return;
        }
        if (!root.TryGetProperty("method", out var method)) return;
        string? session = root.TryGetProperty("sessionId", out var s) ? s.GetString() : null;
        try { EventReceived?.Invoke(method.GetString()!, root.TryGetProperty("params", out var p) ? p : default, session); }
        catch { }
    }

    public void Close()
    {
        if (_closing) return;
        try { SendAsync("Browser.close").Wait(2000); } catch { }
        _closing = true;
        try { if (!_process.HasExited) _process.Kill(); } catch { }
        _reader.Join(3000);
    }
}
