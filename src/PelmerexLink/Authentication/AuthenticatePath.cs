using LorraLix.DataAccess;
using PelmerexLink.Helper;

namespace PelmerexLink.Authentication;

/// <summary>
/// Checks a folder that is to be shared. Restricted: a missing folder, a drive root, the home
/// folder, any folder holding or inside Documents/Pelmerex, and system folders. A project folder
/// this device's user owns is allowed (sharing it again updates its users); one owned by another
/// user already exists. A folder inside or holding another project folder has a parent folder.
/// The drive must tell its free space.
/// </summary>
public class AuthenticatePath : IAuthenticatePath
{
    #region Fields

    private static readonly string[] SystemFolders =
        ["/bin", "/sbin", "/boot", "/dev", "/etc", "/lib", "/proc", "/sys", "/usr", "/System", "/Library", "/Applications"];

    private readonly IDataAccessor _dataAccessor;

    #endregion

    #region Constructors

    public AuthenticatePath(IDataAccessor dataAccessor)
    {
        _dataAccessor = dataAccessor;
    }

    #endregion

    #region Interface methods

    public Task<PathAuthentication> AuthenticateAsync(string folderPath) => Task.Run(() =>
    {
        if (string.IsNullOrWhiteSpace(folderPath) || !Directory.Exists(folderPath))
        {
            return PathAuthentication.RestrictedPath;
        }

        string folder = LocalData.FullPath(folderPath);
        string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        string pelmerexFolder = LocalData.FullPath(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Pelmerex"));
        var specialFolders = new[]
            {
                Environment.SpecialFolder.ApplicationData, Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolder.CommonApplicationData,
                Environment.SpecialFolder.Windows, Environment.SpecialFolder.System, Environment.SpecialFolder.ProgramFiles, Environment.SpecialFolder.ProgramFilesX86
            }
            .Select(Environment.GetFolderPath).Append(home == string.Empty ? string.Empty : Path.Combine(home, "Library"));
        if (folder == Path.GetPathRoot(folder)
            || (home != string.Empty && folder == LocalData.FullPath(home))
            || DriveInfo.GetDrives().Any(drive => LocalData.FullPath(drive.Name) == folder)
            || LocalData.IsSameOrInside(folder, pelmerexFolder) || LocalData.IsSameOrInside(pelmerexFolder, folder)
            || SystemFolders.Concat(specialFolders).Where(path => path != string.Empty)
                .Any(path => LocalData.IsSameOrInside(folder, LocalData.FullPath(path))))
        {
            return PathAuthentication.RestrictedPath;
        }

        var projects = _dataAccessor.ProjectFolders().ToList();
        if (projects.Any(project => project.Folder == folder))
        {
            return projects.Any(project => project.Folder == folder && project.Owner) ? PathAuthentication.Allowed : PathAuthentication.FolderAlreadyExist;
        }

        if (projects.Any(project => LocalData.IsSameOrInside(folder, project.Folder) || LocalData.IsSameOrInside(project.Folder, folder)))
        {
            return PathAuthentication.HasParentFolder;
        }

        try
        {
            return new DriveInfo(folder) is { IsReady: true, AvailableFreeSpace: >= 0 } ? PathAuthentication.Allowed : PathAuthentication.UnknownFreeSpace;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException)
        {
            return PathAuthentication.UnknownFreeSpace;
        }
    });

    #endregion
}
