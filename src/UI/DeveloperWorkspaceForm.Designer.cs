namespace BrowserPro.UI;

partial class DeveloperWorkspaceForm
{
    private System.ComponentModel.IContainer? components = null;
    private ToolStrip tool;
    private ToolStripButton btnCapture,btnRefresh,btnDelete,btnRename,btnExport,btnImport,btnCompareCurrent,btnCompareSelected,btnCopyUrl,btnOpenUrl;
    private ToolStripTextBox txtFilter;
    private SplitContainer splitMain, splitPreview;
    private ListView listSnapshots;
    private ColumnHeader colName,colTime,colHost,colElements,colScripts;
    private TabControl previewTabs;
    private TabPage tabDom,tabHead,tabJs,tabCss,tabInfo;
    private CodeViewerControl viewDom,viewHead,viewJs,viewCss;
    private TextBox txtInfo,txtNotes;
    private Label lblNotes;
    private Button btnSaveNotes;
    private StatusStrip status;
    private ToolStripStatusLabel lblStatus;

    protected override void Dispose(bool disposing) { if (disposing) components?.Dispose(); base.Dispose(disposing); }

    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        tool = new ToolStrip();
        btnCapture = new ToolStripButton("📸 Chụp hiện tại"); btnRefresh = new ToolStripButton("⟳"); btnDelete = new ToolStripButton("Xóa"); btnRename = new ToolStripButton("Đổi tên"); btnExport = new ToolStripButton("Export"); btnImport = new ToolStripButton("Import");
        btnCompareCurrent = new ToolStripButton("⇄ So với hiện tại"); btnCompareSelected = new ToolStripButton("⇄ So 2 snapshot"); btnCopyUrl = new ToolStripButton("Copy URL"); btnOpenUrl = new ToolStripButton("Mở URL"); txtFilter = new ToolStripTextBox { AutoSize = false, Width = 220, ToolTipText = "Lọc theo tên/URL/title" };
        splitMain = new SplitContainer(); splitPreview = new SplitContainer();
        listSnapshots = new ListView();
        colName = new ColumnHeader { Text = "Tên", Width = 210 }; colTime = new ColumnHeader { Text = "Thời gian", Width = 135 }; colHost = new ColumnHeader { Text = "Host", Width = 180 }; colElements = new ColumnHeader { Text = "Elements", Width = 80 }; colScripts = new ColumnHeader { Text = "Scripts", Width = 70 };
        previewTabs = new TabControl(); tabDom = new TabPage("DOM"); tabHead = new TabPage("HEAD"); tabJs = new TabPage("Inline JS"); tabCss = new TabPage("Inline CSS"); tabInfo = new TabPage("Thông tin");
        viewDom = new CodeViewerControl(); viewHead = new CodeViewerControl(); viewJs = new CodeViewerControl(); viewCss = new CodeViewerControl(); txtInfo = new TextBox(); txtNotes = new TextBox(); lblNotes = new Label(); btnSaveNotes = new Button();
        status = new StatusStrip(); lblStatus = new ToolStripStatusLabel { Spring = true, TextAlign = ContentAlignment.MiddleLeft };

        tool.Items.AddRange(new ToolStripItem[] { btnCapture, btnRefresh, new ToolStripSeparator(), new ToolStripLabel("Lọc:"), txtFilter, new ToolStripSeparator(), btnCompareCurrent, btnCompareSelected, new ToolStripSeparator(), btnRename, btnDelete, btnExport, btnImport, new ToolStripSeparator(), btnCopyUrl, btnOpenUrl });
        tool.Dock = DockStyle.Top;
        splitMain.Dock = DockStyle.Fill; splitMain.Size = new Size(1500, 850); splitMain.SplitterDistance = 500; splitMain.Panel1MinSize = 360; splitMain.Panel2MinSize = 520;
        listSnapshots.Dock = DockStyle.Fill; listSnapshots.View = View.Details; listSnapshots.FullRowSelect = true; listSnapshots.HideSelection = false; listSnapshots.MultiSelect = true;
        listSnapshots.Columns.AddRange(new[] { colName, colTime, colHost, colElements, colScripts }); splitMain.Panel1.Controls.Add(listSnapshots);
        splitPreview.Dock = DockStyle.Fill; splitPreview.Size = new Size(996, 850); splitPreview.Orientation = Orientation.Horizontal; splitPreview.SplitterDistance = 560; splitPreview.Panel1MinSize = 300; splitPreview.Panel2MinSize = 100;
        previewTabs.Dock = DockStyle.Fill;
        foreach (var tab in new[] { tabDom, tabHead, tabJs, tabCss }) tab.Controls.Add(tabDom == tab ? viewDom : tabHead == tab ? viewHead : tabJs == tab ? viewJs : viewCss);
        viewDom.Dock = viewHead.Dock = viewJs.Dock = viewCss.Dock = DockStyle.Fill;
        txtInfo.Dock = DockStyle.Fill; txtInfo.Multiline = true; txtInfo.ReadOnly = true; txtInfo.ScrollBars = ScrollBars.Both; txtInfo.WordWrap = false; txtInfo.Font = new Font("Consolas", 10); tabInfo.Controls.Add(txtInfo);
        previewTabs.TabPages.AddRange(new[] { tabDom, tabHead, tabJs, tabCss, tabInfo }); splitPreview.Panel1.Controls.Add(previewTabs);
        lblNotes.Text = "Ghi chú snapshot:"; lblNotes.SetBounds(8, 8, 150, 22); txtNotes.Multiline = true; txtNotes.ScrollBars = ScrollBars.Vertical; txtNotes.SetBounds(8, 32, 730, 74); txtNotes.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right; btnSaveNotes.Text = "Lưu ghi chú"; btnSaveNotes.SetBounds(748, 32, 110, 32); btnSaveNotes.Anchor = AnchorStyles.Top | AnchorStyles.Right; splitPreview.Panel2.Controls.AddRange(new Control[] { lblNotes, txtNotes, btnSaveNotes });
        splitMain.Panel2.Controls.Add(splitPreview);
        status.Items.Add(lblStatus); status.Dock = DockStyle.Bottom;
        Controls.Add(splitMain); Controls.Add(tool); Controls.Add(status);
        Text = "BrowserPro - Developer Workspace Pro"; StartPosition = FormStartPosition.CenterParent; MinimumSize = new Size(1120, 680); ClientSize = new Size(1500, 900); KeyPreview = true;
    }
}
