/*
 * Builds a top-docked find bar whose text box and buttons do no searching themselves: they only
 * raise FindRequested with the current text and a direction flag, or CloseRequested, for the
 * subscribing host to handle.
 */
using System;
using System.Windows.Forms;
using BrowserPro.Core;

namespace BrowserPro.UI;

public class FindBarPanel : Panel
{
    public TextBox SearchBox { get; }
    /// <summary>
    /// The flag is true from the up button or Shift+Enter, and false from the down button or plain
    /// Enter.
    /// </summary>
    public event Action<string, bool>? FindRequested;
    public event Action? CloseRequested;

    public FindBarPanel()
    {
        Height = 40;
        Dock = DockStyle.Top;
        BackColor = ThemeManager.ToolbarBackground;

        SearchBox = new TextBox { Left = 8, Top = 8, Width = 220 };

        var btnUp = new Button { Text = "▲", Left = 236, Top = 6, Width = 30, Height = 26 };
        var btnDown = new Button { Text = "▼", Left = 270, Top = 6, Width = 30, Height = 26 };
        var btnClose = new Button { Text = "✕ Đóng", Left = 308, Top = 6, Width = 70, Height = 26 };

        btnUp.Click += (s, e) => FindRequested?.Invoke(SearchBox.Text, true);
        btnDown.Click += (s, e) => FindRequested?.Invoke(SearchBox.Text, false);
        btnClose.Click += (s, e) => CloseRequested?.Invoke();

        SearchBox.KeyDown += (s, e) =>
        {
            if (e.KeyCode == Keys.Enter)
            {
                // Marks Enter as handled so the text box does not also process it as a key press.
                e.SuppressKeyPress = true;
                FindRequested?.Invoke(SearchBox.Text, e.Shift);
            }
            else if (e.KeyCode == Keys.Escape)
            {
                CloseRequested?.Invoke();
            }
        };

        Controls.Add(SearchBox);
        Controls.Add(btnUp);
        Controls.Add(btnDown);
        Controls.Add(btnClose);
    }
}
