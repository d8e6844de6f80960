/*
 * Persists captured source snapshots as one JSON list, each read or write of the file done under a
 * shared lock. Add, Delete and ImportSnapshot load the list, change it and save it back; Save
 * keeps only the newest 80 by capture time.
 */
using System.Text.Json;
using BrowserPro.Models;

namespace BrowserPro.Core;

public static class SourceWorkspaceManager
{
    private static readonly object Sync = new();
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    public static List<SourceWorkspaceSnapshot> Load()
    {
        lock (Sync)
        {
            try
            {
                if (!File.Exists(AppPaths.SourceSnapshotsFile)) return [];
                return JsonSerializer.Deserialize<List<SourceWorkspaceSnapshot>>(File.ReadAllText(AppPaths.SourceSnapshotsFile), JsonOptions) ?? [];
            }
            catch
            {
                // Any read or parse failure copies the bad file aside before returning empty, so a
                // later Save cannot overwrite the only copy.
                TryBackupCorrupt();
                return [];
            }
        }
    }

    public static void Save(IEnumerable<SourceWorkspaceSnapshot> snapshots)
    {
        lock (Sync)
        {
            Directory.CreateDirectory(AppPaths.DeveloperWorkspaceRoot);
            var tmp = AppPaths.SourceSnapshotsFile + ".tmp";
            // Output is sorted newest first and cut to 80, so 85 inputs lose their five oldest.
            // Writing a .tmp file and then moving it over the target keeps the old file whole if
            // the write fails.
            File.WriteAllText(tmp, JsonSerializer.Serialize(snapshots.OrderByDescending(x => x.CapturedAt).Take(80), JsonOptions));
            File.Move(tmp, AppPaths.SourceSnapshotsFile, true);
        }
    }

    public static void Add(SourceWorkspaceSnapshot snapshot)
    {
        var all = Load();
        all.Insert(0, snapshot);
        Save(all);
    }

    public static void Delete(string id)
    {
        var all = Load();
        all.RemoveAll(x => x.Id == id);
        Save(all);
    }

    public static string ExportSnapshot(SourceWorkspaceSnapshot snapshot, string path)
    {
        File.WriteAllText(path, JsonSerializer.Serialize(snapshot, JsonOptions));
        return path;
    }

    public static SourceWorkspaceSnapshot? ImportSnapshot(string path)
    {
        try
        {
            var item = JsonSerializer.Deserialize<SourceWorkspaceSnapshot>(File.ReadAllText(path), JsonOptions);
            if (item is null) return null;
            // A fresh Id and capture time keep imports distinct from existing snapshots and place
            // them newest.
            item.Id = Guid.NewGuid().ToString("N");
            item.CapturedAt = DateTime.Now;
            Add(item);
            return item;
        }
        catch
        {
            // Any failure, including one while saving inside Add, returns null.
            return null;
        }
    }

    private static void TryBackupCorrupt()
    {
        try
        {
            if (!File.Exists(AppPaths.SourceSnapshotsFile)) return;
            var backup = Path.Combine(AppPaths.DeveloperWorkspaceRoot, $"source-snapshots-corrupt-{DateTime.Now:yyyyMMdd-HHmmss}.json");
            File.Copy(AppPaths.SourceSnapshotsFile, backup, true);
        }
        catch
        {
        }
    }
}
