using PelmerexLink.Authentication;
using PelmerexLink.Models;
using PelmerexLink.Projects;

namespace EvleLia.Tests;

/// <summary>
/// Tests in one xUnit collection never run in parallel with each other, so these do not overlap the
/// other AppCollection tests.
/// </summary>
[Collection(AppCollection.Name)]
public class RuleTests
{
    [Fact]
    public async Task PathRulesRefuseFoldersWithTheirMessages()
    {
        await using var server = await TestServer.StartAsync();
        await server.SetSubscriptionAsync("owner@example.com", true);
        var folder = TestData.Folder("Alpha", ("sub/b.txt", "world!"));
        await using var app = await AppSession.StartAsync(server);
        await app.LogInAsync("owner@example.com");
        await app.BackUpAsync(folder);

        var paths = app.Service<IAuthenticatePath>();
        Assert.Equal(PathAuthentication.Allowed, await paths.AuthenticateAsync(folder));
        Assert.Equal(PathAuthentication.Allowed, await paths.AuthenticateAsync(TestData.Folder("Fresh")));
        // HasParentFolder is the answer both for a folder inside the shared one and for the folder
        // that contains it.
        Assert.Equal(PathAuthentication.HasParentFolder, await paths.AuthenticateAsync(Path.Combine(folder, "sub")));
        Assert.Equal(PathAuthentication.HasParentFolder, await paths.AuthenticateAsync(Path.GetDirectoryName(folder)!));
        // Home, Documents, Documents/Pelmerex/PelmerexTemp, a system folder, the root and a path
        // that does not exist are all refused as RestrictedPath.
        foreach (var restricted in new[] { app.Home, Path.Combine(app.Documents, "Pelmerex", "PelmerexTemp"), app.Documents, "/usr/share", "/", Path.Combine(folder, "missing") })
            Assert.Equal(PathAuthentication.RestrictedPath, await paths.AuthenticateAsync(restricted));

        // Both refused picks leave their alerts in the same output, and the path label still shows
        // its prompt after them.
        var output = await app.RunAsync("click Menu_ShareProject", "click BrowseButton", "pick " + Path.Combine(folder, "sub"), "click BrowseButton", "pick " + app.Home, "show");
        Assert.Contains("ALERT Share Folder: This folder holds a folder that is already shared. [OK]\n", output);
        Assert.Contains("ALERT Share Folder: This folder cannot be shared. [OK]\n", output);
        Assert.Contains("Label ShareProjectPath: Choose a folder to share.\n", output);

        // Another user of this device may not share the owner's folder.
        await app.UntilAsync("Guest User", "click LogInOut", "answer yes");
        await app.LogInAsync("member1@example.com");
        // For a second user the owner's folder answers FolderAlreadyExist instead of Allowed, and
        // the UI reports it as shared by another owner.
        Assert.Equal(PathAuthentication.FolderAlreadyExist, await paths.AuthenticateAsync(folder));
        output = await app.RunAsync("click Menu_ShareProject", "click BrowseButton", "pick " + folder);
        Assert.Contains("ALERT Share Folder: This folder is shared by another owner. [OK]\n", output);
    }

    [Fact]
    public async Task StorageDeficitOffersTheOwnerAPurchaseAndTellsOthers()
    {
        await using var server = await TestServer.StartAsync();
        await server.SetSubscriptionAsync("other@example.com", true);
        await server.SetSubscriptionAsync("owner@example.com", true);
        var big = TestData.Folder("Big");
        // 2 << 20 is 2,097,152 bytes (2 MiB). Against the 1 MiB allowance that leaves 1 MiB short,
        // which the alert prints as 1 MB.
        using (var file = File.Create(Path.Combine(big, "big.bin")))
            file.SetLength(2 << 20);
        await using var app = await AppSession.StartAsync(server);
        await app.LogInAsync("other@example.com");

        // other@example.com's account allows 1 MiB.
        await app.ShareAsync(big, "");
        var output = await app.UntilAsync("ALERT Share Folder", "answer yes");
        Assert.Contains("ALERT Share Folder: Your account needs 1 MB more of storage. Do you want to buy more? [Purchase/Cancel]\n", output);
        output = await app.UntilAsync("OPEN URL", "answer yes");
        // Choosing Purchase opens the account page. The URL carries a fresh 36-character command
        // token plus the stored login and device tokens, read back from zp_User and zp_Settings.
        Assert.Matches($@"OPEN URL https://127\.0\.0\.1:5080/account/appsso\?commandtoken=[0-9a-f-]{{36}}&logintoken={app.Scalar("SELECT LoginToken FROM zp_User")}&devicetoken={app.Scalar("SELECT SettingValue FROM zp_Settings WHERE SettingName = 'DEVICETOKEN'")}\n", output);
        // A second try answered with Cancel opens no URL, and since neither try went ahead
        // zp_Project stays empty.
        output = await app.UntilAsync("ALERT Share Folder", "click BackupProjectBtn", "answer yes");
        Assert.DoesNotContain("OPEN URL", output + await app.RunAsync("answer no"));
        Assert.Equal(0L, app.Scalar("SELECT COUNT(*) FROM zp_Project"));

        // A member of an account is only told; the team allows 1 GiB.
        using (var file = File.Create(Path.Combine(big, "huge.bin")))
            file.SetLength(2L << 30);
        await app.UntilAsync("Guest User", "click LogInOut", "answer yes");
        await app.LogInAsync("member1@example.com");
        await app.ShareAsync(big, "");
        output = await app.UntilAsync("ALERT Share Folder", "answer yes");
        // The folder now holds 2 GiB plus 2 MiB against a 1 GiB team allowance. The shortfall is
        // 2,147,483,648 + 2,097,152 − 1,073,741,824 = 1,075,838,976 bytes, printed as a plain byte
        // count with only an OK button for a member.
        Assert.Contains($"ALERT Share Folder: The account needs {(2L << 30) + (2 << 20) - (1L << 30)} more of storage. Please ask the owner of your account. [OK]\n", output);
        Assert.Equal(0L, app.Scalar("SELECT COUNT(*) FROM zp_Project"));
    }

