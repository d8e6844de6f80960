/*
 * Each address bar suggestion has its fields set only at initialization. ToString builds the
 * display text from an icon for the kind, the title (or the domain when the title is blank) and
 * the domain (or the URL when the domain is blank).
 */
namespace BrowserPro.Models;

public sealed class AddressSuggestionItem
{
    public AddressSuggestionKind Kind { get; init; }
    public string Title { get; init; } = string.Empty;
    public string Url { get; init; } = string.Empty;
    public string Domain { get; init; } = string.Empty;
    public string MatchReason { get; init; } = string.Empty;
    public int Score { get; init; }
    public int VisitCount { get; init; }
    public DateTime LastVisitedAt { get; init; }

    public override string ToString()
    {
        var icon = Kind switch
        {
            AddressSuggestionKind.Bookmark => "★",
            AddressSuggestionKind.OpenTab => "▣",
            AddressSuggestionKind.Search => "⌕",
            _ => "◷"
        };

        var title = string.IsNullOrWhiteSpace(Title) ? Domain : Title;
        // A title longer than 72 characters becomes its first 69 plus "...", so it is never over
        // 72. A 100-character title shows its first 69 characters.
        if (title.Length > 72) title = title[..69] + "...";
        var right = string.IsNullOrWhiteSpace(Domain) ? Url : Domain;
        return $"{icon}  {title}    —    {right}";
    }
}
