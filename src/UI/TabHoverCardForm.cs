/*
 * A small always-on-top preview card that shows a tab's favicon, title, URL and extra details,
 * refreshed through SetContent. A two-column table gives the icon a fixed 42-pixel column and the
 * text panel the rest. The labels are docked to the top in reverse order, so the title ends up
 * first.
 */
using System.Drawing;
using System.Windows.Forms;

namespace BrowserPro.UI
{
    public class TabHoverCardForm : Form
    {
        private System.ComponentModel.IContainer? components = null;

        private PictureBox picIcon = null!;
        private Label lblTitle = null!;
        private Label lblUrl = null!;
        private Label lblDetails = null!;
        private TableLayoutPanel layout = null!;
        private Panel textPanel = null!;

        public TabHoverCardForm()
        {
            InitializeComponent();
        }

        public void SetContent(string title, string url, string details, Image? favicon)
        {
            // A null, empty or whitespace title falls back to a fixed placeholder, while null url
            // or details become empty text.
            lblTitle.Text = string.IsNullOrWhiteSpace(title) ? "Trang mới" : title;
            lblUrl.Text = url ?? "";
            lblDetails.Text = details ?? "";
            // A null favicon clears any previous icon.
            picIcon.Image = favicon;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                components?.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();

            this.layout = new TableLayoutPanel();
            this.picIcon = new PictureBox();
            this.textPanel = new Panel();
            this.lblTitle = new Label();
            this.lblUrl = new Label();
            this.lblDetails = new Label();

            this.SuspendLayout();
            this.layout.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)this.picIcon).BeginInit();
            this.textPanel.SuspendLayout();

            this.layout.Dock = DockStyle.Fill;
            this.layout.ColumnCount = 2;
            this.layout.RowCount = 1;
            this.layout.Padding = new Padding(12);
            this.layout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 42F));
            this.layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));

            this.picIcon.Size = new Size(28, 28);
            this.picIcon.SizeMode = PictureBoxSizeMode.Zoom;
            this.picIcon.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            this.picIcon.Margin = new Padding(2, 4, 8, 0);

            this.textPanel.Dock = DockStyle.Fill;

            this.lblTitle.Dock = DockStyle.Top;
            this.lblTitle.Height = 24;
            this.lblTitle.Font = new Font("Segoe UI", 10F, FontStyle.Bold);
            this.lblTitle.AutoEllipsis = true;

            this.lblUrl.Dock = DockStyle.Top;
            this.lblUrl.Height = 22;
            this.lblUrl.Font = new Font("Segoe UI", 8.5F);
            this.lblUrl.AutoEllipsis = true;

            this.lblDetails.Dock = DockStyle.Top;
            this.lblDetails.Height = 22;
            this.lblDetails.Font = new Font("Segoe UI", 8.5F);
            this.lblDetails.AutoEllipsis = true;

            this.textPanel.Controls.Add(this.lblDetails);
            this.textPanel.Controls.Add(this.lblUrl);
            this.textPanel.Controls.Add(this.lblTitle);

            this.layout.Controls.Add(this.picIcon, 0, 0);
            this.layout.Controls.Add(this.textPanel, 1, 0);

            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(430, 92);
            this.Controls.Add(this.layout);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.Manual;
            this.TopMost = true;
            this.Text = "Tab Preview";

            this.textPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)this.picIcon).EndInit();
            this.layout.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
