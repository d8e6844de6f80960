/*
 * Shows a fixed list of keyboard shortcuts in a two-column ListView with a close button below it.
 * The shortcuts come from a static table of key text and description pairs, and each pair becomes
 * one row in table order. The list is for display only; nothing here binds or handles keys.
 */
using BrowserPro.Core;

namespace BrowserPro.UI;

public class ShortcutsCheatSheetForm : Form
{
    /// <summary>
    /// The array order is the display order. Editing an entry changes only what the sheet shows,
    /// not which keys the browser responds to.
    /// </summary>
    private static readonly (string Key, string Action)[] Shortcuts =
    [
        ("Ctrl+T", "Mở tab mới"),
        ("Ctrl+W", "Đóng tab hiện tại"),
        ("Ctrl+Shift+T", "Mở lại tab vừa đóng"),
        ("Ctrl+Tab / Ctrl+Shift+Tab", "Chuyển sang tab kế tiếp / trước đó"),
        ("Ctrl+L", "Chọn thanh địa chỉ"),
        ("Ctrl+D", "Bookmark trang hiện tại"),
        ("Ctrl+H", "Mở lịch sử duyệt web"),
        ("Ctrl+J", "Mở trình quản lý tải xuống"),
        ("Ctrl+Shift+D", "Mở Video / Media Detector"),
        ("Ctrl+Shift+Space", "Mở Productivity Hub Pro"),
        ("Ctrl+Alt+S", "Mở Session Center Pro"),
        ("Ctrl+Shift+N", "Mở cửa sổ ẩn danh mới"),
        ("Ctrl+F", "Tìm kiếm trong trang"),
        ("Ctrl+U", "Xem mã nguồn trang"),
        ("Ctrl+P", "In trang (xuất PDF)"),
        ("Ctrl+S", "Lưu trang xuống máy"),
        ("F11", "Toàn màn hình"),
        ("F12", "Mở DevTools (công cụ cho lập trình viên)"),
        ("F5 / Ctrl+R", "Tải lại trang"),
        ("Alt+←  /  Alt+→", "Quay lại / tiến tới"),
        ("Ctrl+ +  /  Ctrl+ -", "Phóng to / thu nhỏ trang"),
        ("Ctrl+/", "Hiện bảng phím tắt này")
    ];

    public ShortcutsCheatSheetForm()
    {
        Text = "Phím tắt BrowserPro";
        Width = 520;
        Height = 560;
        StartPosition = FormStartPosition.CenterParent;

        var listView = new ListView
        {
            Dock = DockStyle.Fill,
            View = View.Details,
            FullRowSelect = true,
            GridLines = true
        };
        listView.Columns.Add("Phím tắt", 220);
        listView.Columns.Add("Chức năng", 260);

        // The key text becomes the row's first-column text, and the action is added as a sub-item
        // shown in the second column.
        foreach (var (key, action) in Shortcuts)
        {
            var item = new ListViewItem(key);
            item.SubItems.Add(action);
            listView.Items.Add(item);
        }

        var btnClose = new Button { Text = "Đóng", Dock = DockStyle.Bottom, Height = 36 };
        btnClose.Click += (_, _) => Close();

        Controls.Add(listView);
        Controls.Add(btnClose);
        // The theme is applied after both controls have been added, so they are already on the
        // form when ThemeManager.ApplyToControl runs.
        ThemeManager.ApplyToControl(this);
    }
}
