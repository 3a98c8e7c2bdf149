using PelmerexLink.Language;
using PelmerexLink.Models;

using LorraLix.Logging;
using LorraLix.Models;

using PelmerexWorkController;

using EvleLia.Models;



namespace EvleLia;

/// <summary>
/// Page MainPage.
/// </summary>
public partial class MainPage : ContentPage
{
    /// <summary>
    /// The arrow button last pressed. Arrow hover compares the sender with this reference to choose
    /// the pressed style over the hover style.
    /// </summary>
    Button? _pressedArrowObject;
    //
    // This is the button that last pressed the
    // UploadAndDownload button. Used to flag a button.
    Button? _pressedUploadDownloadObject;
    //
    /// <summary>
    /// Gets te User Details
    /// </summary>
    UserModel? _userDetails;
    //
    // basic settings.
    Settings? _settings;
    //
    /// <summary>
    /// The user interface language.
    /// </summary>
    readonly IUILanguage _uiLanguage;
    //
    /// <summary>
    /// A read only work controller.
    /// </summary>
    readonly IWorkController _workController;
    //
    /// <summary>
    /// A read only logger.
    /// </summary>
    readonly ILogger _logger;
    //
    //
    // Number of sleep steps used in a processing loop.
    const int ProcessingSleepSteps = 10;
    //
    // Menu object
    Button? _pressedMenuObject;
    //
    // This is the background object that was selected.
    Button? _selectedMenuObject;
    // 
    // This is used to reference the project being summarised
    ProjectModel? _manageProjectSummaryProject;
    //
    const string ShareTypeOneWay = "OneWayBtn";
    //
    const string ShareTypeTwoWay = "TwoWayBtn";
    //
    const string ShareTypeBlocked = "BlockedBtn";

    /// <summary>
    /// A thread to monitor the event queues.
    /// Ongoing processing regarding exact and
    /// uploads/downloads.
    /// </summary>
    Thread? _transferProgressThread;
    //
    // The model tied to the upload download page.
    UploadDownloadModel? _runningTransfer;

    /// <summary>
    /// Static, so the flag is shared by every instance of this page rather than held per page.
    /// </summary>
    static bool _settingUpTransfer;
    //
    // This is used to reference the project being summarised
    ProjectModel? _upDownSummaryProject;
    //
    //
    Thread? _transferEventProcessThread;
    //
    Thread? _uploadDownloadEventProcessThread;
    //
    Thread? _projectUserEventProcessThread;
    //
    Thread? _fullCheckEventProcessThread;
    //
    Thread? _realtimeEventProcessThread;
    //
    // The services registered in MauiProgram.
    IServiceProvider ServiceProvider => IPlatformApplication.Current!.Services;

    /// <summary>
    /// Action button hover.
    /// </summary>
    void OnActionButtonEntered(object sender, PointerEventArgs e)
    {
        // Every style handler follows the same pattern: check the sender, look up one named style,
        // and log any exception instead of letting it reach the UI event loop.
        try
        {
            // Disabled buttons and senders that are not buttons are left untouched, so a disabled
            // button keeps whatever style it has.
            if (sender is not Button button || !button.IsEnabled)
                return;
            // The style is applied only when the key exists in the page resources and holds a
            // Style; a missing or mistyped key leaves the button as it is, without error.
            if (Resources.TryGetValue("ZPActionButtonHover", out var resource) && resource is Style style)
                button.Style = style;
        }
        catch (Exception ex)
        {
            // The logging call sits in its own try so a failing or absent logger cannot throw out
            // of a UI event handler; a null logger skips logging.
            try { _logger?.Log("Error OnActionButtonEntered. " + ex.Message); } catch { }
        }
    }

    /// <summary>
    /// Action button leave.
    /// </summary>
    void OnActionButtonExited(object sender, PointerEventArgs e)
    {
        try
        {
            // Leaving the pointer restores the unselected style only for enabled buttons.
            if (sender is not Button button || !button.IsEnabled)
                return;
            if (Resources.TryGetValue("ZPActionButtonUnselected", out var resource) && resource is Style style)
                button.Style = style;
        }
        catch (Exception ex)
        {
            try { _logger?.Log("Error OnActionButtonExited. " + ex.Message); } catch { }
        }
    }

