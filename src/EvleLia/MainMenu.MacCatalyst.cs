/*
 * Mac Catalyst part of MainPage that drives the side menu and the manage-project and share-project
 * screens. A menu press records the button, and a click acts only when it comes from that same
 * button. LoadMenuItemAsync then maps the button's StyleId to a screen, moves the selected style
 * to that button, and calls the screen's setup method. Each setup method first hides every
 * "Content_" panel with ClearMenuContent and then shows its own panel. The page fields
 * _selectedMenuObject, _pressedMenuObject, _manageProjectSummaryProject, _shareProjectFolder and
 * _shareProjectAlreadyLoaded carry state between handlers. Event handlers catch errors and show an
 * alert, while the helper methods rethrow to them.
 */
using EvleLia.Controls;
using EvleLia.Helper;
using EvleLia.Models;
using PelmerexLink.Models;
using PelmerexLink.Projects;
using EvleLia.PlatformsInterfaces;
using PelmerexLink.Product;
using LorraLix.Exceptions;

namespace EvleLia;

public partial class MainPage
{
    // Main Menu ---------------------------
    private void OnMenuPointerExited(object? sender, PointerEventArgs e)
    {
        try
        {
            // Only Button senders are restyled, and any other sender is ignored.
            if (sender is not Button thisButton)
                return;
            // The selected menu button keeps its selected look when the pointer leaves, so only
            // unselected buttons revert to the unselected style.
            if (thisButton == _selectedMenuObject)
                return;
            // If the resource key is missing or its value is not a Style, the button keeps the
            // style it already has.
            if (Resources.TryGetValue("ZPMenuButtonUnselected", out var _theme))
                if (_theme is Style _newStyle)
                    thisButton.Style = _newStyle;
        }
        catch (Exception ex)
        {
            // A failure while restyling is reported in an alert with the message and stack trace
            // instead of leaving the event handler.
            DisplayAlert("TODO: ERROR OnMenuPointerExited", ex.Message + Environment.NewLine + ex.StackTrace, "OK");
        }
    }
    private void OnMenuPointerPressed(object? sender, EventArgs e)
    {
        try
        {
            if (sender is not Button thisButton)
                return;
            // This is recorded before the selected-button check, so a click on the already
            // selected button still passes the match test in OnMenuPointerClickedAsync and reloads
            // its screen.
            _pressedMenuObject = thisButton;
            // The selected button never gets the pressed style, so it stays visibly selected while
            // pressed.
            if (thisButton == _selectedMenuObject)
                return;
            if (Resources.TryGetValue("ZPMenuButtonPressed", out var _theme))
                if (_theme is Style _newStyle)
                    thisButton.Style = _newStyle;
        }
        catch (Exception ex)
        {
            DisplayAlert("TODO: ERROR OnMenuPointerPressed", ex.Message + Environment.NewLine + ex.StackTrace, "OK");
        }
    }
    private async void OnMenuPointerClickedAsync(object? sender, EventArgs e)
    {
        try
        {
            if (sender is not Button thisButton)
                return;
            // The click acts only when this button is the last one that received a press. A press
            // on one button followed by a click event from another does nothing.
            if (thisButton != _pressedMenuObject)
                return;
            // The button's StyleId names the screen to load, such as "Menu_ManageProjects".
            // Passing the button itself spares SetSelectedMenuItem a lookup by name.
            await LoadMenuItemAsync(thisButton.StyleId, thisButton);
        }
        catch (Exception ex)
        {
            // Exceptions rethrown by LoadMenuItemAsync and the setup methods it calls end up in
            // this alert.
            await DisplayAlert("TODO: ERROR OnMenuPointerClicked", ex.Message + Environment.NewLine + ex.StackTrace, "OK");
        }
    }
    private async Task LoadMenuItemAsync(string menuScreen, Button? menuButton = null)
    {
        try
        {
            // Each known key selects its menu button first, then builds and shows the matching
            // content panel.
            switch (menuScreen)
            {
                case "Menu_UploadsAndDownloads":
                    SetSelectedMenuItem("Menu_UploadsAndDownloads", menuButton);
                    SetupUploadsAndDownloads();
                    break;
                case "Menu_ManageProjects":
                    SetSelectedMenuItem("Menu_ManageProjects", menuButton);
                    // Passing true scrolls the project list back to the top when the screen is
                    // entered from the menu.
                    SetupManageProjects(true);
                    break;
                case "Menu_ShareProject":
                    SetSelectedMenuItem("Menu_ShareProject", menuButton);
                    // Only this screen is awaited, because it may reopen and re-authenticate a
                    // stored folder.
                    await SetupShareProjectAsync();
                    break;
                case "Menu_AttachProject":
                    SetSelectedMenuItem("Menu_AttachProject", menuButton);
                    SetupAttachProject();
                    break;
                case "Menu_About":
                    SetSelectedMenuItem("Menu_About", menuButton);
                    SetupAbout();
                    break;

                // Any unrecognised key, including an empty one, falls back to the uploads and
                // downloads screen. With no button passed, it selects that menu button by name.
                default:
                    SetSelectedMenuItem("Menu_UploadsAndDownloads", menuButton);
                    SetupUploadsAndDownloads();
                    break;
            }
        }
        catch
        {
            // Rethrows unchanged so the calling event handler shows the error.
            throw;
        }
    }
    private void SetSelectedMenuItem(string menuScreen, Button? menuButton = null)
    {
        try
        {
            // Menu Section
            if (_selectedMenuObject != null)
            {
                // The previous selection is re-enabled and then given the unselected style before
                // the new button takes over.
                _selectedMenuObject.IsEnabled = true;
                if (Resources.TryGetValue("ZPMenuButtonUnselected", out var _theme))
                    if (_theme is Style _newStyle)
                        _selectedMenuObject.Style = _newStyle;
            }
            // With no button passed, the element whose x:Name equals the screen key is used. The
            // cast throws if that element is not a Button.
            menuButton ??= (Button)FindByName(menuScreen);
            // If no element has that name, the method stops without recording a new selection.
            if (menuButton == null)
                return;
            // The selection is recorded even when the selected style resource is missing, in which
            // case the button keeps its current style.
            _selectedMenuObject = menuButton;
            if (Resources.TryGetValue("ZPMenuButtonSelected", out var _theme2))
            {
                if (_theme2 is not Style _newStyle)
                    return;
                _selectedMenuObject.Style = _newStyle;
            }
        }
        catch
        {
            throw;
        }
    }
    /// <summary>
    /// Hides every VerticalStackLayout in the page whose StyleId starts with "Content_". Each
    /// screen setup calls this and then makes only its own panel visible.
    /// </summary>
    private void ClearMenuContent()
    {
        try
        {
            // ToList collects all matches before any visibility is changed.
            foreach (var item in Content.GetVisualTreeDescendants().Where(x => x is VerticalStackLayout { StyleId: not null } container && container.StyleId.StartsWith("Content_")).Select(i => (VerticalStackLayout)i).ToList())
            {
                item.IsVisible = false;
            }
        }
        catch
        {
            throw;
        }
    }
    // Manage Projects -------------------------
    private void SetupManageProjects(bool scrollToTop)
    {
        try
        {
            ClearMenuContent();
            // An empty project list shows the "none available" message instead of the grid.
            if (ProjectData.Count == 0)
            {
                ManageProjects_NoAvailable.IsVisible = true;
                AllProjectsGrid.IsVisible = false;
            }
            else
            {
                ManageProjects_NoAvailable.IsVisible = false;
                AllProjectsGrid.IsVisible = true;
                // Scroll to top
                if (scrollToTop)
                    AllProjectsGrid.ScrollTo(0, -1, ScrollToPosition.MakeVisible, true);
            }
            // The panel is shown last, after ClearMenuContent has hidden every other content
            // panel.
            Content_ManageProjects.IsVisible = true;
        }
        catch
        {
            throw;
        }
    }
    private async void OnViewButtonClickedAsync(object? sender, EventArgs e)
    {
        try
        {
            // Only a ZPFolderButton carries the ProjectFolder path used below.
            if (sender is not ZPFolderButton viewButton)
                return;
            // The button is disabled while the folder is opened, which blocks repeat clicks. It is
            // re-enabled on both the normal path and the error path.
            viewButton.IsEnabled = false;
            // Get the theme set the main style
            if (Resources.TryGetValue("ZPViewButtonUnselected", out var _theme))
                if (_theme is Style _baseStyle)
                    viewButton.Style = _baseStyle;
            // Load the Folder in the File Viewer
            if (Directory.Exists(viewButton.ProjectFolder))
            {
                // The opener comes from the service provider. If none is registered, nothing opens
                // and no message is shown.
                var folderOpener = ServiceProvider.GetService<IFolderOpener>();
                folderOpener?.Open(viewButton.ProjectFolder);
            }
            else
                await DisplayAlert(_uiLanguage.GetDisplayText("Main_Open_Project_Title"), string.Format(_uiLanguage.GetDisplayText("Main_Open_Project_Content"), viewButton.ProjectFolder), "OK");
            viewButton.IsEnabled = true;
        }
        catch (Exception ex)
        {
            // The sender already passed the ZPFolderButton check, since nothing before it can
            // throw, so this cast re-enables the same button.
            await DisplayAlert("TODO: ERROR OnViewButtonClicked", ex.Message + Environment.NewLine + ex.StackTrace, "OK");
            ((ZPFolderButton)sender!).IsEnabled = true;
        }
    }
    private async void OnManageProjectButtonClickedAsync(object? sender, EventArgs e)
    {
        // This check sits outside the try so that manageButton is still in scope for the re-enable
        // after the catch.
        if (sender is not ZPProjectButton manageButton)
            return;
        try
        {
            manageButton.IsEnabled = false;
            // Get the theme set the main style
            if (Resources.TryGetValue("ZPArrowButtonUnselected", out var _theme))
                if (_theme is Style _newStyle)
                    manageButton.Style = _newStyle;
            // The project is found by ProjectUserToken, and the first match is used. If nothing
            // matches, the current screen stays as it is.
            var manageProject = ProjectData.Where(project => project.ProjectUserToken == manageButton.ProjectUserToken).FirstOrDefault();
            if (manageProject != null)
                await SetupManageProjectSummaryAsync(manageProject);
            manageButton.IsEnabled = true;
        }
        catch (Exception ex)
        {
            await DisplayAlert("TODO: ERROR OnManageProjectButtonClicked", ex.Message + Environment.NewLine + ex.StackTrace, "OK");
        }
        // This runs after the catch as well, so an error never leaves the button disabled.
        manageButton.IsEnabled = true;
    }
    private async Task SetupManageProjectSummaryAsync(ProjectModel manageProjectSummaryProject)
    {
        try
        {
            // The project is stored before any await, so the unlink and send-emails handlers act
            // on the project being shown.
            _manageProjectSummaryProject = manageProjectSummaryProject;
            var projectSizeRetrieve = ServiceProvider.GetService<IProjectGetSizeLocal>();
            // Folder count, file count and total bytes come from a local service keyed by the
            // project's token.
            var projectSize = await projectSizeRetrieve.GetProjectSizeAsync(_manageProjectSummaryProject.ProjectUserToken);
            SummaryProject.Text = "Manage Folder - " + _manageProjectSummaryProject.DisplayName;
            Summary_ProjectName.Text = _manageProjectSummaryProject.DisplayName;
            Summary_ProjectFolderPath.Text = _manageProjectSummaryProject.ProjectFolder;
            Summary_TotalFolders.Text = projectSize.FolderCount.ToString();
            Summary_TotalFiles.Text = projectSize.FileCount.ToString();
            Summary_TotalSize.Text = SizeFormatter.FormatByteAmount(projectSize.TotalSize, 1);
            // Sets the checkbox to the project's stored SendEmails flag.
            ProcessCheckboxWithTextClicked(Summary_SendEmails, _manageProjectSummaryProject.SendEmails);
            // Hide/Show tabs and contents
            TabProjectActivity.IsVisible = manageProjectSummaryProject.Owner;
            TabProjectUsers.IsVisible = manageProjectSummaryProject.Owner;
            // Both tab contents start hidden, and ProcessTabClicked below then selects the details
            // tab.
            ProjectActivityContent.IsVisible = false;
            ProjectUsersContent.IsVisible = false;
            // Clear any previous project summary data
            ProjectSummaryUserUsage.Clear();
            ProjectSummaryUsers.Clear();
            // Get any Project User Usage data
            if (manageProjectSummaryProject.Owner)
            {
                var projectUserUsageRetrieve = ServiceProvider.GetService<IProjectUserUsageRetrieveLocal>();
                var usageData = await projectUserUsageRetrieve.RetrieveAsync(manageProjectSummaryProject);
                // If the local usage service returns no rows, the "no usage" label is shown
                // instead of the list.
                if (usageData.Count == 0)
                {
                    ProjectUserUsageCollection.IsVisible = false;
                    UserSummary_NoUsage.IsVisible = true;
                }
                else
                {
                    ProjectUserUsageCollection.IsVisible = true;
                    UserSummary_NoUsage.IsVisible = false;
                    foreach (var item in usageData)
                    {
                        // Builds the label from two codes. For example, "SYNCUP" with "COMPLETE"
                        // gives "Upload complete", and "SYNCDOWN" with "ERROR" gives "Download
                        // failed". An unknown type starts from "Unknown", and an unknown status
                        // adds nothing.
                        var transferTypeStatus = "Unknown";
                        if (item.TransferType == "SYNCUP")
                            transferTypeStatus = "Upload";
                        else if (item.TransferType == "SYNCDOWN")
                            transferTypeStatus = "Download";
                        if (item.TransferStatus == "COMPLETE")
                            transferTypeStatus += " complete";
                        else if (item.TransferStatus == "INPROGRESS")
                            transferTypeStatus += " in progress";
                        else if (item.TransferStatus == "ERROR")
                            transferTypeStatus += " failed";
                        var newDate = item.TransferDate;
                        // Dates that parse are converted to local time and shown as dd/MM/yyyy
                        // HH:mm:ss. Text that does not parse is shown exactly as stored.
                        if (DateTime.TryParse(newDate, out var dateTime))
                            newDate = dateTime.ToLocalTime().ToString("dd/MM/yyyy HH:mm:ss");
                        // The fourth argument of the usage row is always an empty string here.
                        ProjectSummaryUserUsage.Add(new ProjectUserUsageModel(item.Name, item.Email, item.DeviceName, string.Empty, transferTypeStatus, newDate));
                    }
                }
                // What users are in the project
                foreach (var item in manageProjectSummaryProject.ProjectUsers.OrderBy(item => item.Name))
                {
                    // Users are listed in name order, and each share date goes through the same
                    // parse-and-format step as the usage rows.
                    var newDate = item.ShareDate;
                    if (DateTime.TryParse(newDate, out var viewDate))
                    {
                        // Only pending users are filtered by age. A pending user whose share date
                        // does not parse is always listed.
                        if (item.DeviceName == "Pending")
                        {
                            if ((DateTime.UtcNow - viewDate).TotalSeconds > 604800)
                                // If more than 7 days since they were sent the project, don't show
                                continue;
                        }
                        newDate = viewDate.ToLocalTime().ToString("dd/MM/yyyy HH:mm:ss");
                    }
                    var newProjectUser = new ProjectUserModel(item.ExternalToken, item.Name, item.Email, item.DeviceName, item.ShareType, newDate);
                    // Share types map to labels: UsersWrite shows "1-way", UsersRead shows "2-way"
                    // and Blocked shows "Blocked". Any other type leaves ShareTypeDescription
                    // unset.
                    switch (newProjectUser.ShareType)
                    {
                        case PelmerexLink.Helper.ShareTypes.UsersWrite: newProjectUser.ShareTypeDescription = "1-way"; break;
                        case PelmerexLink.Helper.ShareTypes.UsersRead: newProjectUser.ShareTypeDescription = "2-way"; break;
                        case PelmerexLink.Helper.ShareTypes.Blocked: newProjectUser.ShareTypeDescription = "Blocked"; break;
                    }
                    ProjectSummaryUsers.Add(newProjectUser);
                }
            }
            // The details tab is made active each time a summary opens, whatever tab was open
            // before.
            ProcessTabClicked(TabProjectDetails);
            // Show the summary content
            ClearMenuContent();
            // The summary panel is shown only after ClearMenuContent has hidden the project list
            // and the other panels.
            Content_ManageProjectsSummary.IsVisible = true;
        }
        catch
        {
            throw;
        }
    }
    private async void OnBackToManageProjectsButtonClickedAsync(object? sender, EventArgs e)
    {
        try
        {
            if (sender is not Button backButton)
                return;
            backButton.IsEnabled = false;
            // Get the theme set the main style
            if (Resources.TryGetValue("ZPBackButtonUnselected", out var _theme))
                if (_theme is Style _baseStyle)
                    backButton.Style = _baseStyle;
            // Passing false returns to the list without requesting a scroll to the top.
            SetupManageProjects(false);
            backButton.IsEnabled = true;
        }
        catch (Exception ex)
        {
            await DisplayAlert("TODO: ERROR OnBackToManageProjectsButtonClicked", ex.Message + Environment.NewLine + ex.StackTrace, "OK");
        }
    }
    private async void OnUnlinkProjectButtonClickedAsync(object? sender, EventArgs e)
    {
        // The handler needs a project opened through the summary screen; without one, nothing
        // happens.
        if (_manageProjectSummaryProject == null)
            return;
        if (sender is not Button unlinkButton)
            return;
        try
        {
            unlinkButton.IsEnabled = false;
            // Get the theme set the main style
            if (Resources.TryGetValue("ZPActionButtonUnselected", out var _theme))
                if (_theme is Style _newStyle)
                    unlinkButton.Style = _newStyle;
            // If the user answers "No", the button is re-enabled and nothing else changes.
            var accepted = await DisplayAlert(_uiLanguage.GetDisplayText("Main_Delete_Title"), _uiLanguage.GetDisplayText("Main_Delete_Confirm"), "Yes", "No");
            if (!accepted)
            {
                unlinkButton.IsEnabled = true;
                return;
            }
            var projectRemover = ServiceProvider.GetService<IProjectRemoveProcessor>();
            // Removal is done by the remove processor using the token and settings. A false result
            // leaves the local lists untouched.
            var unlinkResult = await projectRemover.RemoveAsync(_manageProjectSummaryProject.ProjectUserToken, _settings);
            if (unlinkResult == false)
            {
                unlinkButton.IsEnabled = true;
                return;
            }
            // Remove from Uploads list if present
            var thisUploadDownload = UploadDownloadAvailable.Where(updown => updown.ProjectUserToken == _manageProjectSummaryProject.ProjectUserToken).FirstOrDefault();
            // The project is also dropped from the uploads and downloads list when it appears
            // there.
            if (thisUploadDownload != null)
                UploadDownloadAvailable.Remove(thisUploadDownload);
            // Remove from Projects
            ProjectData.Remove(_manageProjectSummaryProject);
            // Clearing the reference makes later summary actions return early until another
            // project is opened.
            _manageProjectSummaryProject = null;
            // The refreshed list switches to the "none available" message if this was the last
            // project.
            SetupManageProjects(true);
        }
        catch (PelmerexOutOfDateException)
        {
            // App is out of date need to check if there is an update; a failed check is shown
            try
            {
                // An out-of-date error leads to an update check, and the result's
                // TargetUpdateToken is passed to AskUserForUpdateAsync.
                var updateChecker = ServiceProvider.GetService<IUpdateChecker>();
                var checkForUpdateResult = await updateChecker.CheckForUpdateAsync(_settings);
                await AskUserForUpdateAsync(_uiLanguage.GetDisplayText("Main_Delete_Title"), _uiLanguage.GetDisplayText("ManageProjectSummary_Disconnect_ERROR_PELMEREXOUTOFDATE"), checkForUpdateResult.TargetUpdateToken);
            }
            catch
            {
                // If either the update check or the prompt throws, the generic disconnect error is
                // shown instead.
                await DisplayAlert(_uiLanguage.GetDisplayText("Main_Delete_Title"), _uiLanguage.GetDisplayText("ManageProjectSummary_Disconnect_DefaultError"), "OK");
            }
        }
        catch (Exception ex)
        {
            try
            {
                // Logging is best effort, and a failure while logging is swallowed so the user
                // still sees the alert.
                _logger?.Log("Error disconnecting project. " + ex.Message);
            }
            catch { }
            await DisplayAlert(_uiLanguage.GetDisplayText("Main_Delete_Title"), _uiLanguage.GetDisplayText("ManageProjectSummary_Disconnect_DefaultError"), "OK");
        }
        // This is reached after success and after either catch block, so the button is enabled
        // again in those cases.
        unlinkButton.IsEnabled = true;
    }
    private async void OnSendEmailsButtonClickedAsync(object? sender, EventArgs e)
    {
        if (sender is not Button sendEmailsButton)
            return;
        if (_manageProjectSummaryProject == null)
            return;
        try
        {
            // The flipped value goes to the local service first. The in-memory flag and the
            // checkbox change only after that call returns, so a failure leaves both as they were.
            sendEmailsButton.IsEnabled = false;
            var updateEmailStatus = ServiceProvider.GetService<IProjectUpdateEmailStatusLocal>();
            await updateEmailStatus.SetSendEmailsAsync(_manageProjectSummaryProject.ProjectUserToken, !_manageProjectSummaryProject.SendEmails);
            _manageProjectSummaryProject.SendEmails = !_manageProjectSummaryProject.SendEmails;
            ProcessCheckboxWithTextClicked(Summary_SendEmails, _manageProjectSummaryProject.SendEmails);
            sendEmailsButton.IsEnabled = true;
        }
        catch (Exception ex)
        {
            await DisplayAlert("TODO: ERROR OnUnlinkProjectButtonClicked", ex.Message + Environment.NewLine + ex.StackTrace, "OK");
        }
        sendEmailsButton.IsEnabled = true;
    }
    // Share Projects -------------------------
    private async Task SetupShareProjectAsync()
    {
        try
        {
            ClearMenuContent();
            // Sharing needs a logged-in user with a subscription. Otherwise the login or subscribe
            // screen is set up instead and the share panel stays hidden.
            if (!_userDetails.LoggedIn)
            {
                SetupLogIn();
                return;
            }
            if (!_userDetails.Subscription)
            {
                SetupSubscribe();
                return;
            }
            // An empty stored folder shows the blank share screen. A stored folder is
            // re-authenticated and shown again.
            if (_shareProjectFolder == string.Empty)
                ResetShareProjectScreen();
            else
                await OpenShareProjectFolderAsync(_shareProjectFolder);
            Content_ShareProject.IsVisible = true;
        }
        catch
        {
            throw;
        }
    }
    private async void OnShareProjectBrowseButtonClickedAsync(object? sender, EventArgs e)
    {
        try
        {
            if (sender is not Button browseButton)
                return;
            browseButton.IsEnabled = false;
            // Get the theme set the main style
            if (Resources.TryGetValue("ZPActionButtonUnselected", out var _theme))
                if (_theme is Style _newStyle)
                    browseButton.Style = _newStyle;
            var folderPicker = ServiceProvider.GetService<IFolderPicker>();
            // The picked path is normalised before it is compared with the folder already shown,
            // so picking the same folder keeps the form as filled in.
            var folderPath = await folderPicker.PickFolderAsync();
            // if the path hasn't changed then keep the page as it is, and don't re-process it
            if (PathFormatter.FormatPath(folderPath) == _shareProjectFolder)
            {
                browseButton.IsEnabled = true;
                return;
            }
            // OpenShareProjectFolderAsync returns at once for an empty path.
            await OpenShareProjectFolderAsync(folderPath);
            browseButton.IsEnabled = true;
        }
        catch (Exception ex)
        {
            await DisplayAlert("TODO: ERROR OnShareProjectBrowseButtonClicked", ex.Message + Environment.NewLine + ex.StackTrace, "OK");
        }
    }
    private void ResetShareProjectScreen()
    {
        try
        {
            // Resets the path label to its localised prompt and hides the share details until a
            // folder is allowed.
            ShareProjectPath.Text = _uiLanguage.GetDisplayText("ShareProject_Path");
            PageShareProjectContent.IsVisible = false;
        }
        catch
        {
            throw;
        }
    }
    private async Task OpenShareProjectFolderAsync(string folderPath)
    {
        try
        {
            // Empty or null paths are ignored.
            if (string.IsNullOrEmpty(folderPath))
                return;
            // The path is normalised so it compares equal to ProjectFolder values and to
            // _shareProjectFolder.
            folderPath = PathFormatter.FormatPath(folderPath);
            // is the folder part of a project I already own and one user or the sync app is preventing me from syncing
            var existingProject = ProjectData.FirstOrDefault(item => item.ProjectFolder == folderPath);
            // A folder that is already a project can be shared again only by its owner, and only
            // if its last transfer had no critical error.
            if (existingProject != null)
            {
                if (!existingProject.Owner)
                {
                    await DisplayAlert(_uiLanguage.GetDisplayText("ShareFolder_Browse_Title"), _uiLanguage.GetDisplayText("ShareFolder_Browse_AnotherOwner"), "OK");
                    return;
                }
                if (existingProject.LastTransferCriticalError == true)
                {
                    await DisplayAlert(_uiLanguage.GetDisplayText("ShareFolder_Browse_Title"), _uiLanguage.GetDisplayText("ShareFolder_Browse_CriticalError"), "OK");
                    return;
                }
            }
            // Authenticate the path
            var pathAuth = ServiceProvider.GetService<PelmerexLink.Authentication.IAuthenticatePath>();
            // Only the Allowed result opens the share form. Each other known result shows its own
            // localised message, and any unrecognised result shows the default error.
            var authResult = await pathAuth.AuthenticateAsync(folderPath);
            switch (authResult)
            {
                case PelmerexLink.Authentication.PathAuthentication.Allowed:
                    DisplayAllowedProject(folderPath);
                    break;
                case PelmerexLink.Authentication.PathAuthentication.FolderAlreadyExist:
                    await DisplayAlert(_uiLanguage.GetDisplayText("ShareFolder_Browse_Title"), _uiLanguage.GetDisplayText("ShareFolderExists_Label_Main"), "OK");
                    break;
                case PelmerexLink.Authentication.PathAuthentication.HasParentFolder:
                    await DisplayAlert(_uiLanguage.GetDisplayText("ShareFolder_Browse_Title"), _uiLanguage.GetDisplayText("ShareFolderParent_Label_Main"), "OK");
                    break;
                case PelmerexLink.Authentication.PathAuthentication.RestrictedPath:
                    await DisplayAlert(_uiLanguage.GetDisplayText("ShareFolder_Browse_Title"), _uiLanguage.GetDisplayText("ShareFolderRestricted_Label_Main"), "OK");
                    break;
                case PelmerexLink.Authentication.PathAuthentication.UnknownFreeSpace:
                    await DisplayAlert(_uiLanguage.GetDisplayText("ShareFolder_Browse_Title"), _uiLanguage.GetDisplayText("ShareFolderFolderSpace_Label_Main"), "OK");
                    break;
                default:
                    await DisplayAlert(_uiLanguage.GetDisplayText("ShareFolder_Browse_Title"), _uiLanguage.GetDisplayText("ShareFolder_Browse_DefaultError"), "OK");
                    break;
            }
        }
        catch
        {
            throw;
        }
    }
    private void DisplayAllowedProject(string folderPath)
    {
        try
        {
            // A folder already on screen is not rebuilt, so returning to the share menu keeps the
            // users already entered.
            if (folderPath == _shareProjectAlreadyLoaded)
                return;
            _shareProjectAlreadyLoaded = folderPath;
            // SetupShareProjectAsync reopens this stored folder the next time the share screen is
            // shown.
            _shareProjectFolder = folderPath;
            PageShareProjectContent.IsVisible = true;
            ShareProjectPath.Text = "You are about to share " + folderPath;
            ShareProjectMessage.Text = string.Empty;
            // Removes the user rows of any folder shown before.
            ShareUsers.Clear();
            // Find out if it is an existing project
            var thisExistingProject = ProjectData.Where(thisProject => thisProject.ProjectFolder == folderPath).FirstOrDefault();
            if (thisExistingProject == null)
            {
                // Brand new project
                // Default all settings but be able to change them
                ProcessRadioWithTextClicked(TransferTypeFileBtn);
                ToggleLockedControls(true);
            }
            else
            {
                // Existing project
                // Lock all settings but be able to check them, disable checks that are already set, then user won't be able to uncheck them
                if (thisExistingProject.ProjectType == PelmerexLink.Helper.ProjectTypes.File)
                    ProcessRadioWithTextClicked(TransferTypeFileBtn);
                else
                    ProcessRadioWithTextClicked(TransferTypeUnityBtn);
                // An existing project has its settings locked. The radio button is chosen by
                // project type: File picks the file button, and any other type picks the Unity
                // button.
                ToggleLockedControls(false);
                foreach (var item in thisExistingProject.ProjectUsers)
                {
                    // A share type other than the three below leaves shareType empty, and that
                    // empty value is passed on.
                    var shareType = "";

                    switch(item.ShareType)
                    {
                        case PelmerexLink.Helper.ShareTypes.UsersRead: shareType = ShareTypeTwoWay; break;
                        case PelmerexLink.Helper.ShareTypes.UsersWrite: shareType = ShareTypeOneWay; break;
                        case PelmerexLink.Helper.ShareTypes.Blocked: shareType = ShareTypeBlocked; break;
                    }
                    // Each row gets a new GUID, which is the only link the background share-type
                    // call has to that row.
                    var uniqueID = Guid.NewGuid().ToString();
                    // Rows for existing users are created as not new and not deletable.
                    ShareUsers.Add(new ShareFolderUser(uniqueID, item.Email, false, false));
                    // The call is not awaited, so this method goes on to add the blank row and
                    // scroll before the share type has been applied.
                    _ = Task.Run(async () =>
                    {
                        await CheckInitialShareTypeAsync(uniqueID, shareType);
                    });
                }
            }
            // Add in a new Share User
            AddNewShareUser();
            // ToggleShareButtons runs once all rows, including the blank new-user row, are in
            // place.
            ToggleShareButtons();
            // Scroll to the top just before we exit
            PageShareProjectContent.ScrollToAsync(0, 0, false);
        }
        catch
        {
            throw;
        }
    }
    private void AddNewShareUser()
    {
        // Appends a blank row for a new email address, and its one-way default share type is
        // applied in the background.
        var uniqueID = Guid.NewGuid().ToString();
        // A new row is marked NewUser and not deletable, so the last blank row can never be
        // deleted.
        ShareUsers.Add(new ShareFolderUser(uniqueID, "", true, false));
        // Adding a row makes the row before it deletable only if that row is itself a new-user
        // row. For example, with rows [existing, blankA], adding blankB makes blankA deletable,
        // while existing project users stay undeletable.
        if (ShareUsers.Count > 1)
        {
            if (ShareUsers[ShareUsers.Count - 2].NewUser)
                ShareUsers[ShareUsers.Count - 2].CanDelete = true;
        }
        // As with existing users, the share type is set by a task that is not awaited, keyed by
        // this row's GUID.
        _ = Task.Run(async () =>
        {
            await CheckInitialShareTypeAsync(uniqueID, ShareTypeOneWay);
        });
    }
    
}
