/*
 * Four quick-launch target kinds, including application, website and internal command.
 */
using System.Text.Json.Serialization;

namespace BrowserPro.Models;

public enum QuickLaunchKind
{
    Application,
    Website,
    BrowserPro,
    InternalCommand
}
