using BrowserPro.Core;

namespace BrowserPro.UI;

/// <summary>
/// Asks for the site, user name and password of a login to save.
/// </summary>
public class AddPasswordDialog : Form
{
    private readonly TextBox _site = new() { Left = 130, Top = 16, Width = 250 };
    private readonly TextBox _username = new() { Left = 130, Top = 48, Width = 250 };
    private readonly TextBox _password = new() { Left = 130, Top = 80, Width = 250, UseSystemPasswordChar = true };

    public new string Site => _site.Text.Trim();
    public string Username => _username.Text.Trim();
    public string Password => _password.Text;

    public AddPasswordDialog()
    {
        Text = "Thêm mật khẩu";
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterParent;
        MinimizeBox = false;
        MaximizeBox = false;
        ShowInTaskbar = false;
        ClientSize = new Size(400, 160);
        var btnOk = new Button { Text = "Lưu", Left = 214, Top = 118, Width = 80, DialogResult = DialogResult.OK };
        var btnCancel = new Button { Text = "Hủy", Left = 300, Top = 118, Width = 80, DialogResult = DialogResult.Cancel };
        AcceptButton = btnOk;
        CancelButton = btnCancel;
        Controls.AddRange(new Control[]
        {
            new Label { Text = "Trang web:", Left = 16, Top = 19, Width = 110 }, _site,
            new Label { Text = "Tên đăng nhập:", Left = 16, Top = 51, Width = 110 }, _username,
            new Label { Text = "Mật khẩu:", Left = 16, Top = 83, Width = 110 }, _password,
            btnOk, btnCancel,
        });
        ThemeManager.ApplyToControl(this);
    }
}
