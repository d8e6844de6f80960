/*
 * Helpers let tests wait on work that finishes on the UI thread and serve fixed content over
 * loopback. Ui.PumpUntil runs Application.DoEvents with 10 ms sleeps until a predicate holds or a
 * deadline passes. The Await overloads build on it, so a task whose continuations need the message
 * loop can finish before its result is read. PageServer starts an HttpListener on a random port,
 * and a background thread answers each request from a path-keyed table that Add fills under a
 * lock, gzip-compressing the body when asked.
 */
using System.Net;
using System.Text;

namespace BrowserPro.Tests;

/// <summary>
/// Runs the WinForms message loop until a condition holds, so that events the WebView2 stand-in
/// posts to the UI thread are delivered.
/// </summary>
internal static class Ui
{
    public static void PumpUntil(Func<bool> done, int seconds = 30)
    {
        var until = DateTime.UtcNow.AddSeconds(seconds);
        while (!done())
        {
            // The deadline is checked before each pump, so a predicate that never holds throws
            // once the given seconds have passed.
            if (DateTime.UtcNow > until) throw new TimeoutException("Hết thời gian chờ.");
            Application.DoEvents();
            Thread.Sleep(10);
        }
    }

    public static T Await<T>(Task<T> task, int seconds = 30)
    {
        PumpUntil(() => task.IsCompleted, seconds);
        // Reading the result after completion rethrows the task's own exception rather than
        // wrapping it in an AggregateException.
        return task.GetAwaiter().GetResult();
    }

    public static void Await(Task task, int seconds = 30)
    {
        PumpUntil(() => task.IsCompleted, seconds);
        task.GetAwaiter().GetResult();
    }
}

/// <summary>
/// A small HTTP server on 127.0.0.1 that serves fixed pages by path.
/// </summary>
internal sealed class PageServer : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly Dictionary<string, (string Type, byte[] Body)> _pages = new();
    public string Root { get; }
    /// <summary>Answers a request that accepts gzip with a gzip-encoded body.</summary>
    public bool Gzip { get; set; }

    public PageServer()
    {
        // Next(20000) yields 0 to 19999, so the port falls in 20000 to 39999.
        int port = 20000 + new Random().Next(20000);
        Root = $"http://127.0.0.1:{port}/";
        _listener.Prefixes.Add(Root);
        _listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    public PageServer Add(string path, string html, string type = "text/html; charset=utf-8") => Add(path, Encoding.UTF8.GetBytes(html), type);

    public PageServer Add(string path, byte[] body, string type)
    {
        // The lock guards the table against the Serve thread, and adding a path again replaces its
        // page.
        lock (_pages) _pages[path] = (type, body);
        return this;
    }

    private void Serve()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            // Dispose closes the listener, which makes GetContext throw and ends this thread.
            try { context = _listener.GetContext(); } catch { return; }
            (string Type, byte[] Body) page;
            bool found;
            // Lookup uses AbsolutePath, so a query string is ignored and the root URL matches "/".
            lock (_pages) found = _pages.TryGetValue(context.Request.Url.AbsolutePath, out page);
            context.Response.StatusCode = found ? 200 : 404;
            if (found)
            {
                context.Response.ContentType = page.Type;
                byte[] body = page.Body;
                // Compression happens only when Gzip is set and the request's Accept-Encoding
                // mentions gzip.
                if (Gzip && (context.Request.Headers["Accept-Encoding"] ?? "").Contains("gzip"))
                {
                    using var packed = new MemoryStream();
                    // The inner using closes the gzip stream so its trailer is written before
                    // ToArray reads the buffer.
                    using (var zip = new System.IO.Compression.GZipStream(packed, System.IO.Compression.CompressionLevel.Fastest)) zip.Write(body, 0, body.Length);
                    body = packed.ToArray();
                    context.Response.AddHeader("Content-Encoding", "gzip");
                }
                context.Response.OutputStream.Write(body, 0, body.Length);
            }
            // Closing sends the response, including a 404 with an empty body for an unknown path.
            context.Response.Close();
        }
    }

    public void Dispose() => _listener.Close();
}
