/*
 * Lists every site permission entry held by SitePermissionsManager in a three-column list sorted
 * by host, and lets the user revoke them one host at a time or all at once. Both revoke paths call
 * SitePermissionsManager.Forget once for each distinct host. They then rebuild the whole list
 * through LoadData, so the view is always re-read from the manager rather than edited row by row.
 * Each row's Tag holds its entry, and RevokeSelected reads the host back from it.
 */
using System.Linq;
using System.Windows.Forms;
using BrowserPro.Core;

namespace BrowserPro.UI;

/// <summary>
/// Hộp thoại tóm tắt mọi quyền đã cấp cho các website (camera/mic/vị trí...).
/// Cho phép thu hồi từng site hoặc toàn bộ — dùng chung <see cref="SitePermissionsManager"/>
/// mà <see cref="PermissionModal"/> ghi vào, nên nguồn dữ liệu là duy nhất.
/// </summary>
public class PermissionsOverviewForm : Form
{
    private readonly ListView _listView;

    public PermissionsOverviewForm()
    {
        Text = "Quyền đã cấp cho các trang web";
        Width = 640;
        Height = 460;
        StartPosition = FormStartPosition.CenterParent;

        _listView = new ListView
        {
            Dock = DockStyle.Fill,
            View = View.Details,
            FullRowSelect = true,
            MultiSelect = true,
            HideSelection = false
        };
        _listView.Columns.Add("Site", 260);
        _listView.Columns.Add("Quyền", 180);
        _listView.Columns.Add("Trạng thái", 120);

        var bottomPanel = new FlowLayoutPanel
        {
            Dock = DockStyle.Bottom,
            Height = 44,
            Padding = new Padding(8)
        };

        var btnRevokeSelected = new Button { Text = "Thu hồi tất cả quyền của (các) site đã chọn", Width = 260 };
        var btnRevokeAll = new Button { Text = "Thu hồi toàn bộ", Width = 120 };
        var btnClose = new Button { Text = "Đóng", Width = 90 };

        btnRevokeSelected.Click += (_, _) => RevokeSelected();
        btnRevokeAll.Click += (_, _) => RevokeAll();
        btnClose.Click += (_, _) => Close();

        bottomPanel.Controls.Add(btnRevokeSelected);
        bottomPanel.Controls.Add(btnRevokeAll);
        bottomPanel.Controls.Add(btnClose);

        Controls.Add(_listView);
        Controls.Add(bottomPanel);
        ThemeManager.ApplyToControl(this);

        LoadData();
    }

    private void LoadData()
    {
        _listView.Items.Clear();
        // Sorting by host keeps a site's rows together. Each entry gets its own row, so a host
        // with camera and mic entries shows up twice.
        foreach (var entry in SitePermissionsManager.Entries.OrderBy(x => x.Host))
        {
            var item = new ListViewItem(entry.Host);
            item.SubItems.Add(entry.PermissionKind);
            item.SubItems.Add(entry.Allowed ? "Cho phép" : "Từ chối");
            // RevokeSelected casts this Tag back to the entry to find the host, so every row must
            // be built here with its entry attached.
            item.Tag = entry;
            _listView.Items.Add(item);
        }
    }

    private void RevokeSelected()
    {
        if (_listView.SelectedItems.Count == 0)
            return;

        // Distinct is needed because MultiSelect allows several rows of one host. For example,
        // selecting that host's camera and mic rows gives a single Forget call, and Forget drops
        // all of the host's entries, including ones that were not selected.
        var hosts = _listView.SelectedItems
            .Cast<ListViewItem>()
            .Select(i => ((Models.SitePermissionEntry)i.Tag!).Host)
            .Distinct()
            .ToList();

        foreach (var host in hosts)
            SitePermissionsManager.Forget(host);

        LoadData();
    }

    private void RevokeAll()
    {
        // With an empty list no confirmation is shown and nothing happens.
        if (_listView.Items.Count == 0)
            return;

        var answer = MessageBox.Show(this, "Thu hồi TOÀN BỘ quyền đã cấp cho mọi trang web?",
            "BrowserPro", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
        if (answer != DialogResult.Yes)
            return;

        // ToList copies the host names first, so the loop walks a fixed list rather than Entries
        // itself, which the Forget calls act on.
        foreach (var host in SitePermissionsManager.Entries.Select(e => e.Host).Distinct().ToList())
            SitePermissionsManager.Forget(host);

        LoadData();
    }
}
