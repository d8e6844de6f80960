/*
 * Edits one ShortUrlEntry in a modal dialog, working on the object from source.Clone() or on a new
 * entry, and exposes the result through Entry. The constructor builds the controls, copies the
 * entry into them and wires the handlers. Ticking the separator box disables every field that only
 * a real link uses. On save, the name is required, the URL is normalised and checked, and every
 * field is written back, with blank optional text stored as null.
 */
using BrowserPro.Models;

namespace BrowserPro.UI;

public class ShortUrlEditForm : Form
{
    /// <summary>
    /// Supplies the browser's current title and URL on request; when no callback was passed, the
    /// "current page" button does nothing.
    /// </summary>
    private readonly Func<(string Title, string Url)>? _currentPage;

    public ShortUrlEntry Entry { get; private set; }

    public ShortUrlEditForm(ShortUrlEntry? source = null, Func<(string Title, string Url)>? currentPage = null)
    {
        InitializeComponent();
        _currentPage = currentPage;
        Entry = source?.Clone() ?? new ShortUrlEntry();
        // The combo box is filled with the enum values before LoadFromEntry runs, so SelectedItem
        // can match Entry.OpenMode.
        cboOpenMode.DataSource = Enum.GetValues<ShortUrlOpenMode>();
        LoadFromEntry();

        btnBrowseIcon.Click += BrowseIcon;
        btnUseCurrent.Click += UseCurrentPage;
        btnOk.Click += ValidateAndAccept;
        chkSeparator.CheckedChanged += (_, _) => UpdateSeparatorUi();
        // Run once here so the enabled state matches the loaded IsSeparator value before the user
        // toggles the box.
        UpdateSeparatorUi();
    }

    private void LoadFromEntry()
    {
        txtName.Text = Entry.Name;
        txtUrl.Text = Entry.Url;
        txtGroup.Text = Entry.Group ?? "";
        txtTags.Text = Entry.Tags ?? "";
        txtNotes.Text = Entry.Notes ?? "";
        txtWorkspace.Text = Entry.Workspace ?? "";
        txtIconText.Text = Entry.IconText ?? "";
        txtIconPath.Text = Entry.IconPath ?? "";
        chkEnabled.Checked = Entry.Enabled;
        chkFavorite.Checked = Entry.IsFavorite;
        chkSeparator.Checked = Entry.IsSeparator;
        cboOpenMode.SelectedItem = Entry.OpenMode;
    }

    private void UseCurrentPage(object? sender, EventArgs e)
    {
        if (_currentPage == null) return;
        var page = _currentPage();
        // A blank title or URL from the page leaves the matching box as it was, rather than
        // clearing it.
        if (!string.IsNullOrWhiteSpace(page.Title)) txtName.Text = page.Title;
        if (!string.IsNullOrWhiteSpace(page.Url)) txtUrl.Text = page.Url;
    }

    private void BrowseIcon(object? sender, EventArgs e)
    {
        using var dialog = new OpenFileDialog
        {
            Filter = "Ảnh icon|*.png;*.jpg;*.jpeg;*.bmp;*.ico;*.webp|Tất cả file|*.*",
            Title = "Chọn icon Short URL"
        };
        if (dialog.ShowDialog(this) == DialogResult.OK) txtIconPath.Text = dialog.FileName;
    }

    private void UpdateSeparatorUi()
    {
        var enabled = !chkSeparator.Checked;
        // Name, group, the enabled box and the separator box stay editable, because a separator or
        // group label still needs them.
        foreach (Control x in new Control[] { txtUrl, txtIconText, txtIconPath, btnBrowseIcon, cboOpenMode, txtTags, txtNotes, txtWorkspace, chkFavorite })
            x.Enabled = enabled;
        foreach (Control x in new Control[] { lblUrl, lblIconText, lblIconPath, lblOpenMode, lblTags, lblNotes, lblWorkspace })
            x.Enabled = enabled;
    }

