namespace BrowserPro.Models;

/// <summary>
/// A top-level group of the website directory (table Groups).
/// </summary>
public class WebsiteDirectoryGroup
{
    public long Id { get; set; }
    public string Name { get; set; } = "";
    public string Description { get; set; } = "";
    public int SortOrder { get; set; }
    public byte[]? IconData { get; set; }
    public bool IsEnabled { get; set; } = true;
    public override string ToString() => Name;
}

/// <summary>
/// A sub-group inside one group (table SubGroups).
/// </summary>
public class WebsiteDirectorySubGroup
{
    public long Id { get; set; }
    public long GroupId { get; set; }
    public string Name { get; set; } = "";
    public string Description { get; set; } = "";
    public int SortOrder { get; set; }
    public byte[]? IconData { get; set; }
    public bool IsEnabled { get; set; } = true;
    public override string ToString() => Name;
}
