using PelmerexLink.Models;

namespace PelmerexLink.Projects;

/// <summary>
/// The files of a project that wait to be uploaded.
/// </summary>
public interface IProjectUploadItemsRetrieve
{
    #region Methods

    Task<IEnumerable<ProjectTransferItemModel>> RetrieveAsync(ProjectModel project);

    #endregion
}
