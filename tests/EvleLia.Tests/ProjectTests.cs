/*
 * Covers a folder's life cycle from both the owner's and the members' side: sharing with chosen
 * access, backing up with nobody added, reopening a shared folder, managing it, toggling e-mails,
 * unlinking, attaching from an invite token or link, and first-transfer notices. Each test starts
 * its own test server and usually marks the owner as subscribed before the app starts. It then
 * logs in, builds folders through TestData, and waits for transfers with TransferredAsync before
 * checking anything. Assertions read three sources: the app's printed screen and alerts, the
 * server log of invites, messages and e-mails, and the app's local database tables.
 */
using System.Text.RegularExpressions;

namespace EvleLia.Tests;

/// <summary>
/// The tests run one at a time with the other classes in the same collection.
/// </summary>
[Collection(AppCollection.Name)]
public class ProjectTests
{
    [Fact]
    public async Task SharingInvitesTheUsersUploadsAndShowsTheirAccess()
    {
        await using var server = await TestServer.StartAsync();
        await server.SetSubscriptionAsync("owner@example.com", true);
        // Nested paths in the folder spec create subfolders, so the index later lists sub/b.txt.
        var folder = TestData.Folder("Alpha", ("a.txt", "hello"), ("sub/b.txt", "world!"));
        await using var app = await AppSession.StartAsync(server);
        await app.LogInAsync("owner@example.com");

        // Each pair gives a member and the access radio button chosen for them. The confirmation
        // alert is answered only after its text has been checked.
        var output = await app.ShareAsync(folder, "Please have a look", ("member1@example.com", "OneWayBtn"), ("member2@example.com", "TwoWayBtn"));
        Assert.Contains("ALERT Share Folder: Share this folder with the users added? [Yes/No]\n", output);
        await app.RunAsync("answer yes");
        await app.TransferredAsync(folder);
        // Both members must get an invite whose registration link carries a 36-character access
        // token. The message text is checked only for the first member.
        Assert.Matches(@"INVITE member1@example.com pelmerex://fullregistration\?accesstoken=[0-9a-f-]{36}\n", server.Log);
        Assert.Matches(@"INVITE member2@example.com pelmerex://fullregistration\?accesstoken=[0-9a-f-]{36}\n", server.Log);
        Assert.Contains("MESSAGE member1@example.com: Please have a look\n", server.Log);
        var token = app.Token(folder);
        // The one-way button is stored as ShareType 1 and the two-way button as 2. Ordering the
        // rows by e-mail keeps the concatenated result stable: "...1,...2".
        Assert.Equal("member1@example.com 1,member2@example.com 2", app.Scalar(
            "SELECT group_concat(Email || ' ' || ShareType) FROM (SELECT * FROM zp_ProjectUser WHERE ProjectUserToken = $t ORDER BY Email)", ("$t", token)));
        // The query has no folder filter, so it relies on this being the only folder indexed so
        // far. Relative paths use forward slashes.
        Assert.Equal("a.txt,sub/b.txt", app.Scalar("SELECT group_concat(RelativePath) FROM (SELECT * FROM zp_FileIndex ORDER BY RelativePath)"));

        // The access chosen shows on the summary's users tab.
        output = await app.RunAsync("click Menu_ManageProjects", "row AllProjectsGrid 0 ManageButton", "click TabProjectUsers", "show");
        // The rows follow e-mail order. Each ".*" skips the lines between a member's name and
        // their access label.
        Assert.Matches(@"ProjectUsersList\[0\] Label: Max Member\n.*member1@example.com\n.*\[0\] Label: 1-way\n", output);
        Assert.Matches(@"ProjectUsersList\[1\] Label: Mia Member\n.*member2@example.com\n.*\[1\] Label: 2-way\n", output);

        // A link opens the share page on a folder; with nobody added it is backed up.
        var beta = TestData.Folder("Beta", ("c.txt", "backup"));
        // Opening the share-folder link goes straight to the share page, with Files preselected as
        // the transfer type.
        output = await app.RunAsync($"open pelmerex://sharefolder?folderpath={beta}", "show");
        Assert.Contains($"Label ShareProjectPath: You are about to share {beta}\n", output);
        Assert.Contains("ZPRadioButton TransferTypeFileBtn: Files (checked)\n", output);
        // Backing up with an empty user list asks for confirmation, because only a backup will
        // happen.
        output = await app.UntilAsync("ALERT", "click BackupProjectBtn");
        Assert.Contains("ALERT Back Up Folder: No users were added, so the folder will be backed up only. Continue? [Yes/No]\n", output);
        await app.RunAsync("answer yes");
        await app.TransferredAsync(beta);
        // The count of INVITE lines is still two, so the backup sent no invitations.
        Assert.Equal(2, Regex.Matches(server.Log, "INVITE").Count);
        // The new folder's single file is indexed under its own token.
        Assert.Equal(1L, app.Scalar("SELECT COUNT(*) FROM zp_FileIndex WHERE ProjectUserToken = $t", ("$t", app.Token(beta))));
    }

