/*
 * Keeps saved logins in an in-memory list, and every change rewrites the whole file. Save and
 * Remove match a login on trimmed site and user name, while FindForSite compares only the host.
 * Export decrypts each login, encrypts the list as JSON with AES under a key derived from the
 * chosen password, and signs the salt-free IV and ciphertext with HMAC-SHA256. Import derives the
 * same two keys, checks the MAC before decrypting, and passes each login through Save.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using BrowserPro.Models;

namespace BrowserPro.Core;

/// <summary>
/// Saved logins in AppPaths.PasswordsFile. Each password is encrypted with the user's data
/// protection key (DPAPI, CurrentUser), so the file holds no plain text and decrypts only for this
/// user on this machine. The portable export is encrypted with a password the user chooses.
/// </summary>
public static class PasswordManager
{
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };
    /// <summary>
    /// Loaded on first use of the class; a missing or unreadable file gives an empty list.
    /// </summary>
    private static List<SavedPassword> _entries = Load();

    /// <summary>
    /// Returns a copy of the list, so callers can iterate while entries change; the items
    /// themselves are shared.
    /// </summary>
    public static IReadOnlyList<SavedPassword> Entries => _entries.ToList();

    public static void ReloadFromDisk() => _entries = Load();

    /// <summary>
    /// A login with the same site and user name is replaced, keeping its creation date.
    /// </summary>
    public static void Save(string site, string username, string password)
    {
        // Looked up before the removal below so that its CreatedAt can be carried over.
        var existing = Find(site, username);
        // Site and user name are stored trimmed, and SameLogin trims its arguments, so " a.com "
        // matches "a.com".
        var entry = new SavedPassword { Site = site.Trim(), Username = username.Trim(), EncryptedPassword = Protect(password), CreatedAt = existing?.CreatedAt ?? DateTime.Now };
        _entries.RemoveAll(e => SameLogin(e, site, username));
        _entries.Add(entry);
        Persist();
    }

    public static void Remove(string site, string username)
    {
        // Writes the file only when something was actually removed.
        if (_entries.RemoveAll(e => SameLogin(e, site, username)) > 0) Persist();
    }

    /// <summary>
    /// Logins whose site (a host or an address) has the given host, "www." aside.
    /// </summary>
    public static List<SavedPassword> FindForSite(string host)
    {
        string wanted = HostOf(host);
        return _entries.Where(e => HostOf(e.Site) == wanted).ToList();
    }

    public static string? TryDecrypt(SavedPassword item)
    {
        // Returns null when the data is not Base64 or DPAPI cannot decrypt it, for example under
        // another user.
        try { return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(item.EncryptedPassword), null, DataProtectionScope.CurrentUser)); }
        catch { return null; }
    }

    public static void ExportPortable(string file, string password)
    {
        // Logins that cannot be decrypted or have an empty password are left out of the export.
        var plain = _entries.Select(e => new PortableLogin { Site = e.Site, Username = e.Username, Password = TryDecrypt(e) ?? "", CreatedAt = e.CreatedAt })
            .Where(x => x.Password.Length > 0).ToList();
        // A new salt and IV for each export, so the same password yields different keys and
        // ciphertext each time.
        byte[] salt = RandomBytes(16), iv = RandomBytes(16);
        var (encKey, macKey) = DeriveKeys(password, salt);
        using var aes = Aes.Create();
        aes.Key = encKey; aes.IV = iv;
        byte[] json = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(plain));
        // Aes.Create defaults to CBC with PKCS7 padding, and ImportPortable relies on the same
        // defaults.
        byte[] data = aes.CreateEncryptor().TransformFinalBlock(json, 0, json.Length);
        // Format and Version are written with their defaults, but ImportPortable does not check
        // them.
        var export = new PortableFile { Salt = Convert.ToBase64String(salt), Iv = Convert.ToBase64String(iv), Data = Convert.ToBase64String(data), Mac = Convert.ToBase64String(Mac(macKey, iv, data)) };
        File.WriteAllText(file, JsonSerializer.Serialize(export, JsonOptions));
    }

    /// <summary>
    /// Returns how many logins were imported, or -1 when the password is wrong or the file is not
    /// a password export.
    /// </summary>
    public static int ImportPortable(string file, string password)
    {
        List<PortableLogin> logins;
        try
        {
            // Any failure in parsing, Base64, key derivation or decryption falls to the catch and
            // returns -1, including a null deserialisation.
            var export = JsonSerializer.Deserialize<PortableFile>(File.ReadAllText(file))!;
            byte[] salt = Convert.FromBase64String(export.Salt), iv = Convert.FromBase64String(export.Iv), data = Convert.FromBase64String(export.Data);
            var (encKey, macKey) = DeriveKeys(password, salt);
            // The MAC is checked before decrypting, so a wrong password returns -1 without trying
            // to decrypt.
            if (!Mac(macKey, iv, data).SequenceEqual(Convert.FromBase64String(export.Mac))) return -1;
            using var aes = Aes.Create();
            aes.Key = encKey; aes.IV = iv;
            logins = JsonSerializer.Deserialize<List<PortableLogin>>(Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(data, 0, data.Length))) ?? new();
        }
        catch { return -1; }
        // Each login goes through Save, which replaces a matching login and writes the file once
        // per login; imported CreatedAt values are not used.
        foreach (var login in logins.Where(l => l.Site.Length > 0 && l.Username.Length > 0))
            Save(login.Site, login.Username, login.Password);
        // This counts every decrypted entry, including those skipped above for an empty site or
        // user name.
        return logins.Count;
    }

    private static (byte[] enc, byte[] mac) DeriveKeys(string password, byte[] salt)
    {
        using var kdf = new Rfc2898DeriveBytes(password, salt, 100_000, HashAlgorithmName.SHA256);
        // Successive GetBytes calls return consecutive output, so the first 32 bytes form the AES
        // key and the next 32 the HMAC key; export and import must take them in this order.
        return (kdf.GetBytes(32), kdf.GetBytes(32));
    }

    private static byte[] Mac(byte[] key, byte[] iv, byte[] data)
    {
        using var hmac = new HMACSHA256(key);
        return hmac.ComputeHash(iv.Concat(data).ToArray());
    }

    private static byte[] RandomBytes(int n)
    {
        var b = new byte[n];
        using var rng = RandomNumberGenerator.Create();
        rng.GetBytes(b);
        return b;
    }

    private static string Protect(string password)
        => Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null, DataProtectionScope.CurrentUser));

    private static SavedPassword? Find(string site, string username) => _entries.FirstOrDefault(e => SameLogin(e, site, username));

    /// <summary>
    /// Site is compared ignoring case and user name exactly, both against trimmed arguments.
    /// </summary>
    private static bool SameLogin(SavedPassword e, string site, string username)
        => string.Equals(e.Site, site.Trim(), StringComparison.OrdinalIgnoreCase) && string.Equals(e.Username, username.Trim(), StringComparison.Ordinal);

    private static string HostOf(string site)
    {
        string s = site.Trim();
        // A value without a scheme is tried as https, so "login.site.org:8080/path" gives
        // "login.site.org"; a value that still fails to parse is used whole.
        string host = Uri.TryCreate(s.Contains("://") ? s : "https://" + s, UriKind.Absolute, out var u) ? u.Host : s;
        host = host.ToLowerInvariant();
        return host.StartsWith("www.") ? host.Substring(4) : host;
    }

    private static void Persist()
    {
        // Write errors are ignored, and the in-memory list keeps the change.
        try { File.WriteAllText(AppPaths.PasswordsFile, JsonSerializer.Serialize(_entries, JsonOptions)); } catch { }
    }

    private static List<SavedPassword> Load()
    {
        try { return File.Exists(AppPaths.PasswordsFile) ? JsonSerializer.Deserialize<List<SavedPassword>>(File.ReadAllText(AppPaths.PasswordsFile)) ?? new() : new(); }
        catch { return new(); }
    }

    /// <summary>
    /// Plain-text form of a login, which only ever exists inside the encrypted payload.
    /// </summary>
    private sealed class PortableLogin
    {
        public string Site { get; set; } = "";
        public string Username { get; set; } = "";
        public string Password { get; set; } = "";
        public DateTime CreatedAt { get; set; }
    }

    /// <summary>
    /// JSON layout of the export file; every byte field is Base64.
    /// </summary>
    private sealed class PortableFile
    {
        public string Format { get; set; } = "browserpro-passwords";
        public int Version { get; set; } = 1;
        public string Salt { get; set; } = "";
        public string Iv { get; set; } = "";
        public string Data { get; set; } = "";
        public string Mac { get; set; } = "";
    }
}
