using LorraLix.Models.Configurations;

namespace LorraLix.Models;

/// <summary>
/// The application settings read from zp_Settings and the local folder layout.
/// </summary>
public class Settings
{
    #region Properties

    public string VersionToken { get; set; } = string.Empty;

    public string VersionNo { get; set; } = string.Empty;

    /// <summary>
    /// Empty until the licence is accepted.
    /// </summary>
    public string EULA { get; set; } = string.Empty;

    public string DeviceToken { get; set; } = string.Empty;

    public string? TempFolderPath { get; set; }

    public string ResourcesFolderPath { get; set; } = string.Empty;

    public string? WebsiteURL { get; set; }

    public string WebsiteAccountURL { get; set; } = string.Empty;

    public WebserviceConnection StatusWebserviceConnection { get; set; } = new();

    #endregion
}
