using BrowserPro.Core;
using BrowserPro.Models;

namespace BrowserPro.UI;

public partial class FontAppearanceSettingsForm : Form
{
    private int _accent, _window, _toolbar, _input, _text, _border;
    public event EventHandler? AppearanceApplied;

    public FontAppearanceSettingsForm()
    {
        InitializeComponent();
        PopulateFonts();
        LoadSettings();
        WireEvents();
        RefreshPreview();
    }

    private void PopulateFonts()
    {
        var fonts = FontFamily.Families.Select(f => f.Name).OrderBy(x => x, StringComparer.CurrentCultureIgnoreCase).ToArray();
        foreach (var combo in new[] { cboUiFont, cboOmniboxFont, cboTabFont, cboMenuFont, cboCodeFont })
        {
            combo.Items.AddRange(fonts);
        }
    }

    private void LoadSettings()
    {
        var s = SettingsManager.Current;
        SetFont(cboUiFont, s.UiFontFamily); SetFont(cboOmniboxFont, s.OmniboxFontFamily);
        SetFont(cboTabFont, s.TabFontFamily); SetFont(cboMenuFont, s.MenuFontFamily); SetFont(cboCodeFont, s.CodeFontFamily);
        numUiSize.Value = Clamp(s.UiBaseFontSize, numUiSize); numOmniboxSize.Value = Clamp(s.OmniboxFontSize, numOmniboxSize);
        numTabSize.Value = Clamp(s.TabFontSize, numTabSize); numMenuSize.Value = Clamp(s.MenuFontSize, numMenuSize); numCodeSize.Value = Clamp(s.CodeFontSize, numCodeSize);
        chkUiBold.Checked = s.UiFontBold; chkOmniboxBold.Checked = s.OmniboxFontBold; chkTabBold.Checked = s.TabFontBold;
        cboTheme.SelectedIndex = (int)s.Theme; cboDensity.SelectedItem = s.UiDensity;
        if (cboDensity.SelectedIndex < 0) cboDensity.SelectedIndex = 1;
        numToolbarHeight.Value = Math.Clamp(s.ToolbarHeight, (int)numToolbarHeight.Minimum, (int)numToolbarHeight.Maximum);
        numButtonSize.Value = Math.Clamp(s.ToolbarButtonSize, (int)numButtonSize.Minimum, (int)numButtonSize.Maximum);
        chkRounded.Checked = s.UseRoundedUi; chkSoftBorders.Checked = s.UseSoftBorders; chkShadow.Checked = s.UseToolbarShadow;
        chkAccentLine.Checked = s.UseTabAccentLine; chkMica.Checked = s.UseMicaLikeSurface; chkFollowAccent.Checked = s.FollowWindowsAccent;
        chkAnimate.Checked = s.AnimateUiTransitions; chkSeparators.Checked = s.ShowToolbarSeparators; chkSmoothing.Checked = s.FontSmoothingHint;
        _accent = s.AccentColorArgb; _window = s.WindowBackgroundArgb; _toolbar = s.ToolbarBackgroundArgb; _input = s.InputBackgroundArgb; _text = s.TextColorArgb; _border = s.BorderColorArgb;
        RefreshSwatches();
    }

    private static decimal Clamp(float v, NumericUpDown n) => Math.Clamp((decimal)v, n.Minimum, n.Maximum);

    private static void SetFont(ComboBox c, string name)
    {
        var i = c.FindStringExact(name); c.SelectedIndex = i >= 0 ? i : Math.Max(0, c.FindStringExact("Segoe UI"));
    }

    private void WireEvents()
    {
        foreach (var c in new Control[] { cboUiFont, cboOmniboxFont, cboTabFont, cboMenuFont, cboCodeFont, cboTheme, cboDensity, numUiSize, numOmniboxSize, numTabSize, numMenuSize, numCodeSize, numToolbarHeight, numButtonSize, chkUiBold, chkOmniboxBold, chkTabBold, chkRounded, chkSoftBorders, chkShadow, chkAccentLine, chkMica, chkFollowAccent, chkAnimate, chkSeparators, chkSmoothing })
        {
            if (c is ComboBox cb) cb.SelectedIndexChanged += (_, _) => RefreshPreview();
            else if (c is NumericUpDown nud) nud.ValueChanged += (_, _) => RefreshPreview();
            else if (c is CheckBox chk) chk.CheckedChanged += (_, _) => RefreshPreview();
        }
        btnAccent.Click += (_, _) => Pick(ref _accent, "Màu nhấn"); btnWindow.Click += (_, _) => Pick(ref _window, "Nền cửa sổ");
        btnToolbar.Click += (_, _) => Pick(ref _toolbar, "Toolbar"); btnInput.Click += (_, _) => Pick(ref _input, "Ô nhập");
        btnText.Click += (_, _) => Pick(ref _text, "Màu chữ"); btnBorder.Click += (_, _) => Pick(ref _border, "Màu viền");
        btnResetColors.Click += (_, _) => { _window = _toolbar = _input = _text = _border = 0; _accent = Color.FromArgb(0, 120, 215).ToArgb(); RefreshSwatches(); RefreshPreview(); };
        btnResetFonts.Click += (_, _) => { SetFont(cboUiFont, "Segoe UI"); SetFont(cboOmniboxFont, "Segoe UI"); SetFont(cboTabFont, "Segoe UI"); SetFont(cboMenuFont, "Segoe UI"); SetFont(cboCodeFont, "Consolas"); numUiSize.Value = 9; numOmniboxSize.Value = 10.5M; numTabSize.Value = 9; numMenuSize.Value = 9; numCodeSize.Value = 10; chkUiBold.Checked = chkOmniboxBold.Checked = chkTabBold.Checked = false; RefreshPreview(); };
        btnApply.Click += (_, _) => ApplyAndNotify();
        btnOk.Click += (_, _) => ApplyAndNotify();
    }

