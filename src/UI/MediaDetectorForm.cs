/*
 * Shows the media items recorded on one browser tab in a read-only grid, newest first, and offers
 * download, copy URL, open in a new tab and refresh for the selected row. RefreshItems wraps each
 * item in a MediaRow, rebinds the grid through the shared BindingSource and updates the count
 * label. The constructor calls it once after the controls are built, and the refresh button calls
 * it again. Download and new-tab requests go to the owning MainForm, and the download button is
 * enabled only while the selected item is a direct file.
 */
#pragma warning disable CS8618, CS8622, CS1591
using BrowserPro.Controls;
using BrowserPro.Models;
namespace BrowserPro.UI
{
    /// <summary>
    /// Floating panel showing media found on the current page.
    /// </summary>
    public class MediaDetectorForm : Form
    {
        private readonly MainForm _owner;
        private readonly BrowserTab _tab;
        private readonly BindingSource _source = new();
        private System.ComponentModel.IContainer? components = null;
        private Label lblTitle;
        private Label lblSummary;
        private DataGridView grid;
        private FlowLayoutPanel actions;
        private Button btnDownload;
        private Button btnCopy;
        private Button btnOpen;
        private Button btnRefresh;
        private Label lblNotice;

        public MediaDetectorForm(MainForm owner, BrowserTab tab)
        {
            _owner = owner;
            _tab = tab;
            InitializeComponent();
            // This must come after InitializeComponent, because RefreshItems writes to the grid,
            // the summary label and the download button.
            RefreshItems();
        }

        private void RefreshItems()
        {
            // ToList takes a snapshot at call time, so items detected later appear only after
            // another refresh.
            var rows = _tab.DetectedMedia
                .OrderByDescending(x => x.DetectedAt)
                .Select(x => new MediaRow(x))
                .ToList();
            _source.DataSource = rows;
            grid.DataSource = _source;
            lblSummary.Text = $"Phát hiện {rows.Count} luồng media trong tab hiện tại";
            // When the list is empty there is no current row, so Selected is null and the chain
            // falls back to false, which leaves download disabled.
            btnDownload.Enabled = Selected?.Item.IsDirectFile ?? false;
        }

        /// <summary>
        /// Null when the grid has no current row.
        /// </summary>
        private MediaRow? Selected => grid.CurrentRow?.DataBoundItem as MediaRow;

        private async void btnDownload_Click(object? sender, EventArgs e)
        {
            // The row is captured before the await, so the download uses the item that was
            // selected at click time even if the selection changes meanwhile.
            var item = Selected;
            if (item is null) return;
            await _owner.DownloadDetectedMediaAsync(item.Item, this);
        }

        private void btnCopy_Click(object? sender, EventArgs e)
        {
            var item = Selected;
            if (item is not null) Clipboard.SetText(item.Item.Url);
        }

        private void btnOpen_Click(object? sender, EventArgs e)
        {
            var item = Selected;
            if (item is not null) _owner.OpenUrlInNewTab(item.Item.Url, false);
        }

        private void btnRefresh_Click(object? sender, EventArgs e) => RefreshItems();
        private void grid_SelectionChanged(object? sender, EventArgs e) =>
            btnDownload.Enabled = Selected?.Item.IsDirectFile ?? false;

        protected override void Dispose(bool disposing)
        {
            if (disposing) components?.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.lblTitle = new Label { Text = "🎬 Video / Media Detector", Dock = DockStyle.Top, Height = 42, Font = new Font("Segoe UI", 15, FontStyle.Bold), Padding = new Padding(12, 8, 0, 0) };
            this.lblSummary = new Label { Dock = DockStyle.Top, Height = 30, Padding = new Padding(12, 6, 0, 0), Text = "Đang dò media..." };
            this.lblNotice = new Label { Dock = DockStyle.Bottom, Height = 42, Padding = new Padding(12, 7, 12, 0), Text = "Chỉ tải file media trực tiếp mà bạn có quyền tải. HLS/DASH/DRM được nhận diện nhưng BrowserPro không vượt cơ chế bảo vệ nội dung." };

            this.grid = new DataGridView
            {
                Dock = DockStyle.Fill,
                ReadOnly = true,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                AutoGenerateColumns = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                MultiSelect = false,
                RowHeadersVisible = false
            };
            grid.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = nameof(MediaRow.Type), HeaderText = "Loại", Width = 80 });
            grid.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = nameof(MediaRow.File), HeaderText = "Tên", Width = 180 });
            grid.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = nameof(MediaRow.Host), HeaderText = "Host", Width = 150 });
            grid.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = nameof(MediaRow.Url), HeaderText = "URL", AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill });
            grid.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = nameof(MediaRow.Time), HeaderText = "Giờ", Width = 72 });
            grid.SelectionChanged += grid_SelectionChanged;

            actions = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 48, FlowDirection = FlowDirection.LeftToRight, Padding = new Padding(8) };
            btnDownload = new Button { Text = "⬇ Tải file", Width = 110, Height = 30 };
            btnCopy = new Button { Text = "Sao chép URL", Width = 120, Height = 30 };
            btnOpen = new Button { Text = "Mở tab mới", Width = 110, Height = 30 };
            btnRefresh = new Button { Text = "Làm mới", Width = 90, Height = 30 };
            btnDownload.Click += btnDownload_Click;
            btnCopy.Click += btnCopy_Click;
            btnOpen.Click += btnOpen_Click;
            btnRefresh.Click += btnRefresh_Click;
            actions.Controls.AddRange([btnDownload, btnCopy, btnOpen, btnRefresh]);

            this.Controls.Add(grid);
            this.Controls.Add(actions);
            this.Controls.Add(lblNotice);
            this.Controls.Add(lblSummary);
            this.Controls.Add(lblTitle);
            Text = "BrowserPro - Video Detector";
            StartPosition = FormStartPosition.CenterParent;
            Width = 980; Height = 580; MinimumSize = new Size(720, 420);
        }

        /// <summary>
        /// Exposes display strings under the names the grid columns bind to through
        /// DataPropertyName; Time keeps only the clock part, so a detection at 14:05:09 shows as
        /// "14:05:09".
        /// </summary>
        private sealed class MediaRow
        {
            public DetectedMediaItem Item { get; }
            public string Type => Item.Kind.ToString();
            public string File => Item.SuggestedFileName;
            public string Host => Item.Host;
            public string Url => Item.Url;
            public string Time => Item.DetectedAt.ToString("HH:mm:ss");
            public MediaRow(DetectedMediaItem item) => Item = item;
        }
    }
}
