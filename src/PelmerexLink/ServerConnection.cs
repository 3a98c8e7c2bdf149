/*
 * Sends JSON requests to the server through one shared HttpClient. Every call goes through
 * SendRawAsync, which derives the base address from the status endpoint setting, adds the device,
 * version, machine name and stored login token headers, and turns a non-success answer into an
 * exception. The typed helpers build the api/… paths and bodies. File uploads and downloads stream
 * bytes in 512 KiB chunks and report a running byte count. Settings can be passed in; otherwise
 * they are loaded again on each call.
 */
using System.Globalization;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using LorraLix.Data;
using LorraLix.DataAccess;
using LorraLix.Exceptions;
using LorraLix.Models;
using PelmerexLink.Helper;
using PelmerexLink.Models;
using PelmerexLink.Transfers;

namespace PelmerexLink;

#region Server records

/// <summary>
/// These records are answer shapes. With the web serializer defaults, their PascalCase members
/// match camelCase JSON names case-insensitively.
/// </summary>
public record ServerUser(string Email, string DisplayName, string LoginToken, bool Owner, bool Subscription, bool FirstUploadComplete, List<string> OwnedProjects);

public record ServerProjectUser(string ExternalToken, string Name, string Email, string DeviceName, int ShareType, string ShareDate);

public record ServerProject(string ProjectToken, string ProjectUserToken, string DisplayName, int ProjectType, int ShareType, bool Owner, List<ServerProjectUser> Users);

public record DownloadItem(string ItemToken, string ItemType, string RelativePath, string Status, long Size, DateTime ModifiedDate);

public record DownloadItemList(List<DownloadItem> Items, string Token);

public record RealtimeProject(string ProjectUserToken, long DownloadAmount);

public record RealtimeUser(string ProjectUserToken, string ExternalToken, bool IsActive, int ShareType, string Name, string Email, string DeviceName, string ShareDate);

public record RealtimeResult(List<RealtimeProject> Projects, List<RealtimeUser> Users, Dictionary<string, string> Data);

#endregion

/// <summary>
/// Calls the Pelmerex server (the status endpoint's base address) with JSON, sending the device,
/// version and login tokens with each call. A refused call throws PelmerexOutOfDateException for
/// OUTOFDATE, else an Exception whose message is the server's error code.
/// </summary>
public class ServerConnection
{
    #region Fields

    /// <summary>
    /// One static client serves every instance, so connections are reused. Its 30-minute timeout
    /// covers each send, including the whole upload body, until the response headers arrive.
    /// </summary>
    private static readonly HttpClient Client = new() { Timeout = TimeSpan.FromMinutes(30) };
    /// <summary>
    /// The web defaults mean camelCase names, case-insensitive property matching, and numbers that
    /// may be read from quoted strings.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// 512 × 1024 = 524,288 bytes per read and write; the progress callback fires once per chunk.
    /// </summary>
    private const int ChunkBytes = 512 * 1024;

    private readonly ISettingsLoader _settingsLoader;
    private readonly IDataAccessor _dataAccessor;

    #endregion

    #region Constructors

    public ServerConnection(ISettingsLoader settingsLoader, IDataAccessor dataAccessor)
    {
        _settingsLoader = settingsLoader;
        _dataAccessor = dataAccessor;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Deserializes the whole answer. The null-forgiving operator only silences the compiler, so a
    /// JSON null answer still yields null.
    /// </summary>
    public async Task<T> SendAsync<T>(HttpMethod method, string path, object? body, Settings? settings = null) =>
        (await SendAsync(method, path, body, settings)).Deserialize<T>(JsonOptions)!;

    public async Task<JsonElement> SendAsync(HttpMethod method, string path, object? body, Settings? settings = null)
    {
        // A null body sends no content, as GET calls do. The response is disposed as soon as its
        // JSON has been read.
        using var response = await SendRawAsync(method, path, body == null ? null : JsonContent.Create(body, options: JsonOptions), settings);
        // A success answer with an empty or non-JSON body throws JsonException here.
        return await response.Content.ReadFromJsonAsync<JsonElement>(JsonOptions);
    }

    public async Task<ValidateTransferRequestResult> ValidateTransferAsync(string projectUserToken, TransferTypes transferType, long bytes, Settings? settings = null)
    {
        var answer = await SendAsync(HttpMethod.Post, $"api/links/{projectUserToken}/validate", new { transferType = (int)transferType, bytes }, settings);
        // A missing "result" property throws KeyNotFoundException. Enum.Parse is case-sensitive
        // and throws ArgumentException for a name that ValidateTransferRequestResult lacks.
        return Enum.Parse<ValidateTransferRequestResult>(answer.GetProperty("result").GetString()!);
    }

    public async Task UploadFileAsync(string projectUserToken, string relativePath, string filePath, DateTime modified, Settings? settings = null, Action<long>? progress = null)
    {
        await using var file = File.OpenRead(filePath);
        // The time is converted to UTC and written in round-trip "o" format, then escaped because
        // that text contains characters such as ':'. A value of unspecified kind is treated as
        // local time by ToUniversalTime.
        var stamp = Uri.EscapeDataString(modified.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture));
        // FilePath already ends with "?path=…", so the stamp is joined with "&". The response body
        // is never read: success means only that SendRawAsync did not throw.
        using var response = await SendRawAsync(HttpMethod.Put, $"{FilePath(projectUserToken, relativePath)}&modified={stamp}", new ChunkedContent(file, progress), settings);
    }

