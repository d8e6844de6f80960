/*
 * Stores a zoom factor per host in a JSON-backed dictionary guarded by one lock, loaded at first
 * use and rewritten on each change.
 */
using System.Text.Json;

namespace BrowserPro.Core;

public static class SiteZoomManager
{
    private static readonly string FilePath = Path.Combine(AppPaths.RootFolder, "site-zoom.json");
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };
    private static readonly object Lock = new();
    private static Dictionary<string, double> _zoomByHost = Load();

    public static double? Get(string host)
    {
        lock (Lock)
        {
            // Null means no stored factor; keys compare case-sensitively because the dictionary
            // uses the default string comparer.
            return _zoomByHost.TryGetValue(host, out var value) ? value : null;
        }
    }

    public static void Set(string host, double zoom)
    {
        if (string.IsNullOrWhiteSpace(host)) return;
        lock (Lock)
        {
            // Values within 0.001 of 1.0 count as default and are removed, so 1.0004 deletes the
            // key while 1.25 is stored.
            if (Math.Abs(zoom - 1.0) < 0.001)
            {
                _zoomByHost.Remove(host);
            }
            else
            {
                _zoomByHost[host] = zoom;
            }
            SaveInternal();
        }
    }

    private static Dictionary<string, double> Load()
    {
        try
        {
            if (File.Exists(FilePath))
            {
                var map = JsonSerializer.Deserialize<Dictionary<string, double>>(File.ReadAllText(FilePath));
                if (map is not null) return map;
            }
        }
        catch { }
        return [];
    }

    private static void SaveInternal()
    {
        try
        {
            // Write failures are ignored, leaving memory ahead of the file.
            File.WriteAllText(FilePath, JsonSerializer.Serialize(_zoomByHost, JsonOptions));
        }
        catch { }
    }
}
