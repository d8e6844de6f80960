/*
 * Keeps an in-memory, newest-first list of downloads and, for each item still driven by WebView2,
 * the CoreWebView2DownloadOperation behind it, so a downloads panel can show progress and pause,
 * resume or cancel. Callers register an item, attach its operation with TrackOperation, then
 * report progress and the final state. Every list-changing call except TrackOperation raises
 * DownloadsChanged after the lock is released. Both collections are guarded by the lock on _items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrowserPro.Models;
using Microsoft.Web.WebView2.Core;

namespace BrowserPro.Core;

/// <summary>
/// Theo dõi tiến trình tải xuống. Giữ nội bộ các CoreWebView2DownloadOperation
/// để hỗ trợ Tạm dừng / Tiếp tục / Hủy ngay từ panel Downloads.
/// </summary>
public static class DownloadManager
{
    private static readonly List<DownloadItemInfo> _items = new();
    /// <summary>
    /// Items whose operation was removed or never tracked can no longer be paused, resumed or
    /// cancelled through this class.
    /// </summary>
    private static readonly Dictionary<DownloadItemInfo, CoreWebView2DownloadOperation> _operations = new();
    public static event Action? DownloadsChanged;

    public static IReadOnlyList<DownloadItemInfo> Items
    {
        // Returns a copy taken under the lock, so callers can enumerate it while other threads
        // change the list.
        get { lock (_items) return _items.ToList(); }
    }

    public static DownloadItemInfo Register(string fileName, string fullPath, string url, long totalBytes)
    {
        var item = new DownloadItemInfo
        {
            FileName = fileName,
            FullPath = fullPath,
            Url = url,
            TotalBytes = totalBytes,
            State = DownloadState.InProgress
        };
        // Inserting at index 0 keeps the newest download first.
        lock (_items) _items.Insert(0, item);
        DownloadsChanged?.Invoke();
        return item;
    }

    public static void UpdateProgress(DownloadItemInfo item, long receivedBytes)
    {
        item.ReceivedBytes = receivedBytes;
        DownloadsChanged?.Invoke();
    }

    public static void MarkCompleted(DownloadItemInfo item)
    {
        item.State = DownloadState.Completed;
        // Snaps progress to the full size when that size is known: a total of 1000 with 998
        // received shows 1000, while a total of 0 keeps the received count.
        item.ReceivedBytes = item.TotalBytes > 0 ? item.TotalBytes : item.ReceivedBytes;
        lock (_items) _operations.Remove(item);
        DownloadsChanged?.Invoke();
    }

    public static void MarkInterrupted(DownloadItemInfo item)
    {
        // The operation stays tracked, so CanResume and TryResume can still reach it.
        item.State = DownloadState.Interrupted;
        DownloadsChanged?.Invoke();
    }

    public static void ClearCompleted()
    {
        lock (_items) _items.RemoveAll(i => i.State == DownloadState.Completed);
        DownloadsChanged?.Invoke();
    }

    public static void RemoveFromList(DownloadItemInfo item)
    {
        lock (_items)
        {
            _items.Remove(item);
            _operations.Remove(item);
        }
        DownloadsChanged?.Invoke();
    }

    public static void TrackOperation(DownloadItemInfo item, CoreWebView2DownloadOperation operation)
    {
        lock (_items) _operations[item] = operation;
    }

    public static bool CanPause(DownloadItemInfo item)
        => _operations.ContainsKey(item) && item.State == DownloadState.InProgress;

    public static bool CanResume(DownloadItemInfo item)
    {
        if (!_operations.TryGetValue(item, out var op)) return false;
        return item.State == DownloadState.Interrupted && SafeCanResume(op);
    }

    private static bool SafeCanResume(CoreWebView2DownloadOperation op)
    {
        try { return op.CanResume; }
        catch { return false; }
    }

    /// <summary>
    /// Each Try method returns false when no operation is tracked for the item or when the WebView2
    /// call throws.
    /// </summary>
    public static bool TryPause(DownloadItemInfo item)
    {
        if (!_operations.TryGetValue(item, out var op)) return false;
        try { op.Pause(); return true; } catch { return false; }
    }

    public static bool TryResume(DownloadItemInfo item)
    {
        if (!_operations.TryGetValue(item, out var op)) return false;
        try { op.Resume(); return true; } catch { return false; }
    }

    public static bool TryCancel(DownloadItemInfo item)
    {
        if (!_operations.TryGetValue(item, out var op)) return false;
        try { op.Cancel(); return true; } catch { return false; }
    }
}
