namespace PelmerexLink.Models;

/// <summary>
/// One transfer of a project user: SYNCUP or SYNCDOWN, COMPLETE, INPROGRESS or ERROR.
/// </summary>
public class ProjectUserUsage
{
    #region Properties

    public string Name { get; set; } = string.Empty;

    public string Email { get; set; } = string.Empty;

    public string DeviceName { get; set; } = string.Empty;

    public string TransferType { get; set; } = string.Empty;

    public string TransferStatus { get; set; } = string.Empty;

    public string TransferDate { get; set; } = string.Empty;

    #endregion
}
