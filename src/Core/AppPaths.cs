/*
 * Builds, once, the absolute path of every data file and folder the browser uses, and creates the
 * folders on disk. All paths sit under a BrowserPro folder in the user's roaming application-data
 * directory, except the incognito root, which sits under the system temp path. The static
 * constructor runs before any member is first read, so every field is already filled in when
 * callers use it. Only directories are created here; none of the files are, so readers must still
 * handle a missing file.
 */
using System.IO;

namespace BrowserPro.Core;

public static class AppPaths
{
    /// <summary>
    /// Base of every other path except IncognitoTempRoot; the static constructor computes it first
    /// because the others are combined from it.
    /// </summary>
    public static readonly string RootFolder;
    public static readonly string SettingsFile;
    public static readonly string HistoryFile;
    public static readonly string BookmarksFile;
    public static readonly string PasswordsFile;
    public static readonly string SessionFile;
    public static readonly string NamedSessionsFile;
    public static readonly string ReadingListFile;
    public static readonly string WebView2UserDataFolder;
    /// <summary>
    /// Lives under the system temp directory rather than RootFolder, and unlike the other folder
    /// paths it is not created by the static constructor.
    /// </summary>
    public static readonly string IncognitoTempRoot;
    public static readonly string TabGroupsFile;
    public static readonly string CustomAdBlockListFile;
    public static readonly string WorkspacesFile;
    public static readonly string SiteNotesFile;
    public static readonly string PrivacyStatsFile;
    public static readonly string AddressLearningFile;
    public static readonly string ShortUrlsFile;
    public static readonly string ShortUrlIconsFolder;
    public static readonly string ShortUrlBackupsFolder;
    // --- Profiles (nhiều hồ sơ độc lập) ---
    public static readonly string ProfilesRoot;

    // --- Tiện ích mở rộng ---
    public static readonly string ExtensionsRoot;          // %AppData%/BrowserPro/Extensions
    public static readonly string ExtensionsRegistryFile;   // %AppData%/BrowserPro/extensions.json
    public static readonly string ExtensionStorageRoot;     // %AppData%/BrowserPro/ExtensionStorage
    public static readonly string ExtensionLogsRoot;        // %AppData%/BrowserPro/ExtensionLogs

    // --- Nhà phát triển (Developer Workspace) ---
    public static readonly string DeveloperWorkspaceRoot;   // %AppData%/BrowserPro/DeveloperWorkspace
    /// <summary>
    /// The only file path built on a subfolder rather than on RootFolder; it sits inside
    /// DeveloperWorkspaceRoot.
    /// </summary>
    public static readonly string SourceSnapshotsFile;      // %AppData%/BrowserPro/DeveloperWorkspace/source-snapshots.json

    public static readonly string WebsiteDirectoryDbFile;
    public static readonly string WebsiteDirectoryBackupRoot;
    /// <summary>
    /// Like the other file paths, the two database files are only named here; of these three, only
    /// the backup folder is created at startup.
    /// </summary>
    public static readonly string QuickLaunchDbFile;

    // File "khóa" để biết app đang chạy.
    public static readonly string RunningMarkerFile;

    /// <summary>
    /// Appends the profile name to ProfilesRoot without creating the folder, so "Work" gives
    /// ...\BrowserPro\Profiles\Work; Path.Combine throws on a null name and returns the name alone
    /// if it is a rooted path.
    /// </summary>
    public static string GetProfileDataFolder(string profileName)
        => Path.Combine(ProfilesRoot, profileName);

    /// <summary>
    /// An exception thrown here, for example when a directory cannot be created, leaves AppPaths
    /// unusable: later accesses throw TypeInitializationException.
    /// </summary>
    static AppPaths()
    {
        RootFolder = Path.Combine(
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData),
            "BrowserPro");

        SettingsFile = Path.Combine(RootFolder, "settings.json");
        HistoryFile = Path.Combine(RootFolder, "history.json");
        BookmarksFile = Path.Combine(RootFolder, "bookmarks.json");
        PasswordsFile = Path.Combine(RootFolder, "passwords.dat");
        SessionFile = Path.Combine(RootFolder, "session.json");
        NamedSessionsFile = Path.Combine(RootFolder, "named-sessions.json");
        ReadingListFile = Path.Combine(RootFolder, "reading-list.json");
        WebView2UserDataFolder = Path.Combine(RootFolder, "WebView2Data");
        IncognitoTempRoot = Path.Combine(Path.GetTempPath(), "BrowserProIncognito");
        TabGroupsFile = Path.Combine(RootFolder, "tab-groups.json");
        CustomAdBlockListFile = Path.Combine(RootFolder, "custom-adblock-list.txt");
        WorkspacesFile = Path.Combine(RootFolder, "workspaces.json");
        SiteNotesFile = Path.Combine(RootFolder, "site-notes.json");
        PrivacyStatsFile = Path.Combine(RootFolder, "privacy-stats.json");
        AddressLearningFile = Path.Combine(RootFolder, "address-learning.json");
        ShortUrlsFile = Path.Combine(RootFolder, "short-urls.json");
        ShortUrlIconsFolder = Path.Combine(RootFolder, "ShortUrlIcons");
        ShortUrlBackupsFolder = Path.Combine(RootFolder, "ShortUrlBackups");
        // Profiles
        ProfilesRoot = Path.Combine(RootFolder, "Profiles");
        // Extensions
        ExtensionsRoot = Path.Combine(RootFolder, "Extensions");
        ExtensionsRegistryFile = Path.Combine(RootFolder, "extensions.json");
        ExtensionStorageRoot = Path.Combine(RootFolder, "ExtensionStorage");
        ExtensionLogsRoot = Path.Combine(RootFolder, "ExtensionLogs");
        // Developer Workspace
        DeveloperWorkspaceRoot = Path.Combine(RootFolder, "DeveloperWorkspace");
        // Must come after DeveloperWorkspaceRoot is assigned; before that the field is null and
        // Path.Combine would throw.
        SourceSnapshotsFile = Path.Combine(DeveloperWorkspaceRoot, "source-snapshots.json");
        WebsiteDirectoryDbFile = Path.Combine(RootFolder, "website-directory.db");
        WebsiteDirectoryBackupRoot = Path.Combine(RootFolder, "WebsiteDirectoryBackups");
        QuickLaunchDbFile = Path.Combine(RootFolder, "quick-launch.db");
        // Only a path; this class neither creates nor deletes the marker file.
        RunningMarkerFile = Path.Combine(RootFolder, "running.lock");

        // Directory.CreateDirectory does nothing for an existing folder and also creates missing
        // parents; every folder path except IncognitoTempRoot is created here.
        Directory.CreateDirectory(RootFolder);
        Directory.CreateDirectory(WebView2UserDataFolder);
        Directory.CreateDirectory(ProfilesRoot);
        Directory.CreateDirectory(ShortUrlIconsFolder);
        Directory.CreateDirectory(ShortUrlBackupsFolder);
        Directory.CreateDirectory(ExtensionsRoot);
        Directory.CreateDirectory(ExtensionStorageRoot);
        Directory.CreateDirectory(ExtensionLogsRoot);
        Directory.CreateDirectory(DeveloperWorkspaceRoot);
        Directory.CreateDirectory(WebsiteDirectoryBackupRoot);
    }
}
