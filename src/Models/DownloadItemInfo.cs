/*
 * Progress record for one WebView2 download, with the percentage derived from the byte counts.
 */
using System;
using Microsoft.Web.WebView2.Core;

namespace BrowserPro.Models
{
    public class DownloadItemInfo
    {
        public string FileName { get; set; } = string.Empty;
        public string FullPath { get; set; } = string.Empty;
        public string Url { get; set; } = string.Empty;
        public long TotalBytes { get; set; }
        public long ReceivedBytes { get; set; }
        public DownloadState State { get; set; }
        public DateTime StartedAt { get; set; } = DateTime.Now;
        /// <summary>
        /// Gives 0 when the total is unknown or zero and caps at 100. For example, 512 of 2048
        /// bytes gives 25, with the long division truncating.
        /// </summary>
        public int PercentComplete => TotalBytes <= 0 ? 0 : (int)Math.Min(100, ReceivedBytes * 100 / TotalBytes);
    }
}
