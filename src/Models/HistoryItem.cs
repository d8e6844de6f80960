/*
 * Session records: a named group of saved tab states, the state of one tab, and the details of one
 * backup file.
 */
using System;

namespace BrowserPro.Models
{
    public class NamedSession
    {
        public string Name { get; set; } = string.Empty;
        public DateTime SavedAt { get; set; } = DateTime.Now;
        public System.Collections.Generic.List<SessionTabState> Tabs { get; set; } = new System.Collections.Generic.List<SessionTabState>();
    }

    public class SessionTabState
    {
        public string Url { get; set; } = string.Empty;
        public bool IsPinned { get; set; }
        public bool IsMuted { get; set; }
    }

    public class SessionBackupInfo
    {
        public string FilePath { get; set; } = string.Empty;
        /// <summary>
        /// Derived from FilePath on each read, so it is never stored apart from it.
        /// </summary>
        public string FileName => System.IO.Path.GetFileName(FilePath);
        public DateTime SavedAt { get; set; }
        public long SizeBytes { get; set; }
        public int TabCount { get; set; }

        public override string ToString()
        {
            // Shows a day-first date with a 24-hour time, the tab count and the file name. The
            // word "tab" is not pluralised.
            return $"{SavedAt:dd/MM/yyyy HH:mm:ss} — {TabCount} tab — {FileName}";
        }
    }
}
