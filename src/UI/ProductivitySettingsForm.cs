/*
 * Edits the productivity options held in SettingsManager.Current. The constructor builds the
 * controls, copies each setting into a checkbox or the numeric box, and wires OK to write every
 * value back and call SettingsManager.Save. Cancel only closes the dialog through its
 * DialogResult, so the settings stay untouched.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using BrowserPro.Core;

namespace BrowserPro.UI;

public class ProductivitySettingsForm : Form {
    private CheckBox chkShowToolbarButton;
    private CheckBox chkTopMost;
    private CheckBox chkAutoRefresh;
    private CheckBox chkConfirmBatch;
    private CheckBox chkShowStatus;
    private NumericUpDown numRefreshMs;
    private Label lblRefresh;
    private Button btnOk;
    private Button btnCancel;
    private TableLayoutPanel layout;
    private FlowLayoutPanel buttons;

    public ProductivitySettingsForm() {
        InitializeComponent();
        var settings = SettingsManager.Current;
        chkShowToolbarButton.Checked = settings.ShowProductivityButton;
        chkTopMost.Checked = settings.ProductivityHubTopMost;
        chkAutoRefresh.Checked = settings.ProductivityAutoRefreshTabs;
        // Setting Value outside Minimum..Maximum throws, so the stored value is clamped to
        // 500..10000 first; for example, 200 becomes 500 and 20000 becomes 10000. This needs
        // InitializeComponent to have run, because it reads Maximum.
        numRefreshMs.Value = Math.Clamp(settings.ProductivityRefreshMs, 500, (int)numRefreshMs.Maximum);
        chkConfirmBatch.Checked = settings.ProductivityConfirmBatchClose;
        chkShowStatus.Checked = settings.ProductivityShowPageStatus;
        btnOk.Click += (_, _) => SaveSettings();
    }

    private void SaveSettings() {
        var settings = SettingsManager.Current;
        settings.ShowProductivityButton = chkShowToolbarButton.Checked;
        settings.ProductivityHubTopMost = chkTopMost.Checked;
        settings.ProductivityAutoRefreshTabs = chkAutoRefresh.Checked;
        settings.ProductivityRefreshMs = (int)numRefreshMs.Value;
        settings.ProductivityConfirmBatchClose = chkConfirmBatch.Checked;
        settings.ProductivityShowPageStatus = chkShowStatus.Checked;
        SettingsManager.Save();
    }

    /// <summary>
    /// Rows 0 to 5 size to their content, and row 6 takes the remaining height so the options stay
    /// at the top. The numeric box is configured between BeginInit and EndInit.
    /// </summary>
    private void InitializeComponent() {
        SuspendLayout();
        layout = new TableLayoutPanel { Dock = DockStyle.Fill, Padding = new Padding(16), ColumnCount = 2, RowCount = 7 };
        layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 72));
        layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 28));
        for (var i = 0; i < 6; i++) layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));

        chkShowToolbarButton = new CheckBox {
            Text = "Hiện nút ⚡ Productivity Hub trên toolbar", AutoSize = true, Margin = new Padding(4, 8, 4, 8)
        };
        layout.SetColumnSpan(chkShowToolbarButton, 2);
        layout.Controls.Add(chkShowToolbarButton, 0, 0);

        chkTopMost = new CheckBox {
            Text = "Productivity Hub luôn nổi trên cửa sổ trình duyệt", AutoSize = true, Margin = new Padding(4, 8, 4, 8)
        };
        layout.SetColumnSpan(chkTopMost, 2);
        layout.Controls.Add(chkTopMost, 0, 1);

        chkAutoRefresh = new CheckBox {
            Text = "Tự làm mới danh sách tab khi Hub đang mở", AutoSize = true, Margin = new Padding(4, 8, 4, 8)
        };
        layout.SetColumnSpan(chkAutoRefresh, 2);
        layout.Controls.Add(chkAutoRefresh, 0, 2);

        lblRefresh = new Label { Text = "Chu kỳ làm mới danh sách tab (ms):", AutoSize = true, Anchor = AnchorStyles.Left };
        layout.Controls.Add(lblRefresh, 0, 3);
        numRefreshMs = new NumericUpDown();
        ((ISupportInitialize)numRefreshMs).BeginInit();
        numRefreshMs.Minimum = 500;
        numRefreshMs.Maximum = 10000;
        numRefreshMs.Increment = 250;
        numRefreshMs.Width = 110;
        numRefreshMs.Anchor = AnchorStyles.Left;
        layout.Controls.Add(numRefreshMs, 1, 3);

        chkConfirmBatch = new CheckBox {
            Text = "Hỏi xác nhận trước các lệnh đóng nhiều tab", AutoSize = true, Margin = new Padding(4, 8, 4, 8)
        };
        layout.SetColumnSpan(chkConfirmBatch, 2);
        layout.Controls.Add(chkConfirmBatch, 0, 4);

        chkShowStatus = new CheckBox {
            Text = "Hiện trạng thái pin/mute/sleep/shield/media của trang", AutoSize = true, Margin = new Padding(4, 8, 4, 8)
        };
        layout.SetColumnSpan(chkShowStatus, 2);
        layout.Controls.Add(chkShowStatus, 0, 5);

        buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 46, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(8) };
        btnOk = new Button { Text = "Lưu", Width = 90, DialogResult = DialogResult.OK };
        btnCancel = new Button { Text = "Hủy", Width = 90, DialogResult = DialogResult.Cancel };
        buttons.Controls.Add(btnOk);
        buttons.Controls.Add(btnCancel);

        AutoScaleMode = AutoScaleMode.Dpi;
        ClientSize = new Size(560, 330);
        MinimumSize = new Size(500, 300);
        StartPosition = FormStartPosition.CenterParent;
        Text = "Productivity Hub Pro — Cài đặt";
        Controls.Add(layout);
        Controls.Add(buttons);
        AcceptButton = btnOk;
        CancelButton = btnCancel;
        ((ISupportInitialize)numRefreshMs).EndInit();
        ResumeLayout(false);
    }
}
