/*
 * Holds one captured debug event. Time defaults to the creation moment, and TimeText formats it as
 * 24-hour hours, minutes and seconds with milliseconds.
 */
namespace BrowserPro.Models;

public sealed class DebugEventEntry
{
    public DateTime Time { get; set; } = DateTime.Now;
    public string TimeText => Time.ToString("HH:mm:ss.fff");
    public DebugEventKind Kind { get; set; } = DebugEventKind.Info;
    public string Method { get; set; } = "";
    public string Url { get; set; } = "";
    public int? StatusCode { get; set; }
    public string Message { get; set; } = "";
    public string Details { get; set; } = "";
}
