/*
 * A Windows Forms window for browsing and editing a website directory held by
 * WebsiteDirectoryRepository: a tree of groups and sub-groups on the left and a wrapping panel of
 * website cards on the right. Selecting a tree node sets _selectedGroupId and _selectedSubGroupId.
 * CurrentItems reads those two fields together with the search box and favorites checkbox, and
 * ReloadCards rebuilds every card from the result. Add, edit, delete and import actions write
 * through the repository and then rebuild the tree, the cards or both. Resize bursts are debounced
 * by a 100 ms timer before card widths are recomputed.
 */
using BrowserPro.Core;
using BrowserPro.Models;
using System.Data;

namespace BrowserPro.UI;

public class WebsiteDirectoryForm : Form
{
    /// <summary>
    /// Opening a card is handed to this form's OpenWebsiteDirectoryItem; this window never
    /// navigates by itself.
    /// </summary>
    private readonly MainForm _owner;
    /// <summary>
    /// Null means no group filter. It is also set, to the parent id, when a sub-group node is
    /// selected, so a sub selection always carries its group.
    /// </summary>
    private long? _selectedGroupId;
    /// <summary>
    /// Non-null only while a sub-group node is selected. CurrentItems gives it priority over
    /// _selectedGroupId.
    /// </summary>
    private long? _selectedSubGroupId;
    /// <summary>
    /// Created in the constructor after InitializeComponent, so it is non-null before any resize
    /// can call ScheduleCardLayout.
    /// </summary>
    private System.Windows.Forms.Timer _resizeTimer = null!;

    private System.ComponentModel.IContainer? components;
    private SplitContainer splitMain = null!;
    private Panel leftHeader = null!;
    private Panel contentHeader = null!;
    private Panel bottomBar = null!;
    private Label lblTitle = null!;
    private Label lblSubtitle = null!;
    private Label lblBreadcrumb = null!;
    private Label lblCount = null!;
    private TextBox txtSearch = null!;
    private CheckBox chkFavorites = null!;
    private TreeView treeCategories = null!;
    private FlowLayoutPanel cardsPanel = null!;
    private Button btnAddGroup = null!;
    private Button btnAddSubGroup = null!;
    private Button btnAddWebsite = null!;
    private Button btnEdit = null!;
    private Button btnDelete = null!;
    private Button btnRefresh = null!;
    private Button btnBackup = null!;
    private Button btnDatabase = null!;
    private ToolTip toolTip = null!;

    public WebsiteDirectoryForm(MainForm owner)
    {
        _owner = owner;
        InitializeComponent();
        // Runs after the controls exist but before any reload. The first data load is deferred to
        // Shown, because ReloadCards does nothing until the window handle exists.
        WebsiteDirectoryRepository.Initialize();

        // AfterSelect also fires when ReloadTree assigns SelectedNode in code, so every tree
        // rebuild also reloads the cards through SelectionChanged.
        treeCategories.AfterSelect += (_, _) => SelectionChanged();
        // Each keystroke triggers a full repository query and card rebuild; there is no debounce
        // here.
        txtSearch.TextChanged += (_, _) => ReloadCards();
        chkFavorites.CheckedChanged += (_, _) => ReloadCards();

        btnAddGroup.Click += (_, _) => AddGroup();
        btnAddSubGroup.Click += (_, _) => AddSubGroup();
        btnAddWebsite.Click += (_, _) => AddWebsite();
        btnEdit.Click += (_, _) => EditSelectedCategory();
        btnDelete.Click += (_, _) => DeleteSelectedCategory();
        btnRefresh.Click += (_, _) =>
        {
            // Rebuilding the tree already reloads the cards via AfterSelect, so the following
            // ReloadCards runs the query a second time.
            ReloadTree();
            ReloadCards();
        };
        btnBackup.Click += (_, _) => Backup();
        btnDatabase.Click += (_, _) => DatabaseMenu();
        cardsPanel.Resize += (_, _) => ScheduleCardLayout();
        // Interval 100 ms: ScheduleCardLayout restarts the countdown on every Resize, so widths
        // are recomputed only after 100 ms without a resize event.
        _resizeTimer = new System.Windows.Forms.Timer { Interval = 100 };
        // Stopping first makes the timer a one-shot: one layout pass per resize burst.
        _resizeTimer.Tick += (_, _) => { _resizeTimer.Stop(); ApplyResponsiveCardWidths(); };

        Shown += (_, _) =>
        {
            ReloadTree();
            ReloadCards();
        };
        // Applied last, so the theme reaches every control InitializeComponent created.
        ThemeManager.ApplyToControl(this);
    }

