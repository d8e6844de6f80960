/*
 * Shows the console output of one WebView2 page in a read-only text box by listening to the
 * DevTools Protocol. On Load it enables the Runtime domain and subscribes to
 * Runtime.consoleAPICalled. Each event's JSON is flattened into one "[type] args" line and
 * appended on the UI thread. On close it unsubscribes, and a flag keeps it from unsubscribing when
 * the start failed.
 */
using Microsoft.Web.WebView2.Core;
using System.Text;
using System.Text.Json;
using BrowserPro.Core;

namespace BrowserPro.UI;

public class ConsoleViewerForm : Form
{
    private readonly CoreWebView2 _core;
    private readonly TextBox _logBox;
    /// <summary>
    /// Set only after the handler is attached, so StopCapture does nothing if enabling the Runtime
    /// domain threw.
    /// </summary>
    private bool _subscribed;

    public ConsoleViewerForm(CoreWebView2 core)
    {
        _core = core;
        Text = "Console — BrowserPro";
        Width = 720;
        Height = 460;
        StartPosition = FormStartPosition.CenterParent;

        _logBox = new TextBox
        {
            Dock = DockStyle.Fill,
            Multiline = true,
            ReadOnly = true,
            ScrollBars = ScrollBars.Vertical,
            Font = new Font("Consolas", 9.5f),
            WordWrap = false
        };

        var bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 44, Padding = new Padding(8) };
        var btnClear = new Button { Text = "Xóa log", Width = 90 };
        var btnClose = new Button { Text = "Đóng", Width = 90 };
        btnClear.Click += (_, _) => _logBox.Clear();
        btnClose.Click += (_, _) => Close();
        bottom.Controls.Add(btnClear);
        bottom.Controls.Add(btnClose);

        Controls.Add(_logBox);
        Controls.Add(bottom);
        ThemeManager.ApplyToControl(this);
        // Set after ApplyToControl so the theme does not overwrite the console colours.
        _logBox.BackColor = Color.Black;
        _logBox.ForeColor = Color.LightGreen;

        Load += async (_, _) => await StartCaptureAsync();
        FormClosed += (_, _) => StopCapture();
    }

    private async Task StartCaptureAsync()
    {
        try
        {
            // The Runtime domain has to be enabled before the browser sends consoleAPICalled
            // events.
            await _core.CallDevToolsProtocolMethodAsync("Runtime.enable", "{}");
            _core.GetDevToolsProtocolEventReceiver("Runtime.consoleAPICalled")
                .DevToolsProtocolEventReceived += OnConsoleEvent;
            _subscribed = true;
            AppendLine("(Đang lắng nghe console log của tab hiện tại...)");
        }
        catch (Exception ex)
        {
            AppendLine("Không thể bật Console: " + ex.Message);
        }
    }

    private void StopCapture()
    {
        if (!_subscribed) return;
        try
        {
            _core.GetDevToolsProtocolEventReceiver("Runtime.consoleAPICalled")
                .DevToolsProtocolEventReceived -= OnConsoleEvent;
        }
        catch { }
    }

    private void OnConsoleEvent(object? sender, CoreWebView2DevToolsProtocolEventReceivedEventArgs e)
    {
        try
        {
            using var doc = JsonDocument.Parse(e.ParameterObjectAsJson);
            var root = doc.RootElement;
            // Falls back to "log" when the event has no type or the type is null.
            string type = root.TryGetProperty("type", out var t) ? (t.GetString() ?? "log") : "log";
            var sb = new StringBuilder();
            // Each argument contributes its primitive value first, else its description, else its
            // bracketed type; args [{"value":"hi"},{"value":3}] give "[log] hi 3 ".
            if (root.TryGetProperty("args", out var args) && args.ValueKind == JsonValueKind.Array)
            {
                foreach (var arg in args.EnumerateArray())
                {
                    if (arg.TryGetProperty("value", out var val))
                        sb.Append(val.ToString()).Append(' ');
                    else if (arg.TryGetProperty("description", out var desc))
                        sb.Append(desc.GetString()).Append(' ');
                    else if (arg.TryGetProperty("type", out var argType))
                        sb.Append('[').Append(argType.GetString()).Append("] ");
                }
            }
            // The event can arrive off the UI thread; BeginInvoke queues the append without
            // blocking the sender.
            if (InvokeRequired)
                BeginInvoke(new Action(() => AppendLine($"[{type}] {sb}")));
            else
                AppendLine($"[{type}] {sb}");
        }
        catch { }
    }

    private void AppendLine(string text)
    {
        // A queued append can run after the form closed, so disposed forms ignore it.
        if (IsDisposed) return;
        _logBox.AppendText(text + Environment.NewLine);
    }
}
