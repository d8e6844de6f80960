using System.Windows.Forms;

namespace BrowserPro.UI
{
    partial class TabSearchForm
    {
        private System.ComponentModel.IContainer components = null;
        private TableLayoutPanel rootLayout;
        private Panel headerPanel;
        private Label lblTitle;
        private TextBox txtSearch;
        private Label lblCount;
        private ListView lvTabs;
        private ColumnHeader colTitle;
        private ColumnHeader colDomain;
        private ColumnHeader colGroup;
        private ColumnHeader colState;
        private FlowLayoutPanel actionPanel;
        private Button btnActivate, btnDuplicate, btnPin, btnMute, btnCloseTab, btnRefresh, btnClose;

        protected override void Dispose(bool disposing)
        {
            if (disposing) components?.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            rootLayout = new TableLayoutPanel();
            headerPanel = new Panel();
            lblTitle = new Label();
            txtSearch = new TextBox();
            lblCount = new Label();
            lvTabs = new ListView();
            colTitle = new ColumnHeader();
            colDomain = new ColumnHeader();
            colGroup = new ColumnHeader();
            colState = new ColumnHeader();
            actionPanel = new FlowLayoutPanel();
            btnActivate = new Button();
            btnDuplicate = new Button();
            btnPin = new Button();
            btnMute = new Button();
            btnCloseTab = new Button();
            btnRefresh = new Button();
            btnClose = new Button();

            rootLayout.SuspendLayout();
            headerPanel.SuspendLayout();
            actionPanel.SuspendLayout();
            SuspendLayout();

            // rootLayout
            rootLayout.ColumnCount = 1;
            rootLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            rootLayout.Controls.Add(headerPanel, 0, 0);
            rootLayout.Controls.Add(lvTabs, 0, 1);
            rootLayout.Controls.Add(actionPanel, 0, 2);
            rootLayout.Dock = DockStyle.Fill;
            rootLayout.RowCount = 3;
            rootLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 82F));
            rootLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            rootLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 52F));

            // headerPanel
            headerPanel.Size = new System.Drawing.Size(784, 76);
            headerPanel.Controls.Add(lblCount);
            headerPanel.Controls.Add(txtSearch);
            headerPanel.Controls.Add(lblTitle);
            headerPanel.Dock = DockStyle.Fill;
            headerPanel.Padding = new Padding(12, 8, 12, 6);

            lblTitle.AutoSize = true;
            lblTitle.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
            lblTitle.Location = new System.Drawing.Point(12, 8);
            lblTitle.Text = "Tìm kiếm & quản lý tab";

            txtSearch.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            txtSearch.Font = new System.Drawing.Font("Segoe UI", 10.5F);
            txtSearch.Location = new System.Drawing.Point(12, 41);
            txtSearch.PlaceholderText = "Tìm theo tiêu đề, URL, domain hoặc nhóm tab...";
            txtSearch.Size = new System.Drawing.Size(656, 26);

            lblCount.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            lblCount.AutoSize = true;
            lblCount.Location = new System.Drawing.Point(681, 47);
            lblCount.Text = "0 tab";

            // lvTabs
            lvTabs.Columns.AddRange(new ColumnHeader[] { colTitle, colDomain, colGroup, colState });
            lvTabs.Dock = DockStyle.Fill;
            lvTabs.FullRowSelect = true;
            lvTabs.HideSelection = false;
            lvTabs.MultiSelect = false;
            lvTabs.View = View.Details;

            colTitle.Text = "Tab";
            colTitle.Width = 340;
            colDomain.Text = "Domain";
            colDomain.Width = 180;
            colGroup.Text = "Nhóm";
            colGroup.Width = 130;
            colState.Text = "Trạng thái";
            colState.Width = 120;

            // actionPanel
            actionPanel.Controls.Add(btnActivate);
            actionPanel.Controls.Add(btnDuplicate);
            actionPanel.Controls.Add(btnPin);
            actionPanel.Controls.Add(btnMute);
            actionPanel.Controls.Add(btnCloseTab);
            actionPanel.Controls.Add(btnRefresh);
            actionPanel.Controls.Add(btnClose);
            actionPanel.Dock = DockStyle.Fill;
            actionPanel.Padding = new Padding(8, 8, 8, 4);
            actionPanel.WrapContents = false;

            btnActivate.Text = "Chuyển tới"; btnActivate.Size = new System.Drawing.Size(86, 32);
            btnDuplicate.Text = "Nhân bản"; btnDuplicate.Size = new System.Drawing.Size(82, 32);
            btnPin.Text = "Ghim/Bỏ ghim"; btnPin.Size = new System.Drawing.Size(100, 32);
            btnMute.Text = "Tắt/Bật tiếng"; btnMute.Size = new System.Drawing.Size(100, 32);
            btnCloseTab.Text = "Đóng tab"; btnCloseTab.Size = new System.Drawing.Size(82, 32);
            btnRefresh.Text = "Làm mới"; btnRefresh.Size = new System.Drawing.Size(80, 32);
            btnClose.Text = "Đóng"; btnClose.Size = new System.Drawing.Size(72, 32);

            AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(790, 520);
            Controls.Add(rootLayout);
            KeyPreview = true;
            MinimumSize = new System.Drawing.Size(680, 420);
            Name = "TabSearchForm";
            StartPosition = FormStartPosition.CenterParent;
            Text = "BrowserPro - Tab Search";
            rootLayout.ResumeLayout(false);
            headerPanel.ResumeLayout(false);
            headerPanel.PerformLayout();
            actionPanel.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
