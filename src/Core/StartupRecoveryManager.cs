namespace BrowserPro.Core;

/// <summary>
/// Start-up crash recovery: a running marker (AppPaths.RunningMarkerFile) that a clean exit
/// removes, a small snapshot of the state when the marker is found at the next start, and a fresh
/// browser profile folder for Safe Start.
/// </summary>
public static class StartupRecoveryManager
{
    private static readonly string[] SnapshotFiles = { "session.json", "settings.json", "tab-groups.json", "extensions.json", "error-log.txt" };

    /// <summary>
    /// True when the marker of an earlier run is still there, that is when that run did not end
    /// cleanly.
    /// </summary>
    public static bool PreviousRunCrashed() => File.Exists(AppPaths.RunningMarkerFile);

    public static void MarkRunning()
    {
        try { File.WriteAllText(AppPaths.RunningMarkerFile, $"{System.Diagnostics.Process.GetCurrentProcess().Id} {DateTime.Now:O}"); } catch { }
    }

    public static void MarkCleanExit()
    {
        try { File.Delete(AppPaths.RunningMarkerFile); } catch { }
    }

    /// <summary>
    /// Copies the small state files into RecoverySnapshots/&lt;time&gt;; returns the folder, or ""
    /// when nothing could be copied.
    /// </summary>
    public static string SaveCrashSnapshot()
    {
        try
        {
            string folder = Path.Combine(AppPaths.RootFolder, "RecoverySnapshots", DateTime.Now.ToString("yyyyMMdd-HHmmss"));
            Directory.CreateDirectory(folder);
            foreach (var name in SnapshotFiles)
            {
                string source = Path.Combine(AppPaths.RootFolder, name);
                if (File.Exists(source)) File.Copy(source, Path.Combine(folder, name), true);
            }
            if (File.Exists(AppPaths.RunningMarkerFile)) File.Copy(AppPaths.RunningMarkerFile, Path.Combine(folder, "running.lock"), true);
            return folder;
        }
        catch { return ""; }
    }

    public static string CreateFreshWebView2ProfileFolder()
    {
        string folder = Path.Combine(AppPaths.RootFolder, "RecoveryProfiles", DateTime.Now.ToString("yyyyMMdd-HHmmss") + "-" + Guid.NewGuid().ToString("N").Substring(0, 6));
        Directory.CreateDirectory(folder);
        return folder;
    }
}
