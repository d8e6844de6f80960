/*
 * Remembers allow or deny decisions per host and permission kind, held in memory under one lock
 * and loaded from disk when the class is first used. Each change rewrites the whole JSON file
 * while the lock is held, and ReloadFromDisk replaces the in-memory state with the file's
 * contents.
 */
using System.Text.Json;
using BrowserPro.Models;

namespace BrowserPro.Core;

public static class SitePermissionsManager
{
    private static readonly string FilePath = Path.Combine(AppPaths.RootFolder, "site-permissions.json");
    private static readonly object Lock = new();
    private static List<SitePermissionEntry> _entries = Load();
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    public static void ReloadFromDisk()
    {
        lock (Lock) _entries = Load();
    }

    public static IReadOnlyList<SitePermissionEntry> Entries
    {
        get
        {
            lock (Lock)
            {
                // Returns a new list so callers can enumerate without the lock, though the entries
                // inside are the same objects the manager holds.
                return _entries.ToList();
            }
        }
    }

    public static bool? GetDecision(string host, string permissionKind)
    {
        lock (Lock)
        {
            var entry = _entries.FirstOrDefault(e => string.Equals(e.Host, host, StringComparison.OrdinalIgnoreCase) &&
                                                     string.Equals(e.PermissionKind, permissionKind, StringComparison.OrdinalIgnoreCase));
            // Null means no decision is stored for that pair; host and kind both compare ignoring
            // case.
            return entry?.Allowed;
        }
    }

    public static void Remember(string host, string permissionKind, bool allowed)
    {
        lock (Lock)
        {
            var existing = _entries.FirstOrDefault(e => string.Equals(e.Host, host, StringComparison.OrdinalIgnoreCase) &&
                                                        string.Equals(e.PermissionKind, permissionKind, StringComparison.OrdinalIgnoreCase));
            // Updating in place keeps at most one entry per host and kind pair.
            if (existing is not null)
            {
                existing.Allowed = allowed;
            }
            else
            {
                _entries.Add(new SitePermissionEntry
                {
                    Host = host,
                    PermissionKind = permissionKind,
                    Allowed = allowed,
                });
            }
            SaveInternal();
        }
    }

    public static void Forget(string host)
    {
        lock (Lock)
        {
            _entries.RemoveAll(e => string.Equals(e.Host, host, StringComparison.OrdinalIgnoreCase));
            SaveInternal();
        }
    }

    public static void DenyAll(string host)
    {
        // Each kind goes through Remember, so the host ends with a deny entry for all five listed
        // kinds and the file is written five times.
        foreach (var kind in KnownPermissionKinds)
        {
            Remember(host, kind, false);
        }
    }

    private static readonly string[] KnownPermissionKinds = ["Camera", "Microphone", "Geolocation", "Notifications", "ClipboardRead"];

    private static List<SitePermissionEntry> Load()
    {
        try
        {
            if (File.Exists(FilePath))
            {
                var list = JsonSerializer.Deserialize<List<SitePermissionEntry>>(File.ReadAllText(FilePath));
                if (list is not null) return list;
            }
        }
        catch
        {
        }
        // A missing, unreadable or null-deserialising file yields an empty list rather than an
        // error.
        return [];
    }

    private static void SaveInternal()
    {
        try
        {
            var json = JsonSerializer.Serialize(_entries, JsonOptions);
            // Write failures are ignored, so memory can hold changes the file lacks until a later
            // save succeeds.
            File.WriteAllText(FilePath, json);
        }
        catch
        {
        }
    }
}
