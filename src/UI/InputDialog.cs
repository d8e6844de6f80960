/*
 * Provides a small modal dialog that asks for one line of text, with optional password masking.
 * The static Show method creates it, shows it and disposes it, and returns the text only when the
 * user confirms.
 */
using System.Windows.Forms;
using BrowserPro.Core;

namespace BrowserPro.UI;

public class InputDialog : Form
{
    private readonly TextBox _textBox;
    public string Value => _textBox.Text;

    public InputDialog(string title, string prompt, string defaultValue = "", bool isPassword = false)
    {
        Text = title;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterParent;
        MinimizeBox = false;
        MaximizeBox = false;
        ClientSize = new System.Drawing.Size(400, 130);
        ShowInTaskbar = false;

        var lblPrompt = new Label { Text = prompt, Left = 16, Top = 16, Width = 368, AutoSize = false, Height = 20 };
        _textBox = new TextBox { Left = 16, Top = 40, Width = 368, Text = defaultValue };
        // Masks the typed characters when the dialog asks for a secret.
        if (isPassword) _textBox.UseSystemPasswordChar = true;

        // Setting DialogResult on the buttons closes the modal dialog with that result, and Enter
        // and Esc trigger them through AcceptButton and CancelButton.
        var btnOk = new Button { Text = "OK", Left = 216, Top = 80, Width = 80, DialogResult = DialogResult.OK };
        var btnCancel = new Button { Text = "Hủy", Left = 304, Top = 80, Width = 80, DialogResult = DialogResult.Cancel };
        AcceptButton = btnOk;
        CancelButton = btnCancel;

        Controls.Add(lblPrompt);
        Controls.Add(_textBox);
        Controls.Add(btnOk);
        Controls.Add(btnCancel);

        ThemeManager.ApplyToControl(this);
        // Selects the default text when the form loads, so typing replaces it.
        Load += (s, e) => _textBox.SelectAll();
    }

    public static string? Show(IWin32Window owner, string title, string prompt, string defaultValue = "", bool isPassword = false)
    {
        using var dialog = new InputDialog(title, prompt, defaultValue, isPassword);
        // Returns null when the user cancels, and otherwise the text as typed, which may be an
        // empty string.
        return dialog.ShowDialog(owner) == DialogResult.OK ? dialog.Value : null;
    }
}
