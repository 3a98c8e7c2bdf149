namespace PelmerexLink.Projects;

/// <summary>
/// The bytes of a project's files that changed since the last upload.
/// </summary>
public interface IProjectStorageChangeLocal
{
    #region Methods

    long GetTotalSize(string projectUserToken);

    #endregion
}
