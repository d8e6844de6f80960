/*
 * Lists the saved named sessions from SessionManager, newest first, and lets the user open or
 * delete one. Each row carries its NamedSession in Tag, and the placeholder row shown when none
 * exist has a null Tag, so open and delete ignore it. Opening stores the session in
 * SelectedSession and closes with DialogResult OK; the form itself restores nothing. Deleting asks
 * for confirmation, removes the session by name and rebuilds the list.
 */
#pragma warning disable CS8618, CS8622, CS1591
using BrowserPro.Core;
using BrowserPro.Models;
namespace BrowserPro.UI
{
    public class NamedSessionsForm : Form
    {
        private readonly ListView _listView;

        /// <summary>
        /// Null unless OpenSelected succeeds, so read it only after the dialog returns OK.
        /// </summary>
        public NamedSession? SelectedSession { get; private set; }

        public NamedSessionsForm()
        {
            Text = "Phiên làm việc đã lưu";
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
            _listView.Columns.Add("Tên phiên", 250);
            _listView.Columns.Add("Số tab", 80);
            _listView.Columns.Add("Ngày lưu", 150);
            // A double-click does the same as the open button.
            _listView.DoubleClick += (_, _) => OpenSelected();

            var panel = new FlowLayoutPanel
            {
                Dock = DockStyle.Bottom,
                Height = 44,
                Padding = new Padding(8)
            };
            var btnOpen = new Button { Text = "Mở phiên này", Width = 110 };
            var btnDelete = new Button { Text = "Xóa", Width = 90 };
            var btnClose = new Button { Text = "Đóng", Width = 90 };

            btnOpen.Click += (_, _) => OpenSelected();
            btnDelete.Click += (_, _) => DeleteSelected();
            btnClose.Click += (_, _) => Close();

            panel.Controls.Add(btnOpen);
            panel.Controls.Add(btnDelete);
            panel.Controls.Add(btnClose);

            // The Fill list is added before the bottom panel, so the panel claims its edge first
            // and the list takes only the space that remains.
            Controls.Add(_listView);
            Controls.Add(panel);

            ThemeManager.ApplyToControl(this);
            LoadData();
        }

        private void LoadData()
        {
            // The list is cleared first so that a reload after a deletion does not duplicate rows.
            _listView.Items.Clear();
            var sessions = SessionManager.LoadNamedSessions()
                .OrderByDescending(s => s.SavedAt)
                .ToList();
            foreach (var s in sessions)
            {
                var item = new ListViewItem(s.Name);
                item.SubItems.Add(s.Tabs.Count.ToString());
                item.SubItems.Add(s.SavedAt.ToString("dd/MM/yyyy HH:mm"));
                item.Tag = s;
                _listView.Items.Add(item);
            }
            if (_listView.Items.Count == 0)
            {
                var empty = new ListViewItem("(Chưa có phiên nào được lưu — dùng \"Lưu phiên hiện tại...\" trong menu chính)");
                // The null Tag marks the placeholder, which makes the type pattern in OpenSelected
                // and DeleteSelected fail, so both return early.
                empty.Tag = null;
                _listView.Items.Add(empty);
            }
        }

        private void OpenSelected()
        {
            if (_listView.SelectedItems.Count == 0) return;
            // This rejects both the placeholder and an empty selection, so SelectedSession is
            // never set to null here.
            if (_listView.SelectedItems[0].Tag is not NamedSession session) return;
            SelectedSession = session;
            DialogResult = DialogResult.OK;
            Close();
        }

        private void DeleteSelected()
        {
            if (_listView.SelectedItems.Count == 0) return;
            if (_listView.SelectedItems[0].Tag is not NamedSession session) return;
            var confirm = MessageBox.Show(this,
                $"Xóa phiên \"{session.Name}\"?",
                "Xác nhận", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (confirm != DialogResult.Yes) return;
            SessionManager.DeleteNamed(session.Name);
            // Reloading rebuilds the list from storage and shows the placeholder again if the last
            // session was deleted.
            LoadData();
        }
    }
}
