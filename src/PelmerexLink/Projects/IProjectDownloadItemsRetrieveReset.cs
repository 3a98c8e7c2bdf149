using PelmerexLink.Models;

namespace PelmerexLink.Projects;

/// <summary>
/// Clears a project's download token, so the next fetch starts from the beginning.
/// </summary>
public interface IProjectDownloadItemsRetrieveReset
{
    #region Methods

    Task ResetTokenAsync(ProjectModel project);

    #endregion
}
