/*
 * Runs an SEO audit of the page shown in the WebView2 and presents the result. RefreshAuditAsync
 * stores the audit in _result, then Render fills the header, category list and overview text, and
 * ApplyFilter fills the grid from the same result. Highlight actions inject script into the live
 * page, while the export, copy and child-window actions read _result. Every action that needs
 * _result returns early until the first audit has finished.
 */
using System.Text;
using System.Text.Json;
using BrowserPro.Core;
using Microsoft.Web.WebView2.WinForms;
namespace BrowserPro.UI;
public partial class SeoInspectorForm:Form
{
 private readonly WebView2 _web;private SeoAuditResult? _result;
 /// <summary>
 /// The audit starts when the form loads; its task is not awaited, but RefreshAuditAsync catches
 /// its own exceptions.
 /// </summary>
 public SeoInspectorForm(WebView2 web){_web=web;InitializeComponent();BrandingService.ApplyToForm(this);Load+=(_,_)=>RefreshAuditAsync();}
 /// <summary>
 /// The refresh button is disabled during the audit and re-enabled in finally, so a failed audit
 /// still leaves it usable while its message appears in the status bar.
 /// </summary>
 private async Task RefreshAuditAsync(){try{statusLabel.Text="Đang phân tích DOM + robots.txt + sitemap.xml...";btnRefresh.Enabled=false;_result=await SeoAuditService.AuditAsync(_web);Render();}catch(Exception ex){statusLabel.Text=ex.Message;}finally{btnRefresh.Enabled=true;}}
 /// <summary>
 /// Score colour bands: 80 or more is SeaGreen, 60 to 79 DarkOrange, below 60 Firebrick, so 79
 /// shows orange.
 /// </summary>
 private void Render(){if(_result is null)return;var m=_result.Metrics;lblScore.Text=$"{_result.Score}/100";lblGrade.Text=_result.Grade;lblScore.ForeColor=_result.Score>=80?Color.SeaGreen:_result.Score>=60?Color.DarkOrange:Color.Firebrick;lblMetrics.Text=$"Words {m.Words:N0}  •  Images {m.Images:N0}  •  Internal {m.InternalLinks:N0}  •  External {m.ExternalLinks:N0}  •  DOM {m.DomNodes:N0}";
 // The category list is rebuilt from the new items, and the old choice is kept only if that
 // category still exists; otherwise it falls back to "Tất cả". Setting SelectedItem may already
 // trigger ApplyFilter through SelectedIndexChanged.
 var cats=_result.Items.Select(x=>x.Category).Distinct().OrderBy(x=>x).ToList();var old=cboCategory.Text;cboCategory.Items.Clear();cboCategory.Items.Add("Tất cả");cboCategory.Items.AddRange(cats.Cast<object>().ToArray());cboCategory.SelectedItem=cats.Contains(old)?old:"Tất cả";
 txtOverview.Text=BuildOverview(_result);ApplyFilter();statusLabel.Text=$"{_result.Url} • {_result.Items.Count} tiêu chí • {_result.AuditedAt:HH:mm:ss} • MT SEO Score V2 (không phải điểm Google chính thức)";}
 /// <summary>
 /// An item is shown when its category matches (or none is chosen) and the search text appears,
 /// ignoring case, in its rule, detail, recommendation or status. Any status other than PASS, ERROR
 /// or INFO is shown with the warning sign.
 /// </summary>
 private void ApplyFilter(){if(_result is null)return;var q=txtFilter.Text.Trim();var cat=cboCategory.Text;grid.Rows.Clear();foreach(var x in _result.Items.Where(x=>(cat==""||cat=="Tất cả"||x.Category==cat)&&(q==""||(x.Rule+" "+x.Detail+" "+x.Recommendation+" "+x.Status).Contains(q,StringComparison.OrdinalIgnoreCase))))grid.Rows.Add(x.Status=="PASS"?"✓":x.Status=="ERROR"?"✕":x.Status=="INFO"?"i":"⚠",x.Category,x.Rule,$"{x.Points}/{x.MaxPoints}",x.Detail,x.Recommendation);}
 /// <summary>
 /// The selector is JSON-serialized so it enters the script as a quoted string literal. Old marks
 /// are removed first, and the style element is added only once because it is looked up by id. Any
 /// exception is caught and dropped.
 /// </summary>
 private async Task HighlightAsync(string selector){try{var js=JsonSerializer.Serialize(selector);await _web.CoreWebView2.ExecuteScriptAsync($$"""(()=>{document.querySelectorAll('.__mtseo').forEach(x=>x.classList.remove('__mtseo'));let s=document.getElementById('__mtseo_style');if(!s){s=document.createElement('style');s.id='__mtseo_style';s.textContent='.__mtseo{outline:3px solid #e53935!important;outline-offset:2px!important}';document.head.appendChild(s)}document.querySelectorAll({{js}}).forEach(x=>x.classList.add('__mtseo'));})()""");}catch{}}
 private async Task ClearHighlightAsync(){try{await _web.CoreWebView2.ExecuteScriptAsync("(()=>document.querySelectorAll('.__mtseo').forEach(x=>x.classList.remove('__mtseo')))()");}catch{}}
 /// <summary>
 /// The URL comes from the last audit, then from the browser's current source, and is otherwise
 /// empty.
 /// </summary>
 private void OpenCompare(){var url=_result?.Url??_web.Source?.ToString()??"";new SeoCompareForm(url).Show(this);}
 private void OpenKeyword(){new SeoKeywordForm(_web).Show(this);}
 /// <summary>
 /// Links picked in the crawler open in a new tab of the owning MainForm, or of the first open one;
 /// with no MainForm the callback does nothing.
 /// </summary>
 private void OpenCrawler(){var main=Owner as MainForm??Application.OpenForms.OfType<MainForm>().FirstOrDefault();var url=_result?.Url??_web.Source?.ToString()??"";new SeoCrawlerForm(url,u=>main?.OpenUrlInNewTab(u,false)).Show(this);}
 /// <summary>
 /// Only items whose status is not PASS go into the copied summary.
 /// </summary>
 private void CopySummary(){if(_result is null)return;try{Clipboard.SetText($"MT SEO Score V2: {_result.Score}/100 – {_result.Grade}\r\n{_result.Url}\r\n"+string.Join("\r\n",_result.Items.Where(x=>x.Status!="PASS").Select(x=>$"[{x.Status}] {x.Category} / {x.Rule}: {x.Detail} — {x.Recommendation}")));statusLabel.Text="Đã copy tóm tắt SEO.";}catch{}}
 private static string BuildOverview(SeoAuditResult r){var m=r.Metrics;return
$"MT SEO INSPECTOR V2\r\n====================\r\nURL: {r.Url}\r\nTitle: {r.Title}\r\nScore: {r.Score}/100 – {r.Grade}\r\nAudit: {r.AuditedAt:yyyy-MM-dd HH:mm:ss}\r\n\r\nCONTENT\r\nWords: {m.Words:N0}\r\nHeadings: {m.HeadingCount:N0}\r\nDOM nodes: {m.DomNodes:N0}\r\n\r\nIMAGES\r\nTotal: {m.Images:N0}\r\nMissing ALT: {m.MissingAlt:N0}\r\nLazy: {m.LazyImages:N0}\r\nLarge >2MP: {m.LargeImages:N0}\r\nBroken image candidates: {m.BrokenImageCandidates:N0}\r\n\r\nLINKS\r\nInternal: {m.InternalLinks:N0}\r\nExternal: {m.ExternalLinks:N0}\r\nEmpty anchors: {m.EmptyAnchors:N0}\r\nDuplicate links: {m.DuplicateLinks:N0}\r\nHash links: {m.HashLinks:N0}\r\nMail/Tel: {m.MailTelLinks:N0}\r\n\r\nRESOURCES\r\nExternal scripts: {m.Scripts:N0}\r\nStylesheets: {m.Stylesheets:N0}\r\nJSON-LD: {m.JsonLdBlocks:N0}\r\n\r\nCRAWLABILITY\r\nrobots.txt: {m.RobotsTxt}\r\nsitemap.xml: {m.Sitemap}\r\n\r\nHTTP / SECURITY\r\nSecurity headers: {m.SecurityHeaders}\r\nCompression: {m.Compression}\r\n\r\nLưu ý: MT SEO Score là điểm audit nội bộ của MTBrowser, không phải Google Search ranking/PageSpeed score.";}
 /// <summary>
 /// Text fields are HTML-encoded. The lower-cased status becomes the cell's CSS class, so "WARN"
 /// maps to the .warn colour.
 /// </summary>
 private void ExportHtml(){if(_result is null)return;using var sfd=new SaveFileDialog{Filter="HTML|*.html",FileName="mt-seo-v2-report.html"};if(sfd.ShowDialog(this)!=DialogResult.OK)return;var m=_result.Metrics;var sb=new StringBuilder("<!doctype html><meta charset=utf-8><meta name=viewport content='width=device-width'><title>MT SEO V2 Report</title><style>body{font:15px Segoe UI;max-width:1150px;margin:30px auto;color:#202124}table{border-collapse:collapse;width:100%}td,th{border:1px solid #ddd;padding:8px;vertical-align:top}th{background:#f2f5f8}.pass{color:green}.warn{color:#b65c00}.error{color:#c62828}.cards{display:flex;gap:10px;flex-wrap:wrap}.card{padding:12px 18px;background:#f5f8fc;border-radius:10px}</style>");sb.Append($"<h1>MT SEO Score V2: {_result.Score}/100 – {E(_result.Grade)}</h1><p>{E(_result.Url)}</p><div class=cards><div class=card>Words<br><b>{m.Words:N0}</b></div><div class=card>Images<br><b>{m.Images:N0}</b></div><div class=card>Internal links<br><b>{m.InternalLinks:N0}</b></div><div class=card>External links<br><b>{m.ExternalLinks:N0}</b></div><div class=card>DOM<br><b>{m.DomNodes:N0}</b></div></div><h2>Audit</h2><table><tr><th>Status</th><th>Nhóm</th><th>Tiêu chí</th><th>Điểm</th><th>Chi tiết</th><th>Đề xuất</th></tr>");foreach(var x in _result.Items)sb.Append($"<tr><td class='{x.Status.ToLowerInvariant()}'>{E(x.Status)}</td><td>{E(x.Category)}</td><td>{E(x.Rule)}</td><td>{x.Points}/{x.MaxPoints}</td><td>{E(x.Detail)}</td><td>{E(x.Recommendation)}</td></tr>");sb.Append($"</table><h2>Crawlability</h2><p>robots.txt: {E(m.RobotsTxt)}<br>sitemap.xml: {E(m.Sitemap)}</p><p><small>MT SEO Score V2 là điểm audit nội bộ minh bạch của MTBrowser, không phải điểm Google chính thức và không đảm bảo thứ hạng tìm kiếm.</small></p>");File.WriteAllText(sfd.FileName,sb.ToString(),Encoding.UTF8);statusLabel.Text="Đã xuất "+sfd.FileName;}
 private static string E(string s)=>System.Net.WebUtility.HtmlEncode(s);
}
