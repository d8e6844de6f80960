/*
 * Manages saved workspaces, each a named list of tab titles and URLs. The list box is bound to
 * _items, which LoadItems refills from WorkspaceManager.Load. Every change edits _items, saves the
 * whole list through WorkspaceManager.Save and then reloads, so the box shows the reloaded list.
 * Saving captures the owner's open tabs, and opening hands the selected entry back to the owner.
 */
using BrowserPro.Core;
using BrowserPro.Models;

namespace BrowserPro.UI;

public class WorkspacesForm : Form
{
    private List<WorkspaceEntry> _items = new();
    private readonly MainForm _owner;
    private System.ComponentModel.IContainer? components = null;
    private System.Windows.Forms.ListBox lstWorkspaces = null!;
    private System.Windows.Forms.Button btnSaveCurrent = null!;
    private System.Windows.Forms.Button btnOpen = null!;
    private System.Windows.Forms.Button btnRename = null!;
    private System.Windows.Forms.Button btnDelete = null!;
    private System.Windows.Forms.Button btnClose = null!;
    private System.Windows.Forms.Label lblTitle = null!;

    public WorkspacesForm(MainForm owner)
    {
        _owner = owner;
        InitializeComponent();
        btnSaveCurrent.Click += SaveCurrent;
        btnOpen.Click += OpenSelected;
        btnRename.Click += RenameSelected;
        btnDelete.Click += DeleteSelected;
        btnClose.Click += (_, _) => Close();
        lstWorkspaces.DoubleClick += (_, _) => OpenSelected(null, EventArgs.Empty);
        LoadItems();
        ThemeManager.ApplyToControl(this);
    }

    private void LoadItems()
    {
        _items = WorkspaceManager.Load();
        // Clearing DataSource first makes the ListBox rebind even if Load hands back the same list
        // instance.
        lstWorkspaces.DataSource = null;
        lstWorkspaces.DataSource = _items;
    }

    private void SaveCurrent(object? s, EventArgs e)
    {
        // Suggests "Workspace N" with N one past the current count, such as Workspace 4 when three
        // exist. A cancelled dialog returns null, which becomes an empty name and aborts the save.
        var name = InputDialog.Show(this, "Lưu Workspace", "Tên workspace:", $"Workspace {_items.Count + 1}") ?? "";
        if (string.IsNullOrWhiteSpace(name)) return;
        // Tabs with a blank URL are skipped, so a workspace can still be saved with zero tabs.
        var entry = new WorkspaceEntry { Name = name.Trim(), Tabs = _owner.GetOpenTabsInfo()
            .Where(x => !string.IsNullOrWhiteSpace(x.Url))
            .Select(x => new WorkspaceTabEntry { Title = x.Title, Url = x.Url })
            .ToList() };
        // A new entry goes to the top of the list before the whole list is written.
        _items.Insert(0, entry);
        WorkspaceManager.Save(_items);
        LoadItems();
    }

    private void OpenSelected(object? s, EventArgs e)
    {
        if (lstWorkspaces.SelectedItem is WorkspaceEntry entry) _owner.OpenWorkspace(entry);
    }

    private void RenameSelected(object? s, EventArgs e)
    {
        if (lstWorkspaces.SelectedItem is not WorkspaceEntry entry) return;
        var name = InputDialog.Show(this, "Đổi tên Workspace", "Tên mới:", entry.Name) ?? "";
        if (string.IsNullOrWhiteSpace(name)) return;
        entry.Name = name.Trim();
        entry.UpdatedAt = DateTime.Now;
        WorkspaceManager.Save(_items);
        LoadItems();
    }

    private void DeleteSelected(object? s, EventArgs e)
    {
        if (lstWorkspaces.SelectedItem is not WorkspaceEntry entry) return;
        // Only an explicit Yes deletes the workspace; any other answer leaves the list untouched.
        if (MessageBox.Show($"Xóa workspace '{entry.Name}'?", "BrowserPro", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
        _items.Remove(entry);
        WorkspaceManager.Save(_items);
        LoadItems();
    }

    protected override void Dispose(bool disposing) { if (disposing) components?.Dispose(); base.Dispose(disposing); }

    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        SuspendLayout();
        lblTitle = new Label{AutoSize=true,Font=new Font(Font,FontStyle.Bold),Location=new Point(14,14),Text="Workspaces — bộ tab theo công việc"};
        lstWorkspaces = new ListBox{Anchor=AnchorStyles.Top|AnchorStyles.Left|AnchorStyles.Right|AnchorStyles.Bottom,Location=new Point(14,42),Size=new Size(510,270)};
        btnSaveCurrent=new Button{Anchor=AnchorStyles.Left|AnchorStyles.Bottom,Location=new Point(14,326),Size=new Size(130,32),Text="Lưu hiện tại"};
        btnOpen=new Button{Anchor=AnchorStyles.Left|AnchorStyles.Bottom,Location=new Point(150,326),Size=new Size(90,32),Text="Mở"};
        btnRename=new Button{Anchor=AnchorStyles.Left|AnchorStyles.Bottom,Location=new Point(246,326),Size=new Size(90,32),Text="Đổi tên"};
        btnDelete=new Button{Anchor=AnchorStyles.Left|AnchorStyles.Bottom,Location=new Point(342,326),Size=new Size(90,32),Text="Xóa"};
        btnClose=new Button{Anchor=AnchorStyles.Right|AnchorStyles.Bottom,Location=new Point(434,326),Size=new Size(90,32),Text="Đóng"};
        ClientSize=new Size(540,374); Controls.AddRange(new Control[]{lblTitle,lstWorkspaces,btnSaveCurrent,btnOpen,btnRename,btnDelete,btnClose});
        FormBorderStyle=FormBorderStyle.SizableToolWindow; MinimumSize=new Size(480,300); StartPosition=FormStartPosition.CenterParent; Text="BrowserPro Workspaces";
        ResumeLayout(false);
        PerformLayout();
    }
}
