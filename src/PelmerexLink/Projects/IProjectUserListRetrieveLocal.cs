using PelmerexLink.Models;

namespace PelmerexLink.Projects;

/// <summary>
/// The stored users of a project.
/// </summary>
public interface IProjectUserListRetrieveLocal
{
    #region Methods

    Task<IEnumerable<ProjectUserModel>> RetrieveAsync(ProjectModel project);

    #endregion
}
