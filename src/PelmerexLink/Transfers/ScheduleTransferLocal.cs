/*
 * Adds one row to zp_ScheduledTransfer on a thread-pool thread. It stores the transfer type as its
 * integer value, the byte count, the e-mail message and the first-share flag as 1 or 0.
 */
using LorraLix.DataAccess;
using PelmerexLink.Helper;

namespace PelmerexLink.Transfers;

/// <summary>
/// Queues a transfer in zp_ScheduledTransfer; the work controller runs the queue in order.
/// </summary>
public class ScheduleTransferLocal : IScheduleTransferLocal
{
    #region Fields

    private readonly IDataAccessor _dataAccessor;

    #endregion

    #region Constructors

    public ScheduleTransferLocal(IDataAccessor dataAccessor)
    {
        _dataAccessor = dataAccessor;
    }

    #endregion

    #region Interface methods

    /// <summary>
    /// A null emailMessage is stored as an empty string. No other input is checked, and the Execute
    /// result is ignored; the task completes once the insert has run.
    /// </summary>
    public Task CreateAsync(string projectUserToken, TransferTypes transferType, long bytes, string emailMessage, bool firstShare) =>
        Task.Run(() => _dataAccessor.Execute([LocalData.Request(
            "INSERT INTO zp_ScheduledTransfer (ProjectUserToken, TransferType, Bytes, EmailMessage, FirstShare) VALUES ($token, $type, $bytes, $message, $first)",
            ("$token", projectUserToken), ("$type", (int)transferType), ("$bytes", bytes), ("$message", emailMessage ?? string.Empty), ("$first", firstShare ? 1 : 0))], string.Empty));

    #endregion
}
