/*
 * Shows the error log text from ErrorLogger.ReadAll in a read-only monospace box, with buttons to
 * copy it, clear it and close the window. The text is read once when the form is built and again
 * after a clear. It does not refresh while the form stays open.
 */
using BrowserPro.Core;

namespace BrowserPro.UI;

/// <summary>
/// The log that ErrorLogger writes, with copy and clear.
/// </summary>
public class ErrorLogForm : Form
{
    private readonly TextBox _text = new() { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Font = new Font(FontFamily.GenericMonospace, 9f) };

    public ErrorLogForm()
    {
        Text = "Nhật ký lỗi";
        Width = 760;
        Height = 480;
        StartPosition = FormStartPosition.CenterParent;
        // With right-to-left flow, the first button added sits at the right edge. On screen the
        // AddRange order therefore runs Close, Clear, Copy from right to left.
        var bar = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 42, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(6) };
        var btnClose = new Button { Text = "Đóng", Width = 90 };
        var btnClear = new Button { Text = "Xóa nhật ký", Width = 110 };
        var btnCopy = new Button { Text = "Sao chép", Width = 90 };
        btnClose.Click += (_, _) => Close();
        // Any clipboard exception is caught and dropped, so a failed copy shows no message.
        btnCopy.Click += (_, _) => { try { Clipboard.SetText(_text.Text); } catch { } };
        btnClear.Click += (_, _) =>
        {
            // Only an explicit Yes goes on; No or closing the box leaves the log as it is.
            if (MessageBox.Show(this, "Xóa toàn bộ nhật ký lỗi?", "Nhật ký lỗi", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
            ErrorLogger.Clear();
            // The box is filled from a fresh read rather than simply emptied, so it shows whatever
            // the logger holds after Clear.
            _text.Text = ErrorLogger.ReadAll();
        };
        bar.Controls.AddRange(new Control[] { btnClose, btnClear, btnCopy });
        // WinForms docks the last-added control first. Adding the Fill box before the bottom bar
        // lets the bar claim its edge, and the text then fills the rest.
        Controls.Add(_text);
        Controls.Add(bar);
        _text.Text = ErrorLogger.ReadAll();
        ThemeManager.ApplyToControl(this);
    }
}
