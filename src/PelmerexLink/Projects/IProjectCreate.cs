using LorraLix.Models;
using PelmerexLink.Helper;
using PelmerexLink.Models;

namespace PelmerexLink.Projects;

/// <summary>
/// Registers a new project with the server, or this device as a user of a shared one.
/// </summary>
public interface IProjectCreate
{
    #region Methods

    Task<ProjectModel> RegisterUserAsync(string accessToken, string folder, Settings settings);

    Task<ProjectModel?> RegisterAsync(string folder, ProjectTypes projectType, List<ProjectUserModel> users, Settings settings);

    #endregion
}
