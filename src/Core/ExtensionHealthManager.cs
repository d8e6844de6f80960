/*
 * Counts messages and runtime errors per extension id, ignoring case, and can quarantine an
 * extension by disabling it once its errors pile up. Snapshots live in one dictionary under a
 * lock, and readers only get clones. Every change raises Changed with a null sender after the lock
 * is released.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrowserPro.Core;
public sealed class ExtensionHealthSnapshot
{
    public string ExtensionId { get; set; } = "";
    public int Errors { get; set; }
    public int Messages { get; set; }
    public DateTime? LastErrorAt { get; set; }
    public string LastError { get; set; } = "";
    public DateTime? LastActivityAt { get; set; }
    public bool Quarantined { get; set; }
    public string QuarantineReason { get; set; } = "";
}
public static class ExtensionHealthManager
{
    public static event EventHandler? Changed;
    private static readonly object Sync = new();
    private static readonly Dictionary<string, ExtensionHealthSnapshot> Items = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Creates an empty entry on first lookup, so asking about an unknown id adds it to what GetAll
    /// returns.
    /// </summary>
    public static ExtensionHealthSnapshot Get(string id) { lock (Sync) { if (!Items.TryGetValue(id, out var s)) Items[id] = s = new ExtensionHealthSnapshot { ExtensionId = id }; return Clone(s); } }
    public static IReadOnlyList<ExtensionHealthSnapshot> GetAll() { lock (Sync) return Items.Values.Select(Clone).ToList(); }
    public static void RecordMessage(string id) { lock (Sync) { var s = Ensure(id); s.Messages++; s.LastActivityAt = DateTime.Now; } Changed?.Invoke(null, EventArgs.Empty); }
    public static void RecordError(string id, string error)
    {
        bool quarantine = false;
        lock (Sync)
        {
            var s = Ensure(id); s.Errors++; s.LastErrorAt = s.LastActivityAt = DateTime.Now; s.LastError = error ?? "";
            // Quarantine fires once, when auto-quarantine is on and the error count reaches the
            // threshold setting, which is never taken as less than 3. A threshold of 1 acts as 3,
            // and a threshold of 5 fires on the fifth error.
            quarantine = SettingsManager.Current.ExtensionAutoQuarantine && s.Errors >= Math.Max(3, SettingsManager.Current.ExtensionQuarantineErrorThreshold) && !s.Quarantined;
            if (quarantine) { s.Quarantined = true; s.QuarantineReason = $"Tự cách ly sau {s.Errors} lỗi runtime."; }
        }
        // This runs outside the lock, so the call into ExtensionManager does not happen while Sync
        // is held.
        if (quarantine) ExtensionManager.SetEnabled(id, false);
        Changed?.Invoke(null, EventArgs.Empty);
    }
    /// <summary>
    /// Changes only the flag and its reason: error counts stay, and the extension is not re-enabled
    /// here.
    /// </summary>
    public static void SetQuarantine(string id, bool value, string reason = "") { lock (Sync) { var s = Ensure(id); s.Quarantined = value; s.QuarantineReason = value ? reason : ""; } Changed?.Invoke(null, EventArgs.Empty); }
    public static void Reset(string id) { lock (Sync) Items.Remove(id); Changed?.Invoke(null, EventArgs.Empty); }
    /// <summary>
    /// Callers must already hold Sync.
    /// </summary>
    private static ExtensionHealthSnapshot Ensure(string id) { if (!Items.TryGetValue(id, out var s)) Items[id] = s = new ExtensionHealthSnapshot { ExtensionId = id }; return s; }
    private static ExtensionHealthSnapshot Clone(ExtensionHealthSnapshot s) => new() { ExtensionId = s.ExtensionId, Errors = s.Errors, Messages = s.Messages, LastErrorAt = s.LastErrorAt, LastError = s.LastError, LastActivityAt = s.LastActivityAt, Quarantined = s.Quarantined, QuarantineReason = s.QuarantineReason };
}
