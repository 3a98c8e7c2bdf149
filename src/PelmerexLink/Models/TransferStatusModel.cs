using PelmerexLink.Helper;

namespace PelmerexLink.Models;

/// <summary>
/// The status of the running transfer: the whole transfer (main) and the current file (task). An
/// empty project user token means that no transfer runs.
/// </summary>
public class TransferStatusModel
{
    #region Constructors

    public TransferStatusModel(string projectUserToken, string projectName, TransferTypes syncType, long transferSize,
        long mainMaxValue, long mainCurrentValue, string mainDescription,
        long taskMaxValue, long taskCurrentValue, string taskDescription, bool isCriticalError)
    {
        ProjectUserToken = projectUserToken;
        ProjectName = projectName;
        SyncType = syncType;
        TransferSize = transferSize;
        MainProgress = new TransferProgressModel(mainMaxValue, mainCurrentValue, mainDescription);
        TaskProgress = new TransferProgressModel(taskMaxValue, taskCurrentValue, taskDescription);
        IsCriticalError = isCriticalError;
    }

    #endregion

    #region Properties

    public string ProjectUserToken { get; }

    public string ProjectName { get; }

    public TransferTypes SyncType { get; }

    public long TransferSize { get; }

    public TransferProgressModel MainProgress { get; }

    public TransferProgressModel TaskProgress { get; }

    public bool IsCriticalError { get; }

    #endregion
}
