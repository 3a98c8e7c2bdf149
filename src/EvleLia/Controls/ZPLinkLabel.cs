namespace EvleLia.Controls;

/// <summary>
/// An underlined label that opens <see cref="URL"/> in the browser when tapped. An address
/// without a scheme is opened as https.
/// </summary>
public class ZPLinkLabel : Label
{
#region Properties

    /// <summary>
    /// The address to open; "https://" is added when it has no scheme.
    /// </summary>
    public string? URL { get; set; }

#endregion

#region Constructor

    /// <summary>
    /// Underlines the text and opens the address on a tap.
    /// </summary>
    public ZPLinkLabel()
    {
        TextDecorations = TextDecorations.Underline;
        var tap = new TapGestureRecognizer();
        tap.Tapped += async (sender, e) => await OpenAsync();
        GestureRecognizers.Add(tap);
    }

#endregion

#region Methods

    /// <summary>
    /// Opens the address in the system browser. An empty address opens nothing, and a browser
    /// that cannot be opened leaves the page as it is.
    /// </summary>
    public async Task OpenAsync()
    {
        if (string.IsNullOrWhiteSpace(URL))
            return;
        var address = URL.Contains("://") ? URL : "https://" + URL;
        try
        {
            await Browser.Default.OpenAsync(address, BrowserLaunchMode.SystemPreferred);
        }
        catch (Exception)
        {
            // The tap handler is async void, so an exception here would end the app.
        }
    }

#endregion
}