    private void ReloadTree()
    {
        // Captured before the rebuild because assigning SelectedNode below fires SelectionChanged,
        // which overwrites the selection fields. Only a sub-group selection is restored; a
        // previously selected group node is not reselected, and the view falls back to the "all"
        // node.
        var oldSub = _selectedSubGroupId;
        // BeginUpdate/EndUpdate suppress repainting while every node is cleared and re-added.
        treeCategories.BeginUpdate();
        treeCategories.Nodes.Clear();
        // The root node carries Kind "all" with Id 0, which SelectionChanged maps to no filter at
        // all.
        var all = new TreeNode("🏠 Tất cả website") { Tag = new NodeTag("all", 0, "Tất cả website") };
        treeCategories.Nodes.Add(all);
        foreach (var g in WebsiteDirectoryRepository.GetGroups(false))
        {
            var gn = new TreeNode("▣  " + g.Name) { Tag = new NodeTag("group", g.Id, g.Name) };
            treeCategories.Nodes.Add(gn);
            foreach (var s in WebsiteDirectoryRepository.GetSubGroups(g.Id, false))
            {
                // The sub-group tag stores its parent group id so SelectionChanged can set both
                // selection fields and build the breadcrumb without another lookup.
                var sn = new TreeNode("   ▸ " + s.Name) { Tag = new NodeTag("sub", s.Id, s.Name, g.Id) };
                gn.Nodes.Add(sn);
                if (oldSub == s.Id)
                    treeCategories.SelectedNode = sn;
            }
            gn.Expand();
        }

        // Used when nothing was restored, including when the old sub-group no longer exists after
        // a delete or import.
        if (treeCategories.SelectedNode == null)
            treeCategories.SelectedNode = all;
        treeCategories.EndUpdate();
    }

    private void SelectionChanged()
    {
        var tag = treeCategories.SelectedNode?.Tag as NodeTag;
        if (tag == null) return;
        // Mapping: "group" gives (group id, null), "sub" gives (parent id, sub id), and "all"
        // gives (null, null). Example: a sub node with Id 7 under group 3 yields _selectedGroupId
        // 3 and _selectedSubGroupId 7.
        _selectedGroupId = tag.Kind == "group" ? tag.Id : tag.Kind == "sub" ? tag.ParentId : null;
        _selectedSubGroupId = tag.Kind == "sub" ? tag.Id : null;
        lblBreadcrumb.Text = tag.Kind switch
        {
            "group" => "▣ " + tag.Name,
            "sub" => GetGroupName(tag.ParentId) + "  ›  " + tag.Name,
            _ => "Tất cả website"
        };
        ReloadCards();
    }

    /// <summary>
    /// Queries the repository on each call with argument true and falls back to the literal "Nhóm"
    /// when no group has that id.
    /// </summary>
    private string GetGroupName(long id) => WebsiteDirectoryRepository.GetGroups(true).FirstOrDefault(x => x.Id == id)?.Name ?? "Nhóm";

    private List<WebsiteDirectoryItem> CurrentItems()
    {
        // Filtering by a single sub-group is pushed into the repository query together with the
        // search text and favorites flag.
        if (_selectedSubGroupId != null)
            return WebsiteDirectoryRepository.GetItems(_selectedSubGroupId, txtSearch.Text, chkFavorites.Checked);

        if (_selectedGroupId != null)
        {
            // For a whole group, the item query is not scoped. All matching items are fetched and
            // then kept only if their SubGroupId belongs to this group. Example: sub-groups {4, 7}
            // keep only items with SubGroupId 4 or 7.
            var ids = WebsiteDirectoryRepository.GetSubGroups(_selectedGroupId.Value).Select(x => x.Id).ToHashSet();
            return WebsiteDirectoryRepository.GetItems(null, txtSearch.Text, chkFavorites.Checked)
                .Where(x => ids.Contains(x.SubGroupId)).ToList();
        }

        return WebsiteDirectoryRepository.GetItems(null, txtSearch.Text, chkFavorites.Checked);
    }

