/*
 * Loads and saves a list of workspace entries as indented JSON in one file; a missing, unreadable
 * or null file loads as an empty list, and save errors are ignored.
 */
using BrowserPro.Models;
using System.Text.Json;
namespace BrowserPro.Core;
public static class WorkspaceManager
{
    private static readonly JsonSerializerOptions Options = new() { WriteIndented = true };
    public static List<WorkspaceEntry> Load() { try { return File.Exists(AppPaths.WorkspacesFile) ? JsonSerializer.Deserialize<List<WorkspaceEntry>>(File.ReadAllText(AppPaths.WorkspacesFile))??new(){} : new(); } catch{return new();} }
    public static void Save(List<WorkspaceEntry> items) { try { File.WriteAllText(AppPaths.WorkspacesFile, JsonSerializer.Serialize(items, Options)); } catch{} }
}
