using PelmerexLink.Models;

namespace PelmerexLink.Projects;

/// <summary>
/// The transfers of a project's users.
/// </summary>
public interface IProjectUserUsageRetrieveLocal
{
    #region Methods

    Task<List<ProjectUserUsage>> RetrieveAsync(ProjectModel project);

    #endregion
}
