/*
 * Reads a new master password twice and passes it to MasterPasswordManager.SetMasterPassword only
 * when it is non-empty and both boxes match exactly. Otherwise the reason appears in the red label
 * and the dialog stays open for another try.
 */
using BrowserPro.Core;

namespace BrowserPro.UI;

/// <summary>
/// Sets (or changes) the master password; both boxes must match and be non-empty.
/// </summary>
public class SetMasterPasswordForm : Form
{
    private readonly TextBox _password = new() { Left = 150, Top = 16, Width = 230, UseSystemPasswordChar = true };
    private readonly TextBox _confirm = new() { Left = 150, Top = 48, Width = 230, UseSystemPasswordChar = true };
    private readonly Label _error = new() { Left = 16, Top = 80, Width = 364, ForeColor = Color.IndianRed };

    public SetMasterPasswordForm()
    {
        Text = "Đặt Master Password";
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterParent;
        MinimizeBox = false;
        MaximizeBox = false;
        ShowInTaskbar = false;
        ClientSize = new Size(400, 150);
        // Save has no DialogResult, so a failed check keeps the form open. The handler sets OK
        // itself only after the password is stored.
        var btnOk = new Button { Text = "Lưu", Left = 214, Top = 108, Width = 80 };
        var btnCancel = new Button { Text = "Hủy", Left = 300, Top = 108, Width = 80, DialogResult = DialogResult.Cancel };
        btnOk.Click += (_, _) =>
        {
            // Only an empty box is rejected; whitespace-only text passes, and there is no length
            // rule.
            if (_password.Text.Length == 0) { _error.Text = "Mật khẩu không được để trống."; return; }
            // The comparison is exact and case-sensitive, so "Abc" and "abc" do not match.
            if (_password.Text != _confirm.Text) { _error.Text = "Hai mật khẩu không khớp."; return; }
            MasterPasswordManager.SetMasterPassword(_password.Text);
            DialogResult = DialogResult.OK;
            Close();
        };
        AcceptButton = btnOk;
        CancelButton = btnCancel;
        Controls.AddRange(new Control[]
        {
            new Label { Text = "Master Password:", Left = 16, Top = 19, Width = 130 }, _password,
            new Label { Text = "Nhập lại:", Left = 16, Top = 51, Width = 130 }, _confirm,
            _error, btnOk, btnCancel,
        });
        ThemeManager.ApplyToControl(this);
    }
}
