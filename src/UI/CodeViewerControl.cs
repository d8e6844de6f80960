using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using BrowserPro.Core;

namespace BrowserPro.UI;

/// <summary>
/// Read-only code view with syntax colours (HTML, XML, CSS, JavaScript, JSON), line numbers,
/// search, go-to-line, zoom, line bookmarks and clickable URLs, following the view-source
/// preferences in AppSettings.
/// </summary>
public class CodeViewerControl : UserControl
{
    private static readonly Regex UrlPattern = new(@"https?://[^\s""'<>()\\]+", RegexOptions.Compiled);
    private static readonly Dictionary<CodeSyntaxLanguage, Regex> Tokenizers = new()
    {
        [CodeSyntaxLanguage.Html] = new(@"(?<c><!--[\s\S]*?-->)|(?<t></?[A-Za-z][\w:-]*|/?>)|(?<s>""[^""]*""|'[^']*')|(?<a>\b[\w:-]+(?==))", RegexOptions.Compiled),
        [CodeSyntaxLanguage.Xml] = new(@"(?<c><!--[\s\S]*?-->)|(?<t></?[A-Za-z][\w:.-]*|/?>|<\?[\w-]+|\?>)|(?<s>""[^""]*""|'[^']*')|(?<a>\b[\w:.-]+(?==))", RegexOptions.Compiled),
        [CodeSyntaxLanguage.Css] = new(@"(?<c>/\*[\s\S]*?\*/)|(?<s>""[^""\n]*""|'[^'\n]*')|(?<k>@[\w-]+|!important)|(?<a>[\w-]+(?=\s*:[^;{}]*[;}]))|(?<n>#[0-9a-fA-F]{3,8}\b|-?\d+(\.\d+)?(px|em|rem|%|vh|vw|s|ms|deg)?\b)", RegexOptions.Compiled),
        [CodeSyntaxLanguage.JavaScript] = new(@"(?<c>//[^\n]*|/\*[\s\S]*?\*/)|(?<s>""(\\.|[^""\\\n])*""|'(\\.|[^'\\\n])*'|`(\\.|[^`\\])*`)|(?<k>\b(var|let|const|function|return|if|else|for|while|do|switch|case|break|continue|new|this|class|extends|import|export|from|async|await|try|catch|finally|throw|typeof|instanceof|in|of|null|undefined|true|false)\b)|(?<n>\b\d+(\.\d+)?\b)", RegexOptions.Compiled),
        [CodeSyntaxLanguage.Json] = new(@"(?<a>""(\\.|[^""\\])*""(?=\s*:))|(?<s>""(\\.|[^""\\])*"")|(?<k>\b(true|false|null)\b)|(?<n>-?\b\d+(\.\d+)?([eE][+-]?\d+)?\b)", RegexOptions.Compiled),
    };

    private readonly RichTextBox _text = new() { Dock = DockStyle.Fill, ReadOnly = true, BorderStyle = BorderStyle.None, DetectUrls = false, HideSelection = false };
    private readonly Panel _gutter = new() { Dock = DockStyle.Left, Width = 48 };
    private readonly SortedSet<int> _bookmarks = new();
    private string _code = "";
    private float _fontSize;

    public event LinkClickedEventHandler? UrlClicked;

    public CodeSyntaxLanguage Language { get; private set; } = CodeSyntaxLanguage.PlainText;
    public string CodeText => _code;
    public int CodeLength => _code.Length;
    public int LineCount => _code.Length == 0 ? 0 : _code.Count(c => c == '\n') + 1;
    public int SelectionLength => _text.SelectionLength;

    /// <summary>
    /// Fills its parent unless told otherwise, as a code view of a whole tab does.
    /// </summary>
    public CodeViewerControl()
    {
        Dock = DockStyle.Fill;
        Controls.Add(_text);
        Controls.Add(_gutter);
        _gutter.Paint += PaintGutter;
        _gutter.MouseClick += (_, e) => ToggleBookmark(LineAt(e.Y));
        _text.VScroll += (_, _) => _gutter.Invalidate();
        _text.Resize += (_, _) => _gutter.Invalidate();
        _text.MouseUp += (_, e) => { if (e.Button == MouseButtons.Left && _text.SelectionLength == 0) RaiseUrlAt(e.Location); };
        ApplyPreferences();
    }

