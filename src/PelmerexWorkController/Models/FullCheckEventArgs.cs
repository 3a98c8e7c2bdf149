namespace PelmerexWorkController.Models;

/// <summary>
/// A full check of a project folder started or ended.
/// </summary>
public class FullCheckEventArgs : EventArgs
{
    #region Properties

    public string ProjectUserToken { get; set; } = string.Empty;

    public bool FullCheckRunning { get; set; }

    #endregion
}
