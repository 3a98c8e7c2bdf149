/*
 * Contract for reading the stored device token together with its derived encryption key.
 */
using LorraLix.Platforms.MacCatalyst.Models;

namespace LorraLix.Platforms.MacCatalyst;

internal interface IDeviceTokenRetriever
{
    #region Methods

    DeviceTokenModel RetrieveDeviceToken();

    #endregion
}
