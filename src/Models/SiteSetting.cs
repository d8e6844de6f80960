/*
 * Per-host data: page behaviour overrides, one stored permission decision per host and kind, and a
 * quick-launch command that tracks its use.
 */
using System;

namespace BrowserPro.Models
{
    public class SiteSetting
    {
        public string Host { get; set; } = string.Empty;
        public bool JavaScriptEnabled { get; set; } = true;
        public string? CustomCss { get; set; }
        public bool NeverDiscard { get; set; }
        public bool AlwaysIncognito { get; set; }
        public string? CustomUserAgent { get; set; }
        /// <summary>
        /// Nullable, so it can be left unset as well as holding true or false.
        /// </summary>
        public bool? AdBlockOverride { get; set; }
    }

    public class SitePermissionEntry
    {
        public string Host { get; set; } = string.Empty;
        /// <summary>
        /// Stored as free text, so the kind is matched by its exact string.
        /// </summary>
        public string PermissionKind { get; set; } = string.Empty;
        public bool Allowed { get; set; }
    }

    /// <summary>
    /// An alias mapped to a target, arguments and a kind, with pin, learned and usage-count fields.
    /// </summary>
    public sealed class QuickLaunchCommand
    {
        public long Id { get; set; }
        public string Alias { get; set; } = "";
        public string DisplayName { get; set; } = "";
        public string Target { get; set; } = "";
        public string Arguments { get; set; } = "";
        public QuickLaunchKind Kind { get; set; }
        public bool IsPinned { get; set; }
        public bool IsAutoLearned { get; set; }
        public int UseCount { get; set; }
        public DateTime CreatedAt { get; set; } = DateTime.Now;
        public DateTime? LastUsedAt { get; set; }
    }
}
