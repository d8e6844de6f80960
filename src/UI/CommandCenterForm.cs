/*
 * Runs a keyboard-driven command palette. The constructor builds a fixed list of actions plus one
 * entry per open tab, and every change to the search box re-filters that list into the list box by
 * case-insensitive substring match on the caption. Enter runs the selected entry, or navigates the
 * current tab to the typed text when nothing matched. Escape closes the palette and Down moves
 * focus into the list. Running an entry closes the palette, so the tab entries are a snapshot
 * taken when the form was created.
 */
using System.Drawing;
using BrowserPro.Core;

namespace BrowserPro.UI;

public class CommandCenterForm : Form
{

    private readonly MainForm _owner;
    private TextBox txtSearch;
    private ListBox lstItems;
    private Label lblHint;

    /// <summary>
    /// Master list in build order; Filter never changes it, it only picks the subset to display.
    /// </summary>
    private readonly List<CommandItem> _all = new();

    public CommandCenterForm(MainForm owner)
    {
        _owner = owner;
        // Must run first because the controls are null until it creates them, and the handlers
        // below attach to them.
        InitializeComponent();
        BuildItems();
        txtSearch.TextChanged += (_, _) => Filter();
        txtSearch.KeyDown += SearchKeyDown;
        lstItems.DoubleClick += (_, _) => ExecuteSelected();
        lstItems.KeyDown += (_, e) => { if (e.KeyCode == Keys.Enter) { ExecuteSelected(); e.Handled = true; } };
        Shown += (_, _) => txtSearch.Focus();
        ThemeManager.ApplyToControl(this);
        // TextChanged has not fired yet, so this call fills the list with every entry and selects
        // the first.
        Filter();
    }

    private void BuildItems()
    {
        _all.Add(new CommandItem("➕ Tab mới", () => _owner.OpenNewTabFromCommandCenter()));
        _all.Add(new CommandItem("▦ Workspaces", () => new WorkspacesForm(_owner).Show(_owner)));
        _all.Add(new CommandItem("📝 Ghi chú website", () => _owner.OpenSiteNotes()));
        _all.Add(new CommandItem("🛡 Privacy Center", () => new PrivacyCenterForm().Show(_owner)));
        _all.Add(new CommandItem("☷ Vertical Tabs", () => _owner.ToggleVerticalTabs()));
        _all.Add(new CommandItem("🔎 Tìm kiếm tab", () => new TabSearchForm(_owner).Show(_owner)));
        _all.Add(new CommandItem("⚙ Điều khiển website", () => _owner.OpenSiteControlFromCommandCenter()));
        _all.Add(new CommandItem("⌕ Omnibox Pro / gợi ý URL", () => _owner.OpenOmniboxProSettings()));
        _all.Add(new CommandItem("🧠 Tab Intelligence V2", () => _owner.OpenTabIntelligenceSettings()));
        _all.Add(new CommandItem("⚡ Productivity Hub Pro", () => _owner.OpenProductivityHub()));
        _all.Add(new CommandItem("🗂 Session Center Pro", () => _owner.OpenSessionCenter()));
        _all.Add(new CommandItem("🔗 Short URL Sidebar Pro", () => _owner.OpenShortUrlSettings()));
        _all.Add(new CommandItem("🌐 Danh bạ Website Pro", () => _owner.OpenWebsiteDirectory()));
        _all.Add(new CommandItem("🧩 Extension Manager Pro", () => _owner.OpenExtensionManager()));
        _all.Add(new CommandItem("⭐ Bookmark", () => _owner.ToggleBookmarkFromCommandCenter()));
        _all.Add(new CommandItem("⬇ Downloads", () => new DownloadsForm(_owner).Show(_owner)));
        _all.Add(new CommandItem("🕘 History", () => new HistoryForm(_owner).Show(_owner)));
        _all.Add(new CommandItem("⚙ Settings", () => _owner.OpenSettingsFromCommandCenter()));
        foreach (var tab in _owner.GetOpenTabsInfo())
        {
            // The closure captures this URL string, so running the entry later navigates to the
            // address the tab had when the palette opened.
            string url = tab.Url;
            _all.Add(new CommandItem($"TAB  {tab.Title} — {url}", () => _owner.NavigateCurrentTabTo(url)));
        }
    }

