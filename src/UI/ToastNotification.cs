/*
 * Shows a borderless, topmost popup near the bottom-right corner of the primary screen's working
 * area. It closes itself after durationMs or when ✕ is clicked. The constructor sets layout and
 * ThemeManager colors and starts a WinForms timer that calls Close. Static Show creates and
 * displays a toast with the default four-second duration.
 */
using BrowserPro.Core;

using System.Windows.Forms;

namespace BrowserPro.UI
{
    /// <summary>
    /// Thông báo nhỏ góc dưới bên phải (toast) tự đóng sau vài giây.
    /// </summary>
    public class ToastNotification : Form
    {
        private readonly System.Windows.Forms.Timer _closeTimer;

        public ToastNotification(string title, string message, int durationMs = 4000)
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
            TopMost = true;
            Width = 320;
            Height = 84;
            // If there is no primary screen, a 1280×800 area is used. The toast sits 16 px from
            // the right and bottom edges, so on a 1920×1040 working area it lands at (1584, 940).
            var screen = Screen.PrimaryScreen?.WorkingArea ?? new System.Drawing.Rectangle(0, 0, 1280, 800);
            Location = new System.Drawing.Point(screen.Right - Width - 16, screen.Bottom - Height - 16);
            BackColor = ThemeManager.ToolbarBackground;
            var lblTitle = new Label
            {
                Text = title,
                Font = new System.Drawing.Font(Font.FontFamily, 10, System.Drawing.FontStyle.Bold),
                ForeColor = ThemeManager.TextColor,
                Left = 12,
                Top = 10,
                Width = Width - 40,
                AutoEllipsis = true
            };
            var lblMsg = new Label
            {
                Text = message,
                ForeColor = ThemeManager.SubTextColor,
                Left = 12,
                Top = 34,
                Width = Width - 24,
                Height = 40,
                AutoEllipsis = true
            };
            var btnClose = new Button
            {
                Text = "✕",
                Left = Width - 30,
                Top = 6,
                Width = 24,
                Height = 24,
                FlatStyle = FlatStyle.Flat
            };
            btnClose.FlatAppearance.BorderSize = 0;
            btnClose.Click += (s, e) => Close();
            Controls.Add(lblTitle);
            Controls.Add(lblMsg);
            Controls.Add(btnClose);

            Paint += (s, e) =>
            {
                // A borderless form has no frame, so a 1 px border is drawn here. Width - 1 and
                // Height - 1 are used because DrawRectangle includes the right and bottom edge
                // pixels.
                e.Graphics.DrawRectangle(new System.Drawing.Pen(ThemeManager.BorderColor), 0, 0, Width - 1, Height - 1);
            };

            // Timer.Interval must be greater than zero, so durationMs of 0 or less throws here.
            _closeTimer = new System.Windows.Forms.Timer { Interval = durationMs };
            _closeTimer.Tick += (s, e) => Close();
            _closeTimer.Start();
            // Disposing on FormClosed stops the timer whether the toast was closed by the timer or
            // by the button.
            FormClosed += (s, e) => _closeTimer.Dispose();
        }

        public static void Show(string title, string message)
        {
            var toast = new ToastNotification(title, message);
            toast.Show();
        }

        /// <summary>
        /// The toast appears without taking focus from the window the user is working in.
        /// </summary>
        protected override bool ShowWithoutActivation => true;
    }
}
