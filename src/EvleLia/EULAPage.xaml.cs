using System.Net;
using System.Text.RegularExpressions;
using LorraLix.Data;
using LorraLix.DataAccess;

namespace EvleLia;

/// <summary>
/// Page EULAPage: shows the licence, which the user accepts before the main page opens.
/// </summary>
public partial class EULAPage : ContentPage
{
#region Constructor

    /// <summary>
    /// Builds the page and shows Documents/Pelmerex/Resources/eula.html as plain text.
    /// </summary>
    public EULAPage()
    {
        InitializeComponent();

        var eulaPath = Path.Combine(ServiceProvider.GetService<ISettingsLoader>()!.LoadSettings().ResourcesFolderPath, "eula.html");
        EulaText.Text = HtmlToText(File.ReadAllText(eulaPath));
    }

#endregion

#region Properties

    IServiceProvider ServiceProvider => IPlatformApplication.Current!.Services;

#endregion

#region Methods

    /// <summary>
    /// The readable text of an HTML page: one paragraph for each block, tags and head left out.
    /// </summary>
    private static string HtmlToText(string html)
    {
        html = Regex.Replace(html, @"<(head|script|style)\b[\s\S]*?</\1\s*>", string.Empty, RegexOptions.IgnoreCase);
        html = Regex.Replace(html, @"<\s*(br|/p|/h\d|/li|/div|/tr)\b[^>]*>", "\n", RegexOptions.IgnoreCase);
        var text = WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", string.Empty));
        return string.Join("\n\n", text.Split('\n')
            .Select(line => Regex.Replace(line, @"\s+", " ").Trim())
            .Where(line => line.Length > 0));
    }

#endregion

#region Events

    /// <summary>
    /// Accepting stores the acceptance date as the EULA setting and opens the main page.
    /// </summary>
    private async void OnAcceptClicked(object sender, EventArgs e)
    {
        AcceptButton.IsEnabled = false;
        try
        {
            UpdatePage.StoreSettings(ServiceProvider.GetService<IDataAccessor>()!, ("EULA", DateTime.UtcNow.ToString("o")));
            await Shell.Current.GoToAsync("//MainPage");
        }
        catch (Exception ex)
        {
            await DisplayAlert("Licence Agreement", ex.Message, "OK");
            AcceptButton.IsEnabled = true;
        }
    }

    /// <summary>
    /// Declining the licence closes the app.
    /// </summary>
    private void OnDeclineClicked(object sender, EventArgs e)
    {
        Application.Current?.Quit();
    }

#endregion
}