    private void Filter()
    {
        string q = txtSearch.Text.Trim();
        // An empty or blank query binds _all itself; any other query produces a new list, e.g.
        // "tab" matches "☷ Vertical Tabs" and every "TAB ..." entry because case is ignored.
        var results = string.IsNullOrWhiteSpace(q)
            ? _all
            : _all.Where(x => x.Caption.Contains(q, StringComparison.OrdinalIgnoreCase)).ToList();
        // Clearing the binding first makes the list box rebind even when the new source is the
        // same _all instance as the last one.
        lstItems.DataSource = null;
        lstItems.DataSource = results;
        // Preselecting the top match lets Enter in the search box run it directly.
        if (lstItems.Items.Count > 0) lstItems.SelectedIndex = 0;
    }

    private void SearchKeyDown(object? s, KeyEventArgs e)
    {
        if (e.KeyCode == Keys.Enter)
        {
            // Filter selects the first entry whenever one exists, so the URL branch is reached
            // mainly when the query matched nothing.
            if (lstItems.SelectedItem != null)
                ExecuteSelected();
            else if (!string.IsNullOrWhiteSpace(txtSearch.Text))
            {
                _owner.NavigateCurrentTabTo(txtSearch.Text);
                Close();
            }
            e.Handled = true;
        }
        else if (e.KeyCode == Keys.Escape) Close();
        else if (e.KeyCode == Keys.Down && lstItems.Items.Count > 0)
        {
            lstItems.Focus();
            // Clamps an unselected index of -1 to the first row.
            lstItems.SelectedIndex = Math.Max(0, lstItems.SelectedIndex);
            e.Handled = true;
        }
    }

    private void ExecuteSelected()
    {
        // The pattern match skips a null selection, and Close runs only after the action so the
        // palette stays open if nothing was chosen.
        if (lstItems.SelectedItem is CommandItem item)
        {
            item.Run();
            Close();
        }
    }

    private System.ComponentModel.IContainer? components;

    protected override void Dispose(bool disposing)
    {
        if (disposing)
            components?.Dispose();
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        txtSearch = new TextBox();
        lstItems = new ListBox();
        lblHint = new Label();
        SuspendLayout();
        // 
        // txtSearch
        // 
        txtSearch.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        txtSearch.Font = new Font(Font.FontFamily, 12F);
        txtSearch.Location = new Point(12, 12);
        txtSearch.Size = new Size(556, 30);
        txtSearch.PlaceholderText = "Gõ lệnh, tên tab hoặc URL...";
        // 
        // lstItems
        // 
        lstItems.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        lstItems.Location = new Point(12, 50);
        lstItems.Size = new Size(556, 300);
        // 
        // lblHint
        // 
        lblHint.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        lblHint.Location = new Point(12, 360);
        lblHint.Size = new Size(556, 24);
        lblHint.Text = "Enter: mở/thực thi • Esc: đóng";
        // 
        // CommandCenterForm
        // 
        ClientSize = new Size(580, 392);
        Controls.AddRange(new Control[] { txtSearch, lstItems, lblHint });
        FormBorderStyle = FormBorderStyle.SizableToolWindow;
        MinimumSize = new Size(460, 300);
        StartPosition = FormStartPosition.CenterParent;
        Text = "BrowserPro Command Center";
        ResumeLayout(false);
        PerformLayout();

    }
    /// <summary>
    /// ToString returns the caption, which is what the list box displays and what Filter matches
    /// against.
    /// </summary>
    private sealed record CommandItem(string Caption, Action Run)
    {
        public override string ToString() => Caption;
    }
}
