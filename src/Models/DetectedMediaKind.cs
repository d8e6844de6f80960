/*
 * Kinds of detected media, including HLS and DASH streams, or unknown.
 */
namespace BrowserPro.Models;

public enum DetectedMediaKind
{
    Video,
    Audio,
    VideoFile,
    AudioFile,
    Hls,
    Dash,
    Unknown
}
