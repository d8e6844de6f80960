/*
 * Shows browsing history in a list that can be searched as you type and narrowed by site, and lets
 * the user open, delete, clear by date range or export entries. BuildUi creates the controls and
 * fills the site filter, then LoadData fills the list; every change to the search text or site
 * filter reloads the list. Each list row keeps its HistoryEntry in Tag, and the open and delete
 * actions read the entry back from there. Open and delete act on the MainForm owner and on
 * HistoryManager.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using BrowserPro.Core;
using BrowserPro.Models;

namespace BrowserPro.UI;

public class HistoryForm : Form
{
    /// <summary>
    /// Target for opening entries, either in the current tab or in a new one.
    /// </summary>
    private readonly MainForm _owner;
    private ListView _listView;
    private TextBox _searchBox;
    private ComboBox _domainFilter;

    public HistoryForm(MainForm owner)
    {
        _owner = owner;
        Text = "Lịch sử duyệt web";
        Width = 780;
        Height = 520;
        StartPosition = FormStartPosition.CenterParent;

        // BuildUi must run before LoadData, because LoadData reads _domainFilter.SelectedIndex and
        // writes to _listView.
        BuildUi();
        LoadData();
    }

    private void BuildUi()
    {
        var searchPanel = new TableLayoutPanel
        {
            Dock = DockStyle.Top, Height = 32, ColumnCount = 2
        };
        searchPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 65));
        searchPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 35));

        _searchBox = new TextBox { Dock = DockStyle.Fill, Margin = new Padding(8, 4, 4, 4) };
        // Each keystroke reloads the list with the current text as the query.
        _searchBox.TextChanged += (s, e) => LoadData(_searchBox.Text);
        _domainFilter = new ComboBox { Dock = DockStyle.Fill, Margin = new Padding(4, 4, 8, 4), DropDownStyle = ComboBoxStyle.DropDownList };
        // Changing the site filter reloads the list and keeps the current search text.
        _domainFilter.SelectedIndexChanged += (s, e) => LoadData(_searchBox.Text);
        searchPanel.Controls.Add(_searchBox, 0, 0);
        searchPanel.Controls.Add(_domainFilter, 1, 0);

        _listView = new ListView
        {
            Dock = DockStyle.Fill,
            View = View.Details,
            FullRowSelect = true,
            MultiSelect = false,
            HideSelection = false
        };
        _listView.Columns.Add("Tiêu đề", 300);
        _listView.Columns.Add("URL", 300);
        _listView.Columns.Add("Thời gian", 150);
        _listView.DoubleClick += (s, e) => OpenSelected(false);

        var bottomPanel = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 44, Padding = new Padding(8), AutoSize = true, WrapContents = false };
        var btnOpen = new Button { Text = "Mở", Width = 80 };
        var btnOpenNew = new Button { Text = "Mở ở tab mới", Width = 100 };
        var btnDelete = new Button { Text = "Xóa mục này", Width = 100 };
        var btnClearRange = new Button { Text = "Xóa theo khoảng thời gian...", Width = 190 };
        var btnExport = new Button { Text = "Xuất CSV...", Width = 90 };
        var btnClose = new Button { Text = "Đóng", Width = 80 };

        btnOpen.Click += (s, e) => OpenSelected(false);
        btnOpenNew.Click += (s, e) => OpenSelected(true);
        btnDelete.Click += (s, e) => DeleteSelected();
        btnClearRange.Click += (s, e) => ShowClearRangeMenu(btnClearRange);
        btnExport.Click += (s, e) => ExportCsv();
        btnClose.Click += (s, e) => Close();

        bottomPanel.Controls.Add(btnOpen);
        bottomPanel.Controls.Add(btnOpenNew);
        bottomPanel.Controls.Add(btnDelete);
        bottomPanel.Controls.Add(btnClearRange);
        bottomPanel.Controls.Add(btnExport);
        bottomPanel.Controls.Add(btnClose);

        // The Fill list view is added first so that the docked Top and Bottom panels, added after
        // it, take their edges first and the list fills the space left between them.
        Controls.Add(_listView);
        Controls.Add(bottomPanel);
        Controls.Add(searchPanel);

        ThemeManager.ApplyToControl(this);
        // Fills the site filter and selects an item, which fires SelectedIndexChanged and loads
        // the list once before the constructor's own LoadData call.
        RefreshDomainFilter();
    }

    private void RefreshDomainFilter()
    {
        // Remembers the current host so it can be selected again after the items are rebuilt.
        string? selected = _domainFilter.SelectedItem as string;
        _domainFilter.Items.Clear();
        _domainFilter.Items.Add("(Tất cả site)");

        // Gets the distinct hosts of all entries whose URL parses as absolute, ignoring case and
        // sorted. Entries whose URL cannot be parsed add no host.
        var domains = HistoryManager.Entries
            .Select(h => Uri.TryCreate(h.Url, UriKind.Absolute, out var u) ? u.Host : null)
            .Where(h => !string.IsNullOrEmpty(h))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(h => h)
            .ToList();
        foreach (string d in domains)
            _domainFilter.Items.Add(d);

        // If the previous host still exists, for example after clearing only today's history, it
        // is selected again. Otherwise, or when nothing was selected, index 0 is chosen.
        int persistedSelectionIndex = selected == null ? -1 : _domainFilter.Items.IndexOf(selected);
        _domainFilter.SelectedIndex = persistedSelectionIndex >= 0 ? persistedSelectionIndex : 0;
    }

    private void LoadData(string? query = null)
    {
        _listView.Items.Clear();
        // Reads at most 500 entries, either the first 500 from HistoryManager.Entries or up to 500
        // search results. The site filter is applied after this limit, so a site can show fewer
        // rows than it has matches.
        var data = string.IsNullOrWhiteSpace(query)
            ? HistoryManager.Entries.Take(500).ToList()
            : HistoryManager.Search(query, 500);

        // Index 0 is the placeholder item that means no host filter.
        string? domainFilter = _domainFilter.SelectedIndex > 0 ? _domainFilter.SelectedItem as string : null;
        if (domainFilter != null)
        {
            data = data.Where(h => Uri.TryCreate(h.Url, UriKind.Absolute, out var u)
                && string.Equals(u.Host, domainFilter, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        foreach (var entry in data)
        {
            // Falls back to the URL when the title is blank, so the first column is never empty.
            var item = new ListViewItem(string.IsNullOrWhiteSpace(entry.Title) ? entry.Url : entry.Title);
            item.SubItems.Add(entry.Url);
            item.SubItems.Add(entry.VisitedAt.ToString("dd/MM/yyyy HH:mm"));
            item.Tag = entry;
            _listView.Items.Add(item);
        }
    }

    private void OpenSelected(bool newTab = false)
    {
        if (_listView.SelectedItems.Count == 0) return;
        var entry = (HistoryEntry)_listView.SelectedItems[0].Tag;
        if (newTab) _owner.OpenInNewTab(entry.Url);
        else _owner.NavigateCurrentTabTo(entry.Url);
        // Opening in the current tab closes this form. Opening in a new tab leaves it open so the
        // user can open more entries.
        if (!newTab) Close();
    }

    private void ShowClearRangeMenu(Control anchor)
    {
        var menu = new ContextMenuStrip();
        menu.Items.Add("Hôm nay", null, (s, e) => ClearSince(DateTime.Today));
        menu.Items.Add("Hôm qua và hôm nay", null, (s, e) => ClearSince(DateTime.Today.AddDays(-1)));
        // Each range starts at midnight. For example, this item clears from the start of the day
        // seven days before today.
        menu.Items.Add("7 ngày qua", null, (s, e) => ClearSince(DateTime.Today.AddDays(-7)));
        menu.Items.Add("30 ngày qua", null, (s, e) => ClearSince(DateTime.Today.AddDays(-30)));
        menu.Items.Add(new ToolStripSeparator());
        // DateTime.MinValue is the marker that ClearSince uses for clearing all history.
        menu.Items.Add("Toàn bộ lịch sử", null, (s, e) => ClearSince(DateTime.MinValue));
        menu.Show(anchor, new System.Drawing.Point(0, anchor.Height));
    }

    private void ClearSince(DateTime from)
    {
        var label = from == DateTime.MinValue ? "toàn bộ lịch sử" : $"lịch sử từ {from:dd/MM/yyyy} đến nay";
        // Nothing is deleted unless the user answers Yes.
        if (MessageBox.Show(this, $"Xóa {label}?", "Xác nhận", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
            return;

        if (from == DateTime.MinValue) HistoryManager.ClearAll();
        else HistoryManager.RemoveSince(from);
        // The site filter is rebuilt because clearing may remove every entry for a host, and then
        // the list is reloaded with the current search text.
        RefreshDomainFilter();
        LoadData(_searchBox.Text);
    }

    private void ExportCsv()
    {
        using var dialog = new SaveFileDialog
        {
            Filter = "CSV (*.csv)|*.csv",
            FileName = "browserpro-history.csv"
        };
        if (dialog.ShowDialog(this) != DialogResult.OK) return;
        // A failed export is reported in a message box and the form stays open.
        try
        {
            HistoryManager.ExportCsv(dialog.FileName);
            MessageBox.Show(this, "Đã xuất lịch sử ra CSV.", "BrowserPro");
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, "Lỗi: " + ex.Message, "BrowserPro");
        }
    }

    private void DeleteSelected()
    {
        if (_listView.SelectedItems.Count == 0) return;
        var entry = (HistoryEntry)_listView.SelectedItems[0].Tag;
        // The list is reloaded afterwards. The site filter is not rebuilt here.
        HistoryManager.Remove(entry);
        LoadData(_searchBox.Text);
    }
}
