using LorraLix.Models;
using PelmerexLink.Models;

namespace PelmerexLink.Authentication;

/// <summary>
/// Gets a one-time token that signs the user in to a page of the account site, or "LOGINFAIL".
/// </summary>
public interface IAuthenticateAutoLogin
{
    #region Methods

    Task<string> AuthenticateAsync(UserModel user, string target, Settings settings);

    #endregion
}
