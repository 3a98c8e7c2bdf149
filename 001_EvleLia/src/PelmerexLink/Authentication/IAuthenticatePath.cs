namespace PelmerexLink.Authentication;

/// <summary>
/// Checks whether a folder may be shared.
/// </summary>
public interface IAuthenticatePath
{
    Task<PathAuthentication> AuthenticateAsync(string folderPath);
}
