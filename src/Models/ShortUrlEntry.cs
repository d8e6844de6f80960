/*
 * A user shortcut to a URL, with display, grouping and usage data.
 */
using System;

namespace BrowserPro.Models
{
    public class ShortUrlEntry
    {
        /// <summary>
        /// Each new entry gets a GUID in "N" format, which is 32 hex digits without hyphens.
        /// </summary>
        public string Id { get; set; } = Guid.NewGuid().ToString("N");
        public string Name { get; set; } = "Website";
        public string Url { get; set; } = "https://";
        public string? IconPath { get; set; }
        public string? IconText { get; set; }
        public string? Group { get; set; }
        public string? Tags { get; set; }
        public string? Notes { get; set; }
        public string? Workspace { get; set; }
        public int Order { get; set; }
        public bool Enabled { get; set; } = true;
        public bool IsSeparator { get; set; }
        public bool IsFavorite { get; set; }
        /// <summary>
        /// Created and updated times are UTC, which differs from the local-time models elsewhere.
        /// </summary>
        public ShortUrlOpenMode OpenMode { get; set; }
        public int OpenCount { get; set; }
        public DateTime? LastOpenedUtc { get; set; }
        public DateTime CreatedUtc { get; set; } = DateTime.UtcNow;
        public DateTime UpdatedUtc { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// Copies every property one by one, Id included, so the copy keeps the same identity. A
        /// property added to the class must also be added here, or Clone will drop it.
        /// </summary>
        public ShortUrlEntry Clone()
        {
            return new ShortUrlEntry
            {
                Id = Id,
                Name = Name,
                Url = Url,
                IconPath = IconPath,
                IconText = IconText,
                Group = Group,
                Tags = Tags,
                Notes = Notes,
                Workspace = Workspace,
                Order = Order,
                Enabled = Enabled,
                IsSeparator = IsSeparator,
                IsFavorite = IsFavorite,
                OpenMode = OpenMode,
                OpenCount = OpenCount,
                LastOpenedUtc = LastOpenedUtc,
                CreatedUtc = CreatedUtc,
                UpdatedUtc = UpdatedUtc
            };
        }
    }
}
