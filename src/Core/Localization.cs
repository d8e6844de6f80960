/*
 * Maps each menu key to a Vietnamese and English text pair, and L picks one of the two. The
 * language is read from SettingsManager.Current on every call, so a language change affects every
 * later lookup without any reload. A key missing from the table still yields a readable label
 * instead of an error.
 */
using BrowserPro.Models;

namespace BrowserPro.Core;

/// <summary>
/// Menu texts in the interface language chosen in the settings (Vietnamese or English).
/// </summary>
public static class Localization
{
    /// <summary>
    /// Keys are matched exactly and with case, so "Menu.newTab" counts as unknown.
    /// </summary>
    private static readonly Dictionary<string, (string Vi, string En)> Texts = new()
    {
        ["menu.newTab"] = ("Tab mới", "New tab"),
        ["menu.newIncognito"] = ("Cửa sổ ẩn danh mới", "New private window"),
        ["menu.bookmarkManage"] = ("Dấu trang", "Bookmarks"),
        ["menu.bookmarkToggle"] = ("Thêm/Bỏ dấu trang này", "Bookmark this page"),
        ["menu.history"] = ("Lịch sử", "History"),
        ["menu.downloads"] = ("Tải xuống", "Downloads"),
        ["menu.passwords"] = ("Mật khẩu", "Passwords"),
        ["menu.autofill"] = ("Tự điền đăng nhập", "Autofill login"),
        ["menu.findInPage"] = ("Tìm trong trang", "Find in page"),
        ["menu.print"] = ("In...", "Print..."),
        ["menu.savePage"] = ("Lưu trang...", "Save page..."),
        ["menu.devtools"] = ("Công cụ nhà phát triển", "Developer tools"),
        ["menu.console"] = ("Bảng điều khiển (Console)", "Console"),
        ["menu.taskManager"] = ("Trình quản lý tác vụ", "Task manager"),
        ["menu.pageInfo"] = ("Thông tin trang", "Page info"),
        ["menu.clearBrowsingData"] = ("Xóa dữ liệu duyệt web...", "Clear browsing data..."),
        ["menu.zoomIn"] = ("Phóng to", "Zoom in"),
        ["menu.zoomOut"] = ("Thu nhỏ", "Zoom out"),
        ["menu.fullScreen"] = ("Toàn màn hình", "Full screen"),
        ["menu.settings"] = ("Cài đặt", "Settings"),
        ["menu.shortcuts"] = ("Phím tắt", "Keyboard shortcuts"),
        ["menu.errorLog"] = ("Nhật ký lỗi", "Error log"),
        ["menu.about"] = ("Giới thiệu", "About"),
        ["menu.exit"] = ("Thoát", "Exit"),
    };

    /// <summary>
    /// An unknown key gives back its last part, e.g. "menu.fooBar" gives "fooBar".
    /// </summary>
    public static string L(string key)
    {
        // A null key is treated as empty and therefore is never found; any language other than
        // English gets the Vietnamese text.
        if (Texts.TryGetValue(key ?? "", out var t))
            return SettingsManager.Current.Language == UiLanguage.English ? t.En : t.Vi;
        // Keys without dots come back whole, for example "plain" gives "plain".
        var tail = (key ?? "").Split('.').Last();
        // An empty key, or one ending in a dot such as "menu.", leaves an empty tail and gives
        // "?".
        return tail.Length > 0 ? tail : "?";
    }
}
