/*
 * A modal dialog for creating or editing a website-directory category. The caller passes in the
 * starting values, shows the dialog, and after OK reads back the trimmed name, description, sort
 * order, enabled flag and icon bytes through the properties. The icon is held only as raw bytes in
 * _icon. SetImage redraws the preview from those bytes whenever they change.
 */
namespace BrowserPro.UI;
using BrowserPro.Core;

public class WebsiteCategoryEditForm : Form
{
    private byte[]? _icon;
    private System.ComponentModel.IContainer? components = null;
    private TextBox txtName = null!;
    private TextBox txtDescription = null!;
    private NumericUpDown numOrder = null!;
    private PictureBox picIcon = null!;
    private Button btnChooseIcon = null!;
    private Button btnClearIcon = null!;
    private Button btnOk = null!;
    private Button btnCancel = null!;
    private CheckBox chkEnabled = null!;
    public string CategoryName => txtName.Text.Trim();
    public string Description => txtDescription.Text.Trim();
    public int SortOrder => (int)numOrder.Value;
    public bool IsEnabled => chkEnabled.Checked;
    /// <summary>
    /// This returns the stored array itself, whether it came from the caller or was read from the
    /// chosen file.
    /// </summary>
    public byte[]? IconData => _icon;

    public WebsiteCategoryEditForm(string title, string name = "", string description = "", int order = 0, byte[]? icon = null, bool enabled = true)
    {
        InitializeComponent();
        Text = title;
        txtName.Text = name;
        txtDescription.Text = description;
        // numOrder accepts only -9999..999999, and setting Value outside that range throws, so
        // 1000000 becomes 999999.
        numOrder.Value = Math.Clamp(order, (int)numOrder.Minimum, (int)numOrder.Maximum);
        chkEnabled.Checked = enabled;
        _icon = icon;
        SetImage();
        btnChooseIcon.Click += (_, _) => Choose();
        btnClearIcon.Click += (_, _) => { _icon = null; SetImage(); };
        // OK is set only once the trimmed name is not blank, so a blank name keeps the dialog open.
        btnOk.Click += (_, e) => { if (string.IsNullOrWhiteSpace(CategoryName)) { MessageBox.Show(this, "Vui lòng nhập tên.", "Danh bạ Website", MessageBoxButtons.OK, MessageBoxIcon.Information); } else DialogResult = DialogResult.OK; };
        ThemeManager.ApplyToControl(this);
    }

    private void Choose()
    {
        using var d = new OpenFileDialog { Filter = "Image|*.png;*.jpg;*.jpeg;*.webp;*.bmp;*.ico" };
        if (d.ShowDialog(this) != DialogResult.OK) return;
        // If reading the file fails, the message is shown and the previous icon is kept.
        try { _icon = File.ReadAllBytes(d.FileName); SetImage(); }
        catch (Exception ex) { MessageBox.Show(this, ex.Message); }
    }

    private void SetImage()
    {
        try
        {
            // The old preview bitmap is released before it is replaced.
            picIcon.Image?.Dispose();
            picIcon.Image = _icon == null ? null : Image.FromStream(new MemoryStream(_icon));
        }
        catch
        {
            // Bytes that cannot be decoded leave the preview blank, but _icon still holds them, so
            // IconData returns them.
            picIcon.Image = null;
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing) components?.Dispose();
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        Text = "Nhóm danh bạ";
        StartPosition = FormStartPosition.CenterParent;
        MinimumSize = new Size(520, 390);
        Size = new Size(620, 430);
        Font = new Font("Segoe UI", 10F);

        var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 6, Padding = new Padding(18) };
        layout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 130));
        layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
        layout.Controls.Add(new Label { Text = "Tên hiển thị", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 0);
        txtName = new TextBox { Dock = DockStyle.Fill };
        layout.Controls.Add(txtName, 1, 0);
        layout.Controls.Add(new Label { Text = "Mô tả", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 1);
        txtDescription = new TextBox { Dock = DockStyle.Fill, Multiline = true, Height = 90, ScrollBars = ScrollBars.Vertical };
        layout.Controls.Add(txtDescription, 1, 1);
        layout.Controls.Add(new Label { Text = "Số thứ tự", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 2);
        numOrder = new NumericUpDown { Minimum = -9999, Maximum = 999999, Width = 120 };
        layout.Controls.Add(numOrder, 1, 2);
        layout.Controls.Add(new Label { Text = "Icon", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 3);
        var iconPanel = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoSize = true };
        picIcon = new PictureBox { Size = new Size(56, 56), SizeMode = PictureBoxSizeMode.Zoom, BorderStyle = BorderStyle.FixedSingle };
        btnChooseIcon = new Button { Text = "Chọn ảnh...", AutoSize = true };
        btnClearIcon = new Button { Text = "Xóa icon", AutoSize = true };
        iconPanel.Controls.AddRange(new Control[] { picIcon, btnChooseIcon, btnClearIcon });
        layout.Controls.Add(iconPanel, 1, 3);
        chkEnabled = new CheckBox { Text = "Hiển thị trong danh bạ", Checked = true, AutoSize = true };
        layout.Controls.Add(chkEnabled, 1, 4);
        var buttons = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
        btnOk = new Button { Text = "Lưu", Width = 100, AutoSize = true };
        btnCancel = new Button { Text = "Hủy", Width = 100, AutoSize = true, DialogResult = DialogResult.Cancel };
        buttons.Controls.AddRange(new Control[] { btnOk, btnCancel });
        layout.Controls.Add(buttons, 0, 5);
        layout.SetColumnSpan(buttons, 2);
        Controls.Add(layout);
        AcceptButton = btnOk;
        CancelButton = btnCancel;
    }
}
