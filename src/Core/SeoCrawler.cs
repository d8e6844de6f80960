/*
 * Holds one crawled page's extracted SEO data and derives issue flags from it, while a summary
 * tallies those flags across a page list. Page flags such as MissingTitle apply only to 2xx
 * statuses, and several summary counts reuse them so page and site totals agree.
 */
namespace BrowserPro.Core;
public sealed class SeoCrawlPage
{
 public string Url { get; set; } = "";
 public string FinalUrl { get; set; } = "";
 public int StatusCode { get; set; }
 public string Title { get; set; } = "";
 public string Description { get; set; } = "";
 public string H1 { get; set; } = "";
 public string Canonical { get; set; } = "";
 public string Robots { get; set; } = "";
 public int Words { get; set; }
 public int InternalLinks { get; set; }
 public int Images { get; set; }
 public int MissingAlt { get; set; }
 public string Error { get; set; } = "";
 public bool IsRedirect => StatusCode >= 300 && StatusCode < 400;
 /// <summary>
 /// Words of 0 is not flagged: a 200 page with 150 words is thin, one with 0 is not.
 /// </summary>
 public bool ThinContent => StatusCode >= 200 && StatusCode < 300 && Words > 0 && Words < 200;
 public bool MissingTitle => StatusCode >= 200 && StatusCode < 300 && string.IsNullOrWhiteSpace(Title);
 public bool MissingDescription => StatusCode >= 200 && StatusCode < 300 && string.IsNullOrWhiteSpace(Description);
 public bool CanonicalConflict => !string.IsNullOrWhiteSpace(Canonical) && !Canonical.TrimEnd('/').Equals(Url.TrimEnd('/'), StringComparison.OrdinalIgnoreCase);
 /// <summary>
 /// Empty labels are dropped before joining, so a page with no issues yields "".
 /// </summary>
 public string IssueSummary => string.Join("; ", new[] { StatusCode >= 400 ? $"HTTP {StatusCode}" : "", IsRedirect ? $"Redirect {StatusCode}" : "", MissingTitle ? "Thiếu title" : "", MissingDescription ? "Thiếu description" : "", ThinContent ? "Thin content" : "", MissingAlt > 0 ? $"{MissingAlt} ảnh thiếu ALT" : "", CanonicalConflict ? "Canonical khác URL" : "", !string.IsNullOrWhiteSpace(Error) ? Error : "" }.Where(x => x != ""));
}
public sealed class SeoCrawlSummary
{
 public List<SeoCrawlPage> Pages { get; set; } = new();
 public int Ok => Pages.Count(x => x.StatusCode >= 200 && x.StatusCode < 300);
 /// <summary>
 /// A page with both a 4xx status and an Error counts once.
 /// </summary>
 public int Errors => Pages.Count(x => x.StatusCode >= 400 || x.Error != "");
 public int Redirects => Pages.Count(x => x.IsRedirect);
 /// <summary>
 /// Counts every page in a duplicated group: three pages sharing a title, case-insensitively, add
 /// 3. Whitespace-only titles are still grouped.
 /// </summary>
 public int DuplicateTitles => Pages.Where(x => x.Title != "").GroupBy(x => x.Title, StringComparer.OrdinalIgnoreCase).Where(g => g.Count() > 1).Sum(g => g.Count());
 public int DuplicateDescriptions => Pages.Where(x => x.Description != "").GroupBy(x => x.Description, StringComparer.OrdinalIgnoreCase).Where(g => g.Count() > 1).Sum(g => g.Count());
 public int ThinContent => Pages.Count(x => x.ThinContent);
 public int MissingTitles => Pages.Count(x => x.MissingTitle);
 public int MissingDescriptions => Pages.Count(x => x.MissingDescription);
 public int CanonicalConflicts => Pages.Count(x => x.CanonicalConflict);
}
