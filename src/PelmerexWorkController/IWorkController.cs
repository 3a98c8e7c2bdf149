using LorraLix.Models;

namespace PelmerexWorkController;

/// <summary>
/// The background work: watches the project folders, polls the server for realtime data and runs
/// the scheduled transfers.
/// </summary>
public interface IWorkController : IDisposable
{
    #region Events

    /// <summary>
    /// UploadDownloadEventArgs and FullCheckEventArgs.
    /// </summary>
    event EventHandler? FileWatchEvent;

    /// <summary>
    /// UploadDownloadEventArgs, ProjectUserEventArgs and RealtimeDataEventArgs.
    /// </summary>
    event EventHandler? RealtimeDataEvent;

    /// <summary>
    /// FileTransferStatusArgs.
    /// </summary>
    event EventHandler? TransferProcessEvent;

    #endregion

    #region Methods

    void Setup(Settings settings);

    #endregion
}
