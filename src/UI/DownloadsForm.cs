using System.Diagnostics;
using BrowserPro.Core;
using BrowserPro.Models;

namespace BrowserPro.UI;

/// <summary>
/// The downloads of DownloadManager with their progress: open the file or its folder, pause,
/// resume, cancel, remove from the list and clear the finished ones.
/// </summary>
public class DownloadsForm : Form
{
    private readonly MainForm _owner;
    private readonly ListView _list = new() { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false, MultiSelect = false };
    private readonly Dictionary<string, Button> _buttons = new();

    public DownloadsForm(MainForm owner)
    {
        _owner = owner;
        Text = "Tải xuống";
        Width = 820;
        Height = 460;
        StartPosition = FormStartPosition.CenterParent;
        _list.Columns.Add("Tên file", 230);
        _list.Columns.Add("Trạng thái", 130);
        _list.Columns.Add("Dung lượng", 150);
        _list.Columns.Add("Bắt đầu", 120);
        _list.Columns.Add("Địa chỉ", 300);
        _list.DoubleClick += (_, _) => OpenFile();
        _list.SelectedIndexChanged += (_, _) => UpdateButtons();

        var bar = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 44, Padding = new Padding(6) };
        // The keys must match the lookups in UpdateButtons. "clear" is never looked up there, so
        // it stays enabled.
        foreach (var (key, text, action) in new (string, string, Action)[]
        {
            ("open", "Mở file", OpenFile), ("folder", "Mở thư mục", OpenFolder), ("pause", "Tạm dừng", () => Act(DownloadManager.TryPause)),
            ("resume", "Tiếp tục", () => Act(DownloadManager.TryResume)), ("cancel", "Hủy", () => Act(DownloadManager.TryCancel)),
            ("remove", "Xóa khỏi danh sách", () => { if (Selected is { } d) DownloadManager.RemoveFromList(d); }), ("clear", "Xóa mục đã xong", DownloadManager.ClearCompleted),
        })
        {
            var button = new Button { Text = text, AutoSize = true };
            button.Click += (_, _) => action();
            _buttons[key] = button;
            bar.Controls.Add(button);
        }
        Controls.Add(_list);
        Controls.Add(bar);

        DownloadManager.DownloadsChanged += OnChanged;
        // DownloadsChanged is static, so its handler list keeps this form reachable. Unsubscribing
        // on close stops LoadData from being queued for a closed window.
        FormClosed += (_, _) => DownloadManager.DownloadsChanged -= OnChanged;
        LoadData();
        ThemeManager.ApplyToControl(this);
    }

    private DownloadItemInfo? Selected => _list.SelectedItems.Count > 0 ? (DownloadItemInfo)_list.SelectedItems[0].Tag : null;

    private void OnChanged()
    {
        // BeginInvoke throws when the window has no handle or is disposed. The handler returns
        // early instead.
        if (IsDisposed || !IsHandleCreated) return;
        // BeginInvoke queues the refresh on the UI thread, whichever thread raised the event.
        BeginInvoke(new Action(LoadData));
    }

    private void LoadData()
    {
        // The list is rebuilt from scratch, so the selection is taken first and matched again by
        // reference. It survives only when Items yields the same objects.
        var selected = Selected;
        _list.BeginUpdate();
        _list.Items.Clear();
        foreach (var d in DownloadManager.Items.OrderByDescending(x => x.StartedAt))
        {
            var item = new ListViewItem(d.FileName) { Tag = d, Selected = ReferenceEquals(d, selected) };
            // If the total size is unknown, no percentage is shown. Any state other than
            // InProgress and Completed reads as paused or interrupted, depending on CanResume.
            item.SubItems.Add(d.State switch
            {
                DownloadState.InProgress => d.TotalBytes > 0 ? $"Đang tải {d.PercentComplete}%" : "Đang tải",
                DownloadState.Completed => "Hoàn tất",
                _ => DownloadManager.CanResume(d) ? "Đã tạm dừng" : "Bị gián đoạn",
            });
            item.SubItems.Add(d.TotalBytes > 0 ? $"{Size(d.ReceivedBytes)} / {Size(d.TotalBytes)}" : Size(d.ReceivedBytes));
            item.SubItems.Add(d.StartedAt.ToString("dd/MM HH:mm:ss"));
            item.SubItems.Add(d.Url);
            _list.Items.Add(item);
        }
        _list.EndUpdate();
        UpdateButtons();
    }

    /// <summary>
    /// Values of at least 1 &lt;&lt; 20 (1048576) bytes show in MB with one decimal, and smaller
    /// ones in whole KB. For example, 1572864 gives "1.5 MB" and 2048 gives "2 KB".
    /// </summary>
    private static string Size(long bytes) => bytes >= 1 << 20 ? $"{bytes / 1048576.0:N1} MB" : $"{bytes / 1024.0:N0} KB";

    private void UpdateButtons()
    {
        var d = Selected;
        _buttons["open"].Enabled = d is { State: DownloadState.Completed };
        _buttons["folder"].Enabled = d != null;
        _buttons["pause"].Enabled = d != null && DownloadManager.CanPause(d);
        _buttons["resume"].Enabled = d != null && DownloadManager.CanResume(d);
        _buttons["cancel"].Enabled = d is { State: DownloadState.InProgress };
        _buttons["remove"].Enabled = d != null;
    }

    private void Act(Func<DownloadItemInfo, bool> action)
    {
        // The message appears only when a row is selected and the action returns false. The list
        // is refreshed either way.
        if (Selected is { } d && !action(d))
            MessageBox.Show(this, "Không thực hiện được với tải xuống này.", "Tải xuống", MessageBoxButtons.OK, MessageBoxIcon.Information);
        LoadData();
    }

    private void OpenFile()
    {
        // Only completed downloads whose file still exists are opened. UseShellExecute hands the
        // path to its associated application.
        if (Selected is not { State: DownloadState.Completed } d || !File.Exists(d.FullPath)) return;
        try { Process.Start(new ProcessStartInfo(d.FullPath) { UseShellExecute = true }); }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "Không mở được file", MessageBoxButtons.OK, MessageBoxIcon.Warning); }
    }

    private void OpenFolder()
    {
        if (Selected is not { } d) return;
        // GetDirectoryName returns null for a root path, so the download folder setting is used
        // instead.
        try { Process.Start(new ProcessStartInfo(Path.GetDirectoryName(d.FullPath) ?? SettingsManager.Current.DownloadFolder) { UseShellExecute = true }); }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "Không mở được thư mục", MessageBoxButtons.OK, MessageBoxIcon.Warning); }
    }
}
