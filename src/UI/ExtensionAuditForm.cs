/*
 * Lists the lines from ExtensionManager.Audit for one extension, coloured by severity. Above them
 * sits a summary of the extension's declared permissions and its health from
 * ExtensionHealthManager. Each audit line is split at its first colon into a level column and a
 * message column.
 */
using BrowserPro.Core;
using BrowserPro.Models;

namespace BrowserPro.UI;

/// <summary>
/// The permission audit of an extension (ExtensionManager.Audit) and its health, shown after
/// install when the audit setting is on.
/// </summary>
public class ExtensionAuditForm : Form
{
    public ExtensionAuditForm(InstalledExtension ext)
    {
        Text = "Kiểm tra extension — " + ext.Manifest.Name;
        Width = 620;
        Height = 420;
        StartPosition = FormStartPosition.CenterParent;

        var list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
        list.Columns.Add("Mức", 90);
        list.Columns.Add("Nội dung", 480);
        foreach (var line in ExtensionManager.Audit(ext))
        {
            // "HIGH: reads every site" gives level "HIGH" and message "reads every site". With no
            // colon, or a colon at index 0, the level is empty and the whole line becomes the
            // message.
            int colon = line.IndexOf(':');
            string level = colon > 0 ? line.Substring(0, colon) : "";
            var item = new ListViewItem(level);
            item.SubItems.Add(colon > 0 ? line.Substring(colon + 1).Trim() : line);
            // Matching is case-sensitive. Any level other than HIGH, MEDIUM or OK, including an
            // empty one, keeps the default colour.
            item.ForeColor = level switch { "HIGH" => Color.Firebrick, "MEDIUM" => Color.DarkOrange, "OK" => Color.SeaGreen, _ => item.ForeColor };
            list.Items.Add(item);
        }
        var health = ExtensionHealthManager.Get(ext.Id);
        // Permissions and host permissions are joined into one comma list. The health line shows
        // either the quarantine state or the error count, e.g. "2 lỗi".
        var summary = new Label
        {
            Dock = DockStyle.Top, Height = 40, Padding = new Padding(8, 6, 8, 0),
            Text = $"Quyền: {string.Join(", ", ext.Manifest.Permissions.Concat(ext.Manifest.HostPermissions))}\nSức khỏe: {(health.Quarantined ? "đang cách ly" : health.Errors + " lỗi")}",
        };
        // DialogResult OK on the button closes the modal form without a Click handler, and
        // AcceptButton makes Enter do the same.
        var btnOk = new Button { Text = "Đóng", Dock = DockStyle.Bottom, Height = 34, DialogResult = DialogResult.OK };
        AcceptButton = btnOk;
        Controls.Add(list);
        Controls.Add(summary);
        Controls.Add(btnOk);
        ThemeManager.ApplyToControl(this);
    }
}
