/*
 * Edits the short URL shortcut list, the sidebar display options and the backups in one three-tab
 * window. The static ShortUrlManager does every data change, and the form raises its own Changed
 * handler to reload groups, grid and backup list. So several actions (duplicate, delete, favorite,
 * enable, import, restore) never refresh the grid themselves. Grid rows carry the entry Id in Tag
 * and backup rows carry the full file path, and all selection logic reads these tags. Options are
 * copied from SettingsManager.Current once at construction and written back when the form closes.
 */
using System.Diagnostics;
using BrowserPro.Core;
using BrowserPro.Models;

namespace BrowserPro.UI;

public class ShortUrlSettingsForm : Form
{
    /// <summary>
    /// Supplies the current page to the edit dialog and refreshes the sidebar after the icon cache
    /// is cleared. Applies the saved options on close.
    /// </summary>
    private readonly MainForm _owner;
    private System.ComponentModel.IContainer? components;
    private TabControl tabs = null!;
    private TabPage tabItems = null!;
    private TabPage tabDisplay = null!;
    private TabPage tabBackup = null!;
    private Panel filterPanel = null!;
    private TextBox txtSearch = null!;
    private ComboBox cboGroup = null!;
    private CheckBox chkFavoritesOnly = null!;
    private Label lblSelection = null!;
    private DataGridView grid = null!;
    private FlowLayoutPanel actions = null!;
    private Button btnAdd = null!;
    private Button btnEdit = null!;
    private Button btnDelete = null!;
    private Button btnUp = null!;
    private Button btnDown = null!;
    private Button btnTop = null!;
    private Button btnBottom = null!;
    private Button btnDuplicate = null!;
    private Button btnFavorite = null!;
    private Button btnUnfavorite = null!;
    private Button btnEnable = null!;
    private Button btnDisable = null!;
    private Button btnImport = null!;
    private Button btnExport = null!;
    private Button btnAddSeparator = null!;
    private GroupBox grpDisplay = null!;
    private TableLayoutPanel displayLayout = null!;
    private CheckBox chkShow = null!;
    private CheckBox chkExpanded = null!;
    private CheckBox chkLabels = null!;
    private CheckBox chkTooltips = null!;
    private CheckBox chkHighlight = null!;
    private CheckBox chkFavicons = null!;
    private CheckBox chkMiddle = null!;
    private CheckBox chkHotkeys = null!;
    private CheckBox chkConfirmDelete = null!;
    private CheckBox chkAddButton = null!;
    private CheckBox chkGroups = null!;
    private CheckBox chkSearchBox = null!;
    private CheckBox chkFavoritesFirst = null!;
    private CheckBox chkUsage = null!;
    private CheckBox chkStar = null!;
    private CheckBox chkTrack = null!;
    private CheckBox chkExistingTab = null!;
    private CheckBox chkAutoBackup = null!;
    private CheckBox chkBatchDelete = null!;
    private CheckBox chkRememberSearch = null!;
    private NumericUpDown numCompactWidth = null!;
    private NumericUpDown numExpandedWidth = null!;
    private NumericUpDown numIconSize = null!;
    private NumericUpDown numButtonHeight = null!;
    private NumericUpDown numMaxVisible = null!;
    private NumericUpDown numCacheDays = null!;
    private NumericUpDown numBackupLimit = null!;
    private DataGridView backups = null!;
    private FlowLayoutPanel backupActions = null!;
    private Button btnBackup = null!;
    private Button btnRestore = null!;
    private Label lblBackupCount = null!;
    private FlowLayoutPanel bottom = null!;
    private Button btnOpenFolder = null!;
    private Button btnClearIconCache = null!;
    private Button btnClose = null!;
    /// <summary>
    /// Re-reads the grid each time it is enumerated, skipping rows with a blank or non-string Tag.
    /// Callers that trigger changes take a ToList snapshot first.
    /// </summary>
    private IEnumerable<string> SelectedIds => grid.SelectedRows.Cast<DataGridViewRow>().Select(r => r.Tag as string).Where(x => !string.IsNullOrWhiteSpace(x))!;
    /// <summary>
    /// Null when no usable row is selected. With several rows selected, edit and move act on this
    /// one only.
    /// </summary>
    private string? SelectedId => SelectedIds.FirstOrDefault();

