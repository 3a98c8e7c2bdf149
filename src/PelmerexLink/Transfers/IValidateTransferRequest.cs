using LorraLix.Models;
using PelmerexLink.Helper;
using PelmerexLink.Models;

namespace PelmerexLink.Transfers;

/// <summary>
/// Asks the server whether a transfer may run.
/// </summary>
public interface IValidateTransferRequest
{
    #region Methods

    Task<ValidateTransferRequestResult> ValidateAsync(string projectUserToken, TransferTypes transferType, Settings settings, StorageModel storage);

    #endregion
}
