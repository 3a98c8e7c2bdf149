/*
 * Saves a device token into zp_Settings as an insert-or-update. Two statements are queued and
 * handed to the data accessor in a single Execute call. The first adds the DEVICETOKEN row only
 * when it is missing, and the second then overwrites its value.
 */
using LorraLix.DataAccess;

namespace LorraLix.Platforms.MacCatalyst;

internal class DeviceTokenStore : IDeviceTokenStore
{
    #region Fields

    private IDataAccessor _dataAccessor;

    #endregion

    #region Constructors

    public DeviceTokenStore(IDataAccessor dataAccessor)
    {
        _dataAccessor = dataAccessor;
    }

    #endregion

    #region Interface methods

    public void StoreToken(string deviceToken)
    {
        try
        {
            //  Build requests.
            List<DataRequest> dataRequestList = [];

            //  Insert token request.
            string commandText = @"
                    INSERT INTO zp_Settings (SettingName, SettingValue)
                    SELECT
                        'DEVICETOKEN',
                        $deviceToken
                    WHERE
                        NOT EXISTS
                            (
                                SELECT
                                    1
                                FROM
                                    zp_Settings
                                WHERE
                                    SettingName = 'DEVICETOKEN'
                            )
                    ;";
            // Both statements bind $deviceToken, so this one parameter list is shared by both
            // requests.
            List<DataParameter> dataParameterList =
            [
                new() { Key = "$deviceToken", Value = deviceToken }
            ];
            // The NOT EXISTS guard stops repeated calls from creating a second DEVICETOKEN row.
            dataRequestList.Add(new DataRequest(commandText, dataParameterList, null));

            //  Update token request.
            commandText = @"
                    UPDATE
                        zp_Settings
                    SET
                        SettingValue = $deviceToken
                    WHERE
                        SettingName = 'DEVICETOKEN'
                    ;";
            // This runs after the insert in list order. On a first call it rewrites the value just
            // inserted, and on later calls it replaces the old token.
            dataRequestList.Add(new DataRequest(commandText, dataParameterList, null));

            //  Execute requests.
            _ = _dataAccessor.Execute(dataRequestList, string.Empty);
        }
        catch
        {
            throw;
        }
    }

    #endregion
}
