/*
 * A settings dialog that copies address-bar matching options and tab open/close behaviour options
 * from SettingsManager.Current into check boxes and a 0–2 numeric box. The constructor builds the
 * controls, loads the values, then wires Save. Save writes every control back into the same
 * settings object, persists it, sets DialogResult.OK and closes. Cancel only carries
 * DialogResult.Cancel, so nothing is written on that path.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BrowserPro.Core;

namespace BrowserPro.UI
{
    /// <summary>
    /// Settings dialog bổ sung riêng cho Address Bar Intelligence + Pro Tab V2.
    /// </summary>
    public class TabIntelligenceSettingsForm : Form
    {
        private System.ComponentModel.IContainer components = null!;
        private TableLayoutPanel root = null!;
        private Label lblTitle = null!;
        private Label lblDescription = null!;
        private GroupBox grpOmnibox = null!;
        private GroupBox grpTabs = null!;
        private FlowLayoutPanel omniboxFlow = null!;
        private FlowLayoutPanel tabsFlow = null!;

        private CheckBox chkLearn = null!;
        private CheckBox chkSearchFallback = null!;
        private CheckBox chkNormalize = null!;
        private CheckBox chkToken = null!;
        private CheckBox chkWordBoundary = null!;
        private CheckBox chkFuzzy = null!;
        private CheckBox chkActivateOpen = null!;
        private CheckBox chkMruAfterClose = null!;
        private CheckBox chkBlankAfterLast = null!;
        private CheckBox chkReopenBackground = null!;
        private CheckBox chkDuplicateBackground = null!;
        private CheckBox chkOpenNext = null!;
        private CheckBox chkAdaptiveWidth = null!;
        private NumericUpDown numFuzzy = null!;
        private FlowLayoutPanel fuzzyRow = null!;
        private FlowLayoutPanel buttons = null!;
        private Button btnSave = null!;
        private Button btnCancel = null!;

        public TabIntelligenceSettingsForm()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because the control fields hold nothing until it
            // creates them.
            LoadValues();
            // Save is wired here rather than given a DialogResult, so the dialog closes only after
            // SaveValues has stored and persisted the values.
            btnSave.Click += (_, _) =>
            {
                SaveValues();
            };
        }

        private void LoadValues()
        {
            var s = SettingsManager.Current;

            chkLearn.Checked = s.AddressLearnSelections;
            chkSearchFallback.Checked = s.AddressShowSearchSuggestion;
            chkNormalize.Checked = s.AddressNormalizeSchemeAndWww;
            chkToken.Checked = s.AddressTokenMatch;
            chkWordBoundary.Checked = s.AddressWordBoundaryBoost;
            chkFuzzy.Checked = s.AddressFuzzyPrefixMatch;
            // NumericUpDown throws if Value falls outside Minimum..Maximum (0..2), so stored
            // values are clamped first; for example, 5 displays as 2 and -1 as 0.
            numFuzzy.Value = Math.Clamp(s.AddressFuzzyMaxDistance, 0, 2);
            chkActivateOpen.Checked = s.AddressOpenTabSuggestionActivatesExisting;

            chkMruAfterClose.Checked = s.SelectMostRecentlyUsedTabAfterClose;
            chkBlankAfterLast.Checked = s.OpenBlankTabAfterClosingLastTab;
            chkReopenBackground.Checked = s.ReopenClosedTabInBackground;
            chkDuplicateBackground.Checked = s.DuplicateTabInBackground;
            chkOpenNext.Checked = s.OpenNewTabNextToCurrent;
            chkAdaptiveWidth.Checked = s.AdaptiveTabWidth;
        }

        private void SaveValues()
        {
            var s = SettingsManager.Current;

            // Every option is written back, including unchanged ones, onto the shared Current
            // instance before persisting.
            s.AddressLearnSelections = chkLearn.Checked;
            s.AddressShowSearchSuggestion = chkSearchFallback.Checked;
            s.AddressNormalizeSchemeAndWww = chkNormalize.Checked;
            s.AddressTokenMatch = chkToken.Checked;
            s.AddressWordBoundaryBoost = chkWordBoundary.Checked;
            s.AddressFuzzyPrefixMatch = chkFuzzy.Checked;
            // With default zero decimal places and a 0–2 range, the cast yields 0, 1 or 2 exactly.
            s.AddressFuzzyMaxDistance = (int)numFuzzy.Value;
            s.AddressOpenTabSuggestionActivatesExisting = chkActivateOpen.Checked;

            s.SelectMostRecentlyUsedTabAfterClose = chkMruAfterClose.Checked;
            s.OpenBlankTabAfterClosingLastTab = chkBlankAfterLast.Checked;
            s.ReopenClosedTabInBackground = chkReopenBackground.Checked;
            s.DuplicateTabInBackground = chkDuplicateBackground.Checked;
            s.OpenNewTabNextToCurrent = chkOpenNext.Checked;
            s.AdaptiveTabWidth = chkAdaptiveWidth.Checked;

            // Settings are persisted before DialogResult is set and the form closes, so callers
            // seeing OK can rely on them being stored.
            SettingsManager.Save();
            DialogResult = DialogResult.OK;
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) components?.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// The six root rows run title, description, omnibox group, tabs group, an unused row, then
        /// buttons, with the two groups splitting the leftover height 52/48. The numFuzzy default
        /// of 1 is overwritten by LoadValues.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.root = new TableLayoutPanel();
            this.lblTitle = new Label();
            this.lblDescription = new Label();
            this.grpOmnibox = new GroupBox();
            this.grpTabs = new GroupBox();
            this.omniboxFlow = new FlowLayoutPanel();
            this.tabsFlow = new FlowLayoutPanel();

            this.chkLearn = new CheckBox();
            this.chkSearchFallback = new CheckBox();
            this.chkNormalize = new CheckBox();
            this.chkToken = new CheckBox();
            this.chkWordBoundary = new CheckBox();
            this.chkFuzzy = new CheckBox();
            this.chkActivateOpen = new CheckBox();
            this.chkMruAfterClose = new CheckBox();
            this.chkBlankAfterLast = new CheckBox();
            this.chkReopenBackground = new CheckBox();
            this.chkDuplicateBackground = new CheckBox();
            this.chkOpenNext = new CheckBox();
            this.chkAdaptiveWidth = new CheckBox();

            this.numFuzzy = new NumericUpDown();
            this.fuzzyRow = new FlowLayoutPanel();
            this.buttons = new FlowLayoutPanel();
            this.btnSave = new Button();
            this.btnCancel = new Button();

            ((System.ComponentModel.ISupportInitialize)this.numFuzzy).BeginInit();
            this.SuspendLayout();

            // Root
            root.Dock = DockStyle.Fill;
            root.Padding = new Padding(18);
            root.ColumnCount = 1;
            root.RowCount = 6;
            root.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            root.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            root.RowStyles.Add(new RowStyle(SizeType.Percent, 52));
            root.RowStyles.Add(new RowStyle(SizeType.Percent, 48));
            root.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            root.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            lblTitle.AutoSize = true;
            lblTitle.Font = new Font(this.Font, FontStyle.Bold);
            lblTitle.Text = "Tab Intelligence V2";
            lblTitle.Margin = new Padding(0, 0, 0, 6);

            lblDescription.AutoSize = true;
            lblDescription.MaximumSize = new Size(700, 0);
            lblDescription.Text = "Xếp hạng gợi ý thông minh hơn, học từ trang bạn thường chọn và kiểm soát hành vi mở/đóng tab theo phong cách trình duyệt Pro.";
            lblDescription.Margin = new Padding(0, 0, 0, 12);

            grpOmnibox.Text = "Omnibox Intelligence";
            grpOmnibox.Dock = DockStyle.Fill;
            grpOmnibox.Padding = new Padding(10);
            omniboxFlow.Dock = DockStyle.Fill;
            omniboxFlow.FlowDirection = FlowDirection.TopDown;
            omniboxFlow.WrapContents = false;
            omniboxFlow.AutoScroll = true;

            chkLearn.Text = "Học từ các gợi ý tôi thực sự chọn";
            chkLearn.AutoSize = true;
            chkSearchFallback.Text = "Luôn có gợi ý tìm kiếm dự phòng";
            chkSearchFallback.AutoSize = true;
            chkNormalize.Text = "Bỏ qua http/https và www khi so khớp";
            chkNormalize.AutoSize = true;
            chkToken.Text = "Match thông minh nhiều từ/token";
            chkToken.AutoSize = true;
            chkWordBoundary.Text = "Ưu tiên từ bắt đầu sau dấu chấm/gạch chéo/khoảng trắng";
            chkWordBoundary.AutoSize = true;
            chkFuzzy.Text = "Cho phép sai 1–2 ký tự ở đầu domain/tiêu đề";
            chkFuzzy.AutoSize = true;
            chkActivateOpen.Text = "Nếu trang đã mở: chuyển tới tab hiện có thay vì tạo trùng";
            chkActivateOpen.AutoSize = true;

            fuzzyRow.AutoSize = true;
            fuzzyRow.FlowDirection = FlowDirection.LeftToRight;
            fuzzyRow.Controls.Add(new Label { Text = "Mức sai ký tự tối đa:", AutoSize = true, Margin = new Padding(0, 7, 8, 0) });
            numFuzzy.Minimum = 0;
            numFuzzy.Maximum = 2;
            numFuzzy.Value = 1;
            numFuzzy.Width = 70;
            fuzzyRow.Controls.Add(numFuzzy);

            foreach (var c in new Control[] { chkLearn, chkSearchFallback, chkNormalize, chkToken, chkWordBoundary, chkFuzzy, fuzzyRow, chkActivateOpen })
            {
                c.Margin = new Padding(0, 5, 0, 5);
                omniboxFlow.Controls.Add(c);
            }
            grpOmnibox.Controls.Add(omniboxFlow);

            grpTabs.Text = "Hành vi Tab Pro";
            grpTabs.Dock = DockStyle.Fill;
            grpTabs.Padding = new Padding(10);
            tabsFlow.Dock = DockStyle.Fill;
            tabsFlow.FlowDirection = FlowDirection.TopDown;
            tabsFlow.WrapContents = false;
            tabsFlow.AutoScroll = true;

            chkOpenNext.Text = "Mở tab mới ngay cạnh tab đang dùng";
            chkOpenNext.AutoSize = true;
            chkAdaptiveWidth.Text = "Tự co giãn chiều rộng tab theo số lượng tab";
            chkAdaptiveWidth.AutoSize = true;
            chkMruAfterClose.Text = "Đóng tab xong chuyển về tab vừa dùng gần nhất (MRU)";
            chkMruAfterClose.AutoSize = true;
            chkBlankAfterLast.Text = "Đóng tab cuối cùng thì tự tạo Tab mới";
            chkBlankAfterLast.AutoSize = true;
            chkReopenBackground.Text = "Ctrl+Shift+T mở lại tab đã đóng ở nền";
            chkReopenBackground.AutoSize = true;
            chkDuplicateBackground.Text = "Nhân bản tab ở nền";
            chkDuplicateBackground.AutoSize = true;

            foreach (var c in new Control[] { chkOpenNext, chkAdaptiveWidth, chkMruAfterClose, chkBlankAfterLast, chkReopenBackground, chkDuplicateBackground })
            {
                c.Margin = new Padding(0, 5, 0, 5);
                tabsFlow.Controls.Add(c);
            }
            grpTabs.Controls.Add(tabsFlow);

            buttons.Dock = DockStyle.Fill;
            buttons.AutoSize = true;
            buttons.FlowDirection = FlowDirection.RightToLeft;
            btnSave.Text = "Lưu";
            btnSave.Width = 110;
            btnSave.Height = 34;
            btnCancel.Text = "Hủy";
            btnCancel.Width = 110;
            btnCancel.Height = 34;
            btnCancel.DialogResult = DialogResult.Cancel;
            buttons.Controls.Add(btnSave);
            buttons.Controls.Add(btnCancel);

            root.Controls.Add(lblTitle, 0, 0);
            root.Controls.Add(lblDescription, 0, 1);
            root.Controls.Add(grpOmnibox, 0, 2);
            root.Controls.Add(grpTabs, 0, 3);
            root.Controls.Add(buttons, 0, 5);
            this.Controls.Add(root);

            this.Text = "BrowserPro - Tab Intelligence V2";
            this.StartPosition = FormStartPosition.CenterParent;
            this.MinimumSize = new Size(650, 660);
            this.Size = new Size(760, 760);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.AcceptButton = btnSave;
            this.CancelButton = btnCancel;

            ((System.ComponentModel.ISupportInitialize)this.numFuzzy).EndInit();
            this.ResumeLayout(false);
        }
    }
}
