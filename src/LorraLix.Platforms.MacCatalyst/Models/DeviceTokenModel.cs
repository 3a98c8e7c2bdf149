/*
 * Carries a device token and the encryption key built from version settings. Both values are set
 * in the constructor, and only the class itself can change them.
 */
namespace LorraLix.Platforms.MacCatalyst.Models;

internal class DeviceTokenModel
{
    #region Constructors

    public DeviceTokenModel(string deviceToken, string encryptionKey)
    {
        DeviceToken = deviceToken;
        EncryptionKey = encryptionKey;
    }

    #endregion

    #region Properties

    public string DeviceToken { get; private set; }

    public string EncryptionKey { get; private set; }

    #endregion
}
