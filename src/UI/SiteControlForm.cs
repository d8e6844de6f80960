/*
 * Edits the stored settings of one host. It loads them from SiteSettingsManager, SiteZoomManager
 * and SitePermissionsManager into the controls and writes them back only through Save. Save and
 * Reset both end by reloading the owner's current tab. Forget and Deny all act on permissions at
 * once, without a reload or closing the form. When the URL yields no host, every editing control
 * is disabled and only Close works.
 */
using BrowserPro.Core;

namespace BrowserPro.UI;

/// <summary>
/// The controls for one website (by host): JavaScript, ads, zoom, sleeping, private windows, user
/// agent, custom CSS and remembered permissions. Saving applies them by reloading the current tab.
/// </summary>
public class SiteControlForm : Form
{
    private readonly MainForm _owner;
    private readonly string _host;
    private readonly CheckBox chkJavaScript = new() { Text = "Cho phép JavaScript", Left = 16, Top = 44, Width = 300 };
    private readonly ComboBox cboAds = new() { Left = 200, Top = 74, Width = 220, DropDownStyle = ComboBoxStyle.DropDownList };
    private readonly NumericUpDown numZoom = new() { Left = 200, Top = 106, Width = 80, Minimum = 25, Maximum = 500, Increment = 10 };
    private readonly CheckBox chkNeverDiscard = new() { Text = "Không cho tab của site này ngủ", Left = 16, Top = 138, Width = 300 };
    private readonly CheckBox chkIncognito = new() { Text = "Luôn mở site này trong tab ẩn danh", Left = 16, Top = 166, Width = 300 };
    private readonly TextBox txtUserAgent = new() { Left = 200, Top = 196, Width = 300 };
    private readonly TextBox txtCss = new() { Left = 16, Top = 250, Width = 484, Height = 80, Multiline = true, ScrollBars = ScrollBars.Vertical };
    private readonly ListBox lstPermissions = new() { Left = 16, Top = 360, Width = 484, Height = 70 };

