/*
 * A dialog that shows one extension's error and message counts, its quarantine state and its
 * diagnostics report, with actions to reset health, wipe its data, and toggle quarantine. Only the
 * id is kept, and each refresh looks the extension up again, closing the form once it is gone. The
 * form listens to ExtensionHealthManager.Changed while open and detaches on close.
 */
using BrowserPro.Core;
using BrowserPro.Models;

namespace BrowserPro.UI;

public class ExtensionHealthForm : Form
{
    private readonly string _id;
    private System.ComponentModel.IContainer? components;
    private Label lblTitle = null!;
    private Label lblSummary = null!;
    private TextBox txtDetails = null!;
    private Button btnCopy = null!, btnResetHealth = null!, btnResetData = null!, btnQuarantine = null!, btnClose = null!;

    public ExtensionHealthForm(InstalledExtension ext)
    {
        _id = ext.Id;
        InitializeComponent();
        ThemeManager.ApplyToControl(this);
        btnClose.Click += (_, _) => Close();
        btnCopy.Click += (_, _) => { try { Clipboard.SetText(txtDetails.Text); } catch { } };
        btnResetHealth.Click += (_, _) => { ExtensionHealthManager.Reset(_id); RefreshView(); };
        btnResetData.Click += (_, _) => ResetData();
        btnQuarantine.Click += (_, _) => ToggleQuarantine();
        ExtensionHealthManager.Changed += Changed;
        // Detaching keeps the static event from holding the closed form and calling into it.
        FormClosed += (_, _) => ExtensionHealthManager.Changed -= Changed;
        RefreshView();
    }

    private void Changed(object? s, EventArgs e)
    {
        if (IsDisposed) return;
        // BeginInvoke queues the refresh on the form's UI thread, so the handler can be raised
        // from any thread.
        BeginInvoke(new Action(RefreshView));
    }

    private void RefreshView()
    {
        var ext = ExtensionManager.Find(_id);
        if (ext is null) { Close(); return; }
        var h = ExtensionHealthManager.Get(_id);
        lblTitle.Text = ext.Manifest.Name + " • Health & Diagnostics";
        lblSummary.Text = $"Errors: {h.Errors}   Messages: {h.Messages}   Quarantine: {(h.Quarantined ? "ON" : "OFF")}";
        txtDetails.Text = ExtensionManager.GetDiagnosticsText(_id);
    }

    private void ToggleQuarantine()
    {
        var h = ExtensionHealthManager.Get(_id);
        // h holds the state before the toggle. If it was quarantined, quarantine turns off with an
        // empty reason and SetEnabled gets true. If it was not, quarantine turns on with a manual
        // reason and the extension is disabled.
        ExtensionHealthManager.SetQuarantine(_id, !h.Quarantined, h.Quarantined ? "" : "Cách ly thủ công bởi người dùng");
        ExtensionManager.SetEnabled(_id, h.Quarantined);
        RefreshView();
    }

    private void ResetData()
    {
        // Any answer other than Yes leaves the data untouched.
        if (MessageBox.Show(this, "Xóa storage/context menu/runtime health của extension này?", "BrowserPro", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) return;
        ExtensionManager.ResetExtensionData(_id);
        RefreshView();
    }

    protected override void Dispose(bool disposing) { if (disposing) components?.Dispose(); base.Dispose(disposing); }

    /// <summary>
    /// The Fill box is added first and the docked bars after it. Docking handles the last-added
    /// control first, so lblTitle sits on top, lblSummary sits under it, and txtDetails takes the
    /// space that is left.
    /// </summary>
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        lblTitle = new Label { Dock = DockStyle.Top, Height = 42, Font = new Font("Segoe UI", 14, FontStyle.Bold), Padding = new Padding(12, 10, 8, 4), Text = "Extension Health & Diagnostics" };
        lblSummary = new Label { Dock = DockStyle.Top, Height = 34, Padding = new Padding(12, 6, 8, 4), Text = "Runtime health" };
        txtDetails = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Font = new Font("Consolas", 10) };
        var actions = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 50, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(8) };
        btnClose = new Button { Text = "Đóng", Width = 90 };
        btnCopy = new Button { Text = "Copy report", Width = 110 };
        btnResetHealth = new Button { Text = "Reset health", Width = 110 };
        btnResetData = new Button { Text = "Reset data", Width = 110 };
        btnQuarantine = new Button { Text = "Cách ly/Bỏ cách ly", Width = 135 };
        actions.Controls.AddRange(new Control[] { btnClose, btnCopy, btnResetHealth, btnResetData, btnQuarantine });
        Text = "BrowserPro - Extension Health";
        StartPosition = FormStartPosition.CenterParent;
        MinimumSize = new Size(700, 480);
        Size = new Size(820, 580);
        Controls.Add(txtDetails);
        Controls.Add(actions);
        Controls.Add(lblSummary);
        Controls.Add(lblTitle);
    }
}