    [Fact]
    public async Task ReopeningASharedFolderChecksEachUsersAccess()
    {
        await using var server = await TestServer.StartAsync();
        await server.SetSubscriptionAsync("owner@example.com", true);
        var folder = TestData.Folder("Alpha", ("a.txt", "hello"));
        await using var app = await AppSession.StartAsync(server);
        await app.LogInAsync("owner@example.com");
        await app.ShareAsync(folder, "Hi", ("member1@example.com", "OneWayBtn"), ("member2@example.com", "TwoWayBtn"));
        await app.RunAsync("answer yes");
        await app.TransferredAsync(folder);

        // Reopening the folder waits until the second member's two-way access has loaded. No alert
        // may appear along the way.
        var output = await app.UntilAsync("TwoWayBtn: 2-way (checked)", $"open pelmerex://sharefolder?folderpath={folder}");
        Assert.DoesNotContain("ALERT", output);
        output = await app.RunAsync("show");
        Assert.Contains($"Label ShareProjectPath: You are about to share {folder}\n", output);
        // Once the folder is shared, its transfer type can no longer be changed.
        Assert.Contains("ZPRadioButton TransferTypeFileBtn: Files (disabled) (checked)\n", output);
        Assert.Contains("ShareUsersList[0] Entry UserEmail: member1@example.com\nShareUsersList[0] ZPRadioButton OneWayBtn: 1-way (checked)\n", output);
        Assert.Contains("ShareUsersList[1] Entry UserEmail: member2@example.com\nShareUsersList[1] ZPRadioButton OneWayBtn: 1-way\n"
            + "ShareUsersList[1] ZPRadioButton TwoWayBtn: 2-way (checked)\n", output);
        // An empty third row is left for adding another user.
        Assert.Contains("ShareUsersList[2] Entry UserEmail: \n", output);
    }

