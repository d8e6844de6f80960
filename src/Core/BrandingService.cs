/*
 * Supplies the application's name strings, its version and its icon, builds window titles, and
 * opens the application or data folder in Explorer. The icon is taken from the running executable,
 * and the logo bitmap is scaled from it. Every helper that touches the file system or the shell
 * catches its own exceptions, returning null or doing nothing on failure.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace BrowserPro.Core;

public static class BrandingService
{
    public const string ProductName = "MTBrowser";
    public const string VietnameseName = "Trình duyệt PRIRONOR";
    public const string Tagline = "Nhanh • Mạnh • An toàn";

    /// <summary>
    /// The executing assembly's version, or "1.0.0" when it has none.
    /// </summary>
    public static string Version =>
        System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? "1.0.0";

    public static Icon? GetApplicationIcon()
    {
        try
        {
            return Icon.ExtractAssociatedIcon(Application.ExecutablePath);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Returns a square bitmap of at least 16 pixels, so a size of 8 gives 16x16; the icon and
    /// intermediate bitmap are disposed, and the caller owns the result.
    /// </summary>
    public static Bitmap? GetLogoBitmap(int size = 28)
    {
        try
        {
            using Icon? icon = GetApplicationIcon();
            if (icon is null)
            {
                return null;
            }

            using Bitmap source = icon.ToBitmap();
            return new Bitmap(source, new Size(Math.Max(16, size), Math.Max(16, size)));
        }
        catch
        {
            return null;
        }
    }

    public static void ApplyToForm(Form form)
    {
        try
        {
            Icon? icon = GetApplicationIcon();
            if (icon != null)
            {
                // The icon is handed to the form and not disposed here.
                form.Icon = icon;
            }
        }
        catch
        {
        }
    }

    public static string BuildWindowTitle(string? pageTitle, bool incognito = false)
    {
        // A null or blank page title becomes "Tab mới"; otherwise it is trimmed, so "  News "
        // gives "News — " followed by the product name.
        string title = string.IsNullOrWhiteSpace(pageTitle) ? "Tab mới" : pageTitle.Trim();
        return incognito ? $"{title} — {ProductName} Ẩn danh" : $"{title} — {ProductName}";
    }

    public static void OpenApplicationFolder()
    {
        try
        {
            string? folder = Path.GetDirectoryName(Application.ExecutablePath);
            if (!string.IsNullOrWhiteSpace(folder))
            {
                Process.Start(new ProcessStartInfo("explorer.exe", $"\"{folder}\"") { UseShellExecute = true });
            }
        }
        catch
        {
        }
    }

    public static void OpenDataFolder()
    {
        try
        {
            // Builds the same folder as AppPaths.RootFolder on its own and creates it if needed
            // before opening it.
            string folder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "BrowserPro");
            Directory.CreateDirectory(folder);
            Process.Start(new ProcessStartInfo("explorer.exe", $"\"{folder}\"") { UseShellExecute = true });
        }
        catch
        {
        }
    }
}
