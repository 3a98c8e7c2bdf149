using LorraLix.DataAccess;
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
        ProjectFileIndex.Query(_dataAccessor, "SELECT ItemType, RelativePath, Status, Size, ModifiedDate FROM zp_DownloadItem " +
                "WHERE ProjectUserToken = $token ORDER BY RelativePath", ("$token", project.ProjectUserToken))
            .Select(row => new ProjectTransferItemModel
            {
                ItemType = (string)row["ItemType"],
                RelativePath = (string)row["RelativePath"],
                Status = (string)row["Status"],
                Size = Convert.ToInt64(row["Size"]),
                ModifiedDate = ProjectFileIndex.ParseStamp((string)row["ModifiedDate"])
            }));

    #endregion
}
