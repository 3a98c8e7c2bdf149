namespace PelmerexLink.Authentication;

/// <summary>
/// Checks whether a folder may be shared.
/// </summary>
public interface IAuthenticatePath
{
    #region Methods

    Task<PathAuthentication> AuthenticateAsync(string folderPath);

    #endregion
}