    private void ReloadCards()
    {
        // Guards against work before the handle exists, for example TextChanged or CheckedChanged
        // firing during construction.
        if (!IsHandleCreated) return;
        var items = CurrentItems();
        lblCount.Text = $"{items.Count:N0} website";
        cardsPanel.SuspendLayout();
        // The list copy is needed because disposing a child removes it from the Controls
        // collection being enumerated.
        foreach (var ctrl in cardsPanel.Controls.Cast<Control>().ToList()) ctrl.Dispose();
        cardsPanel.Controls.Clear();
        // The empty-state label is not a Panel tagged with an item, so ApplyResponsiveCardWidths
        // would ignore it; the early return skips that pass anyway.
        if (items.Count == 0)
        {
            cardsPanel.Controls.Add(new Label
            {
                Text = "Chưa có website trong mục này.\nBấm + Website để thêm địa chỉ mới.",
                AutoSize = true,
                Padding = new Padding(24),
                Font = new Font(Font.FontFamily, 11),
                ForeColor = Color.DimGray
            });
            cardsPanel.ResumeLayout();
            return;
        }

        foreach (var x in items)
            cardsPanel.Controls.Add(CreateCard(x));
        cardsPanel.ResumeLayout();
        // Run immediately rather than through the timer, so fresh 320-pixel cards take the current
        // column width at once.
        ApplyResponsiveCardWidths();
    }

