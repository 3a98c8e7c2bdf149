using LorraLix.Models;
using PelmerexLink.Models;

namespace PelmerexLink.Projects;

/// <summary>
/// Asks the server whether the account has room for the bytes to upload: the folder's bytes on
/// disk for a new project, the not-yet-uploaded bytes for an existing one. The server keeps one
/// copy per project, so the user count does not change the bytes.
/// </summary>
public class ProjectStorageCheck : IProjectStorageCheck
{
    #region Fields

    private readonly ServerConnection _server;
    private readonly IProjectStorageChangeLocal _storageChange;

    #endregion

    #region Constructors

    public ProjectStorageCheck(ServerConnection server, IProjectStorageChangeLocal storageChange)
    {
        _server = server;
        _storageChange = storageChange;
    }

    #endregion

    #region Interface methods

    public Task<StorageModel> CheckStorageAsync(ProjectModel project, int userCount, Settings settings) =>
        CheckAsync(project.ProjectUserToken, _storageChange.GetTotalSize(project.ProjectUserToken), settings);

    public Task<StorageModel> CheckStorageAsync(string folderPath, int userCount, Settings settings)
    {
        var options = new EnumerationOptions { RecurseSubdirectories = true, IgnoreInaccessible = true, AttributesToSkip = 0 };
        return CheckAsync(null, new DirectoryInfo(folderPath).EnumerateFiles("*", options).Sum(file => file.Length), settings);
    }

    #endregion

    #region Methods

    private async Task<StorageModel> CheckAsync(string? projectUserToken, long bytes, Settings settings)
    {
        var answer = await _server.SendAsync(HttpMethod.Post, "api/storage", new { projectUserToken, bytes }, settings);
        return new StorageModel(answer.GetProperty("checkToken").GetGuid(), answer.GetProperty("passed").GetBoolean(),
            answer.GetProperty("required").GetInt64(), answer.GetProperty("deficit").GetInt64(), answer.GetProperty("isOwner").GetBoolean());
    }

    #endregion
}
