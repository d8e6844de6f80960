/*
 * Shows one installed extension: a read-only text summary of its manifest, commands and audit, a
 * checklist of permissions, and its log file, below checkboxes for enabled, private-window and
 * toolbar state. Nothing is written while the form is open. Save compares the checkboxes with the
 * InstalledExtension passed in and sends only the ones that differ. It then passes the ticked
 * permissions to ExtensionManager.SetGrantedPermissions.
 */
using BrowserPro.Core;
using BrowserPro.Models;

namespace BrowserPro.UI;

/// <summary>
/// Details of one installed extension: manifest, switches (enabled, private windows, toolbar),
/// granted permissions, commands and its log.
/// </summary>
public class ExtensionDetailsForm : Form
{
    /// <summary>
    /// Holds the values as they were at open; Save compares the checkboxes against them.
    /// </summary>
    private readonly InstalledExtension _ext;
    private readonly CheckBox chkEnabled = new() { Text = "Bật extension", AutoSize = true };
    private readonly CheckBox chkIncognito = new() { Text = "Cho phép trong cửa sổ ẩn danh", AutoSize = true };
    private readonly CheckBox chkPinned = new() { Text = "Ghim lên thanh công cụ", AutoSize = true };
    private readonly CheckedListBox lstPermissions = new() { Dock = DockStyle.Fill, CheckOnClick = true };

    public ExtensionDetailsForm(InstalledExtension ext)
    {
        _ext = ext;
        var m = ext.Manifest;
        Text = "Chi tiết extension — " + m.Name;
        Width = 720;
        Height = 560;
        StartPosition = FormStartPosition.CenterParent;

        var info = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
        // Each empty string adds a blank separator line. A null LastSuccessfulLoad prints "chưa",
        // and each content script shows its match patterns, an arrow, then its JS and CSS files.
        info.Text = string.Join("\r\n", new[]
        {
            $"Tên: {m.Name}", $"Phiên bản: {m.Version}", $"Mô tả: {m.Description}", $"Tác giả: {m.Author}", $"ID: {ext.Id}",
            $"Thư mục: {ext.Folder}", $"Cài lúc: {ext.InstalledAt:dd/MM/yyyy HH:mm}", $"Cập nhật: {ext.UpdatedAt:dd/MM/yyyy HH:mm}",
            $"Nạp thành công gần nhất: {ext.LastSuccessfulLoad?.ToString("dd/MM/yyyy HH:mm") ?? "chưa"}", "",
            "Content scripts:", string.Join("\r\n", m.ContentScripts.Select(c => "  • " + string.Join(", ", c.Matches) + " → " + string.Join(", ", c.Js.Concat(c.Css)))), "",
            "Lệnh (commands):", string.Join("\r\n", m.Commands.Select(c => $"  • {c.Key}: {c.Value.Description} {c.Value.SuggestedKey}")), "",
            "Kiểm tra quyền:", string.Join("\r\n", ExtensionManager.Audit(ext).Select(x => "  • " + x)),
        });

        // Permissions and host permissions are merged, and duplicates are dropped ignoring case,
        // so "tabs" and "Tabs" give one row. When GrantedPermissions is empty every row starts
        // ticked. Otherwise only names found in that list, ignoring case, are ticked.
        foreach (var p in m.Permissions.Concat(m.HostPermissions).Distinct(StringComparer.OrdinalIgnoreCase))
            lstPermissions.Items.Add(p, ext.GrantedPermissions.Count == 0 || ext.GrantedPermissions.Contains(p, StringComparer.OrdinalIgnoreCase));

        var log = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false };
        // A missing log file shows a placeholder text. An exception while reading is caught and
        // leaves the tab empty.
        try { log.Text = File.Exists(ExtensionManager.GetLogFile(ext.Id)) ? File.ReadAllText(ExtensionManager.GetLogFile(ext.Id)) : "(Chưa có nhật ký)"; } catch { }

        var tabs = new TabControl { Dock = DockStyle.Fill };
        tabs.TabPages.Add(new TabPage("Thông tin") { Controls = { info } });
        tabs.TabPages.Add(new TabPage("Quyền đã cấp") { Controls = { lstPermissions } });
        tabs.TabPages.Add(new TabPage("Nhật ký") { Controls = { log } });

        chkEnabled.Checked = ext.Enabled;
        chkIncognito.Checked = ext.AllowIncognito;
        chkPinned.Checked = ext.PinnedToToolbar;
        var switches = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 34, Padding = new Padding(6) };
        switches.Controls.AddRange(new Control[] { chkEnabled, chkIncognito, chkPinned });

        var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 42, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(6) };
        var btnClose = new Button { Text = "Đóng", Width = 90, DialogResult = DialogResult.Cancel };
        // Because the button carries DialogResult.OK, the modal form closes once the Click handler
        // has run Save.
        var btnSave = new Button { Text = "Lưu", Width = 90, DialogResult = DialogResult.OK };
        btnSave.Click += (_, _) => Save();
        buttons.Controls.AddRange(new Control[] { btnClose, btnSave });
        // Esc maps to Close, which returns Cancel without calling Save.
        CancelButton = btnClose;

        // The Fill tabs go in first so the switches and buttons, added later, dock to the top and
        // bottom edges before the tabs fill the middle.
        Controls.Add(tabs);
        Controls.Add(switches);
        Controls.Add(buttons);
        ThemeManager.ApplyToControl(this);
    }

    private void Save()
    {
        // Only switches that differ from the opening state reach ExtensionManager, so untouched
        // settings are not set again.
        if (chkEnabled.Checked != _ext.Enabled) ExtensionManager.SetEnabled(_ext.Id, chkEnabled.Checked);
        if (chkIncognito.Checked != _ext.AllowIncognito) ExtensionManager.SetIncognito(_ext.Id, chkIncognito.Checked);
        if (chkPinned.Checked != _ext.PinnedToToolbar) ExtensionManager.SetPinned(_ext.Id, chkPinned.Checked);
        // Runs on every save, changed or not, with the names currently ticked; if none are ticked
        // an empty sequence is passed.
        ExtensionManager.SetGrantedPermissions(_ext.Id, lstPermissions.CheckedItems.Cast<string>());
    }
}
