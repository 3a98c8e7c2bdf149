using System.Data;
using System.Globalization;
using LorraLix.DataAccess;
using LorraLix.Models;
using PelmerexLink.Helper;
using PelmerexLink.Models;

namespace PelmerexLink.Projects;

/// <summary>
/// The change detection shared by the transfer engine and the local project services: compares a
/// project folder with its file index (zp_FileIndex: size and modified date) and gives the new,
/// modified and deleted files. Unity projects leave out the top-level folders that
/// Exclude_Unity.txt names (one a line). Relative paths use '/'.
/// </summary>
public class ProjectFileIndex
{
    #region Fields

    private readonly IDataAccessor _dataAccessor;
    private readonly string _resourcesFolderPath;

    #endregion

    #region Constructors

    public ProjectFileIndex(IDataAccessor dataAccessor, Settings settings)
    {
        _dataAccessor = dataAccessor;
        _resourcesFolderPath = settings.ResourcesFolderPath;
    }

    #endregion

    #region Methods

    /// <summary>
    /// The stored project with the token given, or null.
    /// </summary>
    public ProjectModel? GetProject(string projectUserToken) =>
        new ProjectListRetrieveLocal(_dataAccessor).GetProjects().FirstOrDefault(project => project.ProjectUserToken == projectUserToken);

    /// <summary>
    /// The files that differ from the index: New and Modified with their size and modified date,
    /// Deleted with the indexed ones. An empty list when the folder is missing.
    /// </summary>
    public List<ProjectTransferItemModel> GetUploadItems(ProjectModel project)
    {
        var index = _dataAccessor.Rows("SELECT RelativePath, Size, ModifiedDate FROM zp_FileIndex WHERE ProjectUserToken = $token",
                ("$token", project.ProjectUserToken))
            .ToDictionary(row => row.Text("RelativePath"), row => (Size: row.Number("Size"), Modified: row.Text("ModifiedDate")));
        var items = new List<ProjectTransferItemModel>();
        if (!Directory.Exists(project.ProjectFolder))
        {
            return items;
        }

        foreach (var file in EnumerateFiles(project))
        {
            var relativePath = Path.GetRelativePath(project.ProjectFolder, file.FullName).Replace('\\', '/');
            var status = !index.Remove(relativePath, out var entry) ? "New"
                : entry.Size != file.Length || entry.Modified != Stamp(file.LastWriteTimeUtc) ? "Modified" : null;
            if (status != null)
            {
                items.Add(new ProjectTransferItemModel { RelativePath = relativePath, Status = status, Size = file.Length, ModifiedDate = file.LastWriteTimeUtc });
            }
        }

        items.AddRange(index.Select(entry => new ProjectTransferItemModel
        {
            RelativePath = entry.Key,
            Status = "Deleted",
            Size = entry.Value.Size,
            ModifiedDate = ParseStamp(entry.Value.Modified)
        }));
        return items;
    }

    /// <summary>
    /// The bytes of the new and modified files; a deleted or empty file counts 1, as the server
    /// counts download items, so that it still shows as a change to upload.
    /// </summary>
    public long GetUploadSize(ProjectModel project) =>
        GetUploadItems(project).Sum(item => item.Status == "Deleted" ? 1 : Math.Max(item.Size, 1));

    /// <summary>
    /// Records a file as it is now on disk.
    /// </summary>
    public static DataRequest IndexFile(string projectUserToken, string relativePath, FileInfo file) =>
        Request("INSERT OR REPLACE INTO zp_FileIndex (ProjectUserToken, RelativePath, Size, ModifiedDate) VALUES ($token, $path, $size, $modified)",
            ("$token", projectUserToken), ("$path", relativePath), ("$size", file.Length), ("$modified", Stamp(file.LastWriteTimeUtc)));

    public static DataRequest UnindexFile(string projectUserToken, string relativePath) =>
        Request("DELETE FROM zp_FileIndex WHERE ProjectUserToken = $token AND RelativePath = $path", ("$token", projectUserToken), ("$path", relativePath));

    public static string Stamp(DateTime utc) => utc.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture);

    public static DateTime ParseStamp(string stamp) =>
        DateTime.TryParse(stamp, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var date) ? date : DateTime.UtcNow;

    /// <summary>
    /// A SQL request with $name parameters, for the engine's and work controller's own SQL.
    /// </summary>
    public static DataRequest Request(string sql, params (string Key, object? Value)[] parameters) => LocalData.Request(sql, parameters);

    public static void Run(IDataAccessor dataAccessor, string sql, params (string Key, object? Value)[] parameters) =>
        dataAccessor.Execute([LocalData.Request(sql, parameters)], string.Empty);

    public static List<DataRow> Query(IDataAccessor dataAccessor, string sql, params (string Key, object? Value)[] parameters) =>
        dataAccessor.Rows(sql, parameters).ToList();

    /// <summary>
    /// The top-level folders a project of this type leaves out: for Unity, those Exclude_Unity.txt
    /// (in the resources folder) names.
    /// </summary>
    public static HashSet<string> ExcludedFolders(ProjectTypes projectType, string resourcesFolderPath)
    {
        var excludeFilePath = Path.Combine(resourcesFolderPath, "Exclude_Unity.txt");
        return projectType == ProjectTypes.UNITY && File.Exists(excludeFilePath)
            ? File.ReadAllLines(excludeFilePath).Select(line => line.Trim()).Where(line => line != string.Empty).ToHashSet(StringComparer.OrdinalIgnoreCase)
            : [];
    }

    private IEnumerable<FileInfo> EnumerateFiles(ProjectModel project)
    {
        var root = new DirectoryInfo(project.ProjectFolder);
        var excluded = ExcludedFolders(project.ProjectType, _resourcesFolderPath);
        var recurse = new EnumerationOptions { RecurseSubdirectories = true, IgnoreInaccessible = true };
        return root.EnumerateFiles("*", new EnumerationOptions { IgnoreInaccessible = true })
            .Concat(root.EnumerateDirectories("*", new EnumerationOptions { IgnoreInaccessible = true })
                .Where(folder => !excluded.Contains(folder.Name))
                .SelectMany(folder => folder.EnumerateFiles("*", recurse)));
    }

    #endregion
}