    private Control CreateCard(WebsiteDirectoryItem x)
    {
        // Cards are built at a fixed 320 width, and child widths are derived from it. Tag holds
        // the item so ApplyResponsiveCardWidths can tell cards from other controls.
        var card = new Panel
        {
            Height = 145,
            Width = 320,
            Margin = new Padding(8),
            Padding = new Padding(12),
            BackColor = Color.White,
            BorderStyle = BorderStyle.FixedSingle,
            Tag = x
        };

        var icon = new PictureBox { Size = new Size(52, 52), Location = new Point(12, 14), SizeMode = PictureBoxSizeMode.Zoom };
        if (x.IconData != null)
        {
            // Icon bytes that cannot be decoded are ignored, and the card falls through to the
            // letter avatar below.
            try { icon.Image = Image.FromStream(new MemoryStream(x.IconData)); } catch { }
        }
        // Fallback avatar: the upper-cased first character of DisplayName, or "W" if it is blank,
        // centered by measuring the string. Example: "github" draws "G" on a 52×52 light tile.
        if (icon.Image == null)
        {
            var bmp = new Bitmap(52, 52);
            using var g = Graphics.FromImage(bmp);
            g.Clear(Color.FromArgb(235, 240, 248));
            using var f = new Font("Segoe UI Semibold", 20);
            using var b = new SolidBrush(Color.FromArgb(50, 90, 150));
            // Substring(0, 1) is reached only for non-blank names, so an empty name never gets
            // here.
            string letter = string.IsNullOrWhiteSpace(x.DisplayName) ? "W" : x.DisplayName.Substring(0, 1).ToUpperInvariant();
            var sz = g.MeasureString(letter, f);
            g.DrawString(letter, f, b, (52 - sz.Width) / 2, (52 - sz.Height) / 2);
            // The graphics objects are disposed when this block ends; the bitmap is not, because
            // the PictureBox keeps showing it.
            icon.Image = bmp;
        }

        // At width 320 the star sits at X 282. The Top|Right anchor keeps it near the right edge
        // when the card is later resized.
        var fav = new Label
        {
            Text = x.IsFavorite ? "★" : "☆",
            AutoSize = true,
            Font = new Font("Segoe UI Symbol", 14),
            ForeColor = x.IsFavorite ? Color.DarkOrange : Color.Gray,
            Cursor = Cursors.Hand,
            Anchor = AnchorStyles.Top | AnchorStyles.Right,
            Location = new Point(card.Width - 38, 8)
        };
        fav.Click += (_, _) =>
        {
            // The new state is the negation of the flag captured when the card was built. The full
            // reload then re-reads items, so the stale x is dropped.
            WebsiteDirectoryRepository.ToggleFavorite(x.Id, !x.IsFavorite);
            ReloadCards();
        };

        // Initial widths from card width 320: name 195, domain 225, description 292.
        // ApplyResponsiveCardWidths later recomputes them from each label's position.
        var name = new Label
        {
            Text = x.DisplayName,
            AutoEllipsis = true,
            Font = new Font("Segoe UI Semibold", 11.5f),
            Location = new Point(76, 12),
            Width = card.Width - 125,
            Height = 24
        };
        var domain = new Label
        {
            Text = GetDomain(x.Url),
            AutoEllipsis = true,
            ForeColor = Color.RoyalBlue,
            Location = new Point(76, 39),
            Width = card.Width - 95,
            Height = 20
        };
        var desc = new Label
        {
            Text = string.IsNullOrWhiteSpace(x.Description) ? x.Url : x.Description,
            AutoEllipsis = true,
            ForeColor = Color.DimGray,
            Location = new Point(14, 74),
            Width = card.Width - 28,
            Height = 34
        };

        var btnOpen = new Button { Text = OpenModeCaption(x.OpenMode), Height = 29, Width = 126, Location = new Point(14, 109), FlatStyle = FlatStyle.System };
        var btnEdit = new Button { Text = "✎", Height = 29, Width = 38, Location = new Point(148, 109) };
        // Shows nothing when OpenCount is 0. Its X of 196 also puts it under the X ≥ 70 width rule
        // in ApplyResponsiveCardWidths.
        var openLabel = new Label
        {
            Text = x.OpenCount > 0 ? $"{x.OpenCount:N0} lượt" : "",
            AutoSize = true,
            ForeColor = Color.Gray,
            Location = new Point(196, 116)
        };

        btnOpen.Click += (_, _) => OpenItem(x);
        btnEdit.Click += (_, _) => EditItem(x);
        // Double-clicking the card background, the name or the domain opens the item; the icon and
        // description do not react.
        card.DoubleClick += (_, _) => OpenItem(x);
        name.DoubleClick += (_, _) => OpenItem(x);
        domain.DoubleClick += (_, _) => OpenItem(x);

        var menu = new ContextMenuStrip();
        menu.Items.Add("Mở", null, (_, _) => OpenItem(x));
        menu.Items.Add("Sửa", null, (_, _) => EditItem(x));
        // Clipboard failures, for example when another process holds it, are swallowed.
        menu.Items.Add("Sao chép URL", null, (_, _) => { try { Clipboard.SetText(x.Url); } catch { } });
        // The caption is fixed when the card is built; the reload afterwards rebuilds the menu
        // with the opposite caption.
        menu.Items.Add(x.IsFavorite ? "Bỏ yêu thích" : "Yêu thích", null, (_, _) => { WebsiteDirectoryRepository.ToggleFavorite(x.Id, !x.IsFavorite); ReloadCards(); });
        menu.Items.Add(new ToolStripSeparator());
        menu.Items.Add("Xóa website", null, (_, _) => DeleteItem(x));
        card.ContextMenuStrip = menu;

        card.Controls.AddRange(new Control[] { icon, fav, name, domain, desc, btnOpen, btnEdit, openLabel });
        return card;
    }

    private static string GetDomain(string u) { try { return new Uri(u).Host.Replace("www.", ""); } catch { return u; } }
    /// <summary>
    /// The default arm covers every mode not listed, so it gets the new-tab caption.
    /// </summary>
    private static string OpenModeCaption(WebsiteOpenMode m) => m switch
    {
        WebsiteOpenMode.NewBrowserWindow => "Mở cửa sổ mới",
        WebsiteOpenMode.ExternalBrowser => "Trình duyệt khác",
        WebsiteOpenMode.PrivacyWindow => "Mở Ẩn danh",
        _ => "Mở tab mới"
    };

