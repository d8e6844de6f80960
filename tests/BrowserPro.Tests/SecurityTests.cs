/*
 * Exercises the password store and the master password against the real data files. Each test
 * checks that the secret text never appears in the file written, then reads it back only through
 * the manager's own decrypt or unlock calls. The first and last tests remove what they added.
 */
using BrowserPro.Core;

namespace BrowserPro.Tests;

public class SecurityTests
{
    [Fact]
    public void PasswordsAreStoredEncryptedAndFoundByHost()
    {
        PasswordManager.Save("https://www.login.example/signin", "an", "bí-mật-123");
        Assert.DoesNotContain("bí-mật-123", File.ReadAllText(AppPaths.PasswordsFile));
        var found = Assert.Single(PasswordManager.FindForSite("login.example"));
        Assert.Equal("bí-mật-123", PasswordManager.TryDecrypt(found));
        PasswordManager.Remove(found.Site, found.Username);
        Assert.Empty(PasswordManager.FindForSite("login.example"));
    }

    [Fact]
    public void PortableExportImportsWithItsPasswordAndRefusesAWrongOne()
    {
        PasswordManager.Save("portable.example", "binh", "mk-xuất");
        string file = Path.Combine(TestEnvironment.Root, "passwords.bpwx");
        PasswordManager.ExportPortable(file, "đúng");
        Assert.DoesNotContain("mk-xuất", File.ReadAllText(file));
        PasswordManager.Remove("portable.example", "binh");

        // A wrong export password gives -1 and imports nothing, while the right one returns a
        // count of at least one.
        Assert.Equal(-1, PasswordManager.ImportPortable(file, "sai"));
        Assert.Empty(PasswordManager.FindForSite("portable.example"));
        Assert.True(PasswordManager.ImportPortable(file, "đúng") >= 1);
        Assert.Equal("mk-xuất", PasswordManager.TryDecrypt(Assert.Single(PasswordManager.FindForSite("portable.example"))));
    }

    [Fact]
    public void MasterPasswordLocksUnlocksAndIsRemoved()
    {
        MasterPasswordManager.SetMasterPassword("chìa khóa");
        Assert.True(MasterPasswordManager.IsConfigured);
        Assert.DoesNotContain("chìa khóa", File.ReadAllText(AppPaths.SettingsFile));
        MasterPasswordManager.Lock();
        Assert.False(MasterPasswordManager.IsUnlocked);
        Assert.False(MasterPasswordManager.TryUnlock("sai"));
        Assert.True(MasterPasswordManager.TryUnlock("chìa khóa"));
        MasterPasswordManager.CheckAutoLock(0);
        Assert.True(MasterPasswordManager.IsUnlocked);
        MasterPasswordManager.RemoveMasterPassword();
        // Removing the master password leaves the store unlocked.
        Assert.True(MasterPasswordManager.IsUnlocked);
    }
}
