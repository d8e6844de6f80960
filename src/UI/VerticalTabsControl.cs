/*
 * A side panel that lists the owner form's open tabs, filters them by title or URL, and sends new,
 * search, close, activate and hide actions back to that owner. Until Attach supplies the owner,
 * RefreshTabs returns early and the actions that use the owner do nothing. RefreshTabs copies the
 * owner's tab list into _tabs. Render then rebuilds the list box from that copy on every filter
 * change.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using BrowserPro.Models;

namespace BrowserPro.UI
{
    public class VerticalTabsControl : UserControl
    {
        private MainForm? _owner;
        private System.ComponentModel.IContainer? components;
        private System.Windows.Forms.TableLayoutPanel root = null!;
        private System.Windows.Forms.Panel header = null!;
        private System.Windows.Forms.Label lblTitle = null!;
        private System.Windows.Forms.Button btnNewTab = null!;
        private System.Windows.Forms.TextBox txtFilter = null!;
        private System.Windows.Forms.ListBox lstTabs = null!;
        private System.Windows.Forms.FlowLayoutPanel footer = null!;
        private System.Windows.Forms.Button btnSearch = null!;
        private System.Windows.Forms.Button btnCloseTab = null!;
        private System.Windows.Forms.Button btnHide = null!;
        /// <summary>
        /// Replaced as a whole by RefreshTabs and never edited in place, so it goes stale until the
        /// next refresh.
        /// </summary>
        private List<OpenTabInfo> _tabs = new();

        public VerticalTabsControl()
        {
            InitializeComponent();
            txtFilter.TextChanged += (_, _) => Render();
            lstTabs.DoubleClick += (_, _) => ActivateSelected();
            btnNewTab.Click += (_, _) => _owner?.OpenNewTabFromCommandCenter();
            btnSearch.Click += (_, _) => { if (_owner != null) new TabSearchForm(_owner).Show(_owner); };
            // The list is reloaded after closing because _tabs would still hold the closed tab.
            btnCloseTab.Click += (_, _) => { var t = Selected(); if (t != null) { _owner?.CloseTabFromManager(t.Index); RefreshTabs(); } };
            btnHide.Click += (_, _) => { if (_owner != null) _owner.ToggleVerticalTabs(); };
        }

        public void Attach(MainForm owner)
        {
            _owner = owner;
            RefreshTabs();
        }

        public void RefreshTabs()
        {
            if (_owner == null) return;
            _tabs = _owner.GetOpenTabInfos().ToList();
            Render();
        }

        private void Render()
        {
            string q = txtFilter.Text.Trim();
            // The selected tab's Index is read before Clear wipes the selection.
            int? selected = Selected()?.Index;
            lstTabs.BeginUpdate();
            lstTabs.Items.Clear();
            // A blank or whitespace-only filter shows every tab. Otherwise a tab stays if its
            // title or URL contains the text, ignoring case.
            foreach (var t in _tabs.Where(x => string.IsNullOrEmpty(q) || x.Title.Contains(q, StringComparison.OrdinalIgnoreCase) || x.Url.Contains(q, StringComparison.OrdinalIgnoreCase)))
                lstTabs.Items.Add(new TabListItem(t));
            lstTabs.EndUpdate();
            // The selection is restored by tab Index, not list position. If tab 3 is now the first
            // visible item, SelectedIndex becomes 0. If it was filtered out, nothing is selected.
            if (selected.HasValue)
                for (int i = 0; i < lstTabs.Items.Count; i++)
                    if (((TabListItem)lstTabs.Items[i]).Info.Index == selected.Value) { lstTabs.SelectedIndex = i; break; }
        }

        private OpenTabInfo? Selected() => lstTabs.SelectedItem is TabListItem t ? t.Info : null;

        private void ActivateSelected()
        {
            var t = Selected();
            if (t != null) _owner?.ActivateTabFromManager(t.Index);
        }

        private sealed class TabListItem
        {
            public OpenTabInfo Info { get; }
            public TabListItem(OpenTabInfo info) => Info = info;
            /// <summary>
            /// The ListBox shows this text: a pinned marker, then a muted marker, then the title.
            /// </summary>
            public override string ToString() => (Info.IsPinned ? "📌 " : "") + (Info.IsMuted ? "🔇 " : "") + Info.Title;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) components?.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            root = new System.Windows.Forms.TableLayoutPanel();
            header = new System.Windows.Forms.Panel();
            lblTitle = new System.Windows.Forms.Label();
            btnNewTab = new System.Windows.Forms.Button();
            txtFilter = new System.Windows.Forms.TextBox();
            lstTabs = new System.Windows.Forms.ListBox();
            footer = new System.Windows.Forms.FlowLayoutPanel();
            btnSearch = new System.Windows.Forms.Button();
            btnCloseTab = new System.Windows.Forms.Button();
            btnHide = new System.Windows.Forms.Button();
            root.SuspendLayout();
            header.SuspendLayout();
            footer.SuspendLayout();
            SuspendLayout();

            root.ColumnCount = 1;
            root.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            root.Dock = System.Windows.Forms.DockStyle.Fill;
            root.RowCount = 4;
            root.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 42F));
            root.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 38F));
            root.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            root.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 42F));
            root.Controls.Add(header, 0, 0);
            root.Controls.Add(txtFilter, 0, 1);
            root.Controls.Add(lstTabs, 0, 2);
            root.Controls.Add(footer, 0, 3);

            header.Size = new System.Drawing.Size(264, 36);
            header.Controls.Add(btnNewTab);
            header.Controls.Add(lblTitle);
            header.Dock = System.Windows.Forms.DockStyle.Fill;
            lblTitle.AutoSize = true;
            lblTitle.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
            lblTitle.Location = new System.Drawing.Point(10, 11);
            lblTitle.Text = "Tabs";
            btnNewTab.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            btnNewTab.Location = new System.Drawing.Point(226, 6);
            btnNewTab.Size = new System.Drawing.Size(32, 30);
            btnNewTab.Text = "+";

            txtFilter.Dock = System.Windows.Forms.DockStyle.Fill;
            txtFilter.Margin = new Padding(8, 4, 8, 4);
            txtFilter.PlaceholderText = "Lọc tab...";
            lstTabs.Dock = System.Windows.Forms.DockStyle.Fill;
            lstTabs.IntegralHeight = false;
            lstTabs.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;

            footer.Dock = System.Windows.Forms.DockStyle.Fill;
            footer.Padding = new System.Windows.Forms.Padding(5, 5, 5, 3);
            footer.WrapContents = false;
            btnSearch.Text = "Tìm tab"; btnSearch.Size = new System.Drawing.Size(72, 30);
            btnCloseTab.Text = "Đóng tab"; btnCloseTab.Size = new System.Drawing.Size(76, 30);
            btnHide.Text = "Ẩn"; btnHide.Size = new System.Drawing.Size(56, 30);
            footer.Controls.Add(btnSearch);
            footer.Controls.Add(btnCloseTab);
            footer.Controls.Add(btnHide);

            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(root);
            Name = "VerticalTabsControl";
            Size = new System.Drawing.Size(270, 500);
            root.ResumeLayout(false);
            header.ResumeLayout(false);
            header.PerformLayout();
            footer.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
