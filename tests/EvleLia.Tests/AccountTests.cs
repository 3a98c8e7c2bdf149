/*
 * Runs the account features end to end: each test starts its own test server and app session,
 * drives the UI with scripted text commands (type, click, answer, show), and checks the printed
 * output, alerts and the local database. The tests cover rejected and accepted logins and whether
 * a login survives a restart, how the share menu depends on login and subscription state, when an
 * account-site token is issued, and the About page links. SubmitLoginAsync is internal so other
 * test classes in the assembly can log in the same way.
 */
using System.Text.RegularExpressions;
using LorraLix.Data;
using PelmerexLink.Authentication;
using PelmerexLink.Models;
using PelmerexLink.User;

namespace EvleLia.Tests;

/// <summary>
/// The collection attribute makes xUnit run this class one test at a time alongside the other
/// classes in the same collection.
/// </summary>
[Collection(AppCollection.Name)]
public class AccountTests
{
    /// <summary>
    /// Types the credentials and clicks the login button, then returns the output gathered until
    /// the until text appears. By default it waits for the log-out button, which means a successful
    /// login, so callers that expect another screen must pass their own marker.
    /// </summary>
    internal static Task<string> SubmitLoginAsync(AppSession app, string email, string password, string until = "Button LogInOut: Log Out") =>
        app.UntilAsync(until, $"type Login_Email {email}", $"type Login_Password {password}", "click LoginButton");

    [Fact]
    public async Task LogInThroughPanelIsKeptAcrossRestartAndLogOutEndsIt()
    {
        await using var server = await TestServer.StartAsync();
        await using var app = await AppSession.StartAsync(server);

        // The login button is first clicked with empty fields to raise the missing-input alert. A
        // wrong password then raises the incorrect-credentials alert, and the run stops once
        // "incorrect" is printed.
        var output = await app.UntilAsync("incorrect", "click LogInOut", "click LoginButton",
            "type Login_Email owner@example.com", "type Login_Password wrong", "click LoginButton");
        Assert.Contains("ALERT Log In: Please enter your e-mail address and password. [OK]", output);
        Assert.Contains("ALERT Log In: The e-mail address or password is incorrect. [OK]", output);
        // A failed login must leave no stored user row.
        Assert.Null(app.Scalar("SELECT Email FROM zp_User"));

        // The e-mail field still holds the value typed earlier, so only the password is typed
        // again.
        output = await app.UntilAsync("Log Out", "type Login_Password owner-pass", "click LoginButton", "show");
        Assert.Contains("Label AccountHolder: Olivia Owner\nButton LogInOut: Log Out\n", output);
        Assert.Equal("owner@example.com", app.Scalar("SELECT Email FROM zp_User"));
        // The first session is disposed before a second one starts on the same home directory, so
        // the login must come back from what was stored.
        await app.DisposeAsync();

        await using var again = await AppSession.StartAsync(server, app.Home);
        Assert.Contains("Label AccountHolder: Olivia Owner\nButton LogInOut: Log Out\n", await again.RunAsync("show"));
        Assert.Contains("ALERT Log Out: Do you want to log out? [Yes/No]", await again.UntilAsync("ALERT Log Out", "click LogInOut"));
        // Answering no keeps the user logged in. Only the yes below logs out and empties the user
        // table.
        Assert.Contains("Olivia Owner", await again.RunAsync("answer no", "show"));
        await again.UntilAsync("ALERT Log Out", "click LogInOut");
        Assert.Contains("Label AccountHolder: Guest User\nButton LogInOut: Log In\n", await again.UntilAsync("Guest User", "answer yes"));
        Assert.Equal(0L, again.Scalar("SELECT COUNT(*) FROM zp_User"));
    }

