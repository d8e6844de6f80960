using BrowserPro.Core;

namespace BrowserPro.UI;

/// <summary>
/// Edits the brand settings that MainForm's toolbar reads (logo, name, logo size and clicks).
/// </summary>
public class BrandingSettingsForm : Form
{
    private readonly CheckBox chkLogo = new() { Text = "Hiện logo trên thanh công cụ", Left = 16, Top = 16, Width = 360 };
    private readonly CheckBox chkName = new() { Text = "Hiện tên trình duyệt trên thanh công cụ", Left = 16, Top = 44, Width = 360 };
    private readonly NumericUpDown numSize = new() { Left = 200, Top = 74, Width = 70, Minimum = 16, Maximum = 48 };
    private readonly CheckBox chkNewTab = new() { Text = "Bấm logo để mở tab mới", Left = 16, Top = 106, Width = 360 };
    private readonly CheckBox chkAbout = new() { Text = "Bấm đúp logo để mở Giới thiệu", Left = 16, Top = 134, Width = 360 };

    public BrandingSettingsForm()
    {
        Text = "Cài đặt nhận diện";
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterParent;
        MinimizeBox = false;
        MaximizeBox = false;
        ShowInTaskbar = false;
        ClientSize = new Size(400, 210);

        var s = SettingsManager.Current;
        chkLogo.Checked = s.ShowBrandLogoInToolbar;
        chkName.Checked = s.ShowBrandNameInToolbar;
        numSize.Value = Math.Clamp(s.BrandLogoSize, 16, 48);
        chkNewTab.Checked = s.BrandLogoOpensNewTab;
        chkAbout.Checked = s.BrandLogoDoubleClickOpensAbout;

        var lblSize = new Label { Text = "Kích thước logo (px):", Left = 16, Top = 76, Width = 180 };
        var btnOk = new Button { Text = "Lưu", Left = 216, Top = 168, Width = 80, DialogResult = DialogResult.OK };
        var btnCancel = new Button { Text = "Hủy", Left = 304, Top = 168, Width = 80, DialogResult = DialogResult.Cancel };
        btnOk.Click += (_, _) => Save();
        AcceptButton = btnOk;
        CancelButton = btnCancel;
        Controls.AddRange(new Control[] { chkLogo, chkName, lblSize, numSize, chkNewTab, chkAbout, btnOk, btnCancel });
        ThemeManager.ApplyToControl(this);
    }

    private void Save()
    {
        var s = SettingsManager.Current;
        s.ShowBrandLogoInToolbar = chkLogo.Checked;
        s.ShowBrandNameInToolbar = chkName.Checked;
        s.BrandLogoSize = (int)numSize.Value;
        s.BrandLogoOpensNewTab = chkNewTab.Checked;
        s.BrandLogoDoubleClickOpensAbout = chkAbout.Checked;
        SettingsManager.Save();
    }
}
