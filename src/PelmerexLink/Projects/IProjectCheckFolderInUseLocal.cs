namespace PelmerexLink.Projects;

/// <summary>
/// Tells whether a folder is already a project folder.
/// </summary>
public interface IProjectCheckFolderInUseLocal
{
    #region Methods

    bool FolderInUse(string folder);

    #endregion
}
