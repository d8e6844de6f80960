/*
 * Searches every loaded source text line by line for a plain substring or a regular expression,
 * and lists each matching line with its source key, 1-based line number and a trimmed preview.
 * Buttons, Enter, Escape and Ctrl+F drive RunSearch, CopySelected and Close, and a preset query is
 * searched as soon as the form is shown. Each result's Tag carries a (key, line) tuple that
 * ActivateSelected hands to ResultActivated on double-click.
 */
using System.Text.RegularExpressions;

namespace BrowserPro.UI
{
    /// <summary>
    /// Tìm kiếm trên toàn bộ nội dung source đã nạp ở tab Source.
    /// Double-click vào một kết quả để yêu cầu mở đúng dòng đó.
    /// </summary>
    public partial class SourceSearchForm : Form
    {
        /// <summary>
        /// Maps a source key to its full text. It is only read here, and results follow the
        /// dictionary's own enumeration order.
        /// </summary>
        private readonly IReadOnlyDictionary<string, string> _sources;

        /// <summary>Yêu cầu mở kết quả: (entryKey, lineNumber).</summary>
        public event Action<string, int>? ResultActivated;

        public SourceSearchForm(IReadOnlyDictionary<string, string> sources, string initialQuery = "")
        {
            _sources = sources;
            InitializeComponent();
            BrowserPro.Core.ThemeManager.ApplyToControl(this);
			txtQuery.Text = initialQuery;

            btnSearch.Click += (_, _) => RunSearch();
            btnClose.Click += (_, _) => Close();
            btnCopy.Click += (_, _) => CopySelected();
            txtQuery.KeyDown += (_, e) =>
            {
                if (e.KeyCode == Keys.Enter) { e.SuppressKeyPress = true; RunSearch(); }
            };
            results.DoubleClick += (_, _) => ActivateSelected();
            KeyDown += (_, e) =>
            {
                if (e.KeyCode == Keys.Escape) Close();
                if (e.Control && e.KeyCode == Keys.F) { txtQuery.Focus(); txtQuery.SelectAll(); }
            };

            Shown += (_, _) =>
            {
                txtQuery.Focus();
                if (txtQuery.TextLength > 0) RunSearch();
            };
        }

        private void RunSearch()
        {
            // Every exit path below calls EndUpdate to balance this BeginUpdate, including the
            // empty-query and regex-error returns.
            results.BeginUpdate();
            results.Items.Clear();

            string query = txtQuery.Text;
            if (string.IsNullOrEmpty(query))
            {
                results.EndUpdate();
                lblStatus.Text = "Chưa nhập từ khóa.";
                return;
            }

            Regex? regex = null;
            if (chkRegex.Checked)
            {
                try
                {
                    // A bad pattern throws here and is shown in the status label instead of
                    // searching. The 150 ms timeout bounds each IsMatch call on one line.
                    regex = new Regex(query,
                        (chkCase.Checked ? RegexOptions.None : RegexOptions.IgnoreCase),
                        TimeSpan.FromMilliseconds(150));
                }
                catch (Exception ex)
                {
                    results.EndUpdate();
                    lblStatus.Text = "Regex lỗi: " + ex.Message;
                    return;
                }
            }

            StringComparison cmp = chkCase.Checked ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            int matches = 0;

            foreach (var kv in _sources)
            {
                // CRLF is folded to LF first so Windows text leaves no trailing \r on each line. A
                // null text is searched as a single empty line.
                string[] lines = (kv.Value ?? "").Replace("\r\n", "\n").Split('\n');
                for (int i = 0; i < lines.Length; i++)
                {
                    // Caps the list at 5000 items. Once that is reached, the loop for each
                    // remaining source stops at its first line, so nothing more is added.
                    if (matches >= 5000) break;

                    bool hit;
                    try
                    {
                        hit = regex != null
                            ? regex.IsMatch(lines[i])
                            : lines[i].Contains(query, cmp);
                    }
                    catch (RegexMatchTimeoutException ex)
                    {
                        results.EndUpdate();
                        lblStatus.Text = "Regex lỗi: " + ex.Message;
                        return;
                    }
                    if (!hit) continue;

                    string preview = lines[i].Trim();
                    if (preview.Length > 600) preview = preview.Substring(0, 600);

                    var item = new ListViewItem(kv.Key);
                    item.SubItems.Add((i + 1).ToString());
                    item.SubItems.Add(preview);
                    item.Tag = (kv.Key, i + 1);
                    results.Items.Add(item);
                    matches++;
                }
            }

            results.EndUpdate();
            lblStatus.Text = $"{matches:N0} kết quả trong {_sources.Count:N0} nguồn";
        }

        private void ActivateSelected()
        {
            if (results.SelectedItems.Count == 0) return;
            // Only the first selected row is activated, even when several are selected. The
            // pattern match unpacks the (key, line) tuple stored in RunSearch.
            if (results.SelectedItems[0].Tag is (string key, int line))
                ResultActivated?.Invoke(key, line);
        }

        private void CopySelected()
        {
            if (results.SelectedItems.Count == 0) return;
            // Each selected row becomes key:line, two spaces, then the preview (for example
            // main.js:12  var x = 1;), and the rows are joined with line breaks.
            string text = string.Join(Environment.NewLine,
                results.SelectedItems.Cast<ListViewItem>().Select(i =>
                    $"{i.Text}:{i.SubItems[1].Text}  {i.SubItems[2].Text}"));
            if (text.Length > 0) Clipboard.SetText(text);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) components?.Dispose();
            base.Dispose(disposing);
        }
    }
}
