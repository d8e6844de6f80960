/*
 * Keeps one note per host in a JSON file, re-reading the file on each call, so lookups and saves
 * share no cached state.
 */
using System.Text.Json;
using BrowserPro.Models;

namespace BrowserPro.Core;

public static class SiteNotesManager
{
    private static readonly JsonSerializerOptions Options = new() { WriteIndented = true };
    public static List<SiteNoteEntry> Load()
    {
        try { return File.Exists(AppPaths.SiteNotesFile) ? JsonSerializer.Deserialize<List<SiteNoteEntry>>(File.ReadAllText(AppPaths.SiteNotesFile)) ?? [] : []; }
        catch { return []; }
    }

    public static SiteNoteEntry GetForUrl(string url)
    {
        var host = Uri.TryCreate(url, UriKind.Absolute, out var u) ? u.Host : url;
        return Load().FirstOrDefault(x => string.Equals(x.Host, host, StringComparison.OrdinalIgnoreCase)) ?? new SiteNoteEntry { Host = host, Url = url };
    }

    public static void Save(SiteNoteEntry note)
    {
        var notes = Load();
        // Dropping every same-host entry first keeps one note per host; the saved note goes to the
        // front, so the list runs newest first.
        notes.RemoveAll(x => string.Equals(x.Host, note.Host, StringComparison.OrdinalIgnoreCase));
        note.UpdatedAt = DateTime.Now;
        notes.Insert(0, note);
        try { File.WriteAllText(AppPaths.SiteNotesFile, JsonSerializer.Serialize(notes, Options)); } catch { }
    }
}
