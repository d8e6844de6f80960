namespace BrowserPro.UI;

/// <summary>
/// What the Productivity Hub shows of the current tab.
/// </summary>
public class ProductivityPageInfo
{
    public string Title { get; set; } = "";
    public string Url { get; set; } = "";
    public string Host { get; set; } = "";
    public bool IsPinned { get; set; }
    public bool IsMuted { get; set; }
    public bool IsSleeping { get; set; }
    public bool IsLoading { get; set; }
    public int BlockedCount { get; set; }
    public int MediaCount { get; set; }
}
