using LorraLix.DataAccess;
using LorraLix.Logging;
using LorraLix.Models;
using PelmerexLink;
using PelmerexLink.Helper;
using PelmerexLink.Models;
using PelmerexLink.Projects;
using PelmerexProcessor.Transfer.Models;
using static PelmerexLink.Projects.ProjectFileIndex;

namespace PelmerexProcessor;

/// <summary>
/// The transfer engine: runs one scheduled transfer (zp_ScheduledTransfer) at a time. An upload
/// sends the new, modified and deleted files against zp_FileIndex; a download fetches the
/// project's pending items, applies them to the folder and tells the server. The index is updated
/// file by file, so whatever a failure leaves stays pending. zp_TransferStatus holds one row: the
/// running transfer's progress, and once it ends an empty token with the error status
/// (DOWN_STORAGE: not enough disk space for a download).
/// </summary>
public class TransferProcessor
{
    #region Fields

    /// <summary>
    /// How long the final status stays, so the page's 100 ms poll always sees the transfer.
    /// </summary>
    private const int FinalStatusMilliseconds = 300;

    private readonly IDataAccessor _dataAccessor;
    private readonly ServerConnection _server;
    private readonly Settings _settings;
    private readonly ILogger? _logger;
    private readonly ProjectFileIndex _fileIndex;

    #endregion

    #region Constructors

    public TransferProcessor(IDataAccessor dataAccessor, ServerConnection server, Settings settings, ILogger? logger)
    {
        _dataAccessor = dataAccessor;
        _server = server;
        _settings = settings;
        _logger = logger;
        _fileIndex = new ProjectFileIndex(dataAccessor, settings);
    }

    #endregion

    #region Events

    /// <summary>
    /// FileTransferStatusArgs: TRANSFER_COMPLETE; ERROR_CRITICAL when the folder could not be
    /// changed as the download needed; TRANSFER_ROLLBACK when the transfer stopped otherwise.
    /// </summary>
    public event EventHandler? TransferProcessEvent;

    #endregion

    #region Properties

    public string? RunningProjectUserToken { get; private set; }

    #endregion

    #region Methods

    /// <summary>
    /// Takes the oldest scheduled transfer off the queue and runs it. Gives its project user token,
    /// or null when nothing waits.
    /// </summary>
    public async Task<string?> RunNextAsync()
    {
        var row = Query(_dataAccessor, "SELECT * FROM zp_ScheduledTransfer ORDER BY TransferId LIMIT 1").FirstOrDefault();
        if (row == null)
        {
            return null;
        }

        var token = (string)row["ProjectUserToken"];
        RunningProjectUserToken = token;
        Run(_dataAccessor, "DELETE FROM zp_ScheduledTransfer WHERE TransferId = $id", ("$id", row["TransferId"]));
        if (_fileIndex.GetProject(token) is { } project)
        {
            await RunAsync(project, (TransferTypes)Convert.ToInt32(row["TransferType"]), Convert.ToInt64(row["Bytes"]), Convert.ToInt64(row["FirstShare"]) != 0, (string)row["EmailMessage"]);
        }

        RunningProjectUserToken = null;
        return token;
    }

    /// <summary>
    /// Copies the project's activity from the server into zp_ProjectActivity, after adding this
    /// device's transfer with its e-mail message when one is given; a failure only goes to the log.
    /// </summary>
    public async Task RefreshActivityAsync(string projectUserToken, string? activityType = null, string activityStatus = "", string emailMessage = "")
    {
        try
        {
            if (activityType != null)
            {
                await _server.AddActivityAsync(projectUserToken, activityType, activityStatus, _settings, emailMessage);
            }

            _dataAccessor.Execute((await _server.GetActivityAsync(projectUserToken, _settings))
                .Select(usage => Request("INSERT INTO zp_ProjectActivity VALUES ($token, $name, $email, $device, $type, $status, $date)",
                    ("$token", projectUserToken), ("$name", usage.Name), ("$email", usage.Email), ("$device", usage.DeviceName),
                    ("$type", usage.TransferType), ("$status", usage.TransferStatus), ("$date", usage.TransferDate)))
                .Prepend(Request("DELETE FROM zp_ProjectActivity WHERE ProjectUserToken = $token", ("$token", projectUserToken))), string.Empty);
        }
        catch (Exception ex)
        {
            _logger?.Log($"Reading the activity of {projectUserToken} failed: {ex.Message}");
        }
    }

