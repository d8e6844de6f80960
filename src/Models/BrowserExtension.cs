/*
 * Data shapes for a browser extension. ExtensionManifest and its nested types map the snake_case
 * manifest JSON keys through System.Text.Json attributes. InstalledExtension pairs a manifest with
 * its local folder and per-install state. ExtensionRegistryEntry holds the same per-install state
 * without the manifest, folder or update time. Initializer values remain whenever the matching
 * JSON key is absent.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace BrowserPro.Models
{
    public sealed class ExtensionManifest
    {
        /// <summary>
        /// When the key is missing, the manifest is treated as version 3 with the name "Extension"
        /// and the version "1.0.0".
        /// </summary>
        [JsonPropertyName("manifest_version")] public int ManifestVersion { get; set; } = 3;
        [JsonPropertyName("name")] public string Name { get; set; } = "Extension";
        [JsonPropertyName("version")] public string Version { get; set; } = "1.0.0";
        [JsonPropertyName("description")] public string Description { get; set; } = "";
        [JsonPropertyName("permissions")] public List<string> Permissions { get; set; } = new();
        [JsonPropertyName("host_permissions")] public List<string> HostPermissions { get; set; } = new();
        [JsonPropertyName("content_scripts")] public List<ExtensionContentScript> ContentScripts { get; set; } = new();
        [JsonPropertyName("action")] public ExtensionAction? Action { get; set; }
        [JsonPropertyName("options_page")] public string? OptionsPage { get; set; }
        [JsonPropertyName("homepage_url")] public string? HomepageUrl { get; set; }
        [JsonPropertyName("minimum_chrome_version")] public string? MinimumChromeVersion { get; set; }
        /// <summary>
        /// A key outside the usual manifest set, read the same way as the others.
        /// </summary>
        [JsonPropertyName("browserpro_id")] public string? BrowserProId { get; set; }
        [JsonPropertyName("update_url")] public string? UpdateUrl { get; set; }

        [JsonPropertyName("author")] public string? Author { get; set; }
        [JsonPropertyName("version_name")] public string? VersionName { get; set; }
        /// <summary>
        /// Keyed by command name, and empty rather than null when the key is absent.
        /// </summary>
        [JsonPropertyName("commands")] public Dictionary<string, ExtensionCommand> Commands { get; set; } = new();
        [JsonPropertyName("web_accessible_resources")] public List<ExtensionWebAccessibleResource> WebAccessibleResources { get; set; } = new();
    }

    public sealed class ExtensionContentScript
    {
        [JsonPropertyName("matches")] public List<string> Matches { get; set; } = new();
        [JsonPropertyName("exclude_matches")] public List<string> ExcludeMatches { get; set; } = new();
        [JsonPropertyName("js")] public List<string> Js { get; set; } = new();
        [JsonPropertyName("css")] public List<string> Css { get; set; } = new();
        [JsonPropertyName("all_frames")] public bool AllFrames { get; set; }
        /// <summary>
        /// Defaults to "document_idle" when the script entry gives no run_at value.
        /// </summary>
        [JsonPropertyName("run_at")] public string RunAt { get; set; } = "document_idle";
    }

    public sealed class ExtensionWebAccessibleResource
    {
        [JsonPropertyName("resources")] public List<string> Resources { get; set; } = new();
        [JsonPropertyName("matches")] public List<string> Matches { get; set; } = new();
    }

    public sealed class ExtensionAction
    {
        [JsonPropertyName("default_title")] public string? DefaultTitle { get; set; }
        [JsonPropertyName("default_popup")] public string? DefaultPopup { get; set; }
        /// <summary>
        /// Typed as object because the icon can be a single path or a map of sizes.
        /// System.Text.Json gives a JsonElement for such a property.
        /// </summary>
        [JsonPropertyName("default_icon")] public object? DefaultIcon { get; set; }
    }

    public sealed class InstalledExtension
    {
        public string Id { get; set; } = "";
        public string Folder { get; set; } = "";
        public bool Enabled { get; set; } = true;
        /// <summary>
        /// These timestamps are local time, unlike the UTC stamps on ShortUrlEntry.
        /// </summary>
        public DateTime InstalledAt { get; set; } = DateTime.Now;
        public DateTime UpdatedAt { get; set; } = DateTime.Now;
        public List<string> GrantedPermissions { get; set; } = new();
        public ExtensionManifest Manifest { get; set; } = new();
        public bool AllowIncognito { get; set; } = false;
        public DateTime? LastUpdateCheck { get; set; }
        public DateTime? LastSuccessfulLoad { get; set; }
        public bool PinnedToToolbar { get; set; } = true;
        public string BadgeText { get; set; } = "";
        public string BadgeColor { get; set; } = "#D13438";
        public string InstallSource { get; set; } = "";
        /// <summary>
        /// Read straight from the manifest, so a manifest change shows up here with no extra copy.
        /// </summary>
        public string DisplayName => Manifest.Name;
        public override string ToString() => $"{Manifest.Name} {Manifest.Version}";
    }

    /// <summary>
    /// Carries the install flags and timestamps of InstalledExtension, but has no Folder, Manifest
    /// or UpdatedAt.
    /// </summary>
    public sealed class ExtensionRegistryEntry
    {
        public string Id { get; set; } = "";
        public bool Enabled { get; set; } = true;
        public DateTime InstalledAt { get; set; } = DateTime.Now;
        public List<string> GrantedPermissions { get; set; } = new();
        public bool AllowIncognito { get; set; } = false;
        public bool PinnedToToolbar { get; set; } = true;
        public string BadgeText { get; set; } = "";
        public string BadgeColor { get; set; } = "#D13438";
        public string InstallSource { get; set; } = "";
        public DateTime? LastUpdateCheck { get; set; }
        public DateTime? LastSuccessfulLoad { get; set; }
    }
}
