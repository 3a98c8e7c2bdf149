using LorraLix.DataAccess;
using PelmerexLink.Helper;
using PelmerexLink.Models;
using PelmerexLink.Projects;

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
        ProjectFileIndex.Query(_dataAccessor, "SELECT * FROM zp_TransferStatus WHERE ProjectUserToken <> ''")
            .Select(row => new TransferStatusModel((string)row["ProjectUserToken"], (string)row["ProjectName"],
                (TransferTypes)Convert.ToInt32(row["SyncType"]), Convert.ToInt64(row["TransferSize"]),
                Convert.ToInt64(row["MainMax"]), Convert.ToInt64(row["MainCurrent"]), (string)row["MainDescription"],
                Convert.ToInt64(row["TaskMax"]), Convert.ToInt64(row["TaskCurrent"]), (string)row["TaskDescription"],
                Convert.ToInt64(row["IsCriticalError"]) != 0))
            .FirstOrDefault() ?? new TransferStatusModel(string.Empty, string.Empty, TransferTypes.Upload, 0, 0, 0, string.Empty, 0, 0, string.Empty, false);

    public string GetErrorStatus() =>
        ProjectFileIndex.Query(_dataAccessor, "SELECT ErrorStatus FROM zp_TransferStatus").Select(row => (string)row[0]).FirstOrDefault() ?? string.Empty;

    #endregion
}
