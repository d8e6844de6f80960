/*
 * Builds the new-tab page as one self-contained HTML string, colored from the current theme and
 * shaped by settings flags. Build writes the styles, then appends each section from its helper in
 * a fixed order, and only the bookmark section is always present. Helpers that find nothing return
 * empty strings, so no heading shows for them. Text taken from bookmarks, history and closed tabs
 * is HTML-encoded before it is inserted.
 */
using System.Net;
using BrowserPro.Models;

namespace BrowserPro.Core;

/// <summary>
/// Trang mặc định khi mở tab mới Tab: chào hỏi, full Bookmark, Tab vừa đóng, và truy cập nhanh.
/// </summary>
public static class SpeedDialPage
{
    public static string Build()
    {
        var dark = ThemeManager.IsDark;
        var bg = dark ? "#17191d" : "#eef1f5";
        var text = dark ? "#f1f3f5" : "#202124";
        var panelCss = dark ? "rgba(43,47,54,.88)" : "rgba(255,255,255,.90)";
        var hover = dark ? "#3b414a" : "#e8edf4";
        var subtle = dark ? "#aeb5bf" : "#657080";
        // The accent becomes a #RRGGBB hex string from its byte channels; for example, R=0, G=120,
        // B=215 gives "#0078D7".
        var accent = $"#{ThemeManager.AccentColor.R:X2}{ThemeManager.AccentColor.G:X2}{ThemeManager.AccentColor.B:X2}";
        // Empty when no usable image is set, leaving only the color in the background shorthand.
        var backgroundImageCss = BuildBackgroundImageCss();
        var settings = SettingsManager.Current;

        var html = new System.Text.StringBuilder();
        html.Append(@"<!doctype html><html lang='vi'><head><meta charset='utf-8'><meta name='viewport' content='width=device-width,initial-scale=1'><title>Tab mới</title><style>");
        // Doubled braces are literal CSS braces in this interpolated string; single braces insert
        // the theme colors chosen above.
        html.Append($@"
*{{box-sizing:border-box}} body{{margin:0;min-height:100vh;font-family:'Segoe UI',Arial,sans-serif;background:{bg} {backgroundImageCss};background-size:cover;background-position:center;color:{text}}}
.overlay{{min-height:100vh;background:linear-gradient(180deg,rgba(0,0,0,.05),rgba(0,0,0,.10));padding:34px 28px 60px}}
.wrap{{max-width:1080px;margin:auto}} .top{{display:flex;align-items:end;justify-content:space-between;gap:24px;margin:10px 0 24px}}
.brand{{font-size:14px;font-weight:700;letter-spacing:.16em;text-transform:uppercase;opacity:.82}} .clock{{font-size:42px;font-weight:300;line-height:1}} .date{{font-size:13px;color:{subtle};margin-top:6px}}
.search{{display:flex;max-width:720px;margin:0 auto 28px;filter:drop-shadow(0 8px 22px rgba(0,0,0,.12))}} .search input{{flex:1;padding:14px 18px;border:0;border-radius:16px 0 0 16px;background:{panelCss};color:{text};font-size:15px;outline:none}} .search button{{border:0;padding:0 22px;border-radius:0 16px 16px 0;background:{accent};color:white;font-size:16px;cursor:pointer}}
.section{{margin-top:26px}} .section-head{{display:flex;justify-content:space-between;align-items:center;margin:0 3px 11px}} .section-title{{font-size:13px;font-weight:650;letter-spacing:.05em;text-transform:uppercase;color:{subtle}}}
.grid{{display:grid;grid-template-columns:repeat(auto-fill,minmax(145px,1fr));gap:12px}} .tile{{min-height:104px;padding:15px;background:{panelCss};border:1px solid rgba(127,127,127,.12);border-radius:16px;color:{text};text-decoration:none;display:flex;flex-direction:column;justify-content:space-between;transition:.14s transform,.14s background}} .tile:hover{{background:{hover};transform:translateY(-2px)}} .favicon{{width:30px;height:30px;border-radius:8px}} .title{{font-size:13px;overflow:hidden;text-overflow:ellipsis;white-space:nowrap;margin-top:12px}} .host{{font-size:11px;color:{subtle};overflow:hidden;text-overflow:ellipsis;white-space:nowrap;margin-top:3px}}
.actions{{display:grid;grid-template-columns:repeat(5,1fr);gap:10px}} .action{{background:{panelCss};border:1px solid rgba(127,127,127,.12);border-radius:14px;padding:14px 8px;text-align:center;color:{text};text-decoration:none;font-size:13px}} .action:hover{{background:{hover}}} .action .ico{{font-size:20px;display:block;margin-bottom:5px}}
.closed{{display:grid;grid-template-columns:repeat(2,1fr);gap:10px}} .closed a{{display:block;background:{panelCss};border-radius:12px;padding:11px 13px;color:{text};text-decoration:none;border:1px solid rgba(127,127,127,.12)}} .closed a:hover{{background:{hover}}} .closed .ct{{font-size:13px;white-space:nowrap;overflow:hidden;text-overflow:ellipsis}} .closed .cu{{font-size:11px;color:{subtle};white-space:nowrap;overflow:hidden;text-overflow:ellipsis;margin-top:3px}}
.empty{{padding:22px;text-align:center;color:{subtle};background:{panelCss};border-radius:16px}} @media(max-width:700px){{.overlay{{padding:22px 14px}}.clock{{font-size:32px}}.actions{{grid-template-columns:repeat(3,1fr)}}.closed{{grid-template-columns:1fr}}}}
</style></head><body><div class='overlay'><div class='wrap'>");

        html.Append("<div class='top'><div><div class='brand'>BrowserPro · New Tab Pro</div><div class='date' id='greeting'>Sẵn sàng duyệt web</div></div>");
        // The clock markup is optional, which is why the script below checks each element before
        // writing to it.
        if (settings.ShowNewTabClock)
        {
            html.Append("<div><div class='clock' id='clock'>--:--</div><div class='date' id='date'></div></div>");
        }
        html.Append("</div>");

        if (settings.ShowSpeedDialSearchBox)
        {
            html.Append(BuildSearchFormHtml());
        }

        if (settings.ShowNewTabQuickActions)
        {
            html.Append(BuildQuickActions());
        }

        // Bookmarks are the one section with no settings flag, so it always renders, even if only
        // as the empty-state box.
        html.Append(BuildBookmarksSection());

        if (settings.ShowRecentInSpeedDial)
        {
            html.Append(BuildRecentSectionHtml());
        }

        if (settings.ShowRecentlyClosedOnNewTab)
        {
            html.Append(BuildRecentlyClosedSection());
        }
        // tick fills the clock, date and greeting once immediately and then every second. The
        // greeting picks one of three texts by hour, so hour 10 gives the first, 14 the second and
        // 19 the third.
        html.Append("</div></div><script>\nfunction tick(){const d=new Date(); const c=document.getElementById('clock'); const dt=document.getElementById('date'); const g=document.getElementById('greeting'); if(c)c.textContent=d.toLocaleTimeString('vi-VN',{hour:'2-digit',minute:'2-digit'}); if(dt)dt.textContent=d.toLocaleDateString('vi-VN',{weekday:'long',day:'2-digit',month:'2-digit',year:'numeric'}); if(g){let h=d.getHours();g.textContent=h<11?'Chào buổi sáng':h<18?'Chào buổi chiều':'Chào buổi tối';}} tick();setInterval(tick,1000);\n</script></body></html>");
        return html.ToString();
    }

    /// <summary>
    /// Fixed markup with five action links to browserpro: addresses, matching the five-column
    /// actions grid in the styles; nothing here varies with settings or theme.
    /// </summary>
    private static string BuildQuickActions() => @"
<div class='section'><div class='section-head'><div class='section-title'>Thao tác nhanh</div></div><div class='actions'>
<a class='action' href='browserpro://history'><span class='ico'>🕘</span>Lịch sử</a>
<a class='action' href='browserpro://downloads'><span class='ico'>⬇</span>Tải xuống</a>
<a class='action' href='browserpro://bookmarks'><span class='ico'>★</span>Bookmark</a>
<a class='action' href='browserpro://reopen'><span class='ico'>↶</span>Mở lại tab</a>
<a class='action' href='browserpro://newtab-settings'><span class='ico'>⚙</span>Tùy biến</a>
</div></div>";

    private static string BuildBookmarksSection()
    {
        // Negative tile counts clamp to zero. With a count of 12 and 30 bookmarks, the 12 most
        // recently added show; with zero, the empty-state box appears even when bookmarks exist.
        var max = Math.Max(0, SettingsManager.Current.SpeedDialTileCount);
        var bookmarks = BookmarkManager.Entries.OrderByDescending(x => x.AddedAt).Take(max).ToList();
        var sb = new System.Text.StringBuilder("<div class='section'><div class='section-head'><div class='section-title'>Speed Dial</div></div>");
        if (bookmarks.Count == 0)
        {
            sb.Append("<div class='empty'>Chưa có bookmark. Bấm ☆ trên thanh địa chỉ để thêm website vào Speed Dial.</div>");
        }
        else
        {
            sb.Append("<div class='grid'>");
            foreach (var b in bookmarks) sb.Append(BuildTile(b.Url, b.Title));
            sb.Append("</div>");
        }
        return sb.Append("</div>").ToString();
    }

    private static string BuildRecentSectionHtml()
    {
        // Visits are grouped by exact URL string, keeping each URL's latest visit, and then the
        // eight latest are shown: visits to A at 9:00 and 10:00 and to B at 9:30 give A then B.
        var recent = HistoryManager.Entries
            .GroupBy(h => h.Url)
            .Select(g => g.OrderByDescending(h => h.VisitedAt).First())
            .OrderByDescending(h => h.VisitedAt)
            .Take(8).ToList();
        // Returning an empty string drops the whole section, heading included, when there is no
        // history.
        if (recent.Count == 0) return "";
        var sb = new System.Text.StringBuilder("<div class='section'><div class='section-head'><div class='section-title'>Truy cập gần đây</div></div><div class='grid'>");
        foreach (var h in recent) sb.Append(BuildTile(h.Url, h.Title));
        return sb.Append("</div></div>").ToString();
    }

    private static string BuildRecentlyClosedSection()
    {
        // At most six entries are shown, in the order PeekAll yields them.
        var closed = ClosedTabsManager.PeekAll().Take(6).ToList();
        if (closed.Count == 0) return "";
        var sb = new System.Text.StringBuilder("<div class='section'><div class='section-head'><div class='section-title'>Tab vừa đóng</div></div><div class='closed'>");
        foreach (var item in closed)
        {
            // A blank title falls back to the URL; the same encoded URL fills both the link and
            // its caption.
            var title = WebUtility.HtmlEncode(string.IsNullOrWhiteSpace(item.Title) ? item.Url : item.Title);
            var url = WebUtility.HtmlEncode(item.Url);
            sb.Append($"<a href='{url}'><div class='ct'>↶ {title}</div><div class='cu'>{url}</div></a>");
        }
        return sb.Append("</div></div>").ToString();
    }

    private static string BuildTile(string url, string title)
    {
        // A URL that is not absolute serves whole as the host label and favicon domain.
        var host = Uri.TryCreate(url, UriKind.Absolute, out var u) ? u.Host : url;
        // The favicon comes from a public favicon service keyed by host. If it fails to load,
        // onerror hides the image while keeping its 30-pixel box, so tiles stay aligned.
        return $"<a class='tile' href='{WebUtility.HtmlEncode(url)}'><img class='favicon' src='https://www.google.com/s2/favicons?sz=64&domain={WebUtility.HtmlEncode(host)}' onerror=\"this.style.visibility='hidden'\"><div><div class='title'>{WebUtility.HtmlEncode(title)}</div><div class='host'>{WebUtility.HtmlEncode(host)}</div></div></a>";
    }

    private static string BuildBackgroundImageCss()
    {
        try
        {
            var path = SettingsManager.Current.NewTabBackgroundImagePath;
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path)) return "";
            // The image is inlined as a base64 data URL, so the generated page needs no file
            // access. Base64 grows size by a third, so a 3 MB image adds about 4 MB of text.
            var bytes = File.ReadAllBytes(path);
            var ext = Path.GetExtension(path).TrimStart('.').ToLowerInvariant();
            // The MIME type follows the lowercased extension: "Photo.PNG" gives image/png, while
            // any unlisted extension such as .webp is labelled image/jpeg.
            var mime = ext switch
            {
                "png" => "image/png",
                "gif" => "image/gif",
                "bmp" => "image/bmp",
                _ => "image/jpeg",
            };
            return $"url(data:{mime};base64,{Convert.ToBase64String(bytes)})";
        }
        catch
        {
            // Any failure, such as an unreadable file, leaves the page with its plain background
            // color.
            return "";
        }
    }

    private static string BuildSearchFormHtml()
    {
        // Each engine maps to a form action and query parameter, and any value not listed falls
        // back to the last entry. Typing "cats" submits a GET to the action with ?q=cats, or with
        // ?query=cats for the engine that uses that parameter name.
        var (action, paramName) = SettingsManager.Current.DefaultSearchEngine switch
        {
            SearchEngine.Bing => ("https://www.bing.com/search", "q"),
            SearchEngine.DuckDuckGo => ("https://duckduckgo.com/", "q"),
            SearchEngine.CocCoc => ("https://coccoc.com/search", "query"),
            _ => ("https://www.google.com/search", "q"),
        };

        // autofocus puts the cursor in the box when the page opens.
        return $"<form class='search' action='{action}' method='GET'><input name='{paramName}' placeholder='Tìm kiếm hoặc nhập URL...' autofocus><button type='submit'>🔍</button></form>";
    }
}
