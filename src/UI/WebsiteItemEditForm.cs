/*
 * Edits a WebsiteDirectoryItem in a fixed-size dialog. The constructor copies the item's fields
 * into the controls. The OK button runs Save, which checks name and URL, copies the controls back
 * into the same item object and passes it to WebsiteDirectoryRepository.SaveItem. The item is
 * changed only when that check passes, so cancelling leaves it as it was. The icon is held as raw
 * bytes in _icon: the choose and clear buttons set it, and ShowIcon turns it into the preview.
 */
using BrowserPro.Core;
using BrowserPro.Models;

namespace BrowserPro.UI;

/// <summary>
/// Adds or edits one website of the directory in the given sub-group; OK saves it through
/// WebsiteDirectoryRepository.
/// </summary>
public class WebsiteItemEditForm : Form
{
    private readonly WebsiteDirectoryItem _item;
    /// <summary>
    /// The given id wins over the item's own. Save always writes it back to the item, so a non-null
    /// id moves an existing item to that sub-group.
    /// </summary>
    private readonly long _subGroupId;
    private readonly TextBox txtName = new() { Left = 140, Top = 14, Width = 330 };
    private readonly TextBox txtUrl = new() { Left = 140, Top = 46, Width = 330 };
    private readonly TextBox txtDescription = new() { Left = 140, Top = 78, Width = 330 };
    private readonly TextBox txtTags = new() { Left = 140, Top = 110, Width = 330 };
    private readonly NumericUpDown numOrder = new() { Left = 140, Top = 142, Width = 100, Minimum = -9999, Maximum = 999999 };
    private readonly ComboBox cboOpenMode = new() { Left = 140, Top = 174, Width = 200, DropDownStyle = ComboBoxStyle.DropDownList };
    private readonly TextBox txtBrowserPath = new() { Left = 140, Top = 206, Width = 330 };
    private readonly TextBox txtBrowserArgs = new() { Left = 140, Top = 238, Width = 330 };
    private readonly CheckBox chkFavorite = new() { Text = "Yêu thích", Left = 140, Top = 270, Width = 110 };
    private readonly CheckBox chkEnabled = new() { Text = "Đang dùng", Left = 260, Top = 270, Width = 110 };
    private readonly PictureBox picIcon = new() { Left = 140, Top = 300, Width = 32, Height = 32, SizeMode = PictureBoxSizeMode.Zoom, BorderStyle = BorderStyle.FixedSingle };
    private byte[]? _icon;

    /// <summary>
    /// Array order is the combo order, so Save maps the selected index straight back to a mode.
    /// </summary>
    private static readonly (WebsiteOpenMode Mode, string Text)[] OpenModes =
    {
        (WebsiteOpenMode.NewTab, "Tab mới"),
        (WebsiteOpenMode.NewBrowserWindow, "Cửa sổ mới"),
        (WebsiteOpenMode.PrivacyWindow, "Cửa sổ ẩn danh"),
        (WebsiteOpenMode.ExternalBrowser, "Trình duyệt ngoài"),
    };

