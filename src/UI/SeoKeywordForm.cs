/*
 * Windows Forms dialog that scores the page shown in a WebView2 against a typed keyword. Analyze
 * sends the browser and the keyword to SeoKeywordService and stores the result in _r. Render then
 * fills the score label, the stats line and both grids from that result. Copy and HTML export read
 * the same _r and do nothing until an analysis has succeeded. Highlight runs on its own, injecting
 * a script into the live page.
 */
using BrowserPro.Core;
using Microsoft.Web.WebView2.WinForms;
using System.Text;

namespace BrowserPro.UI;

public class SeoKeywordForm : Form
{
    readonly WebView2 _web;
    /// <summary>
    /// Stays null until the first successful analysis. It is assigned only after the await
    /// completes, so a failed run keeps the previous result.
    /// </summary>
    SeoKeywordResult? _r;
    TextBox txtKeyword = null!;
    Button btnAnalyze = null!, btnHighlight = null!, btnCopy = null!, btnExport = null!;
    Label lblScore = null!, lblStats = null!;
    DataGridView grid = null!, gridTerms = null!;
    StatusStrip status = null!;
    ToolStripStatusLabel statusLabel = null!;

    public SeoKeywordForm(WebView2 web)
    {
        _web = web; InitializeComponent(); BrandingService.ApplyToForm(this);
    }

    private async Task AnalyzeAsync()
    {
        try
        {
            // The button stays disabled while the service runs. The finally block re-enables it
            // even when an exception is shown in the status bar.
            btnAnalyze.Enabled=false; statusLabel.Text="Đang phân tích từ khóa và nội dung...";
            _r = await SeoKeywordService.AnalyzeAsync(_web, txtKeyword.Text);
            Render();
        }
        catch(Exception ex){statusLabel.Text=ex.Message;}
        finally{btnAnalyze.Enabled=true;}
    }

    private void Render()
    {
        if(_r is null) return;
        lblScore.Text=$"{_r.Score}/100";
        // Colour bands: 85 shows green, 65 shows orange, and 59 or below shows red.
        lblScore.ForeColor=_r.Score>=80?Color.SeaGreen:_r.Score>=60?Color.DarkOrange:Color.Firebrick;
        lblStats.Text=$"Keyword {_r.KeywordCount} • Words {_r.WordCount:N0} • Density {_r.Density:F2}% • Title {_r.TitleCount} • H1 {_r.H1Count} • H2 {_r.H2Count}";
        grid.Rows.Clear();
        foreach(var x in _r.Items)
            grid.Rows.Add(x.Status=="PASS"?"✓":"⚠", x.Area, $"{x.Points}/{x.Max}", x.Detail, x.Advice);
        gridTerms.Rows.Clear();
        // Each top term is a key/value pair, written to the grid as the term and its count.
        foreach(var t in _r.TopTerms)gridTerms.Rows.Add(t.Key,t.Value);
        statusLabel.Text=$"{_r.Url} • Content SEO Score {_r.Score}/100 • Điểm tham khảo, không phải Google ranking score.";
    }

    private async Task HighlightAsync()
    {
        if(string.IsNullOrWhiteSpace(txtKeyword.Text))return;
        // Serialising to JSON turns the trimmed keyword into a quoted JavaScript string literal,
        // so quotes or backslashes typed in the box do not break the injected script.
        var k=System.Text.Json.JsonSerializer.Serialize(txtKeyword.Text.Trim());
        try
        {
            // The script first replaces the style element with the id __mtkw. It then walks the
            // page's text nodes outside SCRIPT, STYLE and TEXTAREA that contain the keyword,
            // ignoring case. In each of the first 300 matching nodes, only the first occurrence is
            // wrapped in a mark. Any script failure is swallowed.
            await _web.CoreWebView2.ExecuteScriptAsync(
                "(()=>{let id='__mtkw';document.getElementById(id)?.remove();let s=document.createElement('style');s.id=id;s.textContent='mark.__mtkw{background:#ffe082!important;color:#111!important}';document.head.appendChild(s);let k="+k+".toLowerCase();let w=document.createTreeWalker(document.body,NodeFilter.SHOW_TEXT);let a=[];while(w.nextNode()){let n=w.currentNode;if(n.parentElement&& !['SCRIPT','STYLE','TEXTAREA'].includes(n.parentElement.tagName)&&n.nodeValue.toLowerCase().includes(k))a.push(n)}a.slice(0,300).forEach(n=>{let t=n.nodeValue,i=t.toLowerCase().indexOf(k);if(i<0)return;let m=document.createElement('mark');m.className='__mtkw';m.textContent=t.substring(i,i+k.length);let r=document.createDocumentFragment();r.append(t.substring(0,i),m,t.substring(i+k.length));n.replaceWith(r)})})()");
            statusLabel.Text="Đã highlight tối đa 300 vị trí văn bản phù hợp.";
        }catch{}
    }

    private void CopyResult()
    {
        if(_r is null)return;
        Clipboard.SetText($"Content SEO Score: {_r.Score}/100\r\nKeyword: {_r.Keyword}\r\nDensity: {_r.Density:F2}%\r\n"+string.Join("\r\n",_r.Items.Select(x=>$"{x.Status}\t{x.Area}\t{x.Detail}\t{x.Advice}")));
        statusLabel.Text="Đã copy báo cáo content SEO.";
    }

