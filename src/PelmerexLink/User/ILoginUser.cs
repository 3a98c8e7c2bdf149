using LorraLix.Models;

namespace PelmerexLink.User;

/// <summary>
/// Logs the user in to the server and out again.
/// </summary>
public interface ILoginUser
{
    #region Methods

    Task<bool> LogInAsync(string email, string password, Settings settings);

    Task<bool> LogOutAsync();

    #endregion
}
