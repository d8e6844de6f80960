/*
 * Edits the address-bar suggestion options of SettingsManager.Current: eleven check boxes plus a
 * suggestion count and a typing debounce in milliseconds. The constructor builds the controls in
 * code, then LoadValues fills them from settings. Save runs SaveValues, which writes every value
 * back, persists through SettingsManager.Save and closes with DialogResult.OK. Nothing is written
 * unless Save is clicked.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BrowserPro.Core;

namespace BrowserPro.UI
{
    public class OmniboxProSettingsForm : Form
    {
        private System.ComponentModel.IContainer components = null;

        // UI controls
        private CheckBox chkEnabled = null!;
        private CheckBox chkFirstChar = null!;
        private CheckBox chkSequence = null!;
        private CheckBox chkHistory = null!;
        private CheckBox chkBookmarks = null!;
        private CheckBox chkOpenTabs = null!;
        private CheckBox chkRecent = null!;
        private CheckBox chkFrequency = null!;
        private CheckBox chkCtrlEnter = null!;
        private CheckBox chkAltEnter = null!;
        private CheckBox chkMiddleClick = null!;
        private NumericUpDown numCount = null!;
        private NumericUpDown numDebounce = null!;
        private Button btnSave = null!;
        private Button btnCancel = null!;
        private Label lblIntro = null!;

        public OmniboxProSettingsForm()
        {
            InitializeComponent();
            LoadValues();
            // There is no Click handler for btnCancel; its DialogResult of Cancel ends a modal
            // ShowDialog session by itself and leaves settings unchanged.
            btnSave.Click += (_, _) => SaveValues();
        }

        private void LoadValues()
        {
            var settings = SettingsManager.Current;
            chkEnabled.Checked = settings.SmartAddressSuggestionsEnabled;
            chkFirstChar.Checked = settings.AddressSuggestOnFirstCharacter;
            chkSequence.Checked = settings.AddressSuggestFourFiveSequence;
            chkHistory.Checked = settings.AddressSuggestHistory;
            chkBookmarks.Checked = settings.AddressSuggestBookmarks;
            chkOpenTabs.Checked = settings.AddressSuggestOpenTabs;
            chkRecent.Checked = settings.AddressPreferRecent;
            chkFrequency.Checked = settings.AddressPreferFrequency;
            chkCtrlEnter.Checked = settings.CtrlEnterSuggestionOpensNewTab;
            chkAltEnter.Checked = settings.AltEnterAddressOpensNewTab;
            chkMiddleClick.Checked = settings.MiddleClickSuggestionOpensNewTab;
            // These literal bounds must match numCount (4..30) and numDebounce (0..500) as set in
            // InitializeComponent, because assigning Value out of range throws; a stored debounce
            // of 800 shows as 500.
            numCount.Value = Math.Clamp(settings.AddressSuggestionCount, 4, 30);
            numDebounce.Value = Math.Clamp(settings.AddressSuggestionDebounceMs, 0, 500);
        }

        private void SaveValues()
        {
            var settings = SettingsManager.Current;
            settings.SmartAddressSuggestionsEnabled = chkEnabled.Checked;
            settings.AddressSuggestOnFirstCharacter = chkFirstChar.Checked;
            settings.AddressSuggestFourFiveSequence = chkSequence.Checked;
            settings.AddressSuggestHistory = chkHistory.Checked;
            settings.AddressSuggestBookmarks = chkBookmarks.Checked;
            settings.AddressSuggestOpenTabs = chkOpenTabs.Checked;
            settings.AddressPreferRecent = chkRecent.Checked;
            settings.AddressPreferFrequency = chkFrequency.Checked;
            settings.CtrlEnterSuggestionOpensNewTab = chkCtrlEnter.Checked;
            settings.AltEnterAddressOpensNewTab = chkAltEnter.Checked;
            settings.MiddleClickSuggestionOpensNewTab = chkMiddleClick.Checked;
            settings.AddressSuggestionCount = (int)numCount.Value;
            settings.AddressSuggestionDebounceMs = (int)numDebounce.Value;
            // Persists only after every field is assigned, so the saved state always reflects the
            // whole dialog.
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

        /// <summary>
        /// The intro label and the buttons size to their content, while the middle row takes the
        /// remaining height and scrolls when the options outgrow it. The intro wraps at 610 pixels
        /// because a maximum height of 0 leaves its height unbounded. The number rows follow the
        /// check boxes, and their defaults of 12 and 70 are replaced by LoadValues.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            Text = "Omnibox Pro - Gợi ý & mở tab";
            StartPosition = FormStartPosition.CenterParent;
            MinimumSize = new Size(620, 650);
            Size = new Size(680, 700);
            AutoScaleMode = AutoScaleMode.Dpi;

            var root = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(18),
                RowCount = 3,
                ColumnCount = 1
            };
            root.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            root.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            root.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            lblIntro = new Label
            {
                AutoSize = true,
                MaximumSize = new Size(610, 0),
                Text = "Gợi ý trang đã mở ngay từ ký tự đầu tiên và ưu tiên URL/tiêu đề/domain có chuỗi 4–5 ký tự liên tiếp trùng nhau. Bộ máy này dùng cache managed-code, không dùng Shell AutoComplete."
            };

            var content = new FlowLayoutPanel
            {
                Dock = DockStyle.Fill,
                FlowDirection = FlowDirection.TopDown,
                WrapContents = false,
                AutoScroll = true,
                Padding = new Padding(0, 12, 0, 12)
            };

            chkEnabled = Box("Bật Omnibox Pro");
            chkFirstChar = Box("Hiện history ngay từ ký tự đầu tiên");
            chkSequence = Box("Ưu tiên match 4–5 ký tự liên tiếp");
            chkHistory = Box("Gợi ý từ History");
            chkBookmarks = Box("Gợi ý từ Bookmark");
            chkOpenTabs = Box("Gợi ý cả tab đang mở");
            chkRecent = Box("Ưu tiên trang truy cập gần đây");
            chkFrequency = Box("Ưu tiên trang truy cập nhiều lần");
            chkCtrlEnter = Box("Ctrl+Enter trên gợi ý: mở tab mới");
            chkAltEnter = Box("Alt+Enter trên thanh địa chỉ: mở tab mới");
            chkMiddleClick = Box("Middle-click gợi ý: mở tab mới");

            foreach (var c in new Control[] { chkEnabled, chkFirstChar, chkSequence, chkHistory, chkBookmarks, chkOpenTabs, chkRecent, chkFrequency, chkCtrlEnter, chkAltEnter, chkMiddleClick })
            {
                content.Controls.Add(c);
            }

            var countRow = new FlowLayoutPanel { AutoSize = true };
            countRow.Controls.Add(new Label { Text = "Số gợi ý tối đa:", AutoSize = true, Margin = new Padding(0, 7, 8, 0) });
            numCount = new NumericUpDown { Minimum = 4, Maximum = 30, Value = 12, Width = 80 };
            countRow.Controls.Add(numCount);
            content.Controls.Add(countRow);

            var debounceRow = new FlowLayoutPanel { AutoSize = true };
            debounceRow.Controls.Add(new Label { Text = "Debounce khi gõ (ms):", AutoSize = true, Margin = new Padding(0, 7, 8, 0) });
            numDebounce = new NumericUpDown { Minimum = 0, Maximum = 500, Increment = 10, Value = 70, Width = 80 };
            debounceRow.Controls.Add(numDebounce);
            content.Controls.Add(debounceRow);

            var buttons = new FlowLayoutPanel
            {
                Dock = DockStyle.Fill,
                FlowDirection = FlowDirection.RightToLeft,
                AutoSize = true
            };
            btnSave = new Button { Text = "Lưu", Width = 100, Height = 34 };
            btnCancel = new Button { Text = "Hủy", Width = 100, Height = 34, DialogResult = DialogResult.Cancel };
            buttons.Controls.Add(btnSave);
            buttons.Controls.Add(btnCancel);

            root.Controls.Add(lblIntro, 0, 0);
            root.Controls.Add(content, 0, 1);
            root.Controls.Add(buttons, 0, 2);
            Controls.Add(root);
            AcceptButton = btnSave;
            CancelButton = btnCancel;
        }

        /// <summary>
        /// Shared by all eleven option boxes so each sizes to its text and keeps 6 pixels of
        /// spacing above and below.
        /// </summary>
        private static CheckBox Box(string text)
        {
            return new CheckBox { Text = text, AutoSize = true, Margin = new Padding(0, 6, 0, 6) };
        }
    }
}
