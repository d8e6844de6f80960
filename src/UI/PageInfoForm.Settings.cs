/*
 * Builds the per-site settings part of the page info dialog from the values SiteSettingsManager
 * holds for the host. The three checkboxes and the ad-block combo write each change straight back
 * through the manager as soon as the user makes it. The user-agent and CSS boxes are saved only
 * when their own button is clicked. The created controls are kept in the form's fields.
 */
namespace BrowserPro.UI;

using BrowserPro.Core;

public partial class PageInfoForm
{
    private void AddSettingsSection(System.Windows.Forms.TableLayoutPanel layout, string host)
    {
        // This snapshot is read once; the controls start from its values, and later edits are
        // written through the manager rather than into it.
        var settings = SiteSettingsManager.GetOrDefault(host);

        _jsCheck = new System.Windows.Forms.CheckBox
        {
            Text = "Cho phép JavaScript trên site này",
            Checked = settings.JavaScriptEnabled,
            AutoSize = true,
            Margin = new System.Windows.Forms.Padding(0, 8, 0, 4),
        };
        // The handler is attached after Checked is set in the initializer, so loading the stored
        // value does not trigger a write. The other checkboxes and the combo follow the same
        // order.
        _jsCheck.CheckedChanged += (s, e) => SiteSettingsManager.SetJavaScriptEnabled(_host, _jsCheck.Checked);
        layout.Controls.Add(_jsCheck);

        _neverDiscardCheck = new System.Windows.Forms.CheckBox
        {
            Text = "Không bao giờ tự \"ngủ\" tab của site này",
            Checked = settings.NeverDiscard,
            AutoSize = true,
            Margin = new System.Windows.Forms.Padding(0, 2, 0, 4),
        };
        _neverDiscardCheck.CheckedChanged += (s, e) => SiteSettingsManager.SetNeverDiscard(_host, _neverDiscardCheck.Checked);
        layout.Controls.Add(_neverDiscardCheck);

        _alwaysIncognitoCheck = new System.Windows.Forms.CheckBox
        {
            Text = "Luôn mở site này ở tab ẩn danh",
            Checked = settings.AlwaysIncognito,
            AutoSize = true,
            Margin = new System.Windows.Forms.Padding(0, 2, 0, 4),
        };
        _alwaysIncognitoCheck.CheckedChanged += (s, e) => SiteSettingsManager.SetAlwaysIncognito(_host, _alwaysIncognitoCheck.Checked);
        layout.Controls.Add(_alwaysIncognitoCheck);

        // Ad blocking override (3 states)
        layout.Controls.Add(new System.Windows.Forms.Label
        {
            Text = "Chặn quảng cáo cho site này:",
            AutoSize = true,
            Margin = new System.Windows.Forms.Padding(0, 6, 0, 2),
        });

        _adBlockCombo = new System.Windows.Forms.ComboBox { Width = 220, DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList };
        _adBlockCombo.Items.AddRange(new object[] { "Theo cài đặt chung", "Luôn chặn", "Không chặn" });
        // Maps the three-state override to an index: null (follow the global setting) is 0, true
        // is 1 and false is 2. The handler below applies the reverse mapping, turning any index
        // other than 1 or 2 into null.
        _adBlockCombo.SelectedIndex =
            settings.AdBlockOverride is null ? 0 : (settings.AdBlockOverride.Value ? 1 : 2);
        _adBlockCombo.SelectedIndexChanged += (s, e) =>
        {
            bool? value = _adBlockCombo.SelectedIndex switch { 1 => true, 2 => false, _ => null };
            SiteSettingsManager.SetAdBlockOverride(_host, value);
        };
        layout.Controls.Add(_adBlockCombo);

        // Custom UA
        layout.Controls.Add(new System.Windows.Forms.Label
        {
            Text = "User-Agent riêng cho site này (để trống = dùng mặc định/chung):",
            AutoSize = true,
            Margin = new System.Windows.Forms.Padding(0, 6, 0, 2),
        });
        // A missing user agent shows as an empty box. The text is saved as typed, empty string
        // included, and only when the save button is clicked.
        _uaBox = new System.Windows.Forms.TextBox { Width = 420, Text = settings.CustomUserAgent ?? "" };
        layout.Controls.Add(_uaBox);
        var saveUaBtn = new System.Windows.Forms.Button
        {
            Text = "Lưu User-Agent",
            AutoSize = true,
            Margin = new System.Windows.Forms.Padding(0, 4, 0, 8),
        };
        saveUaBtn.Click += (s, e) => SiteSettingsManager.SetCustomUserAgent(_host, _uaBox.Text);
        layout.Controls.Add(saveUaBtn);

        // Custom CSS
        layout.Controls.Add(new System.Windows.Forms.Label
        {
            Text = "CSS tuỳ chỉnh cho site này (áp dụng lần tải trang kế tiếp):",
            AutoSize = true,
            Margin = new System.Windows.Forms.Padding(0, 10, 0, 4),
        });
        _cssBox = new System.Windows.Forms.TextBox
        {
            Multiline = true,
            Width = 420,
            Height = 90,
            Text = settings.CustomCss ?? "",
        };
        layout.Controls.Add(_cssBox);
        var saveCssBtn = new System.Windows.Forms.Button
        {
            Text = "Lưu CSS",
            AutoSize = true,
            Margin = new System.Windows.Forms.Padding(0, 6, 0, 10),
        };
        // As with the user agent, editing the CSS stores nothing until this button is clicked.
        saveCssBtn.Click += (s, e) => SiteSettingsManager.SetCustomCss(_host, _cssBox.Text);
        layout.Controls.Add(saveCssBtn);
    }
}
