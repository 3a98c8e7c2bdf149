/*
 * Writes a project's e-mail flag to zp_Project as 1 or 0 synchronously, then reports completion
 * with an already finished task.
 */
using LorraLix.DataAccess;
using PelmerexLink.Helper;

namespace PelmerexLink.Projects;

/// <summary>
/// Stores in zp_Project whether a project sends e-mails about its transfers.
/// </summary>
public class ProjectUpdateEmailStatusLocal : IProjectUpdateEmailStatusLocal
{
    #region Fields

    private readonly IDataAccessor _dataAccessor;

    #endregion

    #region Constructors

    public ProjectUpdateEmailStatusLocal(IDataAccessor dataAccessor)
    {
        _dataAccessor = dataAccessor;
    }

    #endregion

    #region Interface methods

    public Task SetSendEmailsAsync(string projectUserToken, bool sendEmails)
    {
        // Both values are bound as parameters, not spliced into the SQL text. The Execute result
        // is discarded, and a token with no matching row simply updates nothing.
        _ = _dataAccessor.Execute(
            [LocalData.Request("UPDATE zp_Project SET SendEmails = $sendEmails WHERE ProjectUserToken = $projectUserToken;",
                ("$sendEmails", sendEmails ? 1 : 0), ("$projectUserToken", projectUserToken))],
            string.Empty);
        // The update has already run by this point, so awaiting the returned task never waits on
        // the database.
        return Task.CompletedTask;
    }

    #endregion
}
