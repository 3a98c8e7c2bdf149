namespace EvleLia.Models;

/// <summary>
/// The kinds of pelmerex:// links the app opens.
/// </summary>
public enum ProtocolTypes
{
    FullRegistration,
    ShareFolder,
    OpenFolder
}
