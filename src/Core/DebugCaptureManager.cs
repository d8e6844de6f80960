/*
 * Records developer debug events in a per-tab list, locking on the tab's DebugSync object for each
 * add, copy and clear. Add does nothing while capture is disabled in settings, and it trims the
 * oldest events once the list exceeds the cap.
 */
using System;
using System.Collections.Generic;
using BrowserPro.Models;
using BrowserPro.UI;

namespace BrowserPro.Core;

/// <summary>
/// Hàng đợi event theo từng tab cho panel Developer (thread-safe vì WebView event có thể bắn ở thread khác).
/// </summary>
public static class DebugCaptureManager
{
    public static void Add(BrowserTab tab, DebugEventKind kind, string message, string? url = null,
        string? method = null, int? statusCode = null, string? details = null)
    {
        // Read on every call, so turning capture off stops new events but keeps the ones already
        // recorded.
        if (!SettingsManager.Current.DeveloperCaptureEnabled)
        {
            return;
        }

        var entry = new DebugEventEntry
        {
            Time = DateTime.Now,
            Kind = kind,
            Message = message ?? "",
            Url = url ?? "",
            Method = method ?? "",
            StatusCode = statusCode,
            Details = details ?? ""
        };

        lock (tab.DebugSync)
        {
            tab.DebugEvents.Add(entry);
            // The configured limit is forced into 100–5000, so a setting of 50 gives 100; with 101
            // events and a cap of 100, the oldest one is removed.
            int cap = Math.Clamp(SettingsManager.Current.DeveloperMaxEventsPerTab, 100, 5000);
            int overflow = tab.DebugEvents.Count - cap;
            if (overflow > 0)
            {
                tab.DebugEvents.RemoveRange(0, overflow);
            }
        }
    }

    public static List<DebugEventEntry> Snapshot(BrowserTab tab)
    {
        lock (tab.DebugSync)
        {
            return new List<DebugEventEntry>(tab.DebugEvents);
        }
    }

    public static void Clear(BrowserTab tab)
    {
        lock (tab.DebugSync)
        {
            tab.DebugEvents.Clear();
        }
    }
}
