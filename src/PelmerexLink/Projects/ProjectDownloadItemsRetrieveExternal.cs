/*
 * Fetches the items added on the server since the project's stored download item token and saves
 * them in zp_DownloadItem. It reads the stored token, asks the server for newer items and a new
 * token, upserts each item by project and relative path, and saves the new token. All of these
 * writes run in the same transaction, and the in-memory model is updated last.
 */
using System.Globalization;
using LorraLix.DataAccess;
using LorraLix.Models;
using PelmerexLink.Helper;
using PelmerexLink.Models;

namespace PelmerexLink.Projects;

/// <summary>
/// Fetches the project's download items added on the server since zp_Project.DownloadItemToken
/// into zp_DownloadItem (one row per path, the newest wins) and stores the new token.
/// </summary>
public class ProjectDownloadItemsRetrieveExternal : IProjectDownloadItemsRetrieveExternal
{
    #region Fields

    private readonly ServerConnection _server;
    private readonly IDataAccessor _dataAccessor;

    #endregion

    #region Constructors

    public ProjectDownloadItemsRetrieveExternal(ServerConnection server, IDataAccessor dataAccessor)
    {
        _server = server;
        _dataAccessor = dataAccessor;
    }

    #endregion

    #region Interface methods

    public async Task RetrieveAsync(ProjectModel project, Settings settings)
    {
        // When there is no row or no token yet, an empty string is sent.
        var downloadItemToken = _dataAccessor.Rows("SELECT DownloadItemToken FROM zp_Project WHERE ProjectUserToken = $token;", ("$token", project.ProjectUserToken))
            .Select(row => row.Text("DownloadItemToken")).FirstOrDefault() ?? string.Empty;
        var list = await _server.GetDownloadItemsAsync(project.ProjectUserToken, downloadItemToken, settings);
        // The upsert is keyed on project and relative path, so a path that changes several times
        // keeps only the newest item.
        var requests = list.Items.Select(item => LocalData.Request(
                "INSERT INTO zp_DownloadItem (ProjectUserToken, ItemToken, ItemType, RelativePath, Status, Size, ModifiedDate) " +
                "VALUES ($token, $itemToken, $itemType, $path, $status, $size, $modified) " +
                "ON CONFLICT (ProjectUserToken, RelativePath) DO UPDATE SET ItemToken = excluded.ItemToken, ItemType = excluded.ItemType, " +
                "Status = excluded.Status, Size = excluded.Size, ModifiedDate = excluded.ModifiedDate;",
                ("$token", project.ProjectUserToken), ("$itemToken", item.ItemToken), ("$itemType", item.ItemType), ("$path", item.RelativePath),
                ("$status", item.Status), ("$size", item.Size), ("$modified", item.ModifiedDate.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture))))
            .Append(LocalData.Request("UPDATE zp_Project SET DownloadItemToken = $itemToken WHERE ProjectUserToken = $token;",
                ("$itemToken", list.Token), ("$token", project.ProjectUserToken)));
        _dataAccessor.Execute(requests, string.Empty);
        // The model's token changes only after the batch has been committed.
        project.DownloadItemToken = list.Token;
    }

    #endregion
}
