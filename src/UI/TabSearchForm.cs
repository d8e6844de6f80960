/*
 * Lists the owner's open tabs in a searchable grid and passes the chosen action back to the owner
 * by tab index. The list from GetOpenTabInfos is kept in _allTabs and reloaded when the form is
 * shown, when Refresh is clicked, and after every action. ApplyFilter rebuilds the list view from
 * that snapshot on each keystroke. Each row carries its OpenTabInfo in Tag, so WithSelected takes
 * the tab's Index from the row itself rather than from the row's position in the filtered view.
 */
using BrowserPro.Core;
using BrowserPro.Models;

using System.Windows.Forms;

namespace BrowserPro.UI
{
    public partial class TabSearchForm : Form
    {
        private readonly MainForm _owner;
        /// <summary>
        /// Empty until the Shown handler runs RefreshTabs, so filtering before then just shows no
        /// rows and "0/0 tab".
        /// </summary>
        private List<OpenTabInfo> _allTabs = new();

        public TabSearchForm(MainForm owner)
        {
            _owner = owner;
            InitializeComponent();
            ThemeManager.ApplyToControl(this);

            txtSearch.TextChanged += (_, _) => ApplyFilter();
            lvTabs.DoubleClick += (_, _) => ActivateSelected();
            btnActivate.Click += (_, _) => ActivateSelected();
            btnDuplicate.Click += (_, _) => WithSelected(x => _owner.DuplicateTabFromManager(x.Index));
            btnPin.Click += (_, _) => WithSelected(x => _owner.TogglePinFromManager(x.Index));
            btnMute.Click += (_, _) => WithSelected(x => _owner.ToggleMuteFromManager(x.Index));
            btnCloseTab.Click += (_, _) => WithSelected(x => _owner.CloseTabFromManager(x.Index));
            btnRefresh.Click += (_, _) => RefreshTabs();
            btnClose.Click += (_, _) => Close();
            // Loading waits for Shown so the owner is queried once the dialog is on screen, and
            // focus then goes to the search box.
            Shown += (_, _) =>
            {
                RefreshTabs();
                txtSearch.Focus();
            };
        }

        private void RefreshTabs()
        {
            _allTabs = _owner.GetOpenTabInfos().ToList();
            ApplyFilter();
        }

        private void ApplyFilter()
        {
            var q = txtSearch.Text.Trim();
            // The query is trimmed first, so an all-space query shows every tab. Otherwise a tab
            // matches when its title, full URL, host or group name contains the query, ignoring
            // case.
            var filtered = string.IsNullOrEmpty(q)
                ? _allTabs
                : _allTabs.Where(x => x.Title.Contains(q, StringComparison.OrdinalIgnoreCase)
                    || x.Url.Contains(q, StringComparison.OrdinalIgnoreCase)
                    || GetHost(x.Url).Contains(q, StringComparison.OrdinalIgnoreCase)
                    || x.GroupName.Contains(q, StringComparison.OrdinalIgnoreCase)).ToList();

            lvTabs.BeginUpdate();
            lvTabs.Items.Clear();
            foreach (var tab in filtered)
            {
                // Empty parts are dropped before joining so no stray separators appear. For
                // example, a pinned, muted tab gives "Ghim · Tắt tiếng", and a tab with no flags
                // falls back to "Hoạt động".
                var state = string.Join(" · ",
                    new[] { tab.IsPinned ? "Ghim" : "", tab.IsMuted ? "Tắt tiếng" : "", tab.IsDiscarded ? "Ngủ" : "" }
                    .Where(s => s.Length > 0));
                if (state.Length == 0) state = "Hoạt động";

                var item = new ListViewItem(tab.Title) { Tag = tab };
                item.SubItems.Add(GetHost(tab.Url));
                item.SubItems.Add(tab.GroupName);
                item.SubItems.Add(state);
                lvTabs.Items.Add(item);
            }
            lvTabs.EndUpdate();
            // Shows matches over total, e.g. "3/12 tab".
            lblCount.Text = $"{filtered.Count}/{_allTabs.Count} tab";
            // The top match is preselected so Enter or Activate works without a click. When
            // nothing matches, no row is selected and WithSelected does nothing.
            if (lvTabs.Items.Count > 0) lvTabs.Items[0].Selected = true;
        }

        private void ActivateSelected()
        {
            WithSelected(x => _owner.ActivateTabFromManager(x.Index));
            // Close runs even when no row was selected, so Enter on an empty list just closes the
            // dialog.
            Close();
        }

        private void WithSelected(Action<OpenTabInfo> action)
        {
            if (lvTabs.SelectedItems.Count == 0) return;
            if (lvTabs.SelectedItems[0].Tag is not OpenTabInfo tab) return;
            action(tab);
            // Reloads after each action because duplicating, closing or pinning changes the
            // owner's tabs, and the Index values in the rows come from the old snapshot.
            RefreshTabs();
        }

        private static string GetHost(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri)) return url;
            return uri.Host;
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // These keys are handled at form level before the text box gets them, so Enter
            // activates the selected tab even while typing in the search box.
            if (keyData == Keys.Escape) { Close(); return true; }
            if (keyData == Keys.Enter) { ActivateSelected(); return true; }
            return base.ProcessCmdKey(ref msg, keyData);
        }
    }
}
