using LorraLix.Data;
using LorraLix.DataAccess;

namespace EvleLia;

/// <summary>
/// Page UpdatePage: shown when the stored version token differs from this app's. It brings the
/// stored data up to this version, then goes on as the start would: to the licence page while the
/// licence is not accepted, else to the main page.
/// </summary>
public partial class UpdatePage : ContentPage
{
#region Fields

    /// <summary>
    /// This app's version token, the value App.CreateWindow compares with the stored one.
    /// </summary>
    internal const string AppVersionToken = "E517ABE6-51E2-4E63-ACE1-65DCBAA59024";

    internal const string AppVersionNo = "1.0.0";

    private bool _updateStarted;

#endregion

#region Constructor

    /// <summary>
    /// Builds the page.
    /// </summary>
    public UpdatePage()
    {
        InitializeComponent();
    }

#endregion

#region Properties

    IServiceProvider ServiceProvider => IPlatformApplication.Current!.Services;

#endregion

#region Methods

    /// <summary>
    /// Stores settings in zp_Settings in one transaction, adding a missing row and overwriting an
    /// existing one, as the device token is stored.
    /// </summary>
    internal static void StoreSettings(IDataAccessor dataAccessor, params (string Name, string Value)[] settings)
    {
        List<DataRequest> dataRequestList = [];
        foreach (var setting in settings)
        {
            List<DataParameter> dataParameterList =
            [
                new() { Key = "$settingName", Value = setting.Name },
                new() { Key = "$settingValue", Value = setting.Value }
            ];
            dataRequestList.Add(new DataRequest(@"
                    INSERT INTO zp_Settings (SettingName, SettingValue)
                    SELECT $settingName, $settingValue
                    WHERE NOT EXISTS (SELECT 1 FROM zp_Settings WHERE SettingName = $settingName)
                    ;", dataParameterList, null));
            dataRequestList.Add(new DataRequest(@"
                    UPDATE zp_Settings SET SettingValue = $settingValue WHERE SettingName = $settingName
                    ;", dataParameterList, null));
        }

        _ = dataAccessor.Execute(dataRequestList, string.Empty);
    }

    /// <summary>
    /// The update runs once, after the page has appeared.
    /// </summary>
    protected override void OnAppearing()
    {
        base.OnAppearing();
        if (_updateStarted)
        {
            return;
        }

        _updateStarted = true;
        Dispatcher.Dispatch(async () => await UpdateStoredDataAsync());
    }

    private async Task UpdateStoredDataAsync()
    {
        try
        {
            StoreSettings(ServiceProvider.GetService<IDataAccessor>()!, ("VERSIONTOKEN", AppVersionToken), ("VERSIONNO", AppVersionNo));
            var settings = ServiceProvider.GetService<ISettingsLoader>()!.LoadSettings();
            UpdateStatus.Text = $"Your data is up to date with version {settings.VersionNo}.";
            await Shell.Current.GoToAsync(settings.EULA == string.Empty ? "//EULAPage" : "//MainPage");
        }
        catch (Exception ex)
        {
            UpdateStatus.Text = "Your data could not be brought up to date: " + ex.Message;
        }
    }

#endregion
}
