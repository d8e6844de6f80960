/*
 * Keeps the reading list in memory, loaded once when the class is first used. Each change rewrites
 * the whole file and raises Changed, which ReloadFromDisk also raises so that views refresh. URLs
 * are matched without case across the whole string. ExportHtml writes the current list as a simple
 * HTML page.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using BrowserPro.Models;

namespace BrowserPro.Core;

/// <summary>
/// Pages saved to read later, newest first, keyed by URL and kept in AppPaths.ReadingListFile.
/// </summary>
public static class ReadingListManager
{
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };
    private static List<ReadingListEntry> _entries = Load();

    public static event Action? Changed;

    /// <summary>
    /// A copy, so callers can iterate safely; the entries themselves are shared.
    /// </summary>
    public static IReadOnlyList<ReadingListEntry> Entries => _entries.ToList();

    public static void ReloadFromDisk() { _entries = Load(); Changed?.Invoke(); }

    /// <summary>
    /// Adding an address already in the list moves it to the top as unread, keeping its note.
    /// </summary>
    public static void Add(string url, string? title)
    {
        // Blank URLs are ignored.
        if (string.IsNullOrWhiteSpace(url)) return;
        // The old entry is read before removal so that its note can carry over to the new one.
        var old = Find(url);
        _entries.RemoveAll(e => Same(e.Url, url));
        // A blank title falls back to the URL.
        _entries.Insert(0, new ReadingListEntry { Url = url, Title = string.IsNullOrWhiteSpace(title) ? url : title!, Note = old?.Note });
        Save();
    }

    /// <summary>
    /// An unknown URL is ignored and nothing is written.
    /// </summary>
    public static void SetRead(string url, bool isRead) { var e = Find(url); if (e == null) return; e.IsRead = isRead; Save(); }
    public static void SetNote(string url, string note) { var e = Find(url); if (e == null) return; e.Note = note; Save(); }
    public static void Remove(string url) { if (_entries.RemoveAll(e => Same(e.Url, url)) > 0) Save(); }

    public static void ExportHtml(string file)
    {
        var sb = new StringBuilder("<!doctype html>\n<meta charset=\"utf-8\">\n<title>Danh sách đọc</title>\n<h1>Danh sách đọc</h1>\n<ul>\n");
        foreach (var e in _entries)
        {
            // URL, title and note are HTML-encoded so that markup in them shows as text; read
            // entries get a check mark, and dates use dd/MM/yyyy.
            sb.Append("<li>").Append(e.IsRead ? "✔ " : "").Append("<a href=\"").Append(WebUtility.HtmlEncode(e.Url)).Append("\">")
              .Append(WebUtility.HtmlEncode(e.Title)).Append("</a> <small>").Append(e.AddedAt.ToString("dd/MM/yyyy")).Append("</small>");
            if (!string.IsNullOrWhiteSpace(e.Note)) sb.Append("<br><i>").Append(WebUtility.HtmlEncode(e.Note)).Append("</i>");
            sb.Append("</li>\n");
        }
        File.WriteAllText(file, sb.Append("</ul>\n").ToString(), Encoding.UTF8);
    }

    private static ReadingListEntry? Find(string url) => _entries.FirstOrDefault(e => Same(e.Url, url));
    private static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    private static void Save()
    {
        // Write errors are ignored, but Changed is still raised.
        try { File.WriteAllText(AppPaths.ReadingListFile, JsonSerializer.Serialize(_entries, JsonOptions)); } catch { }
        Changed?.Invoke();
    }

    private static List<ReadingListEntry> Load()
    {
        try { return File.Exists(AppPaths.ReadingListFile) ? JsonSerializer.Deserialize<List<ReadingListEntry>>(File.ReadAllText(AppPaths.ReadingListFile)) ?? new() : new(); }
        catch { return new(); }
    }
}
