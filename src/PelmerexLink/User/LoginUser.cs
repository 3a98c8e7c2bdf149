using LorraLix.DataAccess;
using LorraLix.Models;
using PelmerexLink.Helper;

namespace PelmerexLink.User;

/// <summary>
/// Logs the user in to the server and keeps the user row in zp_User; logging out clears it.
/// </summary>
public class LoginUser : ILoginUser
{
    #region Fields

    private readonly ServerConnection _server;
    private readonly IDataAccessor _dataAccessor;

    #endregion

    #region Constructors

    public LoginUser(ServerConnection server, IDataAccessor dataAccessor)
    {
        _server = server;
        _dataAccessor = dataAccessor;
    }

    #endregion

    #region Interface methods

    public async Task<bool> LogInAsync(string email, string password, Settings settings)
    {
        ServerUser user;
        try
        {
            user = await _server.SendAsync<ServerUser>(HttpMethod.Post, "api/login", new { email, password }, settings);
        }
        catch (Exception ex) when (ex.Message == "LOGINFAIL")
        {
            return false;
        }

        Store(_dataAccessor, user);
        return true;
    }

    public async Task<bool> LogOutAsync()
    {
        try
        {
            await _server.SendAsync(HttpMethod.Post, "api/logout", null);
        }
        catch (Exception)
        {
            // The login ends on this device even when the server can't be told.
        }

        Store(_dataAccessor, null);
        return true;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Replaces the stored user (none when user is null) and marks the owned projects in zp_Project.
    /// </summary>
    internal static void Store(IDataAccessor dataAccessor, ServerUser? user)
    {
        var requests = new List<DataRequest> { LocalData.Request("DELETE FROM zp_User;"), LocalData.Request("UPDATE zp_Project SET Owner = 0;") };
        if (user != null)
        {
            requests.Add(LocalData.Request(
                "INSERT INTO zp_User (Email, DisplayName, LoginToken, Owner, Subscription, FirstUploadComplete, OwnedProjects) " +
                "VALUES ($email, $displayName, $loginToken, $owner, $subscription, $firstUpload, $ownedProjects);",
                ("$email", user.Email), ("$displayName", user.DisplayName), ("$loginToken", user.LoginToken), ("$owner", user.Owner),
                ("$subscription", user.Subscription), ("$firstUpload", user.FirstUploadComplete), ("$ownedProjects", string.Join(",", user.OwnedProjects))));
            requests.AddRange(user.OwnedProjects.Select(token =>
                LocalData.Request("UPDATE zp_Project SET Owner = 1 WHERE ProjectUserToken = $token;", ("$token", token))));
        }

        dataAccessor.Execute(requests, string.Empty);
    }

    #endregion
}
