namespace EvleLia.Tests;

[Collection(AppCollection.Name)]
public class TransferTests
{
    /// <summary>
    /// The owner (own home) shares Alpha with member1 (1-way) and member2 (2-way) and quits; gives
    /// the owner's home and the shared folder.
    /// </summary>
    static async Task<(string Home, string Folder)> ShareAlphaAsync(TestServer server)
    {
        await server.SetSubscriptionAsync("owner@example.com", true);
        var folder = TestData.Folder("Alpha", ("a.txt", "hello"), ("sub/b.txt", "world!"));
        await using var owner = await AppSession.StartAsync(server);
        await owner.LogInAsync("owner@example.com");
        await owner.ShareAsync(folder, "Files", ("member1@example.com", "OneWayBtn"), ("member2@example.com", "TwoWayBtn"));
        await owner.UntilAsync("NOTIFY", "answer yes");
        return (owner.Home, folder);
    }

    /// <summary>
    /// Attaches a member's invite into the folder through the attach panel.
    /// </summary>
    static Task<string> AttachAsync(AppSession app, TestServer server, string email, string folder) =>
        app.RunAsync("click Menu_AttachProject", $"type AccessToken {server.InviteToken(email)}", "pick " + folder, "click AttachProjectButton");

    [Fact]
    public async Task MemberDownloadsSharedFilesAndTheirUploadReachesTheOwner()
    {
        await using var server = await TestServer.StartAsync();
        var (ownerHome, _) = await ShareAlphaAsync(server);

        var folder = TestData.Folder("Member");
        await using (var member = await AppSession.StartAsync(server))
        {
            await AttachAsync(member, server, "member2@example.com", folder);
            await member.UntilAsync("DownloadButton: Download 11 B\n");

            // The items summary lists the files to download on its download tab.
            var output = await member.UntilAsync("sub/b.txt", "row UploadDownloadList 0 SummaryButton", "show");
            Assert.Contains("Label UpDownSummaryProject: Upload & Download Summary - Alpha\n", output);
            Assert.Matches(@"DownloadItemsCollection\[0\] Label: File\n.*\[0\] Label: a.txt\n.*\[0\] Label: New\n.*\[0\] Label: 5 B\n", output);
            Assert.Contains("DownloadItemsCollection[1] Label: sub/b.txt", output);
            Assert.DoesNotContain("UploadItemsCollection", output);

            var progress = await member.RecordAsync("ProgressProjectMainStatus");
            output = await member.UntilAsync("OPEN FOLDER", "click BackToUpDownButton", "row UploadDownloadList 0 DownloadButton");
            Assert.Contains("NOTIFY Pelmerex: Download for Alpha completed.\n", output);
            Assert.Contains($"OPEN FOLDER {folder}\n", output);
            Assert.Contains(progress, text => text.StartsWith("Progress - Downloading") || text == "Progress - Completed");
            Assert.Equal("hello", File.ReadAllText(Path.Combine(folder, "a.txt")));
            Assert.Equal("world!", File.ReadAllText(Path.Combine(folder, "sub", "b.txt")));
            Assert.Contains("UploadDownloadList: There is nothing to upload or download.", await member.UntilAsync("nothing to upload"));

            // A file the 2-way member changes is an upload for them.
            TestData.Write(folder, "a.txt", "hello again");
            await member.UntilAsync("UploadButton: Upload 11 B\n");
            output = await member.UntilAsync("NOTIFY", "row UploadDownloadList 0 UploadButton");
            Assert.Contains("NOTIFY Pelmerex: Upload for Alpha completed.\n", output);
        }

        // Once uploaded, it is a download for the owner.
        await using var owner = await AppSession.StartAsync(server, ownerHome);
        await owner.UntilAsync("DownloadButton: Download 11 B\n", "click Menu_UploadsAndDownloads");
        var summary = await owner.UntilAsync("DownloadItemsCollection[0]", "row UploadDownloadList 0 SummaryButton", "show");
        Assert.Matches(@"\[0\] Label: a.txt\n.*\[0\] Label: Modified\n", summary);
        Assert.DoesNotContain("DownloadItemsCollection[1]", summary);
    }

