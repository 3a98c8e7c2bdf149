/*
 * Contract for saving a device token string supplied by the caller.
 */
namespace LorraLix.Platforms.MacCatalyst;

internal interface IDeviceTokenStore
{
    #region Methods

    void StoreToken(string deviceToken);

    #endregion
}
