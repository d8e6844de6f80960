using System.Diagnostics;
using BrowserPro.Models;

namespace BrowserPro.Core;

/// <summary>
/// While "AutoLearnApplications" is on, looks every few seconds for applications started since the
/// last look (running processes with an executable path, outside this program's own process tree
/// and the folders of the programs it runs)
/// and saves each once as an auto-learned Application command named after its file.
/// </summary>
public sealed class QuickLaunchAutoLearner : IDisposable
{
    private readonly object _sync = new();
    private readonly object _scanning = new();
    private System.Threading.Timer? _timer;
    private HashSet<int>? _seen;

    public event Action<string>? Learned;

    public void Start()
    {
        lock (_sync)
        {
            if (_timer != null) return;
            _seen = null;
            _timer = new System.Threading.Timer(_ => Scan(), null, 0, 5000);
        }
    }

    public void Stop()
    {
        lock (_sync)
        {
            _timer?.Dispose();
            _timer = null;
        }
    }

    public void Dispose() => Stop();

    /// <summary>
    /// The first look only records what is already running, so only applications started later
    /// are learned. A look that comes while another still runs is skipped, and Stop never waits
    /// for one.
    /// </summary>
    internal void Scan()
    {
        if (!Monitor.TryEnter(_scanning)) return;
        try
        {
            if (!QuickLaunchRepository.GetBool("AutoLearnApplications", true)) return;
            var processes = Process.GetProcesses();
            var current = new HashSet<int>(processes.Select(p => p.Id));
            bool baseline = _seen == null;
            var fresh = baseline ? new List<Process>() : processes.Where(p => !_seen!.Contains(p.Id)).ToList();
            _seen = current;
            if (fresh.Count == 0) return;
            var ownFolders = new HashSet<string>(processes.Where(p => IsOwnDescendant(p.Id)).Select(ExecutablePath).OfType<string>().Select(Path.GetDirectoryName).OfType<string>());
            foreach (var process in fresh)
            {
                string? path = ExecutablePath(process);
                if (path == null || IsOwnDescendant(process.Id) || ownFolders.Contains(Path.GetDirectoryName(path) ?? "")) continue;
                string alias = Path.GetFileNameWithoutExtension(path).ToLowerInvariant();
                if (alias.Length == 0 || QuickLaunchRepository.Find(alias) != null) continue;
                if (QuickLaunchRepository.GetAll(path).Any(c => string.Equals(c.Target, path, StringComparison.OrdinalIgnoreCase))) continue;
                QuickLaunchRepository.Save(new QuickLaunchCommand { Alias = alias, DisplayName = Path.GetFileName(path), Target = path, Kind = QuickLaunchKind.Application, IsAutoLearned = true });
                Learned?.Invoke(alias);
            }
        }
        finally { Monitor.Exit(_scanning); }
    }

    private static string? ExecutablePath(Process process)
    {
        try
        {
            string? path = process.MainModule?.FileName;
            return !string.IsNullOrEmpty(path) && File.Exists(path) ? path : null;
        }
        catch { return null; }
    }

    /// <summary>
    /// Walks the parent chain in /proc (where there is one) up to this program's process.
    /// </summary>
    private static bool IsOwnDescendant(int pid)
    {
        int self = Process.GetCurrentProcess().Id;
        for (int depth = 0; depth < 32 && pid > 1; depth++)
        {
            if (pid == self) return true;
            try
            {
                string stat = File.ReadAllText($"/proc/{pid}/stat");
                pid = int.Parse(stat.Substring(stat.LastIndexOf(')') + 2).Split(' ')[1]);
            }
            catch { return false; }
        }
        return false;
    }
}
