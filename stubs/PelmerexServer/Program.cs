// Stand-in for the Pelmerex status web service (accounts, billing, projects, files, updates) that
// the desktop client calls under STATUSENDPOINT minus "PelmerexStatus/PelmerexStatus.asmx". The
// routes below are its HTTP contract. Nothing here is the real service.
using System.Text;

namespace PelmerexServer;

/// <summary>
/// Starts the server stand-in. Settings (command line --name value, or appsettings):
/// urls, Accounts (seed file), DataFolder (file contents), LatestVersionToken.
/// </summary>
public static class Program
{
    #region Methods

    public static void Main(string[] args) => Create(args).Run();

    /// <summary>
    /// Builds the server stand-in without starting it (tests start it on a free port).
    /// </summary>
    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.WebHost.ConfigureKestrel(options => options.Limits.MaxRequestBodySize = null);
        var config = builder.Configuration;
        var state = new ServerState(
            config["Accounts"] ?? Path.Combine(AppContext.BaseDirectory, "accounts.json"),
            config["DataFolder"] ?? Path.Combine(Path.GetTempPath(), "PelmerexServer", Guid.NewGuid().ToString("N")),
            config["LatestVersionToken"] ?? "E517ABE6-51E2-4E63-ACE1-65DCBAA59024");
        builder.Services.AddSingleton(state);
        var app = builder.Build();

        // Refused calls answer 400 {"error": code}; an out-of-date client is refused on every
        // api call except the update check.
        app.Use(async (context, next) =>
        {
            try
            {
                var path = context.Request.Path.Value ?? string.Empty;
                if (path.StartsWith("/api/", StringComparison.OrdinalIgnoreCase) && !path.Equals("/api/update", StringComparison.OrdinalIgnoreCase)
                    && !string.Equals(context.Request.Headers["VersionToken"], state.LatestVersionToken, StringComparison.OrdinalIgnoreCase))
                {
                    throw new ApiException("OUTOFDATE");
                }

                await next(context);
            }
            catch (ApiException ex)
            {
                context.Response.StatusCode = StatusCodes.Status400BadRequest;
                await context.Response.WriteAsJsonAsync(new { error = ex.Message });
            }
        });

        app.MapGet("/api/update", () => new { latestVersionToken = state.LatestVersionToken });
        app.MapGet("/Pelmerex Updates/{token}/Mac/Pelmerex.pkg", (string token) => token.Equals(state.LatestVersionToken, StringComparison.OrdinalIgnoreCase)
            ? Results.Bytes(Encoding.UTF8.GetBytes($"Pelmerex installer stand-in for version {token}\n"), "application/octet-stream", "Pelmerex.pkg")
            : Results.NotFound());

        app.MapPost("/api/login", (LoginRequest request, HttpContext context) => state.Login(request, Who(context)));
        app.MapPost("/api/logout", (HttpContext context) => state.Logout(Who(context)));
        app.MapGet("/api/user", (HttpContext context) => state.GetUser(Who(context)));
        app.MapPost("/api/sso", (HttpContext context) => state.Sso(Who(context)));

        app.MapPost("/api/projects", (RegisterRequest request, HttpContext context) => state.Register(request, Who(context)));
        app.MapPost("/api/projects/attach", (AttachRequest request, HttpContext context) => state.Attach(request, Who(context)));
        app.MapPost("/api/storage", (StorageRequest request, HttpContext context) => state.Storage(request, Who(context)));
        app.MapPut("/api/links/{projectUserToken}/users", (string projectUserToken, UsersRequest request, HttpContext context) => state.UpdateUsers(projectUserToken, request, Who(context)));
        app.MapDelete("/api/links/{projectUserToken}", (string projectUserToken, HttpContext context) => state.Remove(projectUserToken, Who(context)));

        app.MapPost("/api/links/{projectUserToken}/validate", (string projectUserToken, ValidateRequest request, HttpContext context) => state.Validate(projectUserToken, request, Who(context)));
        app.MapPut("/api/links/{projectUserToken}/file", async (string projectUserToken, string path, DateTime modified, HttpContext context) =>
        {
            using var content = new MemoryStream();
            await context.Request.Body.CopyToAsync(content);
            return state.Upload(projectUserToken, path, modified, content.ToArray(), Who(context));
        });
        app.MapGet("/api/links/{projectUserToken}/file", (string projectUserToken, string path, HttpContext context) =>
        {
            var (content, modified) = state.Download(projectUserToken, path, Who(context));
            context.Response.Headers["Modified"] = modified.ToString("o");
            return Results.Bytes(content, "application/octet-stream");
        });
        app.MapPost("/api/links/{projectUserToken}/deleted", (string projectUserToken, PathsRequest request, HttpContext context) => state.Delete(projectUserToken, request, Who(context)));
        app.MapGet("/api/links/{projectUserToken}/downloads", (string projectUserToken, string? token, HttpContext context) => state.Downloads(projectUserToken, token, Who(context)));
        app.MapPost("/api/links/{projectUserToken}/downloads/done", (string projectUserToken, ItemTokensRequest request, HttpContext context) => state.DownloadsDone(projectUserToken, request, Who(context)));
        app.MapPost("/api/links/{projectUserToken}/activity", (string projectUserToken, ActivityRequest request, HttpContext context) => state.AddActivity(projectUserToken, request, Who(context)));
        app.MapGet("/api/links/{projectUserToken}/activity", (string projectUserToken, HttpContext context) => state.Activity(projectUserToken, Who(context)));
        app.MapGet("/api/realtime", (HttpContext context) => state.Realtime(Who(context)));

        // Test only: the billing stand-in answers unpaid until a test sets the subscription.
        app.MapPost("/test/subscription", (SubscriptionRequest request) => state.SetSubscription(request));

        return app;
    }

    private static Caller Who(HttpContext context) => new(context.Request.Headers["DeviceToken"].ToString(),
        context.Request.Headers["DeviceName"].ToString(), context.Request.Headers["LoginToken"].ToString());

    #endregion
}
