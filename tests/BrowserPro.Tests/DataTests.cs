/*
 * Drives the remaining static data managers through their public calls, one manager per test,
 * against the shared test folder. Tests check in-memory state and, where it matters, the files on
 * disk. Several tests round-trip through export, backup or restore files written under the test
 * root. The crawler test serves pages from a local PageServer and blocks on the crawl task to get
 * its result.
 */
using BrowserPro.Core;
using BrowserPro.Models;

namespace BrowserPro.Tests;

public class DataTests
{
    [Fact]
    public void TabGroupsAreCreatedRenamedAndDeletedOnDisk()
    {
        var group = TabGroupManager.Create("Công việc", unchecked((int)0xFF43A047));
        TabGroupManager.Rename(group.Id, "Dự án");
        Assert.Equal("Dự án", TabGroupManager.Find(group.Id)?.Name);
        // Reading TabGroupsFile straight from disk checks that Rename is persisted, not just
        // changed in memory.
        var saved = System.Text.Json.JsonSerializer.Deserialize<List<TabGroup>>(File.ReadAllText(AppPaths.TabGroupsFile))!;
        Assert.Equal("Dự án", saved.Single(g => g.Id == group.Id).Name);
        TabGroupManager.Delete(group.Id);
        Assert.Null(TabGroupManager.Find(group.Id));
    }

    [Fact]
    public void ReadingListMarksReadKeepsNotesAndExportsEscapedHtml()
    {
        ReadingListManager.Add("https://doc.example/a", "Bài <a>");
        ReadingListManager.SetNote("https://doc.example/a", "đọc sau");
        ReadingListManager.SetRead("https://doc.example/a", true);
        // Adding the same URL again must leave one entry, since Single throws on two. It must
        // reset IsRead to false and keep the note.
        ReadingListManager.Add("https://doc.example/a", "Bài <a>");
        var entry = ReadingListManager.Entries.Single(e => e.Url == "https://doc.example/a");
        Assert.False(entry.IsRead);
        Assert.Equal("đọc sau", entry.Note);

        string file = Path.Combine(TestEnvironment.Root, "reading.html");
        ReadingListManager.ExportHtml(file);
        // The title's angle brackets must come out HTML-encoded just before the closing anchor tag
        // of the exported link.
        Assert.Contains("&lt;a&gt;</a>", File.ReadAllText(file));
        ReadingListManager.Remove("https://doc.example/a");
        Assert.DoesNotContain(ReadingListManager.Entries, e => e.Url == "https://doc.example/a");
    }

    [Fact]
    public void AFullBackupRestoresTheReadingListAndSitePermissionsAndSettings()
    {
        ReadingListManager.Add("https://backup.example/doc", "Sao lưu");
        SitePermissionsManager.Remember("backup.example", "Camera", true);
        SiteSettingsManager.SetJavaScriptEnabled("backup.example", false);
        string zip = Path.Combine(TestEnvironment.Root, "full-backup.zip");
        BackupManager.CreateFullBackup(zip);
        // Each kind of state is cleared after the zip is written, so the assertions after
        // RestoreFullBackup pass only if the zip carries the reading list, the permissions and the
        // site settings.
        ReadingListManager.Remove("https://backup.example/doc");
        SitePermissionsManager.Forget("backup.example");
        SiteSettingsManager.ResetSite("backup.example");

        BackupManager.RestoreFullBackup(zip);
        Assert.Contains(ReadingListManager.Entries, e => e.Url == "https://backup.example/doc");
        Assert.True(SitePermissionsManager.GetDecision("backup.example", "Camera"));
        Assert.False(SiteSettingsManager.GetOrDefault("backup.example").JavaScriptEnabled);
    }

    [Fact]
    public void SiteNotesAreKeptOnePerHost()
    {
        var note = SiteNotesManager.GetForUrl("https://notes.example/page");
        note.Note = "mật khẩu wifi ở quầy";
        SiteNotesManager.Save(note);
        // A different path with an upper-case host must return the same note, and Load must hold
        // one note for the host. Notes are therefore keyed by the host alone, compared without
        // case.
        Assert.Equal("mật khẩu wifi ở quầy", SiteNotesManager.GetForUrl("https://NOTES.example/other").Note);
        Assert.Single(SiteNotesManager.Load(), n => n.Host == "notes.example");
    }

