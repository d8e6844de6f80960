/*
 * A named set of saved tabs, each stored as a title and URL pair.
 */
using System;
using System.Collections.Generic;

namespace BrowserPro.Models
{
    public class WorkspaceEntry
    {
        public string Id { get; set; } = Guid.NewGuid().ToString("N");
        public string Name { get; set; } = "Workspace";
        public DateTime UpdatedAt { get; set; } = DateTime.Now;
        public List<WorkspaceTabEntry> Tabs { get; set; } = new();
        /// <summary>
        /// Shows the name with the tab count. The word "tab" is not pluralised.
        /// </summary>
        public override string ToString() => $"{Name} ({Tabs.Count} tab)";
    }

    public class WorkspaceTabEntry
    {
        public string Title { get; set; } = "";
        public string Url { get; set; } = "";
    }
}
