/*
 * Reads one project's users ordered by name, then e-mail, and maps each row to a ProjectUserModel.
 * The shared query text and row mapper are also used by ProjectListRetrieveLocal, which appends
 * only its own ORDER BY to fetch the users of all projects at once.
 */
using System.Data;
using LorraLix.DataAccess;
using PelmerexLink.Helper;
using PelmerexLink.Models;

namespace PelmerexLink.Projects;

/// <summary>
/// Reads a project's users from zp_ProjectUser. The entry of the device's own user (its external
/// token is the project user token) is left out.
/// </summary>
public class ProjectUserListRetrieveLocal : IProjectUserListRetrieveLocal
{
    #region Fields

    /// <summary>
    /// The text ends inside an open WHERE clause with no semicolon, so callers can append "AND …"
    /// and "ORDER BY …". Ending it with a semicolon or dropping the WHERE would break both callers.
    /// </summary>
    internal const string UserQuery = @"
            SELECT
                ProjectUserToken, ExternalToken, Name, Email, DeviceName, ShareType, ShareDate
            FROM
                zp_ProjectUser
            WHERE
                ExternalToken <> ProjectUserToken";

    private readonly IDataAccessor _dataAccessor;

    #endregion

    #region Constructors

    public ProjectUserListRetrieveLocal(IDataAccessor dataAccessor)
    {
        _dataAccessor = dataAccessor;
    }

    #endregion

    #region Interface methods

    /// <summary>
    /// The query runs synchronously on the calling thread, and the finished list is wrapped in a
    /// completed task.
    /// </summary>
    public Task<IEnumerable<ProjectUserModel>> RetrieveAsync(ProjectModel project) =>
        Task.FromResult<IEnumerable<ProjectUserModel>>(_dataAccessor
            .Rows(UserQuery + " AND ProjectUserToken = $projectUserToken ORDER BY Name, Email;", ("$projectUserToken", project.ProjectUserToken))
            .Select(ToModel).ToList());

    #endregion

    #region Methods

    /// <summary>
    /// The row must carry the columns selected by UserQuery. ShareType is cast without a range
    /// check, so an unknown number gives an enum value with no name.
    /// </summary>
    internal static ProjectUserModel ToModel(DataRow row) =>
        new(row.Text("ExternalToken"), row.Text("Name"), row.Text("Email"), row.Text("DeviceName"), (ShareTypes)row.Number("ShareType"), row.Text("ShareDate"));

    #endregion
}
