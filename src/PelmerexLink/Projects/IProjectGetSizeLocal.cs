using PelmerexLink.Models;

namespace PelmerexLink.Projects;

/// <summary>
/// The folder and file counts and total size of a project.
/// </summary>
public interface IProjectGetSizeLocal
{
    #region Methods

    Task<ProjectSizeModel> GetProjectSizeAsync(string projectUserToken);

    #endregion
}
