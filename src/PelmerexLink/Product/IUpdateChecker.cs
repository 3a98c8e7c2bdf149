using LorraLix.Models;
using PelmerexLink.Product.Models;

namespace PelmerexLink.Product;

/// <summary>
/// Asks the server for the latest version of the app.
/// </summary>
public interface IUpdateChecker
{
    #region Methods

    Task<UpdateCheckResult> CheckForUpdateAsync(Settings settings);

    #endregion
}
