/*
 * Two tabs, one for named sessions and one for backup files, each a list with a row of buttons
 * built by Page. Every list row keeps its NamedSession or SessionBackupInfo in Tag. The Selected
 * properties read it back, so each action works on the single selected row or returns silently
 * when there is none. Actions that change stored data end in Done, which reports in the status
 * strip and rebuilds both lists from SessionManager. Opening actions only set the status, since
 * they hand tabs to MainForm.OpenSessionStatesAsync without awaiting it.
 */
using BrowserPro.Core;
using BrowserPro.Models;

namespace BrowserPro.UI;

/// <summary>
/// Named sessions and automatic session backups of SessionManager: save the open tabs under a name,
/// open, rename, duplicate, delete, export / import, and restore or delete a backup.
/// </summary>
public class SessionCenterForm : Form
{
    /// <summary>
    /// Supplies the current tabs to save and opens restored tabs.
    /// </summary>
    private readonly MainForm _owner;
    private readonly ListView _named = NewList(("Tên phiên", 260), ("Số tab", 70), ("Ngày lưu", 150));
    private readonly ListView _backups = NewList(("Thời điểm", 160), ("Số tab", 70), ("File", 260));
    private readonly ToolStripStatusLabel _status = new();

    public SessionCenterForm(MainForm owner)
    {
        _owner = owner;
        Text = "Session Center";
        Width = 760;
        Height = 480;
        StartPosition = FormStartPosition.CenterParent;

        var tabs = new TabControl { Dock = DockStyle.Fill };
        tabs.TabPages.Add(Page("Phiên đã đặt tên", _named,
            ("Lưu tab hiện tại...", SaveCurrent), ("Mở", () => OpenNamed(false)), ("Mở thay thế", () => OpenNamed(true)),
            ("Đổi tên...", RenameNamed), ("Nhân bản", DuplicateNamed), ("Xóa", DeleteNamed), ("Xuất...", ExportNamed), ("Nhập...", ImportNamed)));
        tabs.TabPages.Add(Page("Bản sao lưu", _backups,
            ("Sao lưu ngay", BackupNow), ("Khôi phục", () => RestoreBackup(true)), ("Mở thêm", () => RestoreBackup(false)), ("Xóa", DeleteBackup)));
        _named.DoubleClick += (_, _) => OpenNamed(false);
        _backups.DoubleClick += (_, _) => RestoreBackup(true);

        var strip = new StatusStrip();
        strip.Items.Add(_status);
        Controls.Add(tabs);
        Controls.Add(strip);
        ReloadAll();
        ThemeManager.ApplyToControl(this);
    }

