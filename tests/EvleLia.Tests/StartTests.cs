/*
 * Checks the app's start-up path. It covers the licence page on a fresh home, quitting on decline,
 * the update page when the stored version settings are older, and the fixed window size and device
 * token. Tests read stored settings through AppSession and restart a second session on the same
 * home folder to prove what was kept.
 */
namespace EvleLia.Tests;

[Collection(AppCollection.Name)]
public class StartTests
{
    /// <summary>
    /// Seeded as the stored VERSIONTOKEN so it differs from AppSession.VersionToken and the update
    /// page is shown.
    /// </summary>
    const string OldVersionToken = "0A0A0A0A-0000-0000-0000-000000000000";

    [Fact]
    public async Task FreshStartShowsLicenceAndAcceptingOpensMainPage()
    {
        await using var server = await TestServer.StartAsync();
        await using var app = await AppSession.StartAsync(server, acceptLicence: false);

        Assert.Contains("PAGE EULAPage", await app.RunAsync("show"));
        var output = await app.RunAsync("click AcceptButton", "show");

        Assert.Contains("PAGE MainPage", output);
        Assert.Contains("Guest User", output);
        // Accepting stores a non-empty EULA setting; the restart on the same home then opens the
        // main page directly.
        Assert.NotEqual(string.Empty, app.Setting("EULA"));

        // The acceptance is kept: a restart goes straight to the main page.
        await app.DisposeAsync();
        await using var again = await AppSession.StartAsync(server, app.Home);
        Assert.Contains("PAGE MainPage", await again.RunAsync("show"));
    }

    [Fact]
    public async Task DecliningLicenceQuits()
    {
        await using var server = await TestServer.StartAsync();
        await using var app = await AppSession.StartAsync(server, acceptLicence: false);

        Assert.Contains("QUIT", await app.RunAsync("click DeclineButton"));
        // Waits at most ten seconds for the host to end; Task.WaitAsync throws TimeoutException if
        // it does not.
        await app.Host.Ended.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal(string.Empty, app.Setting("EULA"));
    }

    [Fact]
    public async Task OlderVersionTokenOpensUpdatePageWhichStoresVersionAndGoesOn()
    {
        await using var server = await TestServer.StartAsync();
        await using var app = await AppSession.StartAsync(server, null, false, ("VERSIONTOKEN", OldVersionToken), ("VERSIONNO", "0.9.0"));

        // The licence is not accepted yet: the update page goes on to it.
        Assert.Contains("PAGE EULAPage", await app.UntilAsync("PAGE EULAPage"));
        // The update page replaces the old token and 0.9.0 with the running version's token and
        // 1.0.0.
        Assert.Equal(AppSession.VersionToken, app.Setting("VERSIONTOKEN"));
        Assert.Equal("1.0.0", app.Setting("VERSIONNO"));
        await app.DisposeAsync();

        // Accepted: on to the main page.
        await using var again = await AppSession.StartAsync(server, app.Home, true, ("VERSIONTOKEN", OldVersionToken), ("VERSIONNO", "0.9.0"), ("EULA", "accepted"));
        await again.UntilAsync("PAGE MainPage");
        Assert.Equal(AppSession.VersionToken, again.Setting("VERSIONTOKEN"));
        Assert.Equal("1.0.0", again.Setting("VERSIONNO"));
    }

    [Fact]
    public async Task StartOpensFixedWindowAndKeepsDeviceToken()
    {
        await using var server = await TestServer.StartAsync();
        await using var app = await AppSession.StartAsync(server);

        var window = Microsoft.Maui.Controls.Application.Current!.Windows[0];
        // Width, minimum and maximum are all 1333 by 978, so the window cannot be resized.
        Assert.Equal([1333d, 978d, 1333d, 978d, 1333d, 978d],
            [window.Width, window.Height, window.MinimumWidth, window.MinimumHeight, window.MaximumWidth, window.MaximumHeight]);

        var token = app.Setting("DEVICETOKEN");
        Assert.True(Guid.TryParse(token, out _), token);
        var about = await app.RunAsync("click Menu_About", "show");
        Assert.Contains($"Label About_DeviceID: {token}\n", about);
        Assert.Contains($"Label About_Version: 1.0.0 ({AppSession.VersionToken})\n", about);
        await app.DisposeAsync();

        await using var again = await AppSession.StartAsync(server, app.Home);
        Assert.Equal(token, again.Setting("DEVICETOKEN"));
        // The restart reuses the stored device token and adds no second row.
        Assert.Equal(1L, again.Scalar("SELECT COUNT(*) FROM zp_Settings WHERE SettingName = 'DEVICETOKEN'"));
    }
}
