using System.Collections.Concurrent;
using LorraLix.DataAccess;
using LorraLix.Logging;
using LorraLix.Models;
using PelmerexLink;
using PelmerexLink.Models;
using PelmerexLink.Projects;
using PelmerexProcessor;
using PelmerexWorkController.Models;
using static PelmerexLink.Projects.ProjectFileIndex;

namespace PelmerexWorkController;

/// <summary>
/// The background work behind the main page, in three loops until Dispose. The folder loop reads
/// zp_Project every 2 seconds and watches each project folder: a full check when it is first seen
/// (and no transfer of it runs), then a new upload amount once its changes have been quiet for a
/// second. The realtime loop polls the server every 2 seconds: download amounts, project users,
/// logout and subscription. The transfer loop runs the scheduled transfers one at a time, each
/// followed by the project's new amounts. Every UploadDownloadEventArgs carries both amounts, as
/// the page keeps only the last event of a project in each pass.
/// </summary>
public class WorkController : IWorkController
{
    #region Fields

    private readonly IDataAccessor _dataAccessor;
    private readonly ServerConnection _server;
    private readonly ILogger _logger = new EventLogger(string.Empty);
    private readonly ConcurrentDictionary<string, (ProjectModel Project, FileSystemWatcher? Watcher)> _projects = new();
    private readonly ConcurrentDictionary<string, DateTime> _changed = new();
    private readonly ConcurrentDictionary<string, long> _uploadAmounts = new();
    private readonly ConcurrentDictionary<string, long> _downloadAmounts = new();
    private CancellationTokenSource? _cancellation;
    private Task[] _loops = [];
    private TransferProcessor? _processor;
    private Settings _settings = new();
    private string _lastError = string.Empty;
    private DateTime _projectsRead;

    #endregion

    #region Constructors

    public WorkController(IDataAccessor dataAccessor, ServerConnection server)
    {
        _dataAccessor = dataAccessor;
        _server = server;
    }

    #endregion

    #region Events

    public event EventHandler? FileWatchEvent;

    public event EventHandler? RealtimeDataEvent;

    public event EventHandler? TransferProcessEvent;

    #endregion

    #region Interface methods

    public void Setup(Settings settings)
    {
        Dispose();
        _settings = settings;
        _cancellation = new CancellationTokenSource();
        _processor = new TransferProcessor(_dataAccessor, _server, settings, _logger);
        _processor.TransferProcessEvent += (sender, args) => TransferProcessEvent?.Invoke(this, args);
        _projectsRead = DateTime.MinValue;
        var fileIndex = new ProjectFileIndex(_dataAccessor, settings);
        _loops = [Loop(() => CheckFolders(fileIndex), 250), Loop(PollRealtimeAsync, 2000), Loop(() => RunTransfersAsync(fileIndex), 250)];
    }

    public void Dispose()
    {
        _cancellation?.Cancel();
        Task.WaitAll(_loops, TimeSpan.FromSeconds(5));
        foreach (var entry in _projects.Values)
        {
            entry.Watcher?.Dispose();
        }

        _projects.Clear();
    }

    #endregion

    #region Methods

