/*
 * Shows a QR image for a URL, fetched from the public api.qrserver.com endpoint, and lets the user
 * save the PNG. The constructor builds a fixed-size dialog and starts LoadQrAsync without awaiting
 * it. That method stores the downloaded bytes in _pngBytes and displays a decoded copy. SaveImage
 * writes those same bytes to disk and refuses while they are still null.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Forms;
using BrowserPro.Core;

namespace BrowserPro.UI;

/// <summary>Hiển thị mã QR cho 1 URL: tải ảnh từ API công khai có sẵn + cho phép lưu PNG.</summary>
public class QrCodeForm : Form {
    /// <summary>
    /// One client is shared by every instance; after 8 seconds a pending request fails and ends up
    /// in LoadQrAsync's catch branch.
    /// </summary>
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(8) };
    private readonly PictureBox _picture;
    private readonly Label _statusLabel;
    /// <summary>
    /// Set as soon as the download returns, even if decoding the image then fails.
    /// </summary>
    private byte[]? _pngBytes;

    public QrCodeForm(string url) {
        Text = "Mã QR trang hiện tại";
        ClientSize = new System.Drawing.Size(300, 380);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        StartPosition = FormStartPosition.CenterParent;

        _picture = new PictureBox { Left = 20, Top = 16, Width = 260, Height = 260, SizeMode = PictureBoxSizeMode.Zoom, BorderStyle = BorderStyle.FixedSingle };
        _statusLabel = new Label { Left = 20, Top = 284, Width = 260, Text = "Đang tạo mã QR...", TextAlign = System.Drawing.ContentAlignment.MiddleCenter };
        var btnSave = new Button { Text = "Lưu ảnh...", Left = 20, Top = 316, Width = 120 };
        var btnClose = new Button { Text = "Đóng", Left = 160, Top = 316, Width = 120 };
        btnSave.Click += (_, _) => SaveImage();
        btnClose.Click += (_, _) => Close();

        Controls.Add(_picture);
        Controls.Add(_statusLabel);
        Controls.Add(btnSave);
        Controls.Add(btnClose);
        ThemeManager.ApplyToControl(this);

        // The task is discarded; its exceptions are handled inside LoadQrAsync, which reports them
        // on the status label.
        _ = LoadQrAsync(url);
    }

    private async Task LoadQrAsync(string url) {
        try {
            // Escaping keeps characters such as &, ? or # in the page URL from ending the data
            // parameter early.
            var endpoint = "https://api.qrserver.com/v1/create-qr-code/?size=260x260&data=" + Uri.EscapeDataString(url);
            _pngBytes = await Http.GetByteArrayAsync(endpoint);
            // The user may close the form while the request is pending.
            if (IsDisposed) return;
            using var stream = new MemoryStream(_pngBytes);
            using var decoded = new System.Drawing.Bitmap(stream);
            // A Bitmap read from a stream needs that stream kept open, so the image is copied into
            // a new Bitmap before the stream is disposed.
            _picture.Image = new System.Drawing.Bitmap(decoded);
            _statusLabel.Text = "Quét bằng camera điện thoại để mở trang này.";
        } catch (Exception ex) {
            if (!IsDisposed) _statusLabel.Text = "Không tạo được mã QR (cần kết nối mạng): " + ex.Message;
        }
    }

    private void SaveImage() {
        if (_pngBytes == null) {
            MessageBox.Show(this, "Chưa có ảnh mã QR để lưu.", "BrowserPro", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }
        using var dialog = new SaveFileDialog { Filter = "PNG (*.png)|*.png", FileName = "qr-code.png" };
        if (dialog.ShowDialog(this) != DialogResult.OK) return;
        try { File.WriteAllBytes(dialog.FileName, _pngBytes); }
        catch (Exception ex) { MessageBox.Show(this, "Không lưu được: " + ex.Message, "BrowserPro"); }
    }
}
