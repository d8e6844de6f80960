using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using BrowserPro.Models;

namespace BrowserPro.Core;

/// <summary>
/// Xuất/nhập bookmark theo định dạng chuẩn <b>Netscape Bookmark HTML</b> – định dạng gốc
/// mà Chrome, Edge, Firefox, Brave, Vivaldi... đều dùng chung (File > Export bookmarks).
/// Nhờ vậy có thể thoải mái đưa bookmark qua lại giữa các trình duyệt.
///
/// Cấu trúc file rất đơn giản, ví dụ tối thiểu hợp lệ:
/// <code>
///   &lt;!DOCTYPE NETSCAPE-Bookmark-file-1&gt;
///   &lt;META HTTP-EQUIV="Content-Type" CONTENT="text/html; charset=UTF-8"&gt;
///   &lt;TITLE&gt;Bookmarks&lt;/TITLE&gt;
///   &lt;H1&gt;Bookmarks&lt;/H1&gt;
///   &lt;DL&gt;&lt;p&gt;
///       &lt;DT&gt;&lt;A HREF="https://example.com"&gt;Example&lt;/A&gt;
///   &lt;/DL&gt;&lt;p&gt;
/// </code>
/// Bookmark trong file xuất ra đã được escape HTML an toàn để đưa vào thuộc tính HREF
/// (chống phá vỡ cấu trúc file nếu URL chứa ký tự đặc biệt như <c>"</c>, <c>&amp;</c>).
/// </summary>
public static class BookmarkImportExport
{
    // Regex bắt thẻ A anchor và nội dung của nó (đủ cho cả Netscape chuẩn lẫn HTML lỏng lẻo từ
    // nhiều trình duyệt).
    private static readonly Regex LinkRegex = new(
        "<A[^>]*HREF=\"(?<url>[^\"]*)\"[^>]*>(?<title>.*?)</A>",
        RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);

    /// <summary>
    /// Ghi toàn bộ bookmark hiện tại ra file Netscape HTML (dùng để sao lưu / chuyển browser).
    /// </summary>
    public static void ExportToFile(string filePath)
    {
        var sb = new StringBuilder();
        sb.AppendLine("<!DOCTYPE NETSCAPE-Bookmark-file-1>");
        sb.AppendLine("<META HTTP-EQUIV=\"Content-Type\" CONTENT=\"text/html; charset=UTF-8\">");
        sb.AppendLine("<TITLE>Bookmarks</TITLE>");
        sb.AppendLine("<H1>Bookmarks</H1>");
        sb.AppendLine("<DL><p>");

        foreach (BookmarkEntry entry in BookmarkManager.Entries)
        {
            // DateTimeOffset takes the offset from the DateTime's Kind (local time when
            // Unspecified), so the stored ADD_DATE depends on how AddedAt was created.
            long unixSec = new DateTimeOffset(entry.AddedAt).ToUnixTimeSeconds();
            // Encoding keeps a quote or ampersand in a title or URL from breaking the tag;
            // ImportFromFile decodes it back.
            string safeTitle = WebUtility.HtmlEncode(entry.Title);
            string safeUrl = WebUtility.HtmlEncode(entry.Url);
            // Folders are not written, so every bookmark is exported flat under a single list.
            sb.AppendLine($"    <DT><A HREF=\"{safeUrl}\" ADD_DATE=\"{unixSec}\">{safeTitle}</A>");
        }

        sb.AppendLine("</DL><p>");
        File.WriteAllText(filePath, sb.ToString(), Encoding.UTF8);
    }