    [Fact]
    public async Task ManageShowsTheFolderOpensItTogglesEmailsAndUnlinks()
    {
        await using var server = await TestServer.StartAsync();
        await server.SetSubscriptionAsync("owner@example.com", true);
        // Three files across three folder levels: 5 + 6 + 1 bytes give the 12 B total, and sub
        // plus sub/deep give 2 folders, since the root is not counted.
        var folder = TestData.Folder("Gamma", ("a.txt", "hello"), ("sub/b.txt", "world!"), ("sub/deep/c.txt", "x"));
        await using var app = await AppSession.StartAsync(server);
        await app.LogInAsync("owner@example.com");
        // The folder is backed up with no other users, so the users tab below is empty.
        await app.BackUpAsync(folder);
        var token = app.Token(folder);

        var output = await app.RunAsync("click Menu_ManageProjects", "show");
        Assert.Contains($"AllProjectsGrid[0] Label: Gamma\nAllProjectsGrid[0] Label: {folder}\n", output);
        Assert.Contains($"OPEN FOLDER {folder}\n", await app.RunAsync("row AllProjectsGrid 0 ViewButton"));
        // The open-folder link finds the folder by its project token and opens the same path as
        // the view button.
        Assert.Contains($"OPEN FOLDER {folder}\n", await app.RunAsync($"open pelmerex://openfolder?projectUserToken={token}"));

        output = await app.RunAsync("row AllProjectsGrid 0 ManageButton", "show");
        Assert.Contains("Label SummaryProject: Manage Folder - Gamma\n", output);
        Assert.Contains("Label Summary_TotalFolders: 2\nLabel: Files\nLabel Summary_TotalFiles: 3\nLabel: Total size\nLabel Summary_TotalSize: 12 B\n", output);
        Assert.Contains("ProjectUsersList: No one else shares this folder.", await app.RunAsync("click TabProjectUsers", "show"));
        // The activity tab shows the owner's completed upload from the backup.
        Assert.Matches(@"ProjectUserUsageCollection\[0\] Label: owner@example.com\n.*\n.*\[0\] Label: Upload complete\n", await app.RunAsync("click TabProjectActivity", "show"));

        // The send-emails toggle is stored; the server e-mails a transfer's user only while it is on.
        Task<bool> SendEmailsStyled(string key) => app.UiAsync(page => ((VisualElement)page.FindByName("Summary_SendEmails")).Style == page.Resources[key]);
        // Counts the completion e-mails the server logged for the owner.
        int Emails() => Regex.Matches(server.Log, "EMAIL owner@example.com: Upload of Gamma completed\n").Count;
        // Changes a file, waits until the uploads list offers an upload, starts it and waits for
        // the notification. It then returns to the details tab so the next toggle click lands
        // there.
        async Task UploadChangeAsync(string text)
        {
            TestData.Write(folder, "a.txt", text);
            await app.UntilAsync("UploadButton: Upload", "click Menu_UploadsAndDownloads");
            await app.UntilAsync("NOTIFY", "row UploadDownloadList 0 UploadButton");
            await app.RunAsync("click Menu_ManageProjects", "row AllProjectsGrid 0 ManageButton", "click TabProjectDetails");
        }

        Assert.True(await SendEmailsStyled("ZPCheckboxWithTextSelected"));
        // The toggle starts on, and the initial backup already produced one e-mail.
        Assert.Equal(1, Emails());
        await app.RunAsync("click TabProjectDetails", "click Summary_SendEmails");
        // Switching the toggle off is stored as 0 in SendEmails.
        Assert.Equal(0L, app.Scalar("SELECT SendEmails FROM zp_Project WHERE ProjectUserToken = $t", ("$t", token)));
        Assert.True(await SendEmailsStyled("ZPCheckboxWithTextUnselected"));
        await UploadChangeAsync("no e-mail");
        // An upload made while e-mails are off leaves the count at 1.
        Assert.Equal(1, Emails());
        // Clicking again turns e-mails back on, so the next upload raises the count to 2.
        await app.RunAsync("click Summary_SendEmails");
        await UploadChangeAsync("e-mail");
        Assert.Equal(2, Emails());

        // Unlinking asks first; yes removes the folder from the list and its local rows.
        output = await app.RunAsync("click UnlinkProjectButton", "answer no", "show");
        Assert.Contains("ALERT Unlink Folder: Unlink this folder from Pelmerex? The files in the folder stay where they are. [Yes/No]\n", output);
        Assert.Contains("Label SummaryProject: Manage Folder - Gamma\n", output);
        // Answering no kept the summary page open. Answering yes returns to the empty folder list.
        output = await app.RunAsync("click UnlinkProjectButton", "answer yes", "show");
        Assert.Contains("Label ManageProjects_NoAvailable: You have no shared folders yet.\n", output);
        // The sum of the three counts is zero only when the project, file index and activity
        // tables are all empty.
        Assert.Equal(0L, app.Scalar("SELECT (SELECT COUNT(*) FROM zp_Project) + (SELECT COUNT(*) FROM zp_FileIndex) + (SELECT COUNT(*) FROM zp_ProjectActivity)"));
        // Unlinking leaves even the deepest file on disk.
        Assert.True(File.Exists(Path.Combine(folder, "sub", "deep", "c.txt")));
    }