    private void ValidateAndAccept(object? sender, EventArgs e)
    {
        var name = txtName.Text.Trim();
        var url = txtUrl.Text.Trim();
        if (string.IsNullOrWhiteSpace(name))
        {
            MessageBox.Show(this, "Hãy nhập tên shortcut / tên nhóm.", "Short URL", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }
        if (!chkSeparator.Checked)
        {
            if (!url.Contains("://") && !url.StartsWith("browserpro:", StringComparison.OrdinalIgnoreCase)) url = "https://" + url;
            if (!Uri.TryCreate(url, UriKind.Absolute, out _))
            {
                MessageBox.Show(this, "URL không hợp lệ.", "Short URL", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
        }

        Entry.Name = name;
        // A separator always stores an empty URL, whatever text is left in the disabled URL box.
        Entry.Url = chkSeparator.Checked ? "" : url;
        Entry.Group = NullIfBlank(txtGroup.Text);
        Entry.Tags = NullIfBlank(txtTags.Text);
        Entry.Notes = NullIfBlank(txtNotes.Text);
        Entry.Workspace = NullIfBlank(txtWorkspace.Text);
        Entry.IconText = NullIfBlank(txtIconText.Text);
        Entry.IconPath = NullIfBlank(txtIconPath.Text);
        Entry.Enabled = chkEnabled.Checked;
        Entry.IsFavorite = chkFavorite.Checked;
        Entry.IsSeparator = chkSeparator.Checked;
        // If nothing is selected in the combo box, the enum's default value is stored.
        Entry.OpenMode = cboOpenMode.SelectedItem is ShortUrlOpenMode mode ? mode : default;
        // OK is set only once the input is accepted, so a refused input keeps the dialog open.
        DialogResult = DialogResult.OK;
    }

    /// <summary>
    /// Whitespace-only or null input becomes null; any other input is trimmed, so "  work " becomes
    /// "work".
    /// </summary>
    private static string? NullIfBlank(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    private System.ComponentModel.IContainer? components;
    private TableLayoutPanel layout = null!;
    private Label lblName = null!, lblUrl = null!, lblGroup = null!, lblTags = null!, lblWorkspace = null!, lblNotes = null!, lblIconText = null!, lblIconPath = null!, lblOpenMode = null!;
    private TextBox txtName = null!, txtUrl = null!, txtGroup = null!, txtTags = null!, txtWorkspace = null!, txtNotes = null!, txtIconText = null!, txtIconPath = null!;
    private ComboBox cboOpenMode = null!;
    private CheckBox chkEnabled = null!, chkFavorite = null!, chkSeparator = null!;
    private Button btnBrowseIcon = null!, btnUseCurrent = null!;
    private FlowLayoutPanel bottomPanel = null!;
    private Button btnOk = null!, btnCancel = null!;

    protected override void Dispose(bool disposing)
    {
        if (disposing) components?.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// The 13 grid rows are nine 36px rows (rows 0 to 8, ending with the two checkboxes), a 72px
    /// row for notes (row 9), a 32px row for the separator box (row 10), an empty 32px row (row
    /// 11), and a filling row 12 that holds the button panel across all three columns.
    /// </summary>
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        layout = new TableLayoutPanel();
        lblName = new Label();
        lblUrl = new Label();
        lblGroup = new Label();
        lblTags = new Label();
        lblWorkspace = new Label();
        lblNotes = new Label();
        lblIconText = new Label();
        lblIconPath = new Label();
        lblOpenMode = new Label();
        txtName = new TextBox();
        txtUrl = new TextBox();
        txtGroup = new TextBox();
        txtTags = new TextBox();
        txtWorkspace = new TextBox();
        txtNotes = new TextBox();
        txtIconText = new TextBox();
        txtIconPath = new TextBox();
        cboOpenMode = new ComboBox();
        chkEnabled = new CheckBox();
        chkFavorite = new CheckBox();
        chkSeparator = new CheckBox();
        btnBrowseIcon = new Button();
        btnUseCurrent = new Button();
        bottomPanel = new FlowLayoutPanel();
        btnOk = new Button();
        btnCancel = new Button();

        SuspendLayout();

        layout.Dock = DockStyle.Fill;
        layout.Padding = new Padding(12);
        layout.ColumnCount = 3;
        layout.RowCount = 13;
        layout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 112));
        layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
        layout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 110));
        for (int i = 0; i < 9; i++) layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 36));
        layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 72));
        layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 32));
        layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 32));
        layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));

        foreach (Label label in new[] { lblName, lblUrl, lblGroup, lblTags, lblWorkspace, lblIconText, lblIconPath, lblOpenMode, lblNotes })
        {
            label.Text = label switch
            {
                _ when label == lblName => "Tên:",
                _ when label == lblUrl => "URL:",
                _ when label == lblGroup => "Nhóm:",
                _ when label == lblTags => "Tags:",
                _ when label == lblWorkspace => "Workspace:",
                _ when label == lblIconText => "Icon chữ/emoji:",
                _ when label == lblIconPath => "File icon:",
                _ when label == lblOpenMode => "Mở bằng:",
                _ => "Ghi chú:"
            };
            label.TextAlign = ContentAlignment.MiddleLeft;
        }

        foreach (TextBox tb in new[] { txtName, txtUrl, txtGroup, txtTags, txtWorkspace, txtIconText, txtIconPath, txtNotes })
            tb.Dock = DockStyle.Fill;
        txtIconText.MaxLength = 4;
        txtNotes.Multiline = true;
        txtNotes.ScrollBars = ScrollBars.Vertical;

        cboOpenMode.Dock = DockStyle.Fill;
        cboOpenMode.DropDownStyle = ComboBoxStyle.DropDownList;
        btnBrowseIcon.Text = "Chọn ảnh...";
        btnBrowseIcon.Dock = DockStyle.Fill;
        btnUseCurrent.Text = "Trang hiện tại";
        btnUseCurrent.Dock = DockStyle.Fill;
        chkEnabled.Text = "Hiển thị shortcut";
        chkEnabled.Checked = true;
        chkEnabled.AutoSize = true;
        chkEnabled.Anchor = AnchorStyles.Left;
        chkFavorite.Text = "★ Đánh dấu Favorite";
        chkFavorite.AutoSize = true;
        chkFavorite.Anchor = AnchorStyles.Left;
        chkSeparator.Text = "Đây là dòng phân cách / nhãn nhóm";
        chkSeparator.AutoSize = true;
        chkSeparator.Anchor = AnchorStyles.Left;

        bottomPanel.Dock = DockStyle.Bottom;
        bottomPanel.FlowDirection = FlowDirection.RightToLeft;
        bottomPanel.Height = 42;
        bottomPanel.Padding = new Padding(0, 6, 0, 0);
        btnOk.Text = "Lưu";
        btnOk.Width = 92;
        btnCancel.Text = "Hủy";
        btnCancel.Width = 92;
        btnCancel.DialogResult = DialogResult.Cancel;
        bottomPanel.Controls.Add(btnCancel);
        bottomPanel.Controls.Add(btnOk);

        layout.Controls.Add(lblName, 0, 0); layout.Controls.Add(txtName, 1, 0); layout.Controls.Add(btnUseCurrent, 2, 0);
        layout.Controls.Add(lblUrl, 0, 1); layout.Controls.Add(txtUrl, 1, 1); layout.SetColumnSpan(txtUrl, 2);
        layout.Controls.Add(lblGroup, 0, 2); layout.Controls.Add(txtGroup, 1, 2); layout.SetColumnSpan(txtGroup, 2);
        layout.Controls.Add(lblTags, 0, 3); layout.Controls.Add(txtTags, 1, 3); layout.SetColumnSpan(txtTags, 2);
        layout.Controls.Add(lblWorkspace, 0, 4); layout.Controls.Add(txtWorkspace, 1, 4); layout.SetColumnSpan(txtWorkspace, 2);
        layout.Controls.Add(lblIconText, 0, 5); layout.Controls.Add(txtIconText, 1, 5); layout.SetColumnSpan(txtIconText, 2);
        layout.Controls.Add(lblIconPath, 0, 6); layout.Controls.Add(txtIconPath, 1, 6); layout.Controls.Add(btnBrowseIcon, 2, 6);
        layout.Controls.Add(lblOpenMode, 0, 7); layout.Controls.Add(cboOpenMode, 1, 7); layout.SetColumnSpan(cboOpenMode, 2);
        layout.Controls.Add(chkEnabled, 1, 8); layout.Controls.Add(chkFavorite, 2, 8);
        layout.Controls.Add(lblNotes, 0, 9); layout.Controls.Add(txtNotes, 1, 9); layout.SetColumnSpan(txtNotes, 2);
        layout.Controls.Add(chkSeparator, 1, 10); layout.SetColumnSpan(chkSeparator, 2);
        layout.Controls.Add(bottomPanel, 0, 12); layout.SetColumnSpan(bottomPanel, 3);

        AcceptButton = btnOk;
        CancelButton = btnCancel;
        ClientSize = new Size(610, 520);
        Controls.Add(layout);
        Font = new Font("Segoe UI", 9F);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Short URL V2";

        ResumeLayout(false);
    }
}
