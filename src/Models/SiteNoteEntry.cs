namespace BrowserPro.Models;

/// <summary>
/// The note of one website, keyed by host.
/// </summary>
public class SiteNoteEntry
{
    public string Host { get; set; } = "";
    public string Url { get; set; } = "";
    public string Note { get; set; } = "";
    public DateTime UpdatedAt { get; set; } = DateTime.Now;
}
