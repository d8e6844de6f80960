/*
 * A captured copy of a page's markup, inline code and metadata, stored as strings, along with
 * element counts taken at capture time.
 */
using System;

namespace BrowserPro.Models
{
    public sealed class SourceWorkspaceSnapshot
    {
        /// <summary>
        /// A new GUID in "N" format serves as the id unless one is set.
        /// </summary>
        public string Id { get; set; } = Guid.NewGuid().ToString("N");
        public string Name { get; set; } = "Snapshot";
        public string Url { get; set; } = "";
        public string Title { get; set; } = "";
        public DateTime CapturedAt { get; set; } = DateTime.Now;
        public string Dom { get; set; } = "";
        public string Head { get; set; } = "";
        public string InlineJavaScript { get; set; } = "";
        public string InlineCss { get; set; } = "";
        /// <summary>
        /// Defaults to an empty JSON array, so it parses even before any metadata is captured.
        /// </summary>
        public string MetaJson { get; set; } = "[]";
        public int ElementCount { get; set; }
        public int ScriptCount { get; set; }
        public int StyleCount { get; set; }
        public int ImageCount { get; set; }
        public int LinkCount { get; set; }
        public string Notes { get; set; } = "";
    }
}
