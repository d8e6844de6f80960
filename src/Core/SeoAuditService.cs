/*
 * Scores the page loaded in a WebView2 control against a fixed set of SEO, accessibility and
 * performance checks. AuditAsync runs one script inside the page that collects document facts into
 * a JSON object. It reads them back through the S, I, A and B helpers and turns each check into an
 * item that earns all of its points or none. AuditSiteFilesAsync then probes robots.txt,
 * sitemap.xml and the page's own response headers over one shared HttpClient, and appends four
 * more items. The score is the rounded percentage of earned points over the maximum points of all
 * items.
 */
using System.Net;
using System.Text.Json;
using Microsoft.Web.WebView2.WinForms;
namespace BrowserPro.Core;
public static class SeoAuditService {
    /// <summary>
    /// One client serves every probe. It follows redirects, and its 5-second timeout is longer than
    /// the 4-second cancellation each probe sets for itself.
    /// </summary>
    static readonly HttpClient Http=CreateHttp();
    /// <summary>
    /// CoreWebView2 must already be initialised, or the method throws before any script runs. Items
    /// are added in a fixed order: in-page checks first, then the site-file checks.
    /// </summary>
    public static async Task<SeoAuditResult> AuditAsync(WebView2 web) {
        if(web.CoreWebView2==null) throw new InvalidOperationException("WebView2 chưa sẵn sàng.");
        // Most facts come back as counts; only headings, images, links and JSON-LD texts come back
        // as arrays. Missing values fall back to empty strings, so the C# side never needs null
        // checks for them. An image counts as large when naturalWidth×naturalHeight exceeds
        // 2,000,000, and as broken when it has a source but naturalWidth is 0. Duplicate links are
        // the link count minus the number of distinct hrefs; for example, 10 links over 7 distinct
        // hrefs gives 3.
        const string ps=@"(()=>{const q=s=>document.querySelector(s),qa=s=>[...document.querySelectorAll(s)],txt=x=>(x?.innerText||'').trim();
const title=document.title||'',desc=q('meta[name=""description""]')?.content||'',canonical=q('link[rel=""canonical""]')?.href||'',
robots=q('meta[name=""robots""]')?.content||'',viewport=q('meta[name=""viewport""]')?.content||'',lang=document.documentElement.lang||'',
charset=q('meta[charset]')?.getAttribute('charset')||document.characterSet||'',h=qa('h1,h2,h3,h4,h5,h6').map(x=>({tag:x.tagName,text:txt(x)})),
imgs=qa('img').map(x=>({src:x.currentSrc||x.src,alt:x.getAttribute('alt'),loading:x.loading,w:x.naturalWidth,h:x.naturalHeight})),
links=qa('a[href]').map(x=>({href:x.href,text:txt(x),rel:x.rel})),base=location.origin,
jsonld=qa('script[type=""application/ld+json""]').map(x=>x.textContent),og=qa('meta[property^=""og:""]').length,tw=qa('meta[name^=""twitter:""]').length,
words=(document.body?.innerText||'').trim().split(/\s+/).filter(Boolean).length,forms=qa('input:not([type=hidden]),textarea,select').filter(x=>!x.labels?.length&&!x.getAttribute('aria-label')).length,
iframes=qa('iframe').filter(x=>!x.title).length,emptyButtons=qa('button').filter(x=>!txt(x)&&!x.getAttribute('aria-label')).length,
dom=document.getElementsByTagName('*').length,scripts=qa('script[src]').length,styles=qa('link[rel=""stylesheet""]').length,
ogTitle=q('meta[property=""og:title""]')?.content||'',ogDesc=q('meta[property=""og:description""]')?.content||'',ogImage=q('meta[property=""og:image""]')?.content||'',
twitterCard=q('meta[name=""twitter:card""]')?.content||'',hreflang=qa('link[rel=""alternate""][hreflang]').length,
favicon=q('link[rel~=""icon""]')?.href||'',manifest=q('link[rel=""manifest""]')?.href||'',
nofollow=links.filter(x=>(x.rel||'').toLowerCase().includes('nofollow')).length,
internal=links.filter(x=>{try{return new URL(x.href).origin===base}catch{return false}}).length,
external=links.filter(x=>{try{return new URL(x.href).origin!==base}catch{return false}}).length,
emptyAnchors=links.filter(x=>!x.text).length,lazy=imgs.filter(x=>x.loading==='lazy').length,large=imgs.filter(x=>(x.w*x.h)>2000000).length,
duplicateLinks=links.length-new Set(links.map(x=>x.href)).size,hashLinks=links.filter(x=>x.href.includes('#')).length,
mailTelLinks=links.filter(x=>/^mailto:|^tel:/i.test(x.href)).length,brokenImages=imgs.filter(x=>x.src&&x.w===0).length;
return {url:location.href,title,desc,canonical,robots,viewport,lang,charset,h,imgs,links,jsonld,og,tw,words,forms,iframes,emptyButtons,dom,scripts,styles,ogTitle,ogDesc,ogImage,twitterCard,hreflang,favicon,manifest,nofollow,internal,external,emptyAnchors,lazy,large,duplicateLinks,hashLinks,mailTelLinks,brokenImages,https:location.protocol==='https:'};})()";
        // ExecuteScriptAsync returns the script result already serialised as JSON, so it is parsed
        // directly. The JsonDocument must live until the method ends, because every JsonElement
        // read below depends on it.
        string json=await web.CoreWebView2.ExecuteScriptAsync(ps);using var doc=JsonDocument.Parse(json);var e=doc.RootElement;
        var r=new SeoAuditResult{Url=S(e,"url"),Title=S(e,"title")};
        string title=S(e,"title"),desc=S(e,"desc"),canonical=S(e,"canonical"),robots=S(e,"robots"),viewport=S(e,"viewport"),lang=S(e,"lang");
        // Only H1 tags count toward h1. An image counts as missing ALT only when the attribute is
        // absent, which arrives as JSON null; alt="" is not counted.
        int words=I(e,"words"),imgs=A(e,"imgs"),links=A(e,"links"),h1=e.GetProperty("h").EnumerateArray().Count(x=>S(x,"tag")=="H1"),
            missingAlt=e.GetProperty("imgs").EnumerateArray().Count(x=>x.GetProperty("alt").ValueKind==JsonValueKind.Null);
        // Levels come from tag names, so 'H3' gives 3. Anything that does not parse becomes 0 and
        // is dropped.
        var levels=e.GetProperty("h").EnumerateArray().Select(x=>int.TryParse(S(x,"tag").TrimStart('H'),out int z)?z:0).Where(x=>x>0).ToList();
        // The order check fails only on a downward jump of more than one level, such as H1
        // followed by H3. Stepping back up, such as H4 followed by H2, is allowed.
        bool hier=true;for(int i=1;i<levels.Count;i++)if(levels[i]>levels[i-1]+1){hier=false;break;}
        // An absent canonical counts as matching, so the match rule does not penalise again what
        // the existence rule already fails. Both sides go through Normalize before they are
        // compared.
        bool canonSame=string.IsNullOrWhiteSpace(canonical)||Normalize(canonical)==Normalize(r.Url);
        // A rule that fails gets WARN unless another status is passed in. The noindex and HTTPS
        // rules pass ERROR, and the hreflang rule passes INFO.
        void add(string c,string rule,bool ok,int max,string detail,string rec,string fail="WARN")=>r.Items.Add(new SeoAuditItem{Category=c,Rule=rule,Status=ok?"PASS":fail,Points=ok?max:0,MaxPoints=max,Detail=detail,Recommendation=rec});
        // Passes at 20 to 65 characters inclusive, counted as .NET string length.
        add("On-page","Title",title.Length>=20&&title.Length<=65,8,$"{title.Length} ký tự","Giữ title riêng, mô tả đúng intent, thường khoảng 20–65 ký tự.");
        add("On-page","Meta Description",desc.Length>=70&&desc.Length<=170,7,$"{desc.Length} ký tự","Viết description riêng, súc tích, hữu ích cho snippet.");
        add("On-page","Canonical tồn tại",!string.IsNullOrWhiteSpace(canonical),5,canonical,"Thêm rel=canonical nếu trang có URL chuẩn.");
        add("Indexability","Canonical khớp URL",canonSame,4,string.IsNullOrWhiteSpace(canonical)?"Chưa có canonical":canonical,"Kiểm tra canonical khác URL hiện tại có chủ đích hay không.");
        // This is a case-insensitive substring test, so any robots content containing noindex
        // fails the rule.
        add("Indexability","Không noindex",!robots.Contains("noindex",StringComparison.OrdinalIgnoreCase),7,string.IsNullOrWhiteSpace(robots)?"Không thấy noindex":robots,"Gỡ noindex nếu trang cần index.","ERROR");
        add("Heading","Một H1",h1==1,7,$"{h1} H1","Nên có một H1 chính rõ chủ đề.");
        add("Heading","Thứ tự heading",hier,4,$"{levels.Count} heading","Tránh nhảy cấp heading bất hợp lý.");
        add("Images","ALT ảnh",missingAlt==0,6,$"{missingAlt}/{imgs} thiếu ALT","Bổ sung ALT có nghĩa cho ảnh nội dung.");
        // Passes with no images, or with at least half of them lazy. Integer division lowers the
        // bar: 3 images need only 1 lazy image.
        add("Images","Lazy loading",imgs==0||I(e,"lazy")>=Math.Max(0,imgs/2),3,$"{I(e,"lazy")}/{imgs} lazy","Cân nhắc loading=lazy cho ảnh ngoài vùng đầu trang.");
        add("Images","Ảnh rất lớn",I(e,"large")==0,3,$"{I(e,"large")} ảnh > 2MP","Tối ưu kích thước/định dạng ảnh phù hợp hiển thị.");
        add("Content","Nội dung",words>=300,7,$"{words} từ","Đảm bảo nội dung đủ đáp ứng nhu cầu người đọc; không chạy theo số từ máy móc.");
        add("Technical","HTTPS",B(e,"https"),6,r.Url,"Dùng HTTPS.","ERROR");
        add("Mobile","Viewport",!string.IsNullOrWhiteSpace(viewport),5,viewport,"Thêm meta viewport responsive.");
        add("International","HTML lang",!string.IsNullOrWhiteSpace(lang),3,lang,"Khai báo ngôn ngữ tài liệu.");
        // Needs at least three og: tags plus a non-empty og:title and og:image. og:description is
        // not required to pass.
        add("Social","Open Graph cơ bản",I(e,"og")>=3&&S(e,"ogTitle")!=""&&S(e,"ogImage")!="",4,$"{I(e,"og")} thẻ OG","Nên có og:title, og:description, og:image.");
        add("Social","Twitter Card",!string.IsNullOrWhiteSpace(S(e,"twitterCard")),2,S(e,"twitterCard"),"Thêm twitter:card khi chia sẻ mạng xã hội phù hợp.");
        add("Structured Data","JSON-LD",A(e,"jsonld")>0,4,$"{A(e,"jsonld")} block","Dùng schema phù hợp nội dung; luôn validate dữ liệu.");
        add("Accessibility","Form labels",I(e,"forms")==0,3,$"{I(e,"forms")} field thiếu label","Bổ sung label/aria-label.");
        add("Accessibility","Iframe title",I(e,"iframes")==0,2,$"{I(e,"iframes")} iframe thiếu title","Bổ sung title mô tả iframe.");
        add("Links","Anchor rỗng",I(e,"emptyAnchors")==0,3,$"{I(e,"emptyAnchors")}/{links} anchor rỗng","Dùng anchor text có ý nghĩa.");
        // The allowed number of duplicates grows with the page: max(3, links/4). For example, 40
        // links tolerate 10 duplicates.
        add("Links","URL liên kết trùng",I(e,"duplicateLinks")<=Math.Max(3,links/4),2,$"{I(e,"duplicateLinks")} link trùng","Rà các link lặp không cần thiết trong cùng trang.");
        // The hash-link limit is max(5, links/3), so 30 links allow 10 links containing '#'.
        add("Links","Fragment/hash links",I(e,"hashLinks")<=Math.Max(5,links/3),1,$"{I(e,"hashLinks")} link có #","Kiểm tra menu/anchor fragment hoạt động đúng.");
        add("Images","Ảnh không render",I(e,"brokenImages")==0,3,$"{I(e,"brokenImages")} ảnh naturalWidth=0","Kiểm tra URL ảnh lỗi hoặc tài nguyên bị chặn.");
        add("Performance hints","DOM size",I(e,"dom")<=1500,3,$"{I(e,"dom")} node","DOM quá lớn có thể ảnh hưởng render và trải nghiệm.");
        add("Performance hints","Số script",I(e,"scripts")<=30,2,$"{I(e,"scripts")} script ngoài","Rà script không cần thiết và tải trì hoãn khi phù hợp.");
        add("Technical","Favicon",!string.IsNullOrWhiteSpace(S(e,"favicon")),2,S(e,"favicon"),"Khai báo favicon.");
        add("International","Hreflang",I(e,"hreflang")>0,1,$"{I(e,"hreflang")} hreflang","Chỉ cần hreflang nếu site có phiên bản ngôn ngữ/khu vực khác.","INFO");
        // Metrics must be assigned here, before AuditSiteFilesAsync runs, because that method
        // fills RobotsTxt, Sitemap, SecurityHeaders and Compression on this object.
        r.Metrics=new SeoPageMetrics{Words=words,Images=imgs,MissingAlt=missingAlt,InternalLinks=I(e,"internal"),ExternalLinks=I(e,"external"),EmptyAnchors=I(e,"emptyAnchors"),HeadingCount=levels.Count,DomNodes=I(e,"dom"),Scripts=I(e,"scripts"),Stylesheets=I(e,"styles"),JsonLdBlocks=A(e,"jsonld"),LazyImages=I(e,"lazy"),LargeImages=I(e,"large"),DuplicateLinks=I(e,"duplicateLinks"),HashLinks=I(e,"hashLinks"),MailTelLinks=I(e,"mailTelLinks"),BrokenImageCandidates=I(e,"brokenImages")};
        // For example, 80 points earned of 120 gives 66.67, which rounds to 67. Math.Round uses
        // to-even rounding by default for exact halves. With no items the score is 0.
        await AuditSiteFilesAsync(r);int max=r.Items.Sum(x=>x.MaxPoints),got=r.Items.Sum(x=>x.Points);r.Score=max==0?0:(int)Math.Round(got*100.0/max);return r;
    }
    /// <summary>
    /// Returns silently for non-absolute or non-HTTP(S) URLs. The four site items are then absent,
    /// so they neither add nor subtract from the score.
    /// </summary>
    static async Task AuditSiteFilesAsync(SeoAuditResult r) {
        if(!Uri.TryCreate(r.Url, UriKind.Absolute, out var page)||page.Scheme is not("http"or"https")) return;
        // Site files are looked up at the origin root (scheme, host and port), whatever the page
        // path is.
        var root=new Uri(page.GetLeftPart(UriPartial.Authority));
        var robotsUrl=new Uri(root,"/robots.txt"); var sitemapUrl=new Uri(root,"/sitemap.xml");
        // The two probes run one after the other, each bounded by its own 4-second token.
        var robots=await ProbeAsync(robotsUrl); var sitemap=await ProbeAsync(sitemapUrl);
        r.Metrics.RobotsTxt=robots; r.Metrics.Sitemap=sitemap;
        var headers=await ProbeHeadersAsync(page); r.Metrics.SecurityHeaders=headers.security;r.Metrics.Compression=headers.compression;
        // A rule passes only when the probe text starts with '200'. Because redirects are
        // followed, the status tested is the one from the final response.
        r.Items.Add(new SeoAuditItem{Category="Crawlability",Rule="robots.txt",Status=robots.StartsWith("200")?"PASS":"WARN",Points=robots.StartsWith("200")?3:0,MaxPoints=3,Detail=robots,Recommendation="robots.txt không bắt buộc cho mọi site, nhưng hữu ích để hướng dẫn crawler."});
        r.Items.Add(new SeoAuditItem{Category="Crawlability",Rule="sitemap.xml",Status=sitemap.StartsWith("200")?"PASS":"INFO",Points=sitemap.StartsWith("200")?2:0,MaxPoints=2,Detail=sitemap,Recommendation="Sitemap hữu ích cho site lớn/dynamic; có thể khai báo URL sitemap trong robots.txt."});
        r.Items.Add(new SeoAuditItem{Category="Security",Rule="Security headers",Status=headers.security.Contains("HSTS")?"PASS":"INFO",Points=headers.security.Contains("HSTS")?2:0,MaxPoints=2,Detail=headers.security,Recommendation="HTTPS site có thể cân nhắc HSTS và các security header phù hợp."});
        // Any Content-Encoding value passes. This handler has no automatic decompression, so the
        // server's encoding header stays visible.
        r.Items.Add(new SeoAuditItem{Category="Performance hints",Rule="HTTP compression",Status=headers.compression!="Không thấy"?"PASS":"INFO",Points=headers.compression!="Không thấy"?2:0,MaxPoints=2,Detail=headers.compression,Recommendation="Bật Brotli/Gzip cho text resources khi server/CDN hỗ trợ."});
    }
    /// <summary>
    /// Returns a status line such as '404 Not Found'. On a failure or timeout it returns text
    /// naming the exception type and never throws. ResponseHeadersRead keeps the body from being
    /// downloaded.
    /// </summary>
    static async Task<string> ProbeAsync(Uri u){
        try{using var cts=new CancellationTokenSource(TimeSpan.FromSeconds(4));using var req=new HttpRequestMessage(HttpMethod.Get,u);using var r=await Http.SendAsync(req,HttpCompletionOption.ResponseHeadersRead,cts.Token);return $"{(int)r.StatusCode} {r.ReasonPhrase}";}catch(Exception ex){return "Không truy cập: "+ex.GetType().Name;}
    }
    /// <summary>
    /// Sends a second GET to the page itself. It reports which of three security headers are
    /// present and the first content encoding. On failure it returns placeholder text for both
    /// values.
    /// </summary>
    static async Task<(string security,string compression)> ProbeHeadersAsync(Uri u){
        try{using var cts=new CancellationTokenSource(TimeSpan.FromSeconds(4));using var req=new HttpRequestMessage(HttpMethod.Get,u);using var r=await Http.SendAsync(req,HttpCompletionOption.ResponseHeadersRead,cts.Token);
            var sec=new List<string>();if(r.Headers.Contains("Strict-Transport-Security"))sec.Add("HSTS");if(r.Headers.Contains("Content-Security-Policy"))sec.Add("CSP");if(r.Headers.Contains("X-Content-Type-Options"))sec.Add("X-Content-Type-Options");
            string comp=r.Content.Headers.ContentEncoding.FirstOrDefault()??"Không thấy";return (sec.Count==0?"Không thấy security header phổ biến":string.Join(", ",sec),comp);
        }catch(Exception ex){return ("Không kiểm tra: "+ex.GetType().Name,"Không kiểm tra");}
    }
    static HttpClient CreateHttp(){var h=new HttpClient(new HttpClientHandler{AllowAutoRedirect=true});h.Timeout=TimeSpan.FromSeconds(5);h.DefaultRequestHeaders.UserAgent.ParseAdd("MTBrowser-SEO-Audit/2.0");h.DefaultRequestHeaders.AcceptEncoding.ParseAdd("gzip, deflate, br");return h;}
    /// <summary>
    /// Keeps the scheme, authority and path, dropping the query, fragment and trailing slash, so
    /// '/p/?x=1' and '/p' compare equal. A non-URL only has its trailing slashes trimmed.
    /// </summary>
    static string Normalize(string s){if(!Uri.TryCreate(s,UriKind.Absolute,out var u))return s.TrimEnd('/');return u.GetLeftPart(UriPartial.Path).TrimEnd('/');}
    /// <summary>
    /// S, I, A and B each read a property of one expected JSON kind. When the property is missing
    /// or of another kind, they fall back to an empty string, 0 or false, so these reads never
    /// throw.
    /// </summary>
    static string S(JsonElement e,string n)=>e.TryGetProperty(n,out var p)&&p.ValueKind==JsonValueKind.String?p.GetString()??"":"";
    /// <summary>
    /// Also returns 0 for numbers that are not integral or do not fit in an int.
    /// </summary>
    static int I(JsonElement e,string n)=>e.TryGetProperty(n,out var p)&&p.TryGetInt32(out int v)?v:0;
    static int A(JsonElement e,string n)=>e.TryGetProperty(n,out var p)&&p.ValueKind==JsonValueKind.Array?p.GetArrayLength():0;
    static bool B(JsonElement e,string n)=>e.TryGetProperty(n,out var p)&&p.ValueKind==JsonValueKind.True;
}
