using BrowserPro.Core;
using BrowserPro.Models;

namespace BrowserPro.UI;

/// <summary>
/// The bookmarks of BookmarkManager by folder: search, open, edit (title, address, folder),
/// delete, and HTML / Chrome JSON import and HTML export.
/// </summary>
public class BookmarksForm : Form
{
    private const string AllFolders = "Tất cả thư mục";
    private const string NoFolder = "(Không có thư mục)";
    private readonly MainForm _owner;
    private readonly ListView _list = new() { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false, MultiSelect = false };
    private readonly TextBox _search = new() { Dock = DockStyle.Fill };
    private readonly ComboBox _folder = new() { Dock = DockStyle.Right, Width = 200, DropDownStyle = ComboBoxStyle.DropDownList };

    public BookmarksForm(MainForm owner)
    {
        _owner = owner;
        Text = "Quản lý bookmark";
        Width = 820;
        Height = 500;
        StartPosition = FormStartPosition.CenterParent;
        _list.Columns.Add("Tiêu đề", 250);
        _list.Columns.Add("Địa chỉ", 330);
        _list.Columns.Add("Thư mục", 120);
        _list.DoubleClick += (_, _) => OpenSelected();
        _search.PlaceholderText = "Tìm bookmark...";
        _search.TextChanged += (_, _) => LoadData();
        _folder.SelectedIndexChanged += (_, _) => LoadData();

        var top = new Panel { Dock = DockStyle.Top, Height = 30, Padding = new Padding(6, 4, 6, 2) };
        top.Controls.Add(_search);
        top.Controls.Add(_folder);
        var bar = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 44, Padding = new Padding(6) };
        foreach (var (text, action) in new (string, Action)[]
        {
            ("Mở", OpenSelected), ("Mở tab mới", () => { if (Selected is { } b) _owner.OpenInNewTab(b.Url); }), ("Sửa...", EditSelected),
            ("Xóa", DeleteSelected), ("Nhập HTML...", ImportHtml), ("Nhập Chrome JSON...", ImportChrome), ("Xuất HTML...", ExportHtml),
        })
        {
            var button = new Button { Text = text, AutoSize = true };
            button.Click += (_, _) => action();
            bar.Controls.Add(button);
        }
        Controls.Add(_list);
        Controls.Add(top);
        Controls.Add(bar);

        BookmarkManager.BookmarksChanged += OnChanged;
        FormClosed += (_, _) => BookmarkManager.BookmarksChanged -= OnChanged;
        RefreshFolders();
        ThemeManager.ApplyToControl(this);
    }

    private BookmarkEntry? Selected => _list.SelectedItems.Count > 0 ? (BookmarkEntry)_list.SelectedItems[0].Tag : null;

    private void OnChanged()
    {
        if (IsDisposed || !IsHandleCreated) return;
        BeginInvoke(new Action(RefreshFolders));
    }

    private void RefreshFolders()
    {
        string current = _folder.SelectedItem as string ?? AllFolders;
        _folder.Items.Clear();
        _folder.Items.Add(AllFolders);
        _folder.Items.Add(NoFolder);
        foreach (var f in BookmarkManager.GetFolderNames()) _folder.Items.Add(f);
        _folder.SelectedItem = _folder.Items.Contains(current) ? current : AllFolders;
        LoadData();
    }

    private void LoadData()
    {
        string q = _search.Text.Trim();
        string folder = _folder.SelectedItem as string ?? AllFolders;
        _list.BeginUpdate();
        _list.Items.Clear();
        foreach (var b in BookmarkManager.Entries.Where(b =>
            (folder == AllFolders || (folder == NoFolder ? string.IsNullOrWhiteSpace(b.Folder) : b.Folder == folder)) &&
            (q.Length == 0 || b.Title.Contains(q, StringComparison.CurrentCultureIgnoreCase) || b.Url.Contains(q, StringComparison.OrdinalIgnoreCase))))
        {
            var item = new ListViewItem(b.Title) { Tag = b };
            item.SubItems.Add(b.Url);
            item.SubItems.Add(b.Folder ?? "");
            _list.Items.Add(item);
        }
        _list.EndUpdate();
    }

    private void OpenSelected()
    {
        if (Selected is { } b) _owner.NavigateCurrentTabTo(b.Url);
    }

    private void EditSelected()
    {
        if (Selected is not { } b) return;
        var title = InputDialog.Show(this, "Sửa bookmark", "Tiêu đề:", b.Title);
        if (title == null) return;
        var url = InputDialog.Show(this, "Sửa bookmark", "Địa chỉ:", b.Url);
        if (string.IsNullOrWhiteSpace(url)) return;
        var folder = InputDialog.Show(this, "Sửa bookmark", "Thư mục (để trống nếu không có):", b.Folder ?? "");
        if (folder == null) return;
        try
        {
            if (!BookmarkManager.Update(b.Url, url.Trim(), title.Trim(), string.IsNullOrWhiteSpace(folder) ? null : folder.Trim()))
                MessageBox.Show(this, "Không sửa được bookmark (địa chỉ mới đã có?).", "Bookmark", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "Bookmark", MessageBoxButtons.OK, MessageBoxIcon.Error); }
    }

    private void DeleteSelected()
    {
        if (Selected is not { } b) return;
        if (MessageBox.Show(this, $"Xóa bookmark \"{b.Title}\"?", "Bookmark", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
        try { BookmarkManager.Remove(b.Url); }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "Bookmark", MessageBoxButtons.OK, MessageBoxIcon.Error); }
    }

    private void ImportHtml() => Import("Bookmark HTML|*.html;*.htm|Tất cả file|*.*", BookmarkImportExport.ImportFromFile);
    private void ImportChrome() => Import("Chrome Bookmarks|Bookmarks;*.json|Tất cả file|*.*", BookmarkImportExport.ImportFromChromeJson);

    private void Import(string filter, Func<string, int> import)
    {
        using var dialog = new OpenFileDialog { Filter = filter };
        if (dialog.ShowDialog(this) != DialogResult.OK) return;
        try { MessageBox.Show(this, $"Đã nhập {import(dialog.FileName)} bookmark.", "Bookmark"); }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "Không thể nhập", MessageBoxButtons.OK, MessageBoxIcon.Error); }
        RefreshFolders();
    }

    private void ExportHtml()
    {
        using var dialog = new SaveFileDialog { Filter = "Bookmark HTML|*.html", FileName = "bookmarks.html" };
        if (dialog.ShowDialog(this) != DialogResult.OK) return;
        try { BookmarkImportExport.ExportToFile(dialog.FileName); MessageBox.Show(this, "Đã xuất bookmark.", "Bookmark"); }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "Không thể xuất", MessageBoxButtons.OK, MessageBoxIcon.Error); }
    }
}
