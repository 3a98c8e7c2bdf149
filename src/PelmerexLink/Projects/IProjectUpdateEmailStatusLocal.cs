namespace PelmerexLink.Projects;

/// <summary>
/// Stores whether a project sends e-mails about its transfers.
/// </summary>
public interface IProjectUpdateEmailStatusLocal
{
    #region Methods

    Task SetSendEmailsAsync(string projectUserToken, bool sendEmails);

    #endregion
}
