/*
 * Builds the user model from the single zp_User row, or returns a default UserModel when there is
 * no row. The async path asks the server's api/user only when a row exists. It stores that answer,
 * or passes null to LoginUser.Store on the LOGINTOKEN error, then reads the table again so the
 * result always matches what was stored.
 */
using LorraLix.DataAccess;
using PelmerexLink.Helper;
using PelmerexLink.Models;

namespace PelmerexLink.User;

/// <summary>
/// Reads the stored user from zp_User (a guest when there is none), or refreshes it from the
/// server first. A login the server no longer knows ends here.
/// </summary>
public class RetrieveUser : IRetrieveUser
{
    #region Fields

    private readonly ServerConnection _server;
    private readonly IDataAccessor _dataAccessor;

    #endregion

    #region Constructors

    public RetrieveUser(ServerConnection server, IDataAccessor dataAccessor)
    {
        _server = server;
        _dataAccessor = dataAccessor;
    }

    #endregion

    #region Interface methods

    public UserModel RetrieveUserData()
    {
        // LIMIT 1 means only one row is ever considered, even if the table holds more.
        var row = _dataAccessor.Rows("SELECT DisplayName, LoginToken, Owner, Subscription, FirstUploadComplete, OwnedProjects FROM zp_User LIMIT 1;")
            .FirstOrDefault();
        // The mere presence of a row marks the user as logged in; the stored values are not
        // checked.
        return row == null ? new UserModel() : new UserModel
        {
            LoggedIn = true,
            DisplayName = row.Text("DisplayName"),
            LoginToken = row.Text("LoginToken"),
            Owner = row.Number("Owner") != 0,
            Subscription = row.Number("Subscription") != 0,
            FirstUploadComplete = row.Number("FirstUploadComplete") != 0,
            OwnedProjects = row.Text("OwnedProjects").Split(',', StringSplitOptions.RemoveEmptyEntries).ToList()
        };
    }

    public async Task<UserModel> RetrieveUserDataAsync()
    {
        // With no stored login, no server call is made and the default model is returned.
        if (RetrieveUserData().LoggedIn)
        {
            try
            {
                // Any other failure, such as a network error or PelmerexOutOfDateException,
                // propagates and leaves the stored row unchanged.
                LoginUser.Store(_dataAccessor, await _server.SendAsync<ServerUser>(HttpMethod.Get, "api/user", null));
            }
            catch (Exception ex) when (ex.Message == "LOGINTOKEN")
            {
                // Only the LOGINTOKEN code is handled here; Store receives null in place of a
                // server user.
                LoginUser.Store(_dataAccessor, null);
            }
        }

        // The table is read again so the returned model reflects whatever Store wrote.
        return RetrieveUserData();
    }

    #endregion
}
