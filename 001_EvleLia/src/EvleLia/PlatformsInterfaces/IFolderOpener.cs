namespace EvleLia.PlatformsInterfaces;

/// <summary>
/// Shows a folder in the system's file browser.
/// </summary>
public interface IFolderOpener
{
    void Open(string path);
}
