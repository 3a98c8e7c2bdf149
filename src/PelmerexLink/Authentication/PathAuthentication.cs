namespace PelmerexLink.Authentication;

/// <summary>
/// The result of checking a folder that is to be shared.
/// </summary>
public enum PathAuthentication
{
    Allowed,
    FolderAlreadyExist,
    HasParentFolder,
    RestrictedPath,
    UnknownFreeSpace
}
