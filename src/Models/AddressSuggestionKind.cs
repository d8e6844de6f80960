/*
 * Four suggestion sources: history, bookmark, open tab and search.
 */
namespace BrowserPro.Models;
public enum AddressSuggestionKind { History, Bookmark, OpenTab, Search }
