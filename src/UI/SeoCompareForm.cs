/*
 * Runs an SEO comparison of several URLs and shows the result in three tabs, with an optional HTML
 * export. CompareAsync takes the non-blank lines of the URL box and awaits SeoCompareService with
 * the keyword and a cancellation token. It stores the result in _r and calls Render. The Stop
 * button cancels the shared _cts. Render and ExportHtml do nothing until a comparison has filled
 * _r.
 */
using BrowserPro.Core;
using System.Net;
using System.Text;
namespace BrowserPro.UI;
public partial class SeoCompareForm:Form
{
 /// <summary>
 /// _cts belongs to the run in progress; _r keeps the last finished result for both rendering and
 /// export.
 /// </summary>
 CancellationTokenSource? _cts;SeoCompareResult? _r;
 public SeoCompareForm(string currentUrl){InitializeComponent();BrandingService.ApplyToForm(this);txtUrls.Text=currentUrl+Environment.NewLine;}
 async Task CompareAsync()
 {
  try
  {
   // Cancelling any earlier source first keeps two comparisons from running at the same time.
   _cts?.Cancel();_cts=new();btnCompare.Enabled=false;btnStop.Enabled=true;
   var urls=txtUrls.Lines.Where(x=>!string.IsNullOrWhiteSpace(x));
   // Progress is created on the UI thread, so each report updates the label on that thread.
   var progress=new Progress<string>(x=>statusLabel.Text=x);
   // A failed or cancelled run leaves _r at its previous value, so export still writes the earlier
   // comparison.
   _r=await SeoCompareService.CompareAsync(urls,txtKeyword.Text,progress,_cts.Token);
   Render();
  }
  catch(OperationCanceledException){statusLabel.Text="Đã dừng.";}
  catch(Exception ex){statusLabel.Text=ex.Message;}
  finally{btnCompare.Enabled=true;btnStop.Enabled=false;}
 }
 void Render()
 {
  if(_r==null)return;
  grid.Rows.Clear();
  // Density gets two decimals and a percent sign, e.g. 1.234 shows as "1.23%".
  foreach(var p in _r.Pages)grid.Rows.Add(p.Status,p.Url,p.Title,p.Description,p.H1,p.H2Count,p.Words,p.Images,p.MissingAlt,p.JsonLd,p.InternalLinks,p.KeywordCount,$"{p.Density:F2}%",p.Canonical,p.Error);
  gridShared.Rows.Clear();foreach(var x in _r.SharedTerms)gridShared.Rows.Add(x.Key,x.Value);
  // Each gap line pads the term to 28 characters on the left and the count to 5 on the right, so
  // "seo" with 12 gives "seo", 25 spaces, a space, then "   12".
  txtGap.Text="CONTENT GAP so với URL đầu tiên"+Environment.NewLine+"================================"+Environment.NewLine+string.Join(Environment.NewLine,_r.GapTerms.Select(x=>$"{x.Key,-28} {x.Value,5}"));
  lblSummary.Text=$"{_r.Pages.Count} trang • Shared terms {_r.SharedTerms.Count} • Gap terms {_r.GapTerms.Count}";
  statusLabel.Text="Hoàn tất. Content Gap là term xuất hiện ở các trang so sánh nhưng chưa thấy trong URL đầu tiên.";
 }
 void ExportHtml()
 {
  if(_r==null)return;
  using var d=new SaveFileDialog{Filter="HTML|*.html",FileName="mt-seo-compare-content-gap.html"};
  // If the dialog is cancelled, nothing is written.
  if(d.ShowDialog(this)!=DialogResult.OK)return;
  var sb=new StringBuilder("<!doctype html><meta charset=utf-8><meta name=viewport content='width=device-width'><title>MT SEO Compare</title><style>body{font:14px Segoe UI;max-width:1300px;margin:30px auto}table{border-collapse:collapse;width:100%}td,th{border:1px solid #ddd;padding:7px;vertical-align:top}th{background:#eef3f8}.tags{line-height:2}.tag{background:#eef3f8;border-radius:12px;padding:4px 8px;margin:3px}</style><h1>MT SEO Compare & Content Gap</h1>");
  sb.Append($"<p>Keyword: <b>{E(_r.Keyword)}</b></p><table><tr><th>URL</th><th>Status</th><th>Title</th><th>H1</th><th>Words</th><th>H2</th><th>Images</th><th>ALT thiếu</th><th>JSON-LD</th><th>Keyword</th><th>Density</th></tr>");
  foreach(var p in _r.Pages)sb.Append($"<tr><td>{E(p.Url)}</td><td>{p.Status}</td><td>{E(p.Title)}</td><td>{E(p.H1)}</td><td>{p.Words}</td><td>{p.H2Count}</td><td>{p.Images}</td><td>{p.MissingAlt}</td><td>{p.JsonLd}</td><td>{p.KeywordCount}</td><td>{p.Density:F2}%</td></tr>");
  sb.Append("</table><h2>Content Gap so với URL đầu tiên</h2><div class=tags>"+string.Join("",_r.GapTerms.Select(x=>$"<span class=tag>{E(x.Key)} ({x.Value})</span>"))+"</div><h2>Shared Terms</h2><div class=tags>"+string.Join("",_r.SharedTerms.Select(x=>$"<span class=tag>{E(x.Key)} ({x.Value})</span>"))+"</div><p><small>Content Gap chỉ là gợi ý biên tập dựa trên term; cần đánh giá relevance và search intent trước khi bổ sung.</small></p>");
  File.WriteAllText(d.FileName,sb.ToString(),Encoding.UTF8);
  statusLabel.Text="Đã xuất HTML compare.";
 }
 /// <summary>
 /// Escapes characters such as &lt; and &amp; so page text is shown as text in the report.
 /// </summary>
 static string E(string s)=>WebUtility.HtmlEncode(s);
}
