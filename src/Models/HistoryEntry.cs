namespace BrowserPro.Models;

/// <summary>
/// One visit kept by HistoryManager, newest first.
/// </summary>
public class HistoryEntry
{
    public string Url { get; set; } = "";
    public string Title { get; set; } = "";
    public DateTime VisitedAt { get; set; } = DateTime.Now;
}
