namespace BrowserPro.Models;

/// <summary>
/// A page saved to read later, keyed by Url.
/// </summary>
public class ReadingListEntry
{
    public string Url { get; set; } = "";
    public string Title { get; set; } = "";
    public string? Note { get; set; }
    public bool IsRead { get; set; }
    public DateTime AddedAt { get; set; } = DateTime.Now;
}