    [Fact]
    public async Task AttachingByTokenOrLinkChecksTheFolder()
    {
        await using var server = await TestServer.StartAsync();
        // The app session is never logged in, so it attaches the folder as an invited member.
        await TestData.ShareAlphaAsync(server);
        await using var app = await AppSession.StartAsync(server);

        // Clicking attach with no token raises an alert before any folder is asked for.
        var output = await app.RunAsync("click Menu_AttachProject", "click AttachProjectButton");
        Assert.Contains("ALERT Attach Folder: Please enter the access token from your invitation. [OK]\n", output);
        var first = TestData.Folder("First");
        await app.RunAsync($"type AccessToken {server.InviteToken("member2@example.com")}", "pick " + first, "click AttachProjectButton");
        await app.UntilAsync("DownloadButton: Download 11 B\n");
        // Owner is 0 because this app is not the owner, and the second member's invite gives
        // ShareType 2.
        Assert.Equal("Alpha 0 2", app.Scalar("SELECT DisplayName || ' ' || Owner || ' ' || ShareType FROM zp_Project WHERE ProjectFolder = $f", ("$f", first)));

        // The parent folder's name ends in a space, which makes the nested folder unusable.
        var spaced = Path.Combine(TestData.Folder("Spaced "), "Second");
        Directory.CreateDirectory(spaced);
        output = await app.RunAsync("click Menu_AttachProject", $"type AccessToken {server.InviteToken("member1@example.com")}",
            "pick " + first, "click AttachProjectButton", "pick " + spaced, "click AttachProjectButton");
        // The already attached folder and the spaced path are each rejected, and no second project
        // row is added.
        Assert.Contains("ALERT Attach Folder: This folder is already in use by Pelmerex. [OK]\n", output);
        Assert.Contains("ALERT Attach Folder: This folder cannot be used: a folder name in its path ends in a space, or the free space of its drive could not be found. [OK]\n", output);
        Assert.Equal(1L, app.Scalar("SELECT COUNT(*) FROM zp_Project"));

        // The invite link asks for a folder until one fits, then downloads into it.
        var second = TestData.Folder("Second");
        // The invite link keeps asking for a folder until one passes the same checks, so three
        // picks produce three prompts.
        output = await app.RunAsync($"open pelmerex://fullregistration?accesstoken={server.InviteToken("member1@example.com")}",
            "pick " + first, "pick " + spaced, "pick " + second);
        Assert.Equal(3, Regex.Matches(output, "PICK FOLDER").Count);
        Assert.Contains("ALERT Attach Folder: This folder is already in use by Pelmerex. [OK]\n", output);
        Assert.Contains("ALERT Attach Folder: This folder cannot be used: a folder name in its path ends in a space, or the free space of its drive could not be found. [OK]\n", output);
        // The member side waits for SYNCDOWN instead of the default transfer marker.
        await app.TransferredAsync(second, "SYNCDOWN");
        Assert.Equal("world!", File.ReadAllText(Path.Combine(second, "sub", "b.txt")));
        // The first member's invite gives ShareType 1.
        Assert.Equal("Alpha 0 1", app.Scalar("SELECT DisplayName || ' ' || Owner || ' ' || ShareType FROM zp_Project WHERE ProjectFolder = $f", ("$f", second)));
    }

    [Fact]
    public async Task FirstTransferOfANewFolderIsReported()
    {
        await using var server = await TestServer.StartAsync();
        await server.SetSubscriptionAsync("owner@example.com", true);
        // The owner session is disposed before the member session starts.
        await using (var owner = await AppSession.StartAsync(server))
        {
            await owner.LogInAsync("owner@example.com");
            await owner.ShareAsync(TestData.Folder("Alpha", ("a.txt", "hello")), "Hi", ("member1@example.com", "OneWayBtn"));
            // Answering yes to the share confirmation starts the first upload, which raises the
            // congratulation notice.
            Assert.Contains("NOTIFY Pelmerex: Congratulations on your first upload.\n", await owner.UntilAsync("NOTIFY", "answer yes"));
        }

        await using var member = await AppSession.StartAsync(server);
        var folder = TestData.Folder("Member");
        // After the download completes, the app opens the member's folder, so waiting for OPEN
        // FOLDER covers the whole attach.
        var output = await member.UntilAsync("OPEN FOLDER", $"open pelmerex://fullregistration?accesstoken={server.InviteToken("member1@example.com")}", "pick " + folder);
        Assert.Contains("NOTIFY Pelmerex: Download for Alpha completed.\n", output);
        Assert.Contains($"OPEN FOLDER {folder}\n", output);
    }
}
