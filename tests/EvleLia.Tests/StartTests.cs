namespace EvleLia.Tests;

[Collection(AppCollection.Name)]
public class StartTests
{
    [Fact]
    public async Task FreshStartShowsLicenceAndAcceptingOpensMainPage()
    {
        await using var server = await TestServer.StartAsync();
        await using var app = await AppSession.StartAsync(server, acceptLicence: false);

        Assert.Contains("PAGE EULAPage", await app.RunAsync("show"));
        var output = await app.RunAsync("click AcceptButton", "show");

        Assert.Contains("PAGE MainPage", output);
        Assert.Contains("Guest User", output);
        Assert.NotEqual(string.Empty, app.Scalar("SELECT SettingValue FROM zp_Settings WHERE SettingName = 'EULA'"));
    }
}
