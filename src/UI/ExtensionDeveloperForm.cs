/*
 * A dialog that shows one extension's manifest.json text above its runtime log file, with buttons
 * to reload both, empty the log, and open the extension folder in Explorer. The constructor builds
 * the controls, wires the buttons, then loads once; each later reload goes through LoadData.
 */
using BrowserPro.Core;
using BrowserPro.Models;

namespace BrowserPro.UI;

public class ExtensionDeveloperForm : Form
{
    private readonly InstalledExtension _ext;
    private TextBox txtManifest, txtLog;
    private Button btnRefresh, btnClearLog, btnOpenFolder;
    private SplitContainer split;

    public ExtensionDeveloperForm(InstalledExtension ext)
    {
        _ext = ext;
        // This must run before the Click subscriptions below, because the buttons are null until
        // it creates them.
        InitializeComponent();
        ThemeManager.ApplyToControl(this);
        Text = "Extension Developer - " + ext.Manifest.Name;
        btnRefresh.Click += (_, _) => LoadData();
        btnClearLog.Click += (_, _) =>
        {
            // Clearing writes an empty file rather than deleting it; a failure is ignored and the
            // view reloads either way.
            try { File.WriteAllText(ExtensionManager.GetLogFile(_ext.Id), ""); } catch { }
            LoadData();
        };
        btnOpenFolder.Click += (_, _) =>
        {
            try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("explorer.exe", _ext.Folder) { UseShellExecute = true }); } catch { }
        };
        LoadData();
    }

    /// <summary>Manifest + browser runtime logs.</summary>
    private void LoadData()
    {
        // Read errors are shown as text in the box instead of being thrown, so the form still
        // opens when the manifest or log can't be read.
        try { txtManifest.Text = File.ReadAllText(Path.Combine(_ext.Folder, "manifest.json")); }
        catch (Exception ex) { txtManifest.Text = ex.Message; }
        try
        {
            string log = ExtensionManager.GetLogFile(_ext.Id);
            txtLog.Text = File.Exists(log) ? File.ReadAllText(log) : "(chưa có log)";
        }
        catch (Exception ex) { txtLog.Text = ex.Message; }
    }

    private void InitializeComponent()
    {
        split = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal, SplitterDistance = 260 };
        txtManifest = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Font = new Font("Consolas", 9) };
        txtLog = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Font = new Font("Consolas", 9) };
        split.Panel1.Controls.Add(txtManifest);
        split.Panel2.Controls.Add(txtLog);

        var toolbar = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 42, Padding = new Padding(8, 5, 8, 4) };
        btnRefresh = new Button { Text = "Refresh", Width = 90 };
        btnClearLog = new Button { Text = "Xóa log", Width = 90 };
        btnOpenFolder = new Button { Text = "Mở thư mục", Width = 110 };
        toolbar.Controls.AddRange(new Control[] { btnRefresh, btnClearLog, btnOpenFolder });

        Text = "Extension Developer";
        StartPosition = FormStartPosition.CenterParent;
        Size = new Size(800, 650);
        Controls.Add(split);
        Controls.Add(toolbar);
    }
}
