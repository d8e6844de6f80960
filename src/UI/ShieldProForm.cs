/*
 * Edits the ad-blocking and privacy settings in a modal dialog. On construction, the checkboxes
 * are filled from the shared SettingsManager.Current object and the rules box from AdBlocker. The
 * Save button writes the checkboxes back to that same object, persists it, stores the rule text,
 * then closes with OK. The Cancel button only closes with Cancel, so nothing is written back.
 */
using BrowserPro.Core;

namespace BrowserPro.UI;

public class ShieldProForm : Form
{
    private System.ComponentModel.IContainer? components;
    private CheckBox chkAdBlock, chkEnhanced, chkTrackers, chkPatterns, chkPopups, chkDnt, chkGpc;
    private TextBox txtRules;
    private Button btnSave, btnCancel;

    public ShieldProForm()
    {
        InitializeComponent();
        LoadValues();
    }

    private void LoadValues()
    {
        var s = SettingsManager.Current;
        chkAdBlock.Checked = s.AdBlockEnabled;
        chkEnhanced.Checked = s.EnhancedAdBlockEnabled;
        chkTrackers.Checked = s.BlockKnownTrackers;
        chkPatterns.Checked = s.BlockCommonAdUrlPatterns;
        chkPopups.Checked = s.BlockPopups;
        chkDnt.Checked = s.SendDoNotTrackHeader;
        chkGpc.Checked = s.GlobalPrivacyControlEnabled;
        txtRules.Text = AdBlocker.GetCustomRulesText();
    }

    /// <summary>
    /// Settings are persisted through SettingsManager.Save before the rule text goes to
    /// AdBlocker.SetCustomRulesText, so the two stores are updated one after the other. The OK
    /// result is set only after both calls have run.
    /// </summary>
    private void btnSave_Click(object? sender, EventArgs e)
    {
        var s = SettingsManager.Current;
        s.AdBlockEnabled = chkAdBlock.Checked;
        s.EnhancedAdBlockEnabled = chkEnhanced.Checked;
        s.BlockKnownTrackers = chkTrackers.Checked;
        s.BlockCommonAdUrlPatterns = chkPatterns.Checked;
        s.BlockPopups = chkPopups.Checked;
        s.SendDoNotTrackHeader = chkDnt.Checked;
        s.GlobalPrivacyControlEnabled = chkGpc.Checked;
        SettingsManager.Save();
        AdBlocker.SetCustomRulesText(txtRules.Text);
        DialogResult = DialogResult.OK;
        Close();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing) components?.Dispose();
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        var title = new Label { Text = "🛡 BrowserPro Shield V2", Dock = DockStyle.Top, Height = 48, Font = new Font("Segoe UI", 16, FontStyle.Bold), Padding = new Padding(12, 9, 0, 0) };
        var options = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 190, FlowDirection = FlowDirection.TopDown, WrapContents = false, Padding = new Padding(14, 8, 8, 8) };
        chkAdBlock = new() { Text = "Bật chặn quảng cáo", AutoSize = true };
        chkEnhanced = new() { Text = "Engine chặn nâng cao", AutoSize = true };
        chkTrackers = new() { Text = "Chặn tracker đã biết", AutoSize = true };
        chkPatterns = new() { Text = "Chặn mẫu URL quảng cáo phổ biến", AutoSize = true };
        chkPopups = new() { Text = "Chặn popup", AutoSize = true };
        chkDnt = new() { Text = "Gửi DNT", AutoSize = true };
        chkGpc = new() { Text = "Gửi Global Privacy Control", AutoSize = true };
        options.Controls.AddRange(new Control[] { chkAdBlock, chkEnhanced, chkTrackers, chkPatterns, chkPopups, chkDnt, chkGpc });
        var rulesLabel = new Label { Text = "Custom rules (domain, ||domain^, @@||domain^):", Dock = DockStyle.Top, Height = 28, Padding = new Padding(12, 5, 0, 0) };
        txtRules = new TextBox { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Both, AcceptsReturn = true, AcceptsTab = true, Font = new Font("Consolas", 9) };
        var actions = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 48, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(8) };
        btnSave = new Button { Text = "Lưu", Width = 95, Height = 30 }; btnCancel = new Button { Text = "Hủy", Width = 95, Height = 30, DialogResult = DialogResult.Cancel };
        btnSave.Click += btnSave_Click;
        actions.Controls.Add(btnSave); actions.Controls.Add(btnCancel);
        Controls.Add(txtRules); Controls.Add(actions); Controls.Add(rulesLabel); Controls.Add(options); Controls.Add(title);
        Text = "BrowserPro Shield V2"; StartPosition = FormStartPosition.CenterParent; Width = 720; Height = 610; MinimumSize = new Size(620, 480); AcceptButton = btnSave; CancelButton = btnCancel;
    }
}
