/*
 * Shows privacy toggles mirrored from SettingsManager.Current and a grid of per-host blocking
 * statistics read from PrivacyStatsManager. Saving copies the checkbox states back onto Current
 * and persists them. Clearing wipes the statistics and reloads the grid. Nothing is written until
 * Save is clicked.
 */
using System.Linq;
using System.Windows.Forms;
using BrowserPro.Core;

namespace BrowserPro.UI;

public class PrivacyCenterForm : Form
{
    public PrivacyCenterForm()
    {
        // Every control field stays null until InitializeComponent assigns it, so this call must
        // come before the loads and the handler wiring.
        InitializeComponent();
        LoadSettings();
        LoadStats();

        btnSave.Click += (_, _) => SaveSettings();
        btnClear.Click += (_, _) =>
        {
            // The reload after Clear empties the grid, and the summary then reads 0 requests on 0
            // websites.
            PrivacyStatsManager.Clear();
            LoadStats();
        };
        btnClose.Click += (_, _) => Close();

        ThemeManager.ApplyToControl(this);
    }

    private void LoadSettings()
    {
        var current = SettingsManager.Current;
        chkAdBlock.Checked = current.AdBlockEnabled;
        chkDnt.Checked = current.SendDoNotTrackHeader;
        chkGpc.Checked = current.GlobalPrivacyControlEnabled;
        chkHttps.Checked = current.HttpsOnlyMode;
        chkStats.Checked = current.PrivacyStatsEnabled;
    }

    private void SaveSettings()
    {
        var current = SettingsManager.Current;
        current.AdBlockEnabled = chkAdBlock.Checked;
        current.SendDoNotTrackHeader = chkDnt.Checked;
        current.GlobalPrivacyControlEnabled = chkGpc.Checked;
        current.HttpsOnlyMode = chkHttps.Checked;
        current.PrivacyStatsEnabled = chkStats.Checked;
        SettingsManager.Save();
        // The title changes to confirm the save and keeps that text until the form closes.
        Text = "BrowserPro Privacy Center — đã lưu";
    }

    private void LoadStats()
    {
        var rows = PrivacyStatsManager.Load()
            .OrderByDescending(x => x.Total)
            .ToList();

        // The grid builds its columns from the property names of these anonymous objects, so names
        // such as Tong or QuangCao become the visible headers.
        grid.DataSource = rows
            .Select(x => new
            {
                x.Host,
                Tong = x.Total,
                QuangCao = x.AdsBlocked,
                HinhAnh = x.ImagesBlocked,
                Tracker = x.TrackersBlocked,
                GanNhat = x.LastBlockedAt
            })
            .ToList();

        // N0 adds group separators and drops decimals. For example, a total of 12345 shows as
        // "12,345" under an English culture.
        lblSummary.Text = $"Đã chặn tổng cộng {rows.Sum(x => x.Total):N0} yêu cầu trên {rows.Count:N0} website.";
    }

    /// <summary>
    /// Child controls are disposed by the base class through Controls. The components container
    /// only holds non-control components.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
            components?.Dispose();
        base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    private System.ComponentModel.IContainer? components;

    private CheckBox chkAdBlock = null!;
    private CheckBox chkDnt = null!;
    private CheckBox chkGpc = null!;
    private CheckBox chkHttps = null!;
    private CheckBox chkStats = null!;
    private DataGridView grid = null!;
    private Button btnClear = null!;
    private Button btnSave = null!;
    private Button btnClose = null!;
    private Label lblSummary = null!;

    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        SuspendLayout();
        chkAdBlock = new CheckBox
        {
            Location = new System.Drawing.Point(14, 14),
            Size = new System.Drawing.Size(210, 24),
            Text = "Chặn quảng cáo / tracker"
        };
        chkDnt = new CheckBox
        {
            Location = new System.Drawing.Point(230, 14),
            Size = new System.Drawing.Size(160, 24),
            Text = "Do Not Track"
        };
        chkGpc = new CheckBox
        {
            Location = new System.Drawing.Point(396, 14),
            Size = new System.Drawing.Size(200, 24),
            Text = "Global Privacy Control"
        };
        chkHttps = new CheckBox
        {
            Location = new System.Drawing.Point(14, 42),
            Size = new System.Drawing.Size(210, 24),
            Text = "Ưu tiên HTTPS"
        };
        chkStats = new CheckBox
        {
            Location = new System.Drawing.Point(230, 42),
            Size = new System.Drawing.Size(230, 24),
            Text = "Lưu thống kê bảo vệ"
        };
        lblSummary = new Label
        {
            Location = new System.Drawing.Point(14, 74),
            Size = new System.Drawing.Size(582, 24),
            Text = "Thống kê"
        };
        grid = new DataGridView();
        ((System.ComponentModel.ISupportInitialize)grid).BeginInit();
        grid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        grid.Location = new System.Drawing.Point(14, 102);
        grid.Size = new System.Drawing.Size(582, 250);
        grid.ReadOnly = true;
        grid.AllowUserToAddRows = false;
        grid.AllowUserToDeleteRows = false;
        grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
        grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
        btnClear = new Button
        {
            Anchor = AnchorStyles.Bottom | AnchorStyles.Left,
            Location = new System.Drawing.Point(14, 366),
            Size = new System.Drawing.Size(130, 32),
            Text = "Xóa thống kê"
        };
        btnSave = new Button
        {
            Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
            Location = new System.Drawing.Point(408, 366),
            Size = new System.Drawing.Size(90, 32),
            Text = "Lưu"
        };
        btnClose = new Button
        {
            Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
            Location = new System.Drawing.Point(506, 366),
            Size = new System.Drawing.Size(90, 32),
            Text = "Đóng"
        };

        ClientSize = new System.Drawing.Size(610, 412);
        Controls.AddRange(new Control[]
        {
            chkAdBlock, chkDnt, chkGpc, chkHttps, chkStats,
            lblSummary, grid,
            btnClear, btnSave, btnClose
        });
        MinimumSize = new System.Drawing.Size(560, 360);
        StartPosition = FormStartPosition.CenterParent;
        Text = "BrowserPro Privacy Center";
        ((System.ComponentModel.ISupportInitialize)grid).EndInit();
        ResumeLayout(false);
    }

    #endregion
}