    [Fact]
    public void PrivacyStatisticsCountPerPageHostAndSurviveFlush()
    {
        PrivacyStatsManager.Record("https://shop.example/cart", "ad");
        PrivacyStatsManager.Record("https://shop.example/", "image");
        // The unparseable address must not throw. Both shop records count toward shop.example
        // whatever their resource type, giving a total of 2.
        PrivacyStatsManager.Record("not a url", "ad");
        // Flush must write the counts to PrivacyStatsFile before Load and the raw file read can
        // see them.
        PrivacyStatsManager.Flush();
        var shop = PrivacyStatsManager.Load().Single(x => x.Host == "shop.example");
        Assert.Equal(2, shop.Total);
        Assert.Contains("shop.example", File.ReadAllText(AppPaths.PrivacyStatsFile));
    }

    [Fact]
    public void SafeBrowsingFlagsDeceptiveAddressesAndEscapesTheWarningPage()
    {
        // The text before '@' is user info, so the real host here is evil.example. The test
        // expects that address and the listed second host to be flagged, while a plain https
        // address and about:blank are not.
        Assert.True(SafeBrowsing.IsDangerous("https://bank.example@evil.example/login"));
        Assert.True(SafeBrowsing.IsDangerous("http://ads.doubleclick.net/x"));
        Assert.False(SafeBrowsing.IsDangerous("https://bank.example/login"));
        Assert.False(SafeBrowsing.IsDangerous("about:blank"));
        // The warning page must HTML-encode the URL it shows.
        Assert.Contains("&lt;script&gt;", SafeBrowsing.BuildWarningPageHtml("https://x.example/<script>"));
    }

    [Fact]
    public void HistoryVisitsAreSearchedAndDeduplicated()
    {
        HistoryManager.AddVisit("https://history.example/", "Lịch sử mẫu");
        HistoryManager.AddVisit("https://history.example/", "Lịch sử mẫu");
        HistoryManager.AddVisit("about:blank", "bỏ qua");
        // Two identical visits must give one search hit, and the search text differs from the
        // title only in letter case. The about:blank visit must not be recorded.
        Assert.Single(HistoryManager.Search("lịch sử mẫu"));
        Assert.DoesNotContain(HistoryManager.Entries, e => e.Url == "about:blank");
    }

    [Fact]
    public void WebsiteDirectoryStoresGroupsSubGroupsAndSites()
    {
        WebsiteDirectoryRepository.SaveGroup(new WebsiteDirectoryGroup { Name = "Nhóm thử", Description = "mô tả", SortOrder = 5 });
        var group = WebsiteDirectoryRepository.GetGroups(true).Single(g => g.Name == "Nhóm thử");
        WebsiteDirectoryRepository.SaveSubGroup(new WebsiteDirectorySubGroup { GroupId = group.Id, Name = "Sub thử" });
        // Single only holds because the group was just created and has no other sub-groups.
        var sub = Assert.Single(WebsiteDirectoryRepository.GetSubGroups(group.Id, true));
        WebsiteDirectoryRepository.SaveItem(new WebsiteDirectoryItem { SubGroupId = sub.Id, DisplayName = "Trang thử", Url = "https://site.example" });
        Assert.Equal("Trang thử", Assert.Single(WebsiteDirectoryRepository.GetItems(sub.Id)).DisplayName);

        // Deleting a group must also remove the items of its sub-groups, even when includeDisabled
        // asks for disabled items too.
        WebsiteDirectoryRepository.DeleteGroup(group.Id);
        Assert.Empty(WebsiteDirectoryRepository.GetItems(sub.Id, includeDisabled: true));
    }

    [Fact]
    public void TheOldestOfTwentyWebsiteDirectoryBackupsIsRestored()
    {
        WebsiteDirectoryRepository.SaveGroup(new WebsiteDirectoryGroup { Name = "Đã sao lưu" });
        string oldest = WebsiteDirectoryRepository.CreateBackup();
        // Backdating the first backup makes it the oldest file. The loop then pads the folder with
        // copies of the current database up to 20 .db files. For example, if 3 files exist, it
        // adds them-3 through them-19, so the restore has to pick the backdated file out of a full
        // folder.
        File.SetLastWriteTimeUtc(oldest, DateTime.UtcNow.AddDays(-1));
        WebsiteDirectoryRepository.SaveGroup(new WebsiteDirectoryGroup { Name = "Sau sao lưu" });
        for (int i = Directory.GetFiles(AppPaths.WebsiteDirectoryBackupRoot, "*.db").Length; i < 20; i++)
            File.Copy(AppPaths.WebsiteDirectoryDbFile, Path.Combine(AppPaths.WebsiteDirectoryBackupRoot, $"them-{i}.db"));

        // The restored database must hold the group saved before the backup and not the one saved
        // after it.
        WebsiteDirectoryRepository.RestoreBackup(oldest);
        var names = WebsiteDirectoryRepository.GetGroups(true).Select(g => g.Name).ToList();
        Assert.Contains("Đã sao lưu", names);
        Assert.DoesNotContain("Sau sao lưu", names);
    }

