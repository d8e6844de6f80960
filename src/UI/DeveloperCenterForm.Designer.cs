namespace BrowserPro.UI;

public partial class DeveloperCenterForm
{
    private System.ComponentModel.IContainer? components = null;
    private ToolStrip toolStrip = null!;
    private ToolStripButton btnRefresh = null!, btnPause = null!, btnAutoScroll = null!, btnErrorsOnly = null!, btnClear = null!, btnCopy = null!, btnCopyUrl = null!, btnCopyCurl = null!, btnCopyPowerShell = null!, btnOpenUrl = null!, btnSummary = null!, btnDebugLab = null!, btnViewSource = null!, btnDevTools = null!, btnClearFilter = null!;
    private ToolStripDropDownButton btnExport = null!;
    private ToolStripMenuItem exportTxtMenu = null!, exportJsonMenu = null!, exportCsvMenu = null!;
    private ToolStripSeparator sep1 = null!;
    private ToolStripLabel lblFilter = null!;
    private ToolStripComboBox cmbKind = null!;
    private ToolStripTextBox txtFilter = null!;
    private SplitContainer split = null!;
    private DataGridView grid = null!;
    private RichTextBox txtDetails = null!;
    private StatusStrip statusStrip = null!;
    private ToolStripStatusLabel statusLabel = null!;
    private System.Windows.Forms.Timer refreshTimer = null!;
    protected override void Dispose(bool disposing) { if (disposing) components?.Dispose(); base.Dispose(disposing); }
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        toolStrip = new ToolStrip(); btnRefresh = new ToolStripButton("⟳"); btnPause = new ToolStripButton("⏸ Pause") { CheckOnClick = true }; btnAutoScroll = new ToolStripButton("Auto-scroll") { CheckOnClick = true, Checked = true }; btnErrorsOnly = new ToolStripButton("Errors only") { CheckOnClick = true }; btnClear = new ToolStripButton("Xóa log"); btnCopy = new ToolStripButton("Copy dòng"); btnCopyUrl = new ToolStripButton("Copy URL"); btnCopyCurl = new ToolStripButton("cURL"); btnCopyPowerShell = new ToolStripButton("PowerShell"); btnOpenUrl = new ToolStripButton("Mở URL"); btnExport = new ToolStripDropDownButton("Xuất"); exportTxtMenu = new ToolStripMenuItem("TXT report"); exportJsonMenu = new ToolStripMenuItem("JSON"); exportCsvMenu = new ToolStripMenuItem("CSV"); btnSummary = new ToolStripButton("Tóm tắt"); btnDebugLab = new ToolStripButton("🧪 Debug Lab"); btnViewSource = new ToolStripButton("</> Source Pro"); btnDevTools = new ToolStripButton("F12 DevTools"); sep1=new ToolStripSeparator(); lblFilter=new ToolStripLabel("Loại:"); cmbKind=new ToolStripComboBox{DropDownStyle=ComboBoxStyle.DropDownList,Width=120}; txtFilter=new ToolStripTextBox{AutoSize=false,Width=210,ToolTipText="Lọc URL / message / details"}; btnClearFilter=new ToolStripButton("×"){ToolTipText="Xóa bộ lọc"};
        split=new SplitContainer{Size=new System.Drawing.Size(1360,800),Dock=DockStyle.Fill,Orientation=Orientation.Horizontal,SplitterDistance=430,Panel1MinSize=180,Panel2MinSize=100}; grid=new DataGridView{Dock=DockStyle.Fill,ReadOnly=true,AllowUserToAddRows=false,AllowUserToDeleteRows=false,AllowUserToResizeRows=false,SelectionMode=DataGridViewSelectionMode.FullRowSelect,MultiSelect=true,AutoGenerateColumns=false,RowHeadersVisible=false,ClipboardCopyMode=DataGridViewClipboardCopyMode.EnableWithoutHeaderText}; txtDetails=new RichTextBox{Dock=DockStyle.Fill,ReadOnly=true,Font=new Font("Consolas",9.5f),WordWrap=false,BorderStyle=BorderStyle.None}; statusStrip=new StatusStrip(); statusLabel=new ToolStripStatusLabel{Spring=true,TextAlign=System.Drawing.ContentAlignment.MiddleLeft}; refreshTimer=new System.Windows.Forms.Timer(components){Interval=500,Enabled=true};
        grid.Columns.Add(new DataGridViewTextBoxColumn{Name="Time",HeaderText="Time",Width=92}); grid.Columns.Add(new DataGridViewTextBoxColumn{Name="Kind",HeaderText="Type",Width=102}); grid.Columns.Add(new DataGridViewTextBoxColumn{Name="Method",HeaderText="Method",Width=65}); grid.Columns.Add(new DataGridViewTextBoxColumn{Name="Status",HeaderText="Status",Width=60}); grid.Columns.Add(new DataGridViewTextBoxColumn{Name="Message",HeaderText="Message",Width=275}); grid.Columns.Add(new DataGridViewTextBoxColumn{Name="Url",HeaderText="URL",AutoSizeMode=DataGridViewAutoSizeColumnMode.Fill,MinimumWidth=240});
        cmbKind.Items.AddRange(new object[]{"Tất cả","Navigation","Network","Console","JavaScriptError","Process","Source","Security","Shield","Media","Info"}); cmbKind.SelectedIndex=0; btnExport.DropDownItems.AddRange(new ToolStripItem[]{exportTxtMenu,exportJsonMenu,exportCsvMenu}); toolStrip.Items.AddRange(new ToolStripItem[]{btnRefresh,btnPause,btnAutoScroll,btnErrorsOnly,btnClear,new ToolStripSeparator(),btnCopy,btnCopyUrl,btnCopyCurl,btnCopyPowerShell,btnOpenUrl,btnExport,btnSummary,new ToolStripSeparator(),btnDebugLab,btnViewSource,btnDevTools,sep1,lblFilter,cmbKind,new ToolStripLabel("Tìm:"),txtFilter,btnClearFilter}); split.Panel1.Controls.Add(grid); split.Panel2.Controls.Add(txtDetails); statusStrip.Items.Add(statusLabel); Controls.Add(split); Controls.Add(toolStrip); Controls.Add(statusStrip); toolStrip.Dock=DockStyle.Top; statusStrip.Dock=DockStyle.Bottom; Text="BrowserPro - Developer Center"; StartPosition=FormStartPosition.CenterParent; MinimumSize=new System.Drawing.Size(980,590); ClientSize=new System.Drawing.Size(1360,800);
    }
}
