namespace PelmerexLink.Transfers;

/// <summary>
/// The server's answer to a transfer request.
/// </summary>
public enum ValidateTransferRequestResult
{
    One_Success,
    FAIL_SQLError,
    FAIL_ExceedFileSize,
    FAIL_SyncUpDenied,
    FAIL_SyncDownDenied,
    FAIL_BackupInProgress,
    FAIL_DownRequired,
    FAIL_TeamLeaderVersion,
    FAIL_ProjectUnavailable,
    Succeeded = One_Success
}
