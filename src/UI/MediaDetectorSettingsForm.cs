/*
 * Edits the media detector options held in SettingsManager.Current. LoadValues copies each setting
 * into its control after the controls exist. The Save button writes every control back into the
 * same object, persists it with SettingsManager.Save and closes with OK. Cancel only sets
 * DialogResult.Cancel, so nothing is written back.
 */
#pragma warning disable CS8618, CS8622, CS1591
using BrowserPro.Core;
using BrowserPro.Models;
namespace BrowserPro.UI
{
    public class MediaDetectorSettingsForm : Form
    {
        private System.ComponentModel.IContainer? components = null;
        private CheckBox chkEnabled;
        private CheckBox chkShowButton;
        private CheckBox chkAutoButton;
        private CheckBox chkHls;
        private CheckBox chkDash;
        private CheckBox chkAudio;
        private CheckBox chkDirect;
        private CheckBox chkConfirm;
        private NumericUpDown numMax;
        private Button btnSave;
        private Button btnCancel;

        public MediaDetectorSettingsForm()
        {
            InitializeComponent();
            // LoadValues needs the controls that InitializeComponent creates, so it must run
            // second.
            LoadValues();
        }

        private void LoadValues()
        {
            var s = SettingsManager.Current;
            chkEnabled.Checked = s.MediaDetectorEnabled;
            chkShowButton.Checked = s.ShowMediaButton;
            chkAutoButton.Checked = s.AutoShowMediaButtonWhenDetected;
            chkHls.Checked = s.DetectHlsStreams;
            chkDash.Checked = s.DetectDashStreams;
            chkAudio.Checked = s.DetectAudioStreams;
            chkDirect.Checked = s.AllowDirectMediaDownloads;
            chkConfirm.Checked = s.ConfirmBeforeMediaDownload;
            // The stored number is clamped to the box's range of 10 to 500, because setting Value
            // outside Minimum..Maximum throws; a stored 5 shows as 10 and 900 as 500, and a later
            // save writes the clamped value back.
            numMax.Value = Math.Clamp(s.MaxDetectedMediaPerTab, (int)numMax.Minimum, (int)numMax.Maximum);
        }

        private void btnSave_Click(object? sender, EventArgs e)
        {
            // The shared settings object is changed in place, so other readers of
            // SettingsManager.Current see the new values even before Save persists them.
            var s = SettingsManager.Current;
            s.MediaDetectorEnabled = chkEnabled.Checked;
            s.ShowMediaButton = chkShowButton.Checked;
            s.AutoShowMediaButtonWhenDetected = chkAutoButton.Checked;
            s.DetectHlsStreams = chkHls.Checked;
            s.DetectDashStreams = chkDash.Checked;
            s.DetectAudioStreams = chkAudio.Checked;
            s.AllowDirectMediaDownloads = chkDirect.Checked;
            s.ConfirmBeforeMediaDownload = chkConfirm.Checked;
            s.MaxDetectedMediaPerTab = (int)numMax.Value;
            SettingsManager.Save();
            DialogResult = DialogResult.OK;
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) components?.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            var title = new Label { Text = "🎬 Cài đặt Video / Media Detector", Dock = DockStyle.Top, Height = 48, Font = new Font("Segoe UI", 15, FontStyle.Bold), Padding = new Padding(12, 9, 0, 0) };
            var options = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true, Padding = new Padding(16, 10, 10, 10) };
            chkEnabled = new CheckBox { Text = "Bật phát hiện media", AutoSize = true };
            chkShowButton = new CheckBox { Text = "Hiện nút 🎬 trên toolbar", AutoSize = true };
            chkAutoButton = new CheckBox { Text = "Tự kích hoạt nút khi phát hiện media", AutoSize = true };
            chkHls = new CheckBox { Text = "Phát hiện HLS (.m3u8)", AutoSize = true };
            chkDash = new CheckBox { Text = "Phát hiện MPEG-DASH (.mpd)", AutoSize = true };
            chkAudio = new CheckBox { Text = "Phát hiện audio", AutoSize = true };
            chkDirect = new CheckBox { Text = "Cho phép tải file media trực tiếp", AutoSize = true };
            chkConfirm = new CheckBox { Text = "Hỏi xác nhận trước khi tải", AutoSize = true };
            var maxPanel = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.LeftToRight };
            maxPanel.Controls.Add(new Label { Text = "Số media tối đa mỗi tab:", AutoSize = true, Padding = new Padding(0, 6, 8, 0) });
            numMax = new NumericUpDown { Minimum = 10, Maximum = 500, Value = 100, Width = 90 };
            maxPanel.Controls.Add(numMax);
            var note = new Label { AutoSize = false, Width = 580, Height = 68, Text = "Lưu ý: BrowserPro chỉ tải file media trực tiếp mà người dùng có quyền tải. HLS/DASH được nhận diện để cung cấp thông tin; hệ thống không vượt DRM hoặc cơ chế bảo vệ nội dung." };
            options.Controls.AddRange([chkEnabled, chkShowButton, chkAutoButton, chkHls, chkDash, chkAudio, chkDirect, chkConfirm, maxPanel, note]);

            var actions = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 50, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(8) };
            btnSave = new Button { Text = "Lưu", Width = 95, Height = 30 };
            btnCancel = new Button { Text = "Hủy", Width = 95, Height = 30, DialogResult = DialogResult.Cancel };
            btnSave.Click += btnSave_Click;
            actions.Controls.Add(btnSave);
            actions.Controls.Add(btnCancel);
            this.Controls.Add(options);
            this.Controls.Add(actions);
            this.Controls.Add(title);
            Text = "Media Detector Settings";
            StartPosition = FormStartPosition.CenterParent;
            Width = 650; Height = 520; MinimumSize = new Size(600, 450);
            AcceptButton = btnSave; CancelButton = btnCancel;
        }
    }
}
