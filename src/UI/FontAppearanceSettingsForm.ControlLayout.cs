/*
 * Builds every control of the appearance dialog in code: a tab control with font, theme, layout
 * and preview pages, plus a bottom strip of action buttons. The first three pages are laid out by
 * TableLayoutPanel grids, and the preview page uses fixed positions. Small static factories give
 * repeated controls shared ranges and styling. All fields start as null! and are assigned only in
 * InitializeComponent, so it must run before any of them is used.
 */
using BrowserPro.Models;

namespace BrowserPro.UI;

public partial class FontAppearanceSettingsForm
{
    private System.ComponentModel.IContainer? components = null;
    private TabControl tabs = null!;
    private TabPage tabFonts = null!, tabTheme = null!, tabLayout = null!, tabPreview = null!;
    private ComboBox cboUiFont = null!, cboOmniboxFont = null!, cboTabFont = null!, cboMenuFont = null!, cboCodeFont = null!;
    private ComboBox cboTheme = null!, cboDensity = null!;
    private NumericUpDown numUiSize = null!, numOmniboxSize = null!, numTabSize = null!, numMenuSize = null!, numCodeSize = null!, numToolbarHeight = null!, numButtonSize = null!;
    private CheckBox chkUiBold = null!, chkOmniboxBold = null!, chkTabBold = null!, chkRounded = null!, chkSoftBorders = null!, chkShadow = null!, chkAccentLine = null!, chkMica = null!, chkFollowAccent = null!, chkAnimate = null!, chkSeparators = null!, chkSmoothing = null!;
    private Panel pnlAccent = null!, pnlWindow = null!, pnlToolbar = null!, pnlInput = null!, pnlText = null!, pnlBorder = null!;
    private Button btnAccent = null!, btnWindow = null!, btnToolbar = null!, btnInput = null!, btnText = null!, btnBorder = null!, btnResetColors = null!, btnResetFonts = null!;
    private Button btnApply = null!, btnOk = null!, btnCancel = null!;
    private Panel previewSurface = null!, previewToolbar = null!, previewAddress = null!, previewTabActive = null!, previewTabOther = null!;
    private Label lblPreviewTitle = null!, lblPreviewUrl = null!, lblPreviewText = null!, lblHint = null!;

    /// <summary>
    /// Disposes the component container only on explicit disposal, and base.Dispose runs in both
    /// cases.
    /// </summary>
    protected override void Dispose(bool disposing) { if(disposing) components?.Dispose(); base.Dispose(disposing); }

    /// <summary>
    /// The tabs are added before the bottom button strip so that, when WinForms docks in reverse
    /// order, the strip takes its height first and the Fill-docked tabs get the rest. In the font
    /// grid, only the first three rows get a bold checkbox.
    /// </summary>
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        tabs = new TabControl { Dock = DockStyle.Fill, Padding = new Point(14, 6) };
        tabFonts = new TabPage("Font chữ"); tabTheme = new TabPage("Màu & Theme"); tabLayout = new TabPage("Bố cục"); tabPreview = new TabPage("Preview");
        tabs.TabPages.AddRange([tabFonts, tabTheme, tabLayout, tabPreview]);

