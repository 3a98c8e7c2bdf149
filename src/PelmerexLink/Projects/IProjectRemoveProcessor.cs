using LorraLix.Models;

namespace PelmerexLink.Projects;

/// <summary>
/// Unlinks a project from this device and the server.
/// </summary>
public interface IProjectRemoveProcessor
{
    #region Methods

    Task<bool> RemoveAsync(string projectUserToken, Settings settings);

    #endregion
}