    public SiteControlForm(MainForm owner, string url)
    {
        _owner = owner;
        _host = Uri.TryCreate(url, UriKind.Absolute, out var uri) ? uri.Host : "";
        Text = "Điều khiển website";
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterParent;
        MinimizeBox = false;
        MaximizeBox = false;
        ClientSize = new Size(520, 520);

        var title = new Label { Text = _host.Length == 0 ? "Trang hiện tại không có tên miền." : "🌐 " + _host, Left = 16, Top = 12, Width = 484, Font = new Font(Font, FontStyle.Bold) };
        cboAds.Items.AddRange(new object[] { "Theo cài đặt chung", "Luôn chặn quảng cáo", "Không chặn quảng cáo" });
        var s = SiteSettingsManager.GetOrDefault(_host);
        chkJavaScript.Checked = s.JavaScriptEnabled;
        // Maps the nullable override to a list entry: true to "always block" (1), false to "never
        // block" (2), null to "follow global setting" (0). Save reverses the mapping.
        cboAds.SelectedIndex = s.AdBlockOverride switch { true => 1, false => 2, _ => 0 };
        // Zoom is stored as a factor and shown as a percent, so 1.25 becomes 125. No stored value
        // shows 100. The result must lie in the 25–500 range of the control, because NumericUpDown
        // throws when given a value outside it.
        numZoom.Value = (decimal)Math.Round((SiteZoomManager.Get(_host) ?? 1.0) * 100);
        chkNeverDiscard.Checked = s.NeverDiscard;
        chkIncognito.Checked = s.AlwaysIncognito;
        txtUserAgent.Text = s.CustomUserAgent ?? "";
        txtCss.Text = s.CustomCss ?? "";
        // Only remembered permissions whose host matches this one, ignoring case, are listed.
        foreach (var p in SitePermissionsManager.Entries.Where(p => string.Equals(p.Host, _host, StringComparison.OrdinalIgnoreCase)))
            lstPermissions.Items.Add($"{p.PermissionKind}: {(p.Allowed ? "cho phép" : "chặn")}");

        var btnForget = new Button { Text = "Quên quyền", Left = 16, Top = 440, Width = 110 };
        var btnDenyAll = new Button { Text = "Chặn tất cả quyền", Left = 132, Top = 440, Width = 150 };
        var btnReset = new Button { Text = "Đặt lại site", Left = 288, Top = 440, Width = 110 };
        // Takes effect at once, independent of Save, and empties the list.
        btnForget.Click += (_, _) => { SitePermissionsManager.Forget(_host); lstPermissions.Items.Clear(); };
        btnDenyAll.Click += (_, _) => { SitePermissionsManager.DenyAll(_host); lstPermissions.Items.Clear(); lstPermissions.Items.Add("Đã chặn mọi quyền"); };
        // Clears the site's settings and sets zoom back to 1.0, then reloads and closes without
        // calling Save.
        btnReset.Click += (_, _) => { SiteSettingsManager.ResetSite(_host); SiteZoomManager.Set(_host, 1.0); _owner.ReloadCurrentTabFromSiteControl(); Close(); };
        var btnSave = new Button { Text = "Lưu và áp dụng", Left = 290, Top = 480, Width = 120 };
        var btnCancel = new Button { Text = "Đóng", Left = 416, Top = 480, Width = 84 };
        btnSave.Click += (_, _) => { Save(); Close(); };
        btnCancel.Click += (_, _) => Close();
        AcceptButton = btnSave;
        CancelButton = btnCancel;
        // The permission list and Close stay enabled; everything that writes settings follows
        // whether a host was found.
        foreach (var c in new Control[] { chkJavaScript, cboAds, numZoom, chkNeverDiscard, chkIncognito, txtUserAgent, txtCss, btnForget, btnDenyAll, btnReset, btnSave })
            c.Enabled = _host.Length > 0;

        Controls.AddRange(new Control[]
        {
            title, chkJavaScript,
            new Label { Text = "Quảng cáo:", Left = 16, Top = 77, Width = 180 }, cboAds,
            new Label { Text = "Thu phóng riêng (%):", Left = 16, Top = 108, Width = 180 }, numZoom,
            chkNeverDiscard, chkIncognito,
            new Label { Text = "User-Agent riêng:", Left = 16, Top = 199, Width = 180 }, txtUserAgent,
            new Label { Text = "CSS riêng cho site:", Left = 16, Top = 228, Width = 300 }, txtCss,
            new Label { Text = "Quyền đã nhớ:", Left = 16, Top = 338, Width = 300 }, lstPermissions,
            btnForget, btnDenyAll, btnReset, btnSave, btnCancel,
        });
        ThemeManager.ApplyToControl(this);
    }

    private void Save()
    {
        // Every setting is written on each save, changed or not.
        SiteSettingsManager.SetJavaScriptEnabled(_host, chkJavaScript.Checked);
        SiteSettingsManager.SetAdBlockOverride(_host, cboAds.SelectedIndex switch { 1 => true, 2 => false, _ => null });
        SiteSettingsManager.SetNeverDiscard(_host, chkNeverDiscard.Checked);
        SiteSettingsManager.SetAlwaysIncognito(_host, chkIncognito.Checked);
        // A blank box stores null rather than an empty agent; other text is trimmed. The CSS below
        // is kept untrimmed.
        SiteSettingsManager.SetCustomUserAgent(_host, string.IsNullOrWhiteSpace(txtUserAgent.Text) ? null : txtUserAgent.Text.Trim());
        SiteSettingsManager.SetCustomCss(_host, string.IsNullOrWhiteSpace(txtCss.Text) ? null : txtCss.Text);
        // Percent back to factor: 125 becomes 1.25.
        SiteZoomManager.Set(_host, (double)numZoom.Value / 100.0);
        _owner.ReloadCurrentTabFromSiteControl();
    }
}
