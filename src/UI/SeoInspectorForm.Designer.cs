namespace BrowserPro.UI;

partial class SeoInspectorForm
{
    private System.ComponentModel.IContainer components = null;
    private Panel headerPanel=null!; private Label lblTitle=null!,lblScore=null!,lblGrade=null!,lblMetrics=null!;
    private Button btnRefresh=null!,btnExport=null!,btnCopy=null!,btnCrawler=null!,btnKeyword=null!,btnCompare=null!,btnHighlightAlt=null!,btnHighlightHeadings=null!,btnHighlightLinks=null!,btnClearHighlight=null!;
    private TextBox txtFilter=null!; private ComboBox cboCategory=null!; private TabControl tabs=null!; private TabPage tabAudit=null!, tabOverview=null!; private DataGridView grid=null!; private TextBox txtOverview=null!; private StatusStrip status=null!; private ToolStripStatusLabel statusLabel=null!;
    protected override void Dispose(bool disposing){ if(disposing) components?.Dispose(); base.Dispose(disposing); }
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        headerPanel=new Panel();lblTitle=new Label();lblScore=new Label();lblGrade=new Label();lblMetrics=new Label();
        btnRefresh=new Button();btnExport=new Button();btnCopy=new Button();btnCrawler=new Button();btnKeyword=new Button();btnCompare=new Button();btnHighlightAlt=new Button();btnHighlightHeadings=new Button();btnHighlightLinks=new Button();btnClearHighlight=new Button();txtFilter=new TextBox();cboCategory=new ComboBox();
        tabs=new TabControl();tabAudit=new TabPage();tabOverview=new TabPage();grid=new DataGridView();txtOverview=new TextBox();status=new StatusStrip();statusLabel=new ToolStripStatusLabel();
        SuspendLayout();
        headerPanel.Dock=DockStyle.Top;headerPanel.Height=150;headerPanel.Padding=new Padding(16);headerPanel.BackColor=Color.FromArgb(244,248,252);
        lblTitle.Text="Bật SEO V2 – MT SEO Inspector";lblTitle.Font=new Font("Segoe UI",16F,FontStyle.Bold);lblTitle.AutoSize=true;lblTitle.Location=new Point(16,10);
        lblScore.Text="--";lblScore.Font=new Font("Segoe UI",28F,FontStyle.Bold);lblScore.AutoSize=true;lblScore.Location=new Point(18,45);
        lblGrade.Text="Chưa quét";lblGrade.AutoSize=true;lblGrade.Location=new Point(105,64);
        lblMetrics.Text="Words 0  •  Images 0  •  Internal 0  •  External 0  •  DOM 0";lblMetrics.AutoSize=true;lblMetrics.ForeColor=Color.DimGray;lblMetrics.Location=new Point(18,105);
        btnRefresh.Text="↻ Quét V2";btnRefresh.SetBounds(255,14,96,32);btnRefresh.Click+=async(s,e)=>await RefreshAuditAsync();
        btnExport.Text="Xuất HTML";btnExport.SetBounds(359,14,94,32);btnExport.Click+=(s,e)=>ExportHtml();
        btnCopy.Text="Copy tóm tắt";btnCopy.SetBounds(461,14,105,32);btnCopy.Click+=(s,e)=>CopySummary();
        btnCrawler.Text="🕷 Audit site";btnCrawler.SetBounds(574,14,100,32);btnCrawler.Click+=(s,e)=>OpenCrawler();
        btnKeyword.Text="🔎 Keyword";btnKeyword.SetBounds(682,14,92,32);btnKeyword.Click+=(s,e)=>OpenKeyword();
        btnCompare.Text="⇄ Compare";btnCompare.SetBounds(782,14,94,32);btnCompare.Click+=(s,e)=>OpenCompare();
        btnHighlightAlt.Text="Ảnh ALT";btnHighlightAlt.SetBounds(884,14,84,32);btnHighlightAlt.Click+=async(s,e)=>await HighlightAsync("img:not([alt])");
        btnHighlightHeadings.Text="H1–H6";btnHighlightHeadings.SetBounds(976,14,78,32);btnHighlightHeadings.Click+=async(s,e)=>await HighlightAsync("h1,h2,h3,h4,h5,h6");
        btnHighlightLinks.Text="Link rỗng";btnHighlightLinks.SetBounds(1062,14,88,32);btnHighlightLinks.Click+=async(s,e)=>await HighlightAsync("a[href]:empty");
        btnClearHighlight.Text="Bỏ highlight";btnClearHighlight.SetBounds(1158,14,104,32);btnClearHighlight.Click+=async(s,e)=>await ClearHighlightAsync();
        txtFilter.PlaceholderText="Lọc lỗi, tiêu chí, đề xuất...";txtFilter.SetBounds(255,62,310,30);txtFilter.TextChanged+=(s,e)=>ApplyFilter();
        cboCategory.DropDownStyle=ComboBoxStyle.DropDownList;cboCategory.SetBounds(575,62,185,30);cboCategory.SelectedIndexChanged+=(s,e)=>ApplyFilter();
        headerPanel.Controls.AddRange(new Control[]{lblTitle,lblScore,lblGrade,lblMetrics,btnRefresh,btnExport,btnCopy,btnCrawler,btnKeyword,btnCompare,btnHighlightAlt,btnHighlightHeadings,btnHighlightLinks,btnClearHighlight,txtFilter,cboCategory});
        tabs.Dock=DockStyle.Fill;tabAudit.Text="Audit chi tiết";tabOverview.Text="Tổng quan kỹ thuật";
        grid.Dock=DockStyle.Fill;grid.ReadOnly=true;grid.AllowUserToAddRows=false;grid.AllowUserToDeleteRows=false;grid.AutoSizeColumnsMode=DataGridViewAutoSizeColumnsMode.Fill;grid.RowHeadersVisible=false;grid.SelectionMode=DataGridViewSelectionMode.FullRowSelect;
        grid.Columns.Add("Status","");grid.Columns.Add("Category","Nhóm");grid.Columns.Add("Rule","Tiêu chí");grid.Columns.Add("Points","Điểm");grid.Columns.Add("Detail","Chi tiết");grid.Columns.Add("Recommendation","Đề xuất");
        grid.Columns[0].FillWeight=32;grid.Columns[1].FillWeight=68;grid.Columns[2].FillWeight=92;grid.Columns[3].FillWeight=42;grid.Columns[4].FillWeight=115;grid.Columns[5].FillWeight=180;
        txtOverview.Dock=DockStyle.Fill;txtOverview.Multiline=true;txtOverview.ReadOnly=true;txtOverview.ScrollBars=ScrollBars.Vertical;txtOverview.Font=new Font("Consolas",10F);txtOverview.BackColor=Color.White;
        tabAudit.Controls.Add(grid);tabOverview.Controls.Add(txtOverview);tabs.TabPages.AddRange(new[]{tabAudit,tabOverview});
        status.Items.Add(statusLabel);status.Dock=DockStyle.Bottom;
        Controls.Add(tabs);Controls.Add(headerPanel);Controls.Add(status);
        Text="Bật SEO V2 – MT SEO Inspector";MinimumSize=new Size(850,560);StartPosition=FormStartPosition.CenterParent;ClientSize=new Size(1180,740);
        ResumeLayout(false);PerformLayout();
    }
}
