/*
 * Holds context menu entries that extensions register, grouped by extension id without regard to
 * case, and picks the ones that fit a right-click on a page, selection, link or image. Create and
 * the removal methods change the store under one lock. GetFor returns copies, so callers cannot
 * alter stored entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrowserPro.Core;
public sealed class ExtensionContextMenuEntry
{
    public string ExtensionId { get; set; } = "";
    public string Id { get; set; } = "";
    public string Title { get; set; } = "";
    public List<string> Contexts { get; set; } = new() { "page" };
}
public static class ExtensionContextMenuRegistry
{
    private static readonly object Sync = new();
    private static readonly Dictionary<string, List<ExtensionContextMenuEntry>> Items = new(StringComparer.OrdinalIgnoreCase);
    public static void Create(string extId, string id, string title, IEnumerable<string> contexts)
    {
        if (string.IsNullOrWhiteSpace(extId) || string.IsNullOrWhiteSpace(title)) return;
        lock (Sync)
        {
            if (!Items.TryGetValue(extId, out var list)) Items[extId] = list = new();
            // The per-extension limit comes from settings and is clamped to 1..100, so 0 gives 1
            // and 500 gives 100. The count check runs before an entry with the same id is
            // replaced, so at the limit that re-create is also dropped.
            var max = Math.Clamp(SettingsManager.Current.ExtensionContextMenuLimit, 1, 100);
            if (list.Count >= max) return;
            // A blank id is replaced by a fresh Guid written as 32 hex digits.
            id = string.IsNullOrWhiteSpace(id) ? Guid.NewGuid().ToString("N") : id;
            list.RemoveAll(x => x.Id.Equals(id, StringComparison.OrdinalIgnoreCase));
            list.Add(new ExtensionContextMenuEntry { ExtensionId = extId, Id = id, Title = title, Contexts = (contexts ?? new[] { "page" }).Distinct(StringComparer.OrdinalIgnoreCase).ToList() });
        }
    }
    public static void Remove(string extId, string id)
    {
        lock (Sync) if (Items.TryGetValue(extId, out var list)) list.RemoveAll(x => x.Id.Equals(id, StringComparison.OrdinalIgnoreCase));
    }
    public static void RemoveAll(string extId) { lock (Sync) Items.Remove(extId); }
    public static IReadOnlyList<ExtensionContextMenuEntry> GetFor(bool selection, bool link, bool image)
    {
        // An entry matches when it lists no contexts or lists "all". "page" matches only when no
        // selection, link or image is involved, and each other context matches its own flag. At
        // most 50 entries are returned across all extensions.
        lock (Sync) return Items.Values.SelectMany(x => x).Where(x => { if (x.Contexts.Count == 0 || x.Contexts.Contains("all", StringComparer.OrdinalIgnoreCase)) return true; if (!selection && !link && !image && x.Contexts.Contains("page", StringComparer.OrdinalIgnoreCase)) return true; if (selection && x.Contexts.Contains("selection", StringComparer.OrdinalIgnoreCase)) return true; if (link && x.Contexts.Contains("link", StringComparer.OrdinalIgnoreCase)) return true; return image && x.Contexts.Contains("image", StringComparer.OrdinalIgnoreCase); }).Take(50).Select(x => new ExtensionContextMenuEntry { ExtensionId = x.ExtensionId, Id = x.Id, Title = x.Title, Contexts = x.Contexts.ToList() }).ToList();
    }
}
