using BrowserPro.Models;
using Microsoft.Web.WebView2.Core;

namespace BrowserPro.Core;

/// <summary>
/// Saves a detected video or audio file with the page's cookies and address as referrer,
/// reporting progress in percent. A stream the page plays in pieces (HLS, DASH, or a response that
/// turns out to be a playlist) is refused instead of saving a broken file.
/// </summary>
public static class VideoDownloadService
{
    public static async Task DownloadDirectAsync(CoreWebView2 core, DetectedMediaItem media, string file, IProgress<int>? progress)
    {
        if (!media.IsDirectFile)
            throw new InvalidOperationException("Đây là luồng phát từng đoạn (HLS/DASH), không phải một file hoàn chỉnh để tải.");

        using var http = new HttpClient(new HttpClientHandler { UseCookies = false });
        using var request = new HttpRequestMessage(HttpMethod.Get, media.Url);
        try
        {
            var cookies = await core.CookieManager.GetCookiesAsync(media.Url);
            if (cookies.Count > 0) request.Headers.Add("Cookie", string.Join("; ", cookies.Select(c => c.Name + "=" + c.Value)));
        }
        catch { }
        if (Uri.TryCreate(media.SourcePageUrl, UriKind.Absolute, out var referrer)) request.Headers.Referrer = referrer;
        if (!string.IsNullOrWhiteSpace(core.Settings.UserAgent)) request.Headers.TryAddWithoutValidation("User-Agent", core.Settings.UserAgent);

        using var response = await http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead);
        response.EnsureSuccessStatusCode();
        string type = response.Content.Headers.ContentType?.MediaType?.ToLowerInvariant() ?? "";
        if (type.Contains("mpegurl") || type == "application/dash+xml" || type.StartsWith("text/"))
            throw new InvalidOperationException("Máy chủ trả về playlist/trang thay vì file media (" + type + ").");

        long? total = response.Content.Headers.ContentLength;
        string temp = file + ".part";
        using (var source = await response.Content.ReadAsStreamAsync())
        using (var target = File.Create(temp))
        {
            var buffer = new byte[81920];
            long received = 0;
            int n, lastPercent = -1;
            while ((n = await source.ReadAsync(buffer, 0, buffer.Length)) > 0)
            {
                await target.WriteAsync(buffer, 0, n);
                received += n;
                int percent = total > 0 ? (int)(received * 100 / total.Value) : 0;
                if (percent != lastPercent) { lastPercent = percent; progress?.Report(percent); }
            }
        }
        if (File.Exists(file)) File.Delete(file);
        File.Move(temp, file);
        progress?.Report(100);
    }
}
