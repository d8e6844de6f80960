/*
 * Fetches two to five URLs over plain HTTP, pulls on-page facts out of each raw HTML with regular
 * expressions, and compares their term frequencies. CompareAsync deduplicates and caps the URL
 * list, then fetches pages one at a time while reporting progress. It then derives terms that
 * every usable page shares, and gap terms that the first usable page lacks. Fetch does not throw
 * for a bad page; it records the error on that page instead.
 */
namespace BrowserPro.Core;
using System.Text.RegularExpressions;
public static class SeoCompareService
{
 static readonly HttpClient Http=Create();
 public static async Task<SeoCompareResult> CompareAsync(IEnumerable<string> urls,string keyword,IProgress<string>? progress,CancellationToken ct)
 {
  // Duplicates are removed case-insensitively before the cap of five, and the minimum of two is
  // checked after the cap.
  var list=urls.Select(x=>x.Trim()).Where(x=>x!="").Distinct(StringComparer.OrdinalIgnoreCase).Take(5).ToList();
  if(list.Count<2)throw new ArgumentException("Cần ít nhất 2 URL để so sánh.");
  var r=new SeoCompareResult{Keyword=(keyword??"").Trim()};
  int i=0;
  foreach(var u in list)
  {
   ct.ThrowIfCancellationRequested();
   progress?.Report($"Đang phân tích {++i}/{list.Count}: {u}");
   r.Pages.Add(await Fetch(u,r.Keyword,ct));
  }
  // Pages with no terms, whether from errors, non-HTML responses or empty text, are left out of
  // both comparisons.
  var valid=r.Pages.Where(x=>x.Terms.Count>0).ToList();
  if(valid.Count>0)
  {
   // Each page's dictionary holds a term at most once, so reaching the valid-page count means the
   // term appears on every page. Its value is the term's count summed over all pages.
   r.SharedTerms=valid.SelectMany(x=>x.Terms.Keys).GroupBy(x=>x,StringComparer.OrdinalIgnoreCase).Where(g=>g.Select(x=>x).Count()>=valid.Count).Select(g=>new KeyValuePair<string,int>(g.Key,valid.Sum(p=>p.Terms.TryGetValue(g.Key,out var v)?v:0))).OrderByDescending(x=>x.Value).Take(30).ToList();
   var baseTerms=valid[0].Terms;
   var others=valid.Skip(1).SelectMany(x=>x.Terms).GroupBy(x=>x.Key,StringComparer.OrdinalIgnoreCase).ToDictionary(g=>g.Key,g=>g.Sum(x=>x.Value),StringComparer.OrdinalIgnoreCase);
   // A gap term totals at least 2 across the other pages and is absent from the baseline. For
   // example, one use on each of two other pages makes it a gap.
   r.GapTerms=others.Where(x=>x.Value>=2&&!baseTerms.ContainsKey(x.Key)).OrderByDescending(x=>x.Value).Take(40).ToList();
  }
  return r;
 }
 private static async Task<SeoComparePage> Fetch(string url,string keyword,CancellationToken ct)
 {
  var p=new SeoComparePage{Url=url};
  try
  {
   // An invalid URL throws into the catch below, so it shows up as the page's Error.
   if(!Uri.TryCreate(url,UriKind.Absolute,out var u)||(u.Scheme!="http"&&u.Scheme!="https"))throw new ArgumentException("URL không hợp lệ");
   using var req=new HttpRequestMessage(HttpMethod.Get,u);
   using var res=await Http.SendAsync(req,HttpCompletionOption.ResponseContentRead,ct);
   // Url becomes the final request URI after redirects. Internal links are still matched against
   // the host of the URL that was requested.
   p.Status=(int)res.StatusCode;p.Url=res.RequestMessage?.RequestUri?.ToString()??url;
   // A non-HTML response keeps only its status and URL, so it ends up with no terms.
   if(!(res.Content.Headers.ContentType?.MediaType??"").Contains("html",StringComparison.OrdinalIgnoreCase))return p;
   var html=await res.Content.ReadAsStringAsync(ct);
   p.Title=D(Tag(html,"title"));p.Description=D(Meta(html,"description"));p.H1=D(Strip(Tag(html,"h1")));
   p.H2Count=Regex.Matches(html,"<h2\\b",RegexOptions.IgnoreCase).Count;
   p.Images=Regex.Matches(html,"<img\\b",RegexOptions.IgnoreCase).Count;
   // ALT counts as missing only when the tag has no alt attribute at all; an empty alt passes.
   p.MissingAlt=Regex.Matches(html,"<img\\b[^>]*>",RegexOptions.IgnoreCase).Cast<Match>().Count(x=>!Regex.IsMatch(x.Value,@"\balt\s*=",RegexOptions.IgnoreCase));
   p.JsonLd=Regex.Matches(html,"<script\\b[^>]*type\\s*=\\s*[\"']application/ld\\+json[\"']",RegexOptions.IgnoreCase).Count;
   // Density is keyword matches per 100 words; for example, 4 matches in 800 words gives 0.5. The
   // keyword is matched as a plain substring, so it can also match inside longer words.
   p.Canonical=D(Link(html,"canonical"));var text=D(Strip(html));var w=Words(text);p.Words=w.Count;p.KeywordCount=string.IsNullOrWhiteSpace(keyword)?0:Regex.Matches(text,Regex.Escape(keyword),RegexOptions.IgnoreCase).Count;p.Density=p.Words==0?0:p.KeywordCount*100.0/p.Words;
   // Relative hrefs resolve against the requested URL. Only exact host matches count as internal,
   // so a different subdomain is not counted.
   p.InternalLinks=Regex.Matches(html,"<a\\b[^>]*href\\s*=\\s*[\"'](?<v>[^\"']+)[\"']",RegexOptions.IgnoreCase).Cast<Match>().Count(m=>Uri.TryCreate(u,m.Groups["v"].Value,out var h)&&h.Host.Equals(u.Host,StringComparison.OrdinalIgnoreCase));
   var stop=new HashSet<string>(new[]{"và","là","của","có","cho","một","những","các","được","trong","với","the","and","for","this","that","from","you","your","are","was","www","http","https","com","net"});
   // Terms are lowercased words of at least three characters, excluding the stop words and pure
   // numbers.
   p.Terms=w.Select(x=>x.ToLowerInvariant()).Where(x=>x.Length>=3&&!stop.Contains(x)&&!Regex.IsMatch(x,@"^\d+$")).GroupBy(x=>x).ToDictionary(g=>g.Key,g=>g.Count(),StringComparer.OrdinalIgnoreCase);
  }
  catch(Exception ex){p.Error=ex.GetType().Name+": "+ex.Message;} return p;
 }
 /// <summary>
 /// A word starts with a letter or digit and may go on with letters, digits, apostrophes and
 /// hyphens.
 /// </summary>
 static List<string> Words(string s)=>Regex.Matches(s??"","[\\p{L}\\p{N}][\\p{L}\\p{N}'’-]*").Cast<Match>().Select(x=>x.Value).ToList();
 static string Tag(string h,string t){var m=Regex.Match(h,$"<{t}\\b[^>]*>(?<v>.*?)</{t}>",RegexOptions.IgnoreCase|RegexOptions.Singleline);return m.Success?m.Groups["v"].Value:"";}
 static string Meta(string h,string n){var m=Regex.Match(h,"<meta\\b(?=[^>]*name\\s*=\\s*[\"']"+Regex.Escape(n)+"[\"'])[^>]*content\\s*=\\s*[\"'](?<v>[^\"']*)[\"']",RegexOptions.IgnoreCase);return m.Success?m.Groups["v"].Value:"";}
 static string Link(string h,string n){var m=Regex.Match(h,"<link\\b(?=[^>]*rel\\s*=\\s*[\"'][^\"']*"+Regex.Escape(n)+@"[^""']*[\""'])[^>]*href\s*=\s*[""'](?<v>[^""']*)[""']",RegexOptions.IgnoreCase);return m.Success?m.Groups["v"].Value:"";}
 static string Strip(string s)=>Regex.Replace(Regex.Replace(s,"<(script|style|noscript)\\b[^>]*>.*?</\\1>"," ",RegexOptions.IgnoreCase|RegexOptions.Singleline),@"<[^>]+>"," ");
 /// <summary>
 /// Whitespace is collapsed before entities are decoded.
 /// </summary>
 static string D(string s)=>System.Net.WebUtility.HtmlDecode(Regex.Replace(s??"",@"\s+"," ").Trim());
 static HttpClient Create()
 {
  // Unlike the audit client, this one decompresses gzip and deflate responses before the HTML is
  // read.
  var c=new HttpClient(new HttpClientHandler{AllowAutoRedirect=true,AutomaticDecompression=System.Net.DecompressionMethods.GZip|System.Net.DecompressionMethods.Deflate});
  c.Timeout=TimeSpan.FromSeconds(12); c.DefaultRequestHeaders.UserAgent.ParseAdd("MTBrowser-SEO-Compare/1.0");
  return c;
 }
}
