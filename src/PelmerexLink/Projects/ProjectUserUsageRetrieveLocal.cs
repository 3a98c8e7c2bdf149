/*
 * Reads a project's transfer activity from zp_ProjectActivity by project user token, newest
 * TransferDate first. Each text column is copied into a ProjectUserUsage. The query runs
 * synchronously, and the list is returned inside a completed task.
 */
using LorraLix.DataAccess;
using PelmerexLink.Helper;
using PelmerexLink.Models;

namespace PelmerexLink.Projects;

/// <summary>
/// Reads the transfers of a project's users from zp_ProjectActivity, newest first.
/// </summary>
public class ProjectUserUsageRetrieveLocal : IProjectUserUsageRetrieveLocal
{
    #region Fields

    private readonly IDataAccessor _dataAccessor;

    #endregion

    #region Constructors

    public ProjectUserUsageRetrieveLocal(IDataAccessor dataAccessor)
    {
        _dataAccessor = dataAccessor;
    }

    #endregion

    #region Interface methods

    /// <summary>
    /// The database orders rows by the stored TransferDate value. That value, like the other
    /// columns, is passed on as text without any parsing.
    /// </summary>
    public Task<List<ProjectUserUsage>> RetrieveAsync(ProjectModel project) =>
        Task.FromResult(_dataAccessor.Rows(@"
                SELECT
                    Name, Email, DeviceName, TransferType, TransferStatus, TransferDate
                FROM
                    zp_ProjectActivity
                WHERE
                    ProjectUserToken = $projectUserToken
                ORDER BY
                    TransferDate DESC
                ;", ("$projectUserToken", project.ProjectUserToken))
            .Select(row => new ProjectUserUsage
            {
                Name = row.Text("Name"),
                Email = row.Text("Email"),
                DeviceName = row.Text("DeviceName"),
                TransferType = row.Text("TransferType"),
                TransferStatus = row.Text("TransferStatus"),
                TransferDate = row.Text("TransferDate")
            })
            .ToList());

    #endregion
}
