/*
 * Shows a dialog describing a page open in a WebView2 view: its URL, whether the scheme is HTTPS,
 * the host, a cookie count loaded in the background, and a button that opens the cookie viewer. It
 * then appends the per-site settings and remembered-permission sections, both keyed by the URL's
 * host. Everything sits in one scrolling single-column layout with a docked close button.
 */
namespace BrowserPro.UI;

using BrowserPro.Core;

public partial class PageInfoForm : System.Windows.Forms.Form
{
    private readonly Microsoft.Web.WebView2.Core.CoreWebView2 _core;
    private readonly string _host;

    /// <summary>
    /// These are assigned by AddSettingsSection during construction, hence the null-forgiving
    /// initializers.
    /// </summary>
    private System.Windows.Forms.CheckBox _jsCheck = null!;
    private System.Windows.Forms.CheckBox _neverDiscardCheck = null!;
    private System.Windows.Forms.CheckBox _alwaysIncognitoCheck = null!;
    private System.Windows.Forms.ComboBox _adBlockCombo = null!;
    private System.Windows.Forms.TextBox _uaBox = null!;
    private System.Windows.Forms.TextBox _cssBox = null!;

    public PageInfoForm(Microsoft.Web.WebView2.Core.CoreWebView2 core, System.Uri pageUri)
    {
        _core = core;
        _host = pageUri.Host;

        Text = "Thông tin trang";
        Width = 480;
        Height = 560;
        StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;

        var layout = new System.Windows.Forms.TableLayoutPanel
        {
            Dock = System.Windows.Forms.DockStyle.Fill,
            ColumnCount = 1,
            Padding = new System.Windows.Forms.Padding(16),
            AutoScroll = true,
        };

        // Any scheme other than https, such as http or file, gets the unencrypted label.
        bool isHttps = pageUri.Scheme == System.Uri.UriSchemeHttps;
        AddLabel(layout, $"URL: {pageUri}");
        AddLabel(layout, isHttps ? "🔒 Kết nối được mã hóa (HTTPS)" : "🔓 Kết nối KHÔNG mã hóa (HTTP)");
        AddLabel(layout, "Site: " + _host);

        var cookieLabel = AddLabel(layout, "Số cookie: đang kiểm tra...");
        // The load starts without awaiting so the dialog shows at once. The label reads as pending
        // until the task replaces its text.
        _ = LoadCookieCountAsync(pageUri.ToString(), cookieLabel);

        var detailBtn = new System.Windows.Forms.Button
        {
            Text = "Xem chi tiết cookie...",
            AutoSize = true,
            Margin = new System.Windows.Forms.Padding(0, 2, 0, 8),
        };
        detailBtn.Click += (s, e) => new CookieViewerForm(_core, pageUri.ToString()).Show(this);
        layout.Controls.Add(detailBtn);

        // --- Per-site settings (ghi nhớ dần theo từng site) ---
        layout.Controls.Add(new System.Windows.Forms.Label
        {
            Text = "―――――――――――――――――――",
            AutoSize = true,
        });
        AddSettingsSection(layout, _host);

        // --- Permissions remembered for this host ---
        layout.Controls.Add(new System.Windows.Forms.Label
        {
            Text = "―――――――――――――――――――",
            AutoSize = true,
        });
        AddPermissionSection(layout, _host);

        var close = new System.Windows.Forms.Button { Text = "Đóng", Dock = System.Windows.Forms.DockStyle.Bottom, Height = 36 };
        close.Click += (s, e) => Close();

        // Adding the Fill layout before the Bottom-docked button lets WinForms dock the button
        // first. The layout then takes only the space left above it.
        Controls.Add(layout);
        Controls.Add(close);
        ThemeManager.ApplyToControl(this);
    }

    private static System.Windows.Forms.Label AddLabel(System.Windows.Forms.TableLayoutPanel layout, string text)
    {
        var label = new System.Windows.Forms.Label { Text = text, AutoSize = true, Margin = new System.Windows.Forms.Padding(0, 2, 0, 2) };
        layout.Controls.Add(label);
        return label;
    }

    /// <summary>
    /// Every exception is caught, so the discarded task never faults. The IsDisposed checks skip
    /// the label update when the dialog was closed before the cookie lookup finished.
    /// </summary>
    private async System.Threading.Tasks.Task LoadCookieCountAsync(string url, System.Windows.Forms.Label target)
    {
        try
        {
            var cookies = await _core.CookieManager.GetCookiesAsync(url);
            if (!IsDisposed)
            {
                target.Text = $"Số cookie: {cookies.Count}";
            }
        }
        catch
        {
            if (!IsDisposed)
            {
                target.Text = "Số cookie: (không lấy được)";
            }
        }
    }
}
