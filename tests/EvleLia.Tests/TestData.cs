using System.Reflection;
using EvleLia.Host;
using Microsoft.AspNetCore.Builder;

namespace EvleLia.Tests;

/// <summary>
/// Helpers of the page tests: folders with a few files, waiting for a text, logging in and
/// sharing through the pages, and reading the shown page on the UI thread.
/// </summary>
static class TestData
{
    #region Methods

    /// <summary>
    /// A new folder named name, alone in a temp folder, holding the files (relative path, text).
    /// </summary>
    public static string Folder(string name, params (string Path, string Text)[] files)
    {
        var folder = Path.Combine(Directory.CreateTempSubdirectory("pelmerex-files").FullName, name);
        Directory.CreateDirectory(folder);
        foreach (var (path, text) in files)
            Write(folder, path, text);
        return folder;
    }

    /// <summary>
    /// Writes a file of the folder, with its folders.
    /// </summary>
    public static void Write(string folder, string path, string text)
    {
        var file = Path.Combine(folder, path);
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        File.WriteAllText(file, text);
    }

    /// <summary>
    /// Runs the commands, then shows until text appears; gives all that was printed.
    /// </summary>
    public static async Task<string> UntilAsync(this AppSession app, string text, params string[] commands)
    {
        var output = await app.RunAsync(commands);
        for (var end = DateTime.UtcNow.AddSeconds(30); !output.Contains(text); await Task.Delay(300))
        {
            if (DateTime.UtcNow > end)
                throw new Xunit.Sdk.XunitException($"'{text}' did not appear:\n{output}");
            output += await app.RunAsync("show");
        }
        return output;
    }

    /// <summary>
    /// Logs a seed account in through the login panel (its password is the name before @ plus "-pass").
    /// </summary>
    public static Task<string> LogInAsync(this AppSession app, string email) =>
        app.UntilAsync("LogInOut: Log Out", "click LogInOut", $"type Login_Email {email}", $"type Login_Password {email.Split('@')[0]}-pass", "click LoginButton");

    /// <summary>
    /// Picks the folder on the share page, adds the users (e-mail, OneWayBtn or TwoWayBtn) and the
    /// message, and clicks Share Folder (Back Up Folder without users); gives what was printed up
    /// to the first alert.
    /// </summary>
    public static Task<string> ShareAsync(this AppSession app, string folder, string message, params (string Email, string Access)[] users)
    {
        List<string> commands = ["click Menu_ShareProject", "click BrowseButton", "pick " + folder];
        for (var i = 0; i < users.Length; i++)
            commands.AddRange([$"row ShareUsersList {i} UserEmail {users[i].Email}", $"row ShareUsersList {i} {users[i].Access}"]);
        if (message != string.Empty)
            commands.Add("type ShareProjectMessage " + message);
        commands.Add(users.Length == 0 ? "click BackupProjectBtn" : "click ShareProjectBtn");
        return app.UntilAsync("ALERT", [.. commands]);
    }

    /// <summary>
    /// Backs a folder up as the logged-in owner and waits until its first upload is done.
    /// </summary>
    public static async Task BackUpAsync(this AppSession app, string folder)
    {
        await app.ShareAsync(folder, string.Empty);
        await app.RunAsync("answer yes");
        await app.TransferredAsync(folder);
    }

    /// <summary>
    /// Waits until the engine has finished a transfer (SYNCUP or SYNCDOWN) of the project kept in
    /// the folder, as its activity lists it; for steps that do not check the page's notices.
    /// </summary>
    public static async Task TransferredAsync(this AppSession app, string folder, string type = "SYNCUP")
    {
        for (var end = DateTime.UtcNow.AddSeconds(30); (long)app.Scalar("SELECT COUNT(*) FROM zp_ProjectActivity JOIN zp_Project USING (ProjectUserToken) " +
            "WHERE ProjectFolder = $folder AND TransferType = $type AND TransferStatus = 'COMPLETE'", ("$folder", folder), ("$type", type))! == 0; await Task.Delay(200))
        {
            if (DateTime.UtcNow > end)
                throw new Xunit.Sdk.XunitException($"no {type} of {folder}");
        }
    }

    /// <summary>
    /// The owner, in a home of its own, shares Alpha (a.txt, sub/b.txt: 11 bytes) with member1
    /// (1-way) and member2 (2-way), waits for the first upload and quits; gives the owner's home.
    /// </summary>
    public static async Task<string> ShareAlphaAsync(TestServer server)
    {
        await server.SetSubscriptionAsync("owner@example.com", true);
        await using var owner = await AppSession.StartAsync(server);
        await owner.LogInAsync("owner@example.com");
        var folder = Folder("Alpha", ("a.txt", "hello"), ("sub/b.txt", "world!"));
        await owner.ShareAsync(folder, "Files", ("member1@example.com", "OneWayBtn"), ("member2@example.com", "TwoWayBtn"));
        await owner.RunAsync("answer yes");
        await owner.TransferredAsync(folder);
        return owner.Home;
    }

    /// <summary>
    /// The project user token of the project kept in the folder.
    /// </summary>
    public static string Token(this AppSession app, string folder) =>
        (string)app.Scalar("SELECT ProjectUserToken FROM zp_Project WHERE ProjectFolder = $folder", ("$folder", folder))!;

    /// <summary>
    /// A row of zp_Settings.
    /// </summary>
    public static string Setting(this AppSession app, string name) =>
        (string)app.Scalar("SELECT SettingValue FROM zp_Settings WHERE SettingName = $name", ("$name", name))!;

    /// <summary>
    /// A service the app registers.
    /// </summary>
    public static T Service<T>(this AppSession app) where T : notnull => app.Host.Services.GetRequiredService<T>();

    /// <summary>
    /// Reads the shown main page on the UI thread.
    /// </summary>
    public static Task<T> UiAsync<T>(this AppSession app, Func<MainPage, T> read) =>
        UiDispatcher.Shared.InvokeAsync(() => read((MainPage)app.Host.ShownPage));

    /// <summary>
    /// Keeps every text the label shows from now on.
    /// </summary>
    public static Task<List<string>> RecordAsync(this AppSession app, string label) => app.UiAsync(page =>
    {
        var texts = new List<string>();
        var element = (Label)page.FindByName(label);
        element.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(Label.Text)) lock (texts) texts.Add(element.Text); };
        return texts;
    });

    /// <summary>
    /// Deletes an uploaded file from the server stand-in's data folder, as a server losing it would.
    /// </summary>
    public static void LoseStoredFile(TestServer server, string name)
    {
        var app = (WebApplication)typeof(TestServer).GetField("_app", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(server)!;
        foreach (var file in Directory.GetFiles(app.Services.GetRequiredService<PelmerexServer.ServerState>().DataFolder, name, SearchOption.AllDirectories))
            File.Delete(file);
    }

    #endregion
}
