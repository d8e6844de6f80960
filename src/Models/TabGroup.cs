namespace BrowserPro.Models;

/// <summary>
/// A named, coloured group of tabs; tabs refer to it by Id.
/// </summary>
public class TabGroup
{
    public string Id { get; set; } = Guid.NewGuid().ToString("N");
    public string Name { get; set; } = "";
    public int ColorArgb { get; set; } = unchecked((int)0xFF1E88E5);
}
