namespace EvleLia.PlatformsInterfaces;

/// <summary>
/// Lets the user pick a folder; null or empty when cancelled.
/// </summary>
public interface IFolderPicker
{
    #region Methods

    Task<string?> PickFolderAsync();

    #endregion
}
