/*
 * Holds per-host browsing settings in memory behind one lock, loaded once from JSON and fully
 * rewritten after each setter. Setters create an entry for the host on first use through
 * FindOrCreate, while GetOrDefault only reads, and ResetSite removes the host's entry so defaults
 * apply again.
 */
using System.Text.Json;
using BrowserPro.Models;

namespace BrowserPro.Core;

public static class SiteSettingsManager
{
    private static readonly string FilePath = Path.Combine(AppPaths.RootFolder, "site-settings.json");
    private static readonly object Lock = new();
    private static List<SiteSetting> _entries = Load();
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    public static void ReloadFromDisk()
    {
        lock (Lock) _entries = Load();
    }

    public static SiteSetting GetOrDefault(string host)
    {
        lock (Lock)
        {
            // The fallback is a fresh object that is not added to the list, so changes made to it
            // are neither kept nor saved.
            return _entries.FirstOrDefault(e => string.Equals(e.Host, host, StringComparison.OrdinalIgnoreCase)) ?? new SiteSetting { Host = host, JavaScriptEnabled = true, CustomCss = null };
        }
    }

    public static void SetJavaScriptEnabled(string host, bool enabled)
    {
        lock (Lock)
        {
            FindOrCreate(host).JavaScriptEnabled = enabled;
            SaveInternal();
        }
    }

    public static void SetCustomCss(string host, string? css)
    {
        lock (Lock)
        {
            // Blank or whitespace-only CSS is stored as null; other text is kept untrimmed, unlike
            // the user agent below.
            FindOrCreate(host).CustomCss = string.IsNullOrWhiteSpace(css) ? null : css;
            SaveInternal();
        }
    }

    public static void SetNeverDiscard(string host, bool neverDiscard)
    {
        lock (Lock)
        {
            FindOrCreate(host).NeverDiscard = neverDiscard;
            SaveInternal();
        }
    }

    public static void SetAlwaysIncognito(string host, bool alwaysIncognito)
    {
        lock (Lock)
        {
            FindOrCreate(host).AlwaysIncognito = alwaysIncognito;
            SaveInternal();
        }
    }

    public static void SetCustomUserAgent(string host, string? userAgent)
    {
        lock (Lock)
        {
            // Whitespace around a user agent is trimmed, so "  X  " is stored as "X", and blank
            // input is stored as null.
            FindOrCreate(host).CustomUserAgent = string.IsNullOrWhiteSpace(userAgent) ? null : userAgent.Trim();
            SaveInternal();
        }
    }

    public static void SetAdBlockOverride(string host, bool? enabled)
    {
        lock (Lock)
        {
            // Null is stored as given, so the nullable value can be cleared as well as set to true
            // or false.
            FindOrCreate(host).AdBlockOverride = enabled;
            SaveInternal();
        }
    }

    public static void ResetSite(string host)
    {
        lock (Lock)
        {
            _entries.RemoveAll(e => string.Equals(e.Host, host, StringComparison.OrdinalIgnoreCase));
            SaveInternal();
        }
    }

    /// <summary>
    /// Callers must hold Lock, because the list is read and may be appended to. A new entry starts
    /// with JavaScript on, matching GetOrDefault's default.
    /// </summary>
    private static SiteSetting FindOrCreate(string host)
    {
        var existing = _entries.FirstOrDefault(e => string.Equals(e.Host, host, StringComparison.OrdinalIgnoreCase));
        if (existing is null)
        {
            existing = new SiteSetting { Host = host, JavaScriptEnabled = true };
            _entries.Add(existing);
        }
        return existing;
    }

    private static List<SiteSetting> Load()
    {
        try
        {
            if (File.Exists(FilePath))
            {
                var list = JsonSerializer.Deserialize<List<SiteSetting>>(File.ReadAllText(FilePath));
                if (list is not null) return list;
            }
        }
        catch
        {
        }
        // Any read or parse failure yields an empty list instead of an exception.
        return [];
    }

    private static void SaveInternal()
    {
        try
        {
            var json = JsonSerializer.Serialize(_entries, JsonOptions);
            File.WriteAllText(FilePath, json);
        }
        catch
        {
        }
    }
}
