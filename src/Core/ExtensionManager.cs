/*
 * Keeps a registry of installed browser extensions in a JSON file and, on disk, one folder per
 * extension id under the extensions root. Install, update, restore and uninstall operations copy
 * or replace these folders and update the matching registry entry. Most of them then raise Changed
 * so listeners can refresh. Read operations such as GetInstalled, Find and GetEnabled rebuild
 * their results from the registry plus each folder's manifest.json on every call. A registry entry
 * whose manifest no longer loads drops out of those results. The Sync lock guards the in-memory
 * registry list, and every save writes the whole list back to disk.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using BrowserPro.Models;

namespace BrowserPro.Core;

public static class ExtensionManager
{
    /// <summary>
    /// Lock guarding _registry and its writes to disk. Entry hands out live entry objects, and
    /// callers change them before saving through SaveRegistry.
    /// </summary>
    private static readonly object Sync = new();
    /// <summary>
    /// Shared serializer settings for both the registry and manifests: indented output, and
    /// property names matched without regard to case when reading.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new() { WriteIndented = true, PropertyNameCaseInsensitive = true };
    /// <summary>
    /// Loaded once when the type is first used, so edits to the registry file made outside this
    /// class are not seen until the process restarts.
    /// </summary>
    private static List<ExtensionRegistryEntry> _registry = LoadRegistry();

    /// <summary>
    /// Raised with a null sender after most changes to installs, settings or extension data.
    /// MarkSuccessfulLoad does not raise it.
    /// </summary>
    public static event EventHandler? Changed;

    public static IReadOnlyList<InstalledExtension> GetInstalled()
    {
        lock (Sync)
        {
            var result = new List<InstalledExtension>();
            // Iterates a snapshot of the registry. Each entry's manifest is read from disk while
            // the lock is held.
            foreach (var e in _registry.ToList())
            {
                var folder = Path.Combine(AppPaths.ExtensionsRoot, e.Id);
                var m = LoadManifest(folder);
                // Registered extensions whose folder or manifest is missing or unparsable are
                // silently left out rather than reported.
                if (m is null) continue;
                result.Add(new InstalledExtension
                {
                    Id = e.Id,
                    Folder = folder,
                    Enabled = e.Enabled,
                    AllowIncognito = e.AllowIncognito,
                    InstalledAt = e.InstalledAt,
                    Manifest = m,
                    GrantedPermissions = e.GrantedPermissions?.ToList() ?? new(),
                    PinnedToToolbar = e.PinnedToToolbar,
                    BadgeText = e.BadgeText ?? "",
                    BadgeColor = e.BadgeColor ?? "#D13438",
                    LastUpdateCheck = e.LastUpdateCheck,
                    InstallSource = e.InstallSource ?? "",
                    LastSuccessfulLoad = e.LastSuccessfulLoad
                });
            }
            // Sorted by the manifest's display name under current-culture, case-insensitive
            // comparison, not by id.
            return result.OrderBy(x => x.Manifest.Name, StringComparer.CurrentCultureIgnoreCase).ToList();
        }
    }

    /// <summary>
    /// Rebuilds the full installed list, reading every manifest, just to find one id. The id match
    /// ignores case.
    /// </summary>
    public static InstalledExtension? Find(string id) =>
        GetInstalled().FirstOrDefault(x => x.Id.Equals(id, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// In incognito mode an extension must be both enabled and allowed in incognito. Outside
    /// incognito only Enabled matters.
    /// </summary>
    public static IReadOnlyList<InstalledExtension> GetEnabled(bool incognito) =>
        GetInstalled().Where(x => x.Enabled && (!incognito || x.AllowIncognito)).ToList();

    public static InstalledExtension InstallFromFolder(string sourceFolder)
    {
        if (!Directory.Exists(sourceFolder)) throw new DirectoryNotFoundException(sourceFolder);
        var manifest = LoadManifest(sourceFolder) ?? throw new InvalidDataException("Không tìm thấy hoặc manifest.json không hợp lệ.");
        ValidateManifest(manifest);
        // The id comes from the source path and name unless the manifest declares a usable stable
        // id. Installing again from the same folder therefore lands on the same target and acts as
        // a reload.
        var id = BuildStableId(sourceFolder, manifest.Name);
        var target = Path.Combine(AppPaths.ExtensionsRoot, id);
        // Copies over any existing install. Files already in the target that the source lacks stay
        // in place, unlike UpdateFromFolder, which replaces the whole folder.
        CopyDirectory(sourceFolder, target, overwrite: true);
        // Must run after the copy, because a new entry's granted permissions are read from the
        // manifest now in the target folder.
        UpsertRegistry(id, enabled: true);
        // UpsertRegistry has already saved once. This second save records where the install came
        // from.
        var current = Entry(id);
        if (current is not null)
        {
            current.InstallSource = sourceFolder;
            current.LastUpdateCheck = DateTime.Now;
            SaveRegistry();
        }
        Log(id, $"Installed/reloaded from folder: {sourceFolder}");
        Changed?.Invoke(null, EventArgs.Empty);
        return Find(id)!;
    }

    public static InstalledExtension InstallFromZip(string zipPath)
    {
        if (!File.Exists(zipPath)) throw new FileNotFoundException(zipPath);
        // The temp folder name is the first 16 hex characters of a SHA-256 of the zip's
        // lower-cased full path. The same zip path therefore always unpacks to the same folder.
        // Because InstallFromFolder hashes the source path, this also gives the installed id for
        // that zip when no stable id is declared.
        var temp = Path.Combine(Path.GetTempPath(), "BrowserProExt_" + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(Path.GetFullPath(zipPath).ToLowerInvariant()))).ToLowerInvariant()[..16]);
        // Clears leftovers from an earlier extraction of the same zip so stale files are not
        // installed.
        if (Directory.Exists(temp)) Directory.Delete(temp, true);
        Directory.CreateDirectory(temp);
        try
        {
            using var zip = ZipFile.OpenRead(zipPath);
            foreach (var e in zip.Entries)
            {
                var dest = Path.GetFullPath(Path.Combine(temp, e.FullName));
                // Rejects any entry whose resolved path is not inside the temp folder, such as
                // names containing "../". The added separator stops a sibling folder sharing the
                // same prefix from passing the check.
                if (!dest.StartsWith(Path.GetFullPath(temp) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                    throw new InvalidDataException("ZIP chứa đường dẫn không an toàn.");
                // Entries whose names end in a slash have an empty Name and stand for directories,
                // so they are created rather than extracted.
                if (string.IsNullOrEmpty(e.Name)) Directory.CreateDirectory(dest);
                else { Directory.CreateDirectory(Path.GetDirectoryName(dest)!); e.ExtractToFile(dest, true); }
            }
            // Accepts archives whose manifest sits in a nested folder. For example, with all files
            // under "myext/", that subfolder becomes the install source.
            var root = FindManifestRoot(temp) ?? throw new InvalidDataException("ZIP không chứa manifest.json.");
            return InstallFromFolder(root);
        }
        finally { try { Directory.Delete(temp, true); } catch { } }
    }

    /// <summary>
    /// This setter and those below silently do nothing for an unknown id. Each saves the whole
    /// registry after one field changes.
    /// </summary>
    public static void SetEnabled(string id, bool enabled)
    {
        var e = Entry(id); if (e is null) return;
        e.Enabled = enabled; SaveRegistry(); Log(id, enabled ? "Enabled" : "Disabled"); Changed?.Invoke(null, EventArgs.Empty);
    }

    public static void SetIncognito(string id, bool allow)
    {
        var e = Entry(id); if (e is null) return;
        e.AllowIncognito = allow; SaveRegistry(); Changed?.Invoke(null, EventArgs.Empty);
    }

    public static void SetPinned(string id, bool pinned)
    {
        var e = Entry(id); if (e is null) return;
        e.PinnedToToolbar = pinned; SaveRegistry(); Changed?.Invoke(null, EventArgs.Empty);
    }

    public static void SetGrantedPermissions(string id, IEnumerable<string> permissions)
    {
        var e = Entry(id); if (e is null) return;
        e.GrantedPermissions = permissions.Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(x => x).ToList();
        SaveRegistry(); Log(id, "Granted permissions updated: " + string.Join(", ", e.GrantedPermissions)); Changed?.Invoke(null, EventArgs.Empty);
    }

    public static void SetBadge(string id, string text, string? color = null)
    {
        var e = Entry(id); if (e is null) return;
        // Badge text is cut to its first four characters, so "12345" becomes "1234". Null becomes
        // empty. A blank color leaves the previous color unchanged.
        e.BadgeText = (text ?? "").Length <= 4 ? text ?? "" : text[..4];
        if (!string.IsNullOrWhiteSpace(color)) e.BadgeColor = color;
        SaveRegistry(); Changed?.Invoke(null, EventArgs.Empty);
    }

    /// <summary>
    /// Two checks apply: the permission must be declared in the manifest, and when
    /// RequireGrantedPermissions is on it must also be in the granted list. Both comparisons ignore
    /// case.
    /// </summary>
    public static bool HasPermission(InstalledExtension ext, string permission)
    {
        if (!ext.Manifest.Permissions.Any(p => p.Equals(permission, StringComparison.OrdinalIgnoreCase))) return false;
        if (!SettingsManager.Current.RequireGrantedPermissions) return true;
        return ext.GrantedPermissions.Any(p => p.Equals(permission, StringComparison.OrdinalIgnoreCase));
    }

    public static IReadOnlyList<string> Audit(InstalledExtension ext)
    {
        var list = new List<string>();
        // Flagged as high when a host permission is exactly "<all_urls>" or contains the
        // any-scheme, any-host, any-path pattern.
        if (ext.Manifest.HostPermissions.Any(x => x == "<all_urls>" || x.Contains("*://*/*", StringComparison.OrdinalIgnoreCase)))
            list.Add("HIGH: host permission truy cập mọi website.");
        foreach (var p in ext.Manifest.Permissions)
        {
            // Each permission adds at most one line. Permissions not named here and not in the
            // quiet list of four each add an informational line.
            if (p.Equals("scripting", StringComparison.OrdinalIgnoreCase)) list.Add("MEDIUM: scripting có thể chạy JavaScript trong trang.");
            else if (p.Equals("tabs", StringComparison.OrdinalIgnoreCase)) list.Add("MEDIUM: tabs có thể đọc/điều khiển tab hiện tại.");
            else if (p.Equals("downloads", StringComparison.OrdinalIgnoreCase)) list.Add("MEDIUM: downloads có thể tạo tải xuống.");
            else if (p.Equals("storage", StringComparison.OrdinalIgnoreCase)) list.Add("LOW: storage lưu dữ liệu cục bộ.");
            else if (!new[] { "activeTab", "commands", "contextMenus", "notifications" }.Contains(p, StringComparer.OrdinalIgnoreCase)) list.Add("INFO: quyền chưa được BrowserPro V2 ánh xạ đầy đủ: " + p);
        }
        if (ext.Manifest.ContentScripts.Count > 0) list.Add($"INFO: {ext.Manifest.ContentScripts.Count} content-script rule.");
        // The "OK" line appears only when no other line was added.
        if (list.Count == 0) list.Add("OK: Không phát hiện quyền rủi ro đáng chú ý.");
        return list;
    }

    public static string ExportPackage(string id, string destinationZip)
    {
        var ext = Find(id) ?? throw new InvalidOperationException("Extension không tồn tại.");
        // ZipFile.CreateFromDirectory throws if the destination file already exists, so any
        // earlier export is removed first.
        if (File.Exists(destinationZip)) File.Delete(destinationZip);
        // Without the base directory, manifest.json lands at the zip root, where InstallFromZip
        // finds it directly.
        ZipFile.CreateFromDirectory(ext.Folder, destinationZip, CompressionLevel.Optimal, includeBaseDirectory: false);
        Log(id, "Export package: " + destinationZip);
        return destinationZip;
    }

    public static string CreateBackup(string id, string reason = "manual")
    {
        var ext = Find(id) ?? throw new InvalidOperationException("Extension không tồn tại.");
        var dir = Path.Combine(AppPaths.ExtensionsRoot, "_backups", id);
        Directory.CreateDirectory(dir);
        // Only letters, digits, '-' and '_' survive in the file name. For example, "pre update!"
        // becomes "preupdate", and a reason with none of these becomes "backup".
        var safeReason = new string(reason.Where(c => char.IsLetterOrDigit(c) || c == '-' || c == '_').ToArray());
        if (safeReason.Length == 0) safeReason = "backup";
        // The file name carries a timestamp to the second, the cleaned reason and the current
        // manifest version.
        var zip = Path.Combine(dir, $"{DateTime.Now:yyyyMMdd_HHmmss}_{safeReason}_{ext.Manifest.Version}.zip");
        ZipFile.CreateFromDirectory(ext.Folder, zip, CompressionLevel.Optimal, includeBaseDirectory: false);
        // Pruning runs after every backup, so the folder never keeps more than the configured
        // count.
        TrimBackups(dir);
        Log(id, "Backup created: " + zip);
        return zip;
    }

    public static IReadOnlyList<string> GetBackups(string id)
    {
        var dir = Path.Combine(AppPaths.ExtensionsRoot, "_backups", id);
        // Newest first by last write time. An id that has never been backed up yields an empty
        // list.
        return Directory.Exists(dir) ? Directory.GetFiles(dir, "*.zip").OrderByDescending(File.GetLastWriteTime).ToList() : Array.Empty<string>();
    }

    public static InstalledExtension UpdateFromFolder(string id, string sourceFolder)
    {
        var ext = Find(id) ?? throw new InvalidOperationException("Extension không tồn tại.");
        var manifest = LoadManifest(sourceFolder) ?? throw new InvalidDataException("manifest.json không hợp lệ.");
        ValidateManifest(manifest);
        // The name check applies only when the setting is on. When it is on, a package for a
        // differently named extension is refused before anything is touched.
        if (SettingsManager.Current.ValidateExtensionPackageBeforeUpdate && !string.Equals(manifest.Name, ext.Manifest.Name, StringComparison.OrdinalIgnoreCase))
            throw new InvalidDataException("Tên extension trong gói cập nhật không khớp.");
        if (SettingsManager.Current.BackupExtensionBeforeUpdate)
            CreateBackup(id, "preupdate");
        // The whole folder is replaced, so files absent from the new package disappear, unlike
        // InstallFromFolder.
        ReplaceDirectory(sourceFolder, ext.Folder);
        var entry = Entry(id);
        if (entry is not null) { entry.LastUpdateCheck = DateTime.Now; entry.InstallSource = sourceFolder; SaveRegistry(); }
        // ext was read before the replacement, so this logs the old version followed by the new
        // one.
        Log(id, $"Updated in-place {ext.Manifest.Version} -> {manifest.Version}");
        Changed?.Invoke(null, EventArgs.Empty);
        return Find(id)!;
    }

    public static InstalledExtension UpdateFromZip(string id, string zipPath)
    {
        if (!File.Exists(zipPath)) throw new FileNotFoundException(zipPath);
        // A fresh GUID folder per call, unlike the hashed folder name used by InstallFromZip.
        var temp = Path.Combine(Path.GetTempPath(), "BrowserProExtUpdate_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(temp);
        try
        {
            using (var zip = ZipFile.OpenRead(zipPath))
            {
                foreach (var e in zip.Entries)
                {
                    var dest = Path.GetFullPath(Path.Combine(temp, e.FullName));
                    if (!dest.StartsWith(Path.GetFullPath(temp) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                        throw new InvalidDataException("ZIP chứa đường dẫn không an toàn.");
                    if (string.IsNullOrEmpty(e.Name)) Directory.CreateDirectory(dest);
                    else { Directory.CreateDirectory(Path.GetDirectoryName(dest)!); e.ExtractToFile(dest, true); }
                }
            }
            var root = FindManifestRoot(temp) ?? throw new InvalidDataException("ZIP không chứa manifest.json.");
            var updated = UpdateFromFolder(id, root);
            // Preserve the original ZIP path as update source for future checks.
            var entry = Entry(id);
            // UpdateFromFolder recorded the temp extraction folder as the source, which is deleted
            // in the finally block below.
            if (entry is not null) { entry.InstallSource = zipPath; entry.LastUpdateCheck = DateTime.Now; SaveRegistry(); }
            return updated;
        }
        finally { try { Directory.Delete(temp, true); } catch { } }
    }

    /// <summary>
    /// A restore is an ordinary zip update. With BackupExtensionBeforeUpdate on, it first backs up
    /// the current state, the name check applies, and the backup zip becomes InstallSource.
    /// </summary>
    public static InstalledExtension RestoreBackup(string id, string backupZip) => UpdateFromZip(id, backupZip);

    /// <summary>
    /// Collects problems as text lines instead of throwing. Only an unreadable manifest ends the
    /// checks early.
    /// </summary>
    public static IReadOnlyList<string> ValidatePackageFolder(string folder)
    {
        var warnings = new List<string>();
        var m = LoadManifest(folder);
        if (m is null) { warnings.Add("ERROR: Không đọc được manifest.json"); return warnings; }
        // A validation failure is recorded, but file checks still run so all problems are reported
        // together.
        try { ValidateManifest(m); warnings.Add("OK: manifest hợp lệ."); } catch (Exception ex) { warnings.Add("ERROR: " + ex.Message); }
        foreach (var cs in m.ContentScripts)
            foreach (var f in cs.Js.Concat(cs.Css))
                if (!File.Exists(Path.Combine(folder, f))) warnings.Add("MISSING: " + f);
        var action = m.Action?.DefaultPopup;
        if (!string.IsNullOrEmpty(action) && !File.Exists(Path.Combine(folder, action))) warnings.Add("MISSING popup: " + action);
        warnings.Add($"INFO: {m.Permissions.Count} permissions, {m.HostPermissions.Count} host permissions, {m.ContentScripts.Count} content script rules.");
        return warnings;
    }

    /// <summary>
    /// Returns a negative value, zero or a positive value, like CompareTo, based on the first four
    /// numeric parts.
    /// </summary>
    public static int CompareVersions(string? a, string? b)
    {
        // Splits on '.', '-' and '+', turns non-numeric parts into 0 and pads to four parts. For
        // example, "1.2.10-beta" gives [1,2,10,0]. Null counts as "0".
        int[] Parts(string? v) => (v ?? "0").Split('.', '-', '+').Take(4).Select(x => int.TryParse(x, out var n) ? n : 0).Concat(new int[4]).Take(4).ToArray();
        var pa = Parts(a); var pb = Parts(b);
        for (int i = 0; i < 4; i++) { var c = pa[i].CompareTo(pb[i]); if (c != 0) return c; }
        return 0;
    }

    private static void TrimBackups(string dir)
    {
        try
        {
            // The count is forced into 1..100, so a setting of 0 still keeps one backup.
            int keep = Math.Clamp(SettingsManager.Current.ExtensionBackupKeepCount, 1, 100);
            // Sorted newest first, everything after the first keep files is deleted. Errors during
            // pruning are ignored.
            foreach (var old in Directory.GetFiles(dir, "*.zip").OrderByDescending(File.GetLastWriteTime).Skip(keep))
                File.Delete(old);
        }
        catch { }
    }

    /// <summary>
    /// Records the time in the registry without raising Changed.
    /// </summary>
    public static void MarkSuccessfulLoad(string id)
    {
        var e = Entry(id); if (e is null) return;
        e.LastSuccessfulLoad = DateTime.Now; SaveRegistry();
    }

    /// <summary>
    /// Clears runtime state held by the other managers. The installed files and the registry entry
    /// stay.
    /// </summary>
    public static void ResetExtensionData(string id)
    {
        ExtensionStorage.Clear(id);
        ExtensionContextMenuRegistry.RemoveAll(id);
        ExtensionHealthManager.Reset(id);
        Log(id, "Extension data reset by user");
        Changed?.Invoke(null, EventArgs.Empty);
    }

    public static string GetDiagnosticsText(string id)
    {
        var ext = Find(id);
        if (ext is null) return "Extension không tồn tại.";
        var h = ExtensionHealthManager.Get(id);
        // One field per line, separated by CRLF. Health counters come from ExtensionHealthManager.
        return $"Name: {ext.Manifest.Name}\r\nID: {ext.Id}\r\nVersion: {ext.Manifest.Version}\r\nEnabled: {ext.Enabled}\r\nPinned: {ext.PinnedToToolbar}\r\nIncognito: {ext.AllowIncognito}\r\nGranted: {string.Join(", ", ext.GrantedPermissions)}\r\nHost permissions: {string.Join(", ", ext.Manifest.HostPermissions)}\r\nMessages: {h.Messages}\r\nErrors: {h.Errors}\r\nQuarantined: {h.Quarantined}\r\nLast error: {h.LastError}\r\nLast successful load: {ext.LastSuccessfulLoad}";
    }

    public static void Uninstall(string id)
    {
        lock (Sync)
        {
            // The registry entry is removed and saved before any files are deleted.
            _registry.RemoveAll(x => x.Id.Equals(id, StringComparison.OrdinalIgnoreCase));
            SaveRegistryLocked();
        }
        // Deletion failures are ignored and Changed is raised even for an unknown id. Backups
        // under _backups and the log file are not touched.
        try { Directory.Delete(Path.Combine(AppPaths.ExtensionsRoot, id), true); } catch { }
        try { File.Delete(Path.Combine(AppPaths.ExtensionStorageRoot, id + ".json")); } catch { }
        Changed?.Invoke(null, EventArgs.Empty);
    }

    /// <summary>
    /// Only checks that the installed manifest still parses, then logs and raises Changed. Files
    /// and registry are left unchanged.
    /// </summary>
    public static void Reload(string id)
    {
        var ext = Find(id) ?? throw new InvalidOperationException("Extension không tồn tại.");
        if (LoadManifest(ext.Folder) is null) throw new InvalidDataException("manifest.json không hợp lệ.");
        Log(id, "Reload requested"); Changed?.Invoke(null, EventArgs.Empty);
    }

    public static InstalledExtension CreateSampleExtension(string name)
    {
        // Keeps letters, digits, spaces, '-' and '_', then trims. A blank or fully filtered name
        // falls back to the default name.
        var safe = new string((string.IsNullOrWhiteSpace(name) ? "My BrowserPro Extension" : name).Where(c => char.IsLetterOrDigit(c) || c == ' ' || c == '-' || c == '_').ToArray()).Trim();
        if (safe.Length == 0) safe = "My BrowserPro Extension";
        // Each call uses a new GUID folder, and the id is hashed from that path, so every sample
        // gets a new id instead of replacing an earlier sample.
        var temp = Path.Combine(Path.GetTempPath(), "BrowserProSample_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(temp);
        var manifest = JsonSerializer.Serialize(new ExtensionManifest
        {
            ManifestVersion = 3,
            Name = safe,
            Version = "1.0.0",
            Description = "Extension mẫu tạo bởi BrowserPro",
            Permissions = new List<string> { "storage", "activeTab", "scripting", "commands", "contextMenus", "downloads" },
            HostPermissions = new List<string> { "<all_urls>" },
            ContentScripts = new List<ExtensionContentScript> { new() { Matches = new List<string>{ "<all_urls>" }, Js = new List<string>{ "content.js" }, Css = new List<string>{ "content.css" } } },
            Action = new ExtensionAction { DefaultTitle = safe, DefaultPopup = "popup.html" },
            Commands = new Dictionary<string, ExtensionCommand> { ["demo-command"] = new() { Description = "Lệnh mẫu BrowserPro", SuggestedKey = "Ctrl+Shift+Y" } }
        }, Json);
        File.WriteAllText(Path.Combine(temp, "manifest.json"), manifest);
        File.WriteAllText(Path.Combine(temp, "content.js"),
            "browserPro.log('Sample extension loaded on ' + location.href);\nconsole.log('BrowserPro sample extension loaded');\ntry{chrome.contextMenus.create({id:'bp-sample',title:'BrowserPro: Log trang này',contexts:['page','selection']});}catch(e){console.log(e); }\n");
        File.WriteAllText(Path.Combine(temp, "content.css"), "/* Add CSS for matching pages here */\n");
        File.WriteAllText(Path.Combine(temp, "popup.html"), "<!doctype html><meta charset='utf-8'><style>body{font:14px Segoe UI;padding:16px;min-width:260px}button{padding:8px 12px}</style><h3>BrowserPro Extension</h3><p id='v'>Storage demo</p><button id='b'>Tăng bộ đếm</button><script>async function draw(){const x=await chrome.storage.local.get({count:0});document.querySelector('#v').textContent='Count: '+x.count;}document.querySelector('#b').onclick=async()=>{const x=await chrome.storage.local.get({count:0});await chrome.storage.local.set({count:x.count+1});draw();};draw();</script>");
        // The sample files are written to temp first and then installed like any user folder, with
        // the copy kept under the extensions root.
        var installed = InstallFromFolder(temp);
        try { Directory.Delete(temp, true); } catch { }
        return installed;
    }

    public static string GetLogFile(string id) => Path.Combine(AppPaths.ExtensionLogsRoot, id + ".log");

    public static void Log(string id, string message)
    {
        try
        {
            var file = GetLogFile(id);
            // The limit is at least 128 KB. For example, a setting of 64 gives 128 × 1024 = 131072
            // bytes.
            var maxBytes = Math.Max(128, SettingsManager.Current.ExtensionLogMaxKb) * 1024L;
            if (File.Exists(file) && new FileInfo(file).Length > maxBytes)
            {
                // Keep one rotated generation so logs remain small.
                var rotated = file + ".1";
                // Replaces any previous ".1" file. If the move fails, the current log is deleted
                // instead, so appending still starts small.
                try { File.Move(file, rotated, true); }
                catch { try { File.Delete(file); } catch { } }
            }
            // Any logging failure is swallowed, so logging never breaks the operation that called
            // it.
            File.AppendAllText(file, $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {message}{Environment.NewLine}");
        }
        catch { }
    }

    /// <summary>
    /// A missing file, unreadable file and invalid JSON all return null, so callers cannot tell
    /// these cases apart.
    /// </summary>
    public static ExtensionManifest? LoadManifest(string folder)
    {
        try
        {
            var path = Path.Combine(folder, "manifest.json");
            return File.Exists(path) ? JsonSerializer.Deserialize<ExtensionManifest>(File.ReadAllText(path), Json) : null;
        }
        catch { return null; }
    }

    private static void ValidateManifest(ExtensionManifest m)
    {
        if (string.IsNullOrWhiteSpace(m.Name)) throw new InvalidDataException("manifest.name bị thiếu.");
        if (string.IsNullOrWhiteSpace(m.Version)) throw new InvalidDataException("manifest.version bị thiếu.");
        // Only manifest_version 2 or 3 passes. For example, 1 and 4 are both refused.
        if (m.ManifestVersion is < 2 or > 3) throw new InvalidDataException("BrowserPro V1 hỗ trợ manifest_version 2 hoặc 3.");
    }

    /// <summary>
    /// The given folder wins if it holds manifest.json. Otherwise the first matching subfolder
    /// found during a recursive search is used, and null means none exists.
    /// </summary>
    private static string? FindManifestRoot(string root) =>
        File.Exists(Path.Combine(root, "manifest.json")) ? root : Directory.EnumerateDirectories(root, "*", SearchOption.AllDirectories).FirstOrDefault(x => File.Exists(Path.Combine(x, "manifest.json")));

    private static string BuildStableId(string source, string name)
    {
        // Prefer a stable id declared in the manifest; otherwise hash the source path and name.
        var manifest = LoadManifest(source);
        // A declared id is reduced to its letters and digits and lower-cased. For example,
        // "abcd-1234-efgh" gives "abcd1234efgh".
        if (!string.IsNullOrWhiteSpace(manifest?.BrowserProId))
        {
            var stable = new string(manifest!.BrowserProId!.Where(char.IsLetterOrDigit).ToArray()).ToLowerInvariant();
            // Cleaned ids shorter than 8 characters fall back to the hash. Longer ones are cut to
            // 32 characters.
            if (stable.Length >= 8) return stable[..Math.Min(32, stable.Length)];
        }
        // SHA-256 of the lower-cased full path, "|" and the lower-cased name. The first 16 hex
        // characters form the id.
        var raw = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(Path.GetFullPath(source).ToLowerInvariant() + "|" + name.ToLowerInvariant()))).ToLowerInvariant();
        return raw[..16];
    }

    /// <summary>
    /// Matches ids ignoring case and returns the live entry object, so callers change it directly
    /// and then save.
    /// </summary>
    private static ExtensionRegistryEntry? Entry(string id) { lock (Sync) return _registry.FirstOrDefault(x => x.Id.Equals(id, StringComparison.OrdinalIgnoreCase)); }

    private static void UpsertRegistry(string id, bool enabled)
    {
        lock (Sync)
        {
            var old = _registry.FirstOrDefault(x => x.Id == id);
            // A new entry starts with every permission declared in the installed manifest already
            // granted.
            if (old is null) _registry.Add(new ExtensionRegistryEntry { Id = id, Enabled = enabled, GrantedPermissions = FindDeclaredPermissions(id) });
            else { old.Enabled = enabled; if (old.GrantedPermissions is null || old.GrantedPermissions.Count == 0) old.GrantedPermissions = FindDeclaredPermissions(id); }
            SaveRegistryLocked();
        }
    }

    private static List<ExtensionRegistryEntry> LoadRegistry()
    {
        // A missing, unreadable or invalid registry file, or one holding JSON null, yields an
        // empty registry instead of failing type initialization.
        try { return File.Exists(AppPaths.ExtensionsRegistryFile) ? JsonSerializer.Deserialize<List<ExtensionRegistryEntry>>(File.ReadAllText(AppPaths.ExtensionsRegistryFile), Json) ?? new() : new(); }
        catch { return new(); }
    }

    private static void SaveRegistry() { lock (Sync) SaveRegistryLocked(); }

    /// <summary>
    /// Caller must hold Sync. The full list is written to a ".tmp" file and then moved over the
    /// registry file, so the registry file is swapped in one step.
    /// </summary>
    private static void SaveRegistryLocked()
    {
        Directory.CreateDirectory(AppPaths.RootFolder);
        var tmp = AppPaths.ExtensionsRegistryFile + ".tmp";
        File.WriteAllText(tmp, JsonSerializer.Serialize(_registry, Json));
        File.Move(tmp, AppPaths.ExtensionsRegistryFile, true);
    }

    private static List<string> FindDeclaredPermissions(string id)
    {
        // Reads the manifest from the installed folder, not the install source. Duplicates
        // differing only in case are dropped.
        try { return LoadManifest(Path.Combine(AppPaths.ExtensionsRoot, id))?.Permissions.Distinct(StringComparer.OrdinalIgnoreCase).ToList() ?? new(); }
        catch { return new(); }
    }

    private static void ReplaceDirectory(string source, string target)
    {
        // The staging folder sits beside the target. The copy completes before the target is
        // touched, so a failed copy leaves the installed version as it was.
        var staging = target + ".update_" + Guid.NewGuid().ToString("N");
        CopyDirectory(source, staging, overwrite: true);
        try
        {
            if (Directory.Exists(target)) Directory.Delete(target, true);
            Directory.Move(staging, target);
        }
        catch
        {
            // Removes the partial staging folder and rethrows, so the caller still sees the
            // original error.
            try { if (Directory.Exists(staging)) Directory.Delete(staging, true); } catch { }
            throw;
        }
    }

    private static void CopyDirectory(string source, string target, bool overwrite)
    {
        Directory.CreateDirectory(target);
        // Destination paths are formed by replacing the source path text with the target path
        // inside each full path.
        foreach (var dir in Directory.GetDirectories(source, "*", SearchOption.AllDirectories)) Directory.CreateDirectory(dir.Replace(source, target));
        foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
        {
            var dest = file.Replace(source, target);
            Directory.CreateDirectory(Path.GetDirectoryName(dest)!);
            File.Copy(file, dest, overwrite);
        }
    }
}
