using System.Web;
using EvleLia.Models;
using LorraLix.Data;
using LorraLix.DataAccess;
using LorraLix.Platforms.MacCatalyst;
using PelmerexLink.Authentication;
using PelmerexLink.Language;
using PelmerexLink.Projects;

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

        // The accessor is built by a factory so it can be given SettingsLoader.DatabaseFilePath.
        // Data services that pass an empty path to the accessor end up on this file.
        builder.Services.AddSingleton<IDataAccessor>(_ => new SqliteDataAccessor(SettingsLoader.DatabaseFilePath));
        builder.Services.AddSingleton<ISettingsLoader, SettingsLoader>();
        builder.Services.AddSingleton<IUILanguage, UILanguageEnglish>();
        builder.Services.AddSingleton<IAuthenticatePath, AuthenticatePath>();
        builder.Services.AddSingleton<IAuthenticateUnity, AuthenticateUnity>();
        builder.Services.AddSingleton<IProjectListRetrieveLocal, ProjectListRetrieveLocal>();
        builder.Services.AddSingleton<IProjectCheckFolderInUseLocal, ProjectCheckFolderInUseLocal>();
        builder.Services.AddSingleton<IProjectGetSizeLocal, ProjectGetSizeLocal>();
        builder.Services.AddSingleton<IProjectUserUsageRetrieveLocal, ProjectUserUsageRetrieveLocal>();
        builder.Services.AddSingleton<IProjectUpdateEmailStatusLocal, ProjectUpdateEmailStatusLocal>();
        builder.Services.AddSingleton<IProjectUpdateUserListLocal, ProjectUpdateUserListLocal>();
        builder.Services.AddSingleton<IProjectUserListRetrieveLocal, ProjectUserListRetrieveLocal>();
        builder.Services.AddSingleton<PelmerexLink.ServerConnection>();
        builder.Services.AddSingleton<PelmerexLink.User.ILoginUser, PelmerexLink.User.LoginUser>();
        builder.Services.AddSingleton<PelmerexLink.User.IRetrieveUser, PelmerexLink.User.RetrieveUser>();
        builder.Services.AddSingleton<IAuthenticateAutoLogin, AuthenticateAutoLogin>();
        builder.Services.AddSingleton<PelmerexLink.Product.IUpdateChecker, PelmerexLink.Product.UpdateChecker>();
        builder.Services.AddSingleton<IProjectCreate, ProjectCreate>();
        builder.Services.AddSingleton<IProjectRemoveProcessor, ProjectRemoveProcessor>();
        builder.Services.AddSingleton<IProjectStorageCheck, ProjectStorageCheck>();
        builder.Services.AddSingleton<IProjectDownloadItemsRetrieveExternal, ProjectDownloadItemsRetrieveExternal>();
        builder.Services.AddSingleton<PelmerexLink.Transfers.IValidateTransferRequest, PelmerexLink.Transfers.ValidateTransferRequest>();
        builder.Services.AddSingleton<PelmerexWorkController.IWorkController, PelmerexWorkController.WorkController>();
        builder.Services.AddSingleton<PelmerexLink.Transfers.ITransferStatusLocal, PelmerexLink.Transfers.TransferStatusLocal>();
        builder.Services.AddSingleton<PelmerexLink.Transfers.IScheduleTransferLocal, PelmerexLink.Transfers.ScheduleTransferLocal>();
        builder.Services.AddSingleton<IProjectCheckLastTransferCriticalLocal, ProjectCheckLastTransferCriticalLocal>();
        builder.Services.AddSingleton<IProjectStorageChangeLocal, ProjectStorageChangeLocal>();
        builder.Services.AddSingleton<IProjectUploadItemsRetrieve, ProjectUploadItemsRetrieve>();
        builder.Services.AddSingleton<IProjectDownloadItemsRetrieveLocal, ProjectDownloadItemsRetrieveLocal>();
        builder.Services.AddSingleton<IProjectDownloadItemsRetrieveReset, ProjectDownloadItemsRetrieveReset>();
        // Platform registrations run last. With the standard container, a later registration of
        // the same service type is the one resolved, so a platform head can replace any default
        // above.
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

        // ParseQueryString decodes the values. A query part without '=' gets a null key and is
        // dropped below. A key given twice appears once in AllKeys, and query[key] joins its
        // values with commas, so ToDictionary never meets a duplicate key.
        var query = HttpUtility.ParseQueryString(uri.Query);
        var protocolArgs = query.AllKeys
            .Where(key => key != null)
            .ToDictionary(key => key!, key => query[key] ?? string.Empty);
        // The event is raised with a null sender. The method still returns true when nobody has
        // subscribed.
        ProtocolEvent?.Invoke(null, new ProtocolEventArgs(protocolType, protocolArgs));
        return true;
    }

    #endregion
}
