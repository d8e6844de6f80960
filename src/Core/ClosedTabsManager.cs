using System.Collections.Generic;
using BrowserPro.Models;

namespace BrowserPro.Core;

/// <summary>
/// Lưu lại các tab vừa đóng để có thể khôi phục bằng tổ hợp Ctrl+Shift+T,
/// hiện tại hỗ trợ tab bình thường, tab ghim và tab trong nhóm.
///
/// Chỉ lưu trong RAM (giữ tối đa <see cref="MaxEntries"/> tab vừa đóng).
/// URL rỗng hoặc <c>about:*</c> bị bỏ qua khi push.
/// </summary>
public static class ClosedTabsManager
{
    /// <summary>
    /// The list works as a capped stack: the end is newest and the oldest is dropped from the front
    /// once there are more than 20.
    /// </summary>
    private const int MaxEntries = 20;

    /// <summary>
    /// There is no locking, so calls are expected from one thread only.
    /// </summary>
    private static readonly List<ClosedTabEntry> _stack = new();

    public static void Push(string url, string? title, bool wasPinned = false, bool wasMuted = false, string? groupId = null)
    {
        if (string.IsNullOrWhiteSpace(url) || url.StartsWith("about:", System.StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        // Duplicate URLs are kept as separate entries.
        _stack.Add(new ClosedTabEntry { Url = url, Title = title, WasPinned = wasPinned, WasMuted = wasMuted, GroupId = groupId });
        if (_stack.Count > MaxEntries)
        {
            _stack.RemoveAt(0);
        }
    }

    public static ClosedTabEntry? PopLast()
    {
        if (_stack.Count == 0)
        {
            return null;
        }

        var last = _stack[^1];
        _stack.RemoveAt(_stack.Count - 1);
        return last;
    }

    /// <summary>
    /// Returns newest first, as a copy of the list.
    /// </summary>
    public static IReadOnlyList<ClosedTabEntry> PeekAll()
    {
        var copy = new List<ClosedTabEntry>(_stack);
        copy.Reverse();
        return copy;
    }

    /// <summary>Xóa một entry khỏi stack (dùng khi khôi phục nhiều tab cùng lúc).</summary>
    public static bool Remove(ClosedTabEntry entry) => _stack.Remove(entry);

    public static bool HasAny => _stack.Count > 0;
}
