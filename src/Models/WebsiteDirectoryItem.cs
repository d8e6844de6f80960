/*
 * A directory link that belongs to a subgroup through SubGroupId, with open settings, icon bytes
 * and usage counters.
 */
using System;

namespace BrowserPro.Models
{
    public sealed class WebsiteDirectoryItem
    {
        public long Id { get; set; }
        public string DisplayName { get; set; } = "";
        public string Url { get; set; } = "";
        public string Description { get; set; } = "";
        public string Tags { get; set; } = "";
        public long SubGroupId { get; set; }
        public int SortOrder { get; set; }
        /// <summary>
        /// Raw icon bytes, or null when there is no icon.
        /// </summary>
        public byte[]? IconData { get; set; }
        public WebsiteOpenMode OpenMode { get; set; }
        /// <summary>
        /// The path and arguments used for the external-browser open mode.
        /// </summary>
        public string ExternalBrowserPath { get; set; } = "";
        public string ExternalBrowserArgs { get; set; } = "";
        public bool IsFavorite { get; set; }
        public bool IsEnabled { get; set; } = true;
        public long OpenCount { get; set; }
        public DateTime? LastOpenedAt { get; set; }
    }
}
