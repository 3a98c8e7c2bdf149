using LorraLix.Models;
using PelmerexLink.Models;

namespace PelmerexLink.Projects;

/// <summary>
/// Fetches a project's new download items from the server into the local store.
/// </summary>
public interface IProjectDownloadItemsRetrieveExternal
{
    #region Methods

    Task RetrieveAsync(ProjectModel project, Settings settings);

    #endregion
}
