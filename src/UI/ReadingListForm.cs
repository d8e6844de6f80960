/*
 * Presents the reading-list entries in a list view and sends every action back to the static
 * ReadingListManager, keyed by each entry's URL. The window does not edit rows itself. It calls
 * the manager, and the manager's Changed event triggers LoadData, which rebuilds the rows from
 * Entries. Each row's Tag carries its entry, so every handler reads the selected row's entry and
 * returns early when nothing is selected.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using BrowserPro.Core;
using BrowserPro.Models;

namespace BrowserPro.UI
{
    /// <summary>Reading List window: open, mark read/unread, edit note, remove, export HTML.</summary>
    public class ReadingListForm : Form
    {
        /// <summary>
        /// Browser window used to navigate the current tab or open a new one.
        /// </summary>
        private readonly MainForm _owner;
        private readonly ListView _listView;

        /// <summary>
        /// The Fill-docked list is added before the Top toolbar so the toolbar claims its strip and
        /// the list fills the remaining space.
        /// </summary>
        public ReadingListForm(MainForm owner)
        {
            _owner = owner;
            Text = "Đọc sau";
            Width = 820;
            Height = 460;
            StartPosition = FormStartPosition.CenterParent;
            _listView = new ListView
            {
                Dock = DockStyle.Fill,
                View = View.Details,
                FullRowSelect = true,
                MultiSelect = false,
                HideSelection = false
            };
            _listView.Columns.Add("Đã đọc", 60);
            _listView.Columns.Add("Tiêu đề", 240);
            _listView.Columns.Add("URL", 210);
            _listView.Columns.Add("Ghi chú", 140);
            _listView.Columns.Add("Ngày thêm", 90);
            _listView.DoubleClick += (s, e) => OpenSelected();

            var toolbar = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 44, Padding = new Padding(8) };
            var btnOpen = new Button { Text = "Mở", Width = 80 };
            var btnOpenTab = new Button { Text = "Mở ở tab mới", Width = 100 };
            var btnToggleRead = new Button { Text = "Đánh dấu đã/chưa đọc", Width = 155 };
            var btnNote = new Button { Text = "Ghi chú...", Width = 90 };
            var btnExport = new Button { Text = "Xuất HTML...", Width = 100 };
            var btnRemove = new Button { Text = "Xóa khỏi danh sách", Width = 135 };
            var btnClose = new Button { Text = "Đóng", Width = 80 };
            btnOpen.Click += (s, e) => OpenSelected();
            btnOpenTab.Click += (s, e) => OpenSelected(newTab: true);
            btnToggleRead.Click += (s, e) => ToggleReadSelected();
            btnNote.Click += (s, e) => EditNoteSelected();
            btnExport.Click += (s, e) => ExportHtml();
            btnRemove.Click += (s, e) => RemoveSelected();
            btnClose.Click += (s, e) => Close();
            toolbar.Controls.AddRange(new Control[] { btnOpen, btnOpenTab, btnToggleRead, btnNote, btnExport, btnRemove, btnClose });

            Controls.Add(_listView);
            Controls.Add(toolbar);
            ThemeManager.ApplyToControl(this);
            LoadData();
            ReadingListManager.Changed += OnChanged;
            // Unsubscribing on close keeps the static Changed event from calling into a closed
            // form.
            FormClosed += (s, e) => ReadingListManager.Changed -= OnChanged;
        }

        /// <summary>
        /// Runs LoadData directly when already on the UI thread. Otherwise it queues the call with
        /// BeginInvoke. Disposed forms are skipped.
        /// </summary>
        private void OnChanged()
        {
            if (IsDisposed) return;
            if (InvokeRequired) BeginInvoke(new Action(LoadData));
            else LoadData();
        }

        /// <summary>
        /// Full rebuild on each call. A missing note shows as blank, and the added date is
        /// formatted as day/month/year.
        /// </summary>
        private void LoadData()
        {
            _listView.Items.Clear();
            foreach (var entry in ReadingListManager.Entries)
            {
                var item = new ListViewItem(entry.IsRead ? "✔" : "");
                item.SubItems.Add(entry.Title);
                item.SubItems.Add(entry.Url);
                item.SubItems.Add(entry.Note ?? "");
                item.SubItems.Add(entry.AddedAt.ToString("dd/MM/yyyy"));
                item.Tag = entry;
                _listView.Items.Add(item);
            }
        }

        /// <summary>
        /// Opening in a new tab keeps this window open so several entries can be opened. Navigating
        /// the current tab closes it. Either way the entry is marked read by its URL.
        /// </summary>
        private void OpenSelected(bool newTab = false)
        {
            if (_listView.SelectedItems.Count == 0) return;
            var entry = (ReadingListEntry)_listView.SelectedItems[0].Tag;
            if (newTab) _owner.OpenInNewTab(entry.Url);
            else _owner.NavigateCurrentTabTo(entry.Url);
            ReadingListManager.SetRead(entry.Url, true);
            if (!newTab) Close();
        }

        /// <summary>
        /// Inverts the IsRead value held in the row's entry, which reflects the state at the last
        /// LoadData.
        /// </summary>
        private void ToggleReadSelected()
        {
            if (_listView.SelectedItems.Count == 0) return;
            var entry = (ReadingListEntry)_listView.SelectedItems[0].Tag;
            ReadingListManager.SetRead(entry.Url, !entry.IsRead);
        }

        private void RemoveSelected()
        {
            if (_listView.SelectedItems.Count == 0) return;
            var entry = (ReadingListEntry)_listView.SelectedItems[0].Tag;
            ReadingListManager.Remove(entry.Url);
        }

        /// <summary>
        /// A null result means the dialog was cancelled and nothing is saved. An empty string is
        /// still stored as the note.
        /// </summary>
        private void EditNoteSelected()
        {
            if (_listView.SelectedItems.Count == 0) return;
            var entry = (ReadingListEntry)_listView.SelectedItems[0].Tag;
            var note = InputDialog.Show(this, "Ghi chú", "Ghi chú cho mục này:", entry.Note ?? "", false);
            if (note == null) return;
            ReadingListManager.SetNote(entry.Url, note);
        }

        /// <summary>
        /// Failures during export are shown in a message box rather than propagated.
        /// </summary>
        private void ExportHtml()
        {
            using var dialog = new SaveFileDialog { Filter = "HTML (*.html)|*.html", FileName = "doc-sau.html" };
            if (dialog.ShowDialog(this) != DialogResult.OK) return;
            try
            {
                ReadingListManager.ExportHtml(dialog.FileName);
                MessageBox.Show(this, "Đã xuất danh sách Đọc sau.", "BrowserPro");
            }
            catch (Exception ex) { MessageBox.Show(this, "Lỗi: " + ex.Message, "BrowserPro"); }
        }
    }
}
