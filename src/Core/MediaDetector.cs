using BrowserPro.Models;
using Microsoft.Web.WebView2.Core;

namespace BrowserPro.Core;

/// <summary>
/// Recognises media addresses among a page's requests and responses, by file extension or
/// content type: HLS and DASH playlists, video and audio files, and extensionless video or audio
/// streams.
/// </summary>
public static class MediaDetector
{
    private static readonly string[] VideoExtensions = { ".mp4", ".webm", ".mov", ".m4v", ".mkv", ".avi", ".flv", ".ogv", ".3gp" };
    private static readonly string[] AudioExtensions = { ".mp3", ".m4a", ".aac", ".ogg", ".oga", ".opus", ".wav", ".flac", ".weba" };

    public static DetectedMediaItem? TryDetect(CoreWebView2WebResourceRequestedEventArgs e, string? pageUrl)
        => Classify(e.Request.Uri, "", pageUrl);

    public static DetectedMediaItem? TryDetectResponse(string uri, string contentType, string? pageUrl)
        => Classify(uri, contentType ?? "", pageUrl);

    private static DetectedMediaItem? Classify(string url, string contentType, string? pageUrl)
    {
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)) return null;
        string ext = Path.GetExtension(uri.AbsolutePath).ToLowerInvariant();
        string type = contentType.Split(';')[0].Trim().ToLowerInvariant();
        DetectedMediaKind? kind =
            ext == ".m3u8" || type is "application/vnd.apple.mpegurl" or "application/x-mpegurl" or "audio/mpegurl" or "audio/x-mpegurl" ? DetectedMediaKind.Hls
            : ext == ".mpd" || type == "application/dash+xml" ? DetectedMediaKind.Dash
            : VideoExtensions.Contains(ext) ? DetectedMediaKind.VideoFile
            : AudioExtensions.Contains(ext) ? DetectedMediaKind.AudioFile
            : type.StartsWith("video/") ? (ext.Length == 0 ? DetectedMediaKind.Video : DetectedMediaKind.VideoFile)
            : type.StartsWith("audio/") ? (ext.Length == 0 ? DetectedMediaKind.Audio : DetectedMediaKind.AudioFile)
            : null;
        if (kind == null) return null;
        string name = Uri.UnescapeDataString(Path.GetFileName(uri.AbsolutePath));
        return new DetectedMediaItem
        {
            Kind = kind.Value,
            Url = url,
            SourcePageUrl = pageUrl ?? "",
            Host = uri.Host,
            ContentType = type,
            SuggestedFileName = name.Length > 0 ? name : "media" + (kind == DetectedMediaKind.AudioFile || kind == DetectedMediaKind.Audio ? ".mp3" : ".mp4"),
        };
    }

    /// <summary>
    /// A media address seen again is refreshed in place (time, and the content type once known);
    /// a new one is added, and the oldest are dropped beyond max (0 or less: no limit).
    /// </summary>
    public static void AddOrRefresh(List<DetectedMediaItem> list, DetectedMediaItem item, int max)
    {
        lock (list)
        {
            var existing = list.FirstOrDefault(x => string.Equals(x.Url, item.Url, StringComparison.Ordinal));
            if (existing != null)
            {
                existing.DetectedAt = item.DetectedAt;
                if (item.ContentType.Length > 0) { existing.ContentType = item.ContentType; existing.Kind = item.Kind; }
                return;
            }
            list.Add(item);
            if (max > 0 && list.Count > max)
                list.RemoveRange(0, list.Count - max);
        }
    }
}
