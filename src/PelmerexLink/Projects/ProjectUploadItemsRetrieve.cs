/*
 * Lists a project's pending upload items on a thread-pool thread. It builds a ProjectFileIndex
 * from freshly loaded settings, prefers the index's stored copy of the project, and returns the
 * items sorted by relative path.
 */
using LorraLix.Data;
using LorraLix.DataAccess;
using PelmerexLink.Models;

namespace PelmerexLink.Projects;

/// <summary>
/// The files of a project that wait to be uploaded: New, Modified or Deleted against its file
/// index.
/// </summary>
public class ProjectUploadItemsRetrieve : IProjectUploadItemsRetrieve
{
    #region Fields

    private readonly IDataAccessor _dataAccessor;
    private readonly ISettingsLoader _settingsLoader;

    #endregion

    #region Constructors

    public ProjectUploadItemsRetrieve(IDataAccessor dataAccessor, ISettingsLoader settingsLoader)
    {
        _dataAccessor = dataAccessor;
        _settingsLoader = settingsLoader;
    }

    #endregion

    #region Interface methods

    public Task<IEnumerable<ProjectTransferItemModel>> RetrieveAsync(ProjectModel project) => Task.Run(() =>
    {
        var fileIndex = new ProjectFileIndex(_dataAccessor, _settingsLoader.LoadSettings());
        // When the index has no record for the token, the caller's own model is used, so the
        // listing still runs.
        var stored = fileIndex.GetProject(project.ProjectUserToken) ?? project;
        // ToList runs the sort inside Task.Run rather than when the caller enumerates. The cast
        // gives the lambda the IEnumerable return type that the Task result needs.
        return (IEnumerable<ProjectTransferItemModel>)fileIndex.GetUploadItems(stored).OrderBy(item => item.RelativePath).ToList();
    });

    #endregion
}
