namespace PelmerexLink.Authentication;

/// <summary>
/// Tells whether a folder holds a Unity project.
/// </summary>
public interface IAuthenticateUnity
{
    #region Methods

    bool IsUnity(string folder);

    #endregion
}
