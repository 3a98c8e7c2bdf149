namespace PelmerexLink.Authentication;

/// <summary>
/// Tells whether a folder holds a Unity project.
/// </summary>
public interface IAuthenticateUnity
{
    bool IsUnity(string folder);
}
