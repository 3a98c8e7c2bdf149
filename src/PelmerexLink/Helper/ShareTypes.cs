namespace PelmerexLink.Helper;

/// <summary>
/// A project user's access. The spellings of one access level share a value: 1-way (the user only
/// receives), 2-way (the user also uploads) and blocked.
/// </summary>
public enum ShareTypes
{
    Blocked = 0,
    ReadOnly = 1,
    ReadWrite = 2,
    BLOCKED = Blocked,
    ONEWAY = ReadOnly,
    TWOWAY = ReadWrite,
    UsersWrite = ReadOnly,
    UsersRead = ReadWrite
}
