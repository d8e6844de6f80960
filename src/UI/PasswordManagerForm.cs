/*
 * Lets the user browse, add, reveal, delete and audit the passwords held by PasswordManager, shown
 * as a three-column list of site, user name and password. Every change goes through
 * PasswordManager and is followed by LoadData, which rebuilds the whole list from
 * PasswordManager.Entries. Passwords are masked by default, and the revealed rows are remembered
 * in a set of site-and-user keys that survives each rebuild. Only revealed rows and the audit
 * decrypt anything.
 */
namespace BrowserPro.UI;

using System.Linq;
using BrowserPro.Core;
using BrowserPro.Models;

public class PasswordManagerForm : System.Windows.Forms.Form
{
    private System.Windows.Forms.ListView _listView;
    /// <summary>
    /// Holds KeyOf values of rows currently shown in plain text. The set lives only as long as this
    /// form, so every row is masked again when the manager is reopened.
    /// </summary>
    private readonly System.Collections.Generic.HashSet<string> _revealedKeys = new();

    public PasswordManagerForm()
    {
        Text = "Mật khẩu đã lưu";
        Width = 720;
        Height = 460;
        StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;

        BuildUi();
        LoadData();
    }

    private void BuildUi()
    {
        var note = new System.Windows.Forms.Label
        {
            Dock = System.Windows.Forms.DockStyle.Top,
            Height = 32,
            Text = "Mật khẩu được mã hóa bằng Windows DPAPI, chỉ giải mã được trên tài khoản Windows này, trên máy này.",
            Padding = new System.Windows.Forms.Padding(8, 6, 8, 6),
        };

        _listView = new System.Windows.Forms.ListView
        {
            Dock = System.Windows.Forms.DockStyle.Fill,
            View = System.Windows.Forms.View.Details,
            FullRowSelect = true,
            MultiSelect = false,
            HideSelection = false,
        };
        _listView.Columns.Add("Trang web", 220);
        _listView.Columns.Add("Tên đăng nhập", 220);
        _listView.Columns.Add("Mật khẩu", 160);
        _listView.DoubleClick += (s, e) => ToggleRevealSelected();

        var buttons = new System.Windows.Forms.FlowLayoutPanel
        {
            Dock = System.Windows.Forms.DockStyle.Bottom,
            Height = 44,
            Padding = new System.Windows.Forms.Padding(8),
        };

        var addBtn = new System.Windows.Forms.Button { Text = "Thêm", Width = 90 };
        var revealBtn = new System.Windows.Forms.Button { Text = "Hiện/Ẩn mật khẩu", Width = 140 };
        var deleteBtn = new System.Windows.Forms.Button { Text = "Xóa", Width = 90 };
        var auditBtn = new System.Windows.Forms.Button { Text = "Kiểm tra mật khẩu yếu/trùng", Width = 190 };
        var closeBtn = new System.Windows.Forms.Button { Text = "Đóng", Width = 90 };

        addBtn.Click += (s, e) => AddNew();
        revealBtn.Click += (s, e) => ToggleRevealSelected();
        deleteBtn.Click += (s, e) => DeleteSelected();
        auditBtn.Click += (s, e) => RunSecurityAudit();
        closeBtn.Click += (s, e) => Close();

        buttons.Controls.Add(addBtn);
        buttons.Controls.Add(revealBtn);
        buttons.Controls.Add(deleteBtn);
        buttons.Controls.Add(auditBtn);
        buttons.Controls.Add(closeBtn);

        // The Fill list goes in first, then the Bottom button bar and the Top note. WinForms
        // therefore docks the bar and the note first, and the list fills the space between them.
        Controls.Add(_listView);
        Controls.Add(buttons);
        Controls.Add(note);
        ThemeManager.ApplyToControl(this);
    }

    /// <summary>
    /// Joins site and user name; example.com and alice give example.com|alice. Reveal state is
    /// tracked by this pair rather than by list position, so it survives LoadData.
    /// </summary>
    private static string KeyOf(SavedPassword item) => item.Site + "|" + item.Username;

    private void LoadData()
    {
        _listView.Items.Clear();
        foreach (var item in PasswordManager.Entries)
        {
            var row = new System.Windows.Forms.ListViewItem(item.Site);
            row.SubItems.Add(item.Username);

            string key = KeyOf(item);
            bool revealed = _revealedKeys.Contains(key);
            string shown = "••••••••";
            if (revealed)
            {
                // Only revealed rows are decrypted. A null from TryDecrypt shows a placeholder for
                // that row instead of stopping the reload.
                shown = PasswordManager.TryDecrypt(item) ?? "(không giải mã được)";
            }
            row.SubItems.Add(shown);
            // The entry is stored on the row so the reveal and delete handlers can get back to it
            // without matching the shown text.
            row.Tag = item;
            _listView.Items.Add(row);
        }
    }

