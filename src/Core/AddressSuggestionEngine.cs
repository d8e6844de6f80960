/*
 * Builds the ranked address-bar suggestions for a typed query. Candidates come from open tabs, a
 * cached history index and bookmarks, plus an optional search-engine row, each source switched on
 * by settings. Score normalizes the query and the candidate text, then adds points for prefix,
 * substring, word-boundary, token, 4–5-character run and fuzzy matches. After that it adds
 * frequency, recency, open-tab and learned-acceptance bonuses. A URL already taken from an earlier
 * source is skipped later, so tabs win over history and history over bookmarks. The history index
 * is rebuilt only when HistoryManager.Version changes.
 */
using System.Globalization;
using System.Text;
using BrowserPro.Models;

namespace BrowserPro.Core;

public static class AddressSuggestionEngine
{
    private static readonly object Sync = new();
    private static long _cachedHistoryVersion = -1;
    private static List<HistoryCandidate> _history = [];

    private sealed record HistoryCandidate(string Url, string Title, string Domain, int VisitCount, DateTime LastVisitedAt);

    public static List<AddressSuggestionItem> GetSuggestions(
        string query,
        IEnumerable<(string Title, string Url)> openTabs,
        int maxResults)
    {
        query = (query ?? string.Empty).Trim();
        // A blank query or a non-positive maxResults returns an empty list before any work is
        // done.
        if (query.Length == 0 || maxResults <= 0) return [];

        // The index is refreshed first so the history loop below reads the current snapshot.
        EnsureHistoryIndex();

        var s = SettingsManager.Current;
        var results = new List<AddressSuggestionItem>(maxResults * 4);
        // Shared by all sources and case-insensitive, so a URL is kept only from the first source
        // that offers it.
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        if (s.AddressSuggestOpenTabs)
        {
            foreach (var tab in openTabs)
            {
                if (string.IsNullOrWhiteSpace(tab.Url) || !seen.Add(tab.Url)) continue;
                // Tabs carry no history data. They pass 0 visits and DateTime.Now, so with recency
                // preference on they get the full 220 recency points on top of the 180 open-tab
                // bonus.
                var item = Score(tab.Title, tab.Url, GetDomain(tab.Url), query, 0, DateTime.Now, AddressSuggestionKind.OpenTab);
                if (item is not null) results.Add(item);
            }
        }

        if (s.AddressSuggestHistory)
        {
            List<HistoryCandidate> history;
            // Only the reference is taken under the lock. EnsureHistoryIndex replaces the list
            // instead of changing it, so this loop can enumerate it safely.
            lock (Sync) history = _history;
            foreach (var h in history)
            {
                if (!seen.Add(h.Url)) continue;
                var item = Score(h.Title, h.Url, h.Domain, query, h.VisitCount, h.LastVisitedAt, AddressSuggestionKind.History);
                if (item is not null) results.Add(item);
            }
        }

        if (s.AddressSuggestBookmarks)
        {
            foreach (var b in BookmarkManager.Entries)
            {
                if (string.IsNullOrWhiteSpace(b.Url) || !seen.Add(b.Url)) continue;
                // DateTime.MinValue turns off the recency bonus in Score for bookmarks.
                var item = Score(b.Title, b.Url, GetDomain(b.Url), query, 0, DateTime.MinValue, AddressSuggestionKind.Bookmark);
                // The scored item is copied with 100 extra points and "+bookmark" added to its
                // match reason.
                if (item is not null)
                    results.Add(new() { Kind = item.Kind, Title = item.Title, Url = item.Url, Domain = item.Domain,
                        Score = item.Score + 100, VisitCount = item.VisitCount, LastVisitedAt = item.LastVisitedAt,
                        MatchReason = item.MatchReason + "+bookmark" });
            }
        }

        // Every matched candidate scores at least 150, so this fixed 140-point search row always
        // sorts below them and may be cut off by Take.
        if (s.AddressShowSearchSuggestion && !LooksLikeNavigableAddress(query))
        {
            results.Add(new()
            {
                Kind = AddressSuggestionKind.Search,
                Title = "Tìm kiếm: " + query,
                Url = s.GetSearchUrl(query),
                Domain = "Search",
                Score = 140,
                MatchReason = "search-fallback"
            });
        }

        // Ties in score go to the more recently visited entry, then to the more visited one.
        return results
            .OrderByDescending(x => x.Score)
            .ThenByDescending(x => x.LastVisitedAt)
            .ThenByDescending(x => x.VisitCount)
            .Take(maxResults)
            .ToList();
    }

