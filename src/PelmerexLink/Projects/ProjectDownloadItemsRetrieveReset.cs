using LorraLix.DataAccess;
using PelmerexLink.Helper;
using PelmerexLink.Models;

namespace PelmerexLink.Projects;

/// <summary>
/// Clears a project's download item token and its stored download items, so the next fetch asks
/// the server for all items still pending.
/// </summary>
public class ProjectDownloadItemsRetrieveReset : IProjectDownloadItemsRetrieveReset
{
    #region Fields

    private readonly IDataAccessor _dataAccessor;

    #endregion

    #region Constructors

    public ProjectDownloadItemsRetrieveReset(IDataAccessor dataAccessor)
    {
        _dataAccessor = dataAccessor;
    }

    #endregion

    #region Interface methods

    public Task ResetTokenAsync(ProjectModel project) => Task.Run(() => _dataAccessor.Execute(
    [
        LocalData.Request("UPDATE zp_Project SET DownloadItemToken = '' WHERE ProjectUserToken = $token", ("$token", project.ProjectUserToken)),
        LocalData.Request("DELETE FROM zp_DownloadItem WHERE ProjectUserToken = $token", ("$token", project.ProjectUserToken))
    ], string.Empty));

    #endregion
}