    private void ScheduleCardLayout()
    {
        _resizeTimer.Stop();
        _resizeTimer.Start();
    }

    private void ApplyResponsiveCardWidths()
    {
        // Selecting only Panels tagged with an item skips the empty-state label.
        var cards = cardsPanel.Controls.OfType<Panel>().Where(x => x.Tag is WebsiteDirectoryItem).ToList();
        if (cards.Count == 0) return;
        // Example: a client width of 1000 minus 28 padding minus 30 gives usable 942, so 2 columns
        // of 942/2 − 18 = 453. Very narrow panels are clamped to 260.
        int usable = Math.Max(260, cardsPanel.ClientSize.Width - cardsPanel.Padding.Horizontal - 30);
        int columns = usable >= 960 ? 3 : usable >= 620 ? 2 : 1;
        // The 18 subtracted per column covers the 8-pixel margin on each side of a card (16) with
        // 2 pixels to spare.
        int width = Math.Max(260, usable / columns - 18);
        foreach (var card in cards)
        {
            card.Width = width;
            foreach (Control child in card.Controls)
            {
                // Matches the name and domain labels (X 76) and the count label (X 196). Example
                // for width 453: 453 − 76 − 18 = 359, never below 90.
                if (child is Label label && label.Location.X >= 70) label.Width = Math.Max(90, width - label.Location.X - 18);
                // The description is recognised by its Y of 74 and spans the card minus 28.
                if (child is Label desc && desc.Location.Y == 74) desc.Width = width - 28;
            }
        }
    }

    private void AddGroup()
    {
        using var frm = new WebsiteCategoryEditForm("Thêm nhóm");
        if (frm.ShowDialog(this) != DialogResult.OK) return;
        // Only the tree is reloaded here; a restored sub-group selection still refreshes the cards
        // through AfterSelect.
        WebsiteDirectoryRepository.SaveGroup(new WebsiteDirectoryGroup { Name = frm.CategoryName, Description = frm.Description, SortOrder = frm.SortOrder, IconData = frm.IconData, IsEnabled = frm.IsEnabled });
        ReloadTree();
    }

    private void AddSubGroup()
    {
        long? parent = _selectedGroupId;
        // Reads the selected node directly when _selectedGroupId is null. When a sub-group is
        // selected, _selectedGroupId already holds its parent, so the new sub-group goes into that
        // group.
        if (parent == null && treeCategories.SelectedNode?.Tag is NodeTag t && t.Kind == "group") parent = t.Id;
        if (parent == null)
        {
            MessageBox.Show(this, "Hãy chọn một Nhóm trước khi thêm Sub nhóm.");
            return;
        }
        using var frm = new WebsiteCategoryEditForm("Thêm Sub nhóm");
        if (frm.ShowDialog(this) != DialogResult.OK) return;
        WebsiteDirectoryRepository.SaveSubGroup(new WebsiteDirectorySubGroup { GroupId = parent.Value, Name = frm.CategoryName, Description = frm.Description, SortOrder = frm.SortOrder, IconData = frm.IconData, IsEnabled = frm.IsEnabled });
        ReloadTree();
    }