    private static void EnsureHistoryIndex()
    {
        var version = HistoryManager.Version;
        // A quick check without the lock, repeated inside it so only one thread rebuilds the index
        // for a given version.
        if (version == _cachedHistoryVersion) return;
        lock (Sync)
        {
            if (version == _cachedHistoryVersion) return;
            // Keeps one candidate per URL, ignoring case: title and time come from the latest
            // visit, and VisitCount is the number of entries for that URL. Only the 8000 most
            // recent are kept.
            _history = HistoryManager.Entries
                .Where(h => !string.IsNullOrWhiteSpace(h.Url))
                .GroupBy(h => h.Url, StringComparer.OrdinalIgnoreCase)
                .Select(g =>
                {
                    var first = g.OrderByDescending(x => x.VisitedAt).First();
                    return new HistoryCandidate(first.Url, first.Title, GetDomain(first.Url), g.Count(), first.VisitedAt);
                })
                .OrderByDescending(x => x.LastVisitedAt)
                .Take(8000)
                .ToList();
            // The version is recorded only after _history has been replaced.
            _cachedHistoryVersion = version;
        }
    }

    private static AddressSuggestionItem? Score(string title, string url, string domain, string query, int visitCount, DateTime lastVisitedAt, AddressSuggestionKind kind)
    {
        title ??= string.Empty;
        var s = SettingsManager.Current;
        var q = Normalize(query, s.AddressNormalizeSchemeAndWww);
        // Queries longer than 160 characters are cut to 160.
        if (q.Length > 160) q = q[..160];

        // Titles never have scheme or www removed, but domains always do.
        var t = Normalize(title, false);
        var u = Normalize(url, s.AddressNormalizeSchemeAndWww);
        var d = Normalize(domain, true);
        int score = 0;
        var reasons = new List<string>(4);

        // Only the first of the domain, title or URL prefix matches scores. The first-char
        // fallback fires when the query's first character appears anywhere in the domain or title.
        if (q.Length >= 1)
        {
            if (d.StartsWith(q, StringComparison.Ordinal)) { score += 980; reasons.Add("domain-prefix"); }
            else if (t.StartsWith(q, StringComparison.Ordinal)) { score += 900; reasons.Add("title-prefix"); }
            else if (u.StartsWith(q, StringComparison.Ordinal)) { score += 830; reasons.Add("url-prefix"); }
            else if (d.IndexOf(q[0]) >= 0 || t.IndexOf(q[0]) >= 0) { score += 150; reasons.Add("first-char"); }
        }

        // This tier is separate from the prefix tier, so "goo" against "google.com" earns both
        // domain-prefix (980) and domain-contains (620).
        if (q.Length >= 2)
        {
            if (d.Contains(q, StringComparison.Ordinal)) { score += 620; reasons.Add("domain-contains"); }
            else if (t.Contains(q, StringComparison.Ordinal)) { score += 540; reasons.Add("title-contains"); }
            else if (u.Contains(q, StringComparison.Ordinal)) { score += 470; reasons.Add("url-contains"); }
        }

        if (s.AddressWordBoundaryBoost && q.Length >= 2)
        {
            // HasWordBoundaryPrefix also accepts a plain prefix, so a domain prefix match earns
            // these 230 points too.
            if (HasWordBoundaryPrefix(d, q)) { score += 230; reasons.Add("domain-word"); }
            if (HasWordBoundaryPrefix(t, q)) { score += 180; reasons.Add("title-word"); }
        }

        // Needs a space inside the query and at least two tokens, all found somewhere. For
        // example, "git hub" against "github.com" adds 420 + 2 × 35 = 490.
        if (s.AddressTokenMatch && q.Contains(' '))
        {
            var tokens = q.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
            int matched = tokens.Count(token => token.Length > 0 && (d.Contains(token) || t.Contains(token) || u.Contains(token)));
            if (matched == tokens.Length && matched > 1)
            {
                score += 420 + matched * 35;
                reasons.Add("all-tokens");
            }
        }

        // For example, "youtube" against "youtube.com" finds the 5-character run "youtu", adding
        // 760.
        int sequenceLength = s.AddressSuggestFourFiveSequence ? BestConsecutiveMatch(q, d, t, u) : 0;
        if (sequenceLength >= 5)
        {
            score += 760;
            reasons.Add("5-char-sequence");
        }
        else if (sequenceLength >= 4)
        {
            score += 560;
            reasons.Add("4-char-sequence");
        }

        // Used only for queries of 3–24 characters. The distance is clamped to 0–2, and 0 turns
        // fuzzy matching off.
        if (s.AddressFuzzyPrefixMatch && q.Length >= 3 && q.Length <= 24)
        {
            int maxDistance = Math.Clamp(s.AddressFuzzyMaxDistance, 0, 2);
            if (maxDistance > 0)
            {
                if (FuzzyPrefix(d, q, maxDistance) || FuzzyPrefix(t, q, maxDistance))
                {
                    score += 260;
                    reasons.Add("fuzzy-prefix");
                }
            }
        }

        // Candidates with no text match are dropped before any bonus, so bonuses alone never make
        // a candidate appear.
        if (score == 0) return null;

        // At most 100 visits count, which gives up to 500 points.
        if (s.AddressPreferFrequency) score += Math.Min(visitCount, 100) * 5;
        if (s.AddressPreferRecent && lastVisitedAt > DateTime.MinValue)
        {
            var days = Math.Max(0, (DateTime.Now - lastVisitedAt).TotalDays);
            // Recency gives 220 minus 5 per day, reaching zero after 44 days. For example, a visit
            // 10 days ago adds 170.
            score += (int)Math.Max(0, 220 - Math.Min(220, days * 5));
        }
        if (kind == AddressSuggestionKind.OpenTab) score += 180;
        score += AddressLearningManager.GetBoost(url);

        return new AddressSuggestionItem
        {
            Kind = kind,
            Title = title,
            Url = url,
            Domain = domain,
            Score = score,
            VisitCount = visitCount,
            LastVisitedAt = lastVisitedAt,
            MatchReason = string.Join('+', reasons.Distinct())
        };
    }

