using LorraLix.DataAccess;
using LorraLix.Models;
using PelmerexLink.Helper;

namespace PelmerexLink.Projects;

/// <summary>
/// Unlinks a project on the server (the owner's unlink removes the project for everyone) and
/// deletes its rows on this device. The folder and its files stay.
/// </summary>
public class ProjectRemoveProcessor : IProjectRemoveProcessor
{
    #region Fields

    private static readonly string[] ProjectTables =
        ["zp_ProjectUser", "zp_ProjectActivity", "zp_FileIndex", "zp_DownloadItem", "zp_ScheduledTransfer", "zp_Project"];

    private readonly ServerConnection _server;
    private readonly IDataAccessor _dataAccessor;

    #endregion

    #region Constructors

    public ProjectRemoveProcessor(ServerConnection server, IDataAccessor dataAccessor)
    {
        _server = server;
        _dataAccessor = dataAccessor;
    }

    #endregion

    #region Interface methods

    public async Task<bool> RemoveAsync(string projectUserToken, Settings settings)
    {
        try
        {
            await _server.SendAsync(HttpMethod.Delete, $"api/links/{projectUserToken}", null, settings);
        }
        catch (Exception ex) when (ex.Message == "FAIL_ProjectUnavailable")
        {
            // Already gone on the server (removed by its owner): only the local rows are left.
        }

        var requests = ProjectTables
            .Select(table => LocalData.Request($"DELETE FROM {table} WHERE ProjectUserToken = $token;", ("$token", projectUserToken)))
            .Append(LocalData.Request(
                "UPDATE zp_User SET OwnedProjects = TRIM(REPLACE(',' || OwnedProjects || ',', ',' || $token || ',', ','), ',');",
                ("$token", projectUserToken)));
        _dataAccessor.Execute(requests, string.Empty);
        return true;
    }

    #endregion
}