        // Fonts tab
        var fl = new TableLayoutPanel { Dock = DockStyle.Top, Height = 350, ColumnCount = 4, RowCount = 7, Padding = new Padding(20), AutoSize = false };
        fl.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 145f)); fl.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f)); fl.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 82f)); fl.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 100f));
        string[] names = ["Giao diện", "Thanh địa chỉ", "Tiêu đề tab", "Menu", "View Source / Code"];
        cboUiFont = FontCombo(); cboOmniboxFont = FontCombo(); cboTabFont = FontCombo(); cboMenuFont = FontCombo(); cboCodeFont = FontCombo();
        numUiSize = SizeBox(9); numOmniboxSize = SizeBox(10.5M); numTabSize = SizeBox(9); numMenuSize = SizeBox(9); numCodeSize = SizeBox(10);
        chkUiBold = BoldCheck(); chkOmniboxBold = BoldCheck(); chkTabBold = BoldCheck();
        var fonts = new[] { cboUiFont, cboOmniboxFont, cboTabFont, cboMenuFont, cboCodeFont };
        var sizes = new[] { numUiSize, numOmniboxSize, numTabSize, numMenuSize, numCodeSize };
        for (int i = 0; i < 5; i++) { fl.Controls.Add(new Label { Text = names[i], AutoSize = true, Anchor = AnchorStyles.Left }, 0, i); fl.Controls.Add(fonts[i], 1, i); fl.Controls.Add(sizes[i], 2, i); if (i < 3) fl.Controls.Add(new[] { chkUiBold, chkOmniboxBold, chkTabBold }[i], 3, i); }
        btnResetFonts = new Button { Text = "Khôi phục font mặc định", AutoSize = true, Anchor = AnchorStyles.Left };
        lblHint = new Label { Text = "Font được áp dụng cho khung BrowserPro; font trang web vẫn do website quyết định.", AutoSize = true, ForeColor = Color.DimGray, Anchor = AnchorStyles.Left };
        fl.Controls.Add(btnResetFonts, 1, 5); fl.Controls.Add(lblHint, 1, 6); fl.SetColumnSpan(lblHint, 3); tabFonts.Controls.Add(fl);

        // Theme tab
        var tl = new TableLayoutPanel { Dock = DockStyle.Top, Height = 390, ColumnCount = 3, RowCount = 9, Padding = new Padding(20) };
        tl.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 160f)); tl.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f)); tl.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 120f));
        cboTheme = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Fill }; cboTheme.Items.AddRange(["Sáng", "Tối", "Theo Windows"]);
        tl.Controls.Add(new Label { Text = "Theme", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 0); tl.Controls.Add(cboTheme, 1, 0);
        pnlAccent = ColorPanel(); pnlWindow = ColorPanel(); pnlToolbar = ColorPanel(); pnlInput = ColorPanel(); pnlText = ColorPanel(); pnlBorder = ColorPanel();
        btnAccent = ColorButton("Màu nhấn..."); btnWindow = ColorButton("Nền cửa sổ..."); btnToolbar = ColorButton("Toolbar..."); btnInput = ColorButton("Ô nhập..."); btnText = ColorButton("Chữ..."); btnBorder = ColorButton("Viền...");
        string[] colorNames = ["Accent", "Window", "Toolbar", "Input", "Text", "Border"]; var colors = new[]{pnlAccent, pnlWindow, pnlToolbar, pnlInput, pnlText, pnlBorder}; var buttons = new[]{btnAccent, btnWindow, btnToolbar, btnInput, btnText, btnBorder};
        for(int i=0;i<6;i++){tl.Controls.Add(new Label{Text=colorNames[i],AutoSize=true,Anchor=AnchorStyles.Left},0,i+1);tl.Controls.Add(colors[i],1,i+1);tl.Controls.Add(buttons[i],2,i+1);}
        chkFollowAccent = new CheckBox { Text = "Theo màu nhấn Windows", AutoSize = true }; btnResetColors = new Button { Text = "Khôi phục bảng màu", AutoSize = true };
        tl.Controls.Add(chkFollowAccent, 1, 7); tl.Controls.Add(btnResetColors, 2, 7); tabTheme.Controls.Add(tl);

        // Layout tab
        var ll = new TableLayoutPanel { Dock = DockStyle.Top, Height = 380, ColumnCount = 2, RowCount = 10, Padding = new Padding(20) };
        ll.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 240f)); ll.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
        cboDensity = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 220 }; cboDensity.Items.AddRange(["Compact", "Comfortable", "Spacious"]);
        numToolbarHeight = new NumericUpDown { Minimum = 36, Maximum = 64, Value = 44, Width = 100 }; numButtonSize = new NumericUpDown { Minimum = 28, Maximum = 52, Value = 34, Width = 100 };
        chkRounded = Ck("Bo góc giao diện"); chkSoftBorders = Ck("Viền mềm"); chkShadow = Ck("Bóng toolbar nhẹ"); chkAccentLine = Ck("Accent line trên tab active"); chkMica = Ck("Bề mặt kiểu Mica"); chkAnimate = Ck("Chuyển trạng thái mềm"); chkSeparators = Ck("Hiện separator toolbar"); chkSmoothing = Ck("Ưu tiên font smoothing");
        AddRow(ll, 0, "Mật độ giao diện", cboDensity); AddRow(ll, 1, "Chiều cao toolbar", numToolbarHeight); AddRow(ll, 2, "Kích thước nút toolbar", numButtonSize);
        var checks = new[] { chkRounded, chkSoftBorders, chkShadow, chkAccentLine, chkMica, chkAnimate, chkSeparators, chkSmoothing }; for (int i = 0; i < checks.Length; i++) ll.Controls.Add(checks[i], 1, i + 3); tabLayout.Controls.Add(ll);

        // Preview tab
        previewSurface = new Panel { Dock = DockStyle.Fill, Padding = new Padding(28) }; previewToolbar = new Panel { Dock = DockStyle.Top, Height = 54, Padding = new Padding(12) };
        previewAddress = new Panel { Left = 145, Top = 12, Width = 520, Height = 32, BorderStyle = BorderStyle.FixedSingle }; lblPreviewUrl = new Label { Text = "🔒 https://browserpro.local/font-preview", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(10,0,0,0) }; previewAddress.Controls.Add(lblPreviewUrl);
        previewTabActive = new Panel { Left = 20, Top = 72, Width = 220, Height = 38 }; previewTabOther = new Panel { Left = 245, Top = 72, Width = 220, Height = 38 };
        previewTabActive.Controls.Add(new Label { Text = "● BrowserPro – Tab active", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter }); previewTabOther.Controls.Add(new Label { Text = "Trang khác", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
        lblPreviewTitle = new Label { Text = "Font & Appearance Preview", Left = 24, Top = 135, AutoSize = true }; lblPreviewText = new Label { Text = "Aa Bb Cc 0123456789  •  Tiếng Việt: Trình duyệt chuyên nghiệp\nThe quick brown fox jumps over the lazy dog.", Left = 24, Top = 180, Width = 760, Height = 70 };
        previewToolbar.Controls.Add(new Label { Text = "◀   ▶   ⟳   ⌂", Dock = DockStyle.Left, Width = 120, TextAlign = ContentAlignment.MiddleLeft }); previewToolbar.Controls.Add(previewAddress); previewSurface.Controls.Add(lblPreviewText); previewSurface.Controls.Add(lblPreviewTitle); previewSurface.Controls.Add(previewTabOther); previewSurface.Controls.Add(previewTabActive); previewSurface.Controls.Add(previewToolbar); tabPreview.Controls.Add(previewSurface);

        var buttons2 = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 54, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(10) };
        btnCancel = new Button { Text = "Hủy", Width = 90, DialogResult = DialogResult.Cancel }; btnOk = new Button { Text = "Lưu & đóng", Width = 110, DialogResult = DialogResult.OK }; btnApply = new Button { Text = "Áp dụng", Width = 100 };
        buttons2.Controls.AddRange([btnCancel, btnOk, btnApply]);
        Controls.Add(tabs); Controls.Add(buttons2);
        Text = "BrowserPro – Font & Appearance Center"; StartPosition = FormStartPosition.CenterParent; MinimumSize = new Size(760, 560); ClientSize = new Size(900, 650); FormBorderStyle = FormBorderStyle.Sizable; ShowIcon = false;
    }

    private static ComboBox FontCombo() => new() { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Fill };
    /// <summary>
    /// Sizes range from 7 to 24 in steps of 0.5, so a stored 30 is clamped to 24 when it is loaded.
    /// </summary>
    private static NumericUpDown SizeBox(decimal v) => new() { Minimum = 7, Maximum = 24, DecimalPlaces = 1, Increment = 0.5M, Value = v, Width = 72 };
    private static CheckBox BoldCheck() => new() { Text = "Đậm", AutoSize = true };
    private static Panel ColorPanel() => new() { Height = 26, Dock = DockStyle.Fill, BorderStyle = BorderStyle.FixedSingle, Margin = new Padding(3,5,3,5) };
    private static Button ColorButton(string t) => new() { Text = t, Width = 110 };
    private static CheckBox Ck(string t) => new() { Text = t, AutoSize = true };
    private static void AddRow(TableLayoutPanel p, int row, string label, Control c) { p.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left }, 0, row); p.Controls.Add(c, 1, row); }
}
