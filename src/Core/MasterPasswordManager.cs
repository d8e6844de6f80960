using System.Security.Cryptography;

namespace BrowserPro.Core;

/// <summary>
/// The optional master password that guards the saved passwords. Only its salted PBKDF2 hash is
/// kept (AppSettings.MasterPasswordHash / MasterPasswordSalt). Once unlocked it stays open until
/// CheckAutoLock finds no activity for the configured minutes.
/// </summary>
public static class MasterPasswordManager
{
    private static bool _unlocked;
    private static DateTime _lastActivity = DateTime.Now;

    public static bool IsConfigured => !string.IsNullOrEmpty(SettingsManager.Current.MasterPasswordHash);

    /// <summary>
    /// With no master password the list is always open.
    /// </summary>
    public static bool IsUnlocked => !IsConfigured || _unlocked;

    public static void SetMasterPassword(string password)
    {
        var salt = new byte[16];
        using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(salt);
        SettingsManager.Current.MasterPasswordSalt = Convert.ToBase64String(salt);
        SettingsManager.Current.MasterPasswordHash = Hash(password, salt);
        SettingsManager.Save();
        _unlocked = true;
        NoteActivity();
    }

    public static bool TryUnlock(string password)
    {
        if (!IsConfigured) return true;
        try
        {
            var salt = Convert.FromBase64String(SettingsManager.Current.MasterPasswordSalt ?? "");
            _unlocked = Hash(password ?? "", salt) == SettingsManager.Current.MasterPasswordHash;
        }
        catch { _unlocked = false; }
        if (_unlocked) NoteActivity();
        return _unlocked;
    }

    public static void Lock() => _unlocked = false;

    public static void RemoveMasterPassword()
    {
        SettingsManager.Current.MasterPasswordHash = null;
        SettingsManager.Current.MasterPasswordSalt = null;
        SettingsManager.Save();
        _unlocked = false;
    }

    public static void NoteActivity() => _lastActivity = DateTime.Now;

    /// <summary>
    /// 0 minutes (or less) turns the automatic lock off.
    /// </summary>
    public static void CheckAutoLock(int minutes)
    {
        if (minutes > 0 && _unlocked && DateTime.Now - _lastActivity >= TimeSpan.FromMinutes(minutes)) Lock();
    }

    private static string Hash(string password, byte[] salt)
    {
        using var kdf = new Rfc2898DeriveBytes(password, salt, 100_000, HashAlgorithmName.SHA256);
        return Convert.ToBase64String(kdf.GetBytes(32));
    }
}
