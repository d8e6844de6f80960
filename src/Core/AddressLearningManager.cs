/*
 * Remembers how often and how recently the user accepted each address suggestion, keeps that in a
 * JSON file, and turns it into a ranking bonus. The case-insensitive map is loaded from disk on
 * first use of Entries, under the same lock that guards every read and write. RecordAccepted
 * updates an entry and rewrites the whole file. GetBoost turns an entry into points. Both do
 * nothing while the AddressLearnSelections setting is off.
 */
using System.Text.Json;

namespace BrowserPro.Core;

public static class AddressLearningManager
{
    private sealed class LearnedEntry
    {
        public string Url { get; set; } = "";
        public int AcceptCount { get; set; }
        public DateTime LastAcceptedAt { get; set; }
    }

    private static readonly object Sync = new();
    /// <summary>
    /// Null until Entries first runs. After that it is the single in-memory map that RecordAccepted
    /// changes and SaveUnsafe writes out.
    /// </summary>
    private static Dictionary<string, LearnedEntry>? _entries;

    private static Dictionary<string, LearnedEntry> Entries
    {
        get
        {
            lock (Sync)
            {
                if (_entries is not null) return _entries;
                try
                {
                    if (File.Exists(AppPaths.AddressLearningFile))
                    {
                        var list = JsonSerializer.Deserialize<List<LearnedEntry>>(File.ReadAllText(AppPaths.AddressLearningFile)) ?? [];
                        // Saved entries whose URLs differ only in letter case merge into one,
                        // keeping the one with the latest LastAcceptedAt.
                        _entries = list.Where(x => !string.IsNullOrWhiteSpace(x.Url))
                                       .GroupBy(x => x.Url, StringComparer.OrdinalIgnoreCase)
                                       .ToDictionary(g => g.Key, g => g.OrderByDescending(x => x.LastAcceptedAt).First(), StringComparer.OrdinalIgnoreCase);
                    }
                }
                catch { _entries = null; }
                // A missing, unreadable or unparsable file leaves an empty case-insensitive map,
                // so callers never get null.
                return _entries ??= new(StringComparer.OrdinalIgnoreCase);
            }
        }
    }

    public static void RecordAccepted(string url)
    {
        if (!SettingsManager.Current.AddressLearnSelections || string.IsNullOrWhiteSpace(url)) return;
        lock (Sync)
        {
            var map = Entries;
            // A new URL starts at count 0 and is added to the map before being incremented below.
            var item = map.TryGetValue(url, out var e) ? e : map[url] = new LearnedEntry { Url = url };
            // The count is capped at 100,000, which keeps the addition from overflowing.
            item.AcceptCount = Math.Min(100_000, item.AcceptCount + 1);
            item.LastAcceptedAt = DateTime.Now;
            // Runs while Sync is held, because SaveUnsafe takes no lock of its own.
            SaveUnsafe(map);
        }
    }

    public static int GetBoost(string url)
    {
        if (!SettingsManager.Current.AddressLearnSelections || string.IsNullOrWhiteSpace(url)) return 0;
        lock (Sync)
        {
            if (!Entries.TryGetValue(url, out var e)) return 0;
            // Each acceptance is worth 24 points, capped at 360 (reached at 15 acceptances).
            // Recency adds 160 minus 8 per day, truncated, and reaches zero after 20 days. For
            // example, 3 acceptances 5 days ago give 72 + 120 = 192.
            int countBoost = Math.Min(360, e.AcceptCount * 24);
            var days = Math.Max(0, (DateTime.Now - e.LastAcceptedAt).TotalDays);
            int recencyBoost = (int)Math.Max(0, 160 - Math.Min(160, days * 8));
            return countBoost + recencyBoost;
        }
    }

    private static void SaveUnsafe(Dictionary<string, LearnedEntry> map)
    {
        try
        {
            Directory.CreateDirectory(AppPaths.RootFolder);
            // Only the 3000 most recently accepted entries are written to disk. The in-memory map
            // still holds all of them until the next load.
            var list = map.Values.OrderByDescending(x => x.LastAcceptedAt).Take(3000).ToList();
            File.WriteAllText(AppPaths.AddressLearningFile, JsonSerializer.Serialize(list, new JsonSerializerOptions { WriteIndented = true }));
        }
        catch { }
    }
}
