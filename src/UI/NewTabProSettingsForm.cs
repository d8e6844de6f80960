/*
 * Shows the new-tab and tab-bar options held in SettingsManager.Current as seven check boxes and
 * one number box, and writes them back only when Save is clicked. The constructor builds the
 * controls and then copies the current values into them. SaveValues copies every control back,
 * persists through SettingsManager.Save and closes with DialogResult.OK. Cancel just closes, so
 * edits made in the dialog never reach the shared settings object.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BrowserPro.Core;

namespace BrowserPro.UI
{
    public class NewTabProSettingsForm : Form
    {
        private System.ComponentModel.IContainer components = null;

        private TableLayoutPanel root = null!;
        private Label lblTitle = null!;
        private Label lblSub = null!;
        private GroupBox grpDashboard = null!;
        private FlowLayoutPanel dashboardFlow = null!;
        private CheckBox chkClock = null!;
        private CheckBox chkQuickActions = null!;
        private CheckBox chkRecentlyClosed = null!;
        private CheckBox chkRecent = null!;
        private CheckBox chkSearch = null!;
        private GroupBox grpTabs = null!;
        private FlowLayoutPanel tabFlow = null!;
        private CheckBox chkOpenNextToCurrent = null!;
        private CheckBox chkAdaptiveTabs = null!;
        private Label lblTiles = null!;
        private NumericUpDown numTiles = null!;
        private FlowLayoutPanel buttons = null!;
        private Button btnSave = null!;
        private Button btnCancel = null!;

        public NewTabProSettingsForm()
        {
            InitializeComponent();
            // Must run after InitializeComponent, since every control field is null until it is
            // created there.
            LoadValues();
            btnSave.Click += (_, _) => SaveValues();
            // Leaves settings untouched, because values are written only in SaveValues.
            btnCancel.Click += (_, _) => Close();
        }

        private void LoadValues()
        {
            var settings = SettingsManager.Current;
            chkClock.Checked = settings.ShowNewTabClock;
            chkQuickActions.Checked = settings.ShowNewTabQuickActions;
            chkRecentlyClosed.Checked = settings.ShowRecentlyClosedOnNewTab;
            chkRecent.Checked = settings.ShowRecentInSpeedDial;
            chkSearch.Checked = settings.ShowSpeedDialSearchBox;
            chkOpenNextToCurrent.Checked = settings.OpenNewTabNextToCurrent;
            chkAdaptiveTabs.Checked = settings.AdaptiveTabWidth;
            // Setting Value outside Minimum..Maximum (4..40) throws, so the stored count is
            // clamped first; a stored 50 shows as 40 and is saved as 40.
            numTiles.Value = Math.Clamp(settings.SpeedDialTileCount, (int)numTiles.Minimum, (int)numTiles.Maximum);
        }

        private void SaveValues()
        {
            var settings = SettingsManager.Current;
            settings.ShowNewTabClock = chkClock.Checked;
            settings.ShowNewTabQuickActions = chkQuickActions.Checked;
            settings.ShowRecentlyClosedOnNewTab = chkRecentlyClosed.Checked;
            settings.ShowRecentInSpeedDial = chkRecent.Checked;
            settings.ShowSpeedDialSearchBox = chkSearch.Checked;
            settings.OpenNewTabNextToCurrent = chkOpenNextToCurrent.Checked;
            settings.AdaptiveTabWidth = chkAdaptiveTabs.Checked;
            settings.SpeedDialTileCount = (int)numTiles.Value;

            // Persists only after every field is assigned; OK tells a ShowDialog caller that
            // settings changed.
            SettingsManager.Save();
            DialogResult = DialogResult.OK;
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                components?.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// The default of 16 in numTiles is replaced by LoadValues. Buttons flow right to left, so
        /// btnSave, added first, sits at the right edge.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            root = new TableLayoutPanel();
            lblTitle = new Label();
            lblSub = new Label();
            grpDashboard = new GroupBox();
            dashboardFlow = new FlowLayoutPanel();
            chkClock = new CheckBox();
            chkQuickActions = new CheckBox();
            chkRecentlyClosed = new CheckBox();
            chkRecent = new CheckBox();
            chkSearch = new CheckBox();
            grpTabs = new GroupBox();
            tabFlow = new FlowLayoutPanel();
            chkOpenNextToCurrent = new CheckBox();
            chkAdaptiveTabs = new CheckBox();
            lblTiles = new Label();
            numTiles = new NumericUpDown();
            buttons = new FlowLayoutPanel();
            btnSave = new Button();
            btnCancel = new Button();

            ((System.ComponentModel.ISupportInitialize)numTiles).BeginInit();
            SuspendLayout();

            // ===== root =====
            root.ColumnCount = 1;
            root.RowCount = 5;
            root.Dock = DockStyle.Fill;
            root.Padding = new Padding(18);
            root.RowStyles.Add(new RowStyle(SizeType.Absolute, 34F));
            root.RowStyles.Add(new RowStyle(SizeType.Absolute, 34F));
            root.RowStyles.Add(new RowStyle(SizeType.Percent, 55F));
            root.RowStyles.Add(new RowStyle(SizeType.Percent, 45F));
            root.RowStyles.Add(new RowStyle(SizeType.Absolute, 48F));
            Controls.Add(root);

            lblTitle.Text = "New Tab Pro";
            lblTitle.Font = new Font("Segoe UI", 16F, FontStyle.Bold);
            lblTitle.Dock = DockStyle.Fill;
            lblSub.Text = "Tùy biến dashboard và hành vi tab mới";
            lblSub.AutoSize = true;
            lblSub.Dock = DockStyle.Fill;
            root.Controls.Add(lblTitle, 0, 0);
            root.Controls.Add(lblSub, 0, 1);

            // ===== Dashboard =====
            grpDashboard.Text = "Dashboard Tab mới";
            grpDashboard.Dock = DockStyle.Fill;
            root.Controls.Add(grpDashboard, 0, 2);

            dashboardFlow.Dock = DockStyle.Fill;
            dashboardFlow.FlowDirection = FlowDirection.TopDown;
            dashboardFlow.WrapContents = false;
            dashboardFlow.Padding = new Padding(12, 8, 8, 8);
            grpDashboard.Controls.Add(dashboardFlow);

            chkClock.Text = "Hiện đồng hồ và lời chào";
            chkClock.AutoSize = true;
            chkSearch.Text = "Hiện ô tìm kiếm lớn";
            chkSearch.AutoSize = true;
            chkQuickActions.Text = "Hiện thao tác nhanh";
            chkQuickActions.AutoSize = true;
            chkRecent.Text = "Hiện website truy cập gần đây";
            chkRecent.AutoSize = true;
            chkRecentlyClosed.Text = "Hiện tab vừa đóng";
            chkRecentlyClosed.AutoSize = true;

            dashboardFlow.Controls.Add(chkClock);
            dashboardFlow.Controls.Add(chkSearch);
            dashboardFlow.Controls.Add(chkQuickActions);
            dashboardFlow.Controls.Add(chkRecent);
            dashboardFlow.Controls.Add(chkRecentlyClosed);

            // ===== Tabs =====
            grpTabs.Text = "Hành vi thanh tab";
            grpTabs.Dock = DockStyle.Fill;
            root.Controls.Add(grpTabs, 0, 3);

            tabFlow.Dock = DockStyle.Fill;
            tabFlow.FlowDirection = FlowDirection.TopDown;
            tabFlow.WrapContents = false;
            tabFlow.Padding = new Padding(12, 8, 8, 8);
            grpTabs.Controls.Add(tabFlow);

            chkOpenNextToCurrent.Text = "Mở tab mới ngay cạnh tab hiện tại";
            chkOpenNextToCurrent.AutoSize = true;
            chkAdaptiveTabs.Text = "Tự co giãn chiều rộng tab theo số lượng";
            chkAdaptiveTabs.AutoSize = true;
            lblTiles.Text = "Số ô Speed Dial tối đa:";
            lblTiles.AutoSize = true;
            lblTiles.Margin = new Padding(3, 8, 3, 0);
            numTiles.Minimum = 4;
            numTiles.Maximum = 40;
            numTiles.Value = 16;
            numTiles.Width = 80;

            tabFlow.Controls.Add(chkOpenNextToCurrent);
            tabFlow.Controls.Add(chkAdaptiveTabs);
            tabFlow.Controls.Add(lblTiles);
            tabFlow.Controls.Add(numTiles);

            // ===== Actions =====
            buttons.Dock = DockStyle.Fill;
            buttons.FlowDirection = FlowDirection.RightToLeft;
            buttons.WrapContents = false;
            buttons.Padding = new Padding(0, 7, 0, 0);
            root.Controls.Add(buttons, 0, 4);

            btnSave.Text = "Lưu";
            btnSave.Size = new Size(96, 32);
            btnSave.UseVisualStyleBackColor = true;
            btnCancel.Text = "Hủy";
            btnCancel.Size = new Size(96, 32);
            btnCancel.UseVisualStyleBackColor = true;

            buttons.Controls.Add(btnSave);
            buttons.Controls.Add(btnCancel);

            // ===== Form =====
            AcceptButton = btnSave;
            CancelButton = btnCancel;
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(520, 480);
            MinimumSize = new Size(500, 450);
            StartPosition = FormStartPosition.CenterParent;
            Text = "BrowserPro - New Tab Pro";
            ShowInTaskbar = false;

            ((System.ComponentModel.ISupportInitialize)numTiles).EndInit();
            ResumeLayout(false);
        }
        #endregion
    }
}
