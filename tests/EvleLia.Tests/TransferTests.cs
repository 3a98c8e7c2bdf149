namespace EvleLia.Tests;

[Collection(AppCollection.Name)]
public class TransferTests
{
    /// <summary>
    /// Attaches a member's invite into the folder through the attach panel.
    /// </summary>
    static Task<string> AttachAsync(AppSession app, TestServer server, string email, string folder) =>
        app.RunAsync("click Menu_AttachProject", $"type AccessToken {server.InviteToken(email)}", "pick " + folder, "click AttachProjectButton");

    /// <summary>
    /// Keeps each status the engine writes from now on; gives how many showed a 3 MiB file part-way
    /// through, with the transfer's bytes done at least as far.
    /// </summary>
    static Func<long> RecordBigFileProgress(AppSession app)
    {
        app.Execute("CREATE TABLE TestProgress (TaskCurrent, TaskMax, MainCurrent)");
        app.Execute("CREATE TRIGGER TestProgressed AFTER UPDATE ON zp_TransferStatus BEGIN INSERT INTO TestProgress VALUES (NEW.TaskCurrent, NEW.TaskMax, NEW.MainCurrent); END");
        return () => (long)app.Scalar("SELECT COUNT(*) FROM TestProgress WHERE TaskMax = 3145728 AND TaskCurrent > 0 AND TaskCurrent < TaskMax AND MainCurrent >= TaskCurrent")!;
    }

    [Fact]
    public async Task MemberDownloadsSharedFilesAndTheirUploadReachesTheOwner()
    {
        await using var server = await TestServer.StartAsync();
        var ownerHome = await TestData.ShareAlphaAsync(server);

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

            // A file the 2-way member changes and one they add are an upload for them; the file
            // progress moves while the big one is sent.
            TestData.Write(folder, "a.txt", "hello again");
            File.WriteAllBytes(Path.Combine(folder, "big.bin"), new byte[3145728]);
            await member.UntilAsync("UploadButton: Upload 3 MB\n");
            var uploadProgress = RecordBigFileProgress(member);
            output = await member.UntilAsync("NOTIFY", "row UploadDownloadList 0 UploadButton");
            Assert.Contains("NOTIFY Pelmerex: Upload for Alpha completed.\n", output);
            Assert.True(uploadProgress() > 0);
        }

