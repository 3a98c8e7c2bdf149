namespace PelmerexLink.Models;

/// <summary>
/// The folder and file counts and the total bytes of a project folder.
/// </summary>
public class ProjectSizeModel
{
    #region Properties

    public int FolderCount { get; set; }

    public int FileCount { get; set; }

    public long TotalSize { get; set; }

    #endregion
}
