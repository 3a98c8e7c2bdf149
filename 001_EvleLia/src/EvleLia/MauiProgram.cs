using System.Web;
using EvleLia.Models;

namespace EvleLia;

/// <summary>
/// Builds the app with its services, and passes pelmerex:// links opened in the app to the page.
/// </summary>
public static class MauiProgram
{
    #region Events

    /// <summary>
    /// Raised with ProtocolEventArgs when a pelmerex:// link is opened.
    /// </summary>
    public static event EventHandler? ProtocolEvent;

    #endregion

    #region Methods

    /// <summary>
    /// The platform head adds its own services (folder picker, folder opener, notifications,
    /// Essentials, dispatcher, alerts) through configurePlatform.
    /// </summary>
    public static MauiApp CreateMauiApp(Action<MauiAppBuilder>? configurePlatform = null)
    {
        var builder = MauiApp.CreateBuilder();
        builder.UseMauiApp<App>();

        configurePlatform?.Invoke(builder);
        return builder.Build();
    }

    /// <summary>
    /// Turns a link such as pelmerex://fullregistration?accesstoken=... into ProtocolEventArgs and
    /// raises ProtocolEvent. Links of another scheme or kind are ignored.
    /// </summary>
    public static bool OpenProtocolLink(string link)
    {
        if (!Uri.TryCreate(link, UriKind.Absolute, out var uri)
            || !uri.Scheme.Equals("pelmerex", StringComparison.OrdinalIgnoreCase)
            || !Enum.TryParse(uri.Host, true, out ProtocolTypes protocolType))
        {
            return false;
        }

        var query = HttpUtility.ParseQueryString(uri.Query);
        var protocolArgs = query.AllKeys
            .Where(key => key != null)
            .ToDictionary(key => key!, key => query[key] ?? string.Empty);
        ProtocolEvent?.Invoke(null, new ProtocolEventArgs(protocolType, protocolArgs));
        return true;
    }

    #endregion
}