    public void SetCode(string? text, CodeSyntaxLanguage language)
    {
        Language = language;
        _code = (text ?? "").Replace("\r\n", "\n");
        if (language == CodeSyntaxLanguage.Json && SettingsManager.Current.ViewSourcePrettyPrint)
        {
            try { _code = JsonSerializer.Serialize(JsonDocument.Parse(_code).RootElement, new JsonSerializerOptions { WriteIndented = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }).Replace("\r\n", "\n"); }
            catch (JsonException) { }
        }
        _bookmarks.Clear();
        RefreshHighlighting();
    }

    public void ApplyPreferences()
    {
        var s = SettingsManager.Current;
        _fontSize = Math.Clamp(s.ViewSourceFontSize > 0 ? s.ViewSourceFontSize : s.CodeFontSize, 6f, 40f);
        _text.WordWrap = s.ViewSourceWordWrap;
        _gutter.Visible = s.ViewSourceShowLineNumbers;
        RefreshHighlighting();
    }

    private bool Dark => SettingsManager.Current.ViewSourceCodeTheme switch { "Dark" => true, "Light" => false, _ => ThemeManager.IsDark };

    /// <summary>
    /// Colours the code when highlighting is on and the code is within the configured size limit;
    /// otherwise shows it plain.
    /// </summary>
    public void RefreshHighlighting()
    {
        var s = SettingsManager.Current;
        Font font;
        try { font = new Font(string.IsNullOrWhiteSpace(s.CodeFontFamily) ? FontFamily.GenericMonospace.Name : s.CodeFontFamily, _fontSize); }
        catch { font = new Font(FontFamily.GenericMonospace, _fontSize); }
        _text.Font = font;
        _gutter.Font = font;
        _text.BackColor = Dark ? Color.FromArgb(30, 30, 30) : Color.White;
        _text.ForeColor = Dark ? Color.FromArgb(212, 212, 212) : Color.FromArgb(30, 30, 30);
        _gutter.BackColor = Dark ? Color.FromArgb(37, 37, 38) : Color.FromArgb(240, 240, 240);
        bool highlight = s.ViewSourceSyntaxHighlight && Tokenizers.ContainsKey(Language) && _code.Length <= Math.Max(0, s.ViewSourceHighlightMaxChars);
        if (highlight) _text.Rtf = BuildRtf(_code, Tokenizers[Language], font, Dark);
        else _text.Text = _code;
        _text.Select(0, 0);
        _gutter.Invalidate();
    }

    private static string BuildRtf(string code, Regex tokenizer, Font font, bool dark)
    {
        Color[] colors = dark
            ? new[] { Color.FromArgb(212, 212, 212), Color.FromArgb(106, 153, 85), Color.FromArgb(86, 156, 214), Color.FromArgb(206, 145, 120), Color.FromArgb(181, 206, 168), Color.FromArgb(156, 220, 254) }
            : new[] { Color.FromArgb(30, 30, 30), Color.FromArgb(0, 128, 0), Color.FromArgb(0, 0, 200), Color.FromArgb(163, 21, 21), Color.FromArgb(9, 134, 88), Color.FromArgb(140, 30, 170) };
        var sb = new StringBuilder(code.Length * 2);
        sb.Append(@"{\rtf1\ansi\deff0{\fonttbl{\f0\fmodern ").Append(font.Name).Append(";}}{\\colortbl ;");
        foreach (var c in colors) sb.Append($"\\red{c.R}\\green{c.G}\\blue{c.B};");
        sb.Append("}\\f0\\fs").Append((int)Math.Round(font.SizeInPoints * 2)).Append("\\cf1 ");
        int pos = 0;
        foreach (Match m in tokenizer.Matches(code))
        {
            Escape(sb, code, pos, m.Index - pos);
            int color = m.Groups["c"].Success ? 2 : m.Groups["t"].Success || m.Groups["k"].Success ? 3 : m.Groups["s"].Success ? 4 : m.Groups["n"].Success ? 5 : 6;
            sb.Append("\\cf").Append(color).Append(' ');
            Escape(sb, code, m.Index, m.Length);
            sb.Append("\\cf1 ");
            pos = m.Index + m.Length;
        }
        Escape(sb, code, pos, code.Length - pos);
        return sb.Append('}').ToString();
    }

    private static void Escape(StringBuilder sb, string s, int start, int length)
    {
        for (int i = start; i < start + length; i++)
        {
            char c = s[i];
            if (c == '\\' || c == '{' || c == '}') sb.Append('\\').Append(c);
            else if (c == '\n') sb.Append("\\par\n");
            else if (c == '\t') sb.Append("\\tab ");
            else if (c > 127) sb.Append("\\u").Append((short)c).Append('?');
            else if (c != '\r') sb.Append(c);
        }
    }

