/*
 * Per-host counts of blocked items, grouped by category.
 */
using System;

namespace BrowserPro.Models
{
    public class PrivacyStatEntry
    {
        public string Host { get; set; } = "";
        public int AdsBlocked { get; set; }
        public int ImagesBlocked { get; set; }
        public int TrackersBlocked { get; set; }
        /// <summary>
        /// Computed on each read as the sum of the three counters, so it cannot drift from them.
        /// </summary>
        public int Total => AdsBlocked + ImagesBlocked + TrackersBlocked;
        public DateTime LastBlockedAt { get; set; } = DateTime.Now;
    }
}