    private static bool HasWordBoundaryPrefix(string target, string query)
    {
        if (target.StartsWith(query, StringComparison.Ordinal)) return true;
        for (int i = 1; i < target.Length; i++)
        {
            // A word starts after a space, dot, hyphen, underscore or slash. For example, "news"
            // matches "mail-news".
            if ((target[i - 1] == ' ' || target[i - 1] == '.' || target[i - 1] == '-' || target[i - 1] == '_' || target[i - 1] == '/')
                && target.AsSpan(i).StartsWith(query, StringComparison.Ordinal)) return true;
        }
        return false;
    }

    private static bool FuzzyPrefix(string target, string query, int maxDistance)
    {
        if (string.IsNullOrEmpty(target)) return false;
        // The query is compared with the target's leading characters of the same length. For
        // example, "amazn" against "amazon.com" compares with "amazo": one substitution gives
        // distance 1.
        int len = Math.Min(target.Length, query.Length);
        return Levenshtein(target[..len], query, maxDistance) <= maxDistance;
    }

    private static int Levenshtein(string a, string b, int cutoff)
    {
        // When the lengths alone differ by more than the cutoff, the distance must exceed it, so
        // cutoff + 1 is returned right away.
        if (Math.Abs(a.Length - b.Length) > cutoff) return cutoff + 1;
        // Two-row edit distance: this starting row holds the cost of turning an empty prefix into
        // each prefix of b.
        var previous = Enumerable.Range(0, b.Length + 1).ToArray();
        var current = new int[b.Length + 1];
        for (int i = 1; i <= a.Length; i++)
        {
            current[0] = i;
            int rowMin = current[0];
            for (int j = 1; j <= b.Length; j++)
            {
                int cost = a[i - 1] == b[j - 1] ? 0 : 1;
                current[j] = Math.Min(Math.Min(current[j - 1] + 1, previous[j] + 1), previous[j - 1] + cost);
                rowMin = Math.Min(rowMin, current[j]);
            }
            // When every cell in a row exceeds the cutoff, later rows cannot drop below it, so the
            // work stops early.
            if (rowMin > cutoff) return cutoff + 1;
            (previous, current) = (current, previous);
        }
        // After the last swap, previous holds the final row.
        return previous[b.Length];
    }

    private static int BestConsecutiveMatch(string query, params string[] targets)
    {
        if (query.Length < 4) return 0;
        // Tries length 5 before 4, so the result is 5, 4 or 0. The first run found in any target
        // returns at once.
        for (int length = Math.Min(5, query.Length); length >= 4; length--)
        {
            for (int start = 0; start <= query.Length - length; start++)
            {
                var chunk = query.Substring(start, length);
                foreach (var target in targets)
                    if (target.Contains(chunk, StringComparison.Ordinal)) return length;
            }
        }
        return 0;
    }

    private static string Normalize(string value, bool stripUrlDecorations)
    {
        value ??= string.Empty;
        var result = value.Trim().ToLowerInvariant();
        if (stripUrlDecorations)
        {
            if (result.StartsWith("https://")) result = result[8..];
            else if (result.StartsWith("http://")) result = result[7..];
            if (result.StartsWith("www.")) result = result[4..];
        }
        // Decomposing and dropping non-spacing marks removes diacritics, so "café" becomes "cafe"
        // and accent-free typing still matches.
        var normalized = result.Normalize(NormalizationForm.FormD);
        var sb = new StringBuilder(normalized.Length);
        foreach (var ch in normalized)
            if (CharUnicodeInfo.GetUnicodeCategory(ch) != UnicodeCategory.NonSpacingMark) sb.Append(ch);
        return sb.ToString().Normalize(NormalizationForm.FormC);
    }

    /// <summary>
    /// Input counts as an address if it has an http(s) scheme, or has no space and contains a dot,
    /// such as "example.com".
    /// </summary>
    private static bool LooksLikeNavigableAddress(string input) =>
        input.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
        input.StartsWith("https://", StringComparison.OrdinalIgnoreCase) ||
        (!input.Contains(' ') && input.Contains('.'));

    public static string GetDomain(string url)
    {
        try
        {
            if (Uri.TryCreate(url, UriKind.Absolute, out var uri))
                return uri.Host.StartsWith("www.", StringComparison.OrdinalIgnoreCase) ? uri.Host[4..] : uri.Host;
        }
        catch { }
        return url;
    }
}
