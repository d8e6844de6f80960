/*
 * Keeps per-host blocked counts in a dictionary that Stats loads from the file on first use. Every
 * access goes through Lock, and _dirty marks changes not yet written, so Flush writes only after
 * Record or Clear. Clear empties the counts and writes the file at once.
 */
using System.Text.Json;
using BrowserPro.Models;

namespace BrowserPro.Core;

/// <summary>
/// Blocked requests counted per website (the host of the page that made them). Record only
/// counts in memory; Flush writes AppPaths.PrivacyStatsFile.
/// </summary>
public static class PrivacyStatsManager
{
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };
    private static readonly object Lock = new();
    /// <summary>
    /// Null until the first Stats call.
    /// </summary>
    private static Dictionary<string, PrivacyStatEntry>? _stats;
    private static bool _dirty;

    /// <summary>
    /// kind is "ad", "image" or "tracker"; a page without a host is not counted.
    /// </summary>
    public static void Record(string? pageUrl, string kind)
    {
        // A relative or unparsable address, or one without a host such as "about:blank", is
        // ignored.
        if (!Uri.TryCreate(pageUrl ?? "", UriKind.Absolute, out var uri) || uri.Host.Length == 0) return;
        lock (Lock)
        {
            var stats = Stats();
            // The dictionary ignores case, so "Example.com" and "example.com" share one entry,
            // named by the first spelling seen.
            if (!stats.TryGetValue(uri.Host, out var entry)) stats[uri.Host] = entry = new PrivacyStatEntry { Host = uri.Host };
            switch (kind)
            {
                case "image": entry.ImagesBlocked++; break;
                case "tracker": entry.TrackersBlocked++; break;
                // Any kind other than "image" or "tracker" is counted as an ad.
                default: entry.AdsBlocked++; break;
            }
            entry.LastBlockedAt = DateTime.Now;
            _dirty = true;
        }
    }

    public static List<PrivacyStatEntry> Load()
    {
        // Returns a new list, but the entries are the live objects.
        lock (Lock) return Stats().Values.ToList();
    }

    public static void Flush()
    {
        lock (Lock)
        {
            if (!_dirty) return;
            // _dirty is cleared only after a successful write, so a failed write is tried again on
            // the next Flush.
            try { File.WriteAllText(AppPaths.PrivacyStatsFile, JsonSerializer.Serialize(Stats().Values.ToList(), JsonOptions)); _dirty = false; } catch { }
        }
    }

    public static void Clear()
    {
        lock (Lock)
        {
            Stats().Clear();
            _dirty = true;
        }
        // Flush takes the lock again; Monitor locks are reentrant, and here it is called after the
        // lock is released.
        Flush();
    }

    private static Dictionary<string, PrivacyStatEntry> Stats()
    {
        if (_stats != null) return _stats;
        // When the file has hosts that differ only in case, the later one wins.
        _stats = new Dictionary<string, PrivacyStatEntry>(StringComparer.OrdinalIgnoreCase);
        try
        {
            if (File.Exists(AppPaths.PrivacyStatsFile))
                foreach (var e in JsonSerializer.Deserialize<List<PrivacyStatEntry>>(File.ReadAllText(AppPaths.PrivacyStatsFile)) ?? new())
                    _stats[e.Host] = e;
        }
        catch { }
        // If the file cannot be read or parsed, the counts start empty.
        return _stats;
    }
}
