using LorraLix.Data;
using LorraLix.DataAccess;
using LorraLix.Models;

namespace LorraLix.Platforms.MacCatalyst;

/// <summary>
/// Loads the settings from zp_Settings and the local folder layout under Documents/Pelmerex. A
/// device without a stored device token gets a new one here.
/// </summary>
public class SettingsLoader : ISettingsLoader
{
    #region Fields

    private readonly IDataAccessor _dataAccessor;

    #endregion

    #region Constructors

    public SettingsLoader(IDataAccessor dataAccessor)
    {
        _dataAccessor = dataAccessor;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Documents/Pelmerex, read on every call so it follows the current home folder.
    /// </summary>
    public static string PelmerexFolderPath =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Pelmerex");

    public static string DatabaseFilePath => Path.Combine(PelmerexFolderPath, "PelmerexDB", "PelmerexData.db");

    #endregion

    #region Interface methods

    public Settings LoadSettings()
    {
        string commandText = @"
                SELECT
                    SettingName,
                    SettingValue
                FROM
                    zp_Settings
                ;";
        System.Data.DataSet? dataSet = _dataAccessor.Retrieve(new DataRequest(commandText, null, null), string.Empty);
        Dictionary<string, string> values = [];
        if (dataSet != null && dataSet.Tables.Count > 0)
        {
            foreach (System.Data.DataRow row in dataSet.Tables[0].Rows)
            {
                values[row["SettingName"].ToString() ?? string.Empty] = row["SettingValue"].ToString() ?? string.Empty;
            }
        }

        string Value(string name) => values.GetValueOrDefault(name, string.Empty);

        // A device without a token gets a new one, stored before it is used.
        string deviceToken = new DeviceTokenRetriever(_dataAccessor).RetrieveDeviceToken().DeviceToken;
        if (deviceToken == string.Empty)
        {
            deviceToken = Guid.NewGuid().ToString().ToUpperInvariant();
            new DeviceTokenStore(_dataAccessor).StoreToken(deviceToken);
        }

        Settings settings = new()
        {
            VersionToken = Value("VERSIONTOKEN"),
            VersionNo = Value("VERSIONNO"),
            EULA = Value("EULA"),
            DeviceToken = deviceToken,
            WebsiteURL = Value("WEBSITEURL"),
            WebsiteAccountURL = Value("WEBSITEACCOUNTURL"),
            TempFolderPath = Path.Combine(PelmerexFolderPath, "PelmerexTemp"),
            ResourcesFolderPath = Path.Combine(PelmerexFolderPath, "Resources")
        };
        settings.StatusWebserviceConnection.EndPoint = Value("STATUSENDPOINT");
        return settings;
    }

    #endregion
}
