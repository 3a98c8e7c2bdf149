namespace PelmerexLink.Models;

/// <summary>
/// A file or folder that waits to be uploaded or downloaded.
/// </summary>
public class ProjectTransferItemModel
{
    #region Properties

    public string ItemType { get; set; } = "File";

    public string RelativePath { get; set; } = string.Empty;

    /// <summary>
    /// New, Modified or Deleted.
    /// </summary>
    public string Status { get; set; } = string.Empty;

    public long Size { get; set; }

    public DateTime ModifiedDate { get; set; }

    #endregion
}
