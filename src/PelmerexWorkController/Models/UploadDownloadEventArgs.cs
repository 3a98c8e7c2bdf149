namespace PelmerexWorkController.Models;

/// <summary>
/// New pending amounts of a project; a null amount was not measured.
/// </summary>
public class UploadDownloadEventArgs : EventArgs
{
    #region Properties

    public string ProjectUserToken { get; set; } = string.Empty;

    public long? UploadAmount { get; set; }

    public long? DownloadAmount { get; set; }

    #endregion
}
