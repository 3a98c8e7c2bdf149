/*
 * Asks the server for the latest version token and compares it with the token in the settings. The
 * comparison is for equality, ignoring case, not ordering, so any difference counts as an update.
 */
using LorraLix.Models;
using PelmerexLink.Product.Models;

namespace PelmerexLink.Product;

/// <summary>
/// Compares the app's version token with the latest one the server names.
/// </summary>
public class UpdateChecker : IUpdateChecker
{
    #region Fields

    private readonly ServerConnection _server;

    #endregion

    #region Constructors

    public UpdateChecker(ServerConnection server)
    {
        _server = server;
    }

    #endregion

    #region Interface methods

    public async Task<UpdateCheckResult> CheckForUpdateAsync(Settings settings)
    {
        // A null token in the reply becomes an empty string.
        var latest = (await _server.SendAsync(HttpMethod.Get, "api/update", null, settings)).GetProperty("latestVersionToken").GetString() ?? string.Empty;
        return new UpdateCheckResult
        {
            UpdateRequired = latest != string.Empty && !latest.Equals(settings.VersionToken, StringComparison.OrdinalIgnoreCase),
            TargetUpdateToken = latest
        };
    }

    #endregion
}