    private void AddNew()
    {
        using var dialog = new AddPasswordDialog();
        if (dialog.ShowDialog(this) != System.Windows.Forms.DialogResult.OK)
        {
            return;
        }
        // Blank or whitespace-only fields are rejected with a warning, and nothing is saved.
        if (string.IsNullOrWhiteSpace(dialog.Site) || string.IsNullOrWhiteSpace(dialog.Username) || string.IsNullOrWhiteSpace(dialog.Password))
        {
            System.Windows.Forms.MessageBox.Show(this, "Vui lòng nhập đầy đủ thông tin.", "BrowserPro", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
            return;
        }
        PasswordManager.Save(dialog.Site, dialog.Username, dialog.Password);
        LoadData();
    }

    private void ToggleRevealSelected()
    {
        if (_listView.SelectedItems.Count == 0)
        {
            return;
        }
        var item = (SavedPassword)_listView.SelectedItems[0].Tag!;
        var key = KeyOf(item);
        // Remove returns false when the key was absent, so this toggles the row: a masked row's
        // key is added and a revealed row's key is removed. The rebuilt list then shows the new
        // state.
        if (!_revealedKeys.Remove(key))
        {
            _revealedKeys.Add(key);
        }
        LoadData();
    }

    private void RunSecurityAudit()
    {
        var all = PasswordManager.Entries;
        // Entries that fail to decrypt are left out of both checks, which is why the first report
        // line compares the decrypted count with the total.
        var decrypted = new System.Collections.Generic.List<(SavedPassword Item, string Plain)>();
        foreach (var item in all)
        {
            string? plain = PasswordManager.TryDecrypt(item);
            // Chỉ mục giải mã được mới tham gia kiểm tra.
            if (plain is not null)
            {
                decrypted.Add((item, plain));
            }
        }

        // Weak means fewer than 8 characters, so a 7-character password counts and an 8-character
        // one does not.
        var weak = decrypted.Where(d => d.Plain.Length < 8).ToList();
        // Grouping by the plain text finds only exact duplicates; three entries sharing one
        // password form a single group that lists all three sites.
        var reused = decrypted
            .GroupBy(d => d.Plain)
            .Where(g => g.Count() > 1)
            .ToList();

        var report = new System.Text.StringBuilder();
        report.AppendLine($"Đã kiểm tra {decrypted.Count}/{all.Count} mật khẩu (một số không giải mã được trên máy này).");
        report.AppendLine();
        report.AppendLine($"⚠ Mật khẩu yếu (dưới 8 ký tự): {weak.Count}");
        // At most 15 weak entries are listed; with 20, the report shows 15 lines and then a line
        // saying 5 more.
        foreach (var w in weak.Take(15))
        {
            report.AppendLine($"   • {w.Item.Site} ({w.Item.Username})");
        }
        if (weak.Count > 15)
        {
            report.AppendLine($"   ... và {weak.Count - 15} mục khác.");
        }

        report.AppendLine();
        report.AppendLine($"⚠ Mật khẩu bị dùng lại ở nhiều nơi: {reused.Count} nhóm");
        // Reuse groups are capped at 10 the same way, with a trailing count of the rest.
        foreach (var group in reused.Take(10))
        {
            report.AppendLine($"   • Dùng chung ở: {string.Join(", ", group.Select(x => x.Item.Site))}");
        }
        if (reused.Count > 10)
        {
            report.AppendLine($"   ... và {reused.Count - 10} nhóm khác.");
        }

        if (weak.Count == 0 && reused.Count == 0)
        {
            report.AppendLine("Không phát hiện vấn đề nào — tốt!");
        }

        // The icon is a warning when either check found something and information otherwise.
        System.Windows.Forms.MessageBox.Show(
            this,
            report.ToString(),
            "Kiểm tra bảo mật mật khẩu",
            System.Windows.Forms.MessageBoxButtons.OK,
            weak.Count > 0 || reused.Count > 0 ? System.Windows.Forms.MessageBoxIcon.Warning : System.Windows.Forms.MessageBoxIcon.Information);
    }

    private void DeleteSelected()
    {
        if (_listView.SelectedItems.Count == 0)
        {
            return;
        }
        var item = (SavedPassword)_listView.SelectedItems[0].Tag!;
        var confirm = System.Windows.Forms.MessageBox.Show(this, $"Xóa mật khẩu đã lưu cho \"{item.Site}\" ({item.Username})?", "Xác nhận", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question);
        if (confirm == System.Windows.Forms.DialogResult.Yes)
        {
            // Removal is by site and user name, the same pair that KeyOf uses.
            PasswordManager.Remove(item.Site, item.Username);
            LoadData();
        }
    }
}
