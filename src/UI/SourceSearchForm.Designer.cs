namespace BrowserPro.UI
{
    partial class SourceSearchForm
    {
        private System.ComponentModel.IContainer components = null!;

        private System.Windows.Forms.Panel topPanel = null!;
        private System.Windows.Forms.TextBox txtQuery = null!;
        private System.Windows.Forms.Button btnSearch = null!;
        private System.Windows.Forms.Button btnCopy = null!;
        private System.Windows.Forms.Button btnClose = null!;
        private System.Windows.Forms.CheckBox chkCase = null!;
        private System.Windows.Forms.CheckBox chkRegex = null!;
        private System.Windows.Forms.Label lblStatus = null!;
        private System.Windows.Forms.ListView results = null!;
        private System.Windows.Forms.ColumnHeader colSource = null!;
        private System.Windows.Forms.ColumnHeader colLine = null!;
        private System.Windows.Forms.ColumnHeader colPreview = null!;

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();

            topPanel = new System.Windows.Forms.Panel();
            txtQuery = new System.Windows.Forms.TextBox();
            btnSearch = new System.Windows.Forms.Button();
            btnCopy = new System.Windows.Forms.Button();
            btnClose = new System.Windows.Forms.Button();
            chkCase = new System.Windows.Forms.CheckBox();
            chkRegex = new System.Windows.Forms.CheckBox();
            lblStatus = new System.Windows.Forms.Label();
            results = new System.Windows.Forms.ListView();
            colSource = new System.Windows.Forms.ColumnHeader();
            colLine = new System.Windows.Forms.ColumnHeader();
            colPreview = new System.Windows.Forms.ColumnHeader();

            topPanel.Dock = System.Windows.Forms.DockStyle.Top;
            topPanel.Size = new System.Drawing.Size(792, 72);
            topPanel.Padding = new System.Windows.Forms.Padding(10, 8, 10, 6);

            txtQuery.SetBounds(10, 10, 480, 28);
            txtQuery.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;

            btnSearch.Text = "Tìm tất cả";
            btnSearch.SetBounds(500, 8, 100, 30);
            btnSearch.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            btnCopy.Text = "Copy dòng";
            btnCopy.SetBounds(606, 8, 96, 30);
            btnCopy.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            btnClose.Text = "Đóng";
            btnClose.SetBounds(708, 8, 74, 30);
            btnClose.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;

            chkCase.Text = "Aa";
            chkCase.SetBounds(12, 42, 52, 22);
            chkRegex.Text = "Regex";
            chkRegex.SetBounds(70, 42, 72, 22);
            lblStatus.SetBounds(155, 44, 620, 22);
            lblStatus.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            lblStatus.Text = "Nhập chuỗi để tìm trên toàn bộ source đã nạp.";

            topPanel.Controls.AddRange(new System.Windows.Forms.Control[]
            {
                txtQuery, btnSearch, btnCopy, btnClose, chkCase, chkRegex, lblStatus
            });

            results.Dock = System.Windows.Forms.DockStyle.Fill;
            results.View = System.Windows.Forms.View.Details;
            results.FullRowSelect = true;
            results.HideSelection = false;
            results.MultiSelect = true;
            results.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { colSource, colLine, colPreview });
            colSource.Text = "Nguồn";
            colSource.Width = 150;
            colLine.Text = "Dòng";
            colLine.Width = 70;
            colPreview.Text = "Nội dung";
            colPreview.Width = 700;

            Controls.Add(results);
            Controls.Add(topPanel);

            Text = "BrowserPro - Search All Source";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            MinimumSize = new System.Drawing.Size(760, 480);
            ClientSize = new System.Drawing.Size(980, 650);
            KeyPreview = true;
        }
    }
}
