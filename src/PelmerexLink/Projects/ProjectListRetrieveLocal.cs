/*
 * Loads every project row of zp_Project sorted by display name and gives each its user list. All
 * project users are fetched in one query and grouped by project user token, rather than queried
 * once per project. The integer columns Owner, SendEmails and LastTransferCritical become booleans
 * by comparing with zero, and ProjectType is cast to the enum.
 */
using LorraLix.DataAccess;
using PelmerexLink.Helper;
using PelmerexLink.Models;

namespace PelmerexLink.Projects;

/// <summary>
/// Reads the projects of this device from zp_Project, each with its users from zp_ProjectUser.
/// </summary>
public class ProjectListRetrieveLocal : IProjectListRetrieveLocal
{
    #region Fields

    private readonly IDataAccessor _dataAccessor;

    #endregion

    #region Constructors

    public ProjectListRetrieveLocal(IDataAccessor dataAccessor)
    {
        _dataAccessor = dataAccessor;
    }

    #endregion

    #region Interface methods

    public IEnumerable<ProjectModel> GetProjects()
    {
        // The lookup is filled once, before the project query runs. Indexing an ILookup with a
        // token that has no users yields an empty sequence rather than throwing, so a project
        // without other users gets an empty list. Inside each group the rows keep their Name,
        // Email order.
        var users = _dataAccessor.Rows(ProjectUserListRetrieveLocal.UserQuery + " ORDER BY Name, Email;")
            .ToLookup(row => row.Text("ProjectUserToken"), ProjectUserListRetrieveLocal.ToModel);
        // ToList reads all rows now, so the caller never enumerates a query that is still
        // deferred.
        return _dataAccessor.Rows(@"
                SELECT
                    ProjectUserToken, DisplayName, ProjectFolder, Owner, ProjectType, SendEmails,
                    UploadAmount, DownloadAmount, DownloadItemToken, LastTransferCritical
                FROM
                    zp_Project
                ORDER BY
                    DisplayName
                ;")
            .Select(row => new ProjectModel
            {
                ProjectUserToken = row.Text("ProjectUserToken"),
                DisplayName = row.Text("DisplayName"),
                ProjectFolder = row.Text("ProjectFolder"),
                Owner = row.Number("Owner") != 0,
                ProjectType = (ProjectTypes)row.Number("ProjectType"),
                SendEmails = row.Number("SendEmails") != 0,
                UploadAmount = row.Number("UploadAmount"),
                DownloadAmount = row.Number("DownloadAmount"),
                DownloadItemToken = row.Text("DownloadItemToken"),
                LastTransferCriticalError = row.Number("LastTransferCritical") != 0,
                ProjectUsers = users[row.Text("ProjectUserToken")].ToList()
            })
            .ToList();
    }

    #endregion
}
