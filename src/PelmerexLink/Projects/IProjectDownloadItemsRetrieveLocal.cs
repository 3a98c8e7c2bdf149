using PelmerexLink.Models;

namespace PelmerexLink.Projects;

/// <summary>
/// The stored download items of a project.
/// </summary>
public interface IProjectDownloadItemsRetrieveLocal
{
    #region Methods

    Task<IEnumerable<ProjectTransferItemModel>> RetrieveAsync(ProjectModel project);

    #endregion
}
