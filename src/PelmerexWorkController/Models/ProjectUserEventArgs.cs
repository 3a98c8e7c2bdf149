namespace PelmerexWorkController.Models;

/// <summary>
/// A user of a project was added, changed or removed (IsActive false).
/// </summary>
public class ProjectUserEventArgs : EventArgs
{
    #region Properties

    public string ProjectUserToken { get; set; } = string.Empty;

    public string ExternalToken { get; set; } = string.Empty;

    public bool IsActive { get; set; }

    public int ShareType { get; set; }

    public string Name { get; set; } = string.Empty;

    public string Email { get; set; } = string.Empty;

    public string DeviceName { get; set; } = string.Empty;

    public string ShareDate { get; set; } = string.Empty;

    #endregion
}
