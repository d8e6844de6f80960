/*
 * Describes one media URL found on a page, with its source page, host, type, size and detection
 * time. IsDirectFile is true only for the VideoFile and AudioFile kinds.
 */
namespace BrowserPro.Models;

public sealed class DetectedMediaItem
{
    public DetectedMediaKind Kind { get; set; }
    public string Url { get; set; } = "";
    public string SourcePageUrl { get; set; } = "";
    public string Host { get; set; } = "";
    public string ContentType { get; set; } = "";
    public string SuggestedFileName { get; set; } = "media";
    public long? ContentLength { get; set; }
    public DateTime DetectedAt { get; set; } = DateTime.Now;
    public bool IsDirectFile => Kind is DetectedMediaKind.VideoFile or DetectedMediaKind.AudioFile;
}
