namespace PelmerexProcessor.Transfer.Models;

/// <summary>
/// The end of a transfer: TRANSFER_COMPLETE, ERROR_CRITICAL or TRANSFER_ROLLBACK.
/// </summary>
public class FileTransferStatusArgs : EventArgs
{
    #region Constructors

    public FileTransferStatusArgs(string projectUserToken, string transferStatus)
    {
        ProjectUserToken = projectUserToken;
        TransferStatus = transferStatus;
    }

    #endregion

    #region Properties

    public string ProjectUserToken { get; }

    public string TransferStatus { get; }

    #endregion
}
