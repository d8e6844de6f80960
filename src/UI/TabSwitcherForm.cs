/*
 * Builds, entirely in code, a picker over (title, URL) pairs and reports the choice through
 * SelectedIndex and DialogResult. Filter rebuilds the ListBox together with _filteredIndexes, so
 * that list row i maps back to original tab index _filteredIndexes[i]. Accept translates the
 * selected row through that map. The caller reads SelectedIndex after the dialog closes; it stays
 * -1 unless Accept set OK.
 */
using BrowserPro.Core;

using System.Windows.Forms;

namespace BrowserPro.UI
{
    /// <summary>
    /// Hộp thoại nhanh chuyển tab: tìm kiếm theo tên/URL và chọn tab.
    /// </summary>
    public class TabSwitcherForm : Form
    {
        /// <summary>
        /// ToList builds the form's own list, so later changes to the caller's list do not shift
        /// the indices reported back.
        /// </summary>
        private readonly List<(string Title, string Url)> _allTabs;
        private readonly TextBox _searchBox;
        private readonly ListBox _listBox;
        public int SelectedIndex { get; private set; } = -1;
        /// <summary>
        /// Parallel to the ListBox rows. For tabs A, B and C where only B and C match, this holds
        /// [1, 2], and picking the first row reports 1.
        /// </summary>
        private readonly List<int> _filteredIndexes = new();

        public TabSwitcherForm(IReadOnlyList<(string Title, string Url)> tabs)
        {
            _allTabs = tabs.ToList();
            Text = "Chuyển tab nhanh";
            FormBorderStyle = FormBorderStyle.FixedSingle;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ClientSize = new System.Drawing.Size(480, 360);
            ShowInTaskbar = false;

            _searchBox = new TextBox { Left = 12, Top = 12, Width = 456 };
            _searchBox.TextChanged += (s, e) => Filter(_searchBox.Text);
            // Down moves from the search box into the list with the first row selected. Enter
            // accepts straight from the search box, and SuppressKeyPress keeps that key from also
            // reaching the text box.
            _searchBox.KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Down)
                {
                    if (_listBox.Items.Count > 0)
                    {
                        _listBox.Focus();
                        _listBox.SelectedIndex = 0;
                    }
                    e.Handled = true;
                }
                else if (e.KeyCode == Keys.Enter)
                {
                    Accept();
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                }
            };

            // The search box handler above refers to _listBox, which is fine because that handler
            // runs only after construction has assigned it.
            _listBox = new ListBox { Left = 12, Top = 40, Width = 456, Height = 270 };
            _listBox.DoubleClick += (s, e) => Accept();
            _listBox.KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Enter)
                {
                    Accept();
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                }
            };

            var btnOpen = new Button { Text = "Mở", Left = 296, Top = 320, Width = 80 };
            // Its DialogResult closes the form as Cancel, and CancelButton also maps Escape to
            // this button.
            var btnCancel = new Button { Text = "Hủy", Left = 388, Top = 320, Width = 80, DialogResult = DialogResult.Cancel };
            btnOpen.Click += (s, e) => Accept();
            CancelButton = btnCancel;

            Controls.Add(_searchBox);
            Controls.Add(_listBox);
            Controls.Add(btnOpen);
            Controls.Add(btnCancel);
            ThemeManager.ApplyToControl(this);
            // Load fills the list with every tab by filtering on an empty query.
            Load += (s, e) =>
            {
                Filter("");
                _searchBox.Focus();
            };
        }

        private void Filter(string query)
        {
            _listBox.Items.Clear();
            _filteredIndexes.Clear();
            for (int i = 0; i < _allTabs.Count; i++)
            {
                var (title, url) = _allTabs[i];
                // Only an empty or whitespace query counts as "show all". Any other query is
                // matched as typed, with no trimming, against the title or the URL, ignoring case.
                if (string.IsNullOrWhiteSpace(query) ||
                    title.Contains(query, StringComparison.OrdinalIgnoreCase) ||
                    url.Contains(query, StringComparison.OrdinalIgnoreCase))
                {
                    // The text is for display only. Rows map back to tabs through
                    // _filteredIndexes, so duplicate titles or URLs do not mix up the result.
                    _listBox.Items.Add(title + "   —   " + url);
                    _filteredIndexes.Add(i);
                }
            }
            if (_listBox.Items.Count > 0)
                _listBox.SelectedIndex = 0;
        }

        private void Accept()
        {
            int idx = _listBox.SelectedIndex;
            // ListBox.SelectedIndex is -1 when no row is selected. In that case, or on an empty
            // list, accepting closes the dialog as Cancel.
            if (idx >= 0 && idx < _filteredIndexes.Count)
            {
                SelectedIndex = _filteredIndexes[idx];
                DialogResult = DialogResult.OK;
            }
            else
            {
                DialogResult = DialogResult.Cancel;
            }
            Close();
        }
    }
}