    public ShortUrlSettingsForm(MainForm owner)
    {
        // Must come first, because every control field is null until it is created here.
        // BuildColumns must also run before any Rows.Add, which passes nine cell values.
        InitializeComponent();
        _owner = owner;
        BuildColumns();
        LoadSettings();
        // The filter handlers are attached only below, so filling the combo here does not reload
        // the grid, and the grid is loaded explicitly.
        ReloadGroups(); ReloadGrid(); ReloadBackups();
        btnAdd.Click += (_, _) => AddItem(false); btnAddSeparator.Click += (_, _) => AddItem(true); btnEdit.Click += (_, _) => EditSelected();
        btnDelete.Click += (_, _) => DeleteSelected(); btnUp.Click += (_, _) => MoveSelected(-1); btnDown.Click += (_, _) => MoveSelected(1);
        btnTop.Click += (_, _) => MoveEdge(true); btnBottom.Click += (_, _) => MoveEdge(false); btnDuplicate.Click += (_, _) => DuplicateSelected();
        btnFavorite.Click += (_, _) => SetFavorite(true); btnUnfavorite.Click += (_, _) => SetFavorite(false); btnEnable.Click += (_, _) => SetEnabled(true); btnDisable.Click += (_, _) => SetEnabled(false);
        btnImport.Click += (_, _) => ImportJson(); btnExport.Click += (_, _) => ExportJson(); btnBackup.Click += (_, _) => CreateBackup(); btnRestore.Click += (_, _) => RestoreSelectedBackup();
        btnOpenFolder.Click += (_, _) => OpenFolder(); btnClearIconCache.Click += (_, _) => ClearIconCache(); btnClose.Click += (_, _) => Close();
        txtSearch.TextChanged += (_, _) => ReloadGrid(); cboGroup.SelectedIndexChanged += (_, _) => ReloadGrid(); chkFavoritesOnly.CheckedChanged += (_, _) => ReloadGrid();
        grid.CellDoubleClick += (_, _) => EditSelected(); grid.SelectionChanged += (_, _) => UpdateSelectionStatus(); backups.CellDoubleClick += (_, _) => RestoreSelectedBackup();
        // Subscribes to a static event, so it is removed on FormClosed; otherwise the manager
        // would keep calling into a closed form.
        ShortUrlManager.Changed += OnManagerChanged;
        FormClosed += (_, _) => ShortUrlManager.Changed -= OnManagerChanged;
        // Options are saved on every close path, including the title-bar close button, not only
        // btnClose.
        FormClosing += (_, _) => SaveSettings();
    }

    private void BuildColumns()
    {
        // Column order must match the order of values passed to grid.Rows.Add in ReloadGrid.
        grid.Columns.Add("Fav", "★"); grid.Columns.Add("Name", "Tên"); grid.Columns.Add("Url", "URL"); grid.Columns.Add("Group", "Nhóm"); grid.Columns.Add("Tags", "Tags"); grid.Columns.Add("Mode", "Mở"); grid.Columns.Add("Count", "Lượt"); grid.Columns.Add("Last", "Mở gần nhất"); grid.Columns.Add("State", "Trạng thái");
        grid.Columns[0].FillWeight = 24; grid.Columns[1].FillWeight = 70; grid.Columns[2].FillWeight = 150; grid.Columns[3].FillWeight = 50; grid.Columns[4].FillWeight = 55; grid.Columns[5].FillWeight = 45; grid.Columns[6].FillWeight = 28; grid.Columns[7].FillWeight = 55; grid.Columns[8].FillWeight = 42;
        backups.Columns.Add("File", "Backup"); backups.Columns.Add("Date", "Thời gian"); backups.Columns.Add("Size", "Dung lượng"); backups.Columns[0].FillWeight = 120; backups.Columns[1].FillWeight = 70; backups.Columns[2].FillWeight = 40;
    }

    private void OnManagerChanged()
    {
        // Changed may arrive after disposal or before the window handle exists. BeginInvoke throws
        // in that case, and the exception is swallowed. The reload is queued to run later on the
        // UI thread, so it is not run inside the manager's call.
        if (IsDisposed || Disposing) return;
        try { BeginInvoke(() => { ReloadGroups(); ReloadGrid(); ReloadBackups(); }); } catch { }
    }

    private (string Title, string Url) CurrentPage() => _owner.GetCurrentPageForShortUrl();

