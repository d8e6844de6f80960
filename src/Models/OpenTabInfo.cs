/*
 * Snapshot of one open tab's display and state flags, with its position held in Index.
 */
using System;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace BrowserPro.Models
{
    public sealed class OpenTabInfo
    {
        public int Index { get; set; }
        /// <summary>
        /// The default title is used until a page title is set.
        /// </summary>
        public string Title { get; set; } = "Trang mới";
        public string Url { get; set; } = "";
        public bool IsPinned { get; set; }
        public bool IsMuted { get; set; }
        public bool IsDiscarded { get; set; }
        public string GroupName { get; set; } = "";
    }
}
