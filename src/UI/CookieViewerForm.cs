/*
 * Lists the cookies that WebView2 returns for one page URL and lets the user delete one or all of
 * them. LoadDataAsync rebuilds the ListView from the cookie manager and stores each
 * CoreWebView2Cookie in its row's Tag so deletion can pass the same object back. Read and delete
 * failures are shown in a message box instead of propagating.
 */
using Microsoft.Web.WebView2.Core;
using BrowserPro.Core;

namespace BrowserPro.UI;

public class CookieViewerForm : Form
{
    private readonly CoreWebView2 _core;
    /// <summary>
    /// Fixed at construction, so every load and delete works on this URL even if the tab navigates
    /// afterwards.
    /// </summary>
    private readonly string _pageUrl;
    private readonly ListView _listView;

    public CookieViewerForm(CoreWebView2 core, string pageUrl)
    {
        _core = core;
        _pageUrl = pageUrl;
        Text = "Cookie của trang này";
        Width = 640;
        Height = 440;
        StartPosition = FormStartPosition.CenterParent;

        _listView = new ListView
        {
            Dock = DockStyle.Fill,
            View = View.Details,
            FullRowSelect = true,
            MultiSelect = false,
            HideSelection = false
        };
        _listView.Columns.Add("Tên", 180);
        _listView.Columns.Add("Domain", 160);
        _listView.Columns.Add("Hết hạn", 140);
        _listView.Columns.Add("HttpOnly", 70);

        var bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 44, Padding = new Padding(8) };
        var btnDelete = new Button { Text = "Xóa cookie này", Width = 120 };
        var btnDeleteAll = new Button { Text = "Xóa tất cả cookie của site", Width = 190 };
        var btnRefresh = new Button { Text = "Làm mới", Width = 90 };
        var btnClose = new Button { Text = "Đóng", Width = 90 };
        btnDelete.Click += (_, _) => DeleteSelected();
        btnDeleteAll.Click += async (_, _) => await DeleteAllAsync();
        btnRefresh.Click += async (_, _) => await LoadDataAsync();
        btnClose.Click += (_, _) => Close();
        bottom.Controls.Add(btnDelete);
        bottom.Controls.Add(btnDeleteAll);
        bottom.Controls.Add(btnRefresh);
        bottom.Controls.Add(btnClose);

        Controls.Add(_listView);
        Controls.Add(bottom);
        ThemeManager.ApplyToControl(this);

        Load += async (_, _) => await LoadDataAsync();
    }

    private async Task LoadDataAsync()
    {
        try
        {
            var cookies = await _core.CookieManager.GetCookiesAsync(_pageUrl);
            // Cleared only after the fetch succeeds, so a failed refresh leaves the previous rows
            // on screen.
            _listView.Items.Clear();
            foreach (var c in cookies)
            {
                var item = new ListViewItem(c.Name);
                item.SubItems.Add(c.Domain);
                // Session cookies have no expiry to show, so they get a fixed label instead of a
                // date.
                item.SubItems.Add(c.IsSession ? "(hết khi đóng trình duyệt)" : FormatExpires(c.Expires));
                item.SubItems.Add(c.IsHttpOnly ? "Có" : "Không");
                // DeleteSelected reads the cookie back from here, so every row must carry one.
                item.Tag = c;
                _listView.Items.Add(item);
            }
            Text = $"Cookie của trang này ({cookies.Count})";
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, "Không đọc được cookie: " + ex.Message, "BrowserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    private static string FormatExpires(DateTime expires)
    {
        try
        {
            // DateTime.MinValue is treated as "no known expiry" and shown with the same label used
            // when formatting fails.
            if (expires == DateTime.MinValue) return "(không xác định)";
            return expires.ToLocalTime().ToString("dd/MM/yyyy HH:mm");
        }
        catch { return "(không xác định)"; }
    }

    private void DeleteSelected()
    {
        if (_listView.SelectedItems.Count == 0) return;
        // Every row's Tag is set in LoadDataAsync, which is why the null-forgiving cast holds.
        var cookie = (CoreWebView2Cookie)_listView.SelectedItems[0].Tag!;
        try
        {
            _core.CookieManager.DeleteCookie(cookie);
            // Removes only the row locally instead of reloading, and only after the delete call
            // did not throw.
            _listView.Items.Remove(_listView.SelectedItems[0]);
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, "Không xóa được cookie: " + ex.Message, "BrowserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    private async Task DeleteAllAsync()
    {
        // Anything other than Yes, including closing the dialog, cancels.
        var confirm = MessageBox.Show(this, "Xóa tất cả cookie của site này? Bạn có thể bị đăng xuất khỏi trang.", "Xác nhận", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
        if (confirm != DialogResult.Yes) return;
        try
        {
            // Fetches a fresh list instead of using the displayed rows, so cookies set since the
            // last load are deleted too; the reload then shows whatever remains.
            var cookies = await _core.CookieManager.GetCookiesAsync(_pageUrl);
            foreach (var c in cookies)
                _core.CookieManager.DeleteCookie(c);
            await LoadDataAsync();
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, "Không xóa được cookie: " + ex.Message, "BrowserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
