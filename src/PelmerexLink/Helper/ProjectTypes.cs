namespace PelmerexLink.Helper;

/// <summary>
/// A plain folder, or a Unity project whose generated folders are left out of transfers.
/// </summary>
public enum ProjectTypes
{
    FILE = 0,
    UNITY = 1,
    File = FILE
}
