namespace BrowserPro.Core;

/// <summary>
/// One audit of a page: the items with their points, the page metrics and the score out of 100.
/// </summary>
public class SeoAuditResult
{
    public string Url { get; set; } = "";
    public string Title { get; set; } = "";
    public DateTime AuditedAt { get; set; } = DateTime.Now;
    public int Score { get; set; }
    public string Grade => Score >= 90 ? "A" : Score >= 80 ? "B" : Score >= 65 ? "C" : Score >= 50 ? "D" : "F";
    public List<SeoAuditItem> Items { get; set; } = new();
    public SeoPageMetrics Metrics { get; set; } = new();
}

/// <summary>
/// One rule checked: Status is PASS, WARN, ERROR or INFO; Points out of MaxPoints.
/// </summary>
public class SeoAuditItem
{
    public string Category { get; set; } = "";
    public string Rule { get; set; } = "";
    public string Status { get; set; } = "";
    public int Points { get; set; }
    public int MaxPoints { get; set; }
    public string Detail { get; set; } = "";
    public string Recommendation { get; set; } = "";
}

public class SeoPageMetrics
{
    public int Words { get; set; }
    public int HeadingCount { get; set; }
    public int Images { get; set; }
    public int MissingAlt { get; set; }
    public int LazyImages { get; set; }
    public int LargeImages { get; set; }
    public int BrokenImageCandidates { get; set; }
    public int InternalLinks { get; set; }
    public int ExternalLinks { get; set; }
    public int DuplicateLinks { get; set; }
    public int EmptyAnchors { get; set; }
    public int HashLinks { get; set; }
    public int MailTelLinks { get; set; }
    public int JsonLdBlocks { get; set; }
    public int Scripts { get; set; }
    public int Stylesheets { get; set; }
    public int DomNodes { get; set; }
    public string RobotsTxt { get; set; } = "";
    public string Sitemap { get; set; } = "";
    public string SecurityHeaders { get; set; } = "";
    public string Compression { get; set; } = "";
}
