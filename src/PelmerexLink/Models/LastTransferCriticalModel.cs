namespace PelmerexLink.Models;

/// <summary>
/// Whether the last transfer of a project ended in a critical error.
/// </summary>
public class LastTransferCriticalModel
{
    #region Properties

    public bool IsCritical { get; set; }

    #endregion
}
