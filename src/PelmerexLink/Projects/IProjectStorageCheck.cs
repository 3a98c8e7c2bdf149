using LorraLix.Models;
using PelmerexLink.Models;

namespace PelmerexLink.Projects;

/// <summary>
/// Checks the owner's storage allowance against the bytes a project needs.
/// </summary>
public interface IProjectStorageCheck
{
    #region Methods

    Task<StorageModel> CheckStorageAsync(ProjectModel project, int userCount, Settings settings);

    Task<StorageModel> CheckStorageAsync(string folderPath, int userCount, Settings settings);

    #endregion
}