    /// <summary>
    /// Action button pressed.
    /// </summary>
    void OnActionButtonPressed(object sender, EventArgs e)
    {
        try
        {
            // Pressing sets the pressed style, and a later hover or exit overwrites it.
            if (sender is not Button button || !button.IsEnabled)
                return;
            if (Resources.TryGetValue("ZPActionButtonPressed", out var resource) && resource is Style style)
                button.Style = style;
        }
        catch (Exception ex)
        {
            try { _logger?.Log("Error OnActionButtonPressed. " + ex.Message); } catch { }
        }
    }

    /// <summary>
    /// Orange action button hover.
    /// </summary>
    void OnActionButtonOrangeEntered(object sender, PointerEventArgs e)
    {
        try
        {
            // The orange handlers mirror the plain action handlers and differ only in the resource
            // keys they read.
            if (sender is not Button button || !button.IsEnabled)
                return;
            if (Resources.TryGetValue("ZPActionButtonOrangeHover", out var resource) && resource is Style style)
                button.Style = style;
        }
        catch (Exception ex)
        {
            try { _logger?.Log("Error OnActionButtonOrangeEntered. " + ex.Message); } catch { }
        }
    }

    /// <summary>
    /// Orange action button leave.
    /// </summary>
    void OnActionButtonOrangeExited(object sender, PointerEventArgs e)
    {
        try
        {
            if (sender is not Button button || !button.IsEnabled)
                return;
            if (Resources.TryGetValue("ZPActionButtonOrangeUnselected", out var resource) && resource is Style style)
                button.Style = style;
        }
        catch (Exception ex)
        {
            try { _logger?.Log("Error OnActionButtonOrangeExited. " + ex.Message); } catch { }
        }
    }

    /// <summary>
    /// Orange action button pressed.
    /// </summary>
    void OnActionButtonOrangePressed(object sender, EventArgs e)
    {
        try
        {
            if (sender is not Button button || !button.IsEnabled)
                return;
            if (Resources.TryGetValue("ZPActionButtonOrangePressed", out var resource) && resource is Style style)
                button.Style = style;
        }
        catch (Exception ex)
        {
            try { _logger?.Log("Error OnActionButtonOrangePressed. " + ex.Message); } catch { }
        }
    }

    /// <summary>
    /// Arrow button hover. The pressed arrow keeps its pressed look.
    /// </summary>
    void OnArrowButtonEntered(object sender, PointerEventArgs e)
    {
        try
        {
            if (sender is not Button button || !button.IsEnabled)
                return;
            // The arrow recorded as pressed keeps its pressed style under the pointer, so hovering
            // never hides which arrow is active; any other arrow takes the hover style.
            var styleKey = button == _pressedArrowObject ? "ZPArrowButtonPressed" : "ZPArrowButtonHover";
            if (Resources.TryGetValue(styleKey, out var resource) && resource is Style style)
                button.Style = style;
        }
        catch (Exception ex)
        {
            try { _logger?.Log("Error OnArrowButtonEntered. " + ex.Message); } catch { }
        }
    }

    /// <summary>
    /// Arrow button leave.
    /// </summary>
    void OnArrowButtonExited(object sender, PointerEventArgs e)
    {
        try
        {
            // As with hover, the arrow recorded as pressed keeps its pressed style; any other
            // enabled arrow takes the unselected style.
            if (sender is not Button button || !button.IsEnabled)
                return;
            var styleKey = button == _pressedArrowObject ? "ZPArrowButtonPressed" : "ZPArrowButtonUnselected";
            if (Resources.TryGetValue(styleKey, out var resource) && resource is Style style)
                button.Style = style;
        }
        catch (Exception ex)
        {
            try { _logger?.Log("Error OnArrowButtonExited. " + ex.Message); } catch { }
        }
    }
}
