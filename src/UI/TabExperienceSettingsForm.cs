/*
 * Edits the tab behaviour settings held in SettingsManager.Current. LoadValues copies each setting
 * into its check box or spinner when the form is built, and Save_Click writes them all back,
 * persists them and closes with OK. Cancel closes through the designer's CancelButton without
 * changing any setting.
 */
namespace BrowserPro.UI
{
    public partial class TabExperienceSettingsForm : Form
    {
        public TabExperienceSettingsForm()
        {
            InitializeComponent();
            LoadValues();
        }

        /// <summary>
        /// Reads the shared settings object directly, so the form shows whatever values are
        /// currently in memory.
        /// </summary>
        private void LoadValues()
        {
            var s = Core.SettingsManager.Current;
            chkHoverCard.Checked = s.TabHoverCardEnabled;
            // Stored numbers are clamped into the spinner's range before assignment, because
            // NumericUpDown.Value rejects values outside Minimum..Maximum. For example, a stored
            // delay of 5000 shows as 2000.
            numHoverDelay.Value = Math.Clamp(s.TabHoverCardDelayMs, (int)numHoverDelay.Minimum, (int)numHoverDelay.Maximum);
            chkWheel.Checked = s.TabWheelSwitchEnabled;
            chkMiddleClose.Checked = s.TabMiddleClickCloseEnabled;
            chkDoubleClose.Checked = s.TabDoubleClickCloseEnabled;
            chkHoverClose.Checked = s.TabCloseButtonOnlyOnHover;
            chkProtectPinned.Checked = s.ProtectPinnedTabsFromClose;
            chkNewAtEnd.Checked = s.NewTabAtEnd;
            chkInheritGroup.Checked = s.NewTabInheritGroup;
            chkDuplicateGroup.Checked = s.DuplicateTabInheritGroup;
            chkDuplicatePin.Checked = s.DuplicateTabInheritPin;
            chkDuplicateMute.Checked = s.DuplicateTabInheritMute;
            chkReopenGroup.Checked = s.ReopenTabInheritGroup;
            chkReopenPin.Checked = s.ReopenTabInheritPin;
            chkReopenMute.Checked = s.ReopenTabInheritMute;
            chkDomain.Checked = s.ShowTabDomainInHoverCard;
            chkAge.Checked = s.ShowTabAgeInHoverCard;
            chkCtrlShiftPage.Checked = s.CtrlShiftPageSwitchTabs;
            numMinWidth.Value = Math.Clamp(s.TabMinWidth, (int)numMinWidth.Minimum, (int)numMinWidth.Maximum);
            numMaxWidth.Value = Math.Clamp(s.TabMaxWidth, (int)numMaxWidth.Minimum, (int)numMaxWidth.Maximum);
        }

        private void Save_Click(object? sender, EventArgs e)
        {
            // Writes into the same shared instance LoadValues read from, then SettingsManager.Save
            // persists it.
            var s = Core.SettingsManager.Current;
            s.TabHoverCardEnabled = chkHoverCard.Checked;
            s.TabHoverCardDelayMs = (int)numHoverDelay.Value;
            s.TabWheelSwitchEnabled = chkWheel.Checked;
            s.TabMiddleClickCloseEnabled = chkMiddleClose.Checked;
            s.TabDoubleClickCloseEnabled = chkDoubleClose.Checked;
            s.TabCloseButtonOnlyOnHover = chkHoverClose.Checked;
            s.ProtectPinnedTabsFromClose = chkProtectPinned.Checked;
            s.NewTabAtEnd = chkNewAtEnd.Checked;
            s.NewTabInheritGroup = chkInheritGroup.Checked;
            s.DuplicateTabInheritGroup = chkDuplicateGroup.Checked;
            s.DuplicateTabInheritPin = chkDuplicatePin.Checked;
            s.DuplicateTabInheritMute = chkDuplicateMute.Checked;
            s.ReopenTabInheritGroup = chkReopenGroup.Checked;
            s.ReopenTabInheritPin = chkReopenPin.Checked;
            s.ReopenTabInheritMute = chkReopenMute.Checked;
            s.ShowTabDomainInHoverCard = chkDomain.Checked;
            s.ShowTabAgeInHoverCard = chkAge.Checked;
            s.CtrlShiftPageSwitchTabs = chkCtrlShiftPage.Checked;
            s.TabMinWidth = (int)numMinWidth.Value;
            // Max width is never saved below min width: with min 180 and max 150, max is saved as
            // 180.
            s.TabMaxWidth = Math.Max((int)numMinWidth.Value, (int)numMaxWidth.Value);
            Core.SettingsManager.Save();
            // Setting OK lets a caller of ShowDialog tell that the settings were saved.
            DialogResult = DialogResult.OK;
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) components?.Dispose();
            base.Dispose(disposing);
        }
    }
}