    public bool FindNext(string query, bool matchCase)
    {
        int start = _text.SelectionStart + _text.SelectionLength;
        int index = _code.IndexOf(query, Math.Min(start, _code.Length), matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
        if (index < 0) index = _code.IndexOf(query, matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
        return SelectFound(index, query.Length);
    }

    public bool FindPrevious(string query, bool matchCase)
    {
        var comparison = matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
        int index = _text.SelectionStart > 0 ? _code.LastIndexOf(query, _text.SelectionStart - 1, comparison) : -1;
        if (index < 0 && _code.Length > 0) index = _code.LastIndexOf(query, _code.Length - 1, comparison);
        return SelectFound(index, query.Length);
    }

    private bool SelectFound(int index, int length)
    {
        if (index < 0) return false;
        _text.Select(index, length);
        _text.ScrollToCaret();
        _gutter.Invalidate();
        return true;
    }

    /// <summary>1-based; a line past either end goes to the first or last line.</summary>
    public void GoToLine(int line)
    {
        if (LineCount == 0) return;
        int index = _text.GetFirstCharIndexFromLine(Math.Clamp(line, 1, LineCount) - 1);
        if (index < 0) return;
        _text.Select(index, 0);
        _text.ScrollToCaret();
        _text.Focus();
        _gutter.Invalidate();
    }

    public void ZoomBy(int steps)
    {
        _fontSize = Math.Clamp(_fontSize + steps, 6f, 40f);
        RefreshHighlighting();
    }

    public void CopySelectionOrAll()
    {
        string text = _text.SelectionLength > 0 ? _text.SelectedText : _code;
        if (text.Length > 0) try { Clipboard.SetText(text); } catch { }
    }

    private int CaretLine => _text.GetLineFromCharIndex(_text.SelectionStart) + 1;

    public void ToggleBookmarkAtCaret() => ToggleBookmark(CaretLine);

    private void ToggleBookmark(int line)
    {
        if (line < 1 || line > LineCount) return;
        if (!_bookmarks.Remove(line)) _bookmarks.Add(line);
        _gutter.Invalidate();
    }

    public void GoToNextBookmark()
    {
        if (_bookmarks.Count == 0) return;
        GoToLine(_bookmarks.FirstOrDefault(l => l > CaretLine) is int next and > 0 ? next : _bookmarks.Min);
    }

    public void GoToPreviousBookmark()
    {
        if (_bookmarks.Count == 0) return;
        GoToLine(_bookmarks.LastOrDefault(l => l < CaretLine) is int previous and > 0 ? previous : _bookmarks.Max);
    }

    public void ClearBookmarks()
    {
        _bookmarks.Clear();
        _gutter.Invalidate();
    }

    private int LineAt(int y) => _text.GetLineFromCharIndex(_text.GetCharIndexFromPosition(new Point(1, y))) + 1;

    private void PaintGutter(object? sender, PaintEventArgs e)
    {
        if (_code.Length == 0) return;
        int first = LineAt(1), last = LineAt(_text.ClientSize.Height - 1);
        using var brush = new SolidBrush(Dark ? Color.FromArgb(133, 133, 133) : Color.Gray);
        for (int line = first; line <= last && line <= LineCount; line++)
        {
            int index = _text.GetFirstCharIndexFromLine(line - 1);
            if (index < 0) break;
            int y = _text.GetPositionFromCharIndex(index).Y;
            string label = (_bookmarks.Contains(line) ? "● " : "") + line;
            var size = e.Graphics.MeasureString(label, _gutter.Font);
            e.Graphics.DrawString(label, _gutter.Font, _bookmarks.Contains(line) ? Brushes.DodgerBlue : brush, _gutter.Width - size.Width - 4, y);
        }
    }

    private void RaiseUrlAt(Point location)
    {
        int index = _text.GetCharIndexFromPosition(location);
        if (index < 0 || index >= _code.Length) return;
        int lineStart = _code.LastIndexOf('\n', Math.Max(0, index - 1)) + 1;
        int lineEnd = _code.IndexOf('\n', index);
        string line = _code.Substring(lineStart, (lineEnd < 0 ? _code.Length : lineEnd) - lineStart);
        foreach (Match m in UrlPattern.Matches(line))
            if (index - lineStart >= m.Index && index - lineStart < m.Index + m.Length)
            {
                UrlClicked?.Invoke(this, new LinkClickedEventArgs(m.Value));
                return;
            }
    }
}
