/*
 * Runs SourceDiff.Compare once on the two texts and keeps the result, a list of lines tagged '+',
 * '-' or ' '. Render redraws the rich text box from that list whenever the checkbox changes,
 * skipping unchanged lines while it is ticked.
 */
using BrowserPro.Core;

namespace BrowserPro.UI;

/// <summary>
/// Shows the line differences of two page sources: removed lines in red, added lines in green.
/// </summary>
public class SourceDiffForm : Form
{
    private readonly List<(char Kind, string Line)> _diff;
    private readonly RichTextBox _view = new() { Dock = DockStyle.Fill, ReadOnly = true, WordWrap = false, Font = new Font(FontFamily.GenericMonospace, 9.5f) };
    private readonly CheckBox _onlyChanges = new() { Text = "Chỉ hiện dòng thay đổi", AutoSize = true, Dock = DockStyle.Right };

    public SourceDiffForm(string before, string after)
    {
        Text = "So sánh mã nguồn";
        Width = 1000;
        Height = 680;
        StartPosition = FormStartPosition.CenterParent;
        _diff = SourceDiff.Compare(before, after);
        // For example, 3 added and 1 removed give "+3 dòng thêm • −1 dòng bớt"; zero of both shows
        // the "identical" message.
        int added = _diff.Count(d => d.Kind == '+'), removed = _diff.Count(d => d.Kind == '-');

        var top = new Panel { Dock = DockStyle.Top, Height = 30, Padding = new Padding(8, 6, 8, 0) };
        top.Controls.Add(new Label { Dock = DockStyle.Fill, Text = added + removed == 0 ? "Hai mã nguồn giống nhau." : $"+{added:N0} dòng thêm • −{removed:N0} dòng bớt" });
        top.Controls.Add(_onlyChanges);
        _onlyChanges.CheckedChanged += (_, _) => Render();
        Controls.Add(_view);
        Controls.Add(top);
        ThemeManager.ApplyToControl(this);
        // Render runs after the theme is applied, so the per-line colours it sets are the last
        // ones written.
        Render();
    }

    private void Render()
    {
        _view.SuspendLayout();
        _view.Clear();
        foreach (var (kind, line) in _diff)
        {
            if (kind == ' ' && _onlyChanges.Checked) continue;
            // Moving the caret to the end and setting SelectionColor before AppendText gives the
            // appended line that colour; unchanged lines use the theme text colour.
            _view.SelectionStart = _view.TextLength;
            _view.SelectionColor = kind == '+' ? Color.SeaGreen : kind == '-' ? Color.IndianRed : ThemeManager.TextColor;
            // Each line is prefixed with its tag and a space, e.g. "+ <div>".
            _view.AppendText(kind + " " + line + "\n");
        }
        // Returns the caret to the start after building the text.
        _view.SelectionStart = 0;
        _view.ResumeLayout();
    }
}
