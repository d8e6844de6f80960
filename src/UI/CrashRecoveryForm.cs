/*
 * Shows a fixed dialog after an unclean exit so the user can choose how the next start proceeds.
 * Each button handler stores a CrashRecoveryChoice in Choice, sets DialogResult and closes the
 * form, so the caller reads Choice after ShowDialog returns. Only the exit button yields
 * DialogResult.Cancel.
 */
using BrowserPro.Core;

namespace BrowserPro.UI;

public class CrashRecoveryForm : Form
{
    private System.ComponentModel.IContainer? components;

    private readonly Label lblTitle = new();
    private readonly Label lblMessage = new();
    private readonly Label lblSnapshot = new();
    private readonly Button btnSafeStart = new();
    private readonly Button btnBlankExisting = new();
    private readonly Button btnRestore = new();
    private readonly Button btnCancel = new();
    private readonly Panel pnlButtons = new();

    public CrashRecoveryChoice Choice { get; private set; }

    public CrashRecoveryForm(string snapshotFolder)
    {
        InitializeComponent();
        // This runs after InitializeComponent because that method fills the label with placeholder
        // text. A null, empty or whitespace path shows the no-snapshot message instead of the
        // path.
        lblSnapshot.Text = string.IsNullOrWhiteSpace(snapshotFolder)
            ? "Không tạo được bản sao dữ liệu khôi phục. Dữ liệu gốc vẫn được giữ nguyên."
            : "Đã sao lưu trạng thái nhỏ vào: " + snapshotFolder;
    }

    private void btnSafeStart_Click(object? sender, EventArgs e)
    {
        Choice = CrashRecoveryChoice.SafeStartFreshProfile;
        DialogResult = DialogResult.OK;
        Close();
    }

    private void btnBlankExisting_Click(object? sender, EventArgs e)
    {
        Choice = CrashRecoveryChoice.BlankTabExistingProfile;
        DialogResult = DialogResult.OK;
        Close();
    }

    private void btnRestore_Click(object? sender, EventArgs e)
    {
        Choice = CrashRecoveryChoice.RestorePreviousSession;
        DialogResult = DialogResult.OK;
        Close();
    }

    private void btnCancel_Click(object? sender, EventArgs e)
    {
        Choice = CrashRecoveryChoice.Cancel;
        DialogResult = DialogResult.Cancel;
        Close();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
            components?.Dispose();

        base.Dispose(disposing);
    }

    /// <summary>
    /// AcceptButton makes Enter choose safe start and CancelButton makes Escape choose exit. The
    /// four buttons are stacked in one panel at y 0, 48, 90 and 132.
    /// </summary>
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        pnlButtons.SuspendLayout();
        SuspendLayout();

        lblTitle.AutoSize = false;
        lblTitle.Font = new Font("Segoe UI", 16F, FontStyle.Bold);
        lblTitle.Location = new Point(20, 18);
        lblTitle.Size = new Size(650, 38);
        lblTitle.Text = "BrowserPro phát hiện lần thoát trước không sạch";

        lblMessage.AutoSize = false;
        lblMessage.Font = new Font("Segoe UI", 10F);
        lblMessage.Location = new Point(22, 66);
        lblMessage.Size = new Size(646, 88);
        lblMessage.Text =
            "Có thể session hoặc dữ liệu WebView2 cũ đang giữ trạng thái lỗi. " +
            "Safe Start là lựa chọn nên thử đầu tiên: BrowserPro sẽ bỏ qua phiên cũ và dùng một profile WebView2 sạch tạm thời. " +
            "Dữ liệu gốc KHÔNG bị xóa.";

        lblSnapshot.AutoEllipsis = true;
        lblSnapshot.Location = new Point(22, 160);
        lblSnapshot.Size = new Size(646, 42);
        lblSnapshot.Text = "Crash recovery snapshot";

        pnlButtons.Location = new Point(20, 214);
        pnlButtons.Size = new Size(650, 176);
        pnlButtons.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;

        btnSafeStart.Location = new Point(0, 0);
        btnSafeStart.Size = new Size(650, 42);
        btnSafeStart.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
        btnSafeStart.Text = "Mở an toàn - profile WebView2 sạch (khuyên dùng)";
        btnSafeStart.UseVisualStyleBackColor = true;
        btnSafeStart.Click += btnSafeStart_Click;

        btnBlankExisting.Location = new Point(0, 48);
        btnBlankExisting.Size = new Size(650, 36);
        btnBlankExisting.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
        btnBlankExisting.Text = "Mở tab trắng - vẫn dùng profile WebView2 hiện tại";
        btnBlankExisting.UseVisualStyleBackColor = true;
        btnBlankExisting.Click += btnBlankExisting_Click;

        btnRestore.Location = new Point(0, 90);
        btnRestore.Size = new Size(650, 36);
        btnRestore.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
        btnRestore.Text = "Cố khôi phục phiên trước (chỉ dùng nếu dữ liệu chắc chắn tốt)";
        btnRestore.UseVisualStyleBackColor = true;
        btnRestore.Click += btnRestore_Click;

        btnCancel.Location = new Point(0, 132);
        btnCancel.Size = new Size(650, 36);
        btnCancel.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
        btnCancel.Text = "Thoát BrowserPro";
        btnCancel.UseVisualStyleBackColor = true;
        btnCancel.Click += btnCancel_Click;

        pnlButtons.Controls.Add(btnSafeStart);
        pnlButtons.Controls.Add(btnBlankExisting);
        pnlButtons.Controls.Add(btnRestore);
        pnlButtons.Controls.Add(btnCancel);

        AcceptButton = btnSafeStart;
        CancelButton = btnCancel;
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(690, 410);
        Controls.Add(lblTitle);
        Controls.Add(lblMessage);
        Controls.Add(lblSnapshot);
        Controls.Add(pnlButtons);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "CrashRecoveryForm";
        StartPosition = FormStartPosition.CenterScreen;
        Text = "BrowserPro - Crash Recovery";
        pnlButtons.ResumeLayout(false);
        ResumeLayout(false);
    }
}
