using PelmerexLink.Models;

namespace PelmerexLink.Projects;

/// <summary>
/// Whether the last transfer of a project ended in a critical error.
/// </summary>
public interface IProjectCheckLastTransferCriticalLocal
{
    #region Methods

    LastTransferCriticalModel LastTransferCriticalData(string projectUserToken);

    #endregion
}
