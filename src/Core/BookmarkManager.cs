/*
 * Keeps the bookmark list in memory, loaded from the bookmarks JSON file the first time the class
 * is used, with a single lock guarding every read and change. Each change edits the list and
 * rewrites the whole file while holding the lock, then raises BookmarksChanged after the lock is
 * released, so handlers never run with the lock held. The URL, compared case-insensitively,
 * identifies a bookmark in every lookup. If the file could not be read or parsed, the list starts
 * empty, and the first save keeps a copy of the unreadable file before overwriting it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using BrowserPro.Models;

namespace BrowserPro.Core;

public static class BookmarkManager
{
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    private static readonly object Lock = new();
    /// <summary>
    /// Set by Load when reading or parsing threw; SaveInternal reads it and then clears it. It has
    /// no initializer, so the value Load assigns during type initialization stays in place.
    /// </summary>
    private static bool _loadFailed;
    private static List<BookmarkEntry> _entries = Load();

    /// <summary>
    /// Raised after Add, Update, Reorder, Remove and ReloadFromDisk, always outside the lock; an
    /// Add of a duplicate URL and an Update that finds nothing return before raising it.
    /// </summary>
    public static event Action? BookmarksChanged;

    public static IReadOnlyList<BookmarkEntry> Entries
    {
        get
        {
            lock (Lock)
            {
                // Returns a new list, so callers can enumerate it without the lock and later
                // changes do not alter it.
                return _entries.ToList();
            }
        }
    }

    /// <summary>
    /// Tải lại danh sách bookmark từ file JSON hiện tại trên đĩa.
    /// Phải gọi lại sau khi phục hồi backup, nếu không dữ liệu trong RAM vẫn là dữ liệu cũ.
    /// </summary>
    public static void ReloadFromDisk()
    {
        lock (Lock)
        {
            _entries = Load();
        }
        BookmarksChanged?.Invoke();
    }

    public static bool IsBookmarked(string url)
    {
        lock (Lock)
        {
            return _entries.Any(e => string.Equals(e.Url, url, StringComparison.OrdinalIgnoreCase));
        }
    }

    public static void Add(string url, string title, bool pinnedOnBar = false, string? folder = null)
    {
        lock (Lock)
        {
            // A duplicate URL leaves the list unchanged: nothing is saved and no event is raised.
            if (_entries.Any(e => string.Equals(e.Url, url, StringComparison.OrdinalIgnoreCase)))
            {
                return;
            }

            // A blank title falls back to the URL; a blank folder is stored as null and any other
            // folder is trimmed.
            _entries.Add(new BookmarkEntry
            {
                Url = url,
                Title = string.IsNullOrWhiteSpace(title) ? url : title,
                PinnedOnBar = pinnedOnBar,
                Folder = string.IsNullOrWhiteSpace(folder) ? null : folder.Trim()
            });
            SaveInternal();
        }
        BookmarksChanged?.Invoke();
    }

    public static bool Update(string originalUrl, string newUrl, string newTitle, string? newFolder)
    {
        lock (Lock)
        {
            BookmarkEntry? entry = _entries.FirstOrDefault(e =>
                string.Equals(e.Url, originalUrl, StringComparison.OrdinalIgnoreCase));
            if (entry is null)
            {
                // Nothing is saved and no event is raised when the original URL is not found.
                return false;
            }

            entry.Url = newUrl;
            entry.Title = string.IsNullOrWhiteSpace(newTitle) ? newUrl : newTitle;
            entry.Folder = string.IsNullOrWhiteSpace(newFolder) ? null : newFolder.Trim();
            SaveInternal();
        }
        BookmarksChanged?.Invoke();
        return true;
    }

    /// <summary>
    /// Trả về danh sách tên folder đã dùng (không trùng, không rỗng) để gợi ý khi thêm/sửa bookmark.
    /// </summary>
    public static List<string> GetFolderNames()
    {
        lock (Lock)
        {
            // Folder names that differ only in case collapse to the first spelling seen, so "Work"
            // and "work" yield a single entry.
            return _entries
                .Where(e => !string.IsNullOrWhiteSpace(e.Folder))
                .Select(e => e.Folder!)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(f => f)
                .ToList();
        }
    }

    public static void Reorder(string url, int newIndex)
    {
        lock (Lock)
        {
            int oldIndex = _entries.FindIndex(e => string.Equals(e.Url, url, StringComparison.OrdinalIgnoreCase));
            if (oldIndex < 0)
            {
                return;
            }

            BookmarkEntry item = _entries[oldIndex];
            _entries.RemoveAt(oldIndex);
            // The index is applied after the item is removed and clamped to the shortened list.
            // For [A,B,C], Reorder(A, 2) removes A to get [B,C], and inserting at 2 gives [B,C,A];
            // Reorder(A, 99) clamps to 2 with the same result.
            newIndex = Math.Clamp(newIndex, 0, _entries.Count);
            _entries.Insert(newIndex, item);
            SaveInternal();
        }
        BookmarksChanged?.Invoke();
    }

    public static void Remove(string url)
    {
        lock (Lock)
        {
            // Saves and raises BookmarksChanged even when no entry matched.
            _entries.RemoveAll(e => string.Equals(e.Url, url, StringComparison.OrdinalIgnoreCase));
            SaveInternal();
        }
        BookmarksChanged?.Invoke();
    }

    public static void Toggle(string url, string title)
    {
        // The check and the change take the lock separately; the add branch stores the bookmark
        // unpinned and without a folder.
        if (IsBookmarked(url))
        {
            Remove(url);
        }
        else
        {
            Add(url, title);
        }
    }

    public static List<BookmarkEntry> Search(string query, int maxResults = 20)
    {
        lock (Lock)
        {
            if (string.IsNullOrWhiteSpace(query))
            {
                // A blank query returns an empty list; otherwise the matches come back in stored
                // order, cut to maxResults.
                return new List<BookmarkEntry>();
            }

            return _entries
                .Where(e => e.Url.Contains(query, StringComparison.OrdinalIgnoreCase)
                         || e.Title.Contains(query, StringComparison.OrdinalIgnoreCase))
                .Take(maxResults)
                .ToList();
        }
    }

    private static List<BookmarkEntry> Load()
    {
        _loadFailed = false;
        try
        {
            if (File.Exists(AppPaths.BookmarksFile))
            {
                string json = File.ReadAllText(AppPaths.BookmarksFile);
                // Reads the file fresh each time; an unreadable or invalid file falls back to an
                // empty list, and the next save copies it aside before overwriting it.
                var result = JsonSerializer.Deserialize<List<BookmarkEntry>>(json);
                // Deserialize returns null for a file that holds the JSON literal null; that case
                // gives an empty list without setting _loadFailed.
                if (result is not null)
                {
                    return result;
                }
            }
        }
        catch
        {
            // Any exception, such as a read error or invalid JSON, lands here; a file that does
            // not exist is not treated as a failure.
            _loadFailed = true;
        }

        return new List<BookmarkEntry>();
    }

    private static void SaveInternal()
    {
        // Write errors reach the caller, so a change that is not on disk raises no
        // BookmarksChanged.
        if (_loadFailed && File.Exists(AppPaths.BookmarksFile))
        {
            // Overwrites any earlier .corrupt copy; since the flag is cleared right after, only
            // the first save after a failed load makes the copy.
            File.Copy(AppPaths.BookmarksFile, AppPaths.BookmarksFile + ".corrupt", true);
        }
        _loadFailed = false;
        string json = JsonSerializer.Serialize(_entries, JsonOptions);
        File.WriteAllText(AppPaths.BookmarksFile, json);
    }
}
