namespace LorraLix.Models.Configurations;

/// <summary>
/// The address of a web service, such as the status service.
/// </summary>
public class WebserviceConnection
{
    #region Properties

    public string EndPoint { get; set; } = string.Empty;

    #endregion
}
