using LorraLix.DataAccess;
using PelmerexLink.Helper;
using PelmerexLink.Models;

namespace PelmerexLink.Transfers;

/// <summary>
/// Reads the running transfer's status from zp_TransferStatus. The engine keeps one row; its
/// project user token is empty once the transfer has ended, and its error status is then the last
/// transfer's (such as DOWN_STORAGE).
/// </summary>
public class TransferStatusLocal : ITransferStatusLocal
{
    #region Fields

    private readonly IDataAccessor _dataAccessor;

    #endregion

    #region Constructors

    public TransferStatusLocal(IDataAccessor dataAccessor)
    {
        _dataAccessor = dataAccessor;
    }

    #endregion

    #region Interface methods

    public TransferStatusModel GetStatus() =>
        _dataAccessor.Rows("SELECT * FROM zp_TransferStatus WHERE ProjectUserToken <> ''")
            .Select(row => new TransferStatusModel(row.Text("ProjectUserToken"), row.Text("ProjectName"),
                (TransferTypes)(int)row.Number("SyncType"), row.Number("TransferSize"),
                row.Number("MainMax"), row.Number("MainCurrent"), row.Text("MainDescription"),
                row.Number("TaskMax"), row.Number("TaskCurrent"), row.Text("TaskDescription"),
                row.Number("IsCriticalError") != 0))
            .FirstOrDefault() ?? new TransferStatusModel(string.Empty, string.Empty, TransferTypes.Upload, 0, 0, 0, string.Empty, 0, 0, string.Empty, false);

    public string GetErrorStatus() =>
        _dataAccessor.Rows("SELECT ErrorStatus FROM zp_TransferStatus").Select(row => row.Text("ErrorStatus")).FirstOrDefault() ?? string.Empty;

    #endregion
}