    private void ReloadGroups()
    {
        // The current group name is kept so a refresh keeps the same filter. If that group no
        // longer exists, IndexOf gives -1 and the selection falls back to index 0, the all-groups
        // entry.
        var current = cboGroup.SelectedItem?.ToString() ?? "Tất cả nhóm";
        cboGroup.BeginUpdate(); cboGroup.Items.Clear(); cboGroup.Items.Add("Tất cả nhóm");
        foreach (var group in ShortUrlManager.Groups()) cboGroup.Items.Add(group);
        // Once the form is running, setting SelectedIndex after Clear raises SelectedIndexChanged,
        // so this call already triggers a grid reload.
        var index = cboGroup.Items.IndexOf(current); cboGroup.SelectedIndex = index >= 0 ? index : 0; cboGroup.EndUpdate();
    }

    private void ReloadGrid(string? reselect = null)
    {
        // The selection is captured before Rows.Clear wipes it, and compared ignoring case. A
        // reselect Id is added so a just-added or just-moved entry stays highlighted.
        var selected = SelectedIds.ToHashSet(StringComparer.OrdinalIgnoreCase);
        if (!string.IsNullOrWhiteSpace(reselect)) selected.Add(reselect);
        // Index 0 (all groups) or -1 (nothing selected) gives an empty string, meaning no group
        // filter.
        var group = cboGroup.SelectedIndex <= 0 ? "" : cboGroup.SelectedItem?.ToString() ?? "";
        IReadOnlyList<ShortUrlEntry> items = ShortUrlManager.Search(txtSearch.Text, chkFavoritesOnly.Checked, false);
        // The group filter runs after the manager's search and matches case-insensitively using
        // the current culture.
        if (!string.IsNullOrWhiteSpace(group)) items = items.Where(x => string.Equals(x.Group, group, StringComparison.CurrentCultureIgnoreCase)).ToList();
        grid.Rows.Clear();
        foreach (var item in items)
        {
            // Converts UTC to local time in the short "g" date/time format. Entries never opened
            // show an empty cell.
            var last = item.LastOpenedUtc?.ToLocalTime().ToString("g") ?? "";
            var state = item.IsSeparator ? "Nhóm" : item.Enabled ? "Hiện" : "Ẩn";
            // Separators show their framed name, an empty URL and a fixed label in the mode column
            // instead of the open mode.
            var index = grid.Rows.Add(item.IsFavorite ? "★" : "", item.IsSeparator ? "── " + item.Name + " ──" : item.Name, item.IsSeparator ? "" : item.Url, item.Group ?? "", item.Tags ?? "", item.IsSeparator ? "Nhóm" : item.OpenMode.ToString(), item.OpenCount, last, state);
            grid.Rows[index].Tag = item.Id;
            // Disabled entries stay listed but are greyed out.
            if (!item.Enabled) grid.Rows[index].DefaultCellStyle.ForeColor = SystemColors.GrayText;
            // Setting Selected raises SelectionChanged, which keeps the selection counter current
            // while rows are added.
            grid.Rows[index].Selected = selected.Contains(item.Id);
        }
        UpdateSelectionStatus();
    }

    private void ReloadBackups()
    {
        backups.Rows.Clear();
        foreach (var file in ShortUrlManager.ListBackups())
        {
            // The time shown is the file's local last-write time. Tag keeps the full path that
            // RestoreSelectedBackup reads.
            var index = backups.Rows.Add(file.Name, file.LastWriteTime.ToString("g"), FormatSize(file.Length));
            backups.Rows[index].Tag = file.FullName;
        }
        lblBackupCount.Text = $"{backups.Rows.Count} backup";
    }

    private void UpdateSelectionStatus() => lblSelection.Text = $"Đã chọn: {grid.SelectedRows.Count} / {grid.Rows.Count}";

    private void AddItem(bool separator)
    {
        var entry = new ShortUrlEntry { IsSeparator = separator };
        entry.Name = separator ? "Nhóm mới" : "Website"; entry.Url = separator ? "" : "https://";
        // CurrentPage is passed as a delegate, so the dialog asks the owner for the page only when
        // it needs it.
        using var dialog = new ShortUrlEditForm(entry, CurrentPage);
        if (dialog.ShowDialog(this) != DialogResult.OK) return;
        ShortUrlManager.Add(dialog.Entry);
        // Passing the new Id keeps it selected. The queued Changed reload also keeps it, because
        // it re-reads the selection from the grid.
        ReloadGrid(dialog.Entry.Id);
    }

    private void EditSelected()
    {
        var id = SelectedId; if (id == null) return;
        // The entry may have been removed since the grid was filled; then nothing happens.
        var source = ShortUrlManager.Find(id); if (source == null) return;
        using var dialog = new ShortUrlEditForm(source, CurrentPage);
        if (dialog.ShowDialog(this) != DialogResult.OK) return;
        ShortUrlManager.Update(dialog.Entry);
        ReloadGrid(id);
    }

