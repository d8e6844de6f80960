namespace BrowserPro.UI;

public partial class DomMutationMonitorForm
{
    private System.ComponentModel.IContainer components = null!;
    private System.Windows.Forms.ToolStrip tool = null!;
    private System.Windows.Forms.ToolStripButton btnStart = null!,
btnStop = null!,
btnClear = null!,
btnCopy = null!,
btnExport = null!,
btnHighlight = null!;
    private System.Windows.Forms.ToolStripComboBox cboType = null!;
    private System.Windows.Forms.ToolStripTextBox txtFilter = null!;
    private System.Windows.Forms.ListView list = null!;
    private System.Windows.Forms.ColumnHeader colTime = null!,
colType = null!,
colTarget = null!,
colDetail = null!;
    /// <summary>
    /// Owned by components so it is disposed with the form; its 500 ms interval sets the poll rate.
    /// </summary>
    private System.Windows.Forms.Timer timer = null!;
    private System.Windows.Forms.StatusStrip status = null!;
    private System.Windows.Forms.ToolStripStatusLabel lblStatus = null!;

    protected override void Dispose(bool disposing)
    {
        if (disposing)
            components?.Dispose();
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        tool = new System.Windows.Forms.ToolStrip();
        btnStart = new System.Windows.Forms.ToolStripButton("▶ Start");
        btnStop = new System.Windows.Forms.ToolStripButton("■ Stop") { Enabled = false };
        btnClear = new System.Windows.Forms.ToolStripButton("Xóa");
        btnCopy = new System.Windows.Forms.ToolStripButton("Copy");
        btnExport = new System.Windows.Forms.ToolStripButton("Export CSV");
        btnHighlight = new System.Windows.Forms.ToolStripButton("Highlight target");
        cboType = new System.Windows.Forms.ToolStripComboBox
        {
            DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList,
            Width = 110
        };
        cboType.Items.AddRange(new object[] { "Tất cả", "childList", "attributes", "characterData" });
        cboType.SelectedIndex = 0;
        txtFilter = new System.Windows.Forms.ToolStripTextBox
        {
            AutoSize = false,
            Width = 220,
            ToolTipText = "Lọc target/detail"
        };
        tool.Items.AddRange(new System.Windows.Forms.ToolStripItem[]
        {
            btnStart, btnStop, btnClear,
            new System.Windows.Forms.ToolStripSeparator(),
            new System.Windows.Forms.ToolStripLabel("Loại:"), cboType,
            new System.Windows.Forms.ToolStripLabel("Lọc:"), txtFilter,
            new System.Windows.Forms.ToolStripSeparator(),
            btnCopy, btnHighlight, btnExport
        });
        tool.Dock = System.Windows.Forms.DockStyle.Top;

        list = new System.Windows.Forms.ListView
        {
            Dock = System.Windows.Forms.DockStyle.Fill,
            View = System.Windows.Forms.View.Details,
            FullRowSelect = true,
            HideSelection = false,
            VirtualMode = false
        };
        colTime = new System.Windows.Forms.ColumnHeader { Text = "Thời gian", Width = 110 };
        colType = new System.Windows.Forms.ColumnHeader { Text = "Loại", Width = 110 };
        colTarget = new System.Windows.Forms.ColumnHeader { Text = "Target", Width = 330 };
        colDetail = new System.Windows.Forms.ColumnHeader { Text = "Chi tiết", Width = 700 };
        list.Columns.AddRange(new[] { colTime, colType, colTarget, colDetail });

        timer = new System.Windows.Forms.Timer(components) { Interval = 500 };

        status = new System.Windows.Forms.StatusStrip();
        lblStatus = new System.Windows.Forms.ToolStripStatusLabel
        {
            Spring = true,
            TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
            Text = "Chưa theo dõi"
        };
        status.Items.Add(lblStatus);

        Controls.Add(list);
        Controls.Add(tool);
        Controls.Add(status);
        Text = "BrowserPro - DOM Mutation Monitor";
        StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        MinimumSize = new System.Drawing.Size(980, 560);
        ClientSize = new System.Drawing.Size(1320, 760);
        KeyPreview = true;
    }
}
