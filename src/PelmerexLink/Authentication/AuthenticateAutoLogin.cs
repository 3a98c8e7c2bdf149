using LorraLix.Models;
using PelmerexLink.Models;

namespace PelmerexLink.Authentication;

/// <summary>
/// Asks the server for a one-time token that signs the logged-in user in to a page of the
/// account site; "LOGINFAIL" when the user is not (or no longer) logged in.
/// </summary>
public class AuthenticateAutoLogin : IAuthenticateAutoLogin
{
    #region Fields

    private readonly ServerConnection _server;

    #endregion

    #region Constructors

    public AuthenticateAutoLogin(ServerConnection server)
    {
        _server = server;
    }

    #endregion

    #region Interface methods

    public async Task<string> AuthenticateAsync(UserModel user, string target, Settings settings)
    {
        if (!user.LoggedIn)
        {
            return "LOGINFAIL";
        }

        try
        {
            return (await _server.SendAsync(HttpMethod.Post, "api/sso", new { target }, settings)).GetProperty("token").GetString()!;
        }
        catch (Exception ex) when (ex.Message == "LOGINFAIL")
        {
            return "LOGINFAIL";
        }
    }

    #endregion
}
