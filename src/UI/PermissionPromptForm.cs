/*
 * Asks whether a host may use a permission. The caller reads the user's choice from Allowed and
 * Remember after the dialog closes.
 */
namespace BrowserPro.UI;

public class PermissionPromptForm : System.Windows.Forms.Form
{
    private readonly System.Windows.Forms.CheckBox _rememberCheck;

    public bool Allowed { get; private set; }
    public bool Remember => _rememberCheck.Checked;

    public PermissionPromptForm(string host, string permissionLabel)
    {
        Text = "Yêu cầu quyền";
        FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        MinimizeBox = false;
        MaximizeBox = false;
        ClientSize = new System.Drawing.Size(400, 160);
        ShowInTaskbar = false;
        TopMost = true;

        var message = new System.Windows.Forms.Label
        {
            Left = 16,
            Top = 16,
            Width = 368,
            Height = 50,
            Text = host + " muốn truy cập: " + permissionLabel,
        };

        // Remembering is on unless the user clears it. Remember reads this checkbox directly
        // rather than keeping a copy.
        _rememberCheck = new System.Windows.Forms.CheckBox
        {
            Text = "Ghi nhớ lựa chọn cho site này",
            Left = 16,
            Top = 70,
            Width = 300,
            Checked = true,
        };

        var allowBtn = new System.Windows.Forms.Button { Text = "Cho phép", Left = 136, Top = 106, Width = 110 };
        var denyBtn = new System.Windows.Forms.Button { Text = "Từ chối", Left = 254, Top = 106, Width = 110 };

        // Both buttons close with DialogResult.OK, so the result only says that a choice was made
        // and Allowed carries which one. Closing from the title bar leaves Allowed false.
        allowBtn.Click += (s, e) => { Allowed = true; DialogResult = System.Windows.Forms.DialogResult.OK; Close(); };
        denyBtn.Click += (s, e) => { Allowed = false; DialogResult = System.Windows.Forms.DialogResult.OK; Close(); };

        // Pressing Enter counts as Allow.
        AcceptButton = allowBtn;

        Controls.Add(message);
        Controls.Add(_rememberCheck);
        Controls.Add(allowBtn);
        Controls.Add(denyBtn);
        BrowserPro.Core.ThemeManager.ApplyToControl(this);
    }
}
