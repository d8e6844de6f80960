namespace BrowserPro.Models;

/// <summary>
/// A saved login; the password is only ever kept encrypted (Base64 of the protected bytes).
/// </summary>
public class SavedPassword
{
    public string Site { get; set; } = "";
    public string Username { get; set; } = "";
    public string EncryptedPassword { get; set; } = "";
    public DateTime CreatedAt { get; set; } = DateTime.Now;
    public DateTime UpdatedAt { get; set; } = DateTime.Now;
}