        // Once uploaded, it is a download for the owner.
        await using var owner = await AppSession.StartAsync(server, ownerHome);
        await owner.UntilAsync("DownloadButton: Download 3 MB\n", "click Menu_UploadsAndDownloads");
        var summary = await owner.UntilAsync("DownloadItemsCollection[1]", "row UploadDownloadList 0 SummaryButton", "show");
        Assert.Matches(@"\[0\] Label: a.txt\n.*\[0\] Label: Modified\n", summary);
        Assert.Matches(@"\[1\] Label: big.bin\n.*\[1\] Label: New\n", summary);
        Assert.DoesNotContain("DownloadItemsCollection[2]", summary);
        var downloadProgress = RecordBigFileProgress(owner);
        Assert.Contains("NOTIFY Pelmerex: Download for Alpha completed.\n", await owner.UntilAsync("NOTIFY", "click BackToUpDownButton", "row UploadDownloadList 0 DownloadButton"));
        Assert.True(downloadProgress() > 0);
    }

    [Fact]
    public async Task DeniedUploadRollbackAndCriticalErrorAreShown()
    {
        await using var server = await TestServer.StartAsync();
        await TestData.ShareAlphaAsync(server);
        await using var member = await AppSession.StartAsync(server);

        // member1 (1-way) adds a file of its own, and a folder stands where its first download goes.
        var oneWay = TestData.Folder("OneWay");
        Directory.CreateDirectory(Path.Combine(oneWay, "a.txt"));
        await AttachAsync(member, server, "member1@example.com", oneWay);
        await member.UntilAsync("[0] ZPProjectButton DownloadButton: Download 11 B\n");
        TestData.Write(oneWay, "new.txt", "mine");
        await member.UntilAsync("[0] ZPProjectButton UploadButton: Upload 4 B\n");
        var twoWay = TestData.Folder("TwoWay");
        await AttachAsync(member, server, "member2@example.com", twoWay);
        await member.UntilAsync("[1] ZPProjectButton DownloadButton: Download 11 B\n");

        var output = await member.UntilAsync("ALERT", "row UploadDownloadList 0 UploadButton");
        Assert.Contains("ALERT Upload: You have 1-way access to this folder and cannot upload changes. [OK]\n", output);

        // member2's download fails half-way (the server lost sub/b.txt): what was applied stays, the rest stays pending.
        TestData.LoseStoredFile(server, "b.txt");
        await member.UntilAsync("[1] ZPProjectButton DownloadButton: Download 6 B\n", "row UploadDownloadList 1 DownloadButton");
        var token = member.Token(twoWay);
        Assert.Equal(0L, member.Scalar("SELECT LastTransferCritical FROM zp_Project WHERE ProjectUserToken = $t", ("$t", token)));
        Assert.Equal("sub/b.txt", member.Scalar("SELECT group_concat(RelativePath) FROM zp_DownloadItem WHERE ProjectUserToken = $t", ("$t", token)));
        Assert.Equal("a.txt", member.Scalar("SELECT group_concat(RelativePath) FROM zp_FileIndex WHERE ProjectUserToken = $t", ("$t", token)));
        Assert.Equal(["a.txt"], Directory.GetFiles(twoWay, "*", SearchOption.AllDirectories).Select(Path.GetFileName));

        // member1's download cannot put a.txt in place: a critical error disables both buttons.
        // Not awaited: after a critical error the page updates the UI every 100 ms, so the host's
        // commands, which wait for a quiet UI thread, only settle once the app quits.
        var click = member.RunAsync("row UploadDownloadList 0 DownloadButton");
        for (var end = DateTime.UtcNow.AddSeconds(20); !await member.UiAsync(page => page.UploadDownloadAvailable[0].CriticalError); await Task.Delay(200))
            Assert.True(DateTime.UtcNow < end, "no critical error");
        Assert.True(await member.UiAsync(page => page.UploadDownloadAvailable[0] is { UploadData.Enabled: false, DownloadData.Enabled: false } row
            && row.DownloadData.ButtonStyle == page.Resources["ZPArrowButtonError"] && row.UploadData.ButtonStyle == row.DownloadData.ButtonStyle));
        Assert.Equal(1L, member.Scalar("SELECT LastTransferCritical FROM zp_Project WHERE ProjectUserToken = $t", ("$t", member.Token(oneWay))));
        await member.DisposeAsync();
        Assert.DoesNotContain("NOTIFY", await click);
    }

    [Fact]
    public async Task LoginEndedOnTheServerLogsTheAppOut()
    {
        await using var server = await TestServer.StartAsync();
        await using var app = await AppSession.StartAsync(server);
        await app.LogInAsync("owner@example.com");

        using var client = new HttpClient();
        client.DefaultRequestHeaders.Add("VersionToken", AppSession.VersionToken);
        client.DefaultRequestHeaders.Add("LoginToken", (string)app.Scalar("SELECT LoginToken FROM zp_User")!);
        (await client.PostAsync(server.BaseAddress + "api/logout", null)).EnsureSuccessStatusCode();

        var output = await app.UntilAsync("ALERT Logged Out");
        Assert.Contains("ALERT Logged Out: You have been logged out because your login is no longer valid. [OK]\n", output);
        Assert.Contains("Label AccountHolder: Guest User\nButton LogInOut: Log In\n", await app.RunAsync("show"));
        Assert.Equal(0L, app.Scalar("SELECT COUNT(*) FROM zp_User"));
    }
}
