/*
 * Keeps the browser's open tabs in a session file as indented JSON, and reads it back whether it
 * holds tab-state objects or an older plain array of URL strings. Before replacing the session
 * file, a caller can copy it into timestamped backups, which are pruned to a limit taken from the
 * settings. Named sessions live in a separate file that every named operation reads whole, edits
 * in memory and writes back whole. LoadNamedSessions sets a shared failure flag that
 * SaveNamedSessions reads, so each save relies on the load that came just before it. Most members
 * swallow errors and return empty lists, null or false.
 */
using System.Text.Json;
using BrowserPro.Models;

namespace BrowserPro.Core;

public static class SessionManager
{
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true
    };

    public static string BackupFolder => Path.Combine(AppPaths.RootFolder, "SessionBackups");

    /// <summary>
    /// Set by LoadNamedSessions when the named-sessions file cannot be read or parsed, and cleared
    /// again once SaveNamedSessions has run.
    /// </summary>
    private static bool _namedSessionsLoadFailed;

    public static void SaveSession(IEnumerable<SessionTabState> openTabs)
    {
        try
        {
            // Blank URLs and about: pages are left out, so "about:blank" is dropped while an
            // ordinary web address is kept.
            var states = openTabs.Where(t => !string.IsNullOrWhiteSpace(t.Url) && !t.Url.StartsWith("about:", StringComparison.OrdinalIgnoreCase)).ToList();
            var json = JsonSerializer.Serialize(states, JsonOptions);
            File.WriteAllText(AppPaths.SessionFile, json);
        }
        catch { }
    }

    public static List<SessionTabState> LoadSession()
    {
        try
        {
            if (File.Exists(AppPaths.SessionFile))
            {
                var json = File.ReadAllText(AppPaths.SessionFile);
                try
                {
                    // A file holding the older string-array format makes this call throw, and
                    // control falls through to the legacy read below.
                    var states = JsonSerializer.Deserialize<List<SessionTabState>>(json);
                    if (states != null) return states;
                }
                catch { }
                var legacy = JsonSerializer.Deserialize<List<string>>(json);
                // Each legacy URL becomes a tab state with only Url set, so pinned and muted keep
                // their defaults.
                if (legacy != null) return legacy.Select(u => new SessionTabState { Url = u }).ToList();
            }
        }
        catch { }

        // Reached when the file is missing, unreadable, parses as neither format, or holds JSON
        // null.
        return new List<SessionTabState>();
    }

    public static string? BackupCurrentSession(string reason = "manual")
    {
        try
        {
            if (!File.Exists(AppPaths.SessionFile))
                return null;

            var folder = BackupFolder;
            Directory.CreateDirectory(folder);
            // Only letters, digits, '-' and '_' are kept, so "pre restore!" becomes "prerestore";
            // a reason with none of these becomes "backup".
            var safe = string.Concat(reason.Where(ch => char.IsLetterOrDigit(ch) || ch is '-' or '_'));
            if (string.IsNullOrWhiteSpace(safe)) safe = "backup";
            // The name has one-second resolution in local time, so a second backup with the same
            // reason in the same second fails the non-overwriting copy and the method returns
            // null.
            var dest = Path.Combine(folder, $"session_{DateTime.Now:yyyyMMdd_HHmmss}_{safe}.json");
            File.Copy(AppPaths.SessionFile, dest, false);
            // The configured limit is clamped to 5..200, so 3 keeps 5 backups and 500 keeps 200.
            CleanupSessionBackups(folder, Math.Clamp(SettingsManager.Current.SessionBackupLimit, 5, 200));
            return dest;
        }
        catch
        {
            return null;
        }
    }

    private static void CleanupSessionBackups(string folder, int keep)
    {
        try
        {
            var dir = new DirectoryInfo(folder);
            // Newest files by creation time come first and everything after the first keep is
            // deleted; Math.Max keeps at least one file.
            foreach (var file in dir.GetFiles("session_*.json").OrderByDescending(f => f.CreationTimeUtc).Skip(Math.Max(1, keep)))
            {
                try { file.Delete(); } catch { }
            }
        }
        catch { }
    }

    public static List<SessionBackupInfo> ListBackups()
    {
        try
        {
            Directory.CreateDirectory(BackupFolder);
            // Entries are ordered by last write time, and each one parses its file to count tabs,
            // so listing takes longer as backups grow.
            return new DirectoryInfo(BackupFolder)
                .GetFiles("session_*.json")
                .OrderByDescending(f => f.LastWriteTimeUtc)
                .Select(f => new SessionBackupInfo
                {
                    FilePath = f.FullName,
                    SavedAt = f.LastWriteTime,
                    SizeBytes = f.Length,
                    TabCount = LoadSessionFile(f.FullName).Count
                })
                .ToList();
        }
        catch { return new List<SessionBackupInfo>(); }
    }

    public static List<SessionTabState> LoadSessionFile(string filePath)
    {
        try
        {
            if (!File.Exists(filePath)) return new List<SessionTabState>();
            var json = File.ReadAllText(filePath);
            try
            {
                var states = JsonSerializer.Deserialize<List<SessionTabState>>(json);
                // Unlike LoadSession, this drops entries with blank URLs in both formats.
                if (states != null) return states.Where(x => !string.IsNullOrWhiteSpace(x.Url)).ToList();
            }
            catch { }
            var legacy = JsonSerializer.Deserialize<List<string>>(json);
            return legacy?.Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => new SessionTabState { Url = x }).ToList() ?? new List<SessionTabState>();
        }
        catch { return new List<SessionTabState>(); }
    }

    public static void DeleteBackup(string filePath)
    {
        try
        {
            // A path is deleted only if its full form starts with the backup folder's full path,
            // compared case-insensitively.
            if (File.Exists(filePath) && Path.GetFullPath(filePath).StartsWith(Path.GetFullPath(BackupFolder), StringComparison.OrdinalIgnoreCase))
                File.Delete(filePath);
        }
        catch { }
    }

    /// <summary>
    /// Reads the file again on each call and matches names case-insensitively.
    /// </summary>
    public static NamedSession? FindNamed(string name) => LoadNamedSessions().FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));

    public static bool RenameNamed(string oldName, string newName)
    {
        newName = newName.Trim();
        if (string.IsNullOrWhiteSpace(newName)) return false;
        var list = LoadNamedSessions();
        var target = list.FirstOrDefault(x => string.Equals(x.Name, oldName, StringComparison.OrdinalIgnoreCase));
        if (target == null) return false;
        // Any other session already called newName is removed, so the rename takes its place; a
        // change of case alone keeps the target.
        list.RemoveAll(x => x != target && string.Equals(x.Name, newName, StringComparison.OrdinalIgnoreCase));
        target.Name = newName;
        target.SavedAt = DateTime.Now;
        SaveNamedSessions(list);
        return true;
    }

    public static bool DuplicateNamed(string name, string newName)
    {
        var found = FindNamed(name);
        if (found == null || string.IsNullOrWhiteSpace(newName)) return false;
        // Only Url, IsPinned and IsMuted are copied, into new objects, and SaveNamed replaces any
        // session already named newName.
        SaveNamed(newName.Trim(), found.Tabs.Select(t => new SessionTabState { Url = t.Url, IsPinned = t.IsPinned, IsMuted = t.IsMuted }));
        return true;
    }

    public static void ExportNamed(NamedSession session, string filePath)
    {
        // Unlike most members, this lets serialization and file errors reach the caller.
        File.WriteAllText(filePath, JsonSerializer.Serialize(session, JsonOptions));
    }

    public static NamedSession? ImportNamed(string filePath)
    {
        try
        {
            var session = JsonSerializer.Deserialize<NamedSession>(File.ReadAllText(filePath));
            // A file with no tabs is refused; a missing name becomes the file name, so "work.json"
            // is stored as "work".
            if (session == null || session.Tabs.Count == 0) return null;
            if (string.IsNullOrWhiteSpace(session.Name)) session.Name = Path.GetFileNameWithoutExtension(filePath);
            session.SavedAt = DateTime.Now;
            SaveNamed(session.Name, session.Tabs);
            return session;
        }
        catch { return null; }
    }

    public static void SaveNamed(string name, IEnumerable<SessionTabState> tabs)
    {
        var list = LoadNamedSessions();
        // An entry with the same name, ignoring case, is replaced, and the new entry goes at the
        // end of the list.
        list.RemoveAll(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
        list.Add(new NamedSession { Name = name, Tabs = tabs.ToList() });
        SaveNamedSessions(list);
    }

    public static List<NamedSession> LoadNamedSessions()
    {
        _namedSessionsLoadFailed = false;
        try
        {
            if (File.Exists(AppPaths.NamedSessionsFile))
            {
                var json = File.ReadAllText(AppPaths.NamedSessionsFile);
                var list = JsonSerializer.Deserialize<List<NamedSession>>(json);
                // JSON null yields an empty list without setting the failure flag, so the next
                // save overwrites it without a copy.
                if (list != null) return list;
            }
        }
        catch { _namedSessionsLoadFailed = true; }
        return new List<NamedSession>();
    }

    public static void DeleteNamed(string name)
    {
        var list = LoadNamedSessions();
        list.RemoveAll(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
        SaveNamedSessions(list);
    }

    private static void SaveNamedSessions(List<NamedSession> sessions)
    {
        try
        {
            // A list built from a failed read would overwrite the stored sets, so the unreadable
            // file is copied aside first.
            if (_namedSessionsLoadFailed && File.Exists(AppPaths.NamedSessionsFile))
                File.Copy(AppPaths.NamedSessionsFile, AppPaths.NamedSessionsFile + ".corrupt", true);
            // Clearing the flag here stops later saves in the same run from copying the file aside
            // again.
            _namedSessionsLoadFailed = false;
            var json = JsonSerializer.Serialize(sessions, JsonOptions);
            File.WriteAllText(AppPaths.NamedSessionsFile, json);
        }
        catch { }
    }
}