    [Fact]
    public async Task DeniedUploadCriticalErrorAndRollbackAreShown()
    {
        await using var server = await TestServer.StartAsync();
        await ShareAlphaAsync(server);
        await using var member = await AppSession.StartAsync(server);

        // member1 has 1-way access; a folder stands where the first download goes.
        var oneWay = TestData.Folder("OneWay", ("new.txt", "mine"));
        Directory.CreateDirectory(Path.Combine(oneWay, "a.txt"));
        await AttachAsync(member, server, "member1@example.com", oneWay);
        await member.UntilAsync("UploadButton: Upload 4 B\n");
        var output = await member.UntilAsync("ALERT", "row UploadDownloadList 0 UploadButton");
        Assert.Contains("ALERT Upload: You have 1-way access to this folder and cannot upload changes. [OK]\n", output);
        Assert.Equal(0L, member.Scalar("SELECT COUNT(*) FROM zp_FileIndex"));

        await member.UntilAsync("DownloadButton: Download 11 B\n");
        output = await member.UntilAsync("DownloadButton: Download 11 B (disabled)", "row UploadDownloadList 0 DownloadButton");
        Assert.Contains("UploadButton: Upload 4 B (disabled)", output);
        Assert.DoesNotContain("NOTIFY", output);
        Assert.True(await member.StyledAsync(page => page.UploadDownloadAvailable[0].DownloadData.ButtonStyle is { } style ? new Button { Style = style } : null, "ZPArrowButtonError"));
        Assert.Equal(1L, member.Scalar("SELECT LastTransferCritical FROM zp_Project WHERE ProjectUserToken = $t", ("$t", member.Token(oneWay))));

        // member2's download fails half-way (the server lost sub/b.txt): the applied file stays, the rest stays pending.
        var twoWay = TestData.Folder("TwoWay");
        await AttachAsync(member, server, "member2@example.com", twoWay);
        await member.UntilAsync("UploadDownloadList[1] ZPProjectButton DownloadButton: Download 11 B\n");
        TestData.LoseStoredFile(server, "b.txt");
        output = await member.UntilAsync("UploadDownloadList[1] ZPProjectButton DownloadButton: Download 6 B\n", "row UploadDownloadList 1 DownloadButton");
        var token = member.Token(twoWay);
        Assert.Equal(0L, member.Scalar("SELECT LastTransferCritical FROM zp_Project WHERE ProjectUserToken = $t", ("$t", token)));
        Assert.Equal("sub/b.txt", member.Scalar("SELECT group_concat(RelativePath) FROM zp_DownloadItem WHERE ProjectUserToken = $t", ("$t", token)));
        Assert.Equal("a.txt", member.Scalar("SELECT group_concat(RelativePath) FROM zp_FileIndex WHERE ProjectUserToken = $t", ("$t", token)));
        Assert.Equal(["a.txt"], Directory.GetFiles(twoWay, "*", SearchOption.AllDirectories).Select(Path.GetFileName));
    }

    [Fact]
    public async Task LoginUnknownToTheServerLogsTheAppOut()
    {
        string home;
        await using (var server = await TestServer.StartAsync())
        await using (var app = await AppSession.StartAsync(server))
        {
            await app.LogInAsync("owner@example.com");
            home = app.Home;
        }

        // A new server has never seen the stored login.
        await using var other = await TestServer.StartAsync();
        await using var again = await AppSession.StartAsync(other, home, settings: ("STATUSENDPOINT", other.BaseAddress + "PelmerexStatus/PelmerexStatus.asmx"));
        var output = await again.UntilAsync("ALERT Logged Out");
        Assert.Contains("ALERT Logged Out: You have been logged out because your login is no longer valid. [OK]\n", output);
        Assert.Contains("Label AccountHolder: Guest User\nButton LogInOut: Log In\n", await again.RunAsync("show"));
        Assert.Equal(0L, again.Scalar("SELECT COUNT(*) FROM zp_User"));
    }
}
