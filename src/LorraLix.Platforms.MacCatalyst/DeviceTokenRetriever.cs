/*
 * Reads the stored device token and two version settings from the zp_Settings table through the
 * injected data accessor. It returns them as a DeviceTokenModel whose encryption key is the two
 * version values joined by '#'. Any setting that is absent leaves its part as an empty string.
 */
using LorraLix.DataAccess;
using LorraLix.Platforms.MacCatalyst.Models;

namespace LorraLix.Platforms.MacCatalyst;

internal class DeviceTokenRetriever : IDeviceTokenRetriever
{
    #region Fields

    private IDataAccessor _dataAccessor;

    #endregion

    #region Constructors

    public DeviceTokenRetriever(IDataAccessor dataAccessor)
    {
        _dataAccessor = dataAccessor;
    }

    #endregion

    #region Interface methods

    public DeviceTokenModel RetrieveDeviceToken()
    {
        try
        {
            //  Build request.
            string commandText = @"
                    SELECT
                        SettingName,
                        SettingValue
                    FROM
                        zp_Settings
                    WHERE
                        SettingName = 'DEVICETOKEN'
                    UNION
                    SELECT
                        SettingName,
                        SettingValue
                    FROM
                        zp_Settings
                    WHERE
                        SettingName = 'INSTALLVNO'
                    UNION
                    SELECT
                        SettingName,
                        SettingValue
                    FROM
                        zp_Settings
                    WHERE
                        SettingName = 'PACKAGEVNO'
                    ;";
            // The query takes no parameters, so null is passed for the parameter list.
            DataRequest dataRequest = new(commandText, null, null);

            //  Execute request.
            System.Data.DataSet? dataSet = _dataAccessor.Retrieve(dataRequest, string.Empty);

            // With no result set or no table, a model with an empty token and an empty key is
            // returned instead of reading rows.
            if ((dataSet == null)
                || (dataSet.Tables.Count == 0))
            {
                return new DeviceTokenModel(string.Empty, string.Empty);
            }

            //  Process results.
            string deviceToken = string.Empty;
            string installVersionNo = string.Empty;
            string packageVersionNo = string.Empty;
            // Only the first table is read. If a setting name occurs in more than one row, the
            // last row read wins.
            foreach(System.Data.DataRow row in dataSet.Tables[0].Rows)
            {
                // A database null converts to an empty string through ToString, and the ??
                // operator covers a null from ToString itself.
                string settingName = row["SettingName"].ToString() ?? string.Empty;
                // Rows with any other setting name are ignored and leave the defaults in place.
                switch(settingName)
                {
                    case "DEVICETOKEN":
                        deviceToken = row["SettingValue"].ToString() ?? string.Empty;
                        break;
                    case "INSTALLVNO":
                        installVersionNo = row["SettingValue"].ToString() ?? string.Empty;
                        break;
                    case "PACKAGEVNO":
                        packageVersionNo = row["SettingValue"].ToString() ?? string.Empty;
                        break;
                }
            }
            // For example, INSTALLVNO "3" and PACKAGEVNO "7" give "3#7". If both settings are
            // missing, the key is just "#".
            string encryptionKey = string.Concat(installVersionNo, "#", packageVersionNo);

            return new DeviceTokenModel(deviceToken, encryptionKey);
        }
        catch
        {
            // The bare throw passes any failure to the caller unchanged and keeps its original
            // stack trace.
            throw;
        }
    }

    #endregion
}
