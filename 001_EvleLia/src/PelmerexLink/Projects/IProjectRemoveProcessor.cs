using LorraLix.Models;

namespace PelmerexLink.Projects;

/// <summary>
/// Unlinks a project from this device and the server.
/// </summary>
public interface IProjectRemoveProcessor
{
    Task<bool> RemoveAsync(string projectUserToken, Settings settings);
}
