using PelmerexLink.Models;

namespace PelmerexLink.Projects;

/// <summary>
/// The stored download items of a project.
/// </summary>
public interface IProjectDownloadItemsRetrieveLocal
{
    Task<IEnumerable<ProjectTransferItemModel>> RetrieveAsync(ProjectModel project);
}
