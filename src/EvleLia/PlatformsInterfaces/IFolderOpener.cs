namespace EvleLia.PlatformsInterfaces;

/// <summary>
/// Shows a folder in the system's file browser.
/// </summary>
public interface IFolderOpener
{
    #region Methods

    void Open(string path);

    #endregion
}
