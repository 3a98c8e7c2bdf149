/*
 * Main page of a .NET MAUI app on Mac Catalyst. It loads settings and stored user data, starts the
 * transfer, protocol and work-controller processing, and then, in the background, briefly shows
 * every "Content_" panel before opening the first menu. Each menu section (about, attach project,
 * log in) clears the menu content and shows its own panel. Most button handlers disable their
 * button, reset its style, call a service from ServiceProvider, report the result through
 * DisplayAlert and re-enable the button. State shared across these steps includes _settings,
 * _userDetails, ProjectData and the selected and pressed menu buttons, and unloading the page
 * stops the internal processes.
 */
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using EvleLia.Controls;
using EvleLia.Helper;
using EvleLia.Models;
using EvleLia.PlatformsInterfaces;
using PelmerexLink.Helper;
using PelmerexLink.Language;
using PelmerexLink.Models;
using PelmerexLink.Product;
using PelmerexLink.Product.Models;
using PelmerexLink.Projects;
using PelmerexLink.User;
using PelmerexProcessor.Transfer.Models;
using LorraLix.Data;
using LorraLix.Exceptions;
using LorraLix.Logging;
using PelmerexWorkController;
using PelmerexWorkController.Models;

namespace EvleLia;

[SuppressMessage("Interoperability", "CA1416:Validate platform compatibility")]
public partial class MainPage : ContentPage
{
    /// <summary>
    /// Makes the clicked button the only checked ZPRadioButton on the page. Every checked button is
    /// given the unselected style and unchecked, and then the clicked one gets the selected style
    /// and is checked. If a style resource is missing or is not a Style, that button keeps its
    /// current style, but its Checked value still changes. A clicked button that was already
    /// checked is unchecked in the loop and checked again at the end.
    /// </summary>
    private void ProcessRadioWithTextClicked(
        ZPRadioButton clickedButton)
    {
        try
        {
            // ToList fixes the set of buttons before the loop starts, so the loop works on a
            // stable list while it changes Checked on them.
            foreach (ZPRadioButton button in Content
                .GetVisualTreeDescendants()
                .Where(x => x is ZPRadioButton)
                .Select(i =>
                    (ZPRadioButton)i)
                .ToList())
            {
                if (button.Checked)
                {
                    if (Resources.TryGetValue(
                            "ZPCheckboxWithTextUnselected",
                            out object thisObject))
                    {
                        if (thisObject is Style thisStyle)
                        {
                            button.Style = thisStyle;
                        }
                    }

                    button.Checked = false;
                }
            }

            if (Resources.TryGetValue(
                    "ZPCheckboxWithTextSelected",
                    out object checkboxObject))
            {
                if (checkboxObject is Style selectedStyle)
                {
                    clickedButton.Style = selectedStyle;
                }
            }

            clickedButton.Checked = true;
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// Shows the popup overlay, which is made of named elements: the message text, a background, a
    /// shadow, the first button and the button panel. The second button is shown only when
    /// buttonTwo is not null. When buttonTwo is null, this method leaves that button's visibility
    /// as it is.
    /// </summary>
    private void PopUpWindow(
        string message,
        string buttonOne = "OK",
        string? buttonTwo = null)
    {
        // Each lookup is a cast, so an element with this name but a different type throws
        // InvalidCastException.
        Label popUpBackground = (Label)FindByName("PopUpBckGrnd");
        Label popUpShadow = (Label)FindByName("PopUpShadow");
        Label popUpContent = (Label)FindByName("PopUpContent");
        Button buttonOneObject = (Button)FindByName("PopUpOneButton");
        Button buttonTwoObject = (Button)FindByName("PopUpTwoButton");
        HorizontalStackLayout buttonPanel = (HorizontalStackLayout)FindByName("ButtonPanel");

        popUpContent.Text = message;
        popUpBackground.IsVisible = true;
        popUpShadow.IsVisible = true;
        popUpContent.IsVisible = true;

        if (buttonOne != null)
        {
            buttonOneObject.Text = buttonOne;
        }

        if (buttonTwo != null)
        {
            buttonTwoObject.Text = buttonTwo;
            buttonTwoObject.IsVisible = true;
        }

        buttonOneObject.IsVisible = true;
        buttonPanel.IsVisible = true;
    }

    /// <summary>
    /// Hides all six popup elements, whichever element raised the event, including the second
    /// button that PopUpWindow may have shown.
    /// </summary>
    private void OnPopUpPointerClick(object sender,
        EventArgs e)
    {
        Label popUpBackground = (Label)FindByName("PopUpBckGrnd");
        Label popUpShadow = (Label)FindByName("PopUpShadow");
        Label popUpContent = (Label)FindByName("PopUpContent");
        Button buttonOneObject = (Button)FindByName("PopUpOneButton");
        Button buttonTwoObject = (Button)FindByName("PopUpTwoButton");
        HorizontalStackLayout buttonPanel = (HorizontalStackLayout)FindByName("ButtonPanel");

        popUpBackground.IsVisible = false;
        popUpShadow.IsVisible = false;
        popUpContent.IsVisible = false;
        buttonOneObject.IsVisible = false;
        buttonTwoObject.IsVisible = false;
        buttonPanel.IsVisible = false;
    }
    
#region Project Data Properties

    /// <summary>
    /// Holds the locally known projects. SetupProjectData and a successful attach add to it, and
    /// login marks the owned entries. The constructor checks its Count to choose the first menu.
    /// </summary>
    public ObservableCollectionExtended<ProjectModel> ProjectData { get; set; } =
        new ObservableCollectionExtended<ProjectModel>();

#endregion

#region Project Summary Properties

    /// <summary>
    /// Set to false by StopInternalProcesses, before the transfer and work-controller processing is
    /// disposed.
    /// </summary>
    private bool _doProcess = true;
    /// <summary>
    /// Read by RefreshAllPagesAsync when it opens the first menu. The constructor switches it to
    /// the share-project menu when no projects are known.
    /// </summary>
    private string _initialMenuToLoad = "Menu_UploadsAndDownloads";

    public ObservableCollection<ProjectUserUsageModel> ProjectSummaryUserUsage { get; set; } =
        new ObservableCollection<ProjectUserUsageModel>();

    public ObservableCollection<ProjectUserModel> ProjectSummaryUsers { get; set; } =
        new ObservableCollection<ProjectUserModel>();

#endregion

#region Share Project Properties

    private string _shareProjectAlreadyLoaded = string.Empty;
    private string _shareProjectFolder = string.Empty;

    public ObservableCollectionExtended<ShareFolderUser> ShareUsers { get; set; } =
        new ObservableCollectionExtended<ShareFolderUser>();

#endregion

#region Main Menu - Uploads|Downloads Properties

    /// <summary>
    /// Idle transfer status: a download type, every amount zero, "No Activity" texts and a final
    /// false flag.
    /// </summary>
    private readonly TransferStatusModel DefaultProgressDisplay = new TransferStatusModel(
        string.Empty,
        "No Upload Or Download Running",
        TransferTypes.Download,
        0,
        0,
        0,
        "No Activity",
        0,
        0,
        "No Activity",
        false);

    public ObservableCollectionExtended<UploadDownloadModel> UploadDownloadAvailable { get; set; } =
        new ObservableCollectionExtended<UploadDownloadModel>();

    public ObservableCollection<TransferItemModel> UploadItems { get; set; } =
        new ObservableCollection<TransferItemModel>();

    public ObservableCollection<TransferItemModel> DownloadItems { get; set; } =
        new ObservableCollection<TransferItemModel>();

    /// <summary>
    /// These thread-safe FIFO queues, one for each event type, can be added to and drained from
    /// different threads without locks.
    /// </summary>
    private readonly ConcurrentQueue<FileTransferStatusArgs> _transferEventQueue =
        new ConcurrentQueue<FileTransferStatusArgs>();

    private readonly ConcurrentQueue<UploadDownloadEventArgs> _uploadDownloadEventQueue =
        new ConcurrentQueue<UploadDownloadEventArgs>();

    private readonly ConcurrentQueue<ProjectUserEventArgs> _projectUserEventQueue =
        new ConcurrentQueue<ProjectUserEventArgs>();

    private readonly ConcurrentQueue<FullCheckEventArgs> _fullCheckEventQueue =
        new ConcurrentQueue<FullCheckEventArgs>();

    private readonly ConcurrentQueue<RealtimeDataEventArgs> _realtimeEventQueue =
        new ConcurrentQueue<RealtimeDataEventArgs>();

#endregion

#region Main Startup Items

    /// <summary>
    /// Builds the page. Services come from ServiceProvider, settings and user data are loaded
    /// before the top and side bars are set up, and internal processes start before the first menu
    /// is chosen.
    /// </summary>
    public MainPage()
    {
        InitializeComponent();

        _uiLanguage = ServiceProvider.GetService<IUILanguage>();
        _workController = ServiceProvider.GetService<IWorkController>();

        _logger = new EventLogger(string.Empty);

        // Stops the transfer, protocol and work-controller processing when the page leaves the
        // visual tree.
        Unloaded += (sender,
            eventArgs) => { StopInternalProcesses(); };

        // Makes the page itself the binding source, so XAML bindings resolve to the collection
        // properties declared here.
        BindingContext = this;

        //Read in the stored settings
        var readSettings = ServiceProvider.GetService<ISettingsLoader>();
        _settings = readSettings.LoadSettings();

        //Load any stored user data
        IRetrieveUser retrieveUser = ServiceProvider.GetService<IRetrieveUser>();
        _userDetails = retrieveUser.RetrieveUserData();

        SetupTopBar();
        SetupSideBar();

        // This call fills ProjectData through SetupProjectData, so the Count check that follows
        // must come after it.
        StartInternalProcesses();

        // For example, with no stored projects Count is 0, and the first menu becomes
        // Menu_ShareProject.
        if (ProjectData.Count == 0)
        {
            _initialMenuToLoad = "Menu_ShareProject";
        }

        // This runs after _initialMenuToLoad is settled, because RefreshAllPagesAsync reads that
        // field when it loads the first menu.
        Task.Run(RefreshAllPagesAsync);

        // The update check runs on the thread pool and is not awaited, so page construction does
        // not wait for it.
        IUpdateChecker updateChecker = ServiceProvider.GetService<IUpdateChecker>();
        Task.Run(() => CheckForUpdateOnStart(updateChecker));
    }

    /// <summary>
    /// Starts processing in this order: settings, known project data, transfer progress, the
    /// protocol listener and work-controller event handling. The work controller's Setup comes
    /// last, after its events are wired. The null-conditional call skips Setup when no work
    /// controller was resolved.
    /// </summary>
    private void StartInternalProcesses()
    {
        try
        {
            //Load any settings that are stored
            var settingsLoader = ServiceProvider.GetService<ISettingsLoader>();
            // Reloads settings into _settings, which replaces the instance the constructor loaded
            // just before this call.
            _settings = settingsLoader.LoadSettings();

            //Load project date that is already known - available before work might be done.
            SetupProjectData();

            //Transfer progress updates
            SetupTransferProgress();

            SetupProtocolListener();

            //Process the transfer status events
            SetupWorkControllerEvents();

            //Set up work controller (downloads and uploads)
            _workController?.Setup(_settings);
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Stops processing. It clears _doProcess first, then disposes transfer progress, detaches
    /// work-controller events before disposing the controller, and disposes the protocol listener
    /// last.
    /// </summary>
    private void StopInternalProcesses()
    {
        try
        {
            _doProcess = false;

            //Stop the transfer progress process
            DisposeTransferProgress();

            //Stop the work controller events
            DisposeWorkControllerEvents();
            _workController?.Dispose();

            DisposeProtocolListener();
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Loads projects from local storage into ProjectData. If the retrieval service is not
    /// registered, it returns with ProjectData left empty, and the constructor then opens the
    /// share-project menu.
    /// </summary>
    private void SetupProjectData()
    {
        try
        {
            var projectListRetrieve = ServiceProvider.GetService<IProjectListRetrieveLocal>();
            if (projectListRetrieve == null)
            {
                return;
            }

            var projects = projectListRetrieve.GetProjects();
            foreach (var projectItem in projects)
            {
                ProjectData.Add(projectItem);
                // A project is also listed as having transfers when it has pending uploads,
                // pending downloads or a critical error on its last transfer. For example,
                // UploadAmount 0 and DownloadAmount 3 adds it to both lists.
                if ((projectItem.UploadAmount > 0) ||
                    (projectItem.DownloadAmount > 0) ||
                    (projectItem.LastTransferCriticalError))
                {
                    AddUploadDownloadAvailable(projectItem);
                }
            }
        }
        catch
        {
            throw;
        }
    }

#endregion
    
    #region Process Tray Interaction

    private void ProcessTrayInteractionWindows()
    {
    }

#endregion    

#region Start Page Items

    /// <summary>
    /// Runs its whole body on the main thread. It takes each VerticalStackLayout whose StyleId
    /// starts with "Content_" and shows it for ProcessingSleepSteps before hiding it again, one at
    /// a time. Then it loads _initialMenuToLoad with no sender. Any exception is logged with its
    /// stack trace and not rethrown, and a failure while logging is ignored.
    /// </summary>
    private async Task RefreshAllPagesAsync()
    {
        try
        {
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                // The exact type comparison leaves out any subclass of VerticalStackLayout, and a
                // null StyleId is filtered out before StartsWith is called.
                var allContentPages = Content
                    .GetVisualTreeDescendants()
                    .Where(x => x.GetType() == typeof(VerticalStackLayout))
                    .Where(b => ((VerticalStackLayout)b).StyleId is not null && ((VerticalStackLayout)b).StyleId!.StartsWith("Content_"))
                    .Select(i =>
                        (VerticalStackLayout)i)
                    .ToList();

                foreach (var thisContentPage in allContentPages)
                {
                    thisContentPage.IsVisible = true;
                    // The await gives the main thread back while the panel is visible. Each panel
                    // then stays shown for one delay step.
                    await Task.Delay(ProcessingSleepSteps);

                    thisContentPage.IsVisible = false;
                }

                await LoadMenuItemAsync(_initialMenuToLoad, null);
            });
        }
        catch (Exception ex)
        {
            try
            {
                _logger?.Log(
                    $"ERROR: RefreshAllPagesAsync: {ex.Message}{Environment.NewLine}{ex.StackTrace}");
            }
            catch
            {
                //do nothing
            }
        }
    }

    /// <summary>
    /// Removes the Update folder under TempFolderPath, with all its contents, and then asks the
    /// update checker whether an update is required. If one is, it waits two seconds on the main
    /// thread and prompts the user with the target update token.
    /// </summary>
    private async Task CheckForUpdateOnStart(IUpdateChecker updateChecker)
    {
        //Cleanup of old updates
        var updateFolder = Path.Combine(_settings.TempFolderPath!, "Update");
        if (Directory.Exists(updateFolder))
        {
            Directory.Delete(updateFolder, true);
        }

        UpdateCheckResult updateCheck = await updateChecker.CheckForUpdateAsync(_settings);
        if (updateCheck.UpdateRequired)
        {
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await Task.Delay(2000);
                
                await AskUserForUpdateAsync(
                    _uiLanguage.GetDisplayText("AboutUs_Update_Title"),
                    _uiLanguage.GetDisplayText("AboutUs_Update_Available"),
                    updateCheck.TargetUpdateToken);
            });
        }
    }


#endregion

#region About Us Items

    /// <summary>
    /// Fills the About panel from language lookups and settings, then clears the other menu content
    /// and shows the panel. The version reads as "VersionNo (VersionToken)", so values N and T give
    /// "N (T)".
    /// </summary>
    private void SetupAbout()
    {
        try
        {
            About_Title.Text = _uiLanguage.GetDisplayText("About_Title");
            About_Content.Text = _uiLanguage.GetDisplayText("AboutUs_About");
            About_Copyright.Text = _uiLanguage.GetDisplayText("AboutUs_Copyright");
            About_DeviceID.Text = _settings.DeviceToken;
            About_Version.Text = _settings.VersionNo + " (" + _settings.VersionToken + ")";
            PelmerexWebsite.Text = _uiLanguage.GetDisplayText("About_Button_Website");

            ClearMenuContent();
            Content_About.IsVisible = true;
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Opens the settings website in the system browser. The button stays disabled while this runs
    /// and is re-enabled on every path after the sender check. Errors are only logged, with no
    /// alert.
    /// </summary>
    private async void OnWebsiteButtonClickedAsync(object sender,
        EventArgs e)
    {
        var websiteButton = sender as Button;
        if (websiteButton == null)
        {
            return;
        }

        try
        {
            websiteButton.IsEnabled = false;

            if (Resources.TryGetValue("ZPActionButtonUnselected",
                    out object thisObject))
            {
                if (thisObject is Style thisStyle)
                {
                    websiteButton.Style = thisStyle;
                }
            }

            // If WebsiteURL is null, StartsWith throws a NullReferenceException, and the catch
            // below logs it.
            string webLocation = _settings.WebsiteURL!;
            if (!webLocation.StartsWith("https://"))
            {
                webLocation = "https://" + webLocation;
            }

            await Browser.Default.OpenAsync(webLocation, BrowserLaunchMode.SystemPreferred);
        }
        catch (Exception ex)
        {
            try
            {
                _logger?.Log("Error OnWebsiteButtonClickedAsync. " + ex.Message);
            }
            catch
            {
                //do nothing
            }
        }

        websiteButton.IsEnabled = true;
    }

    /// <summary>
    /// Runs an update check when the user asks for one. If an update is required, it offers the
    /// update. Otherwise it says the app is up to date. On failure it logs the message and shows
    /// text chosen from the exception as an HTTP error under the "AboutUs_Update" key.
    /// </summary>
    private async void OnCheckForUpdatesButtonClickedAsync(object sender,
        EventArgs e)
    {
        var checkButton = sender as Button;
        if (checkButton == null)
        {
            return;
        }

        try
        {
            checkButton.IsEnabled = false;

            //Revert to unselected background
            if (Resources.TryGetValue("ZPActionButtonUnselected",
                    out object thisObject))
            {
                if (thisObject is Style thisStyle)
                {
                    checkButton.Style = thisStyle;
                }
            }

            IUpdateChecker updateChecker = ServiceProvider.GetService<IUpdateChecker>();
            UpdateCheckResult updateCheck = await updateChecker.CheckForUpdateAsync(_settings);
            if (updateCheck.UpdateRequired)
            {
                await AskUserForUpdateAsync(
                    _uiLanguage.GetDisplayText("AboutUs_Update_Title"),
                    _uiLanguage.GetDisplayText("AboutUs_Update_Available"),
                    updateCheck.TargetUpdateToken);
            }
            else
            {
                await DisplayAlert(_uiLanguage.GetDisplayText("AboutUs_Update_Title"),
                    _uiLanguage.GetDisplayText("AboutUs_Update_UpToDate"),
                    "OK");
            }
        }
        catch (Exception ex)
        {
            try
            {
                _logger?.Log("Error OnCheckForUpdatesButtonClickedAsync. " + ex.Message);
            }
            catch
            {
                //do nothing
            }
            
            await DisplayAlert(_uiLanguage.GetDisplayText("AboutUs_Update_Title"),
                _uiLanguage.GetDisplayText(ex, ExceptionType.HTTP, "AboutUs_Update"),
                "OK");
        }

        checkButton.IsEnabled = true;
    }

#endregion

#region Attach Project Items

    /// <summary>
    /// Clears any access token typed earlier each time the attach panel is shown.
    /// </summary>
    private void SetupAttachProject()
    {
        try
        {
            ClearMenuContent();

            AccessToken.Text = string.Empty;

            Content_AttachProject.IsVisible = true;
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Attaches a project with the typed access token. It asks for a folder, rejects a folder that
    /// is already in use or that CheckFolderSpaces flags, and then registers. A registration with
    /// no ProjectUserToken counts as invalid. On success the project is added to ProjectData and
    /// the uploads/downloads menu opens. Each early return re-enables the button itself.
    /// </summary>
    private async void OnAttachProjectClickedAsync(object sender,
        EventArgs e)
    {
        var attachProjectButton = sender as Button;
        if (attachProjectButton == null)
        {
            return;
        }

        try
        {
            attachProjectButton.IsEnabled = false;

            //Revert to unselected background
            if (Resources.TryGetValue("ZPActionButtonUnselected",
                    out object thisObject))
            {
                if (thisObject is Style thisStyle)
                {
                    attachProjectButton.Style = thisStyle;
                }
            }

            if (string.IsNullOrEmpty(AccessToken.Text))
            {
                await DisplayAlert(_uiLanguage.GetDisplayText("Attach_Attach_Title"),
                    _uiLanguage.GetDisplayText("Attach_Attach_NoToken"),
                    "OK");
                attachProjectButton.IsEnabled = true;
                return;
            }

            IFolderPicker folderPicker = ServiceProvider.GetService<IFolderPicker>();
            var pickedFolder = await folderPicker.PickFolderAsync();
            // A null or empty result means no folder was picked, so the method returns without an
            // alert.
            if (string.IsNullOrEmpty(pickedFolder))
            {
                attachProjectButton.IsEnabled = true;
                return;
            }

            //Check that we are not already using this folder
            var projectCheck = ServiceProvider.GetService<IProjectCheckFolderInUseLocal>();
            if (projectCheck.FolderInUse(pickedFolder))
            {
                await DisplayAlert(_uiLanguage.GetDisplayText("Attach_Attach_Title"),
                    _uiLanguage.GetDisplayText("Main_FolderSet_InUse"),
                    "OK");
                attachProjectButton.IsEnabled = true;
                return;
            }

            if (CheckFolderSpaces(pickedFolder))
            {
                await DisplayAlert(_uiLanguage.GetDisplayText("Attach_Attach_Title"),
                    _uiLanguage.GetDisplayText("ShareFolderFolderSpace_Label_Main"),
                    "OK");
                attachProjectButton.IsEnabled = true;
                return;
            }

            var projectCreate = ServiceProvider.GetService<IProjectCreate>();
            ProjectModel newProject = await projectCreate.RegisterUserAsync(AccessToken.Text, pickedFolder, _settings);
            if ((newProject is null) || (string.IsNullOrEmpty(newProject.ProjectUserToken)))
            {
                await DisplayAlert(_uiLanguage.GetDisplayText("Attach_Attach_Title"),
                    _uiLanguage.GetDisplayText("Main_Register_Invalid"),
                    "OK");
                attachProjectButton.IsEnabled = true;
                return;
            }

            ProjectData.Add(newProject);
            await LoadMenuItemAsync("Menu_UploadsAndDownloads", null);
        }
        catch (PelmerexOutOfDateException)
        {
            // When registration reports the app is out of date, the update check is run again here
            // only to get the target update token for the prompt. A failed check is shown.
            try
            {
                IUpdateChecker updateChecker = ServiceProvider.GetService<IUpdateChecker>();
                UpdateCheckResult updateCheck = await updateChecker.CheckForUpdateAsync(_settings);

                await AskUserForUpdateAsync(
                    _uiLanguage.GetDisplayText("Attach_Attach_Title"),
                    _uiLanguage.GetDisplayText("Main_Register_ERROR_PELMEREXOUTOFDATE"),
                    updateCheck.TargetUpdateToken);
            }
            catch (Exception ex)
            {
                await DisplayAlert(_uiLanguage.GetDisplayText("Attach_Attach_Title"),
                    _uiLanguage.GetDisplayText(ex, ExceptionType.HTTP, "Main_Register"),
                    "OK");
            }
        }
        catch (Exception ex)
        {
            try
            {
                _logger?.Log(
                    $"Error OnAttachProjectClickedAsync. {ex.Message}{Environment.NewLine}{ex.StackTrace}");
            }
            catch
            {
                //do nothing
            }

            // An exception whose message is exactly "INVALID" shows the invalid-registration text.
            // Any other exception gets text chosen from the exception as an HTTP error.
            if (ex.Message == "INVALID")
            {
                await DisplayAlert(_uiLanguage.GetDisplayText("Attach_Attach_Title"),
                    _uiLanguage.GetDisplayText("Main_Register_Invalid"),
                    "OK");
            }
            else
            {
                await DisplayAlert(_uiLanguage.GetDisplayText("Attach_Attach_Title"),
                    _uiLanguage.GetDisplayText(ex, ExceptionType.HTTP, "Main_Register"),
                    "OK");
            }
        }

        attachProjectButton.IsEnabled = true;
    }

#endregion

#region Login Items

    /// <summary>
    /// Prepares the login panel. The register and forgotten-password links append "/appregister"
    /// and "/forgottenpassword" to WebsiteAccountURL. The register link's text is the URL itself.
    /// Both credential fields are cleared each time the panel is shown.
    /// </summary>
    private void SetupLogIn()
    {
        try
        {
            Login_Description.Text = _uiLanguage.GetDisplayText("Login_Description");
            Login_Content.Text = _uiLanguage.GetDisplayText("Login_Content");
            Login_ContentLinkText.Text = _uiLanguage.GetDisplayText("Login_ContentLinkText");
            LogInAppRegisterLink.Text = _settings.WebsiteAccountURL + "/appregister";
            LogInAppRegisterLink.URL = _settings.WebsiteAccountURL + "/appregister";
            LogInForgotPasswordLink.URL = _settings.WebsiteAccountURL + "/forgottenpassword";

            Login_Email.Text = string.Empty;
            Login_Password.Text = string.Empty;

            ClearMenuContent();
            Content_Login.IsVisible = true;
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Logs the user in. Both fields must be filled. If no ILoginUser is registered, the button is
    /// re-enabled and nothing else happens. After a successful login the user data is fetched
    /// again, owned projects are marked, the credentials are cleared, the top and side bars are
    /// rebuilt and the current menu reloads.
    /// </summary>
    private async void OnLoginButtonClickedAsync(object sender,
        EventArgs e)
    {
        var loginButton = sender as Button;
        if (loginButton == null)
        {
            return;
        }

        try
        {
            loginButton.IsEnabled = false;

            //Revert to unselected background
            if (Resources.TryGetValue("ZPActionButtonUnselected",
                    out object thisObject))
            {
                if (thisObject is Style thisStyle)
                {
                    loginButton.Style = thisStyle;
                }
            }

            if (string.IsNullOrEmpty(Login_Email.Text) || (string.IsNullOrEmpty(Login_Password.Text)))
            {
                await DisplayAlert(_uiLanguage.GetDisplayText("Main_Button_Login"),
                    _uiLanguage.GetDisplayText("LogIn_LogIn_NoDetails"),
                    "OK");
                loginButton.IsEnabled = true;
                return;
            }

            var logInUser = ServiceProvider.GetService<ILoginUser>();
            if (logInUser is null)
            {
                loginButton.IsEnabled = true;
                return;
            }

            var logInResult = await logInUser.LogInAsync(Login_Email.Text, Login_Password.Text, _settings);

            if (!logInResult)
            {
                await DisplayAlert(_uiLanguage.GetDisplayText("Main_Button_Login"),
                    _uiLanguage.GetDisplayText("Login_Login_Incorrect"),
                    "OK");
                loginButton.IsEnabled = true;
                return;
            }

            var retrieveUser = ServiceProvider.GetService<IRetrieveUser>();
            _userDetails = await retrieveUser.RetrieveUserDataAsync();

            //Reset the owned projects
            foreach (string ownedProject in _userDetails.OwnedProjects)
            {
                // Owner is only ever set to true here, never back to false. For example, with
                // OwnedProjects ["A"] and projects A and B, A becomes owner and B keeps its
                // previous value.
                var ownedProjectItem =
                    ProjectData.FirstOrDefault(item => item.ProjectUserToken == ownedProject);
                if (ownedProjectItem != null)
                {
                    ownedProjectItem.Owner = true;
                }
            }

            Login_Email.Text = string.Empty;
            Login_Password.Text = string.Empty;

            SetupTopBar();
            SetupSideBar();

            // Reloads the menu that is currently selected, or uploads/downloads when no menu has
            // been selected yet.
            if (_selectedMenuObject is null)
            {
                await LoadMenuItemAsync("Menu_UploadsAndDownloads", null);
            }
            else
            {
                await LoadMenuItemAsync(_selectedMenuObject.StyleId, null);
            }
        }
        catch (PelmerexOutOfDateException)
        {
            // As with attaching, the update check is repeated only to get the token for the update
            // prompt, and a failed check is shown.
            try
            {
                IUpdateChecker updateChecker = ServiceProvider.GetService<IUpdateChecker>();
                UpdateCheckResult updateCheck = await updateChecker.CheckForUpdateAsync(_settings);

                await AskUserForUpdateAsync(_uiLanguage.GetDisplayText("Main_Button_Login"),
                    _uiLanguage.GetDisplayText("Login_Login_ERROR_PELMEREXOUTOFDATE"),
                    updateCheck.TargetUpdateToken);
            }
            catch (Exception ex)
            {
                await DisplayAlert(_uiLanguage.GetDisplayText("Main_Button_Login"),
                    _uiLanguage.GetDisplayText(ex, ExceptionType.HTTP, "Login_Login"),
                    "OK");
            }
        }
        catch (Exception ex)
        {
            try
            {
                _logger?.Log("Error OnLoginButtonClickedAsync. " + ex.Message);
            }
            catch
            {
                //do nothing
            }

            await DisplayAlert(_uiLanguage.GetDisplayText("Main_Button_Login"),
                _uiLanguage.GetDisplayText(ex, ExceptionType.HTTP, "Login_Login"),
                "OK");

            // This path re-enables the button and returns itself. The out-of-date path instead
            // falls through to the final line.
            loginButton.IsEnabled = true;
            return;
        }

        loginButton.IsEnabled = true;
    }

#endregion    
    
#region Events

    /// <summary>
    /// Sets the hover look for a menu button. The selected menu button keeps its style, the button
    /// currently pressed gets the pressed style, and any other button gets the hover style. Errors
    /// are shown in an alert with the message and stack trace, and the alert is not awaited.
    /// </summary>
    private void OnMenuPointerEntered(
        object sender,
        PointerEventArgs e)
    {
        try
        {
            var buttonObject = sender as Button;
            if (buttonObject == null)
            {
                return;
            }

            if (buttonObject == _selectedMenuObject)
            {
                return;
            }

            if (buttonObject == _pressedMenuObject)
            {
                if (Resources.TryGetValue("ZPMenuButtonPressed",
                        out object thisObj))
                {
                    if (thisObj is Style style)
                    {
                        buttonObject.Style = style;
                    }
                }
            }
            else
            {
                if (Resources.TryGetValue("ZPMenuButtonHover",
                        out object thisObj))
                {
                    if (thisObj is Style style)
                    {
                        buttonObject.Style = style;
                    }
                }
            }
        }
        catch (Exception exception)
        {
            DisplayAlert("TODO: ERROR OnMenuPointerExited",
                $"{exception.Message}{Environment.NewLine}{exception.StackTrace}",
                "OK");
        }
    }

#endregion
}
