using System.Text.Json;
using BrowserPro.Models;

namespace BrowserPro.Core;

/// <summary>
/// Tab groups kept in AppPaths.TabGroupsFile; tabs refer to a group by its Id.
/// </summary>
public static class TabGroupManager
{
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };
    private static List<TabGroup> _groups = Load();

    public static event Action? GroupsChanged;

    public static IReadOnlyList<TabGroup> Groups => _groups.ToList();

    public static TabGroup? Find(string? id) => id == null ? null : _groups.FirstOrDefault(g => g.Id == id);

    public static TabGroup Create(string name, int colorArgb)
    {
        var group = new TabGroup { Name = name, ColorArgb = colorArgb };
        _groups.Add(group);
        Save();
        return group;
    }

    public static void Rename(string id, string name) { var g = Find(id); if (g == null) return; g.Name = name; Save(); }
    public static void SetColor(string id, int colorArgb) { var g = Find(id); if (g == null) return; g.ColorArgb = colorArgb; Save(); }
    public static void Delete(string id) { if (_groups.RemoveAll(g => g.Id == id) > 0) Save(); }
    public static void DeleteAll() { _groups.Clear(); Save(); }

    private static void Save()
    {
        try { File.WriteAllText(AppPaths.TabGroupsFile, JsonSerializer.Serialize(_groups, JsonOptions)); } catch { }
        GroupsChanged?.Invoke();
    }

    private static List<TabGroup> Load()
    {
        try { return File.Exists(AppPaths.TabGroupsFile) ? JsonSerializer.Deserialize<List<TabGroup>>(File.ReadAllText(AppPaths.TabGroupsFile)) ?? new() : new(); }
        catch { return new(); }
    }
}