    [Fact]
    public async Task ChangesCountNewModifiedDeletedFilesAndUnityLeavesOutItsFolders()
    {
        await using var server = await TestServer.StartAsync();
        await server.SetSubscriptionAsync("owner@example.com", true);
        var folder = TestData.Folder("Delta", ("a.txt", "aaa"), ("b.txt", "bbb"), ("c.txt", "ccc"));
        await using var app = await AppSession.StartAsync(server);
        await app.LogInAsync("owner@example.com");
        await app.BackUpAsync(folder);
        var token = app.Token(folder);

        // a.txt grows to 4 bytes, b.txt is deleted, c.txt keeps its 3 bytes but gets a new write
        // time, and d/e.txt appears. A changed write time alone is enough to list c.txt as
        // Modified.
        TestData.Write(folder, "a.txt", "aaaa");
        File.Delete(Path.Combine(folder, "b.txt"));
        File.SetLastWriteTimeUtc(Path.Combine(folder, "c.txt"), new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc));
        TestData.Write(folder, "d/e.txt", "ee");
        // The total of 10 is the same figure the upload button later shows as 10 B.
        Assert.Equal(4 + 1 + 3 + 2, app.Service<IProjectStorageChangeLocal>().GetTotalSize(token));
        var items = await app.Service<IProjectUploadItemsRetrieve>().RetrieveAsync(new ProjectModel { ProjectUserToken = token });
        Assert.Equal(["a.txt Modified 4", "b.txt Deleted 3", "c.txt Modified 3", "d/e.txt New 2"], items.Select(item => $"{item.RelativePath} {item.Status} {item.Size}"));

        // The page lists the same items to upload.
        await app.UntilAsync("UploadButton: Upload 10 B\n", "click Menu_UploadsAndDownloads");
        var output = await app.UntilAsync("UploadItemsCollection[3]", "row UploadDownloadList 0 SummaryButton", "show");
        // The deleted b.txt lists its size as N/A on the page, though the service item reports 3.
        Assert.Matches(@"UploadItemsCollection\[1\] Label: b.txt\n.*\[1\] Label: Deleted\n.*\[1\] Label: N/A\n", output);
        Assert.Matches(@"UploadItemsCollection\[3\] Label: d/e.txt\n.*\[3\] Label: New\n.*\[3\] Label: 2 B\n", output);

        // A Unity project leaves out its Library and Temp folders; a plain folder is no Unity project.
        var game = TestData.Folder("Game", ("Assets/player.cs", "class P {}"), ("ProjectSettings/p.asset", "p"), ("Library/cache.bin", "cache"), ("Temp/t.tmp", "t"));
        // With the Unity type chosen before backing up, Library and Temp are left out of
        // zp_FileIndex, so only the Assets and ProjectSettings files are indexed, shown in path
        // order.
        await app.RunAsync("click Menu_ShareProject", "click BrowseButton", "pick " + game, "click TransferTypeUnityBtn", "click BackupProjectBtn");
        await app.RunAsync("answer yes");
        await app.TransferredAsync(game);
        var unity = app.Token(game);
        Assert.Equal("Assets/player.cs,ProjectSettings/p.asset", app.Scalar(
            "SELECT group_concat(RelativePath) FROM (SELECT * FROM zp_FileIndex WHERE ProjectUserToken = $t ORDER BY RelativePath)", ("$t", unity)));
        TestData.Write(game, "Library/more.bin", "more");
        // A file written under the left-out Library folder adds nothing to the pending size.
        Assert.Equal(0L, app.Service<IProjectStorageChangeLocal>().GetTotalSize(unity));
        // A folder holding only a.txt is refused when the Unity type is chosen.
        output = await app.RunAsync("click Menu_ShareProject", "click BrowseButton", "pick " + TestData.Folder("Plain", ("a.txt", "a")), "click TransferTypeUnityBtn", "click BackupProjectBtn");
        Assert.Contains("ALERT Share Folder: This folder is not a Unity project. [OK]\n", output);
    }
}