    [Fact]
    public void AZipWithoutAnIdInstalledTwiceUpdatesOneExtension()
    {
        string folder = Path.Combine(TestEnvironment.Root, "zip-ext");
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "manifest.json"), "{\"manifest_version\":3,\"name\":\"Gói zip\",\"version\":\"1.0\"}");
        string zip = Path.Combine(TestEnvironment.Root, "zip-ext.zip");
        System.IO.Compression.ZipFile.CreateFromDirectory(folder, zip);

        // The manifest has no id field. Installing the same zip twice must reuse one extension id
        // and leave a single installed entry, and the uninstall keeps it from reaching later
        // tests.
        var first = ExtensionManager.InstallFromZip(zip);
        Assert.Equal(first.Id, ExtensionManager.InstallFromZip(zip).Id);
        Assert.Single(ExtensionManager.GetInstalled(), e => e.Manifest.Name == "Gói zip");
        ExtensionManager.Uninstall(first.Id);
    }

    [Fact]
    public void SourceDiffMarksAddedAndRemovedLines()
    {
        // Old lines are html, the first paragraph and the closing tag, and the new ones add the
        // changed paragraph and a br. The expected kinds are common, removed, added, added,
        // common: the removal comes before both additions, and the shared first and last lines are
        // unmarked.
        var diff = SourceDiff.Compare("<html>\n<p>cũ</p>\n</html>", "<html>\n<p>mới</p>\n<br>\n</html>");
        Assert.Equal(new[] { ' ', '-', '+', '+', ' ' }, diff.Select(d => d.Kind));
        Assert.Equal("<p>cũ</p>", diff.Single(d => d.Kind == '-').Line);
    }

    [Fact]
    public void MediaIsRecognisedByExtensionAndContentTypeAndRefreshedOnce()
    {
        // The HLS and video kinds come from the file extension even with an empty content type and
        // a query string. Audio comes from the content type alone, and a script gives null.
        Assert.Equal(DetectedMediaKind.Hls, MediaDetector.TryDetectResponse("https://cdn.example/live/index.m3u8", "", null)!.Kind);
        Assert.Equal(DetectedMediaKind.VideoFile, MediaDetector.TryDetectResponse("https://cdn.example/clip.mp4?x=1", "", null)!.Kind);
        Assert.Equal(DetectedMediaKind.Audio, MediaDetector.TryDetectResponse("https://radio.example/stream", "audio/mpeg", null)!.Kind);
        Assert.Null(MediaDetector.TryDetectResponse("https://cdn.example/app.js", "text/javascript", null));

        var list = new List<DetectedMediaItem>();
        // With 2 as the last argument, the list grows as [a], then [a] again because the repeated
        // URL is refreshed rather than added, then [a,b], then [b,c] as c pushes out the oldest
        // entry.
        MediaDetector.AddOrRefresh(list, MediaDetector.TryDetectResponse("https://cdn.example/a.mp3", "", "https://page.example")!, 2);
        MediaDetector.AddOrRefresh(list, MediaDetector.TryDetectResponse("https://cdn.example/a.mp3", "audio/mpeg", "https://page.example")!, 2);
        MediaDetector.AddOrRefresh(list, MediaDetector.TryDetectResponse("https://cdn.example/b.mp3", "", null)!, 2);
        MediaDetector.AddOrRefresh(list, MediaDetector.TryDetectResponse("https://cdn.example/c.mp3", "", null)!, 2);
        Assert.Equal(new[] { "https://cdn.example/b.mp3", "https://cdn.example/c.mp3" }, list.Select(x => x.Url));
    }

    [Fact]
    public void SeoCrawlerResolvesARelativeCanonicalBeforeComparingIt()
    {
        // The home page's relative canonical resolves to itself, so there is no conflict. The
        // other page's canonical points to the home page, a different URL, so it must be flagged.
        using var server = new PageServer()
            .Add("/g-home.html", "<html><head><title>Nhà</title><link rel=\"canonical\" href=\"g-home.html\"></head><body><a href=\"g-other.html\">khác</a></body></html>")
            .Add("/g-other.html", "<html><head><title>Khác</title><link rel=\"canonical\" href=\"/g-home.html\"></head></html>");
        var summary = SeoCrawlerService.CrawlAsync(server.Root + "g-home.html", 5, 1, null, CancellationToken.None).GetAwaiter().GetResult();
        Assert.False(summary.Pages.Single(p => p.Url.EndsWith("g-home.html")).CanonicalConflict);
        Assert.True(summary.Pages.Single(p => p.Url.EndsWith("g-other.html")).CanonicalConflict);
    }
}
