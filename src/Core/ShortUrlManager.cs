using System.Text.Json;
using BrowserPro.Models;

namespace BrowserPro.Core;

/// <summary>
/// The Short URL sidebar's list, kept in AppPaths.ShortUrlsFile and ordered by Order (0, 1, 2…).
/// Every change renumbers the list, saves it and raises Changed; with auto-backup on, the list
/// as it was is first copied into AppPaths.ShortUrlBackupsFolder.
/// </summary>
public static class ShortUrlManager
{
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };
    private static readonly object Lock = new();
    /// <summary>
    /// The list is loaded through ReadEntries, so entries that do not read or lack an address are
    /// dropped at startup too.
    /// </summary>
    private static List<ShortUrlEntry> _items = Load(AppPaths.ShortUrlsFile);

    public static event Action? Changed;

    public static IReadOnlyList<ShortUrlEntry> Items
    {
        // Callers get clones, so editing them does not touch the stored list. Changes go through
        // Update.
        get { lock (Lock) return _items.OrderBy(x => x.Order).Select(x => x.Clone()).ToList(); }
    }

    public static ShortUrlEntry? Find(string id)
    {
        lock (Lock) return _items.FirstOrDefault(x => x.Id == id)?.Clone();
    }

    public static List<string> Groups()
    {
        lock (Lock)
            return _items.Select(x => x.Group?.Trim() ?? "").Where(g => g.Length > 0)
                .Distinct(StringComparer.CurrentCultureIgnoreCase).OrderBy(g => g, StringComparer.CurrentCultureIgnoreCase).ToList();
    }

    /// <summary>
    /// Matches every word of the query against name, URL, host, group, tags and notes; separators
    /// only show when there is no query.
    /// </summary>
    public static IReadOnlyList<ShortUrlEntry> Search(string? query, bool favoritesOnly, bool enabledOnly)
    {
        // A null separator splits on whitespace. For example, "news  vn" gives "news" and "vn",
        // and both must appear.
        var words = (query ?? "").Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
        return Items.Where(x =>
            (!favoritesOnly || x.IsFavorite) && (!enabledOnly || x.Enabled) &&
            (words.Length == 0 ? true : !x.IsSeparator && words.All(w => Haystack(x).Contains(w, StringComparison.CurrentCultureIgnoreCase)))).ToList();
    }

    private static string Haystack(ShortUrlEntry x)
    {
        string host = Uri.TryCreate(x.Url, UriKind.Absolute, out var u) ? u.Host : "";
        return string.Join(" ", x.Name, x.Url, host, x.Group, x.Tags, x.Notes);
    }

    public static void Add(ShortUrlEntry entry)
    {
        Change(list =>
        {
            var copy = entry.Clone();
            // An Id already in the list gets a new GUID so Ids stay unique.
            if (list.Any(x => x.Id == copy.Id)) copy.Id = Guid.NewGuid().ToString("N");
            // The entry is appended, so Count before the add equals its final index.
            copy.Order = list.Count;
            copy.CreatedUtc = copy.UpdatedUtc = DateTime.UtcNow;
            list.Add(copy);
        });
    }

    public static void Update(ShortUrlEntry entry)
    {
        Change(list =>
        {
            int i = list.FindIndex(x => x.Id == entry.Id);
            if (i < 0) return;
            var copy = entry.Clone();
            // The entry keeps its place; the caller's Order is ignored.
            copy.Order = list[i].Order;
            copy.UpdatedUtc = DateTime.UtcNow;
            list[i] = copy;
        });
    }

    public static void Duplicate(string id)
    {
        Change(list =>
        {
            int i = list.FindIndex(x => x.Id == id);
            if (i < 0) return;
            var copy = list[i].Clone();
            copy.Id = Guid.NewGuid().ToString("N");
            copy.Name += " (bản sao)";
            copy.OpenCount = 0;
            copy.LastOpenedUtc = null;
            copy.CreatedUtc = copy.UpdatedUtc = DateTime.UtcNow;
            list.Insert(i + 1, copy);
        });
    }

    public static void Remove(string id) => RemoveMany(new[] { id });

    public static void RemoveMany(IEnumerable<string> ids)
    {
        var set = new HashSet<string>(ids);
        Change(list => list.RemoveAll(x => set.Contains(x.Id)));
    }

    public static void SetFavorite(IEnumerable<string> ids, bool value) => SetFlag(ids, x => x.IsFavorite = value);
    public static void SetEnabled(IEnumerable<string> ids, bool value) => SetFlag(ids, x => x.Enabled = value);

    private static void SetFlag(IEnumerable<string> ids, Action<ShortUrlEntry> set)
    {
        var wanted = new HashSet<string>(ids);
        Change(list => { foreach (var x in list.Where(x => wanted.Contains(x.Id))) { set(x); x.UpdatedUtc = DateTime.UtcNow; } });
    }

    /// <summary>
    /// Moves one place up (delta -1) or down (+1); at either end nothing changes.
    /// </summary>
    public static void Move(string id, int delta)
    {
        Change(list =>
        {
            int i = list.FindIndex(x => x.Id == id);
            // Math.Sign makes any positive delta a single step down and any negative delta a
            // single step up.
            int j = i + Math.Sign(delta);
            if (i < 0 || j < 0 || j >= list.Count) return;
            (list[i], list[j]) = (list[j], list[i]);
        });
    }

    public static void MoveToTop(string id) => MoveTo(id, _ => 0);
    public static void MoveToBottom(string id) => MoveTo(id, list => list.Count);

    /// <summary>
    /// Puts the dragged entry just before the target entry.
    /// </summary>
    public static void MoveBefore(string id, string targetId)
    {
        if (id == targetId) return;
        // The target's index is taken after the dragged entry is removed, so it lands right before
        // the target. A missing target sends it to the top.
        MoveTo(id, list => Math.Max(0, list.FindIndex(x => x.Id == targetId)));
    }

    private static void MoveTo(string id, Func<List<ShortUrlEntry>, int> position)
    {
        Change(list =>
        {
            var item = list.FirstOrDefault(x => x.Id == id);
            if (item == null) return;
            list.Remove(item);
            // The position is clamped to the end. MoveToBottom's Count is measured after the
            // removal.
            list.Insert(Math.Min(position(list), list.Count), item);
        });
    }

    public static void RecordOpened(string id)
    {
        Change(list =>
        {
            var x = list.FirstOrDefault(e => e.Id == id);
            if (x == null) return;
            x.OpenCount++;
            x.LastOpenedUtc = DateTime.UtcNow;
        }, backup: false);
    }

    public static void ExportTo(string file)
    {
        File.WriteAllText(file, JsonSerializer.Serialize(Items, JsonOptions));
    }

    /// <summary>
    /// Reads a JSON array of entries (or an object with an "items" array). Entries that do not
    /// read, or have no address, are skipped. Merging keeps the current list and adds the entries
    /// whose address it does not hold yet; otherwise the file replaces the list.
    /// </summary>
    public static int ImportFrom(string file, bool merge)
    {
        // The file is parsed before Change, so a bad file throws before any backup or list change.
        var imported = ReadEntries(File.ReadAllText(file));
        int added = 0;
        Change(list =>
        {
            if (!merge) list.Clear();
            foreach (var entry in imported)
            {
                // Merging skips addresses already present, ignoring case. Separators are always
                // added. Without merge, duplicates in the file are kept.
                if (merge && !entry.IsSeparator && list.Any(x => string.Equals(x.Url, entry.Url, StringComparison.OrdinalIgnoreCase))) continue;
                if (list.Any(x => x.Id == entry.Id)) entry.Id = Guid.NewGuid().ToString("N");
                list.Add(entry);
                added++;
            }
        });
        return added;
    }

    private static List<ShortUrlEntry> ReadEntries(string json)
    {
        using var doc = JsonDocument.Parse(json);
        var root = doc.RootElement;
        if (root.ValueKind == JsonValueKind.Object)
            root = root.EnumerateObject().FirstOrDefault(p => p.Name.Equals("items", StringComparison.OrdinalIgnoreCase)).Value;
        if (root.ValueKind != JsonValueKind.Array) throw new InvalidDataException("File không chứa danh sách Short URL.");
        var result = new List<ShortUrlEntry>();
        foreach (var element in root.EnumerateArray())
        {
            try
            {
                var entry = element.Deserialize<ShortUrlEntry>();
                if (entry != null && (entry.IsSeparator || !string.IsNullOrWhiteSpace(entry.Url))) result.Add(entry);
            }
            catch (JsonException) { }
        }
        return result;
    }

    public static string CreateBackup(string reason)
    {
        // The reason is kept as letters and digits only, e.g. "before-restore" becomes
        // "beforerestore".
        string safe = new string((reason ?? "backup").Where(char.IsLetterOrDigit).ToArray());
        string file = Path.Combine(AppPaths.ShortUrlBackupsFolder, $"short-urls-{DateTime.Now:yyyyMMdd-HHmmss-fff}-{safe}.json");
        lock (Lock) File.WriteAllText(file, JsonSerializer.Serialize(_items, JsonOptions));
        // At least one backup is always kept. Those past the limit, oldest first, are deleted.
        int limit = Math.Max(1, SettingsManager.Current.ShortUrlBackupLimit);
        foreach (var old in ListBackups().Skip(limit)) { try { old.Delete(); } catch { } }
        return file;
    }

    /// <summary>Newest first.</summary>
    public static List<FileInfo> ListBackups()
    {
        var dir = new DirectoryInfo(AppPaths.ShortUrlBackupsFolder);
        // Equal write times are ordered by name, whose timestamp part sorts by time.
        return dir.Exists ? dir.GetFiles("*.json").OrderByDescending(f => f.LastWriteTimeUtc).ThenByDescending(f => f.Name).ToList() : new List<FileInfo>();
    }

    public static void RestoreBackup(string file)
    {
        var restored = ReadEntries(File.ReadAllText(file));
        // The current list is saved first. Change then runs without an auto backup so it is not
        // saved twice.
        CreateBackup("before-restore");
        Change(list => { list.Clear(); list.AddRange(restored); }, backup: false);
    }

    private static void Change(Action<List<ShortUrlEntry>> change, bool backup = true)
    {
        // The backup is taken before the change, so it holds the previous list. There is none
        // before the first save, and a failed backup does not block the change.
        if (backup && SettingsManager.Current.ShortUrlAutoBackupOnChange && File.Exists(AppPaths.ShortUrlsFile))
            try { CreateBackup("auto"); } catch { }
        lock (Lock)
        {
            // Sorting by Order makes list index equal position. Renumbering then keeps Order as 0,
            // 1, 2… after any change.
            var list = _items.OrderBy(x => x.Order).ToList();
            change(list);
            for (int i = 0; i < list.Count; i++) list[i].Order = i;
            _items = list;
            try { File.WriteAllText(AppPaths.ShortUrlsFile, JsonSerializer.Serialize(_items, JsonOptions)); } catch { }
        }
        // Changed is raised outside the lock, so handlers can read Items.
        Changed?.Invoke();
    }

    private static List<ShortUrlEntry> Load(string file)
    {
        try { return File.Exists(file) ? ReadEntries(File.ReadAllText(file)) : new List<ShortUrlEntry>(); }
        catch { return new List<ShortUrlEntry>(); }
    }
}
