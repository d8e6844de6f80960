/*
 * Crawls one site breadth-first from a start URL, recording SEO facts for each page, and
 * separately scores how a keyword appears in the page shown in a WebView2 control. CrawlAsync
 * drains a queue of (URI, depth) pairs, building each page record with FetchAsync; for 2xx pages
 * within the depth limit, ExtractPageLinksAsync requests the same URL again to collect links on
 * the same origin. Both requests use one shared static HttpClient and parse raw HTML with the
 * regex helpers below. AnalyzeAsync runs a script in the live page, counts keyword hits per area
 * and turns ten weighted checks into a 0–100 score plus a list of frequent terms.
 */
namespace BrowserPro.Core;
public static class SeoCrawlerService {
    static readonly HttpClient Http = CreateHttp();
    /// <summary>
    /// Redirects are not followed, so a 3xx response is recorded with its own status and, not being
    /// 2xx, is never expanded for links; each request is cut off after 10 seconds.
    /// </summary>
    static HttpClient CreateHttp() { var h=new HttpClient(new HttpClientHandler{ AllowAutoRedirect=false, AutomaticDecompression=System.Net.DecompressionMethods.GZip|System.Net.DecompressionMethods.Deflate}); h.Timeout=TimeSpan.FromSeconds(10); h.DefaultRequestHeaders.UserAgent.ParseAdd("TelteZo-SEO-Crawler/1.0"); return h; }
    public static async Task<SeoCrawlSummary> CrawlAsync(string startUrl, int maxPages, int maxDepth, IProgress<string>? progress, CancellationToken ct) {
        // Only absolute http or https URLs are accepted; anything else throws before any request
        // is sent.
        if(!Uri.TryCreate(startUrl,UriKind.Absolute,out var start) || start.Scheme is not "http" and not "https") throw new ArgumentException("URL crawl không hợp lệ.");
        // Out-of-range limits are pulled into range rather than rejected: 1000 pages becomes 500,
        // and depth -1 becomes 0, which fetches only the start page.
        maxPages=Math.Clamp(maxPages,1,500); maxDepth=Math.Clamp(maxDepth,0,8);
        // The origin is the scheme, host and port of the start URL, and only links with exactly
        // this prefix are followed or counted as internal.
        var origin=start.GetLeftPart(UriPartial.Authority); var q=new Queue<(Uri,int)>(); q.Enqueue((start,0));
        var seen=new HashSet<string>(StringComparer.OrdinalIgnoreCase); var result=new SeoCrawlSummary();
        while(q.Count>0 && result.Pages.Count<maxPages){ ct.ThrowIfCancellationRequested(); var (u,depth)=q.Dequeue(); var norm=Normalize(u); if(!seen.Add(norm))continue;
            // Every fetched page is added, including those that failed or returned non-HTML, so
            // failed pages also count toward maxPages.
            progress?.Report($"[{result.Pages.Count+1}/{maxPages}] {u}"); var page=await FetchAsync(u,origin,ct); result.Pages.Add(page);
            // The check against seen only trims the queue; the authoritative duplicate check is
            // the seen.Add call at dequeue time.
            if(depth<maxDepth && page.StatusCode is >=200 and <300)foreach(var link in await ExtractPageLinksAsync(u,origin,ct))if(!seen.Contains(Normalize(link)))q.Enqueue((link,depth+1));
        }
        return result;
    }
    /// <summary>
    /// Any exception, including cancellation during the request, is caught below and stored as the
    /// page's Error text, so one bad page does not end the crawl.
    /// </summary>
    static async Task<SeoCrawlPage> FetchAsync(Uri u,string origin,CancellationToken ct){ var p=new SeoCrawlPage{Url=u.ToString()}; try{using var req=new HttpRequestMessage(HttpMethod.Get,u);using var res=await Http.SendAsync(req,HttpCompletionOption.ResponseContentRead,ct);p.StatusCode=(int)res.StatusCode;p.FinalUrl=res.RequestMessage?.RequestUri?.ToString()??u.ToString();
            // Non-HTML responses keep only their status and final URL; every HTML-derived field
            // keeps its default.
            if(!(res.Content.Headers.ContentType?.MediaType??"").Contains("html",StringComparison.OrdinalIgnoreCase))return p;
            // A relative canonical is resolved against the page URL. The word count runs over the
            // text left after script, style and tags are replaced with spaces.
            var html=await res.Content.ReadAsStringAsync(ct);p.Title=Decode(Tag(html,"title"));p.Description=Decode(Meta(html,"description"));p.Robots=Decode(Meta(html,"robots"));p.Canonical=Decode(LinkRel(html,"canonical"));if(p.Canonical.Length>0&&TryAbsolute(u,p.Canonical,out var canonical))p.Canonical=canonical.ToString();p.H1=Decode(Strip(Tag(html,"h1")));p.Words=System.Text.RegularExpressions.Regex.Matches(Strip(html),@"\b[\p{L}\p{N}][\p{L}\p{N}'’-]*\b").Count;
            // Every matching href is counted, so repeated links to the same target each add one.
            var links=ExtractLinks(html).ToList();p.InternalLinks=links.Count(x=>TryAbsolute(u,x,out var a)&&a.GetLeftPart(UriPartial.Authority).Equals(origin,StringComparison.OrdinalIgnoreCase));
            // An image counts as missing alt only when the alt attribute is absent; alt="" still
            // counts as present.
            var imgs=System.Text.RegularExpressions.Regex.Matches(html,@"<img\b[^>]*>",System.Text.RegularExpressions.RegexOptions.IgnoreCase);p.Images=imgs.Count;p.MissingAlt=imgs.Cast<System.Text.RegularExpressions.Match>().Count(x=>!System.Text.RegularExpressions.Regex.IsMatch(x.Value,@"\balt\s*=",System.Text.RegularExpressions.RegexOptions.IgnoreCase));
        }catch(Exception ex){p.Error=ex.GetType().Name+": "+ex.Message;}return p;}
    /// <summary>
    /// Any failure yields an empty list. The result keeps one link per normalized form, so links
    /// that differ only by query, case or a trailing slash collapse to the first one found.
    /// </summary>
    static async Task<List<Uri>> ExtractPageLinksAsync(Uri u,string origin,CancellationToken ct){var list=new List<Uri>();try{using var req=new HttpRequestMessage(HttpMethod.Get,u);using var res=await Http.SendAsync(req,HttpCompletionOption.ResponseContentRead,ct);if(!(res.Content.Headers.ContentType?.MediaType??"").Contains("html",StringComparison.OrdinalIgnoreCase))return list;foreach(var href in ExtractLinks(await res.Content.ReadAsStringAsync(ct)))if(TryAbsolute(u,href,out var a)&&a.GetLeftPart(UriPartial.Authority).Equals(origin,StringComparison.OrdinalIgnoreCase)&&a.Scheme is "http" or "https")list.Add(a);}catch{}return list.DistinctBy(Normalize).ToList();}
    /// <summary>
    /// The value may not contain '#', so a fragment-only href is skipped, and so is any href that
    /// has a fragment, because the closing quote must follow directly.
    /// </summary>
    static IEnumerable<string> ExtractLinks(string html) { foreach(System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(html,@"<a\b[^>]*\bhref\s*=\s*[""'](?<v>[^""'#]+)[""']",System.Text.RegularExpressions.RegexOptions.IgnoreCase)) yield return System.Net.WebUtility.HtmlDecode(m.Groups["v"].Value.Trim()); }
    /// <summary>
    /// Tag takes the first element of that name, matching lazily across lines; it returns an empty
    /// string when none is found.
    /// </summary>
    static bool TryAbsolute(Uri b,string href,out Uri a)=>Uri.TryCreate(b,href,out a!);static string Tag(string h,string tag){var m=System.Text.RegularExpressions.Regex.Match(h,$@"<{tag}\b[^>]*>(?<v>.*?)</{tag}>",System.Text.RegularExpressions.RegexOptions.IgnoreCase|System.Text.RegularExpressions.RegexOptions.Singleline);return m.Success?m.Groups["v"].Value:"";}
    /// <summary>
    /// The first pattern needs name before content; the fallback uses two lookaheads so the
    /// attributes can appear in either order.
    /// </summary>
    static string Meta(string h,string name){var m=System.Text.RegularExpressions.Regex.Match(h,@"<meta\b(?=[^>]*\bname\s*=\s*[""']"+System.Text.RegularExpressions.Regex.Escape(name)+@"[""'])[^>]*\bcontent\s*=\s*[""'](?<v>[^""']*)[""'][^>]*>",System.Text.RegularExpressions.RegexOptions.IgnoreCase);if(!m.Success)m=System.Text.RegularExpressions.Regex.Match(h,@"<meta\b(?=[^>]*\bcontent\s*=\s*[""'](?<v>[^""']*)[""'])(?=[^>]*\bname\s*=\s*[""']"+System.Text.RegularExpressions.Regex.Escape(name)+@"[""'])[^>]*>",System.Text.RegularExpressions.RegexOptions.IgnoreCase);return m.Success?m.Groups["v"].Value:"";}
    /// <summary>
    /// The rel value is matched as a whole word inside the attribute, so rel="alternate canonical"
    /// also matches canonical.
    /// </summary>
    static string LinkRel(string h,string rel){var m=System.Text.RegularExpressions.Regex.Match(h,@"<link\b(?=[^>]*\brel\s*=\s*[""'][^""']*\b"+rel+@"\b[^""']*[""'])[^>]*\bhref\s*=\s*[""'](?<v>[^""']*)[""'][^>]*>",System.Text.RegularExpressions.RegexOptions.IgnoreCase);return m.Success?m.Groups["v"].Value:"";}
    /// <summary>
    /// Script and style blocks go first, so their contents are not counted as words. Removed markup
    /// becomes a space so neighbouring words do not merge.
    /// </summary>
    static string Strip(string s)=>System.Text.RegularExpressions.Regex.Replace(System.Text.RegularExpressions.Regex.Replace(s,@"<(script|style)\b[^>]*>.*?</\1>"," ",System.Text.RegularExpressions.RegexOptions.IgnoreCase|System.Text.RegularExpressions.RegexOptions.Singleline),@"<[^>]+>"," ");
    /// <summary>
    /// Whitespace is collapsed and trimmed before entities are decoded.
    /// </summary>
    static string Decode(string s)=>System.Net.WebUtility.HtmlDecode(System.Text.RegularExpressions.Regex.Replace(s??"",@"\s+"," ").Trim());
    /// <summary>
    /// Query, fragment, trailing slashes and case are dropped, so a path like /Blog/?p=2 and /blog
    /// count as the same page.
    /// </summary>
    static string Normalize(Uri u)=>u.GetLeftPart(UriPartial.Path).TrimEnd('/').ToLowerInvariant();
}
/// <summary>
/// The count properties hold keyword occurrences, not the number of elements that contain the
/// keyword.
/// </summary>
public sealed class SeoKeywordResult { public string Url{get;set;}="";public string Keyword{get;set;}="";public int Score{get;set;}public int WordCount{get;set;}public int KeywordCount{get;set;}public int TitleCount{get;set;}public int H1Count{get;set;}public int H2Count{get;set;}public int DescriptionCount{get;set;}public int AltCount{get;set;}public int AnchorCount{get;set;}public double Density{get;set;}public List<SeoKeywordItem> Items{get;set;}=new();public List<KeyValuePair<string,int>> TopTerms{get;set;}=new(); }
public sealed class SeoKeywordItem { public string Area{get;set;}="";public string Status{get;set;}="";public string Detail{get;set;}="";public string Advice{get;set;}="";public int Points{get;set;}public int Max{get;set;} }
public static class SeoKeywordService {
    /// <summary>
    /// The keyword is trimmed before its length is checked, so whitespace around it does not count.
    /// </summary>
    public static async Task<SeoKeywordResult> AnalyzeAsync(Microsoft.Web.WebView2.WinForms.WebView2 web,string keyword){if(web.CoreWebView2==null)throw new InvalidOperationException("WebView2 chưa sẵn sàng.");keyword=(keyword??"").Trim();if(keyword.Length<2)throw new ArgumentException("Hãy nhập từ khóa mục tiêu.");
        // ExecuteScriptAsync returns the object as JSON, which is parsed below; the h1, h2, alts
        // and anchors properties are always arrays.
        var script="(()=>{const q=s=>document.querySelector(s),qa=s=>[...document.querySelectorAll(s)],t=x=>(x?.innerText||'').trim();return {url:location.href,title:document.title||'',description:q('meta[name=\"description\"]')?.content||'',h1:qa('h1').map(t),h2:qa('h2').map(t),body:t(document.body),alts:qa('img[alt]').map(x=>x.alt||''),anchors:qa('a[href]').map(t)};})()";
        var raw=await web.CoreWebView2.ExecuteScriptAsync(script);using var doc=System.Text.Json.JsonDocument.Parse(raw);var root=doc.RootElement;var body=S(root,"body");var title=S(root,"title");var desc=S(root,"description");
        var r=new SeoKeywordResult{Url=S(root,"url"),Keyword=keyword,WordCount=Words(body).Count};
        // Counts literal, case-insensitive substring hits, not whole words: "seo" also matches
        // inside a longer word that contains it.
        int Cnt(string text)=>System.Text.RegularExpressions.Regex.Matches(text??"",System.Text.RegularExpressions.Regex.Escape(keyword),System.Text.RegularExpressions.RegexOptions.IgnoreCase|System.Text.RegularExpressions.RegexOptions.CultureInvariant).Count;
        // Density is hits per hundred words: 3 hits in 600 words gives 0.5. A keyword of several
        // words still counts each hit as one.
        r.KeywordCount=Cnt(body);r.Density=r.WordCount==0?0:r.KeywordCount*100.0/r.WordCount;r.TitleCount=Cnt(title);r.DescriptionCount=Cnt(desc);r.H1Count=root.GetProperty("h1").EnumerateArray().Sum(x=>Cnt(x.GetString()??""));r.H2Count=root.GetProperty("h2").EnumerateArray().Sum(x=>Cnt(x.GetString()??""));r.AltCount=root.GetProperty("alts").EnumerateArray().Sum(x=>Cnt(x.GetString()??""));r.AnchorCount=root.GetProperty("anchors").EnumerateArray().Sum(x=>Cnt(x.GetString()??""));
        // Each check is all or nothing: it earns its full maximum or zero points.
        void Add(string area,bool ok,int max,string detail,string advice)=>r.Items.Add(new SeoKeywordItem{Area=area,Status=ok?"PASS":"WARN",Points=ok?max:0,Max=max,Detail=detail,Advice=advice});
        Add("Title",r.TitleCount>0,18,$"{r.TitleCount} lần","Đưa từ khóa vào title tự nhiên nếu đúng chủ đề/search intent.");
        Add("Meta Description",r.DescriptionCount>0,10,$"{r.DescriptionCount} lần","Description nên mô tả đúng trang; có thể chứa từ khóa tự nhiên.");
        Add("H1",r.H1Count>0,15,$"{r.H1Count} lần","H1 nên phản ánh chủ đề chính, không nhồi từ khóa.");
        Add("H2",r.H2Count>0,8,$"{r.H2Count} lần","Dùng heading phụ theo cấu trúc nội dung khi phù hợp.");
        Add("Nội dung",r.KeywordCount>0,18,$"{r.KeywordCount} lần / {r.WordCount} từ","Tập trung độ đầy đủ và intent hơn mật độ máy móc.");
        // The range is inclusive on both ends, so 0.2% and 3.5% both pass.
        Add("Phân bố",r.Density is >=0.2 and <=3.5,8,$"{r.Density:F2}%","Mật độ chỉ là tín hiệu tham khảo; tránh keyword stuffing.");
        Add("Image ALT",r.AltCount>0,6,$"{r.AltCount} ALT có từ khóa","Chỉ dùng từ khóa trong ALT khi thật sự mô tả ảnh.");
        Add("Anchor",r.AnchorCount>0,5,$"{r.AnchorCount} anchor có từ khóa","Anchor text cần mô tả đích liên kết tự nhiên.");
        Add("Độ sâu nội dung",r.WordCount>=300,7,$"{r.WordCount} từ","Nội dung cần đủ để giải quyết nhu cầu, không có ngưỡng từ bắt buộc.");
        // A density of zero passes this check, even though the content check above fails.
        Add("Không nhồi từ khóa",r.Density<=4.5,5,$"{r.Density:F2}%","Nếu lặp quá dày, viết lại tự nhiên và dùng ngữ nghĩa liên quan.");
        // The ten maxima add up to 100, so the score equals the points earned; failing only H2 and
        // Image ALT gives 100 − 8 − 6 = 86. Math.Max guards against dividing by zero.
        var max=Math.Max(1,r.Items.Sum(x=>x.Max));var got=r.Items.Sum(x=>x.Points);r.Score=(int)Math.Round(got*100.0/max);
        var stop=new HashSet<string>(new[]{"và","là","của","có","cho","một","những","các","được","trong","với","the","and","for","this","that","from","you","your","are","was","www","http","https"});
        // Keeps at most 30 terms of three or more characters that are not stop words or pure
        // digits, most frequent first, with ties in alphabetical order.
        r.TopTerms=Words(body).Select(x=>x.ToLowerInvariant()).Where(x=>x.Length>=3&&!stop.Contains(x)&&!System.Text.RegularExpressions.Regex.IsMatch(x,@"^\d+$")).GroupBy(x=>x).Select(g=>new KeyValuePair<string,int>(g.Key,g.Count())).OrderByDescending(x=>x.Value).ThenBy(x=>x.Key).Take(30).ToList();
        return r;
    }
    static List<string> Words(string s)=>System.Text.RegularExpressions.Regex.Matches(s??"",@"[\p{L}\p{N}][\p{L}\p{N}'’-]*").Cast<System.Text.RegularExpressions.Match>().Select(x=>x.Value).ToList();
    /// <summary>
    /// Returns an empty string when the property is missing or is not a JSON string.
    /// </summary>
    static string S(System.Text.Json.JsonElement e,string n)=>e.TryGetProperty(n,out var v)&&v.ValueKind==System.Text.Json.JsonValueKind.String?v.GetString()??"":"";
}
