using BrowserPro.Core;

namespace BrowserPro.UI;

/// <summary>
/// The program's name, version and tagline from BrandingService and the assembly.
/// </summary>
public class AboutForm : Form
{
    public AboutForm()
    {
        Text = "Giới thiệu " + BrandingService.ProductName;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterParent;
        MinimizeBox = false;
        MaximizeBox = false;
        ShowInTaskbar = false;
        ClientSize = new Size(420, 220);
        BrandingService.ApplyToForm(this);

        var logo = new PictureBox { Left = 20, Top = 20, Width = 48, Height = 48, SizeMode = PictureBoxSizeMode.Zoom, Image = BrandingService.GetLogoBitmap(48) };
        var name = new Label { Left = 84, Top = 20, Width = 320, Height = 30, Text = BrandingService.ProductName, Font = new Font(Font.FontFamily, 16f, FontStyle.Bold) };
        var details = new Label
        {
            Left = 84, Top = 56, Width = 320, Height = 100,
            Text = $"{BrandingService.VietnameseName}\n{BrandingService.Tagline}\n\nPhiên bản {BrandingService.Version}\nDữ liệu: {AppPaths.RootFolder}",
        };
        var btnOk = new Button { Text = "Đóng", Left = 324, Top = 176, Width = 80, DialogResult = DialogResult.OK };
        btnOk.Click += (_, _) => Close();
        AcceptButton = btnOk;
        CancelButton = btnOk;
        Controls.AddRange(new Control[] { logo, name, details, btnOk });
        ThemeManager.ApplyToControl(this);
    }
}
