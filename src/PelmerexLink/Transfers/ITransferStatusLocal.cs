using PelmerexLink.Models;

namespace PelmerexLink.Transfers;

/// <summary>
/// The status of the running transfer, and the error of the last one.
/// </summary>
public interface ITransferStatusLocal
{
    #region Methods

    TransferStatusModel GetStatus();

    string GetErrorStatus();

    #endregion
}
