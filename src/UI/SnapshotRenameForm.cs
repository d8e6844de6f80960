using BrowserPro.Core;

namespace BrowserPro.UI;

/// <summary>
/// Renames a source snapshot of the Developer Workspace.
/// </summary>
public class SnapshotRenameForm : Form
{
    private readonly TextBox _name = new() { Left = 16, Top = 40, Width = 368 };

    public string SnapshotName => _name.Text.Trim();

    public SnapshotRenameForm(string currentName)
    {
        Text = "Đổi tên snapshot";
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterParent;
        MinimizeBox = false;
        MaximizeBox = false;
        ShowInTaskbar = false;
        ClientSize = new Size(400, 120);
        _name.Text = currentName;
        var btnOk = new Button { Text = "OK", Left = 216, Top = 80, Width = 80, DialogResult = DialogResult.OK };
        var btnCancel = new Button { Text = "Hủy", Left = 304, Top = 80, Width = 80, DialogResult = DialogResult.Cancel };
        AcceptButton = btnOk;
        CancelButton = btnCancel;
        Controls.AddRange(new Control[] { new Label { Text = "Tên mới:", Left = 16, Top = 16, Width = 368 }, _name, btnOk, btnCancel });
        ThemeManager.ApplyToControl(this);
        Load += (_, _) => _name.SelectAll();
    }
}
