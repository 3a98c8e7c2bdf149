using LorraLix.Models;

namespace LorraLix.Data;

/// <summary>
/// Loads the stored application settings.
/// </summary>
public interface ISettingsLoader
{
    #region Methods

    Settings LoadSettings();

    #endregion
}
