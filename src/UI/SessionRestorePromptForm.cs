/*
 * Lists the saved tabs, marking pinned ones with a pin, and asks whether to reopen them.
 * RestoreRequested becomes true only through the Yes button's Click. Pressing No or Esc, or
 * closing the window, leaves it false, so the caller can read the flag instead of DialogResult.
 */
using BrowserPro.Core;
using BrowserPro.Models;

namespace BrowserPro.UI;

/// <summary>
/// Asked at start-up: reopen the tabs of the last session? Yes sets RestoreRequested.
/// </summary>
public class SessionRestorePromptForm : Form
{
    public bool RestoreRequested { get; private set; }

    public SessionRestorePromptForm(IReadOnlyList<SessionTabState> savedTabs)
    {
        Text = "Khôi phục phiên trước";
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterParent;
        MinimizeBox = false;
        MaximizeBox = false;
        ClientSize = new Size(520, 300);

        var label = new Label { Text = $"Lần trước bạn đang mở {savedTabs.Count} tab. Mở lại các tab này?", Left = 16, Top = 12, Width = 488, Height = 24 };
        var list = new ListBox { Left = 16, Top = 40, Width = 488, Height = 200 };
        // Each row is an optional pin marker followed by the tab's URL.
        foreach (var tab in savedTabs) list.Items.Add((tab.IsPinned ? "📌 " : "") + tab.Url);
        var btnYes = new Button { Text = "Khôi phục", Left = 318, Top = 254, Width = 90, DialogResult = DialogResult.Yes };
        var btnNo = new Button { Text = "Không", Left = 414, Top = 254, Width = 90, DialogResult = DialogResult.No };
        // Enter triggers AcceptButton, which performs this click, so it also sets the flag.
        btnYes.Click += (_, _) => RestoreRequested = true;
        AcceptButton = btnYes;
        CancelButton = btnNo;
        Controls.AddRange(new Control[] { label, list, btnYes, btnNo });
        ThemeManager.ApplyToControl(this);
    }
}
