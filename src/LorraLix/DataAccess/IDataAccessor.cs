using System.Data;

namespace LorraLix.DataAccess;

/// <summary>
/// Runs SQL requests against the local database. An empty database path means the accessor's own
/// database.
/// </summary>
public interface IDataAccessor
{
    #region Methods

    DataSet? Retrieve(DataRequest dataRequest, string databasePath);

    int Execute(IEnumerable<DataRequest> dataRequests, string databasePath);

    #endregion
}
