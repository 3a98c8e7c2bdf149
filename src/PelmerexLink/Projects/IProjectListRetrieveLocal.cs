using PelmerexLink.Models;

namespace PelmerexLink.Projects;

/// <summary>
/// The projects stored on this device.
/// </summary>
public interface IProjectListRetrieveLocal
{
    #region Methods

    IEnumerable<ProjectModel> GetProjects();

    #endregion
}
