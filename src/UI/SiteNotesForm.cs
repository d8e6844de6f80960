/*
 * Edits the note of one host at a time. It starts with the entry SiteNotesManager.GetForUrl
 * returns for the given URL, and a list of every stored note lets the user switch to another.
 * _current is the entry being edited; saving copies the text box into it, hands it to
 * SiteNotesManager.Save and rebuilds the list. Choosing another row replaces the text box without
 * saving, so unsaved edits are dropped.
 */
using BrowserPro.Core;
using BrowserPro.Models;

namespace BrowserPro.UI;

/// <summary>
/// The note of the current website (by host) and the list of every site's note; choosing a row
/// opens that note for editing.
/// </summary>
public class SiteNotesForm : Form
{
    private readonly ListView _list = new() { Dock = DockStyle.Left, Width = 300, View = View.Details, FullRowSelect = true, HideSelection = false, MultiSelect = false };
    private readonly Label _lblSite = new() { Dock = DockStyle.Top, Height = 28, TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(8, 0, 0, 0) };
    private readonly TextBox _txtNote = new() { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Vertical, AcceptsReturn = true };
    /// <summary>
    /// The entry the editor shows; it is set in the constructor before any handler can read it.
    /// </summary>
    private SiteNoteEntry _current;

    public SiteNotesForm(string url, string? title)
    {
        Text = string.IsNullOrWhiteSpace(title) ? "Ghi chú website" : "Ghi chú website — " + title;
        Width = 820;
        Height = 480;
        StartPosition = FormStartPosition.CenterParent;
        _list.Columns.Add("Website", 150);
        _list.Columns.Add("Cập nhật", 130);
        // SelectedIndexChanged also fires when a row is deselected, hence the count check before
        // reading Tag.
        _list.SelectedIndexChanged += (_, _) => { if (_list.SelectedItems.Count > 0) ShowNote((SiteNoteEntry)_list.SelectedItems[0].Tag); };

        var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 42, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(6) };
        var btnClose = new Button { Text = "Đóng", Width = 90 };
        var btnSave = new Button { Text = "Lưu ghi chú", Width = 110 };
        btnClose.Click += (_, _) => Close();
        btnSave.Click += (_, _) => SaveCurrent();
        buttons.Controls.Add(btnClose);
        buttons.Controls.Add(btnSave);

        var editor = new Panel { Dock = DockStyle.Fill };
        editor.Controls.Add(_txtNote);
        // The note box is added before the label so the label docks to the top first and the note
        // fills below it.
        editor.Controls.Add(_lblSite);
        Controls.Add(editor);
        Controls.Add(_list);
        Controls.Add(buttons);

        _current = SiteNotesManager.GetForUrl(url);
        ShowNote(_current);
        LoadList();
        ThemeManager.ApplyToControl(this);
    }

    private void ShowNote(SiteNoteEntry note)
    {
        _current = note;
        _lblSite.Text = "📝 " + note.Host;
        _txtNote.Text = note.Note;
    }

    private void SaveCurrent()
    {
        _current.Note = _txtNote.Text;
        SiteNotesManager.Save(_current);
        // Rebuilding the list clears its selection, but _current still points at the saved entry,
        // so further edits keep going to the same note.
        LoadList();
    }

    private void LoadList()
    {
        _list.Items.Clear();
        foreach (var note in SiteNotesManager.Load())
        {
            var item = new ListViewItem(note.Host) { Tag = note, ToolTipText = note.Note };
            item.SubItems.Add(note.UpdatedAt.ToString("dd/MM/yyyy HH:mm"));
            _list.Items.Add(item);
        }
    }
}