    /// <summary>
    /// Runs work every interval on a background thread until cancelled; errors go to the log.
    /// </summary>
    private Task Loop(Func<Task> work, int interval)
    {
        var token = _cancellation!.Token;
        return Task.Run(async () =>
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    await work();
                }
                catch (Exception ex)
                {
                    _logger.Log("WorkController: " + ex.Message);
                }

                await Task.WhenAny(Task.Delay(interval, token));
            }
        });
    }

    private Task Loop(Action work, int interval) => Loop(() => { work(); return Task.CompletedTask; }, interval);

    /// <summary>
    /// Reads the project list every 2 seconds (see RefreshProjects), then sends the new upload
    /// amount of each folder whose changes have been quiet for a second and that no transfer uses.
    /// </summary>
    private void CheckFolders(ProjectFileIndex fileIndex)
    {
        if (DateTime.UtcNow - _projectsRead > TimeSpan.FromSeconds(2))
        {
            _projectsRead = DateTime.UtcNow;
            RefreshProjects(fileIndex);
        }

        foreach (var (token, changedAt) in _changed)
        {
            if (DateTime.UtcNow - changedAt > TimeSpan.FromSeconds(1) && _processor?.RunningProjectUserToken != token
                && _changed.TryRemove(new KeyValuePair<string, DateTime>(token, changedAt)) && _projects.TryGetValue(token, out var entry)
                && fileIndex.GetUploadSize(entry.Project) is var amount && _uploadAmounts.GetValueOrDefault(token, -1) != amount)
            {
                SendAmounts(FileWatchEvent, entry.Project, amount);
            }
        }
    }

    /// <summary>
    /// Forgets removed projects and watches new ones, each with a full check.
    /// </summary>
    private void RefreshProjects(ProjectFileIndex fileIndex)
    {
        var projects = new ProjectListRetrieveLocal(_dataAccessor).GetProjects().ToList();
        foreach (var removed in _projects.Keys.Except(projects.Select(project => project.ProjectUserToken)))
        {
            if (_projects.TryRemove(removed, out var entry))
            {
                entry.Watcher?.Dispose();
            }
        }

        // A project whose transfer waits or runs gets its full check once the transfer is over.
        var scheduled = Query(_dataAccessor, "SELECT ProjectUserToken FROM zp_ScheduledTransfer").Select(row => row[0].ToString()).ToHashSet();
        foreach (var project in projects.Where(item => !_projects.ContainsKey(item.ProjectUserToken) && item.ProjectUserToken != _processor?.RunningProjectUserToken && !scheduled.Contains(item.ProjectUserToken)))
        {
            var token = project.ProjectUserToken;
            FileSystemWatcher? watcher = null;
            if (Directory.Exists(project.ProjectFolder))
            {
                watcher = new FileSystemWatcher(project.ProjectFolder) { IncludeSubdirectories = true };
                FileSystemEventHandler changed = (sender, args) => _changed[token] = DateTime.UtcNow;
                watcher.Created += changed;
                watcher.Changed += changed;
                watcher.Deleted += changed;
                watcher.Renamed += (sender, args) => changed(sender, args);
                watcher.EnableRaisingEvents = true;
            }

            _projects[token] = (project, watcher);
            _downloadAmounts.TryAdd(token, project.DownloadAmount);
            FileWatchEvent?.Invoke(this, new FullCheckEventArgs { ProjectUserToken = token, FullCheckRunning = true });
            SendAmounts(FileWatchEvent, project, fileIndex.GetUploadSize(project));
            FileWatchEvent?.Invoke(this, new FullCheckEventArgs { ProjectUserToken = token, FullCheckRunning = false });
        }
    }

    /// <summary>
    /// One realtime poll: changed download amounts (the project's activity is read again then),
    /// project user changes (kept in zp_ProjectUser too), logout and subscription. A failure is
    /// logged once until a poll succeeds.
    /// </summary>
    private async Task PollRealtimeAsync()
    {
        RealtimeResult realtime;
        try
        {
            realtime = await _server.GetRealtimeAsync(_settings);
            _lastError = string.Empty;
        }
        catch (Exception ex)
        {
            if (ex.Message != _lastError)
            {
                _logger.Log("Realtime poll failed: " + (_lastError = ex.Message));
            }

            return;
        }

        foreach (var item in realtime.Projects.Where(item => item.ProjectUserToken != _processor?.RunningProjectUserToken
            && _downloadAmounts.GetValueOrDefault(item.ProjectUserToken, -1) != item.DownloadAmount))
        {
            if (_projects.TryGetValue(item.ProjectUserToken, out var entry))
            {
                _downloadAmounts[item.ProjectUserToken] = item.DownloadAmount;
                SendAmounts(RealtimeDataEvent, entry.Project, _uploadAmounts.GetValueOrDefault(item.ProjectUserToken, entry.Project.UploadAmount));
                await _processor!.RefreshActivityAsync(item.ProjectUserToken);
            }
        }

        foreach (var user in realtime.Users.Where(user => _projects.ContainsKey(user.ProjectUserToken)))
        {
            _dataAccessor.Execute(
            [
                Request("DELETE FROM zp_ProjectUser WHERE ProjectUserToken = $token AND (ExternalToken = $external OR Email = $email COLLATE NOCASE)",
                    ("$token", user.ProjectUserToken), ("$external", user.ExternalToken), ("$email", user.Email)),
                Request("INSERT INTO zp_ProjectUser SELECT $token, $external, $name, $email, $device, $shareType, $shareDate WHERE $active",
                    ("$token", user.ProjectUserToken), ("$external", user.ExternalToken), ("$name", user.Name), ("$email", user.Email),
                    ("$device", user.DeviceName), ("$shareType", user.ShareType), ("$shareDate", user.ShareDate), ("$active", user.IsActive))
            ], string.Empty);
            RealtimeDataEvent?.Invoke(this, new ProjectUserEventArgs
            {
                ProjectUserToken = user.ProjectUserToken, ExternalToken = user.ExternalToken, IsActive = user.IsActive, ShareType = user.ShareType,
                Name = user.Name, Email = user.Email, DeviceName = user.DeviceName, ShareDate = user.ShareDate
            });
        }

        if (realtime.Data.TryGetValue("Subscription", out var subscription))
        {
            Run(_dataAccessor, "UPDATE zp_User SET Subscription = $active", ("$active", subscription == "Active"));
        }

        if (realtime.Data.Count > 0)
        {
            RealtimeDataEvent?.Invoke(this, new RealtimeDataEventArgs { RealtimeData = realtime.Data });
        }
    }

    /// <summary>
    /// Runs the scheduled transfers one after another, each followed by the project's new amounts;
    /// the download amount counts the server's pending items as the realtime data does (a deleted
    /// or empty item is 1).
    /// </summary>
    private async Task RunTransfersAsync(ProjectFileIndex fileIndex)
    {
        while (_processor != null && !_cancellation!.IsCancellationRequested && await _processor.RunNextAsync() is { } token)
        {
            _changed.TryRemove(token, out _);
            if ((_projects.TryGetValue(token, out var entry) ? entry.Project : fileIndex.GetProject(token)) is not { } project)
            {
                continue;
            }

            try
            {
                _downloadAmounts[token] = (await _server.GetDownloadItemsAsync(token, string.Empty, _settings)).Items.Sum(item => Math.Max(item.Size, 1));
            }
            catch (Exception ex)
            {
                _logger.Log("Reading the download amount failed: " + ex.Message);
            }

            SendAmounts(FileWatchEvent, project, fileIndex.GetUploadSize(project));
        }
    }

    /// <summary>
    /// Stores a project's amounts in zp_Project and sends them in one UploadDownloadEventArgs.
    /// </summary>
    private void SendAmounts(EventHandler? handler, ProjectModel project, long uploadAmount)
    {
        var token = project.ProjectUserToken;
        var downloadAmount = _downloadAmounts.GetValueOrDefault(token, project.DownloadAmount);
        _uploadAmounts[token] = uploadAmount;
        Run(_dataAccessor, "UPDATE zp_Project SET UploadAmount = $upload, DownloadAmount = $download WHERE ProjectUserToken = $token",
            ("$upload", uploadAmount), ("$download", downloadAmount), ("$token", token));
        handler?.Invoke(this, new UploadDownloadEventArgs { ProjectUserToken = token, UploadAmount = uploadAmount, DownloadAmount = downloadAmount });
    }

    #endregion
}
