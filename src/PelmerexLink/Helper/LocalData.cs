using System.Data;
using LorraLix.DataAccess;

namespace PelmerexLink.Helper;

/// <summary>
/// Short forms for the local services: SQL requests with $name parameters, their result rows, and
/// the comparison of folder paths.
/// </summary>
internal static class LocalData
{
    #region Methods

    public static DataRequest Request(string commandText, params (string Key, object? Value)[] parameters) =>
        new(commandText, parameters.Select(parameter => new DataParameter { Key = parameter.Key, Value = parameter.Value }).ToList(), null);

    public static IEnumerable<DataRow> Rows(this IDataAccessor dataAccessor, string commandText, params (string Key, object? Value)[] parameters)
    {
        DataSet? dataSet = dataAccessor.Retrieve(Request(commandText, parameters), string.Empty);
        return dataSet == null || dataSet.Tables.Count == 0 ? [] : dataSet.Tables[0].Rows.Cast<DataRow>();
    }

    public static string Text(this DataRow row, string column) => row[column]?.ToString() ?? string.Empty;

    public static long Number(this DataRow row, string column) => row[column] is DBNull ? 0 : Convert.ToInt64(row[column]);

    /// <summary>
    /// The full path without a trailing separator.
    /// </summary>
    public static string FullPath(string path)
    {
        string fullPath = Path.GetFullPath(path);
        string trimmed = fullPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        return trimmed.Length == 0 ? fullPath : trimmed;
    }

    /// <summary>
    /// Whether path is folder or lies inside it (both full paths).
    /// </summary>
    public static bool IsSameOrInside(string path, string folder) =>
        path == folder || path.StartsWith(folder.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.Ordinal);

    /// <summary>
    /// The stored project folders with whether this device's user owns them.
    /// </summary>
    public static IEnumerable<(string Folder, bool Owner)> ProjectFolders(this IDataAccessor dataAccessor) =>
        dataAccessor.Rows("SELECT ProjectFolder, Owner FROM zp_Project WHERE ProjectFolder <> '';")
            .Select(row => (FullPath(row.Text("ProjectFolder")), row.Number("Owner") != 0));

    #endregion
}