    public WebsiteItemEditForm(WebsiteDirectoryItem item, long? subGroupId)
    {
        _item = item;
        _subGroupId = subGroupId ?? item.SubGroupId;
        Text = item.Id == 0 ? "Thêm website" : "Sửa website";
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterParent;
        MinimizeBox = false;
        MaximizeBox = false;
        ShowInTaskbar = false;
        ClientSize = new Size(490, 390);

        foreach (var (_, text) in OpenModes) cboOpenMode.Items.Add(text);
        txtName.Text = item.DisplayName;
        txtUrl.Text = item.Url;
        txtDescription.Text = item.Description;
        txtTags.Text = item.Tags;
        // Setting Value outside Minimum..Maximum throws, so the sort order is clamped first. A
        // stored 1,000,000 shows as 999999, and saving then writes 999999 back.
        numOrder.Value = Math.Clamp(item.SortOrder, (int)numOrder.Minimum, (int)numOrder.Maximum);
        // FindIndex gives -1 for a mode not listed in OpenModes. Max turns that into the first
        // entry, and Save then stores that entry's mode.
        cboOpenMode.SelectedIndex = Math.Max(0, Array.FindIndex(OpenModes, m => m.Mode == item.OpenMode));
        txtBrowserPath.Text = item.ExternalBrowserPath;
        txtBrowserArgs.Text = item.ExternalBrowserArgs;
        chkFavorite.Checked = item.IsFavorite;
        chkEnabled.Checked = item.IsEnabled;
        _icon = item.IconData;
        ShowIcon();

        var btnIcon = new Button { Text = "Chọn icon...", Left = 182, Top = 302, Width = 100 };
        var btnClearIcon = new Button { Text = "Bỏ icon", Left = 288, Top = 302, Width = 80 };
        btnIcon.Click += (_, _) => ChooseIcon();
        btnClearIcon.Click += (_, _) => { _icon = null; ShowIcon(); };
        var btnOk = new Button { Text = "Lưu", Left = 304, Top = 350, Width = 80 };
        var btnCancel = new Button { Text = "Hủy", Left = 390, Top = 350, Width = 80, DialogResult = DialogResult.Cancel };
        // Setting DialogResult is what ends the dialog. When Save refuses, the form stays open and
        // keeps the typed values.
        btnOk.Click += (_, _) => { if (Save()) DialogResult = DialogResult.OK; };
        AcceptButton = btnOk;
        CancelButton = btnCancel;

        // Labels start at 17 and step by 32, three pixels below each input's top (14, 46, 78 and
        // so on). This lines the eight labels up beside the first eight inputs, in order.
        int top = 17;
        foreach (var label in new[] { "Tên hiển thị:", "URL:", "Mô tả:", "Tags:", "Thứ tự:", "Cách mở:", "Trình duyệt ngoài:", "Tham số ({url}):" })
        {
            Controls.Add(new Label { Text = label, Left = 16, Top = top, Width = 120 });
            top += 32;
        }
        Controls.AddRange(new Control[] { txtName, txtUrl, txtDescription, txtTags, numOrder, cboOpenMode, txtBrowserPath, txtBrowserArgs, chkFavorite, chkEnabled, picIcon, btnIcon, btnClearIcon, btnOk, btnCancel });
        ThemeManager.ApplyToControl(this);
    }

    private bool Save()
    {
        string url = txtUrl.Text.Trim();
        // Both fields are checked after trimming, so whitespace alone counts as empty.
        if (txtName.Text.Trim().Length == 0 || url.Length == 0)
        {
            MessageBox.Show(this, "Vui lòng nhập tên và URL.", "Danh bạ Website", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return false;
        }
        _item.DisplayName = txtName.Text.Trim();
        _item.Url = url.Contains("://") ? url : "https://" + url;
        _item.Description = txtDescription.Text.Trim();
        _item.Tags = txtTags.Text.Trim();
        _item.SubGroupId = _subGroupId;
        _item.SortOrder = (int)numOrder.Value;
        _item.OpenMode = OpenModes[Math.Max(0, cboOpenMode.SelectedIndex)].Mode;
        _item.ExternalBrowserPath = txtBrowserPath.Text.Trim();
        _item.ExternalBrowserArgs = txtBrowserArgs.Text.Trim();
        _item.IsFavorite = chkFavorite.Checked;
        _item.IsEnabled = chkEnabled.Checked;
        _item.IconData = _icon;
        WebsiteDirectoryRepository.SaveItem(_item);
        return true;
    }

    private void ChooseIcon()
    {
        using var d = new OpenFileDialog { Filter = "Image|*.png;*.jpg;*.jpeg;*.bmp;*.ico" };
        if (d.ShowDialog(this) != DialogResult.OK) return;
        // Reading the file and decoding it both sit inside the try. An unreadable file or a
        // non-image therefore shows the exception message instead of escaping the click handler.
        try { _icon = File.ReadAllBytes(d.FileName); ShowIcon(); }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "Không đọc được ảnh", MessageBoxButtons.OK, MessageBoxIcon.Warning); }
    }

    private void ShowIcon()
    {
        picIcon.Image?.Dispose();
        // The old image is disposed before it is replaced. The MemoryStream stays open because
        // Image.FromStream needs its stream for the whole life of the image.
        picIcon.Image = _icon == null ? null : Image.FromStream(new MemoryStream(_icon));
    }
}
