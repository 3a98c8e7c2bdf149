using System.Net.Http.Json;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using PelmerexServer;

namespace EvleLia.Tests;

/// <summary>
/// The server stand-in on 127.0.0.1 with a free port, its printed lines kept for the test.
/// </summary>
public sealed class TestServer : IAsyncDisposable
{
    readonly WebApplication _app;
    readonly StringWriter _log = new();

    TestServer(WebApplication app) => _app = app;

    public string BaseAddress { get; private set; } = string.Empty;

    public string Log { get { lock (_log) return _log.ToString(); } }

    public static async Task<TestServer> StartAsync(string? latestVersionToken = null)
    {
        // Port 0 lets the system choose a free port, so servers in one run do not clash, and each
        // gets a new temporary data folder.
        var args = new List<string> { "--urls", "http://127.0.0.1:0", "--DataFolder", Directory.CreateTempSubdirectory("pelmerex-server").FullName, "--Logging:LogLevel:Default", "Warning" };
        if (latestVersionToken != null)
            args.AddRange(["--LatestVersionToken", latestVersionToken]);
        var server = new TestServer(PelmerexServer.Program.Create([.. args]));
        server._app.Services.GetRequiredService<ServerState>().Log = TextWriter.Synchronized(server._log);
        await server._app.StartAsync();
        // The real port is only known after start, so the address is read from the server's
        // address feature. It is given one trailing slash for the relative paths appended later.
        var address = server._app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
        server.BaseAddress = address.TrimEnd('/') + "/";
        return server;
    }

    /// <summary>
    /// The access token of the last invite printed for the e-mail.
    /// </summary>
    public string InviteToken(string email) =>
        Regex.Matches(Log, $@"INVITE {Regex.Escape(email)} pelmerex://fullregistration\?accesstoken=(\S+)").Last().Groups[1].Value;

    /// <summary>
    /// The billing stand-in's test-only call.
    /// </summary>
    public async Task SetSubscriptionAsync(string email, bool active)
    {
        using var client = new HttpClient();
        (await client.PostAsJsonAsync(BaseAddress + "test/subscription", new { email, active })).EnsureSuccessStatusCode();
    }

    public async ValueTask DisposeAsync() => await _app.DisposeAsync();
}