    /// <summary>
    /// Runs a transfer; its status starts with the scheduled bytes (at least 1) as its size, which
    /// the page reads once to tell the direction.
    /// </summary>
    private async Task RunAsync(ProjectModel project, TransferTypes transferType, long bytes, bool firstShare, string emailMessage)
    {
        var token = project.ProjectUserToken;
        var activityType = transferType == TransferTypes.Upload ? "SYNCUP" : "SYNCDOWN";
        RunningProjectUserToken = token;
        _dataAccessor.Execute([Request("DELETE FROM zp_TransferStatus"), Request("INSERT INTO zp_TransferStatus VALUES ($token, $name, $type, MAX($bytes, 1), 0, 0, 'Preparing', 0, 0, '', 0, '')",
            ("$token", token), ("$name", project.DisplayName), ("$type", (int)transferType), ("$bytes", bytes))], string.Empty);
        var critical = false;
        string errorStatus;
        try
        {
            errorStatus = transferType == TransferTypes.Upload ? await UploadAsync(project, firstShare, emailMessage) : await DownloadAsync(project, () => critical = true);
        }
        catch (Exception ex)
        {
            _logger?.Log($"Transfer {activityType} of {project.DisplayName} failed: {ex.Message}");
            errorStatus = critical ? "CRITICAL" : ex.Message;
        }

        try
        {
            var complete = errorStatus == string.Empty;
            SetStatus(complete ? "Completed" : "Failed", string.Empty, complete ? long.MaxValue : null, 0, critical, errorStatus);
            Run(_dataAccessor, "UPDATE zp_Project SET LastTransferCritical = $critical, LastErrorStatus = $error WHERE ProjectUserToken = $token",
                ("$critical", critical), ("$error", errorStatus), ("$token", token));
            await RefreshActivityAsync(token, activityType, complete ? "COMPLETE" : "ERROR", emailMessage);
            TransferProcessEvent?.Invoke(this, new FileTransferStatusArgs(token, complete ? "TRANSFER_COMPLETE" : critical ? "ERROR_CRITICAL" : "TRANSFER_ROLLBACK"));
            await Task.Delay(FinalStatusMilliseconds);
        }
        finally
        {
            Run(_dataAccessor, "UPDATE zp_TransferStatus SET ProjectUserToken = ''");
            RunningProjectUserToken = null;
        }
    }

    /// <summary>
    /// On the first upload of a newly shared folder the owner's user list goes first, with the
    /// owner's message for the users; then the new and modified files, then the deletions.
    /// </summary>
    private async Task<string> UploadAsync(ProjectModel project, bool firstShare, string emailMessage)
    {
        var token = project.ProjectUserToken;
        if (firstShare && project.Owner)
        {
            new ProjectUpdateUserListLocal(_dataAccessor).UpdateUsers(token, (await _server.UpdateUsersAsync(token, project.ProjectUsers, _settings, emailMessage))
                .Select(user => new ProjectUserModel(user.ExternalToken, user.Name, user.Email, user.DeviceName, (ShareTypes)user.ShareType, user.ShareDate)).ToList());
        }

        var items = _fileIndex.GetUploadItems(project);
        var files = items.Where(item => item.Status != "Deleted").ToList();
        var deleted = items.Except(files).Select(item => item.RelativePath).ToList();
        SetTotal(files.Sum(item => item.Size));
        long done = 0;
        for (var i = 0; i < files.Count; done += files[i++].Size)
        {
            var file = new FileInfo(Path.Combine(project.ProjectFolder, files[i].RelativePath));
            SetStatus($"Uploading {i + 1} of {files.Count} files", files[i].RelativePath, done, files[i].Size);
            if (file.Exists)
            {
                await _server.UploadFileAsync(token, files[i].RelativePath, file.FullName, file.LastWriteTimeUtc, _settings, SetProgress(done));
                _dataAccessor.Execute([IndexFile(token, files[i].RelativePath, file)], string.Empty);
            }
        }

        if (deleted.Count > 0)
        {
            SetStatus($"Removing {deleted.Count} deleted files", string.Empty, done, 0);
            await _server.DeleteFilesAsync(token, deleted, _settings);
            _dataAccessor.Execute(deleted.Select(path => UnindexFile(token, path)), string.Empty);
        }

        return string.Empty;
    }

