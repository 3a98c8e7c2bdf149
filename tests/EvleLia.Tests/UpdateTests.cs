/*
 * Checks how the app finds and handles newer versions. It covers the update check against a
 * server's latest token, the start and About prompts, a failed download, an out-of-date answer
 * whose check fails, and an out-of-date login that downloads the installer and quits. Servers
 * started with NewerVersionToken report a newer release, while one test uses a bare WebApplication
 * that refuses every call. Login goes through AccountTests.SubmitLoginAsync, and results are read
 * from printed output, stored rows and files under Documents/Pelmerex/PelmerexTemp/Update.
 */
using LorraLix.Data;
using LorraLix.Exceptions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using PelmerexLink.Product;
using PelmerexLink.User;
using static EvleLia.Tests.AccountTests;

namespace EvleLia.Tests;

[Collection(AppCollection.Name)]
public class UpdateTests
{
    const string NewerVersionToken = "11111111-2222-3333-4444-555555555555";
    const string StartPrompt = "ALERT Check for Updates: A new version of Pelmerex is available. Do you want to update now? [Yes/No]";

    [Fact]
    public async Task UpdateCheckComparesLatestTokenAndOutOfDateAnswerIsRaised()
    {
        await using var server = await TestServer.StartAsync();
        await using var newerServer = await TestServer.StartAsync(NewerVersionToken);
        await using var app = await AppSession.StartAsync(server);
        var checker = app.Service<IUpdateChecker>();
        var settings = app.Service<ISettingsLoader>().LoadSettings();

        // The default server reports no newer token, so no update is required. Pointing the status
        // endpoint at newerServer then returns NewerVersionToken as the target.
        Assert.False((await checker.CheckForUpdateAsync(settings)).UpdateRequired);

        settings.StatusWebserviceConnection.EndPoint = newerServer.BaseAddress + "PelmerexStatus/PelmerexStatus.asmx";
        var check = await checker.CheckForUpdateAsync(settings);
        Assert.True(check.UpdateRequired);
        Assert.Equal(NewerVersionToken, check.TargetUpdateToken);
        // With the newer server as status endpoint, logging in fails with
        // PelmerexOutOfDateException.
        await Assert.ThrowsAsync<PelmerexOutOfDateException>(() =>
            app.Service<ILoginUser>().LogInAsync("owner@example.com", "owner-pass", settings));
    }

    [Fact]
    public async Task UpdatePromptOnStartAndFromAboutCanBeDeclinedAndAFailedDownloadIsShown()
    {
        var home = Directory.CreateTempSubdirectory("pelmerex-home").FullName;
        var update = Path.Combine(home, "Documents", "Pelmerex", "PelmerexTemp", "Update");
        Directory.CreateDirectory(update);
        // An earlier download left in the update folder is gone by the time the start prompt
        // shows.
        File.WriteAllText(Path.Combine(update, "Pelmerex.pkg"), "an earlier download");
        await using var server = await TestServer.StartAsync(NewerVersionToken);
        await using var app = await AppSession.StartAsync(server, home);

        await app.UntilAsync(StartPrompt);
        Assert.False(Directory.Exists(update));

        var output = await app.RunAsync("answer no", "show");
        Assert.Contains("Button Menu_About: About\n", output);
        Assert.DoesNotContain("Preparing update", output);

        // The About page's Check for Updates raises the same prompt, and declining again keeps the
        // app running with no update folder.
        Assert.Contains(StartPrompt, await app.UntilAsync(StartPrompt, "click Menu_About", "click CheckForUpdatesButton"));
        output = await app.RunAsync("answer no", "show");
        Assert.Contains("Button CheckForUpdatesButton: Check for Updates\n", output);
        Assert.False(app.Host.Ended.IsCompleted);
        Assert.False(Directory.Exists(update));

        // Accepted while the server is gone: the download fails, is shown, and the app goes on.
        await app.UntilAsync(StartPrompt, "click CheckForUpdatesButton");
        // Disposing the server after the prompt makes the accepted download fail; the alert is
        // shown and the page returns to its button.
        await server.DisposeAsync();
        await app.UntilAsync("ALERT Check for Updates: The Pelmerex server could not be reached.", "answer yes");
        output = await app.RunAsync("show");
        Assert.Contains("Button CheckForUpdatesButton: Check for Updates\n", output);
        Assert.DoesNotContain("Preparing update", output);
        Assert.False(app.Host.Ended.IsCompleted);
    }

    [Fact]
    public async Task OutOfDateAnswerWhoseUpdateCheckFailsIsShown()
    {
        // Every call is refused as out of date, and the update check is unavailable.
        await using var server = WebApplication.Create(["--urls", "http://127.0.0.1:0"]);
        // Requests to /api/update get 503 and every other call gets a 400 with OUTOFDATE, so the
        // out-of-date answer leads to an update check that fails.
        server.Run(context => (context.Request.Path == "/api/update" ? Results.StatusCode(503) : Results.BadRequest(new { error = "OUTOFDATE" })).ExecuteAsync(context));
        await server.StartAsync();
        await using var app = await AppSession.StartAsync(null, settings: ("STATUSENDPOINT", server.Urls.First() + "/PelmerexStatus/PelmerexStatus.asmx"));

        // Login and attach both report the failed check as an unreachable server with HTTP 503,
        // and each page keeps its button.
        await SubmitLoginAsync(app, "owner@example.com", "owner-pass", "ALERT Log In: The Pelmerex server could not be reached. HTTP 503 [OK]");
        Assert.Contains("Button LoginButton: Log In\n", await app.RunAsync("show"));

        var output = await app.UntilAsync("ALERT", "click Menu_AttachProject", "type AccessToken token", "pick " + TestData.Folder("Beta"), "click AttachProjectButton");
        Assert.Contains("ALERT Attach Folder: The Pelmerex server could not be reached. HTTP 503 [OK]", output);
        Assert.Contains("Button AttachProjectButton: Attach Folder\n", await app.RunAsync("show"));
    }

    [Fact]
    public async Task OutOfDateLoginDownloadsInstallerAndQuits()
    {
        await using var server = await TestServer.StartAsync(NewerVersionToken);
        await using var app = await AppSession.StartAsync(server);
        await app.UntilAsync(StartPrompt);
        await app.RunAsync("answer no");

        await SubmitLoginAsync(app, "owner@example.com", "owner-pass",
            "ALERT Log In: This version of Pelmerex is out of date. Do you want to update now? [Yes/No]");
        // No user row is stored when the login is answered as out of date.
        Assert.Null(app.Scalar("SELECT Email FROM zp_User"));
        await app.RunAsync("answer yes");
        await app.Host.Ended.WaitAsync(TimeSpan.FromSeconds(20));

        using var client = new HttpClient();
        // %20 escapes the space in the download path, and the saved Pelmerex.pkg must match these
        // bytes exactly.
        var installer = await client.GetByteArrayAsync($"{server.BaseAddress}Pelmerex%20Updates/{NewerVersionToken}/Mac/Pelmerex.pkg");
        Assert.Equal(installer, File.ReadAllBytes(Path.Combine(app.Documents, "Pelmerex", "PelmerexTemp", "Update", "Pelmerex.pkg")));
        var output = await app.RunAsync("show");
        Assert.Contains("Preparing update…", output);
        Assert.DoesNotContain("Menu_About", output);
    }
}
