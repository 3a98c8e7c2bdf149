namespace EvleLia;

/// <summary>
/// Page EULAPage: shows the licence, which the user accepts before the main page opens.
/// </summary>
public partial class EULAPage : ContentPage
{
#region Constructor

    /// <summary>
    /// Builds the page.
    /// </summary>
    public EULAPage()
    {
        InitializeComponent();
    }

#endregion

#region Events

    /// <summary>
    /// Declining the licence closes the app.
    /// </summary>
    private void OnDeclineClicked(object sender, EventArgs e)
    {
        Application.Current?.Quit();
    }

#endregion
}
