/*
 * The explicit values 0, 2, 3 and 4 are the integers stored in an item's OpenMode column.
 */
using System.Text.Json.Serialization;
namespace BrowserPro.Models;
public enum WebsiteOpenMode { NewTab, NewBrowserWindow = 2, ExternalBrowser = 3, PrivacyWindow = 4 }
