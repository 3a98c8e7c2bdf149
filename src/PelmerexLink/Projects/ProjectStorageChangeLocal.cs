/*
 * Computes the byte count a project would upload. It builds a ProjectFileIndex from the data
 * accessor and freshly loaded settings, finds the project by its user token, and asks the index
 * for the upload size.
 */
using LorraLix.Data;
using LorraLix.DataAccess;

namespace PelmerexLink.Projects;

/// <summary>
/// The bytes of a project's new and modified files compared with its file index.
/// </summary>
public class ProjectStorageChangeLocal : IProjectStorageChangeLocal
{
    #region Fields

    private readonly IDataAccessor _dataAccessor;
    private readonly ISettingsLoader _settingsLoader;

    #endregion

    #region Constructors

    public ProjectStorageChangeLocal(IDataAccessor dataAccessor, ISettingsLoader settingsLoader)
    {
        _dataAccessor = dataAccessor;
        _settingsLoader = settingsLoader;
    }

    #endregion

    #region Interface methods

    public long GetTotalSize(string projectUserToken)
    {
        var fileIndex = new ProjectFileIndex(_dataAccessor, _settingsLoader.LoadSettings());
        // The `is { } project` pattern tests for null and binds the result in one step, so a token
        // the index does not know yields 0 instead of an exception.
        return fileIndex.GetProject(projectUserToken) is { } project ? fileIndex.GetUploadSize(project) : 0;
    }

    #endregion
}
