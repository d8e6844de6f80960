namespace BrowserPro.UI;

/// <summary>
/// Asks for the name of a sample extension that ExtensionManager then creates and installs.
/// </summary>
public class ExtensionCreateSampleForm : InputDialog
{
    public ExtensionCreateSampleForm() : base("Tạo extension mẫu", "Tên extension:", "My BrowserPro Extension") { }

    public string ExtensionName => Value.Trim();
}