    private void AddWebsite()
    {
        // Target sub-group priority: the selected sub-group, then the first sub-group of the
        // selected group, then the first sub-group of the first group that has one.
        long? sub = _selectedSubGroupId;
        if (sub == null && _selectedGroupId != null)
            sub = WebsiteDirectoryRepository.GetSubGroups(_selectedGroupId.Value).FirstOrDefault()?.Id;

        if (sub == null)
        {
            var firstAvailableSub = WebsiteDirectoryRepository.GetGroups(false)
                .SelectMany(g => WebsiteDirectoryRepository.GetSubGroups(g.Id, false))
                .FirstOrDefault();
            if (firstAvailableSub == null)
            {
                MessageBox.Show(this,
                    "Danh bạ chưa có Sub nhóm để chứa Website.\n\nHãy tạo Nhóm → Sub nhóm trước, sau đó bấm '+ Website'.",
                    "Thêm Website", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            sub = firstAvailableSub.Id;
        }

        // Nothing is written to the repository here; the tree and cards are refreshed only when
        // the dialog returns OK.
        using var frm = new WebsiteItemEditForm(new WebsiteDirectoryItem(), sub);
        if (frm.ShowDialog(this) == DialogResult.OK)
        {
            ReloadTree();
            ReloadCards();
        }
    }

    private void EditSelectedCategory()
    {
        var tag = treeCategories.SelectedNode?.Tag as NodeTag;
        if (tag == null || tag.Kind == "all") return;
        if (tag.Kind == "group")
        {
            // First throws if the id is absent from GetGroups(true), for example after another
            // change removed it.
            var g = WebsiteDirectoryRepository.GetGroups(true).First(z => z.Id == tag.Id);
            using var frm = new WebsiteCategoryEditForm("Sửa nhóm", g.Name, g.Description, g.SortOrder, g.IconData, g.IsEnabled);
            if (frm.ShowDialog(this) == DialogResult.OK)
            {
                g.Name = frm.CategoryName; g.Description = frm.Description; g.SortOrder = frm.SortOrder; g.IconData = frm.IconData; g.IsEnabled = frm.IsEnabled;
                WebsiteDirectoryRepository.SaveGroup(g);
                ReloadTree();
            }
        }
        else
        {
            // The sub-group is looked up within its parent, using the ParentId stored in the node
            // tag.
            var s = WebsiteDirectoryRepository.GetSubGroups(tag.ParentId, true).First(z => z.Id == tag.Id);
            using var frm = new WebsiteCategoryEditForm("Sửa Sub nhóm", s.Name, s.Description, s.SortOrder, s.IconData, s.IsEnabled);
            if (frm.ShowDialog(this) == DialogResult.OK)
            {
                s.Name = frm.CategoryName; s.Description = frm.Description; s.SortOrder = frm.SortOrder; s.IconData = frm.IconData; s.IsEnabled = frm.IsEnabled;
                WebsiteDirectoryRepository.SaveSubGroup(s);
                ReloadTree();
            }
        }
    }

    private void DeleteSelectedCategory()
    {
        var tag = treeCategories.SelectedNode?.Tag as NodeTag;
        if (tag == null || tag.Kind == "all") return;
        if (MessageBox.Show(this, "Xóa '" + tag.Name + "'? Các mục con cũng sẽ bị xóa.", "Danh bạ Website", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) return;
        if (tag.Kind == "group") WebsiteDirectoryRepository.DeleteGroup(tag.Id); else WebsiteDirectoryRepository.DeleteSubGroup(tag.Id);
        // Cleared before ReloadTree, which restores selection from _selectedSubGroupId, so a
        // deleted sub-group is not looked for and the view drops to "all".
        _selectedGroupId = _selectedSubGroupId = null;
        ReloadTree();
        ReloadCards();
    }

    private void EditItem(WebsiteDirectoryItem x)
    {
        // The item's own SubGroupId is passed as the target, so an edit starts in its current
        // sub-group.
        using var frm = new WebsiteItemEditForm(x, x.SubGroupId);
        if (frm.ShowDialog(this) == DialogResult.OK) ReloadCards();
    }

    private void DeleteItem(WebsiteDirectoryItem x)
    {
        if (MessageBox.Show(this, "Xóa website '" + x.DisplayName + "'?", "Danh bạ Website", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) return;
        WebsiteDirectoryRepository.DeleteItem(x.Id);
        ReloadCards();
    }

    private void OpenItem(WebsiteDirectoryItem x)
    {
        try
        {
            // OpenRecord is only called after the owner opens the item without throwing; an
            // exception from either call ends in the error box.
            _owner.OpenWebsiteDirectoryItem(x);
            WebsiteDirectoryRepository.RecordOpen(x.Id);
            // Only the in-memory item is incremented; the count label on the card updates at the
            // next ReloadCards.
            x.OpenCount++;
            lblCount.Text = lblCount.Text;
        }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "Không mở được website", MessageBoxButtons.OK, MessageBoxIcon.Error); }
    }

    private void Backup()
    {
        try
        {
            // The path returned by CreateBackup is shown to the user.
            var p = WebsiteDirectoryRepository.CreateBackup();
            MessageBox.Show(this, "Đã backup:\n" + p, "Danh bạ Website");
        }
        catch (Exception ex) { MessageBox.Show(this, ex.Message); }
    }

    private void DatabaseMenu()
    {
        // A new menu is built on each click and shown directly below the database button.
        var menu = new ContextMenuStrip();
        menu.Items.Add("Export file DB...", null, (_, _) => ExportDb());
        menu.Items.Add("Import / Restore file DB...", null, (_, _) => ImportDb());
        // Failures to start Explorer are ignored.
        menu.Items.Add("Mở thư mục dữ liệu", null, (_, _) => { try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("explorer.exe", AppPaths.RootFolder) { UseShellExecute = true }); } catch { } });
        menu.Items.Add("Mở thư mục Backup", null, (_, _) => { try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("explorer.exe", AppPaths.WebsiteDirectoryBackupRoot) { UseShellExecute = true }); } catch { } });
        menu.Show(btnDatabase, new Point(0, btnDatabase.Height));
    }

    private void ExportDb()
    {
        using var dlg = new SaveFileDialog { Filter = "BrowserPro Website DB|*.db", FileName = "website-directory.db" };
        if (dlg.ShowDialog(this) != DialogResult.OK) return;
        WebsiteDirectoryRepository.ExportDatabase(dlg.FileName);
    }

    private void ImportDb()
    {
        using var dlg = new OpenFileDialog { Filter = "BrowserPro Website DB|*.db|All files|*.*" };
        if (dlg.ShowDialog(this) != DialogResult.OK) return;
        if (MessageBox.Show(this, "Nhập DB sẽ thay danh bạ hiện tại. BrowserPro sẽ backup trước khi thay. Tiếp tục?", "Import DB", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) return;
        // The selection is cleared before reloading because ids from the replaced database may not
        // match the old ones.
        try { WebsiteDirectoryRepository.ImportDatabase(dlg.FileName); _selectedGroupId = _selectedSubGroupId = null; ReloadTree(); ReloadCards(); }
        catch (Exception ex) { MessageBox.Show(this, ex.Message); }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
            components?.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// Shared factory for the fixed-height system-style buttons; w defaults to 90.
    /// </summary>
    private Button B(string t, int w = 90) => new() { Text = t, Width = w, Height = 32, FlatStyle = FlatStyle.System };

    private void InitializeComponent()
    {
        Text = "Danh bạ Website Pro";
        StartPosition = FormStartPosition.CenterParent;
        MinimumSize = new Size(780, 560);
        Size = new Size(1180, 760);
        Font = new Font("Segoe UI", 10);
        KeyPreview = true;
        toolTip = new ToolTip();

        var header = new Panel { Dock = DockStyle.Top, Width = ClientSize.Width, Height = 94, Padding = new Padding(18, 12, 18, 8) };
        lblTitle = new Label { Text = "🌐 Danh bạ Website", Font = new Font("Segoe UI Semibold", 18), AutoSize = true, Location = new Point(18, 10) };
        lblSubtitle = new Label { Text = "Nhóm  →  Sub nhóm  →  Website • dữ liệu SQLite một file", ForeColor = Color.DimGray, AutoSize = true, Location = new Point(20, 52) };
        txtSearch = new TextBox { PlaceholderText = "Tìm website, URL, mô tả hoặc tags...", Anchor = AnchorStyles.Top | AnchorStyles.Right, Width = 360, Location = new Point(790, 22) };
        chkFavorites = new CheckBox { Text = "★ Yêu thích", AutoSize = true, Anchor = AnchorStyles.Top | AnchorStyles.Right, Location = new Point(1020, 58) };
        header.Controls.AddRange(new Control[] { lblTitle, lblSubtitle, txtSearch, chkFavorites });

        splitMain = new SplitContainer();
        ((System.ComponentModel.ISupportInitialize)splitMain).BeginInit();
        splitMain.SuspendLayout();
        splitMain.Dock = DockStyle.Fill;
        splitMain.Orientation = Orientation.Vertical;
        splitMain.FixedPanel = FixedPanel.Panel1;
        splitMain.Size = new Size(1180, 614);
        splitMain.Panel1MinSize = 150;
        splitMain.Panel2MinSize = 260;
        splitMain.SplitterDistance = 250;

        leftHeader = new Panel { Dock = DockStyle.Top, Height = 128, Padding = new Padding(10) };
        var leftButtons = new FlowLayoutPanel { Dock = DockStyle.Fill, WrapContents = true, AutoScroll = false };
        btnAddGroup = B("+ Nhóm", 74);
        btnAddSubGroup = B("+ Sub nhóm", 96);
        btnAddWebsite = B("+ Website", 104);
        btnAddWebsite.Font = new Font("Segoe UI Semibold", 9.5f, FontStyle.Bold);
        btnEdit = B("Sửa", 58);
        btnDelete = B("Xóa", 58);
        leftButtons.Controls.AddRange(new Control[] { btnAddGroup, btnAddSubGroup, btnAddWebsite, btnEdit, btnDelete });
        leftHeader.Controls.Add(leftButtons);

        treeCategories = new TreeView { Dock = DockStyle.Fill, HideSelection = false, FullRowSelect = true, BorderStyle = BorderStyle.None, ShowLines = true, ShowPlusMinus = true };
        splitMain.Panel1.Controls.Add(treeCategories);
        splitMain.Panel1.Controls.Add(leftHeader);

        contentHeader = new Panel { Dock = DockStyle.Top, Height = 68, Padding = new Padding(16, 10, 16, 8) };
        lblBreadcrumb = new Label { Text = "Tất cả website", Font = new Font("Segoe UI Semibold", 14), AutoSize = true, Location = new Point(16, 10) };
        lblCount = new Label { Text = "0 website", ForeColor = Color.DimGray, AutoSize = true, Location = new Point(18, 41) };
        var btnAddWebsiteHeader = B("+ Website", 126);
        btnAddWebsiteHeader.Name = "btnAddWebsiteHeader";
        btnAddWebsiteHeader.Dock = DockStyle.Right;
        btnAddWebsiteHeader.Margin = new Padding(8);
        btnAddWebsiteHeader.Font = new Font("Segoe UI Semibold", 9.5f, FontStyle.Bold);
        btnAddWebsiteHeader.Click += (_, _) => AddWebsite();
        contentHeader.Controls.AddRange(new Control[] { lblBreadcrumb, lblCount, btnAddWebsiteHeader });

        cardsPanel = new FlowLayoutPanel
        {
            Dock = DockStyle.Fill,
            AutoScroll = true,
            WrapContents = true,
            FlowDirection = FlowDirection.LeftToRight,
            Padding = new Padding(14),
            BackColor = Color.FromArgb(246, 247, 249)
        };
        splitMain.Panel2.Controls.Add(cardsPanel);
        splitMain.Panel2.Controls.Add(contentHeader);

        bottomBar = new Panel { Dock = DockStyle.Bottom, Height = 52, Padding = new Padding(12, 9, 12, 9) };
        var bottomButtons = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft, WrapContents = false };
        btnRefresh = B("Làm mới", 84);
        btnBackup = B("Sao lưu", 92);
        btnDatabase = B("Cơ sở dữ liệu ▾", 150);
        bottomButtons.Controls.AddRange(new Control[] { btnRefresh, btnBackup, btnDatabase });
        bottomBar.Controls.Add(bottomButtons);

        Controls.Add(splitMain);
        Controls.Add(bottomBar);
        Controls.Add(header);
        splitMain.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)splitMain).EndInit();
    }

    /// <summary>
    /// Kind is "all", "group" or "sub". ParentId is set only for "sub" nodes and stays 0 otherwise.
    /// </summary>
    private sealed record NodeTag(string Kind, long Id, string Name, long ParentId = 0);
}