    /// <summary>
    /// Fetches all pending items, checks the disk space, then downloads each file into the temp
    /// folder and moves it into place, or deletes it. A failure while the folder is being changed
    /// is critical; the server hears of the applied items at the end.
    /// </summary>
    private async Task<string> DownloadAsync(ProjectModel project, Action markCritical)
    {
        var token = project.ProjectUserToken;
        Run(_dataAccessor, "UPDATE zp_Project SET DownloadItemToken = '' WHERE ProjectUserToken = $token", ("$token", token));
        await new ProjectDownloadItemsRetrieveExternal(_server, _dataAccessor).RetrieveAsync(project, _settings);
        var items = Query(_dataAccessor, "SELECT * FROM zp_DownloadItem WHERE ProjectUserToken = $token ORDER BY RelativePath", ("$token", token))
            .Select(row => (ItemToken: (string)row["ItemToken"], Path: (string)row["RelativePath"], Deleted: (string)row["Status"] == "Deleted", Size: Convert.ToInt64(row["Size"])))
            .ToList();
        var files = items.Where(item => !item.Deleted).ToList();
        SetTotal(files.Sum(item => item.Size));
        if (files.Sum(item => item.Size) > FreeSpace(project.ProjectFolder))
        {
            return "DOWN_STORAGE";
        }

        var tempFolder = Path.Combine(_settings.TempFolderPath ?? Path.GetTempPath(), "Download-" + Guid.NewGuid());
        var applied = new List<string>();
        long done = 0;
        try
        {
            foreach (var item in items)
            {
                var target = Path.Combine(project.ProjectFolder, item.Path);
                var tempFile = Path.Combine(tempFolder, applied.Count.ToString());
                if (!item.Deleted)
                {
                    SetStatus($"Downloading {files.IndexOf(item) + 1} of {files.Count} files", item.Path, done, item.Size);
                    await _server.DownloadFileAsync(token, item.Path, tempFile, _settings, SetProgress(done));
                }

                try
                {
                    Apply(project.ProjectFolder, item.Deleted ? null : tempFile, target);
                    _dataAccessor.Execute([item.Deleted ? UnindexFile(token, item.Path) : IndexFile(token, item.Path, new FileInfo(target)),
                        Request("DELETE FROM zp_DownloadItem WHERE ProjectUserToken = $token AND RelativePath = $path", ("$token", token), ("$path", item.Path))], string.Empty);
                }
                catch
                {
                    markCritical();
                    throw;
                }

                applied.Add(item.ItemToken);
                done += item.Deleted ? 0 : item.Size;
            }
        }
        finally
        {
            if (Directory.Exists(tempFolder))
            {
                Directory.Delete(tempFolder, true);
            }

            if (applied.Count > 0)
            {
                await _server.CompleteDownloadItemsAsync(token, applied, _settings);
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// Moves a downloaded file into place, or deletes the file and the folders it leaves empty.
    /// </summary>
    private static void Apply(string projectFolder, string? downloadedFile, string target)
    {
        if (downloadedFile != null)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            File.Move(downloadedFile, target, true);
            return;
        }

        File.Delete(target);
        var root = Path.GetFullPath(projectFolder).TrimEnd(Path.DirectorySeparatorChar);
        for (var folder = Path.GetDirectoryName(Path.GetFullPath(target));
             folder != null && folder.Length > root.Length && Directory.Exists(folder) && !Directory.EnumerateFileSystemEntries(folder).Any();
             folder = Path.GetDirectoryName(folder))
        {
            Directory.Delete(folder);
        }
    }

    /// <summary>
    /// The free bytes of the drive (longest matching mount point) that holds the folder.
    /// </summary>
    private static long FreeSpace(string folder) => DriveInfo.GetDrives()
        .Where(drive => drive.IsReady && Path.GetFullPath(folder).StartsWith(drive.RootDirectory.FullName, StringComparison.Ordinal))
        .OrderByDescending(drive => drive.RootDirectory.FullName.Length)
        .Select(drive => drive.AvailableFreeSpace)
        .FirstOrDefault(long.MaxValue);

    private void SetTotal(long bytes) => Run(_dataAccessor, "UPDATE zp_TransferStatus SET TransferSize = MAX($bytes, 1), MainMax = $bytes", ("$bytes", bytes));

    /// <summary>
    /// Writes the progress: the bytes done before the current file (null: unchanged; at most the
    /// total) and the current file's size.
    /// </summary>
    private void SetStatus(string mainDescription, string taskDescription, long? mainCurrent, long taskMax, bool critical = false, string errorStatus = "") =>
        Run(_dataAccessor, "UPDATE zp_TransferStatus SET MainCurrent = MIN(COALESCE($current, MainCurrent), MainMax), MainDescription = $main, " +
            "TaskMax = $taskMax, TaskCurrent = 0, TaskDescription = $task, IsCriticalError = $critical, ErrorStatus = $error",
            ("$current", mainCurrent), ("$main", mainDescription), ("$taskMax", taskMax), ("$task", taskDescription), ("$critical", critical), ("$error", errorStatus));

    /// <summary>
    /// Writes the bytes done of the current file, and of the transfer, as each chunk goes through.
    /// </summary>
    private Action<long> SetProgress(long doneBefore) => bytes =>
        Run(_dataAccessor, "UPDATE zp_TransferStatus SET MainCurrent = MIN($main, MainMax), TaskCurrent = $task", ("$main", doneBefore + bytes), ("$task", bytes));

    #endregion
}
