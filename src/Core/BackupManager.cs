using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;
using BrowserPro.Models;

namespace BrowserPro.Core;

/// <summary>
/// Chịu trách nhiệm sao lưu / phục hồi TOÀN BỘ cấu hình trình duyệt:
/// settings, bookmarks, history, mật khẩu, site settings, site permissions, reading list.
///
/// Backup file là một file .zip chứa tối đa các file:
///   settings.json, bookmarks.json, history.json, passwords.dat,
///   site-settings.json, site-permissions.json, reading-list.json
/// (file nào không có thì bỏ qua, không phải backup nào cũng phải đủ 7 file).
/// </summary>
public static class BackupManager
{
    private static readonly string[] BackupFileNames =
    [
        "settings.json",
        "bookmarks.json",
        "history.json",
        "passwords.dat",
        "site-settings.json",
        "site-permissions.json",
        "reading-list.json"
    ];

    /// <summary>
    /// Ghi file .zip chứa toàn bộ file cấu hình hiện tại ra <paramref name="zipFilePath"/>.
    /// Lưu ý: copy file trực tiếp (không Flush lock) – đủ tin cậy cho desktop app 1 process.
    /// </summary>
    public static void CreateFullBackup(string zipFilePath)
    {
        // ZipArchiveMode.Create fails on an existing file, so an old backup at the same path is
        // removed first; if the zip then fails part way, the old backup is already gone.
        if (File.Exists(zipFilePath))
        {
            File.Delete(zipFilePath);
        }

        using ZipArchive archive = ZipFile.Open(zipFilePath, ZipArchiveMode.Create);
        // Files missing on disk are skipped, so a backup may hold anywhere from zero to seven
        // entries.
        foreach (string fileName in BackupFileNames)
        {
            string sourcePath = Path.Combine(AppPaths.RootFolder, fileName);
            if (!File.Exists(sourcePath))
            {
                continue;
            }
            archive.CreateEntryFromFile(sourcePath, fileName, CompressionLevel.Optimal);
        }
    }

    /// <summary>
    /// Đọc file .zip và ghi đè các file cấu hình tương ứng trong <see cref="AppPaths.RootFolder"/>.
    /// Sau đó các <c>Manager</c> tải lại dữ liệu từ đĩa.
    /// </summary>
    public static void RestoreFullBackup(string zipFilePath)
    {
        using (ZipArchive archive = ZipFile.OpenRead(zipFilePath))
        {
            foreach (ZipArchiveEntry entry in archive.Entries)
            {
                // Only the known names are extracted, and entry.Name drops any folder part, so an
                // entry written as "sub/settings.json" still restores to RootFolder.
                if (!BackupFileNames.Contains(entry.Name, StringComparer.OrdinalIgnoreCase))
                {
                    continue; // bỏ qua file lạ để không ghi đè nhầm thứ khác
                }

                string destPath = Path.Combine(AppPaths.RootFolder, entry.Name);
                // Files not present in the zip are left as they were, so a restore merges with
                // current data rather than replacing all of it.
                entry.ExtractToFile(destPath, overwrite: true);
            }
        }

        // Files are already overwritten before this point; without these reloads the in-memory
        // copies would later save old data back over the restored files.
        SettingsManager.ReloadFromDisk();
        BookmarkManager.ReloadFromDisk();
        HistoryManager.ReloadFromDisk();
        PasswordManager.ReloadFromDisk();
        SiteSettingsManager.ReloadFromDisk();
        SitePermissionsManager.ReloadFromDisk();
        ReadingListManager.ReloadFromDisk();
    }

    /// <summary>
    /// Xuất dữ liệu có thể đọc được (JSON gộp) cho người dùng muốn xem/sao chép đơn giản.
    /// </summary>
    public static void ExportHumanReadableJson(string filePath)
    {
        // Each manager's data is read separately, so the export is not one consistent snapshot if
        // data changes meanwhile.
        object payload = new
        {
            exportedAt = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
            settings = SettingsManager.Current,
            bookmarks = BookmarkManager.Entries,
            history = HistoryManager.Entries,
            readingList = ReadingListManager.Entries,
            sitePermissions = SitePermissionsManager.Entries,
            tabGroups = TabGroupManager.Groups
        };

        string json = JsonSerializer.Serialize(payload, new JsonSerializerOptions { WriteIndented = true });
        File.WriteAllText(filePath, json);
    }
}
