using LorraLix.Models;
using PelmerexLink.Helper;
using PelmerexLink.Models;

namespace PelmerexLink.Transfers;

/// <summary>
/// Asks the server whether a transfer of the bytes the storage check named may run.
/// </summary>
public class ValidateTransferRequest : IValidateTransferRequest
{
    #region Fields

    private readonly ServerConnection _server;

    #endregion

    #region Constructors

    public ValidateTransferRequest(ServerConnection server)
    {
        _server = server;
    }

    #endregion

    #region Interface methods

    public Task<ValidateTransferRequestResult> ValidateAsync(string projectUserToken, TransferTypes transferType, Settings settings, StorageModel storage) =>
        _server.ValidateTransferAsync(projectUserToken, transferType, storage.StorageRequired, settings);

    #endregion
}
