/*
 * Tests the shortcut list kept by ShortUrlManager: ordering and moves, word search with favourite
 * and enabled filters, JSON import with merge, and backups. The manager is static and writes its
 * list to the shared data file. For that reason, each test first removes every existing item with
 * RemoveMany.
 */
using System.Text;
using BrowserPro.Core;
using BrowserPro.Models;

namespace BrowserPro.Tests;

public class ShortUrlTests
{
    /// <summary>
    /// Builds an entry with only a name, an address and an optional group, leaving other fields at
    /// their defaults.
    /// </summary>
    private static ShortUrlEntry Entry(string name, string url, string? group = null) => new() { Name = name, Url = url, Group = group };

    [Fact]
    public void AddedShortcutsKeepTheirOrderAndMoveBeforeAnother()
    {
        ShortUrlManager.RemoveMany(ShortUrlManager.Items.Select(x => x.Id));
        ShortUrlManager.Add(Entry("Một", "https://mot.example"));
        ShortUrlManager.Add(Entry("Hai", "https://hai.example"));
        ShortUrlManager.Add(Entry("Ba", "https://ba.example"));
        var ids = ShortUrlManager.Items.Select(x => x.Id).ToList();

        // Starting from Một, Hai, Ba, moving Ba before Một gives Ba, Một, Hai.
        ShortUrlManager.MoveBefore(ids[2], ids[0]);
        Assert.Equal(new[] { "Ba", "Một", "Hai" }, ShortUrlManager.Items.Select(x => x.Name));
        // Ba is already first, so moving it by -1 keeps it at index 0.
        ShortUrlManager.Move(ids[2], -1);
        Assert.Equal("Ba", ShortUrlManager.Items[0].Name);
        ShortUrlManager.MoveToBottom(ids[2]);
        // After Ba goes to the bottom, the Order values are renumbered 0, 1, 2 to match list
        // positions.
        Assert.Equal(new[] { 0, 1, 2 }, ShortUrlManager.Items.Select(x => x.Order));
        Assert.Equal("Ba", ShortUrlManager.Items[2].Name);
        Assert.Contains("https://ba.example", File.ReadAllText(AppPaths.ShortUrlsFile));
    }

    [Fact]
    public void SearchMatchesEveryWordAndFiltersFavouritesAndDisabled()
    {
        ShortUrlManager.RemoveMany(ShortUrlManager.Items.Select(x => x.Id));
        ShortUrlManager.Add(Entry("Tin tức", "https://news.example/vn", "Đọc"));
        ShortUrlManager.Add(Entry("Thư", "https://mail.example", "Công việc"));
        var mail = ShortUrlManager.Items.Single(x => x.Name == "Thư");
        ShortUrlManager.SetFavorite(new[] { mail.Id }, true);

        // "news" matches the address and "đọc" matches the group "Đọc" regardless of case, and
        // both words must match. The empty query shows that the second flag limits results to
        // favourites. The third flag, when true, leaves out disabled items.
        Assert.Equal("Tin tức", Assert.Single(ShortUrlManager.Search("news đọc", false, true)).Name);
        Assert.Equal("Thư", Assert.Single(ShortUrlManager.Search("", true, true)).Name);
        ShortUrlManager.SetEnabled(new[] { mail.Id }, false);
        Assert.Empty(ShortUrlManager.Search("mail", false, true));
        Assert.Single(ShortUrlManager.Search("mail", false, false));
        // Groups come back sorted, with "Công việc" before "Đọc".
        Assert.Equal(new[] { "Công việc", "Đọc" }, ShortUrlManager.Groups());
    }

    [Fact]
    public void ImportSkipsBadEntriesAndMergeKeepsExistingAddresses()
    {
        ShortUrlManager.RemoveMany(ShortUrlManager.Items.Select(x => x.Id));
        ShortUrlManager.Add(Entry("Có sẵn", "https://co-san.example"));
        string file = Path.Combine(TestEnvironment.Root, "import.json");
        File.WriteAllText(file, "[{\"Name\":\"Mới\",\"Url\":\"https://moi.example\"}, 42, {\"Name\":\"Trùng\",\"Url\":\"https://co-san.example\"}, {\"Name\":\"Không địa chỉ\",\"Url\":\"\"}]", Encoding.UTF8);

        // Of the four entries, only "Mới" counts: 42 is not an object, "Trùng" repeats an existing
        // address, and the last one has an empty address.
        Assert.Equal(1, ShortUrlManager.ImportFrom(file, merge: true));
        Assert.Equal(new[] { "Có sẵn", "Mới" }, ShortUrlManager.Items.Select(x => x.Name));

        File.WriteAllText(file, "{\"không phải\": 1}");
        // A top-level object instead of an array throws InvalidDataException, and the two existing
        // items remain.
        Assert.Throws<InvalidDataException>(() => ShortUrlManager.ImportFrom(file, merge: false));
        Assert.Equal(2, ShortUrlManager.Items.Count);
    }

    [Fact]
    public void BackupRestoresTheListAsItWas()
    {
        ShortUrlManager.RemoveMany(ShortUrlManager.Items.Select(x => x.Id));
        ShortUrlManager.Add(Entry("Giữ lại", "https://giu.example"));
        // CreateBackup returns the backup file's full path, which ListBackups later reports.
        string backup = ShortUrlManager.CreateBackup("manual");
        ShortUrlManager.RemoveMany(ShortUrlManager.Items.Select(x => x.Id));
        Assert.Empty(ShortUrlManager.Items);

        ShortUrlManager.RestoreBackup(backup);
        Assert.Equal("Giữ lại", Assert.Single(ShortUrlManager.Items).Name);
        Assert.Contains(ShortUrlManager.ListBackups(), f => f.FullName == backup);
    }
}
