using LorraLix.DataAccess;
using PelmerexLink.Helper;

namespace PelmerexLink.Projects;

/// <summary>
/// A folder is in use when it is a project folder, lies inside one or holds one.
/// </summary>
public class ProjectCheckFolderInUseLocal : IProjectCheckFolderInUseLocal
{
    #region Fields

    private readonly IDataAccessor _dataAccessor;

    #endregion

    #region Constructors

    public ProjectCheckFolderInUseLocal(IDataAccessor dataAccessor)
    {
        _dataAccessor = dataAccessor;
    }

    #endregion

    #region Interface methods

    public bool FolderInUse(string folder)
    {
        string fullPath = LocalData.FullPath(folder);
        return _dataAccessor.ProjectFolders()
            .Any(project => LocalData.IsSameOrInside(fullPath, project.Folder) || LocalData.IsSameOrInside(project.Folder, fullPath));
    }

    #endregion
}