    private void ExportHtml()
    {
        if(_r is null)return;
        using var sfd=new SaveFileDialog(){Filter="HTML|*.html",FileName="mt-seo-keyword-content.html"};
        if(sfd.ShowDialog(this)!=DialogResult.OK)return;
        // Doubled braces produce literal CSS braces inside the interpolated string. Text fields go
        // through E, while numeric fields are inserted directly.
        var sb=new StringBuilder($"<!doctype html><meta charset=utf-8><title>MT Content SEO</title><style>body{{font:15px Segoe UI;max-width:1000px;margin:30px auto}}table{{border-collapse:collapse;width:100%}}td,th{{border:1px solid #ddd;padding:8px}}</style><h1>Content SEO Score: {_r.Score}/100</h1><p>Keyword: <b>{E(_r.Keyword)}</b> • Density {_r.Density:F2}% • Words {_r.WordCount}</p><table><tr><th>Status</th><th>Khu vực</th><th>Điểm</th><th>Chi tiết</th><th>Khuyến nghị</th></tr>");
        foreach(var x in _r.Items) sb.Append($"<tr><td>{x.Status}</td><td>{E(x.Area)}</td><td>{x.Points}/{x.Max}</td><td>{E(x.Detail)}</td><td>{E(x.Advice)}</td></tr>");
        sb.Append("</table><h2>Top terms</h2><p>"+string.Join(" • ",_r.TopTerms.Select(x=>$"{E(x.Key)} ({x.Value})"))+"</p><small>Phân tích từ khóa là tín hiệu biên tập, không nên dùng để nhồi từ khóa.</small>");
        File.WriteAllText(sfd.FileName,sb.ToString(),Encoding.UTF8); statusLabel.Text="Đã xuất HTML.";
    }

    /// <summary>
    /// Escapes HTML special characters so report text cannot add markup to the exported file.
    /// </summary>
    static string E(string s)=>System.Net.WebUtility.HtmlEncode(s);
    
    protected override void Dispose(bool disposing)
    {
        if(disposing) components?.Dispose();
        base.Dispose(disposing);
    }

    private System.ComponentModel.IContainer components = null!;
/// <summary>
/// Builds the whole layout in code. The fill-docked split is added before the top panel and the
/// status strip, which then take their docked edges.
/// </summary>
private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        Panel top=new(){Dock=DockStyle.Top,Height=112,Padding=new Padding(14)};
        txtKeyword=new TextBox(){Left=14,Top=14,Width=360,PlaceholderText="Nhập từ khóa mục tiêu..."};
        btnAnalyze=B("Phân tích",384,12,90);btnHighlight=B("Highlight",482,12,90);btnCopy=B("Copy",580,12,75);btnExport=B("HTML",663,12,75);
        lblScore=new Label(){Text="--/100",Left=760,Top=8,AutoSize=true,Font=new Font("Segoe UI",22,FontStyle.Bold)};
        lblStats=new Label(){Text="Keyword 0 • Words 0 • Density 0%",Left=16,Top=62,AutoSize=true,Font=new Font("Segoe UI Semibold",10)};
        top.Controls.AddRange(new Control[]{txtKeyword,btnAnalyze,btnHighlight,btnCopy,btnExport,lblScore,lblStats});
        var split=new SplitContainer(){Dock=DockStyle.Fill,Orientation=Orientation.Vertical,Width=1150,SplitterDistance=800,Panel1MinSize=500,Panel2MinSize=220};
        grid=new DataGridView(){Dock=DockStyle.Fill,ReadOnly=true,AllowUserToAddRows=false,RowHeadersVisible=false,AutoSizeColumnsMode=DataGridViewAutoSizeColumnsMode.Fill};
        foreach(var c in new[]{"Status","Khu vực","Điểm","Chi tiết","Khuyến nghị"})grid.Columns.Add(c,c); grid.Columns[4].FillWeight=170;
        gridTerms=new DataGridView(){Dock=DockStyle.Fill,ReadOnly=true,AllowUserToAddRows=false,RowHeadersVisible=false,AutoSizeColumnsMode=DataGridViewAutoSizeColumnsMode.Fill};
        gridTerms.Columns.Add("Term","Top terms");gridTerms.Columns.Add("Count","Số lần");
        split.Panel1.Controls.Add(grid);split.Panel2.Controls.Add(gridTerms);
        status=new StatusStrip(); statusLabel=new ToolStripStatusLabel(); status.Items.Add(statusLabel);
        btnAnalyze.Click+=(_,_)=>AnalyzeAsync();btnHighlight.Click+=(_,_)=>HighlightAsync();btnCopy.Click+=(_,_)=>CopyResult();btnExport.Click+=(_,_)=>ExportHtml();
        txtKeyword.KeyDown+=(_,e)=>{if(e.KeyCode==Keys.Enter){e.SuppressKeyPress=true;AnalyzeAsync();}};
        Controls.Add(split);Controls.Add(top);Controls.Add(status);
        Text="Bật SEO – Keyword & Content Intelligence";StartPosition=FormStartPosition.CenterParent;MinimumSize=new Size(850,560);ClientSize=new Size(1150,700);
        ResumeLayout(false);
    }
    /// <summary>
    /// Creates a 32-pixel-high button at the given position and width for the toolbar row.
    /// </summary>
    static Button B(string t,int x,int y,int w)=>new(){Text=t,Left=x,Top=y,Width=w,Height=32};
}