    [Fact]
    public async Task ShareMenuAsksGuestToLogInAndUnsubscribedOwnerToSubscribeUntilRealtimeSubscription()
    {
        await using var server = await TestServer.StartAsync();
        await using var app = await AppSession.StartAsync(server);

        // As a guest, the share page offers the login button in place of any share controls.
        var output = await app.RunAsync("click Menu_About", "click Menu_ShareProject", "show");
        Assert.Contains("Button LoginButton: Log In", output);

        // A member without a subscription is told to ask the owner; only the owner gets the button.
        output = await SubmitLoginAsync(app, "member1@example.com", "member1-pass", "Please ask the owner");
        Assert.DoesNotContain("SubscriptionButton", output);
        await app.UntilAsync("ALERT Log Out", "click LogInOut");
        await app.UntilAsync("Guest User", "answer yes");

        // An owner without a subscription gets the subscribe button but no browse button.
        output = await SubmitLoginAsync(app, "owner@example.com", "owner-pass", "Button SubscriptionButton: Subscribe");
        Assert.DoesNotContain("BrowseButton", output);
        // The subscribe URL takes a fresh 36-character command token. Its login and device tokens
        // must equal the stored LoginToken and the DEVICETOKEN setting.
        var url = Regex.Match(await app.UntilAsync("OPEN URL", "click SubscriptionButton"), @"OPEN URL (\S+)").Groups[1].Value;
        Assert.Matches($"^https://{Regex.Escape(app.Setting("WEBSITEACCOUNTURL"))}/appsso\\?commandtoken=[0-9a-f-]{{36}}" +
            $"&logintoken={app.Scalar("SELECT LoginToken FROM zp_User")}&devicetoken={app.Setting("DEVICETOKEN")}$", url);

        // The subscription starts on the account site; the running app hears of it by realtime data.
        await server.SetSubscriptionAsync("owner@example.com", true);
        // The subscription change arrives asynchronously, so the share page is reopened every 500
        // ms for up to 20 seconds. The loop stops as soon as the browse button shows, and the
        // asserts below fail if it never does.
        for (var end = DateTime.UtcNow.AddSeconds(20); !output.Contains("BrowseButton") && DateTime.UtcNow < end; await Task.Delay(500))
            output = await app.RunAsync("click Menu_About", "click Menu_ShareProject", "show");
        Assert.Contains("Button BrowseButton: Browse", output);
        Assert.DoesNotContain("SubscriptionButton", output);
    }

    [Fact]
    public async Task AccountSiteTokenOnlyForValidLogin()
    {
        await using var server = await TestServer.StartAsync();
        await using var app = await AppSession.StartAsync(server);
        var auto = app.Service<IAuthenticateAutoLogin>();
        var settings = app.Service<ISettingsLoader>().LoadSettings();
        // The user is read again on every call, so the first call below sees the guest state from
        // before the login.
        UserModel User() => app.Service<IRetrieveUser>().RetrieveUserData();

        // Without a login, the request returns LOGINFAIL instead of a GUID token.
        Assert.Equal("LOGINFAIL", await auto.AuthenticateAsync(User(), "mybilling", settings));
        await SubmitLoginAsync(app, "owner@example.com", "owner-pass");
        var user = User();
        Assert.True(Guid.TryParse(await auto.AuthenticateAsync(user, "mybilling", settings), out _));

        // A login token the server does not know gets no account-site token.
        app.Execute("UPDATE zp_User SET LoginToken = $t", ("$t", Guid.NewGuid().ToString()));
        Assert.Equal("LOGINFAIL", await auto.AuthenticateAsync(user, "mybilling", settings));
    }

    [Fact]
    public async Task AboutOpensWebsiteAndSaysUpToDate()
    {
        await using var server = await TestServer.StartAsync();
        await using var app = await AppSession.StartAsync(server);

        // Opening the website and checking for updates run in one pass. The URL opened is built
        // from the WEBSITEURL setting.
        var output = await app.UntilAsync("ALERT Check for Updates", "click Menu_About", "click PelmerexWebsite", "click CheckForUpdatesButton");
        Assert.Contains($"OPEN URL https://{app.Setting("WEBSITEURL")}/\n", output);
        Assert.Contains("ALERT Check for Updates: Pelmerex is up to date. [OK]", output);
    }
}
