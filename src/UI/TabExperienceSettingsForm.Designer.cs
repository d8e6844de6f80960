namespace BrowserPro.UI
{
    partial class TabExperienceSettingsForm
    {
        private System.ComponentModel.IContainer components = null!;

        private System.Windows.Forms.TableLayoutPanel root = null!;
        private System.Windows.Forms.FlowLayoutPanel options = null!;
        private System.Windows.Forms.CheckBox chkHoverCard = null!;
        private System.Windows.Forms.CheckBox chkWheel = null!;
        private System.Windows.Forms.CheckBox chkMiddleClose = null!;
        private System.Windows.Forms.CheckBox chkDoubleClose = null!;
        private System.Windows.Forms.CheckBox chkHoverClose = null!;
        private System.Windows.Forms.CheckBox chkProtectPinned = null!;
        private System.Windows.Forms.CheckBox chkNewAtEnd = null!;
        private System.Windows.Forms.CheckBox chkInheritGroup = null!;
        private System.Windows.Forms.CheckBox chkDuplicateGroup = null!;
        private System.Windows.Forms.CheckBox chkDuplicatePin = null!;
        private System.Windows.Forms.CheckBox chkDuplicateMute = null!;
        private System.Windows.Forms.CheckBox chkReopenGroup = null!;
        private System.Windows.Forms.CheckBox chkReopenPin = null!;
        private System.Windows.Forms.CheckBox chkReopenMute = null!;
        private System.Windows.Forms.CheckBox chkDomain = null!;
        private System.Windows.Forms.CheckBox chkAge = null!;
        private System.Windows.Forms.CheckBox chkCtrlShiftPage = null!;
        private System.Windows.Forms.NumericUpDown numHoverDelay = null!;
        private System.Windows.Forms.NumericUpDown numMinWidth = null!;
        private System.Windows.Forms.NumericUpDown numMaxWidth = null!;
        private System.Windows.Forms.Label lblHoverDelay = null!;
        private System.Windows.Forms.Label lblMinWidth = null!;
        private System.Windows.Forms.Label lblMaxWidth = null!;
        private System.Windows.Forms.Button btnSave = null!;
        private System.Windows.Forms.Button btnCancel = null!;
        private System.Windows.Forms.FlowLayoutPanel buttons = null!;

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            root = new System.Windows.Forms.TableLayoutPanel();
            options = new System.Windows.Forms.FlowLayoutPanel();
            buttons = new System.Windows.Forms.FlowLayoutPanel();
            chkHoverCard = C("Hiện Hover Card khi rê chuột lên tab");
            chkWheel = C("Cuộn bánh xe trên thanh tab để chuyển tab");
            chkMiddleClose = C("Middle-click đóng tab");
            chkDoubleClose = C("Double-click đóng tab");
            chkHoverClose = C("Chỉ hiện nút đóng ở tab active/hover");
            chkProtectPinned = C("Bảo vệ tab ghim khỏi thao tác đóng thường");
            chkNewAtEnd = C("Tab mới luôn mở ở cuối thanh tab");
            chkInheritGroup = C("Tab mới mở cạnh tab hiện tại kế thừa nhóm");
            chkDuplicateGroup = C("Duplicate kế thừa nhóm");
            chkDuplicatePin = C("Duplicate kế thừa trạng thái ghim");
            chkDuplicateMute = C("Duplicate kế thừa trạng thái mute");
            chkReopenGroup = C("Reopen tab kế thừa nhóm cũ");
            chkReopenPin = C("Reopen tab kế thừa trạng thái ghim");
            chkReopenMute = C("Reopen tab kế thừa trạng thái mute");
            chkDomain = C("Hover Card hiển thị domain");
            chkAge = C("Hover Card hiển thị tuổi/trạng thái tab");
            chkCtrlShiftPage = C("Ctrl+Shift+PageUp/PageDown chuyển tab");
            numHoverDelay = N(150, 2000, 450);
            numMinWidth = N(60, 180, 96);
            numMaxWidth = N(120, 320, 220);
            lblHoverDelay = L("Độ trễ Hover Card (ms):");
            lblMinWidth = L("Chiều rộng tab tối thiểu:");
            lblMaxWidth = L("Chiều rộng tab tối đa:");
            btnSave = new System.Windows.Forms.Button { Text = "Lưu", AutoSize = true };
            btnCancel = new System.Windows.Forms.Button { Text = "Hủy", AutoSize = true, DialogResult = System.Windows.Forms.DialogResult.Cancel };
            btnSave.Click += Save_Click;
            root.Dock = System.Windows.Forms.DockStyle.Fill; root.RowCount = 2; root.ColumnCount = 1;
            root.Padding = new System.Windows.Forms.Padding(12);
            root.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100));
            root.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            options.Dock = System.Windows.Forms.DockStyle.Fill; options.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            options.WrapContents = false; options.AutoScroll = true;
            foreach (var c in new System.Windows.Forms.Control[] { chkHoverCard, lblHoverDelay, numHoverDelay, chkDomain, chkAge, chkWheel, chkMiddleClose, chkDoubleClose, chkHoverClose, chkProtectPinned, chkNewAtEnd, chkInheritGroup, chkDuplicateGroup, chkDuplicatePin, chkDuplicateMute, chkReopenGroup, chkReopenPin, chkReopenMute, chkCtrlShiftPage, lblMinWidth, numMinWidth, lblMaxWidth, numMaxWidth })
                options.Controls.Add(c);
            buttons.Dock = System.Windows.Forms.DockStyle.Fill; buttons.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft; buttons.AutoSize = true;
            buttons.Controls.Add(btnCancel); buttons.Controls.Add(btnSave);
            root.Controls.Add(options, 0, 0); root.Controls.Add(buttons, 0, 1);
            Controls.Add(root);
            AcceptButton = btnSave; CancelButton = btnCancel;
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(560, 640);
            MinimumSize = new System.Drawing.Size(500, 500);
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "BrowserPro - Tab Experience Pro";
        }
        private static System.Windows.Forms.CheckBox C(string text) => new() { Text = text, AutoSize = true, Margin = new System.Windows.Forms.Padding(3, 6, 3, 6) };
        private static System.Windows.Forms.Label L(string text) => new() { Text = text, AutoSize = true, Margin = new System.Windows.Forms.Padding(3, 8, 3, 2) };
        private static System.Windows.Forms.NumericUpDown N(decimal min, decimal max, decimal value) => new() { Minimum = min, Maximum = max, Value = value, Width = 120, Margin = new System.Windows.Forms.Padding(3, 0, 3, 8) };
    }
}
