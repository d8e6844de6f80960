/*
 * A dialog for editing the code-view settings held in SettingsManager.Current. The constructor
 * builds the controls, copies the current settings into them, wires the buttons and applies the
 * theme. Save writes every control back to the shared settings object, persists it, and closes
 * with OK. Defaults changes only the controls. Close leaves the settings as they were.
 */
using BrowserPro.Core;

namespace BrowserPro.UI;

public class ViewSourceSettingsForm : Form
{
    private System.ComponentModel.IContainer? components = null;
    private TableLayoutPanel layout = null!;
    private CheckBox chkSyntax = null!, chkLineNumbers = null!, chkCurrentLine = null!, chkWrap = null!, chkPretty = null!;
    private ComboBox cboTheme = null!;
    private NumericUpDown nudFontSize = null!, nudMaxChars = null!;
    private Label lblTheme = null!, lblFont = null!, lblMax = null!;
    private FlowLayoutPanel buttons = null!;
    private Button btnSave = null!, btnDefaults = null!, btnCancel = null!;

    public ViewSourceSettingsForm()
    {
        InitializeComponent();
        LoadValues();
        btnSave.Click += (_, _) => SaveValues();
        btnDefaults.Click += (_, _) => SetDefaults();
        btnCancel.Click += (_, _) => Close();
        ThemeManager.ApplyToControl(this);
    }

    private void LoadValues()
    {
        var s = SettingsManager.Current;
        chkSyntax.Checked = s.ViewSourceSyntaxHighlight;
        chkLineNumbers.Checked = s.ViewSourceShowLineNumbers;
        chkCurrentLine.Checked = s.ViewSourceHighlightCurrentLine;
        chkWrap.Checked = s.ViewSourceWordWrap;
        chkPretty.Checked = s.ViewSourcePrettyPrint;
        cboTheme.SelectedItem = s.ViewSourceCodeTheme;
        // If the stored theme is not one of the three list items, or is null, nothing gets
        // selected and SelectedIndex stays -1, so Auto is chosen instead.
        if (cboTheme.SelectedIndex < 0) cboTheme.SelectedItem = "Auto";
        // NumericUpDown throws if Value is outside Minimum..Maximum, so stored values are clamped
        // to the same ranges set in InitializeComponent. For example, a stored font size of 30
        // becomes 22.
        nudFontSize.Value = (decimal)Math.Clamp(s.ViewSourceFontSize, 7f, 22f);
        // For example, a stored limit of 10000 becomes 50000.
        nudMaxChars.Value = Math.Clamp(s.ViewSourceHighlightMaxChars, 50000, 2000000);
    }

    private void SaveValues()
    {
        var s = SettingsManager.Current;
        s.ViewSourceSyntaxHighlight = chkSyntax.Checked;
        s.ViewSourceShowLineNumbers = chkLineNumbers.Checked;
        s.ViewSourceHighlightCurrentLine = chkCurrentLine.Checked;
        s.ViewSourceWordWrap = chkWrap.Checked;
        s.ViewSourcePrettyPrint = chkPretty.Checked;
        // With no selection, Auto is stored.
        s.ViewSourceCodeTheme = cboTheme.SelectedItem?.ToString() ?? "Auto";
        s.ViewSourceFontSize = (float)nudFontSize.Value;
        s.ViewSourceHighlightMaxChars = (int)nudMaxChars.Value;
        SettingsManager.Save();
        // Setting OK lets a caller using ShowDialog tell a save apart from the Close button, which
        // leaves DialogResult unset.
        DialogResult = DialogResult.OK;
        Close();
    }

    /// <summary>
    /// These values are not persisted until Save is clicked.
    /// </summary>
    private void SetDefaults()
    {
        chkSyntax.Checked = true;
        chkLineNumbers.Checked = true;
        chkCurrentLine.Checked = true;
        chkWrap.Checked = false;
        chkPretty.Checked = true;
        cboTheme.SelectedItem = "Auto";
        nudFontSize.Value = 10m;
        nudMaxChars.Value = 400000m;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing) components?.Dispose();
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        layout = new TableLayoutPanel();
        chkSyntax = new CheckBox();
        chkLineNumbers = new CheckBox();
        chkCurrentLine = new CheckBox();
        chkWrap = new CheckBox();
        chkPretty = new CheckBox();
        cboTheme = new ComboBox();
        nudFontSize = new NumericUpDown();
        nudMaxChars = new NumericUpDown();
        lblTheme = new Label();
        lblFont = new Label();
        lblMax = new Label();
        buttons = new FlowLayoutPanel();
        btnSave = new Button();
        btnDefaults = new Button();
        btnCancel = new Button();
        ((System.ComponentModel.ISupportInitialize)nudFontSize).BeginInit();
        ((System.ComponentModel.ISupportInitialize)nudMaxChars).BeginInit();
        SuspendLayout();

