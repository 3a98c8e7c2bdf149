namespace PelmerexLink.Authentication;

/// <summary>
/// A folder holds a Unity project when it has both an Assets and a ProjectSettings folder.
/// </summary>
public class AuthenticateUnity : IAuthenticateUnity
{
    #region Interface methods

    public bool IsUnity(string folder) =>
        Directory.Exists(Path.Combine(folder, "Assets")) && Directory.Exists(Path.Combine(folder, "ProjectSettings"));

    #endregion
}
