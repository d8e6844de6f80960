/*
 * Shows a searchable list of quick-launch commands and runs the chosen one through the owning
 * browser window. Each change to the search text queries the repository again, and the list view
 * is rebuilt from the result, with each row's Tag holding its command object. Enter, a
 * double-click or the run button executes a command, records its use and closes the form. Add,
 * edit, delete and pin go through the repository. The static Changed event brings the list back in
 * step whenever the repository signals a change.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using BrowserPro.Core;
using BrowserPro.Models;

namespace BrowserPro.UI
{
    public class QuickLauncherForm : Form
    {
        /// <summary>
        /// Owning browser window, which actually executes commands and reacts to the auto-learn
        /// setting.
        /// </summary>
        private readonly MainForm _browser;
        private System.ComponentModel.IContainer? components;
        private TextBox txtSearch = null!;
        private ListView lvCommands = null!;
        private ColumnHeader colAlias = null!;
        private ColumnHeader colName = null!;
        private ColumnHeader colType = null!;
        private ColumnHeader colTarget = null!;
        private ColumnHeader colUses = null!;
        private Button btnRun = null!;
        private Button btnAdd = null!;
        private Button btnEdit = null!;
        private Button btnDelete = null!;
        private Button btnPin = null!;
        private Button btnClose = null!;
        private CheckBox chkAutoLearn = null!;
        private Label lblHint = null!;
        private Label lblTitle = null!;
        /// <summary>
        /// Result of the latest repository query, replaced on every RefreshList.
        /// </summary>
        private List<QuickLaunchCommand> _items = new();
        /// <summary>
        /// Handlers are attached only after InitializeComponent, because every control field is
        /// null until then.
        /// </summary>
        public QuickLauncherForm(MainForm browser)
        {
            _browser = browser;
            InitializeComponent();
            txtSearch.TextChanged += (_, _) => RefreshList();
            txtSearch.KeyDown += SearchKeyDown;
            lvCommands.DoubleClick += (_, _) => RunSelected();
            lvCommands.KeyDown += (_, e) =>
            {
                if (e.KeyCode == Keys.Enter) { RunSelected(); e.Handled = true; }
            };
            btnRun.Click += (_, _) => RunSelected();
            btnAdd.Click += (_, _) => EditItem(null);
            btnEdit.Click += (_, _) => EditSelected();
            btnDelete.Click += (_, _) => DeleteSelected();
            btnPin.Click += (_, _) => TogglePin();
            btnClose.Click += (_, _) => Close();
            // The stored value is loaded before CheckedChanged is subscribed, so setting it here
            // neither writes the setting back nor triggers a refresh.
            chkAutoLearn.Checked = QuickLaunchRepository.GetBool("AutoLearnApplications", true);
            chkAutoLearn.CheckedChanged += (_, _) =>
            {
                QuickLaunchRepository.SetBool("AutoLearnApplications", chkAutoLearn.Checked);
                _browser.RefreshQuickLaunchAutoLearning();
            };
            // Changed is a static event, so it is detached on close; otherwise it would keep
            // calling a closed form.
            QuickLaunchRepository.Changed += RepositoryChanged;
            FormClosed += (_, _) => QuickLaunchRepository.Changed -= RepositoryChanged;
            Shown += (_, _) =>
            {
                RefreshList();
                txtSearch.Focus();
            };
        }
        private void RepositoryChanged()
        {
            // BeginInvoke queues the refresh on the UI thread, since Changed may fire from
            // elsewhere. The IsDisposed check skips forms that have already been torn down.
            if (!IsDisposed) BeginInvoke(new Action(RefreshList));
        }
        /// <summary>
        /// Rebuilds every row from a fresh query on the trimmed search text. BeginUpdate/EndUpdate
        /// suppress repainting while the rows change.
        /// </summary>
        private void RefreshList()
        {
            string q = txtSearch.Text.Trim();
            _items = QuickLaunchRepository.GetAll(q);
            lvCommands.BeginUpdate();
            lvCommands.Items.Clear();
            foreach (QuickLaunchCommand item in _items)
            {
                var lv = new ListViewItem((item.IsPinned ? "★ " : "") + item.Alias) { Tag = item };
                lv.SubItems.Add(item.DisplayName);
                // Any kind outside the three listed falls back to the last label.
                lv.SubItems.Add(item.Kind switch
                {
                    QuickLaunchKind.Application => "Ứng dụng",
                    QuickLaunchKind.Website => "Website",
                    QuickLaunchKind.BrowserPro => "BrowserPro",
                    _ => "Nội bộ"
                });
                lv.SubItems.Add(item.Target);
                lv.SubItems.Add(item.UseCount.ToString());
                lvCommands.Items.Add(lv);
            }
            // Selecting the first row lets Enter or the run button act at once without the user
            // picking a row.
            if (lvCommands.Items.Count > 0) lvCommands.Items[0].Selected = true;
            lvCommands.EndUpdate();
        }
        /// <summary>
        /// Null when no row is selected or the row's Tag is not a command.
        /// </summary>
        private QuickLaunchCommand? Selected => lvCommands.SelectedItems.Count == 0 ? null : lvCommands.SelectedItems[0].Tag as QuickLaunchCommand;
        private void SearchKeyDown(object? sender, KeyEventArgs e)
        {
            // Down arrow moves focus from the search box into the list, so the arrow keys can then
            // move through the rows.
            if (e.KeyCode == Keys.Down && lvCommands.Items.Count > 0)
            {
                lvCommands.Focus();
                lvCommands.Items[0].Selected = true;
                e.Handled = true;
                return;
            }
            if (e.KeyCode == Keys.Enter)
            {
                // A command that Find returns for the typed text wins over the highlighted row. If
                // Find returns nothing, the selected row runs instead. SuppressKeyPress stops the
                // Enter keystroke from also reaching the text box.
                var exact = QuickLaunchRepository.Find(txtSearch.Text.Trim());
                if (exact != null) Run(exact);
                else RunSelected();
                e.Handled = true;
                e.SuppressKeyPress = true;
                return;
            }
            if (e.KeyCode == Keys.Escape) Close();
        }
        private void RunSelected()
        {
            var x = Selected;
            if (x != null) Run(x);
        }
        /// <summary>
        /// If execution throws, Touch and Close are skipped and the form stays open with a warning,
        /// so a failed launch is not counted.
        /// </summary>
        private void Run(QuickLaunchCommand x)
        {
            try
            {
                _browser.ExecuteQuickLaunchCommand(x);
                QuickLaunchRepository.Touch(x.Id);
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "Không thể mở lệnh", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
        /// <summary>
        /// A null argument opens the editor for a new command. The list is reloaded only when the
        /// dialog returns OK.
        /// </summary>
        private void EditItem(QuickLaunchCommand? x)
        {
            using var form = new QuickLaunchEditForm(x);
            if (form.ShowDialog(this) == DialogResult.OK) RefreshList();
        }
        private void EditSelected()
        {
            var x = Selected;
            if (x != null) EditItem(x);
        }
        private void DeleteSelected()
        {
            var x = Selected;
            if (x == null) return;
            // This alias is compared case-insensitively and is refused for deletion with an
            // explanatory message. It can still be edited.
            if (x.Alias.Equals("brarovo", StringComparison.OrdinalIgnoreCase))
            {
                MessageBox.Show(this, "Alias brarovo là alias mặc định mở BrowserPro. Anh có thể sửa nhưng không nên xóa.");
                return;
            }
            if (MessageBox.Show(this, $"Xóa alias '{x.Alias}'?", "Quick Command", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                QuickLaunchRepository.Delete(x.Id);
        }
        private void TogglePin()
        {
            var x = Selected;
            if (x == null) return;
            x.IsPinned = !x.IsPinned;
            // Flips the flag on the shared row object and saves it. The list itself is not redrawn
            // here.
            QuickLaunchRepository.Save(x);
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing) components?.Dispose();
            base.Dispose(disposing);
        }
        /// <summary>
        /// Layout anchors keep the buttons on the bottom edge while the list stretches with the
        /// window.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            lblTitle = new Label();
            txtSearch = new TextBox();
            lvCommands = new ListView();
            colAlias = new ColumnHeader();
            colName = new ColumnHeader();
            colType = new ColumnHeader();
            colTarget = new ColumnHeader();
            colUses = new ColumnHeader();
            btnRun = new Button();
            btnAdd = new Button();
            btnEdit = new Button();
            btnDelete = new Button();
            btnPin = new Button();
            btnClose = new Button();
            chkAutoLearn = new CheckBox();
            lblHint = new Label();
            SuspendLayout();

            lblTitle.AutoSize = false;
            lblTitle.Text = "⚡ BrowserPro Start / Quick Command";
            lblTitle.Font = new Font("Segoe UI", 14f, FontStyle.Bold);
            lblTitle.Location = new Point(16, 12);
            lblTitle.Size = new Size(600, 32);

            txtSearch.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            txtSearch.Location = new Point(16, 50);
            txtSearch.Size = new Size(852, 31);
            txtSearch.Font = new Font("Segoe UI", 11f);
            txtSearch.PlaceholderText = "Gõ alias: dxdiag, notepad, brarovo...";

            lvCommands.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            lvCommands.Location = new Point(16, 92);
            lvCommands.Size = new Size(852, 390);
            lvCommands.View = View.Details;
            lvCommands.FullRowSelect = true;
            lvCommands.HideSelection = false;
            lvCommands.MultiSelect = false;
            lvCommands.Columns.AddRange(new[] { colAlias, colName, colType, colTarget, colUses });
            colAlias.Text = "Alias";
            colAlias.Width = 120;
            colName.Text = "Tên";
            colName.Width = 190;
            colType.Text = "Loại";
            colType.Width = 110;
            colTarget.Text = "Đích";
            colTarget.Width = 350;
            colUses.Text = "Lần mở";
            colUses.Width = 70;

            btnRun.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            btnRun.Location = new Point(16, 495);
            btnRun.Size = new Size(105, 34);
            btnRun.Text = "▶ Mở";

            btnAdd.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            btnAdd.Location = new Point(130, 495);
            btnAdd.Size = new Size(90, 34);
            btnAdd.Text = "+ Thêm";

            btnEdit.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            btnEdit.Location = new Point(228, 495);
            btnEdit.Size = new Size(90, 34);
            btnEdit.Text = "Sửa";

            btnDelete.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            btnDelete.Location = new Point(326, 495);
            btnDelete.Size = new Size(90, 34);
            btnDelete.Text = "Xóa";

            btnPin.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            btnPin.Location = new Point(424, 495);
            btnPin.Size = new Size(100, 34);
            btnPin.Text = "★ Ghim";

            chkAutoLearn.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            chkAutoLearn.Location = new Point(585, 499);
            chkAutoLearn.Size = new Size(190, 28);
            chkAutoLearn.Text = "Tự học app mới mở";

            btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnClose.Location = new Point(783, 495);
            btnClose.Size = new Size(85, 34);
            btnClose.Text = "Đóng";

            lblHint.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            lblHint.Location = new Point(16, 537);
            lblHint.Size = new Size(852, 45);
            lblHint.Text = "Enter: mở • ↑↓: chọn • brarovo = BrowserPro • mtweb = https://brarovo.example\nAuto Learn chỉ ghi nhớ ứng dụng mới được mở khi BrowserPro đang chạy; có thể tắt bất kỳ lúc nào.";

            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(884, 594);
            MinimumSize = new Size(700, 470);
            StartPosition = FormStartPosition.CenterParent;
            Text = "BrowserPro Start / Quick Command";
            KeyPreview = true;
            Controls.AddRange(new Control[] { lblTitle, txtSearch, lvCommands, btnRun, btnAdd, btnEdit, btnDelete, btnPin, chkAutoLearn, btnClose, lblHint });
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
