using System.Net;

namespace BrowserPro.Core;

/// <summary>
/// Local checks for deceptive addresses; no online service is asked. An address is dangerous when
/// it hides its real host behind a user name ("https://bank.com@evil.example/"), when its host is
/// on the ad blocker's block list, or when it is one of the public Safe Browsing test pages.
/// </summary>
public static class SafeBrowsing
{
    private static readonly string[] TestPages = { "/s/phishing.html", "/s/malware.html", "/s/unwanted.html", "/s/harmful.html" };

    public static bool IsDangerous(string url)
    {
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)) return false;
        if (uri.UserInfo.Contains('.')) return true;
        if (uri.Host.Equals("testsafebrowsing.appspot.com", StringComparison.OrdinalIgnoreCase) && TestPages.Contains(uri.AbsolutePath, StringComparer.OrdinalIgnoreCase)) return true;
        return AdBlocker.IsBlocked(url);
    }

    public static string BuildWarningPageHtml(string url)
    {
        string safe = WebUtility.HtmlEncode(url);
        return "<!doctype html><html lang=\"vi\"><head><meta charset=\"utf-8\"><title>Trang web nguy hiểm</title>" +
               "<style>body{font-family:Segoe UI,sans-serif;background:#b3261e;color:#fff;padding:60px}main{max-width:640px;margin:auto}" +
               "code{background:rgba(0,0,0,.25);padding:2px 6px;border-radius:4px;word-break:break-all}a{color:#fff}</style></head><body><main>" +
               "<h1>⚠ Trang web này có thể nguy hiểm</h1>" +
               "<p>BrowserPro đã chặn địa chỉ <code>" + safe + "</code> vì nó có dấu hiệu lừa đảo hoặc nằm trong danh sách chặn.</p>" +
               "<p>Trang có thể tìm cách lấy mật khẩu, thông tin thẻ hoặc cài phần mềm độc hại.</p>" +
               "<p><a href=\"javascript:history.back()\">← Quay lại an toàn</a></p></main></body></html>";
    }
}
