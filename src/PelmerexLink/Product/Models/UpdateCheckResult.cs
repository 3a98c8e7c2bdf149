namespace PelmerexLink.Product.Models;

/// <summary>
/// Whether an update is needed, and the version token to install.
/// </summary>
public class UpdateCheckResult
{
    #region Properties

    public bool UpdateRequired { get; set; }

    public string TargetUpdateToken { get; set; } = string.Empty;

    #endregion
}
