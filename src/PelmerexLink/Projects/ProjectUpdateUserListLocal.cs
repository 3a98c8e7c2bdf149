using LorraLix.DataAccess;
using PelmerexLink.Helper;
using PelmerexLink.Models;

namespace PelmerexLink.Projects;

/// <summary>
/// Replaces the stored users of a project with the given list. A user already stored (matched by
/// e-mail) keeps its token, name, device and share date; a new one is stored as a pending invite
/// whose e-mail stands in for the external token until the server gives one.
/// </summary>
public class ProjectUpdateUserListLocal : IProjectUpdateUserListLocal
{
    #region Fields

    private readonly IDataAccessor _dataAccessor;

    #endregion

    #region Constructors

    public ProjectUpdateUserListLocal(IDataAccessor dataAccessor)
    {
        _dataAccessor = dataAccessor;
    }

    #endregion

    #region Interface methods

    public void UpdateUsers(string projectUserToken, List<ProjectUserModel> users)
    {
        var stored = _dataAccessor
            .Rows(ProjectUserListRetrieveLocal.UserQuery + " AND ProjectUserToken = $projectUserToken;", ("$projectUserToken", projectUserToken))
            .Select(ProjectUserListRetrieveLocal.ToModel)
            .ToList();

        // The device's own entry stays; every other row is written again from the list.
        List<DataRequest> dataRequests =
        [
            LocalData.Request("DELETE FROM zp_ProjectUser WHERE ProjectUserToken = $projectUserToken AND ExternalToken <> ProjectUserToken;",
                ("$projectUserToken", projectUserToken))
        ];
        foreach (var user in users.DistinctBy(user => user.Email.ToLowerInvariant()))
        {
            var known = stored.FirstOrDefault(item => string.Equals(item.Email, user.Email, StringComparison.OrdinalIgnoreCase));
            string externalToken = user.ExternalToken != string.Empty ? user.ExternalToken : known?.ExternalToken ?? user.Email.ToLowerInvariant();
            dataRequests.Add(LocalData.Request(@"
                    INSERT OR REPLACE INTO zp_ProjectUser (ProjectUserToken, ExternalToken, Name, Email, DeviceName, ShareType, ShareDate)
                    VALUES ($projectUserToken, $externalToken, $name, $email, $deviceName, $shareType, $shareDate);",
                ("$projectUserToken", projectUserToken),
                ("$externalToken", externalToken),
                ("$name", user.Name != string.Empty ? user.Name : known?.Name ?? user.Email),
                ("$email", user.Email),
                ("$deviceName", user.DeviceName != string.Empty ? user.DeviceName : known?.DeviceName ?? "Pending"),
                ("$shareType", (int)user.ShareType),
                ("$shareDate", user.ShareDate != string.Empty ? user.ShareDate : known?.ShareDate ?? DateTime.UtcNow.ToString("o"))));
        }

        _ = _dataAccessor.Execute(dataRequests, string.Empty);
    }

    #endregion
}
