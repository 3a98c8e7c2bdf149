using PelmerexLink.Models;

namespace PelmerexLink.User;

/// <summary>
/// Gets the user's details: the stored copy, or a fresh copy from the server.
/// </summary>
public interface IRetrieveUser
{
    #region Methods

    UserModel RetrieveUserData();

    Task<UserModel> RetrieveUserDataAsync();

    #endregion
}
