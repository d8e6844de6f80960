/*
 * Modal dialog for choosing which kinds of browsing data to clear. Five check boxes map one-to-one
 * onto ClearBrowsingDataResult; history, cookies and cache start checked, while downloads and
 * passwords start unchecked. The confirm button snapshots the boxes into Result and closes with
 * DialogResult.OK. Cancelling leaves Result null, so callers read Result only after an OK result.
 */
using System.Windows.Forms;
using BrowserPro.Core;

namespace BrowserPro.UI;

/// <summary>
/// Plain selection flags; the code that reads them performs the actual deletion.
/// </summary>
public class ClearBrowsingDataResult
{
    public bool History { get; set; }

    public bool Passwords { get; set; }

    public bool Downloads { get; set; }

    public bool Cookies { get; set; }

    public bool Cache { get; set; }
}

public class ClearBrowsingDataForm : Form
{
    /// <summary>
    /// Stays null unless the confirm button was clicked.
    /// </summary>
    public ClearBrowsingDataResult? Result { get; private set; }

    private CheckBox _cbHistory = null!;
    private CheckBox _cbPasswords = null!;
    private CheckBox _cbDownloads = null!;
    private CheckBox _cbCookies = null!;
    private CheckBox _cbCache = null!;

    public ClearBrowsingDataForm()
    {
        Text = "Xóa dữ liệu duyệt web";
        Width = 420;
        Height = 320;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        StartPosition = FormStartPosition.CenterParent;

        var mainPanel = new FlowLayoutPanel
        {
            Dock = DockStyle.Fill,
            FlowDirection = FlowDirection.TopDown,
            Padding = new Padding(20),
            WrapContents = false
        };

        _cbHistory = new CheckBox { Text = "Lịch sử duyệt web", Checked = true, AutoSize = true, Margin = new Padding(0, 6, 0, 6) };
        _cbCookies = new CheckBox { Text = "Cookie", Checked = true, AutoSize = true, Margin = new Padding(0, 6, 0, 6) };
        _cbCache = new CheckBox { Text = "Bộ nhớ đệm (Cache)", Checked = true, AutoSize = true, Margin = new Padding(0, 6, 0, 6) };
        _cbDownloads = new CheckBox { Text = "Lịch sử tải xuống (chỉ danh sách, không xóa file)", Checked = false, AutoSize = true, Margin = new Padding(0, 6, 0, 6) };
        _cbPasswords = new CheckBox { Text = "Mật khẩu đã lưu", Checked = false, AutoSize = true, Margin = new Padding(0, 6, 0, 6) };

        mainPanel.Controls.Add(_cbHistory);
        mainPanel.Controls.Add(_cbCookies);
        mainPanel.Controls.Add(_cbCache);
        mainPanel.Controls.Add(_cbDownloads);
        mainPanel.Controls.Add(_cbPasswords);

        var buttonPanel = new FlowLayoutPanel
        {
            Dock = DockStyle.Bottom,
            Height = 50,
            FlowDirection = FlowDirection.RightToLeft,
            Padding = new Padding(16)
        };
        var btnOk = new Button { Text = "Xóa", Width = 90, };
        // Setting DialogResult here, together with CancelButton, lets both this button and the
        // Escape key close the dialog as Cancel without creating a Result.
        var btnCancel = new Button { Text = "Hủy", Width = 90 , DialogResult = DialogResult.Cancel};
        btnOk.Click += (s,e) =>
        {
            // Values are copied when the button is clicked, so later changes to the check boxes do
            // not affect Result.
            Result = new ClearBrowsingDataResult
            {
                History = _cbHistory.Checked,
                Passwords = _cbPasswords.Checked,
                Downloads = _cbDownloads.Checked,
                Cookies = _cbCookies.Checked,
                Cache = _cbCache.Checked
            };
            DialogResult = DialogResult.OK;
            Close();
        };
        CancelButton = btnCancel;
        // In a right-to-left flow the first control added sits at the right edge, so the cancel
        // button ends up rightmost.
        buttonPanel.Controls.Add(btnCancel);
        buttonPanel.Controls.Add(btnOk);

        // The Fill panel is added before the Bottom panel so docking reserves the button strip
        // first and the options panel fills the remaining space.
        Controls.Add(mainPanel);
        Controls.Add(buttonPanel);
        ThemeManager.ApplyToControl(this);
    }
}
