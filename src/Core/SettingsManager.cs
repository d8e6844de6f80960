/*
 * Keeps the application settings in the static Current, read from the settings file when the class
 * is first used. Load falls back to defaults on any read or parse failure, Save writes Current
 * back, and ImportFrom replaces Current and then saves it.
 */
using System.Text.Json;
using BrowserPro.Models;

namespace BrowserPro.Core;

public static class SettingsManager
{
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true
    };

    public static AppSettings Current { get; private set; } = Load();

    public static void ReloadFromDisk()
    {
        Current = Load();
    }

    public static AppSettings Load()
    {
        try
        {
            if (File.Exists(AppPaths.SettingsFile))
            {
                var json = File.ReadAllText(AppPaths.SettingsFile);
                var settings = JsonSerializer.Deserialize<AppSettings>(json);
                if (settings != null)
                    return settings;
            }
        }
        catch { }

        // Defaults are returned without being written, so the file appears only after Save.
        return new AppSettings();
    }

    public static void Save()
    {
        try
        {
            var json = JsonSerializer.Serialize(Current, JsonOptions);
            File.WriteAllText(AppPaths.SettingsFile, json);
        }
        catch { }
    }

    public static void ExportTo(string filePath)
    {
        // Errors reach the caller here, unlike in Save.
        var json = JsonSerializer.Serialize(Current, JsonOptions);
        File.WriteAllText(filePath, json);
    }

    public static bool ImportFrom(string filePath)
    {
        try
        {
            var json = File.ReadAllText(filePath);
            var loaded = JsonSerializer.Deserialize<AppSettings>(json);
            if (loaded == null) return false;
            // Current is replaced only after a successful parse, and true is returned even if
            // Save's write fails silently.
            Current = loaded;
            Save();
            return true;
        }
        catch
        {
            return false;
        }
    }
}
