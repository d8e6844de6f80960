using System.Drawing;
using System.Windows.Forms;

namespace BrowserPro.UI;

partial class QuickLaunchEditForm
{
    private System.ComponentModel.IContainer? components = null;
    private TextBox txtAlias;
    private TextBox txtName;
    private TextBox txtTarget;
    private TextBox txtArgs;
    private ComboBox cboKind;
    private CheckBox chkPinned;
    private Button btnBrowse;
    private Button btnOk;
    private Button btnCancel;

    protected override void Dispose(bool disposing)
    {
        if (disposing) components?.Dispose();
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        this.txtAlias = new TextBox();
        this.txtName = new TextBox();
        this.txtTarget = new TextBox();
        this.txtArgs = new TextBox();
        this.cboKind = new ComboBox();
        this.chkPinned = new CheckBox();
        this.btnBrowse = new Button();
        this.btnOk = new Button();
        this.btnCancel = new Button();

        var lblAlias = new Label { Text = "Alias", Location = new Point(18, 20), AutoSize = true };
        txtAlias.Location = new Point(140, 16); txtAlias.Size = new Size(400, 27);
        var lblName = new Label { Text = "Tên hiển thị", Location = new Point(18, 58), AutoSize = true };
        txtName.Location = new Point(140, 54); txtName.Size = new Size(400, 27);
        var lblKind = new Label { Text = "Loại", Location = new Point(18, 96), AutoSize = true };
        cboKind.Location = new Point(140, 92); cboKind.Size = new Size(220, 28); cboKind.DropDownStyle = ComboBoxStyle.DropDownList;
        var lblTarget = new Label { Text = "Đích / URL", Location = new Point(18, 134), AutoSize = true };
        txtTarget.Location = new Point(140, 130); txtTarget.Size = new Size(315, 27);
        btnBrowse.Text = "Chọn..."; btnBrowse.Location = new Point(463, 129); btnBrowse.Size = new Size(77, 30);
        var lblArgs = new Label { Text = "Tham số", Location = new Point(18, 172), AutoSize = true };
        txtArgs.Location = new Point(140, 168); txtArgs.Size = new Size(400, 27);
        chkPinned.Text = "Ghim lệnh lên đầu"; chkPinned.Location = new Point(140, 207); chkPinned.Size = new Size(180, 28);
        btnOk.Text = "Lưu"; btnOk.Location = new Point(358, 247); btnOk.Size = new Size(86, 34);
        btnCancel.Text = "Hủy"; btnCancel.Location = new Point(454, 247); btnCancel.Size = new Size(86, 34);

        ClientSize = new Size(560, 300);
        MinimumSize = new Size(576, 339);
        StartPosition = FormStartPosition.CenterParent;
        Text = "Thêm / sửa Quick Command";
        AcceptButton = btnOk;
        CancelButton = btnCancel;
        Controls.AddRange([lblAlias, txtAlias, lblName, txtName, lblKind, cboKind, lblTarget, txtTarget, btnBrowse, lblArgs, txtArgs, chkPinned, btnOk, btnCancel]);
    }
}