    private void Pick(ref int target, string title)
    {
        using var dlg = new ColorDialog { FullOpen = true, Color = target == 0 ? Color.Gray : Color.FromArgb(target) };
        if (dlg.ShowDialog(this) == DialogResult.OK) { target = dlg.Color.ToArgb(); RefreshSwatches(); RefreshPreview(); }
    }

    private void RefreshSwatches()
    {
        pnlAccent.BackColor = Color.FromArgb(_accent); pnlWindow.BackColor = ColorOr(_window, ThemeManager.WindowBackground);
        pnlToolbar.BackColor = ColorOr(_toolbar, ThemeManager.ToolbarBackground); pnlInput.BackColor = ColorOr(_input, ThemeManager.InputBackground);
        pnlText.BackColor = ColorOr(_text, ThemeManager.TextColor); pnlBorder.BackColor = ColorOr(_border, ThemeManager.BorderColor);
    }

    private static Color ColorOr(int argb, Color fallback) => argb == 0 ? fallback : Color.FromArgb(argb);

    private void RefreshPreview()
    {
        bool dark = cboTheme.SelectedIndex == 1 || (cboTheme.SelectedIndex == 2 && ThemeManager.IsDark);
        var window = ColorOr(_window, dark ? Color.FromArgb(32, 32, 32) : Color.FromArgb(245, 245, 245));
        var toolbar = ColorOr(_toolbar, dark ? Color.FromArgb(43, 43, 43) : Color.White);
        var input = ColorOr(_input, dark ? Color.FromArgb(53, 53, 53) : Color.White);
        var text = ColorOr(_text, dark ? Color.Gainsboro : Color.FromArgb(30, 30, 30));
        var accent = Color.FromArgb(_accent);
        previewSurface.BackColor = window; previewSurface.ForeColor = text; previewToolbar.BackColor = toolbar; previewAddress.BackColor = input; lblPreviewUrl.BackColor = input; lblPreviewUrl.ForeColor = text;
        previewTabActive.BackColor = accent; previewTabActive.ForeColor = Color.White; previewTabOther.BackColor = toolbar; previewTabOther.ForeColor = text;
        lblPreviewTitle.ForeColor = text; lblPreviewText.ForeColor = text;
        lblPreviewTitle.Font = Make(cboUiFont, (float)numUiSize.Value, chkUiBold.Checked); lblPreviewText.Font = Make(cboUiFont, (float)numUiSize.Value, false);
        lblPreviewUrl.Font = Make(cboOmniboxFont, (float)numOmniboxSize.Value, chkOmniboxBold.Checked);
        foreach (Control c in previewTabActive.Controls) c.Font = Make(cboTabFont, (float)numTabSize.Value, chkTabBold.Checked);
        foreach (Control c in previewTabOther.Controls) c.Font = Make(cboTabFont, (float)numTabSize.Value, chkTabBold.Checked);
    }

    private static Font Make(ComboBox c, float size, bool bold)
    {
        try { return new Font(c.SelectedItem?.ToString() ?? "Segoe UI", size, bold ? FontStyle.Bold : FontStyle.Regular); }
        catch { return new Font("Segoe UI", size); }
    }

    private void ApplyAndNotify()
    {
        var s = SettingsManager.Current;
        s.UiFontFamily = cboUiFont.Text; s.UiBaseFontSize = (float)numUiSize.Value; s.OmniboxFontFamily = cboOmniboxFont.Text; s.OmniboxFontSize = (float)numOmniboxSize.Value;
        s.TabFontFamily = cboTabFont.Text; s.TabFontSize = (float)numTabSize.Value; s.MenuFontFamily = cboMenuFont.Text; s.MenuFontSize = (float)numMenuSize.Value;
        s.CodeFontFamily = cboCodeFont.Text; s.CodeFontSize = (float)numCodeSize.Value; s.ViewSourceFontSize = s.CodeFontSize;
        s.UiFontBold = chkUiBold.Checked; s.OmniboxFontBold = chkOmniboxBold.Checked; s.TabFontBold = chkTabBold.Checked;
        s.Theme = (AppTheme)Math.Max(0, cboTheme.SelectedIndex); s.UiDensity = cboDensity.Text; s.ToolbarHeight = (int)numToolbarHeight.Value; s.ToolbarButtonSize = (int)numButtonSize.Value;
        s.UseRoundedUi = chkRounded.Checked; s.UseSoftBorders = chkSoftBorders.Checked; s.UseToolbarShadow = chkShadow.Checked; s.UseTabAccentLine = chkAccentLine.Checked;
        s.UseMicaLikeSurface = chkMica.Checked; s.FollowWindowsAccent = chkFollowAccent.Checked; s.AnimateUiTransitions = chkAnimate.Checked; s.ShowToolbarSeparators = chkSeparators.Checked; s.FontSmoothingHint = chkSmoothing.Checked;
        s.AccentColorArgb = _accent; s.WindowBackgroundArgb = _window; s.ToolbarBackgroundArgb = _toolbar; s.InputBackgroundArgb = _input; s.TextColorArgb = _text; s.BorderColorArgb = _border;
        SettingsManager.Save(); ThemeManager.Apply(s.Theme); AppearanceApplied?.Invoke(this, EventArgs.Empty);
    }
}
