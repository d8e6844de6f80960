/*
 * Covers startup recovery and stored sessions. A running marker with no clean-exit mark reads as a
 * crash, and a crash snapshot copies the saved session. Named sessions can be renamed and copied,
 * and the text of an unreadable named-sessions file is kept in a .corrupt file before the next
 * save. The quick-launch store seeds a built-in alias and counts uses.
 */
using BrowserPro.Core;
using BrowserPro.Models;

namespace BrowserPro.Tests;

public class StartupTests
{
    [Fact]
    public void ARunThatDidNotEndCleanlyLeavesAMarkerAndASnapshot()
    {
        SessionManager.SaveSession(new[] { new SessionTabState { Url = "https://crash.example/" } });
        // The session is saved first, so the snapshot taken next has a session.json containing the
        // crash address.
        StartupRecoveryManager.MarkRunning();
        Assert.True(StartupRecoveryManager.PreviousRunCrashed());
        string snapshot = StartupRecoveryManager.SaveCrashSnapshot();
        Assert.Contains("crash.example", File.ReadAllText(Path.Combine(snapshot, "session.json")));
        StartupRecoveryManager.MarkCleanExit();
        Assert.False(StartupRecoveryManager.PreviousRunCrashed());
        Assert.True(Directory.Exists(StartupRecoveryManager.CreateFreshWebView2ProfileFolder()));
    }

    [Fact]
    public void NamedSessionsAreSavedRenamedAndDuplicated()
    {
        SessionManager.SaveNamed("Sáng", new[] { new SessionTabState { Url = "https://a.example/" }, new SessionTabState { Url = "https://b.example/", IsPinned = true } });
        Assert.True(SessionManager.RenameNamed("Sáng", "Buổi sáng"));
        Assert.True(SessionManager.DuplicateNamed("Buổi sáng", "Bản sao"));
        // The copy keeps both tabs, the pinned one included, and the old name is gone after the
        // rename.
        Assert.Equal(2, SessionManager.FindNamed("Bản sao")!.Tabs.Count);
        Assert.Null(SessionManager.FindNamed("Sáng"));
    }

    [Fact]
    public void AnUnreadableNamedSessionsFileIsKeptAsideBeforeTheNextSave()
    {
        File.WriteAllText(AppPaths.NamedSessionsFile, "[ hỏng");
        SessionManager.SaveNamed("Tối", new[] { new SessionTabState { Url = "https://c.example/" } });
        Assert.Equal("[ hỏng", File.ReadAllText(AppPaths.NamedSessionsFile + ".corrupt"));
        Assert.NotNull(SessionManager.FindNamed("Tối"));
    }

    [Fact]
    public void QuickLaunchSeedsTheBrowserAliasAndCountsUses()
    {
        var brarovo = QuickLaunchRepository.Find("BRAROVO");
        Assert.Equal(QuickLaunchKind.BrowserPro, brarovo!.Kind);

        var site = new QuickLaunchCommand { Alias = "tin", DisplayName = "Tin tức", Target = "news.example", Kind = QuickLaunchKind.Website };
        QuickLaunchRepository.Save(site);
        QuickLaunchRepository.Touch(site.Id);
        QuickLaunchRepository.Touch(site.Id);
        // Two Touch calls on a new command give a UseCount of 2, and GetAll("news") finds the
        // command by its target text.
        Assert.Equal(2, QuickLaunchRepository.Find("tin")!.UseCount);
        Assert.Equal("tin", QuickLaunchRepository.GetAll("news").Single().Alias);

        // GetBool returns the stored false rather than the default of true passed in.
        QuickLaunchRepository.SetBool("AutoLearnApplications", false);
        Assert.False(QuickLaunchRepository.GetBool("AutoLearnApplications", true));
        QuickLaunchRepository.Delete(site.Id);
        Assert.Null(QuickLaunchRepository.Find("tin"));
    }
}
