/*
 * Shows every tab group from TabGroupManager in a list of names with a colour swatch, and lets the
 * user rename, recolour or delete the selected group, or delete all groups. The edit handlers only
 * call TabGroupManager and never touch the list. The list is rebuilt by LoadData, which runs once
 * in the constructor and again whenever GroupsChanged fires while the form is open. The handler is
 * detached on FormClosed so the static event no longer holds or refreshes a closed form.
 */
using System.Windows.Forms;
using BrowserPro.Core;
using BrowserPro.UI;

namespace BrowserPro.UI
{
    /// <summary>
    /// Cửa sổ quản lý các nhóm tab tập trung: liệt kê mọi nhóm, đổi tên,
    /// đổi màu, hoặc xóa từng cái / xóa tất cả.
    /// Danh sách tự làm mới khi
    /// <see cref="TabGroupManager.GroupsChanged"/> phát sinh.
    /// </summary>
    public class TabGroupsManagerForm : Form
    {
        /// <summary>
        /// Each row's Tag holds the TabGroup it shows, which Selected reads back.
        /// </summary>
        private readonly ListView _listView;

        public TabGroupsManagerForm()
        {
            Text = "Quản lý nhóm tab";
            Width = 560;
            Height = 420;
            StartPosition = FormStartPosition.CenterParent;

            _listView = new ListView
            {
                Dock = DockStyle.Fill,
                View = View.Details,
                FullRowSelect = true,
                MultiSelect = false,
                HideSelection = false
            };
            _listView.Columns.Add("Tên nhóm", 240);
            _listView.Columns.Add("Màu", 100);

            var toolbar = new FlowLayoutPanel
            {
                Dock = DockStyle.Bottom,
                Height = 44,
                Padding = new Padding(8)
            };

            var btnRename = new Button { Text = "Đổi tên", Width = 90 };
            var btnColor = new Button { Text = "Đổi màu...", Width = 90 };
            var btnDeleteOne = new Button { Text = "Xóa nhóm", Width = 90 };
            var btnDeleteAll = new Button { Text = "Xóa tất cả nhóm", Width = 130 };
            var btnClose = new Button { Text = "Đóng", Width = 80 };

            btnRename.Click += (_, _) => RenameSelected();
            btnColor.Click += (_, _) => ChangeColorSelected();
            btnDeleteOne.Click += (_, _) => DeleteSelected();
            btnDeleteAll.Click += (_, _) => DeleteAll();
            btnClose.Click += (_, _) => Close();

            toolbar.Controls.Add(btnRename);
            toolbar.Controls.Add(btnColor);
            toolbar.Controls.Add(btnDeleteOne);
            toolbar.Controls.Add(btnDeleteAll);
            toolbar.Controls.Add(btnClose);

            // The Fill list is added before the Bottom toolbar so that docking places the toolbar
            // first and the list takes only the space left above it.
            Controls.Add(_listView);
            Controls.Add(toolbar);
            Core.ThemeManager.ApplyToControl(this);

            LoadData();
            TabGroupManager.GroupsChanged += OnChanged;
            FormClosed += (_, _) => TabGroupManager.GroupsChanged -= OnChanged;
        }

        private void OnChanged()
        {
            if (IsDisposed) return;
            // When GroupsChanged is raised from another thread, the reload is queued onto the UI
            // thread with BeginInvoke, which does not block the thread that raised it.
            if (InvokeRequired)
            {
                BeginInvoke(new Action(LoadData));
                return;
            }
            LoadData();
        }

        private void LoadData()
        {
            // Clears and refills on every call, so the rows match the manager's current groups in
            // the manager's order.
            _listView.Items.Clear();
            foreach (var group in TabGroupManager.Groups)
            {
                // UseItemStyleForSubItems must be false, or the row's style would override the
                // swatch cell's ForeColor.
                var item = new ListViewItem(group.Name)
                {
                    UseItemStyleForSubItems = false
                };
                var colorCell = new ListViewItem.ListViewSubItem
                {
                    Text = "██████",
                    ForeColor = System.Drawing.Color.FromArgb(group.ColorArgb)
                };
                item.SubItems.Add(colorCell);
                item.Tag = group;
                _listView.Items.Add(item);
            }
        }

        private Models.TabGroup? Selected()
        {
            if (_listView.SelectedItems.Count <= 0) return null;
            // Returns null when nothing is selected. MultiSelect is off, so at most one row is
            // selected.
            return (Models.TabGroup)_listView.SelectedItems[0].Tag;
        }

        private void RenameSelected()
        {
            var group = Selected();
            if (group == null) return;
            var name = UI.InputDialog.Show(this, "Đổi tên nhóm", "Tên nhóm mới:", group.Name, false);
            // Empty, whitespace-only or null input leaves the name unchanged. Otherwise the
            // trimmed name is applied.
            if (string.IsNullOrWhiteSpace(name)) return;
            TabGroupManager.Rename(group.Id, name.Trim());
        }

        private void ChangeColorSelected()
        {
            var group = Selected();
            if (group == null) return;
            // The dialog opens on the group's current colour. The choice is stored as an ARGB int,
            // the same form LoadData turns back into a colour.
            using var dlg = new ColorDialog { Color = System.Drawing.Color.FromArgb(group.ColorArgb) };
            if (dlg.ShowDialog(this) == DialogResult.OK)
            {
                TabGroupManager.SetColor(group.Id, dlg.Color.ToArgb());
            }
        }

        private void DeleteSelected()
        {
            var group = Selected();
            if (group == null) return;
            var confirm = MessageBox.Show(this,
                $"Xóa nhóm \"{group.Name}\"? Các tab đang thuộc nhóm này sẽ không còn thuộc nhóm nào.",
                "BrowserPro", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            if (confirm == DialogResult.Yes) TabGroupManager.Delete(group.Id);
        }

        private void DeleteAll()
        {
            // With no groups, the method returns before asking, so no confirmation is shown.
            if (TabGroupManager.Groups.Count == 0) return;
            var confirm = MessageBox.Show(this,
                "Xóa TOÀN BỘ nhóm tab? Mọi tab sẽ không còn thuộc nhóm nào.",
                "BrowserPro", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            if (confirm == DialogResult.Yes) TabGroupManager.DeleteAll();
        }
    }
}
