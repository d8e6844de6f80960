using System.Text.Json.Serialization;

namespace BrowserPro.Models;

/// <summary>
/// One entry of manifest.json "commands"; suggested_key is kept as given (a string or an object
/// of platform keys).
/// </summary>
public sealed class ExtensionCommand
{
    [JsonPropertyName("description")] public string? Description { get; set; }
    [JsonPropertyName("suggested_key")] public object? SuggestedKey { get; set; }
}
