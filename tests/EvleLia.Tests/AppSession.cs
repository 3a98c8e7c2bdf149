using EvleLia.Host;
using Microsoft.Data.Sqlite;

namespace EvleLia.Tests;

/// <summary>
/// One run of the app under the host stand-in, in a home folder of its own whose settings point at
/// the test's server stand-in. Page tests share one collection: MAUI's static state is one per
/// process.
/// </summary>
public sealed class AppSession : IAsyncDisposable
{
    public const string VersionToken = "E517ABE6-51E2-4E63-ACE1-65DCBAA59024";

    public HostSession Host { get; } = new();

    public string Home { get; }

    public string Documents => Path.Combine(Home, "Documents");

    public string DatabasePath => Path.Combine(Documents, "Pelmerex", "PelmerexDB", "PelmerexData.db");

    AppSession(string home) => Home = home;

    /// <summary>
    /// Starts the app. A new home gets the bundled database with the server's address, and the
    /// licence accepted unless acceptLicence is false; settings lists further rows to store first.
    /// </summary>
    public static async Task<AppSession> StartAsync(TestServer? server, string? home = null, bool acceptLicence = true, params (string Name, string Value)[] settings)
    {
        var session = new AppSession(home ?? Directory.CreateTempSubdirectory("pelmerex-home").FullName);
        Environment.SetEnvironmentVariable("HOME", session.Home);
        if (!File.Exists(session.DatabasePath))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(session.DatabasePath)!);
            File.Copy(Path.Combine(AppContext.BaseDirectory, "PelmerexData.db"), session.DatabasePath);
            var rows = new List<(string, string)>(settings);
            if (server != null)
                rows.Add(("STATUSENDPOINT", server.BaseAddress + "PelmerexStatus/PelmerexStatus.asmx"));
            if (acceptLicence)
                rows.Add(("EULA", "accepted"));
            session.SetSettings([.. rows]);
        }
        else
        {
            session.SetSettings(settings);
        }

        await session.Host.StartAsync();
        return session;
    }

    public void SetSettings(params (string Name, string Value)[] settings)
    {
        foreach (var (name, value) in settings)
            Execute("INSERT OR REPLACE INTO zp_Settings (SettingName, SettingValue) VALUES ($name, $value)", ("$name", name), ("$value", value));
    }

    public object? Scalar(string sql, params (string Name, object Value)[] parameters)
    {
        using var command = Command(sql, parameters);
        return command.ExecuteScalar();
    }

    public void Execute(string sql, params (string Name, object Value)[] parameters)
    {
        using var command = Command(sql, parameters);
        command.ExecuteNonQuery();
    }

    SqliteCommand Command(string sql, (string Name, object Value)[] parameters)
    {
        var connection = new SqliteConnection($"Data Source={DatabasePath};Pooling=False");
        connection.Open();
        var command = connection.CreateCommand();
        command.CommandText = sql;
        foreach (var (name, value) in parameters)
            command.Parameters.AddWithValue(name, value);
        command.Disposed += (_, _) => connection.Dispose();
        return command;
    }

    /// <summary>
    /// Runs typed commands one after another and returns all that the host printed.
    /// </summary>
    public async Task<string> RunAsync(params string[] commands)
    {
        var output = string.Empty;
        foreach (var command in commands)
            output += await Host.RunAsync(command);
        return output;
    }

    public async ValueTask DisposeAsync()
    {
        if (!Host.Ended.IsCompleted)
            await Host.RunAsync("quit");
    }
}