    /// <summary>
    /// Đọc file Netscape HTML và nhập toàn bộ link vào bookmark hiện tại (bỏ qua URL trùng).
    /// Trả về số bookmark <b>mới thực sự được thêm</b>.
    /// </summary>
    public static int ImportFromFile(string filePath)
    {
        string content = File.ReadAllText(filePath);
        int addedCount = 0;

        // The regex needs a double-quoted HREF; anchors with single-quoted or unquoted HREF are
        // skipped.
        foreach (Match match in LinkRegex.Matches(content))
        {
            string rawUrl = WebUtility.HtmlDecode(match.Groups["url"].Value).Trim();
            // Inner tags are stripped before decoding so that an encoded "&lt;" in a title
            // survives as text.
            string rawTitle = WebUtility.HtmlDecode(StripTags(match.Groups["title"].Value)).Trim();
            if (string.IsNullOrWhiteSpace(rawUrl)) continue;
            // Only http and https links are kept; javascript:, file: and similar entries are
            // dropped.
            if (!rawUrl.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
                && !rawUrl.StartsWith("https://", StringComparison.OrdinalIgnoreCase)) continue;
            // Matching ignores case, so URLs differing only in case count as duplicates;
            // duplicates within the file are also skipped once the first one is added.
            if (BookmarkManager.IsBookmarked(rawUrl)) continue;

            // Netscape import ignores folder structure and ADD_DATE, so everything lands with no
            // folder.
            BookmarkManager.Add(rawUrl, string.IsNullOrWhiteSpace(rawTitle) ? rawUrl : rawTitle, false, null);
            addedCount++;
        }

        return addedCount;
    }

    /// <summary>
    /// Bỏ các thẻ HTML khỏi chuỗi.
    /// </summary>
    private static string StripTags(string input)
    {
        return Regex.Replace(input, "<[^>]+>", "");
    }

    /// <summary>
    /// Đọc file Chrome <c>Bookmarks</c> JSON và nhập các link vào bookmark hiện tại (bỏ qua URL trùng).
    /// Trả về số bookmark mới được thêm.
    /// </summary>
    public static int ImportFromChromeJson(string filePath)
    {
        string json = File.ReadAllText(filePath);
        using JsonDocument doc = JsonDocument.Parse(json);
        int addedCount = 0;

        // Every top-level root (for example the bar and other folders) is walked with no folder,
        // so root names never become folder names.
        if (doc.RootElement.TryGetProperty("roots", out JsonElement roots))
        {
            foreach (JsonProperty root in roots.EnumerateObject())
            {
                addedCount += WalkChromeNode(root.Value, null);
            }
        }

        return addedCount;
    }

    /// <summary>
    /// Đệ quy xử lý các node của Chrome <c>Bookmarks</c> JSON, truyền <paramref name="currentFolder"/>
    /// theo folder cha để tái tạo đúng thư mục khi import.
    /// </summary>
    private static int WalkChromeNode(JsonElement node, string? currentFolder)
    {
        int addedCount = 0;
        // Nodes without a "type" are ignored with their whole subtree.
        if (!node.TryGetProperty("type", out JsonElement typeProp)) return 0;
        string type = typeProp.GetString() ?? "";

        if (type == "url")
        {
            string rawUrl = node.TryGetProperty("url", out JsonElement urlProp) ? (urlProp.GetString() ?? "") : "";
            // An empty or null name falls back to the URL when the bookmark is added.
            string name = node.TryGetProperty("name", out JsonElement nameProp) ? (nameProp.GetString() ?? "") : rawUrl;
            if (!string.IsNullOrWhiteSpace(rawUrl)
                && (rawUrl.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
                    || rawUrl.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                && !BookmarkManager.IsBookmarked(rawUrl))
            {
                BookmarkManager.Add(rawUrl, string.IsNullOrWhiteSpace(name) ? rawUrl : name, false, currentFolder);
                addedCount++;
            }
        }
        else if (type == "folder" && node.TryGetProperty("children", out JsonElement children))
        {
            // A folder with a blank name passes its parent's folder name down, so nesting
            // collapses to the nearest named folder; only one folder level is kept, and the
            // deepest name wins.
            string? folderName = node.TryGetProperty("name", out JsonElement fn) ? fn.GetString() : null;
            foreach (JsonElement child in children.EnumerateArray())
                addedCount += WalkChromeNode(child, string.IsNullOrWhiteSpace(folderName) ? currentFolder : folderName);
        }

        return addedCount;
    }
}
