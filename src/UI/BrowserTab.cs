using BrowserPro.Models;
using Microsoft.Web.WebView2.WinForms;

namespace BrowserPro.UI;

/// <summary>
/// The program's record of one tab: its page, its WebView2 and the per-tab state MainForm and the
/// developer forms read and write.
/// </summary>
public class BrowserTab
{
    public TabPage Page { get; set; } = null!;
    public WebView2 WebView { get; set; } = null!;
    public bool IsIncognito { get; set; }
    public bool IsPinned { get; set; }
    public bool IsMuted { get; set; }
    public bool IsLoading { get; set; }
    public string? GroupId { get; set; }
    public int BlockedCount { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.Now;
    public DateTime LastActiveAt { get; set; } = DateTime.Now;
    public DateTime? NavigationStartedAt { get; set; }

    /// <summary>
    /// A sleeping tab keeps only its address and title; its WebView is released until it wakes.
    /// </summary>
    public bool IsDiscarded { get; set; }
    public string? DiscardedUrl { get; set; }
    public string? DiscardedTitle { get; set; }

    public SplitContainer? SplitHost { get; set; }
    public WebView2? SplitWebView { get; set; }
    public TextBox? SplitAddressBar { get; set; }

    public List<DetectedMediaItem> DetectedMedia { get; } = new();
    public List<DebugEventEntry> DebugEvents { get; } = new();
    public object DebugSync { get; } = new();
}
