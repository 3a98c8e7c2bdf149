using PelmerexLink.Helper;

namespace PelmerexLink.Transfers;

/// <summary>
/// Queues a transfer for the work controller. The first upload of a newly shared folder sends the
/// invitations.
/// </summary>
public interface IScheduleTransferLocal
{
    #region Methods

    Task CreateAsync(string projectUserToken, TransferTypes transferType, long bytes, string emailMessage, bool firstShare);

    #endregion
}
