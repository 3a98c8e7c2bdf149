/*
 * Reads the LastTransferCritical column of one project from zp_Project and maps it to a
 * LastTransferCriticalModel.
 */
using LorraLix.DataAccess;
using PelmerexLink.Helper;
using PelmerexLink.Models;

namespace PelmerexLink.Projects;

/// <summary>
/// Reads whether a project's last transfer ended in a critical error (zp_Project).
/// </summary>
public class ProjectCheckLastTransferCriticalLocal : IProjectCheckLastTransferCriticalLocal
{
    #region Fields

    private readonly IDataAccessor _dataAccessor;

    #endregion

    #region Constructors

    public ProjectCheckLastTransferCriticalLocal(IDataAccessor dataAccessor)
    {
        _dataAccessor = dataAccessor;
    }

    #endregion

    #region Interface methods

    /// <summary>
    /// Any nonzero value counts as critical. When no row matches the token, a new
    /// LastTransferCriticalModel with its default values is returned.
    /// </summary>
    public LastTransferCriticalModel LastTransferCriticalData(string projectUserToken) =>
        _dataAccessor.Rows("SELECT LastTransferCritical FROM zp_Project WHERE ProjectUserToken = $token",
                ("$token", projectUserToken))
            .Select(row => new LastTransferCriticalModel { IsCritical = row.Number("LastTransferCritical") != 0 })
            .FirstOrDefault() ?? new LastTransferCriticalModel();

    #endregion
}
