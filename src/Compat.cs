/*
 * Adds two extension members: a PlaceholderText property for TextBox and a string Replace that
 * takes a StringComparison. The placeholder is a grey Label docked inside the box, kept per box
 * and shown or hidden as the text and focus change. Replace copies the text in pieces, resuming
 * the search just past each match.
 */
using System.Runtime.CompilerServices;

namespace BrowserPro;

/// <summary>
/// Members of newer WinForms and BCL that .NET Framework 4.8 lacks.
/// </summary>
public static class Compat
{
    /// <summary>
    /// Holds one label per box without keeping the box alive; the entry is added on the first set
    /// of PlaceholderText.
    /// </summary>
    private static readonly ConditionalWeakTable<TextBox, Label> Hints = new();

    extension(TextBox box)
    {
        /// <summary>
        /// Grey hint text shown over the box while it is empty and unfocused.
        /// </summary>
        public string PlaceholderText
        {
            get => Hints.TryGetValue(box, out var hint) ? hint.Text : "";
            set
            {
                // Only the first set builds the label and attaches the handlers, so later sets
                // just change the text.
                if (!Hints.TryGetValue(box, out var hint))
                {
                    hint = new Label { AutoSize = false, Dock = DockStyle.Fill, ForeColor = Color.Gray, BackColor = Color.Transparent, Cursor = Cursors.IBeam };
                    // The label covers the box, so clicks on it are passed on as focus.
                    hint.Click += (_, _) => box.Focus();
                    box.Controls.Add(hint);
                    void Sync() => hint.Visible = box.Text.Length == 0 && !box.Focused;
                    box.TextChanged += (_, _) => Sync();
                    box.GotFocus += (_, _) => Sync();
                    box.LostFocus += (_, _) => Sync();
                    Hints.Add(box, hint);
                }
                hint.Text = value;
            }
        }
    }

    extension(string text)
    {
        public string Replace(string oldValue, string? newValue, StringComparison comparison)
        {
            if (string.IsNullOrEmpty(oldValue)) throw new ArgumentException("Chuỗi cần thay không được rỗng.", nameof(oldValue));
            var sb = new System.Text.StringBuilder();
            int start = 0, index;
            // Searching resumes after the match, so inserted text is never searched again: "aXbx"
            // with "x"→"-" and OrdinalIgnoreCase gives "a-b-". An empty oldValue is rejected
            // because the search could never advance.
            while ((index = text.IndexOf(oldValue, start, comparison)) >= 0)
            {
                sb.Append(text, start, index - start).Append(newValue);
                start = index + oldValue.Length;
            }
            // Appends whatever follows the last match, or the whole text when nothing matched.
            return sb.Append(text, start, text.Length - start).ToString();
        }
    }
}