    private static ListView NewList(params (string Title, int Width)[] columns)
    {
        // Single selection makes SelectedItems[0] the only candidate for an action. HideSelection
        // off keeps the chosen row highlighted while a button has focus.
        var list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false, MultiSelect = false };
        foreach (var (title, width) in columns) list.Columns.Add(title, width);
        return list;
    }

    /// <summary>
    /// Builds one tab page: a list filling the page and a bottom row where each button runs its
    /// action when clicked. The list is added before the panel so the panel docks to the bottom
    /// first.
    /// </summary>
    private static TabPage Page(string title, ListView list, params (string Text, Action Action)[] buttons)
    {
        var panel = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 44, Padding = new Padding(6) };
        foreach (var (text, action) in buttons)
        {
            var button = new Button { Text = text, AutoSize = true };
            button.Click += (_, _) => action();
            panel.Controls.Add(button);
        }
        var page = new TabPage(title);
        page.Controls.Add(list);
        page.Controls.Add(panel);
        return page;
    }

    /// <summary>
    /// Clears and refills both lists from SessionManager, so any selection is lost each time it
    /// runs.
    /// </summary>
    private void ReloadAll()
    {
        _named.Items.Clear();
        foreach (var s in SessionManager.LoadNamedSessions())
        {
            var item = new ListViewItem(s.Name) { Tag = s };
            item.SubItems.Add(s.Tabs.Count.ToString());
            item.SubItems.Add(s.SavedAt.ToString("dd/MM/yyyy HH:mm"));
            _named.Items.Add(item);
        }
        _backups.Items.Clear();
        foreach (var b in SessionManager.ListBackups())
        {
            // Backup rows show the time to the second, while named sessions show only hours and
            // minutes.
            var item = new ListViewItem(b.SavedAt.ToString("dd/MM/yyyy HH:mm:ss")) { Tag = b };
            item.SubItems.Add(b.TabCount.ToString());
            item.SubItems.Add(b.FileName);
            _backups.Items.Add(item);
        }
    }

    /// <summary>
    /// Casts Tag back to the object stored by ReloadAll; null when no row is selected.
    /// </summary>
    private NamedSession? SelectedNamed => _named.SelectedItems.Count > 0 ? (NamedSession)_named.SelectedItems[0].Tag : null;
    private SessionBackupInfo? SelectedBackup => _backups.SelectedItems.Count > 0 ? (SessionBackupInfo)_backups.SelectedItems[0].Tag : null;

    /// <summary>
    /// Used after every change to stored sessions or backups so the lists match what SessionManager
    /// now holds.
    /// </summary>
    private void Done(string message) { _status.Text = message; ReloadAll(); }

    private void SaveCurrent()
    {
        var tabs = _owner.CaptureCurrentSessionState();
        // With no open tabs the name prompt is never shown and nothing is saved.
        if (tabs.Count == 0) { _status.Text = "Không có tab nào để lưu."; return; }
        // Proposes "Phiên " plus the current day/month and hour:minute. Cancelling or entering
        // only spaces stops here, and the name is trimmed before use.
        var name = InputDialog.Show(this, "Lưu phiên", "Tên phiên làm việc:", "Phiên " + DateTime.Now.ToString("dd/MM HH:mm"));
        if (string.IsNullOrWhiteSpace(name)) return;
        SessionManager.SaveNamed(name.Trim(), tabs);
        Done($"Đã lưu {tabs.Count} tab vào phiên \"{name.Trim()}\".");
    }

    private void OpenNamed(bool replace)
    {
        if (SelectedNamed is not { } s) return;
        // The task is not awaited, so the status reads "opening" while the tabs are still loading.
        // The replace flag comes from the Open or Open instead button.
        _ = _owner.OpenSessionStatesAsync(s.Tabs, false, replace);
        _status.Text = $"Đang mở phiên \"{s.Name}\".";
    }

    private void RenameNamed()
    {
        if (SelectedNamed is not { } s) return;
        var name = InputDialog.Show(this, "Đổi tên phiên", "Tên mới:", s.Name);
        if (string.IsNullOrWhiteSpace(name)) return;
        // RenameNamed reports success as a bool; false shows a message suggesting the new name is
        // taken. Both outcomes reload the lists.
        Done(SessionManager.RenameNamed(s.Name, name.Trim()) ? "Đã đổi tên phiên." : "Không đổi tên được (tên đã tồn tại?).");
    }

    private void DuplicateNamed()
    {
        if (SelectedNamed is not { } s) return;
        var name = InputDialog.Show(this, "Nhân bản phiên", "Tên bản sao:", s.Name + " (bản sao)");
        if (string.IsNullOrWhiteSpace(name)) return;
        // Works like rename: a false result from DuplicateNamed shows a possible name clash, and
        // the lists reload either way.
        Done(SessionManager.DuplicateNamed(s.Name, name.Trim()) ? "Đã nhân bản phiên." : "Không nhân bản được (tên đã tồn tại?).");
    }

    private void DeleteNamed()
    {
        if (SelectedNamed is not { } s) return;
        // Only an explicit Yes deletes.
        if (MessageBox.Show(this, $"Xóa phiên \"{s.Name}\"?", "Session Center", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
        SessionManager.DeleteNamed(s.Name);
        Done("Đã xóa phiên.");
    }

    private void ExportNamed()
    {
        if (SelectedNamed is not { } s) return;
        // The proposed file name is the session name plus ".json".
        using var dialog = new SaveFileDialog { Filter = "Session JSON|*.json", FileName = s.Name + ".json" };
        if (dialog.ShowDialog(this) != DialogResult.OK) return;
        // An export failure shows the exception message in a box and leaves the status text
        // unchanged.
        try { SessionManager.ExportNamed(s, dialog.FileName); _status.Text = "Đã xuất phiên."; }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "Không thể xuất", MessageBoxButtons.OK, MessageBoxIcon.Error); }
    }

    private void ImportNamed()
    {
        using var dialog = new OpenFileDialog { Filter = "Session JSON|*.json|Tất cả file|*.*" };
        if (dialog.ShowDialog(this) != DialogResult.OK) return;
        // ImportNamed returns null when the file is not a valid session; both outcomes go through
        // Done so the list shows any new entry.
        var imported = SessionManager.ImportNamed(dialog.FileName);
        Done(imported == null ? "File không phải phiên làm việc hợp lệ." : $"Đã nhập phiên \"{imported.Name}\".");
    }

    private void BackupNow()
    {
        // The owner saves its snapshot before BackupCurrentSession runs. That call returns a file
        // path, shown by its file name only, or null, which reports that there is no session to
        // back up.
        _owner.SaveSessionSnapshotNow();
        Done(SessionManager.BackupCurrentSession("manual") is { } file ? "Đã sao lưu: " + Path.GetFileName(file) : "Chưa có phiên nào để sao lưu.");
    }

    private void RestoreBackup(bool replace)
    {
        if (SelectedBackup is not { } b) return;
        // Reads the tabs from the backup file. An empty result stops before anything is handed to
        // the owner.
        var tabs = SessionManager.LoadSessionFile(b.FilePath);
        if (tabs.Count == 0) { _status.Text = "Bản sao lưu không có tab nào."; return; }
        // Restore and a double-click pass replace as true, while Open more passes false.
        _ = _owner.OpenSessionStatesAsync(tabs, false, replace);
        _status.Text = $"Đang mở {tabs.Count} tab từ bản sao lưu.";
    }

    private void DeleteBackup()
    {
        if (SelectedBackup is not { } b) return;
        // Unlike deleting a named session, this asks for no confirmation.
        SessionManager.DeleteBackup(b.FilePath);
        Done("Đã xóa bản sao lưu.");
    }
}
