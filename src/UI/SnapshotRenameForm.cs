namespace BrowserPro.UI;

/// <summary>
/// Renames a source snapshot of the Developer Workspace.
/// </summary>
public class SnapshotRenameForm : InputDialog
{
    public SnapshotRenameForm(string currentName) : base("Đổi tên snapshot", "Tên mới:", currentName) { }

    public string SnapshotName => Value.Trim();
}