    private void DuplicateSelected()
    {
        // The grid does not change during the loop, because the Changed reloads are queued with
        // BeginInvoke and run after this method returns.
        foreach (var id in SelectedIds.ToList()) ShortUrlManager.Duplicate(id);
    }

    private void DeleteSelected()
    {
        var ids = SelectedIds.ToList(); if (ids.Count == 0) return;
        // Checks the saved ShortUrlConfirmBatchDelete, not the checkbox on the display tab. A
        // change to that box takes effect only after the form closes and saves.
        if (SettingsManager.Current.ShortUrlConfirmBatchDelete && MessageBox.Show(this, $"Xóa {ids.Count} shortcut đã chọn?", "Short URL V2", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
        ShortUrlManager.RemoveMany(ids);
    }

    private void SetFavorite(bool value) { var ids = SelectedIds.ToList(); if (ids.Count > 0) ShortUrlManager.SetFavorite(ids, value); }
    private void SetEnabled(bool value) { var ids = SelectedIds.ToList(); if (ids.Count > 0) ShortUrlManager.SetEnabled(ids, value); }
    /// <summary>
    /// A direction of -1 moves one place up and +1 moves one place down. Only the first selected
    /// entry moves.
    /// </summary>
    private void MoveSelected(int direction) { var id = SelectedId; if (id == null) return; ShortUrlManager.Move(id, direction); ReloadGrid(id); }
    private void MoveEdge(bool top) { var id = SelectedId; if (id == null) return; if (top) ShortUrlManager.MoveToTop(id); else ShortUrlManager.MoveToBottom(id); ReloadGrid(id); }

    private void ImportJson()
    {
        using var dialog = new OpenFileDialog { Filter = "Short URL JSON|*.json|Tất cả file|*.*" };
        if (dialog.ShowDialog(this) != DialogResult.OK) return;
        // Yes merges the file into the list, No replaces the list, and Cancel stops before
        // anything is written.
        var choice = MessageBox.Show(this, "Yes = Gộp với danh sách hiện tại\nNo = Thay toàn bộ", "Nhập Short URL", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
        if (choice == DialogResult.Cancel) return;
        // A backup tagged "before-import" is made first so the import can be undone from the
        // backup tab. If the backup fails, the import is skipped and the error is shown.
        try { ShortUrlManager.CreateBackup("before-import"); ShortUrlManager.ImportFrom(dialog.FileName, choice == DialogResult.Yes); } catch (Exception ex) { MessageBox.Show(this, ex.Message, "Không thể nhập", MessageBoxButtons.OK, MessageBoxIcon.Error); }
    }

    private void ExportJson()
    {
        using var dialog = new SaveFileDialog { Filter = "Short URL JSON|*.json", FileName = "browserpro-short-urls-v2.json" };
        if (dialog.ShowDialog(this) != DialogResult.OK) return;
        try { ShortUrlManager.ExportTo(dialog.FileName); } catch (Exception ex) { MessageBox.Show(this, ex.Message, "Không thể xuất", MessageBoxButtons.OK, MessageBoxIcon.Error); }
    }

    private void CreateBackup()
    {
        // CreateBackup returns the new file's path, which is shown to the user. The list is
        // reloaded here explicitly.
        try { var file = ShortUrlManager.CreateBackup("manual"); ReloadBackups(); MessageBox.Show(this, "Đã tạo backup:\n" + file, "Short URL V2", MessageBoxButtons.OK, MessageBoxIcon.Information); }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "Backup lỗi", MessageBoxButtons.OK, MessageBoxIcon.Error); }
    }

    private void RestoreSelectedBackup()
    {
        // Quietly does nothing unless a backup row is selected and its file still exists on disk,
        // for example after it was deleted outside the program.
        if (backups.SelectedRows.Count == 0 || backups.SelectedRows[0].Tag is not string file || !File.Exists(file)) return;
        if (MessageBox.Show(this, "Phục hồi backup này? Danh sách hiện tại sẽ được snapshot trước.", "Short URL V2", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
        try { ShortUrlManager.RestoreBackup(file); ReloadBackups(); } catch (Exception ex) { MessageBox.Show(this, ex.Message, "Restore lỗi", MessageBoxButtons.OK, MessageBoxIcon.Error); }
    }

    /// <summary>
    /// Shell execute opens the folder in the system's file browser. Any failure is ignored.
    /// </summary>
    private void OpenFolder() { try { Process.Start(new ProcessStartInfo(AppPaths.RootFolder) { UseShellExecute = true }); } catch { } }
    private void ClearIconCache()
    {
        try
        {
            // Deletes only the top-level files in the icon folder. An error on any file stops the
            // loop silently, leaves the remaining files, and skips the sidebar refresh.
            if (Directory.Exists(AppPaths.ShortUrlIconsFolder))
                foreach (var file in Directory.GetFiles(AppPaths.ShortUrlIconsFolder)) File.Delete(file);
            _owner.RefreshShortUrlSidebar();
        }
        catch { }
    }
    /// <summary>
    /// Picks the largest unit the size reaches and formats it with one decimal in the current
    /// culture. For example, 512 gives "512 B", 1536 gives 1536/1024 = "1.5 KB", and 3145728 gives
    /// "3.0 MB".
    /// </summary>
    private static string FormatSize(long bytes) => bytes >= 1024 * 1024 ? $"{bytes / 1024d / 1024d:0.0} MB" : bytes >= 1024 ? $"{bytes / 1024d:0.0} KB" : $"{bytes} B";

    private void LoadSettings()
    {
        var s = SettingsManager.Current;
        chkShow.Checked = s.ShowShortUrlSidebar; chkExpanded.Checked = s.ShortUrlSidebarExpanded; chkLabels.Checked = s.ShortUrlShowLabelsWhenExpanded; chkTooltips.Checked = s.ShortUrlShowTooltips; chkHighlight.Checked = s.ShortUrlHighlightActiveSite;
        chkFavicons.Checked = s.ShortUrlAutoFetchFavicons; chkMiddle.Checked = s.ShortUrlMiddleClickBackground; chkHotkeys.Checked = s.ShortUrlHotkeysEnabled; chkConfirmDelete.Checked = s.ShortUrlConfirmDelete; chkAddButton.Checked = s.ShortUrlShowAddButton;
        chkGroups.Checked = s.ShortUrlGroupSeparators; chkSearchBox.Checked = s.ShortUrlShowSearchBox; chkFavoritesFirst.Checked = s.ShortUrlFavoritesFirst; chkUsage.Checked = s.ShortUrlShowUsageCount; chkStar.Checked = s.ShortUrlShowFavoriteStar;
        chkTrack.Checked = s.ShortUrlAutoTrackUsage; chkExistingTab.Checked = s.ShortUrlOpenExistingTabWhenPossible; chkAutoBackup.Checked = s.ShortUrlAutoBackupOnChange; chkBatchDelete.Checked = s.ShortUrlConfirmBatchDelete; chkRememberSearch.Checked = s.ShortUrlRememberSearch;
        // NumericUpDown.Value throws outside Minimum..Maximum, so stored values are clamped to the
        // ranges set by AddNumericRow. For example, a stored icon size of 64 shows as 48 and is
        // saved back as 48 on close.
        numCompactWidth.Value = Math.Clamp(s.ShortUrlCompactWidth, (int)numCompactWidth.Minimum, (int)numCompactWidth.Maximum); numExpandedWidth.Value = Math.Clamp(s.ShortUrlExpandedWidth, (int)numExpandedWidth.Minimum, (int)numExpandedWidth.Maximum);
        numIconSize.Value = Math.Clamp(s.ShortUrlIconSize, (int)numIconSize.Minimum, (int)numIconSize.Maximum); numButtonHeight.Value = Math.Clamp(s.ShortUrlButtonHeight, (int)numButtonHeight.Minimum, (int)numButtonHeight.Maximum);
        numMaxVisible.Value = Math.Clamp(s.ShortUrlMaxVisibleItems, (int)numMaxVisible.Minimum, (int)numMaxVisible.Maximum); numCacheDays.Value = Math.Clamp(s.ShortUrlFaviconCacheDays, (int)numCacheDays.Minimum, (int)numCacheDays.Maximum); numBackupLimit.Value = Math.Clamp(s.ShortUrlBackupLimit, (int)numBackupLimit.Minimum, (int)numBackupLimit.Maximum);
    }

    private void SaveSettings()
    {
        var s = SettingsManager.Current;
        s.ShowShortUrlSidebar = chkShow.Checked; s.ShortUrlSidebarExpanded = chkExpanded.Checked; s.ShortUrlShowLabelsWhenExpanded = chkLabels.Checked; s.ShortUrlShowTooltips = chkTooltips.Checked; s.ShortUrlHighlightActiveSite = chkHighlight.Checked;
        s.ShortUrlAutoFetchFavicons = chkFavicons.Checked; s.ShortUrlMiddleClickBackground = chkMiddle.Checked; s.ShortUrlHotkeysEnabled = chkHotkeys.Checked; s.ShortUrlConfirmDelete = chkConfirmDelete.Checked; s.ShortUrlShowAddButton = chkAddButton.Checked;
        s.ShortUrlGroupSeparators = chkGroups.Checked; s.ShortUrlShowSearchBox = chkSearchBox.Checked; s.ShortUrlFavoritesFirst = chkFavoritesFirst.Checked; s.ShortUrlShowUsageCount = chkUsage.Checked; s.ShortUrlShowFavoriteStar = chkStar.Checked;
        s.ShortUrlAutoTrackUsage = chkTrack.Checked; s.ShortUrlOpenExistingTabWhenPossible = chkExistingTab.Checked; s.ShortUrlAutoBackupOnChange = chkAutoBackup.Checked; s.ShortUrlConfirmBatchDelete = chkBatchDelete.Checked; s.ShortUrlRememberSearch = chkRememberSearch.Checked;
        s.ShortUrlCompactWidth = (int)numCompactWidth.Value; s.ShortUrlExpandedWidth = (int)numExpandedWidth.Value; s.ShortUrlIconSize = (int)numIconSize.Value; s.ShortUrlButtonHeight = (int)numButtonHeight.Value;
        s.ShortUrlMaxVisibleItems = (int)numMaxVisible.Value; s.ShortUrlFaviconCacheDays = (int)numCacheDays.Value; s.ShortUrlBackupLimit = (int)numBackupLimit.Value;
        // Settings are saved before the owner applies them, so the sidebar sees the values just
        // written.
        SettingsManager.Save(); _owner.ApplyShortUrlSettings();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing) components?.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// Builds the whole control tree. Docked controls are laid out from the last added to the
    /// first. So actions sits at the very top with filterPanel below it and the grid filling the
    /// rest, and the bottom bar takes its strip before tabs fills the remaining area.
    /// </summary>
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        tabs = new TabControl(); tabItems = new TabPage(); tabDisplay = new TabPage(); tabBackup = new TabPage();
        filterPanel = new Panel(); txtSearch = new TextBox(); cboGroup = new ComboBox(); chkFavoritesOnly = new CheckBox(); lblSelection = new Label();
        grid = new DataGridView(); actions = new FlowLayoutPanel();
        btnAdd = new Button(); btnEdit = new Button(); btnDelete = new Button(); btnUp = new Button(); btnDown = new Button(); btnTop = new Button(); btnBottom = new Button(); btnDuplicate = new Button();
        btnFavorite = new Button(); btnUnfavorite = new Button(); btnEnable = new Button(); btnDisable = new Button(); btnImport = new Button(); btnExport = new Button(); btnAddSeparator = new Button();
        grpDisplay = new GroupBox(); displayLayout = new TableLayoutPanel();
        chkShow = new CheckBox(); chkExpanded = new CheckBox(); chkLabels = new CheckBox(); chkTooltips = new CheckBox(); chkHighlight = new CheckBox(); chkFavicons = new CheckBox(); chkMiddle = new CheckBox(); chkHotkeys = new CheckBox(); chkConfirmDelete = new CheckBox(); chkAddButton = new CheckBox(); chkGroups = new CheckBox(); chkSearchBox = new CheckBox(); chkFavoritesFirst = new CheckBox(); chkUsage = new CheckBox(); chkStar = new CheckBox(); chkTrack = new CheckBox(); chkExistingTab = new CheckBox(); chkAutoBackup = new CheckBox(); chkBatchDelete = new CheckBox(); chkRememberSearch = new CheckBox();
        numCompactWidth = new NumericUpDown(); numExpandedWidth = new NumericUpDown(); numIconSize = new NumericUpDown(); numButtonHeight = new NumericUpDown(); numMaxVisible = new NumericUpDown(); numCacheDays = new NumericUpDown(); numBackupLimit = new NumericUpDown();
        backups = new DataGridView(); backupActions = new FlowLayoutPanel(); btnBackup = new Button(); btnRestore = new Button(); lblBackupCount = new Label();
        bottom = new FlowLayoutPanel(); btnOpenFolder = new Button(); btnClearIconCache = new Button(); btnClose = new Button();
        SuspendLayout();
        tabs.Dock = DockStyle.Fill; tabs.Controls.Add(tabItems); tabs.Controls.Add(tabDisplay); tabs.Controls.Add(tabBackup);
        tabItems.Text = "Shortcut"; tabDisplay.Text = "Hiển thị & hành vi"; tabBackup.Text = "Backup / Restore";
        actions.Dock = DockStyle.Top; actions.Height = 78; actions.Padding = new Padding(6); actions.WrapContents = true;
        foreach (var b in new[] { btnAdd, btnEdit, btnDelete, btnDuplicate, btnFavorite, btnUnfavorite, btnEnable, btnDisable, btnUp, btnDown, btnTop, btnBottom, btnAddSeparator, btnImport, btnExport }) { b.AutoSize = true; b.Height = 28; actions.Controls.Add(b); }
        btnAdd.Text = "+ Thêm"; btnEdit.Text = "Sửa"; btnDelete.Text = "Xóa"; btnDuplicate.Text = "Nhân bản"; btnFavorite.Text = "★ Favorite"; btnUnfavorite.Text = "☆ Bỏ Favorite"; btnEnable.Text = "Hiện"; btnDisable.Text = "Ẩn"; btnUp.Text = "↑"; btnDown.Text = "↓"; btnTop.Text = "⇈ Đầu"; btnBottom.Text = "⇊ Cuối"; btnAddSeparator.Text = "+ Nhóm"; btnImport.Text = "Nhập JSON"; btnExport.Text = "Xuất JSON";
        filterPanel.Dock = DockStyle.Top; filterPanel.Height = 38; filterPanel.Padding = new Padding(7, 5, 7, 4);
        txtSearch.Dock = DockStyle.Fill; txtSearch.PlaceholderText = "Tìm tên, URL, domain, tags, ghi chú...";
        cboGroup.Dock = DockStyle.Right; cboGroup.Width = 150; cboGroup.DropDownStyle = ComboBoxStyle.DropDownList;
        chkFavoritesOnly.Dock = DockStyle.Right; chkFavoritesOnly.Width = 115; chkFavoritesOnly.Text = "Chỉ Favorite";
        lblSelection.Dock = DockStyle.Right; lblSelection.Width = 120; lblSelection.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
        filterPanel.Controls.Add(txtSearch); filterPanel.Controls.Add(lblSelection); filterPanel.Controls.Add(chkFavoritesOnly); filterPanel.Controls.Add(cboGroup);
        grid.Dock = DockStyle.Fill; grid.AllowUserToAddRows = false; grid.AllowUserToDeleteRows = false; grid.AllowUserToResizeRows = false; grid.ReadOnly = true; grid.MultiSelect = true; grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect; grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill; grid.RowHeadersVisible = false;
        tabItems.Controls.Add(grid); tabItems.Controls.Add(filterPanel);
        tabItems.Controls.Add(actions);
        grpDisplay.Text = "Short URL Sidebar V2"; grpDisplay.Dock = DockStyle.Fill; grpDisplay.Padding = new Padding(10);
        displayLayout.Dock = DockStyle.Fill; displayLayout.AutoScroll = true; displayLayout.ColumnCount = 2; displayLayout.RowCount = 28;
        displayLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 70)); displayLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 30));
        for (var i = 0; i < 28; i++) displayLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 30));
        chkShow.Text = "Hiện thanh Short URL bên trái"; chkExpanded.Text = "Mặc định mở rộng"; chkLabels.Text = "Hiện tên khi mở rộng"; chkTooltips.Text = "Tooltip chi tiết"; chkHighlight.Text = "Highlight website đang mở";
        chkFavicons.Text = "Tự lấy favicon"; chkMiddle.Text = "Middle-click mở tab nền"; chkHotkeys.Text = "Alt+1…9 mở shortcut"; chkConfirmDelete.Text = "Hỏi trước khi xóa đơn"; chkAddButton.Text = "Hiện nút + ở dưới";
        chkGroups.Text = "Hiện nhãn nhóm / separator"; chkSearchBox.Text = "Hiện ô tìm kiếm khi mở rộng"; chkFavoritesFirst.Text = "Ưu tiên Favorite lên đầu"; chkUsage.Text = "Hiện số lượt mở cạnh tên"; chkStar.Text = "Hiện dấu ★ cho Favorite";
        chkTrack.Text = "Theo dõi số lượt / lần mở gần nhất"; chkExistingTab.Text = "Nếu URL đã mở thì chuyển sang tab đó"; chkAutoBackup.Text = "Tự backup trước khi thay đổi dữ liệu"; chkBatchDelete.Text = "Hỏi trước khi xóa hàng loạt"; chkRememberSearch.Text = "Nhớ từ khóa tìm kiếm sidebar";
        var y = 0;
        foreach (var checkbox in new[] { chkShow, chkExpanded, chkLabels, chkTooltips, chkHighlight, chkFavicons, chkMiddle, chkHotkeys, chkConfirmDelete, chkAddButton, chkGroups, chkSearchBox, chkFavoritesFirst, chkUsage, chkStar, chkTrack, chkExistingTab, chkAutoBackup, chkBatchDelete, chkRememberSearch }) { checkbox.AutoSize = true; checkbox.Anchor = AnchorStyles.Left; displayLayout.Controls.Add(checkbox, 0, y); displayLayout.SetColumnSpan(checkbox, 2); y++; }
        AddNumericRow(displayLayout, "Rộng compact:", numCompactWidth, y++, 44, 90); AddNumericRow(displayLayout, "Rộng mở rộng:", numExpandedWidth, y++, 130, 360); AddNumericRow(displayLayout, "Kích thước icon:", numIconSize, y++, 16, 48); AddNumericRow(displayLayout, "Chiều cao nút:", numButtonHeight, y++, 28, 70); AddNumericRow(displayLayout, "Số shortcut tối đa (0=∞):", numMaxVisible, y++, 0, 500); AddNumericRow(displayLayout, "Cache favicon (ngày):", numCacheDays, y++, 1, 180); AddNumericRow(displayLayout, "Số backup giữ lại:", numBackupLimit, y++, 5, 200);
        grpDisplay.Controls.Add(displayLayout); tabDisplay.Controls.Add(grpDisplay);
        backupActions.Dock = DockStyle.Top; backupActions.Height = 44; backupActions.Padding = new Padding(7); btnBackup.Text = "Tạo backup ngay"; btnBackup.AutoSize = true; btnRestore.Text = "Phục hồi backup đã chọn"; btnRestore.AutoSize = true; lblBackupCount.AutoSize = true; lblBackupCount.Padding = new Padding(12, 6, 0, 0);
        backupActions.Controls.Add(btnBackup); backupActions.Controls.Add(btnRestore); backupActions.Controls.Add(lblBackupCount);
        backups.Dock = DockStyle.Fill; backups.AllowUserToAddRows = false; backups.AllowUserToDeleteRows = false; backups.ReadOnly = true; backups.MultiSelect = false; backups.SelectionMode = DataGridViewSelectionMode.FullRowSelect; backups.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill; backups.RowHeadersVisible = false;
        tabBackup.Controls.Add(backups); tabBackup.Controls.Add(backupActions);
        bottom.Dock = DockStyle.Bottom; bottom.Height = 46; bottom.FlowDirection = FlowDirection.RightToLeft; bottom.Padding = new Padding(6);
        btnClose.Text = "Đóng"; btnClose.Width = 90; btnOpenFolder.Text = "Mở thư mục dữ liệu"; btnOpenFolder.AutoSize = true; btnClearIconCache.Text = "Xóa cache favicon"; btnClearIconCache.AutoSize = true;
        bottom.Controls.Add(btnClose); bottom.Controls.Add(btnOpenFolder); bottom.Controls.Add(btnClearIconCache);
        ClientSize = new Size(1180, 700); Controls.Add(tabs); Controls.Add(bottom); Font = new Font("Segoe UI", 9F); MinimizeBox = false; StartPosition = FormStartPosition.CenterParent; Text = "Cài đặt Short URL Sidebar V2";
        ResumeLayout(false);
    }

    /// <summary>
    /// Adds one labelled number box to the given row of the layout, with the label in column 0 and
    /// the box in column 1.
    /// </summary>
    private static void AddNumericRow(TableLayoutPanel p, string text, NumericUpDown n, int row, decimal min, decimal max)
    {
        var label = new Label { Text = text, AutoSize = true, Anchor = AnchorStyles.Left };
        // The range must be set here, before LoadSettings assigns Value.
        n.Minimum = min; n.Maximum = max; n.Width = 100; n.Anchor = AnchorStyles.Left;
        p.Controls.Add(label, 0, row); p.Controls.Add(n, 1, row);
    }
}
