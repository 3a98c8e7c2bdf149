/*
 * Reads a project's stored download items from zp_DownloadItem, sorted by relative path, as
 * ProjectTransferItemModel objects. The returned task is already complete.
 */
using LorraLix.DataAccess;
using PelmerexLink.Helper;
using PelmerexLink.Models;

namespace PelmerexLink.Projects;

/// <summary>
/// The download items of a project stored in zp_DownloadItem.
/// </summary>
public class ProjectDownloadItemsRetrieveLocal : IProjectDownloadItemsRetrieveLocal
{
    #region Fields

    private readonly IDataAccessor _dataAccessor;

    #endregion

    #region Constructors

    public ProjectDownloadItemsRetrieveLocal(IDataAccessor dataAccessor)
    {
        _dataAccessor = dataAccessor;
    }

    #endregion

    #region Interface methods

    public Task<IEnumerable<ProjectTransferItemModel>> RetrieveAsync(ProjectModel project) => Task.FromResult(
        _dataAccessor.Rows("SELECT ItemType, RelativePath, Status, Size, ModifiedDate FROM zp_DownloadItem " +
                "WHERE ProjectUserToken = $token ORDER BY RelativePath", ("$token", project.ProjectUserToken))
            .Select(row => new ProjectTransferItemModel
            {
                ItemType = row.Text("ItemType"),
                RelativePath = row.Text("RelativePath"),
                Status = row.Text("Status"),
                Size = row.Number("Size"),
                ModifiedDate = ProjectFileIndex.ParseStamp(row.Text("ModifiedDate"))
            }));

    #endregion
}