    /// <summary>
    /// The paths are sent as the JSON array "paths" exactly as given. Unlike FilePath, backslashes
    /// are not turned into forward slashes here.
    /// </summary>
    public Task DeleteFilesAsync(string projectUserToken, IEnumerable<string> relativePaths, Settings? settings = null) =>
        SendAsync(HttpMethod.Post, $"api/links/{projectUserToken}/deleted", new { paths = relativePaths }, settings);

    public async Task DownloadFileAsync(string projectUserToken, string relativePath, string targetFilePath, Settings? settings = null, Action<long>? progress = null)
    {
        // A refused call throws before the target file is created, so an existing file at that
        // path is left untouched.
        using var response = await SendRawAsync(HttpMethod.Get, FilePath(projectUserToken, relativePath), null, settings);
        // GetDirectoryName returns null for a root path, so targetFilePath must contain a
        // directory part; the '!' only silences the compiler.
        Directory.CreateDirectory(Path.GetDirectoryName(targetFilePath)!);
        // File.Create truncates an existing file. The block closes the stream before the timestamp
        // is set, so closing the stream cannot overwrite that time afterwards.
        await using (var output = File.Create(targetFilePath))
        {
            // Headers were read first (ResponseHeadersRead), so the body streams straight to disk
            // instead of being buffered in memory.
            await CopyInChunksAsync(await response.Content.ReadAsStreamAsync(), output, progress);
        }

        // Without a Modified header, the file keeps the time it was written.
        if (response.Headers.TryGetValues("Modified", out var values))
        {
            // Only the first header value is used. RoundtripKind honours a "Z" or an offset in the
            // text. Unparseable text throws FormatException after the file has already been
            // written.
            File.SetLastWriteTimeUtc(targetFilePath, DateTime.Parse(values.First(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind).ToUniversalTime());
        }
    }

    /// <summary>
    /// The token is escaped as one query value, so an empty token sends "token=".
    /// </summary>
    public Task<DownloadItemList> GetDownloadItemsAsync(string projectUserToken, string downloadItemToken, Settings? settings = null) =>
        SendAsync<DownloadItemList>(HttpMethod.Get, $"api/links/{projectUserToken}/downloads?token={Uri.EscapeDataString(downloadItemToken)}", null, settings);

    public Task CompleteDownloadItemsAsync(string projectUserToken, IEnumerable<string> itemTokens, Settings? settings = null) =>
        SendAsync(HttpMethod.Post, $"api/links/{projectUserToken}/downloads/done", new { itemTokens }, settings);

    public Task AddActivityAsync(string projectUserToken, string transferType, string transferStatus, Settings? settings = null, string message = "") =>
        SendAsync(HttpMethod.Post, $"api/links/{projectUserToken}/activity", new { transferType, transferStatus, message }, settings);

    /// <summary>
    /// The list is read from the "activity" property; if that property is missing,
    /// KeyNotFoundException is thrown.
    /// </summary>
    public async Task<List<ProjectUserUsage>> GetActivityAsync(string projectUserToken, Settings? settings = null) =>
        (await SendAsync(HttpMethod.Get, $"api/links/{projectUserToken}/activity", null, settings)).GetProperty("activity").Deserialize<List<ProjectUserUsage>>(JsonOptions)!;

    public async Task<List<ServerProjectUser>> UpdateUsersAsync(string projectUserToken, IEnumerable<ProjectUserModel> users, Settings? settings = null, string? message = null)
    {
        // Only each user's e-mail and numeric share type are sent. A null message is serialized as
        // JSON null, because the web defaults do not skip nulls.
        var body = new { users = users.Select(user => new { email = user.Email, shareType = (int)user.ShareType }), message };
        // Returns the user list from the server's "users" property, not the list that was sent.
        return (await SendAsync(HttpMethod.Put, $"api/links/{projectUserToken}/users", body, settings)).GetProperty("users").Deserialize<List<ServerProjectUser>>(JsonOptions)!;
    }

    public Task<RealtimeResult> GetRealtimeAsync(Settings? settings = null) =>
        SendAsync<RealtimeResult>(HttpMethod.Get, "api/realtime", null, settings);

    /// <summary>
    /// Copies a file's bytes a chunk at a time, giving the bytes copied so far after each chunk.
    /// </summary>
    private static async Task CopyInChunksAsync(Stream source, Stream target, Action<long>? progress)
    {
        var chunk = new byte[ChunkBytes];
        long done = 0;
        // With throwOnEndOfStream false, ReadAtLeastAsync fills the whole chunk unless the stream
        // ends, and the loop stops when it returns 0. The callback receives the running total, not
        // the increment. Example: for 1,200,000 bytes the reads are 524,288, 524,288 and 151,424,
        // and progress reports 524,288, then 1,048,576, then 1,200,000.
        for (int read; (read = await source.ReadAtLeastAsync(chunk, chunk.Length, false)) > 0; progress?.Invoke(done += read))
        {
            // Only the bytes actually read are written, which matters for the short last chunk.
            await target.WriteAsync(chunk.AsMemory(0, read));
        }
    }

    private static string FilePath(string projectUserToken, string relativePath) =>
        $"api/links/{projectUserToken}/file?path={Uri.EscapeDataString(relativePath.Replace('\\', '/'))}";

    private async Task<HttpResponseMessage> SendRawAsync(HttpMethod method, string path, HttpContent? content, Settings? settings)
    {
        settings ??= _settingsLoader.LoadSettings();
        // Removes the endpoint's "PelmerexStatus/PelmerexStatus.asmx" text (case-sensitive,
        // wherever it appears) and appends the api path by plain concatenation. For example,
        // "X/PelmerexStatus/PelmerexStatus.asmx" becomes "X/", then "X/api/…".
        var baseAddress = settings.StatusWebserviceConnection.EndPoint.Replace("PelmerexStatus/PelmerexStatus.asmx", "");
        // Disposing the request also disposes its content, once the send has finished.
        using var request = new HttpRequestMessage(method, baseAddress + path) { Content = content };
        request.Headers.Add("DeviceToken", settings.DeviceToken);
        request.Headers.Add("VersionToken", settings.VersionToken);
        request.Headers.Add("DeviceName", Environment.MachineName);
        // The login token is read from zp_User on every call, so a login or logout stored locally
        // applies to the very next request. With no row or an empty token, the header is left out.
        var loginToken = _dataAccessor.Rows("SELECT LoginToken FROM zp_User LIMIT 1").Select(row => row.Text("LoginToken")).FirstOrDefault();
        if (!string.IsNullOrEmpty(loginToken))
        {
            request.Headers.Add("LoginToken", loginToken);
        }

        // ResponseHeadersRead returns as soon as the headers arrive. The body is still unread, so
        // whoever receives the response must dispose it, as every caller here does with using.
        var response = await Client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead);
        if (response.IsSuccessStatusCode)
        {
            return response;
        }

        string code;
        try
        {
            // The refusal is expected to be a JSON body with a string "error". No body, non-JSON
            // text or a missing property all fall to the catch.
            code = (await response.Content.ReadFromJsonAsync<JsonElement>(JsonOptions)).GetProperty("error").GetString()!;
        }
        catch (Exception)
        {
            // For example, a 503 answer without a readable error body gives the message "HTTP
            // 503".
            code = $"HTTP {(int)response.StatusCode}";
        }

        // The response is disposed here because it is never handed to a caller.
        response.Dispose();
        // Only the exact code OUTOFDATE gets its own exception type. Every other code becomes the
        // message of a plain Exception, which callers can compare, as RetrieveUser does for
        // LOGINTOKEN.
        throw code == "OUTOFDATE" ? new PelmerexOutOfDateException() : new Exception(code);
    }

    #endregion

    /// <summary>
    /// An uploaded file's content, sent in chunks.
    /// </summary>
    private sealed class ChunkedContent(Stream file, Action<long>? progress) : HttpContent
    {
        /// <summary>
        /// Reuses the same chunk loop, so upload progress is reported as each chunk is written to
        /// the request stream.
        /// </summary>
        protected override Task SerializeToStreamAsync(Stream stream, TransportContext? context) => CopyInChunksAsync(file, stream, progress);

        protected override bool TryComputeLength(out long length)
        {
            // Giving the length lets the request carry a Content-Length header instead of chunked
            // encoding. It relies on the file stream being seekable, which a stream from
            // File.OpenRead is.
            length = file.Length;
            return true;
        }
    }
}
