/*
 * Measures a project folder on disk on a thread-pool thread. It looks up the folder and type in
 * zp_Project, walks the top level, and sums folders, files and bytes. Files at the root are always
 * counted. Each top-level folder not in the excluded set is counted together with its whole tree.
 */
using LorraLix.Data;
using LorraLix.DataAccess;
using PelmerexLink.Helper;
using PelmerexLink.Models;

namespace PelmerexLink.Projects;

/// <summary>
/// Counts the folders, files and bytes of a project folder on disk. A Unity project leaves out the
/// top-level folders that Exclude_Unity.txt names, as its transfers do.
/// </summary>
public class ProjectGetSizeLocal : IProjectGetSizeLocal
{
    #region Fields

    private readonly IDataAccessor _dataAccessor;
    private readonly ISettingsLoader _settingsLoader;

    #endregion

    #region Constructors

    public ProjectGetSizeLocal(IDataAccessor dataAccessor, ISettingsLoader settingsLoader)
    {
        _dataAccessor = dataAccessor;
        _settingsLoader = settingsLoader;
    }

    #endregion

    #region Interface methods

    public Task<ProjectSizeModel> GetProjectSizeAsync(string projectUserToken) => Task.Run(() =>
    {
        ProjectSizeModel size = new();
        var project = _dataAccessor.Rows("SELECT ProjectFolder, ProjectType FROM zp_Project WHERE ProjectUserToken = $projectUserToken;",
            ("$projectUserToken", projectUserToken)).FirstOrDefault();
        // An unknown token or a folder that no longer exists gives a model with its starting
        // values instead of an error.
        if (project == null || !Directory.Exists(project.Text("ProjectFolder")))
        {
            return size;
        }

        var root = new DirectoryInfo(project.Text("ProjectFolder"));
        var excluded = ProjectFileIndex.ExcludedFolders((ProjectTypes)project.Number("ProjectType"), _settingsLoader.LoadSettings().ResourcesFolderPath);

        // AttributesToSkip = 0 includes hidden and system entries, which the default would skip.
        // IgnoreInaccessible skips entries that cannot be opened instead of throwing.
        EnumerationOptions options = new() { RecurseSubdirectories = true, IgnoreInaccessible = true, AttributesToSkip = 0 };
        // The top level is not recursive, so exclusion applies only to top-level folder names. A
        // folder with an excluded name deeper down is still counted.
        foreach (var info in root.EnumerateFileSystemInfos("*", new EnumerationOptions { IgnoreInaccessible = true, AttributesToSkip = 0 }))
        {
            if (info is FileInfo file)
            {
                size.FileCount++;
                size.TotalSize += file.Length;
            }
            else if (info is DirectoryInfo folder && !excluded.Contains(folder.Name))
            {
                // The top-level folder counts itself, and its recursive walk adds every nested
                // folder and file. For example, a 10-byte root file, an excluded Library folder,
                // and an Assets folder holding sub/ and a 20-byte file give 2 folders, 2 files and
                // 30 bytes.
                size.FolderCount++;
                foreach (var item in folder.EnumerateFileSystemInfos("*", options))
                {
                    size.FolderCount += item is DirectoryInfo ? 1 : 0;
                    size.FileCount += item is FileInfo ? 1 : 0;
                    size.TotalSize += (item as FileInfo)?.Length ?? 0;
                }
            }
        }

        return size;
    });

    #endregion
}
