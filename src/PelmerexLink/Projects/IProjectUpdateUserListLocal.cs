using PelmerexLink.Models;

namespace PelmerexLink.Projects;

/// <summary>
/// Replaces the stored user list of a project.
/// </summary>
public interface IProjectUpdateUserListLocal
{
    #region Methods

    void UpdateUsers(string projectUserToken, List<ProjectUserModel> users);

    #endregion
}
