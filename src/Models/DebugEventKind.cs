/*
 * Categories of debug events, from navigation and network to custom.
 */
namespace BrowserPro.Models;

public enum DebugEventKind
{
    Navigation,
    Network,
    Console,
    JavaScriptError,
    Process,
    Source,
    Security,
    Media,
    Shield,
    Info,
    Custom
}
