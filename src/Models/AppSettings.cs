/*
 * Holds the browser's user preferences as settable properties with defaults, grouped by area: home
 * pages, tabs, address suggestions, blocking, media, extensions, appearance, developer tools,
 * sessions and the short-URL sidebar. Besides storing values, AllHomePages lists the configured
 * home pages, and GetSearchUrl turns a query into a search URL. GetSearchUrl prefers an active
 * custom engine over the built-in engine choice. The small entry classes at the end carry
 * bookmarks, closed tabs and custom engines, and the CustomSearchEngine templates feed
 * GetSearchUrl.
 */
namespace BrowserPro.Models;

public class AppSettings
{
    /// <summary>
    /// AllHomePages always yields this first, even when it is blank, because only the extra pages
    /// are filtered.
    /// </summary>
    public string HomePage { get; set; } = "https://www.google.com";
    public List<string> ExtraHomePages { get; set; } = new();
    /// <summary>
    /// Lazily yields HomePage, then each non-blank entry of ExtraHomePages in list order, keeping
    /// duplicates. The list is read when the sequence is enumerated, so later edits show in a fresh
    /// enumeration. Example: HomePage "a" with extras ["", "b"] yields "a", "b".
    /// </summary>
    public IEnumerable<string> AllHomePages() { yield return HomePage; foreach (var h in ExtraHomePages) if (!string.IsNullOrWhiteSpace(h)) yield return h; }
    /// <summary>
    /// With no initializer this starts at the enum's zero member. GetSearchUrl maps every value
    /// other than Bing, DuckDuckGo and CocCoc to the Google URL.
    /// </summary>
    public SearchEngine DefaultSearchEngine { get; set; }
    public AppTheme Theme { get; set; } = AppTheme.System;
    /// <summary>
    /// Computed once per instance at construction, as the user profile folder plus a Downloads
    /// subfolder. Nothing here checks that the folder exists.
    /// </summary>
    public string DownloadFolder { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
    public bool RestoreSessionOnStartup { get; set; } = true;
    public bool AdBlockEnabled { get; set; } = true;
    public bool ShowBookmarksBar { get; set; } = true;
    public bool CompactTabs { get; set; }
    public bool BlockPopups { get; set; } = true;
    public double DefaultZoom { get; set; } = 1.0;
    /// <summary>
    /// The hex literal is larger than int.MaxValue, so unchecked reinterprets its 32 bits as a
    /// negative int instead of failing to compile.
    /// </summary>
    public int AccentColorArgb { get; set; } = unchecked((int)0xFF00997F);
    public UiLanguage Language { get; set; }
    public bool ShowHomeButton { get; set; } = true;
    public bool ShowDownloadsButton { get; set; } = true;
    public bool ShowAutofillButton { get; set; } = true;
    public float UiFontScale { get; set; } = 1.0f;
    public bool HttpsOnlyMode { get; set; }
    public bool SafeBrowsingEnabled { get; set; } = true;
    public bool AskBeforeSitePermissions { get; set; } = true;
    public bool SendDoNotTrackHeader { get; set; } = true;
    public bool GlobalPrivacyControlEnabled { get; set; } = true;
    public bool PrivacyStatsEnabled { get; set; } = true;
    /// <summary>
    /// These four optional strings stay null until assigned, and no member of this class reads or
    /// sets them.
    /// </summary>
    public string? UserAgentOverride { get; set; }
    public string? ProxyServer { get; set; }
    public string? MasterPasswordHash { get; set; }
    public string? MasterPasswordSalt { get; set; }
    /// <summary>
    /// Numeric limits such as this one and the warning threshold below are plain ints with no range
    /// checks. Zero and negative values are stored as given.
    /// </summary>
    public int TabDiscardAfterMinutes { get; set; } = 30;
    public int ManyTabsWarningThreshold { get; set; } = 15;
    public bool BlockImages { get; set; }
    /// <summary>
    /// GetSearchUrl searches this list when ActiveCustomSearchEngineName is set. It starts empty
    /// rather than null.
    /// </summary>
    public List<CustomSearchEngine> CustomSearchEngines { get; set; } = new();
    /// <summary>
    /// Matched against CustomSearchEngine.Name ignoring case. If names repeat, the first match in
    /// list order wins. A name with no match falls back to DefaultSearchEngine.
    /// </summary>
    public string? ActiveCustomSearchEngineName { get; set; }
    public bool ShowStatusBar { get; set; } = true;
    public bool ShowSpeedDialSearchBox { get; set; } = true;
    public string? NewTabBackgroundImagePath { get; set; }
    /// <summary>
    /// Has no initializer, like PasswordAutoLockMinutes, AutoSaveSessionMinutes and
    /// ShortUrlMaxVisibleItems, so it starts at zero. This class gives zero no special meaning.
    /// </summary>
    public int ConfirmCloseTabThreshold { get; set; }
    public int PasswordAutoLockMinutes { get; set; }
    /// <summary>
    /// Empty by default. Entries are stored exactly as given, with no normalizing of case or
    /// format.
    /// </summary>
    public List<string> AutoOpenExtensions { get; set; } = new();
    public int SpeedDialTileCount { get; set; } = 16;
    public bool ShowNewTabClock { get; set; } = true;
    public bool ShowNewTabQuickActions { get; set; } = true;
    public bool ShowRecentlyClosedOnNewTab { get; set; } = true;
    public bool ShowRecentInSpeedDial { get; set; }
    public bool OpenNewTabNextToCurrent { get; set; } = true;
    public bool ReopenClosedTabInBackground { get; set; }
    public bool DuplicateTabInBackground { get; set; }
    public bool TabDoubleClickCloseEnabled { get; set; }
    public bool NewTabAtEnd { get; set; }
    public bool AdaptiveTabWidth { get; set; } = true;

    // Address bar / smart suggestions
    public bool SmartAddressSuggestionsEnabled { get; set; } = true;
    /// <summary>
    /// The suggestion flags and counts in this group only store preferences; no member of this
    /// class reads them.
    /// </summary>
    public bool AddressSuggestOnFirstCharacter { get; set; } = true;
    public bool AddressSuggestFourFiveSequence { get; set; } = true;
    public int AddressSuggestionCount { get; set; } = 12;
    /// <summary>
    /// Like the suggestion count above it, the debounce delay is not validated, so a zero or
    /// negative value is kept as is.
    /// </summary>
    public int AddressSuggestionDebounceMs { get; set; } = 70;
    public bool AddressSuggestHistory { get; set; } = true;
    public bool AddressSuggestBookmarks { get; set; } = true;
    public bool AddressSuggestOpenTabs { get; set; } = true;
    public bool AddressPreferRecent { get; set; } = true;
    public bool AddressPreferFrequency { get; set; } = true;
    public bool CtrlEnterSuggestionOpensNewTab { get; set; } = true;
    public bool AltEnterAddressOpensNewTab { get; set; } = true;
    public bool MiddleClickSuggestionOpensNewTab { get; set; } = true;
    public bool AddressLearnSelections { get; set; } = true;
    public bool AddressShowSearchSuggestion { get; set; } = true;
    public bool AddressNormalizeSchemeAndWww { get; set; } = true;
    public bool AddressTokenMatch { get; set; } = true;
    public bool AddressWordBoundaryBoost { get; set; } = true;
    public bool AddressFuzzyPrefixMatch { get; set; } = true;
    /// <summary>
    /// This class does not tie it to AddressFuzzyPrefixMatch, so it keeps its value of 1 even while
    /// fuzzy matching is turned off.
    /// </summary>
    public int AddressFuzzyMaxDistance { get; set; } = 1;
    public bool AddressOpenTabSuggestionActivatesExisting { get; set; } = true;

    public bool SelectMostRecentlyUsedTabAfterClose { get; set; } = true;
    public bool OpenBlankTabAfterClosingLastTab { get; set; } = true;
    public bool TabHoverCardEnabled { get; set; } = true;
    public int TabHoverCardDelayMs { get; set; } = 450;
    public bool TabWheelSwitchEnabled { get; set; } = true;
    public bool TabMiddleClickCloseEnabled { get; set; } = true;
    public bool TabCloseButtonOnlyOnHover { get; set; } = true;
    public bool ProtectPinnedTabsFromClose { get; set; } = true;
    public bool NewTabInheritGroup { get; set; } = true;
    public bool DuplicateTabInheritGroup { get; set; } = true;
    public bool DuplicateTabInheritPin { get; set; } = true;
    public bool DuplicateTabInheritMute { get; set; } = true;
    public bool ReopenTabInheritGroup { get; set; } = true;
    public bool ReopenTabInheritPin { get; set; } = true;
    public bool ReopenTabInheritMute { get; set; } = true;
    public bool ShowTabDomainInHoverCard { get; set; } = true;
    public bool ShowTabAgeInHoverCard { get; set; } = true;
    /// <summary>
    /// The minimum and maximum widths are not checked against each other here, so any pair of ints
    /// can be stored.
    /// </summary>
    public int TabMinWidth { get; set; } = 96;
    public int TabMaxWidth { get; set; } = 220;
    public bool CtrlShiftPageSwitchTabs { get; set; } = true;

    /// <summary>
    /// In this blocking group only BlockThirdPartyTrackers starts off; the other four default to
    /// true.
    /// </summary>
    public bool EnhancedAdBlockEnabled { get; set; } = true;
    public bool BlockKnownTrackers { get; set; } = true;
    public bool BlockCommonAdUrlPatterns { get; set; } = true;
    public bool BlockPopupRedirects { get; set; } = true;
    public bool BlockThirdPartyTrackers { get; set; }

    public bool MediaDetectorEnabled { get; set; } = true;
    public bool ShowMediaButton { get; set; } = true;
    public bool AutoShowMediaButtonWhenDetected { get; set; } = true;
    /// <summary>
    /// The per-tab cap is stored as an int, and this class applies it to no list itself.
    /// </summary>
    public int MaxDetectedMediaPerTab { get; set; } = 100;
    public bool DetectHlsStreams { get; set; } = true;
    public bool DetectDashStreams { get; set; } = true;
    public bool DetectAudioStreams { get; set; } = true;
    public bool AllowDirectMediaDownloads { get; set; } = true;
    public bool ConfirmBeforeMediaDownload { get; set; } = true;

    public bool ExtensionsEnabled { get; set; } = true;
    public bool ShowExtensionsButton { get; set; } = true;
    public bool ConfirmExtensionPermissionsOnInstall { get; set; } = true;
    public bool AllowExtensionContentScripts { get; set; } = true;
    public bool AllowExtensionStorage { get; set; } = true;
    public bool ExtensionLoggingEnabled { get; set; } = true;
    public bool ExtensionDeveloperMode { get; set; }
    public bool AllowExtensionTabsApi { get; set; } = true;
    public bool AllowExtensionScriptingApi { get; set; } = true;
    public bool AllowExtensionCommandsApi { get; set; } = true;
    public bool AllowExtensionBadgeApi { get; set; } = true;
    public bool RequireGrantedPermissions { get; set; } = true;
    public bool ExtensionAuditOnInstall { get; set; } = true;
    /// <summary>
    /// The default is 1024. Like the other extension limits below, such as the backup keep count
    /// and the message rate, it is stored without bounds.
    /// </summary>
    public int ExtensionLogMaxKb { get; set; } = 1024;
    public bool AllowExtensionContextMenusApi { get; set; } = true;
    public bool AllowExtensionDownloadsApi { get; set; } = true;
    public bool ExtensionConfirmExternalNavigation { get; set; }
    public bool BackupExtensionBeforeUpdate { get; set; } = true;
    public bool ValidateExtensionPackageBeforeUpdate { get; set; } = true;
    public int ExtensionContextMenuLimit { get; set; } = 20;
    public int ExtensionBackupKeepCount { get; set; } = 10;
    public bool ExtensionAutoQuarantine { get; set; } = true;
    public int ExtensionQuarantineErrorThreshold { get; set; } = 12;
    public bool ExtensionStrictHostPermissions { get; set; } = true;
    public bool ExtensionShowHealthInManager { get; set; } = true;
    public int ExtensionMessageRateLimitPerMinute { get; set; } = 240;

    /// <summary>
    /// Font families are plain strings, and nothing here checks that a named font is installed.
    /// </summary>
    public string UiFontFamily { get; set; } = "Segoe UI";
    public float UiBaseFontSize { get; set; } = 9f;
    public bool UiFontBold { get; set; }
    public string OmniboxFontFamily { get; set; } = "Segoe UI";
    public float OmniboxFontSize { get; set; } = 10.5f;
    public bool OmniboxFontBold { get; set; }
    public string TabFontFamily { get; set; } = "Segoe UI";
    public float TabFontSize { get; set; } = 9f;
    public bool TabFontBold { get; set; }
    public string MenuFontFamily { get; set; } = "Segoe UI";
    public float MenuFontSize { get; set; } = 9f;
    public string CodeFontFamily { get; set; } = "Consolas";
    public float CodeFontSize { get; set; } = 10f;
    /// <summary>
    /// A free-form string rather than an enum, so any value can be stored, even one no reader
    /// recognizes.
    /// </summary>
    public string UiDensity { get; set; } = "Comfortable";
    /// <summary>
    /// These color values have no initializer, so unlike AccentColorArgb they start at zero.
    /// </summary>
    public int WindowBackgroundArgb { get; set; }
    public int ToolbarBackgroundArgb { get; set; }
    public int InputBackgroundArgb { get; set; }
    public int TextColorArgb { get; set; }
    public int BorderColorArgb { get; set; }
    public bool FollowWindowsAccent { get; set; }
    public int ToolbarHeight { get; set; } = 44;
    public int ToolbarButtonSize { get; set; } = 34;
    public int ToolbarCornerRadius { get; set; } = 8;
    public int OmniboxCornerRadius { get; set; } = 10;
    public bool UseRoundedUi { get; set; } = true;
    public bool UseSoftBorders { get; set; } = true;
    public bool UseToolbarShadow { get; set; } = true;
    public bool UseTabAccentLine { get; set; } = true;
    public bool UseMicaLikeSurface { get; set; } = true;
    public bool AnimateUiTransitions { get; set; } = true;
    public bool FontSmoothingHint { get; set; } = true;
    public bool ShowToolbarSeparators { get; set; }
    public bool ShowBrandLogoInToolbar { get; set; } = true;
    public bool ShowBrandNameInToolbar { get; set; }
    public int BrandLogoSize { get; set; } = 28;
    public bool BrandLogoOpensNewTab { get; set; } = true;
    public bool BrandLogoDoubleClickOpensAbout { get; set; } = true;
    public bool ShowProductNameInWindowTitle { get; set; } = true;
    public bool ShowVersionInAbout { get; set; } = true;
    public bool ShowRuntimeInfoInAbout { get; set; } = true;

    public bool DeveloperCaptureEnabled { get; set; } = true;
    public bool DeveloperCaptureNetwork { get; set; } = true;
    public bool DeveloperCaptureConsole { get; set; } = true;
    public bool DeveloperCaptureResponses { get; set; } = true;
    public int DeveloperMaxEventsPerTab { get; set; } = 800;
    public bool ViewSourceShowLineNumbers { get; set; } = true;
    public bool ViewSourceWordWrap { get; set; }
    public bool ViewSourcePrettyPrint { get; set; } = true;
    public bool DeveloperAutoScroll { get; set; } = true;
    public bool DeveloperDefaultErrorsOnly { get; set; }
    public bool ViewSourceSyntaxHighlight { get; set; } = true;
    public bool ViewSourceHighlightCurrentLine { get; set; } = true;
    public string ViewSourceCodeTheme { get; set; } = "Auto";
    public float ViewSourceFontSize { get; set; } = 10f;
    /// <summary>
    /// Character limits such as this one and DebugLabMaxResultChars are ints, so any value up to
    /// int.MaxValue can be stored.
    /// </summary>
    public int ViewSourceHighlightMaxChars { get; set; } = 400000;
    public bool ViewSourceAutoSnapshot { get; set; }
    public int DebugLabMaxResultChars { get; set; } = 200000;

    public bool ShowProductivityButton { get; set; } = true;
    public bool ProductivityAutoRefreshTabs { get; set; } = true;
    public int ProductivityRefreshMs { get; set; } = 1500;
    public bool ProductivityConfirmBatchClose { get; set; } = true;
    public bool ProductivityShowPageStatus { get; set; } = true;
    public bool ProductivityHubTopMost { get; set; }

    public bool SessionConfirmReplaceCurrent { get; set; } = true;
    public bool SessionAutoBackupBeforeReplace { get; set; } = true;
    public int SessionBackupLimit { get; set; } = 30;
    public bool SessionShowPinnedMutedColumns { get; set; } = true;
    public bool SessionCenterTopMost { get; set; }
    public bool SessionRestoreInBackground { get; set; }
    public int AutoSaveSessionMinutes { get; set; }

    public bool ShowShortUrlSidebar { get; set; } = true;
    public bool ShortUrlSidebarExpanded { get; set; }
    public int ShortUrlCompactWidth { get; set; } = 52;
    public int ShortUrlExpandedWidth { get; set; } = 190;
    public int ShortUrlIconSize { get; set; } = 24;
    public int ShortUrlButtonHeight { get; set; } = 38;
    public bool ShortUrlShowLabelsWhenExpanded { get; set; } = true;
    public bool ShortUrlShowTooltips { get; set; } = true;
    public bool ShortUrlHighlightActiveSite { get; set; } = true;
    public bool ShortUrlAutoFetchFavicons { get; set; } = true;
    public bool ShortUrlMiddleClickBackground { get; set; } = true;
    public bool ShortUrlHotkeysEnabled { get; set; } = true;
    public bool ShortUrlConfirmDelete { get; set; } = true;
    public bool ShortUrlShowAddButton { get; set; } = true;
    public bool ShortUrlShowUsageCount { get; set; }
    public bool ShortUrlGroupSeparators { get; set; } = true;
    public int ShortUrlMaxVisibleItems { get; set; }
    public bool ShortUrlShowSearchBox { get; set; } = true;
    public bool ShortUrlFavoritesFirst { get; set; } = true;
    public bool ShortUrlShowFavoriteStar { get; set; } = true;
    public bool ShortUrlAutoTrackUsage { get; set; } = true;
    public bool ShortUrlOpenExistingTabWhenPossible { get; set; } = true;
    public bool ShortUrlAutoBackupOnChange { get; set; } = true;
    public int ShortUrlBackupLimit { get; set; } = 30;
    public int ShortUrlFaviconCacheDays { get; set; } = 14;
    public bool ShortUrlConfirmBatchDelete { get; set; } = true;
    public bool ShortUrlRememberSearch { get; set; }
    /// <summary>
    /// Initialized to an empty string rather than null, so readers need no null check unless
    /// something later assigns null.
    /// </summary>
    public string ShortUrlLastSearch { get; set; } = string.Empty;

    /// <summary>
    /// Escapes the query once with Uri.EscapeDataString, then tries the active custom engine before
    /// the built-in one. A null query makes EscapeDataString throw. An empty query yields a URL
    /// whose query value is empty.
    /// </summary>
    public string GetSearchUrl(string query)
    {
        var q = Uri.EscapeDataString(query);
        if (!string.IsNullOrWhiteSpace(ActiveCustomSearchEngineName))
        {
            var custom = CustomSearchEngines.FirstOrDefault(e => string.Equals(e.Name, ActiveCustomSearchEngineName, StringComparison.OrdinalIgnoreCase));
            // A template is used only if it contains %s, and every %s in it is replaced. For
            // example, a template ending in ?q=%s with the query "a b" ends in ?q=a%20b. A missing
            // engine or a template without %s falls through to the built-in engine.
            if (custom != null && custom.UrlTemplate.Contains("%s")) return custom.UrlTemplate.Replace("%s", q);
        }
        // Any value outside the three named cases, including undefined enum values, falls to the
        // Google URL.
        return DefaultSearchEngine switch
        {
            SearchEngine.Bing => $"https://www.bing.com/search?q={q}",
            SearchEngine.DuckDuckGo => $"https://duckduckgo.com/?q={q}",
            SearchEngine.CocCoc => $"https://coccoc.com/search?query={q}",
            _ => $"https://www.google.com/search?q={q}"
        };
    }
}

/// <summary>
/// AddedAt defaults to the local time at which the object is created.
/// </summary>
public class BookmarkEntry { public string Url { get; set; } = string.Empty; public string Title { get; set; } = string.Empty; public DateTime AddedAt { get; set; } = DateTime.Now; public bool PinnedOnBar { get; set; } public string? Folder { get; set; } }
/// <summary>
/// ClosedAt defaults to the local time at which the entry is created. The pin, mute and group
/// fields record the tab's state at that point.
/// </summary>
public class ClosedTabEntry { public string Url { get; set; } = string.Empty; public string Title { get; set; } = string.Empty; public DateTime ClosedAt { get; set; } = DateTime.Now; public bool WasPinned { get; set; } public bool WasMuted { get; set; } public string? GroupId { get; set; } }
/// <summary>
/// GetSearchUrl only uses a UrlTemplate that contains %s. ToString shows the name followed by the
/// template in parentheses.
/// </summary>
public class CustomSearchEngine { public string Name { get; set; } = string.Empty; public string UrlTemplate { get; set; } = string.Empty; public override string ToString() => Name + "  (" + UrlTemplate + ")"; }
