/*
 * Drives the static bookmark store against the test data folder through three cases: an HTML
 * export and re-import, recovery from a bookmarks file that cannot be parsed, and a save that
 * fails. Bookmarks added here stay in the shared store, so later tests may see them.
 */
using BrowserPro.Core;

namespace BrowserPro.Tests;

public class BookmarkTests
{
    [Fact]
    public void ExportedBookmarksImportBackWithEscapedTitles()
    {
        // This guard fails the run unless the app's root folder lies under the test root, so
        // nothing is saved into a real profile.
        Assert.StartsWith(TestEnvironment.Root, AppPaths.RootFolder);
        BookmarkManager.Add("https://example.com/a?x=1&y=2", "A \"quoted\" & title");
        string file = Path.Combine(TestEnvironment.Root, "bookmarks.html");
        BookmarkImportExport.ExportToFile(file);

        // Removing the bookmark first means the import count of 1 and the single matching entry
        // can only come from the exported file.
        BookmarkManager.Remove("https://example.com/a?x=1&y=2");
        Assert.False(BookmarkManager.IsBookmarked("https://example.com/a?x=1&y=2"));

        Assert.Equal(1, BookmarkImportExport.ImportFromFile(file));
        var entry = Assert.Single(BookmarkManager.Entries, e => e.Url == "https://example.com/a?x=1&y=2");
        Assert.Equal("A \"quoted\" & title", entry.Title);
    }

    [Fact]
    public void AnUnreadableBookmarkFileIsKeptAsideBeforeTheNextSave()
    {
        // After the reload, the next save must move the unparseable text unchanged to a .corrupt
        // file beside it, and the new bookmark must still be stored.
        File.WriteAllText(AppPaths.BookmarksFile, "[ hỏng");
        BookmarkManager.ReloadFromDisk();
        BookmarkManager.Add("https://example.com/new", "Mới");
        Assert.Equal("[ hỏng", File.ReadAllText(AppPaths.BookmarksFile + ".corrupt"));
        Assert.Single(BookmarkManager.Entries, e => e.Url == "https://example.com/new");
    }

    [Fact]
    public void ABookmarkThatCannotBeWrittenFailsWithoutAChangeEvent()
    {
        File.Delete(AppPaths.BookmarksFile);
        // Putting a directory at the bookmarks file path makes the save throw, and the counter
        // checks that BookmarksChanged is not raised for a failed write.
        Directory.CreateDirectory(AppPaths.BookmarksFile);
        int raised = 0;
        void Count() => raised++;
        BookmarkManager.BookmarksChanged += Count;
        try { Assert.ThrowsAny<Exception>(() => BookmarkManager.Add("https://example.com/lost", "Mất")); }
        finally { BookmarkManager.BookmarksChanged -= Count; Directory.Delete(AppPaths.BookmarksFile); }
        Assert.Equal(0, raised);
    }
}