        layout.Dock = DockStyle.Fill;
        layout.Padding = new Padding(16);
        layout.ColumnCount = 2;
        layout.RowCount = 9;
        layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 58));
        layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 42));
        for (int i = 0; i < 8; i++) layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));

        chkSyntax.Text = "Syntax highlighting"; chkSyntax.AutoSize = true;
        chkLineNumbers.Text = "Hiện số dòng"; chkLineNumbers.AutoSize = true;
        chkCurrentLine.Text = "Highlight dòng hiện tại"; chkCurrentLine.AutoSize = true;
        chkWrap.Text = "Word wrap"; chkWrap.AutoSize = true;
        chkPretty.Text = "Pretty HTML khi tải source"; chkPretty.AutoSize = true;
        lblTheme.Text = "Code theme"; lblTheme.AutoSize = true;
        cboTheme.DropDownStyle = ComboBoxStyle.DropDownList;
        cboTheme.Items.AddRange(["Auto", "Dark", "Light"]);
        cboTheme.Dock = DockStyle.Fill;
        lblFont.Text = "Cỡ chữ code"; lblFont.AutoSize = true;
        nudFontSize.Minimum = 7m; nudFontSize.Maximum = 22m; nudFontSize.DecimalPlaces = 1; nudFontSize.Increment = 0.5m;
        nudFontSize.Dock = DockStyle.Fill;
        lblMax.Text = "Giới hạn ký tự được syntax highlight"; lblMax.AutoSize = true;
        nudMaxChars.Minimum = 50000; nudMaxChars.Maximum = 2000000; nudMaxChars.Increment = 50000; nudMaxChars.ThousandsSeparator = true;
        nudMaxChars.Dock = DockStyle.Fill;

        layout.Controls.Add(chkSyntax, 0, 0); layout.SetColumnSpan(chkSyntax, 2);
        layout.Controls.Add(chkLineNumbers, 0, 1); layout.SetColumnSpan(chkLineNumbers, 2);
        layout.Controls.Add(chkCurrentLine, 0, 2); layout.SetColumnSpan(chkCurrentLine, 2);
        layout.Controls.Add(chkWrap, 0, 3); layout.SetColumnSpan(chkWrap, 2);
        layout.Controls.Add(chkPretty, 0, 4); layout.SetColumnSpan(chkPretty, 2);
        layout.Controls.Add(lblTheme, 0, 5); layout.Controls.Add(cboTheme, 1, 5);
        layout.Controls.Add(lblFont, 0, 6); layout.Controls.Add(nudFontSize, 1, 6);
        layout.Controls.Add(lblMax, 0, 7); layout.Controls.Add(nudMaxChars, 1, 7);

        buttons.Dock = DockStyle.Bottom;
        buttons.Height = 48;
        buttons.Padding = new Padding(10, 8, 10, 8);
        buttons.FlowDirection = FlowDirection.RightToLeft;
        btnSave.Text = "Lưu"; btnSave.Width = 90;
        btnDefaults.Text = "Mặc định"; btnDefaults.Width = 90;
        btnCancel.Text = "Đóng"; btnCancel.Width = 90;
        buttons.Controls.Add(btnSave);
        buttons.Controls.Add(btnCancel);
        buttons.Controls.Add(btnDefaults);

        Controls.Add(layout);
        Controls.Add(buttons);
        Text = "View Source - Code Settings";
        StartPosition = FormStartPosition.CenterScreen;
        ClientSize = new Size(520, 430);
        MinimumSize = new Size(500, 420);
        ((System.ComponentModel.ISupportInitialize)nudFontSize).EndInit();
        ((System.ComponentModel.ISupportInitialize)nudMaxChars).EndInit();
        ResumeLayout(false);
    }
}
