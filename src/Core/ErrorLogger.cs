using System;
using System.IO;

namespace BrowserPro.Core;

/// <summary>
/// Ghi lại lỗi ngầm (exception) xảy ra khi app chạy vào file ở thư mục Data
/// để sau này kiểm tra (mục "Kiểm tra Lỗi" trong Tiện ích).
/// </summary>
public static class ErrorLogger
{
    /// <summary>
    /// The log file sits directly in AppPaths.RootFolder and grows until Clear is called.
    /// </summary>
    private static readonly string LogFile = Path.Combine(AppPaths.RootFolder, "error-log.txt");
    private static readonly object Lock = new();

    public static void Log(string context, Exception ex)
    {
        try
        {
            // The lock keeps concurrent callers from interleaving entries in the file.
            lock (Lock)
            {
                // Each entry is a timestamp and context line, the full exception text, then a
                // 60-dash separator.
                var text = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {context}{Environment.NewLine}" +
                           $"{ex}{Environment.NewLine}" +
                           $"{new string('-', 60)}{Environment.NewLine}";
                File.AppendAllText(LogFile, text);
            }
        }
        catch { /* không để lỗi ghi log làm crash app */ }
    }

    public static string ReadAll()
    {
        try
        {
            // Callers always get a string; a missing or unreadable file yields a placeholder
            // message.
            return File.Exists(LogFile) ? File.ReadAllText(LogFile) : "(Chưa có lỗi nào được ghi lại.)";
        }
        catch { return "(Không đọc được file log.)"; }
    }

    public static void Clear()
    {
        try { if (File.Exists(LogFile)) File.Delete(LogFile); }
        catch { }
    }
}
