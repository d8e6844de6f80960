// Stand-in for the WebView2 control: a WinForms control that shows the latest screenshot of its
// headless chromium page at its own size and passes clicks, the wheel and typed keys to the page.
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.WinForms;

public class CoreWebView2InitializationCompletedEventArgs : EventArgs
{
    internal CoreWebView2InitializationCompletedEventArgs(Exception? ex) { InitializationException = ex; }
    public bool IsSuccess => InitializationException == null;
    public Exception? InitializationException { get; }
}

public class WebView2 : Control, ISupportInitialize
{
    private readonly System.Windows.Forms.Timer _refresh = new() { Interval = 1500 };
    private Task? _initTask;
    private Image? _frame;
    private bool _capturing;
    private bool _captureAgain;
    private double _zoom = 1.0;

    public WebView2()
    {
        SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.Selectable, true);
        BackColor = Color.White;
        // The page is shown as a screenshot, refreshed on this 1.5-second timer, on content
        // changes and after input. It can therefore lag behind the page, unlike the WebView2
        // control, which shows the page live.
        _refresh.Tick += (_, _) => RequestFrame();
    }

    [Browsable(false)]
    public CoreWebView2? CoreWebView2 { get; private set; }
    public CoreWebView2CreationProperties? CreationProperties { get; set; }
    public Color DefaultBackgroundColor { get => BackColor; set => BackColor = value; }

    public event EventHandler<CoreWebView2InitializationCompletedEventArgs>? CoreWebView2InitializationCompleted;
    public event EventHandler<CoreWebView2NavigationStartingEventArgs>? NavigationStarting;
    public event EventHandler<CoreWebView2NavigationCompletedEventArgs>? NavigationCompleted;
    public event EventHandler<CoreWebView2SourceChangedEventArgs>? SourceChanged;
    public event EventHandler<CoreWebView2WebMessageReceivedEventArgs>? WebMessageReceived;

    [Browsable(false)]
    public Uri? Source
    {
        get => CoreWebView2 != null && Uri.TryCreate(CoreWebView2.Source, UriKind.Absolute, out var u) ? u : null;
        // Setting null is ignored here, while the WebView2 control throws ArgumentNullException.
        set { if (value != null) _ = NavigateWhenReadyAsync(value.ToString()); }
    }

    public double ZoomFactor
    {
        get => _zoom;
        set
        {
            _zoom = value <= 0 ? 1 : value;
            if (CoreWebView2 != null) _ = ResizePageAsync();
        }
    }

    public bool CanGoBack => CoreWebView2?.CanGoBack ?? false;
    public bool CanGoForward => CoreWebView2?.CanGoForward ?? false;
    public void GoBack() => CoreWebView2?.GoBack();
    public void GoForward() => CoreWebView2?.GoForward();
    public void Reload() => CoreWebView2?.Reload();
    public void Stop() => CoreWebView2?.Stop();
    public void NavigateToString(string html) => CoreWebView2?.NavigateToString(html);
    /// <summary>
    /// Before initialization this gives the string "null", whereas the WebView2 control throws
    /// InvalidOperationException.
    /// </summary>
    public Task<string> ExecuteScriptAsync(string script) => CoreWebView2?.ExecuteScriptAsync(script) ?? Task.FromResult("null");
    public void BeginInit() { }
    public void EndInit() { }

    public Task EnsureCoreWebView2Async(CoreWebView2Environment? environment = null)
    {
        if (CoreWebView2 != null) return Task.CompletedTask;
        return _initTask ??= InitializeAsync(environment);
    }

    private async Task InitializeAsync(CoreWebView2Environment? environment)
    {
        try
        {
            environment ??= await CoreWebView2Environment.CreateAsync(null, CreationProperties?.UserDataFolder);
            var ui = SynchronizationContext.Current;
            var core = await Microsoft.Web.WebView2.Core.CoreWebView2.CreateAsync(environment, ui, Math.Max(1, Width), Math.Max(1, Height), _zoom);
            if (IsDisposed) { core.Close(); throw new ObjectDisposedException(nameof(WebView2)); }
            CoreWebView2 = core;
            core.ContentChanged += RequestFrame;
            core.NavigationStarting += (s, e) => NavigationStarting?.Invoke(this, e);
            core.NavigationCompleted += (s, e) => NavigationCompleted?.Invoke(this, e);
            core.SourceChanged += (s, e) => SourceChanged?.Invoke(this, e);
            core.WebMessageReceived += (s, e) => WebMessageReceived?.Invoke(this, e);
            if (Visible) _refresh.Start();
            CoreWebView2InitializationCompleted?.Invoke(this, new CoreWebView2InitializationCompletedEventArgs(null));
        }
        catch (Exception ex)
        {
            _initTask = null;
            CoreWebView2InitializationCompleted?.Invoke(this, new CoreWebView2InitializationCompletedEventArgs(ex));
            throw;
        }
    }

    private async Task NavigateWhenReadyAsync(string url)
    {
        await EnsureCoreWebView2Async();
        CoreWebView2?.Navigate(url);
    }

    private async Task ResizePageAsync()
    {
        try { await CoreWebView2!.ResizeAsync(Math.Max(1, Width), Math.Max(1, Height), _zoom); } catch { }
        RequestFrame();
    }

    private async void RequestFrame()
    {
        if (CoreWebView2 == null || IsDisposed || !Visible || Width <= 0 || Height <= 0) return;
        if (_capturing) { _captureAgain = true; return; }
        _capturing = true;
        try
        {
            do
            {
                _captureAgain = false;
                var capture = CoreWebView2.CaptureAsync("jpeg");
                if (await Task.WhenAny(capture, Task.Delay(3000)) != capture) break;
                var bytes = await capture;
                if (IsDisposed) return;
                var old = _frame;
                using (var decoded = Image.FromStream(new MemoryStream(bytes))) _frame = new Bitmap(decoded);
                old?.Dispose();
                Invalidate();
            } while (_captureAgain);
        }
        catch { }
        finally { _capturing = false; }
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        e.Graphics.Clear(BackColor);
        if (_frame != null) e.Graphics.DrawImage(_frame, new Rectangle(0, 0, _frame.Width, _frame.Height));
    }

    protected override void OnResize(EventArgs e)
    {
        base.OnResize(e);
        if (CoreWebView2 != null) _ = ResizePageAsync();
    }

    protected override void OnVisibleChanged(EventArgs e)
    {
        base.OnVisibleChanged(e);
        if (Visible && CoreWebView2 != null) { _refresh.Start(); RequestFrame(); }
        else _refresh.Stop();
    }

    private double Css(int px) => px / _zoom;

    private void Mouse(string type, MouseEventArgs e, int clickCount = 1, int deltaY = 0)
    {
        if (CoreWebView2 == null) return;
        string button = e.Button switch { MouseButtons.Left => "left", MouseButtons.Right => "right", MouseButtons.Middle => "middle", _ => "none" };
        _ = CoreWebView2.SendAsync("Input.dispatchMouseEvent", new { type, x = Css(e.X), y = Css(e.Y), button, clickCount, deltaX = 0, deltaY });
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
        base.OnMouseDown(e);
        Focus();
        if (e.Button == MouseButtons.Right) { ShowContextMenu(e.Location); return; }
        Mouse("mousePressed", e, e.Clicks);
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
        base.OnMouseUp(e);
        if (e.Button == MouseButtons.Right) return;
        Mouse("mouseReleased", e, e.Clicks);
        RequestFrame();
    }

    protected override void OnMouseWheel(MouseEventArgs e)
    {
        base.OnMouseWheel(e);
        Mouse("mouseWheel", new MouseEventArgs(MouseButtons.None, 0, e.X, e.Y, 0), 0, -e.Delta);
        RequestFrame();
    }

    private async void ShowContextMenu(Point location)
    {
        if (CoreWebView2 == null) return;
        try
        {
            var args = await CoreWebView2.RequestContextMenuAsync(Css(location.X), Css(location.Y), location);
            if (args.Handled || args.MenuItems.Count == 0 || IsDisposed) return;
            var menu = new ContextMenuStrip();
            foreach (var item in args.MenuItems)
            {
                if (item.Kind == CoreWebView2ContextMenuItemKind.Separator) { menu.Items.Add(new ToolStripSeparator()); continue; }
                var entry = new ToolStripMenuItem(item.Label) { Enabled = item.IsEnabled, Checked = item.IsChecked };
                entry.Click += (_, _) => item.Select();
                menu.Items.Add(entry);
            }
            menu.Closed += (_, _) => BeginInvoke(new Action(menu.Dispose));
            menu.Show(this, location);
        }
        catch { }
    }

    protected override bool IsInputKey(Keys keyData)
        => (keyData & Keys.KeyCode) is Keys.Left or Keys.Right or Keys.Up or Keys.Down or Keys.Tab or Keys.Enter || base.IsInputKey(keyData);

    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        if (CoreWebView2 == null) return;
        // Only these named keys reach the page as key events, and other characters arrive as
        // inserted text. Control combinations such as Ctrl+C are dropped in OnKeyPress, so they
        // never reach the page, unlike in the WebView2 control.
        string? key = e.KeyCode switch
        {
            Keys.Back => "Backspace", Keys.Tab => "Tab", Keys.Enter => "Enter", Keys.Escape => "Escape", Keys.Delete => "Delete",
            Keys.Left => "ArrowLeft", Keys.Right => "ArrowRight", Keys.Up => "ArrowUp", Keys.Down => "ArrowDown",
            Keys.Home => "Home", Keys.End => "End", Keys.PageUp => "PageUp", Keys.PageDown => "PageDown",
            _ => null,
        };
        if (key == null) return;
        string? text = e.KeyCode == Keys.Enter ? "\r" : null;
        _ = CoreWebView2.SendAsync("Input.dispatchKeyEvent", new { type = text == null ? "rawKeyDown" : "keyDown", key, code = key, windowsVirtualKeyCode = (int)e.KeyCode, text });
        _ = CoreWebView2.SendAsync("Input.dispatchKeyEvent", new { type = "keyUp", key, code = key, windowsVirtualKeyCode = (int)e.KeyCode });
        e.Handled = true;
        RequestFrame();
    }

    protected override void OnKeyPress(KeyPressEventArgs e)
    {
        base.OnKeyPress(e);
        if (CoreWebView2 == null || char.IsControl(e.KeyChar)) return;
        _ = CoreWebView2.SendAsync("Input.insertText", new { text = e.KeyChar.ToString() });
        e.Handled = true;
        RequestFrame();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _refresh.Dispose();
            CoreWebView2?.Close();
            _frame?.Dispose();
        }
        base.Dispose(disposing);
    }
}

public class CoreWebView2CreationProperties
{
    public string? UserDataFolder { get; set; }
    public string? BrowserExecutableFolder { get; set; }
}
