/*
 * Runs the share-project panel of the main page and the subscribe and top-bar views. The panel has
 * one row per ShareUsers entry, and each row's radio buttons are grouped by that row's UniqueID.
 * The text-change, unfocus and delete handlers keep a trailing blank row. Typing into the last row
 * appends a new one, and clearing the row before it drops an empty last row. The share handler
 * validates the request, checks storage, registers or updates the project, schedules an upload and
 * switches to the uploads menu. A single row counts as a backup rather than a share, and
 * ToggleShareButtons and the share handler both rely on that.
 */
using EvleLia.Controls;
using EvleLia.Helper;
using EvleLia.Models;
using PelmerexLink.Authentication;
using PelmerexLink.Helper;
using PelmerexLink.Language;
using PelmerexLink.Models;
using PelmerexLink.Product;
using PelmerexLink.Projects;
using PelmerexLink.Transfers;
using LorraLix.Exceptions;

namespace EvleLia;

public partial class MainPage : ContentPage
{

    /// <summary>
    /// Looks both styles up in the page's Resources. If a key is missing or is not a Style, only
    /// IsEnabled changes and the button keeps its current style.
    /// </summary>
    private void ToggleShareButtons()
    {
        Style unselectedStyle = null;
        if (Resources.TryGetValue("ZPActionButtonOrangeUnselected", out var unselectedResource))
        {
            if (unselectedResource is Style unselectedCandidate)
            {
                unselectedStyle = unselectedCandidate;
            }
        }

        Style disabledStyle = null;
        if (Resources.TryGetValue("ZPActionButtonOrangeDisabled", out var disabledResource))
        {
            if (disabledResource is Style disabledCandidate)
            {
                disabledStyle = disabledCandidate;
            }
        }

        // Exactly one row enables Backup and disables Share. Two or more rows do the reverse, and
        // an empty list also falls into the else branch.
        if (ShareUsers.Count == 1)
        {
            BackupProjectBtn.IsEnabled = true;
            if (unselectedStyle != null)
            {
                BackupProjectBtn.Style = unselectedStyle;
            }

            ShareProjectBtn.IsEnabled = false;
            if (disabledStyle != null)
            {
                ShareProjectBtn.Style = disabledStyle;
            }
        }
        else
        {
            BackupProjectBtn.IsEnabled = false;

            if (disabledStyle != null)
            {
                BackupProjectBtn.Style = disabledStyle;
            }

            ShareProjectBtn.IsEnabled = true;
            if (unselectedStyle != null)
            {
                ShareProjectBtn.Style = unselectedStyle;
            }
        }

    }

    /// <summary>
    /// Selects a row's initial share type after a 200 ms pause, so the row grid is searched only
    /// after that delay. If the row or the named control is not found, it returns without doing
    /// anything, and any exception is swallowed.
    /// </summary>
    private async Task CheckInitialShareTypeAsync(string uniqueID, string shareType)
    {
        try
        {
            await Task.Delay(200);

            var gridRow = RetrieveShareUserGridFromUniqueID(uniqueID);

            if (gridRow == null)
            {
                return;
            }

            // shareType is used as the element name inside the row. A named element that is not a
            // ZPRadioButton makes the cast throw, and the empty catch absorbs it.
            var initialButton = (ZPRadioButton)gridRow.FindByName(shareType);
            if (initialButton == null)
            {
                return;
            }
            // ProcessRadioCheckboxClicked touches UI controls, so it is dispatched to the main
            // thread after the awaited delay.
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                ProcessRadioCheckboxClicked(initialButton);
            });
        }
        catch
        {
            // do nothing
        }

    }

    /// <summary>
    /// Finds a row by scanning every Label under Content for Text equal to the ID and taking the
    /// first match in visual-tree order. It returns that label's parent only when the parent is a
    /// Grid, so the ID label must sit directly in the row grid.
    /// </summary>
    private Grid RetrieveShareUserGridFromUniqueID(string uniqueID)
    {
        try
        {
            var uniqueIDLabel = Content.GetVisualTreeDescendants()
                .Where(x=> x is Label && ((Label)x).Text == uniqueID)
                .Select(i=>(Label)i).FirstOrDefault();

            if (uniqueIDLabel == null)
            {
                return null;
            }

            return uniqueIDLabel.Parent as Grid;
        }
        catch
        {
            throw;
        }

    }

    /// <summary>
    /// Does the reverse of RetrieveShareUserGridFromUniqueID by reading the label named UniqueRowID
    /// in the given row grid. It returns string.Empty when that label is absent, and callers test
    /// for that to stop early.
    /// </summary>
    private string RetrieveShareUserUniqueID(Grid grid)
    {
        try
        {
            var uniqueIDLabel = (Label)grid.FindByName("UniqueRowID");

            if (uniqueIDLabel == null)
            {
                return string.Empty;
            }

            return uniqueIDLabel.Text;
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Switches both transfer-type choices on or off together, so one can never be locked while the
    /// other is not.
    /// </summary>
    private void ToggleLockedControls(bool isEnabled)
    {
        try
        {
            TransferTypeFileBtn.IsEnabled = isEnabled;
            TransferTypeUnityBtn.IsEnabled = isEnabled;
        }
        catch
        {
            throw;
        }


    }

    /// <summary>
    /// Keeps the blank trailing row in step with typing. Text in the last row appends a row.
    /// Clearing the second-to-last row removes the last row if it is also empty. Every path that
    /// gets this far then refreshes the backup/share buttons.
    /// </summary>
    private void OnSharedUserEmailChange(object sender, TextChangedEventArgs e)
    {
        try
        {
            var emailAddress = sender as Entry;

            // A null sender, a sender that is not an Entry, or null text ends the handler before
            // the entry is restyled or the list is touched.
            if (emailAddress == null || emailAddress.Text == null)
            {
                return;
            }

            UpdateEntryStyle(emailAddress);

            var emailParent = emailAddress.Parent as Grid;

            if (emailParent == null)
            {
                return;
            }

            var rowUniqueID = RetrieveShareUserUniqueID(emailParent);

            // Without a row ID the entry cannot be matched to a ShareUsers item, so nothing
            // further is done.
            if (rowUniqueID == string.Empty)
            {
                return;
            }

            if (emailAddress.Text.Length > 0)
            {
                // Only the last row grows the list. For example, with rows A, B and a blank C,
                // typing in C appends D, but typing in B adds nothing.
                if (ShareUsers[ShareUsers.Count - 1].UniqueID == rowUniqueID)
                {
                    AddNewShareUser();
                }

            }
            else if (ShareUsers.Count > 1) // is zero, and not the control at index 0
            {
                // Only clearing the row just above the last one shrinks the list. With rows A, B
                // and a blank C, clearing B removes C, and B becomes the blank trailing row.
                if (ShareUsers[ShareUsers.Count - 2].UniqueID == rowUniqueID)
                {
                    var lastRowGrid = RetrieveShareUserGridFromUniqueID(ShareUsers[ShareUsers.Count - 1].UniqueID);

                    if (lastRowGrid == null)
                    {
                        return;
                    }

                    var emailUser = (Entry)lastRowGrid.FindByName("UserEmail");

                    if (emailUser == null)
                    {
                        return;
                    }

                    // A last row that already holds text is kept, so clearing a middle row never
                    // discards an address typed below it.
                    if (emailUser.Text.Length == 0)
                    {
                        ShareUsers.RemoveAt(ShareUsers.Count - 1);
                        // The new last row is marked not deletable, in line with the delete
                        // handler, which ignores the last row.
                        ShareUsers[ShareUsers.Count - 1].CanDelete = false;
                    }

                }

            }

            ToggleShareButtons();
        }
        catch (Exception ex)
        {
            // Any failure in the handler shows the exception message and stack trace in an alert
            // instead of propagating.
            DisplayAlert("TODO: ERROR OnSharedUserEmailChange", ex.Message + Environment.NewLine + ex.StackTrace, "OK");
        }

    }

    /// <summary>
    /// Removes a row whose email is left empty when it loses focus, unless it is the last row,
    /// which stays as the blank input row.
    /// </summary>
    private void OnSharedUserEmailUnfocused(object sender, FocusEventArgs e)
    {
        try
        {
            var emailAddress = sender as Entry;

            if (emailAddress == null)
            {
                return;
            }

            var emailParent = emailAddress.Parent as Grid;

            if (emailParent == null)
            {
                return;
            }

            var rowUniqueID = RetrieveShareUserUniqueID(emailParent);

            if (emailAddress.Text.Length == 0)
            {
                if (ShareUsers.Count > 0)
                {
                    // The last row is excluded from removal, so the list keeps its trailing entry
                    // even when that entry is empty.
                    if (ShareUsers[ShareUsers.Count - 1].UniqueID != rowUniqueID)
                    {
                        var shareUser = ShareUsers.Where(user => user.UniqueID == rowUniqueID).FirstOrDefault();

                        if (shareUser != null)
                        {
                            ShareUsers.Remove(shareUser);
                        }

                    }
                }


            }
        }
        catch (Exception ex)
        {
            DisplayAlert("TODO: ERROR OnSharedUserEmailUnfocused", ex.Message + Environment.NewLine + ex.StackTrace, "OK");
        }

    }

    /// <summary>
    /// Deletes the clicked row's user from ShareUsers and refreshes the backup/share buttons. It
    /// returns early when the sender or its grid is missing, or when the row is the last one.
    /// </summary>
    private void OnSharedUserDeleteButtonClicked(object sender, EventArgs e)
    {
        try
        {
            var deleteButton = sender as Button;

            if (deleteButton == null)
            {
                return;
            }

            var deleteParent = deleteButton.Parent as Grid;

            if (deleteParent == null)
            {
                return;
            }

            var rowUniqueID = RetrieveShareUserUniqueID(deleteParent);

            if (ShareUsers[ShareUsers.Count - 1].UniqueID == rowUniqueID)
            {
                return;
            }

            var shareUser = ShareUsers.Where(user => user.UniqueID == rowUniqueID).FirstOrDefault();

            if (shareUser != null)
            {
                ShareUsers.Remove(shareUser);
                ToggleShareButtons();
            }
        }
        catch (Exception ex)
        {
            DisplayAlert("TODO: ERROR OnSharedUserDeleteButtonClicked", ex.Message + Environment.NewLine + ex.StackTrace, "OK");
        }

    }

    /// <summary>
    /// Runs the full share or backup request. Every early exit re-enables the button before
    /// returning, and the final line re-enables it after success or any caught error.
    /// </summary>
    private async void OnShareProjectShareButtonClickedAsync(object sender, EventArgs e)
    {

        var shareButton = sender as Button;

        if (shareButton == null)
        {
            return;
        }

        try
        {
            // The button stays disabled while the request runs, so a second click cannot start a
            // parallel share.
            shareButton.IsEnabled = false;

            if (Resources.TryGetValue("ZPActionButtonOrangeUnselected", out var style))
            {
                if (style is Style zpStyle)
                {
                    shareButton.Style = zpStyle;
                }
            }

            // A null project means the folder is not registered yet. In that case storage is
            // checked by folder path, and the project is registered further down.
            var currentProject = ProjectData.Where(project=>project.ProjectFolder == _shareProjectFolder).FirstOrDefault();

            if (currentProject != null)
            {
                // A project whose last transfer ended with a critical error is refused before any
                // other check.
                if (currentProject.LastTransferCriticalError == true)
                {
                    await DisplayAlert(_uiLanguage.GetDisplayText("ShareFolder_Share_Title"), _uiLanguage.GetDisplayText("ShareFolder_Browse_CriticalError"), "OK");
                    shareButton.IsEnabled = true;
                    return;
                }
            }

            // FILE is the default. UNITY is used only when its radio button is checked, and then
            // the folder must pass IsUnity.
            var chosenShareType = ProjectTypes.FILE;
            if (TransferTypeUnityBtn.Checked)
            {
                chosenShareType = ProjectTypes.UNITY;
            }

            if (chosenShareType == ProjectTypes.UNITY)
            {
                var unityAuth = ServiceProvider.GetService<IAuthenticateUnity>();
                if (!unityAuth.IsUnity(_shareProjectFolder))
                {
                    await DisplayAlert(_uiLanguage.GetDisplayText("ShareFolder_Share_Title"), _uiLanguage.GetDisplayText("ShareFolder_Share_InvalidUnity"), "OK");
                    shareButton.IsEnabled = true;
                    return;
                }
            }

            // Sharing with more than one row requires a message, while a single-row backup may
            // have an empty one.
            if (ShareUsers.Count > 1 && string.IsNullOrEmpty(ShareProjectMessage.Text))
            {
                await DisplayAlert(_uiLanguage.GetDisplayText("ShareFolder_Share_Title"), _uiLanguage.GetDisplayText("ShareFolder_Share_MissingMessage"), "OK");
                shareButton.IsEnabled = true;
                return;
            }

            // The confirmation wording follows the same one-row rule as ToggleShareButtons: backup
            // for one row, share otherwise.
            if (ShareUsers.Count == 1)
            {
                if (!await DisplayAlert(
                    _uiLanguage.GetDisplayText("ShareFolder_Backup_Title"),
                    _uiLanguage.GetDisplayText("ShareFolder_Backup_Confirm"),
                    "Yes", "No"))
                {
                    shareButton.IsEnabled = true;
                    return;
                }
            }
            else
            {
                if (!await DisplayAlert(
                    _uiLanguage.GetDisplayText("ShareFolder_Share_Title"),
                    _uiLanguage.GetDisplayText("ShareFolder_Share_Confirm"),
                    "Yes", "No"))
                {
                    shareButton.IsEnabled = true;
                    return;
                }
            }


            // The storage check receives the row count together with either the project or the
            // folder path, and the result decides whether the share may go ahead.
            var checkStorage = ServiceProvider.GetService<IProjectStorageCheck>();

            StorageModel storageModel;

            if (currentProject != null)
            {
                // check for byte requirement locally
                storageModel = await checkStorage.CheckStorageAsync(
                    currentProject,
                    ShareUsers.Count,
                    _settings);
            }
            else
            {
                // shared project folder should have already been set valid
                storageModel = await checkStorage.CheckStorageAsync(
                    _shareProjectFolder,
                    ShareUsers.Count,
                    _settings);
            }


            if (!storageModel.Passed)
            {
                // An owner short of space is offered a purchase, and everyone else is only told
                // the deficit. Both paths return without sharing, so the share must be started
                // again afterwards.
                if (storageModel.IsOwner)
                {
                    if (!await DisplayAlert(
                        _uiLanguage.GetDisplayText("ShareFolder_Share_Title"),
                        string.Format(_uiLanguage.GetDisplayText("SpaceRequired_Label_Main"),
                        SizeFormatter.FormatByteAmount(storageModel.StorageDeficit, 1)),
                        "Purchase", "Cancel"))
                    {
                        shareButton.IsEnabled = true;
                        return;
                    }

                    var authBilling = ServiceProvider.GetService<IAuthenticateAutoLogin>();

                    // Get the authentication SSO token, this will expire if not used....
                    var ssoResult = await authBilling.AuthenticateAsync(_userDetails, "mybilling", _settings);

                    // LOGINFAIL and any result that does not parse as a GUID are handled
                    // separately, so only a GUID command token is placed in the browser address.
                    if (ssoResult == "LOGINFAIL")
                    {
                        await DisplayAlert(
                            _uiLanguage.GetDisplayText("ShareFolder_Share_Title"),
                            _uiLanguage.GetDisplayText("ShareFolder_Purchase_LoginError"),
                            "OK");
                        shareButton.IsEnabled = true;
                        return;
                    }

                    if (!Guid.TryParse(ssoResult, out var _))
                    {
                        await DisplayAlert(
                            _uiLanguage.GetDisplayText("ShareFolder_Share_Title"),
                            _uiLanguage.GetDisplayText("ShareFolder_Purchase_Error"),
                            "OK");
                        shareButton.IsEnabled = true;
                        return;
                    }

                    // The account page receives the command token, the user's login token and the
                    // device token as query parameters.
                    var siteURL = new Uri("https://" + _settings.WebsiteAccountURL + "/appsso?commandtoken=" + ssoResult + "&logintoken=" + _userDetails.LoginToken + "&devicetoken=" + _settings.DeviceToken);

                    await Browser.Default.OpenAsync(siteURL, BrowserLaunchMode.SystemPreferred);

                    shareButton.IsEnabled = true;
                    return;

                }
                else
                {
                    await DisplayAlert(
                        _uiLanguage.GetDisplayText("ShareFolder_Share_Title"),
                        string.Format(_uiLanguage.GetDisplayText("SpaceRequired_Share_NotOwner"), storageModel.StorageDeficit),
                        "OK");

                    shareButton.IsEnabled = true;
                    return;
                }
            }

            // Rows with an empty email are dropped here, so the blank trailing row is never sent
            // as a user.
            var processedUsers = ProcessUserModelTranslation(ShareUsers.ToList());

            if (currentProject == null)
            {
                var createProject = ServiceProvider.GetService<IProjectCreate>();
                currentProject = await createProject.RegisterAsync(_shareProjectFolder, chosenShareType, processedUsers, _settings);

                // A failed registration returns quietly with the button re-enabled, and
                // ProjectData is left unchanged.
                if (currentProject == null)
                {
                    shareButton.IsEnabled = true;
                    return;
                }
                else
                {
                    // The new project is added to ProjectData on the main thread.
                    await MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        ProjectData.Add(currentProject);
                    });

                }
            }
            else
            {
                // An existing project only has its local user list replaced, keyed by its
                // ProjectUserToken.
                var updateProject = ServiceProvider.GetService<IProjectUpdateUserListLocal>();
                updateProject.UpdateUsers(currentProject.ProjectUserToken, processedUsers);
            }

            var localUsers = ServiceProvider.GetService<IProjectUserListRetrieveLocal>();
            // The in-memory user list is cleared and reloaded from local storage, so it matches
            // what was just saved.
            currentProject.ProjectUsers.Clear();
            currentProject.ProjectUsers.AddRange(await localUsers.RetrieveAsync(currentProject));

            // nothing there we will add a single item so public share...
            long byteRequired = storageModel.StorageRequired == 0 ? 1 : storageModel.StorageRequired;

            var validateTransfer = ServiceProvider.GetService<IValidateTransferRequest>();
            // The upload is scheduled only when validation returns Succeeded. Otherwise the method
            // still clears the share state and opens the uploads menu.
            if (await validateTransfer.ValidateAsync(currentProject.ProjectUserToken, TransferTypes.UPLOAD, _settings, storageModel) == ValidateTransferRequestResult.Succeeded)
            {
                var scheduleTransfer = ServiceProvider.GetService<IScheduleTransferLocal>();
                await scheduleTransfer.CreateAsync(currentProject.ProjectUserToken, TransferTypes.UPLOAD, byteRequired, ShareProjectMessage.Text, true);

                AddUploadDownloadAvailable(currentProject);
            }

            // Clearing both fields keeps the next visit to the share panel from reusing this
            // folder.
            _shareProjectFolder = String.Empty;
            _shareProjectAlreadyLoaded = string.Empty;

            await LoadMenuItemAsync("Menu_UploadsAndDownloads", null);
        }
        catch (PelmerexOutOfDateException)
        {
            // An out-of-date client is steered to the update prompt with the target update token
            // instead of showing an error; only a failed update check is shown.
            try
            {
                var check = ServiceProvider.GetService<IUpdateChecker>();

                var result = await check.CheckForUpdateAsync(_settings);

                await AskUserForUpdateAsync(
                    _uiLanguage.GetDisplayText("ShareFolder_Share_Title"),
                    _uiLanguage.GetDisplayText("ShareFolder_Share_ERROR_PELMEREXOUTOFDATE"), 
                    result.TargetUpdateToken);
            }
            catch (Exception ex)
            {
                await DisplayAlert(
                    _uiLanguage.GetDisplayText("ShareFolder_Share_Title"),
                    _uiLanguage.GetDisplayText(ex, ExceptionType.PROGRAM, "ShareFolder_Register"),
                    "OK");
            }

        }
        catch (Exception ex)
        {
            // Logging is wrapped in its own try, so a logging failure cannot stop the alert below.
            try
            {
                _logger?.Log("Error OnShareProjectShareButtonClickedAsync. " + ex.Message);
            }
            catch
            {
                // that aside
            }

            // The exception message is matched against fixed codes to pick a specific text, and
            // any other message goes through the generic exception text lookup.
            if (ex.Message == "LOGINTOKEN" || ex.Message == "LOGINFAIL")
            {
                await DisplayAlert(
                    _uiLanguage.GetDisplayText("ShareFolder_Share_Title"),
                    _uiLanguage.GetDisplayText("ShareFolder_Share_LoginToken"), 
                    "OK");
            }
            else if (ex.Message == "SUBFAIL")
            {
                await DisplayAlert(
                    _uiLanguage.GetDisplayText("ShareFolder_Share_Title"),
                    _uiLanguage.GetDisplayText("ShareFolder_Share_SubFail"), 
                    "OK");
            }
            else if (ex.Message == "OTHEROWNER")
            {
                await DisplayAlert(
                    _uiLanguage.GetDisplayText("ShareFolder_Share_Title"),
                    _uiLanguage.GetDisplayText("ShareFolder_Browse_AnotherOwner"), 
                    "OK");
            }
            else
            {
                // handles exception automatically in new display text...
                await DisplayAlert(
                    _uiLanguage.GetDisplayText("ShareFolder_Share_Title"),
                    _uiLanguage.GetDisplayText(ex, ExceptionType.PROGRAM, "ShareFolder_Register"),
                    "OK");
            }
        }

        // Reached after success, after the out-of-date path and after every general error, so the
        // button never stays disabled once a catch has run.
        shareButton.IsEnabled = true;
    }

    /// <summary>
    /// Turns share rows into ProjectUserModel items. Each row with a non-empty email gets a share
    /// type from its checked radio button, and a null list returns an empty list.
    /// </summary>
    private List<ProjectUserModel> ProcessUserModelTranslation(List<ShareFolderUser> shareFolderUsers)
    {
        try
        {
            var shareItems = new List<ProjectUserModel>();

            if (shareFolderUsers == null)
            {
                return shareItems;
            }

            foreach (var thisShareUser in shareFolderUsers)
            {
                if (!string.IsNullOrEmpty(thisShareUser.Email))
                {
                    // BLOCKED is the result when no radio button in the group is checked or the
                    // checked one's StyleId matches none of the three constants.
                    var shareType = ShareTypes.BLOCKED;
                    // The radio buttons of a row are found by GroupName equal to the row's
                    // UniqueID, searched across the whole page content.
                    var allRadioButtons = Content.GetVisualTreeDescendants()
                            .Where(x => x is ZPRadioButton && ((ZPRadioButton)x).GroupName == thisShareUser.UniqueID)
                            .Select(i => (ZPRadioButton)i).ToList();

                    foreach (var thisRadioButton in allRadioButtons)
                    {
                        if (thisRadioButton.Checked)
                        {
                            if (thisRadioButton.StyleId == ShareTypeOneWay)
                            {
                                shareType = ShareTypes.ONEWAY;
                            }
                            else if (thisRadioButton.StyleId == ShareTypeTwoWay)
                            {
                                shareType = ShareTypes.TWOWAY;
                            }
                            else if (thisRadioButton.StyleId == ShareTypeBlocked)
                            {
                                shareType = ShareTypes.BLOCKED;
                            }
                            break; // only ever 1 checked
                        }
                    }

                    // not the best, no registration/name existing
                    shareItems.Add(new ProjectUserModel(string.Empty, string.Empty, thisShareUser.Email, string.Empty, shareType, string.Empty));
                }
            }

            return shareItems;
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Sets the sidebar's About entry from the localized display text.
    /// </summary>
    private void SetupSideBar()
    {
        try
        {
            Menu_About.Text = _uiLanguage.GetDisplayText("Menu_About");
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Builds the subscription view. Owners get the link, the button, an owner description and a
    /// register link on the account site. Non-owners get a blank header and the not-owner text.
    /// Other menu content is cleared before this view is shown.
    /// </summary>
    private void SetupSubscribe()
    {
        try
        {
            // For both owners and non-owners, this text is overwritten further down by the owner
            // or not-owner branch.
            SubscriptionContent.Text = _uiLanguage.GetDisplayText("Subscribe_Content");
            Subscribe_ContentLinkText.Text = _uiLanguage.GetDisplayText("Subscribe_ContentLinkText");

            SubscriptionContentLink.IsVisible = _userDetails.Owner;
            SubscriptionButton.IsVisible = _userDetails.Owner;

            if (_userDetails.Owner)
            {
                SubscriptionHeaderDescription.Text = _uiLanguage.GetDisplayText("NoSubscription_Description_Owner");
                SubscriptionContent.Text = _uiLanguage.GetDisplayText("NoSubscription_Content_Owner");
                SubscribeAppRegisterLink.Text = _settings.WebsiteAccountURL + "/applogin";
                SubscribeAppRegisterLink.URL = _settings.WebsiteAccountURL + "/applogin";
            }
            else
            {
                SubscriptionHeaderDescription.Text = string.Empty;
                SubscriptionContent.Text = _uiLanguage.GetDisplayText("NoSubscription_Content_NotOwner");
            }
            
            // Other menu content is cleared first, so only the subscription view is visible once
            // it is shown below.
            ClearMenuContent();

            Content_Subscribe.IsVisible = true;
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Opens the billing page through the same single-use SSO token flow as the purchase path of
    /// the share handler. The button is disabled while it runs and re-enabled at the end, including
    /// after the browser opens.
    /// </summary>
    private async void OnSubscribButtonClicked(object sender, EventArgs e)
    {
        var subscribeButton = sender as Button;

        if (subscribeButton == null)
        {
            return;
        }

        try
        {
            subscribeButton.IsEnabled = false;

            if (Resources.TryGetValue("ZPActionButtonUnselected", out var style))
            {
                if (style is Style zpStyle)
                {
                    subscribeButton.Style = zpStyle;
                }
            }

            var authBilling = ServiceProvider.GetService<IAuthenticateAutoLogin>();

            // Get the authentication SSO token, this will expire if not used....
            var ssoResult = await authBilling.AuthenticateAsync(_userDetails,"mybilling", _settings); 

            // LOGINFAIL and any token that is not a GUID each show their own alert and stop before
            // a browser address is built.
            if (ssoResult == "LOGINFAIL")
            {
                await DisplayAlert(
                    _uiLanguage.GetDisplayText("ShareFolderSub_Button_Subscribe"), 
                    _uiLanguage.GetDisplayText("ShareFolder_Subscribe_LoginError"), 
                    "OK");

                subscribeButton.IsEnabled = true;
                return;
            }

            if (!Guid.TryParse(ssoResult, out var _))
            {
                await DisplayAlert(
                    _uiLanguage.GetDisplayText("ShareFolderSub_Button_Subscribe"), 
                    _uiLanguage.GetDisplayText("ShareFolder_Subscribe_Error"), 
                    "OK");

                subscribeButton.IsEnabled = true;
                return;
            }

            var siteURL = new Uri("https://" + _settings.WebsiteAccountURL + "/appsso?commandtoken=" + ssoResult + "&logintoken=" + _userDetails.LoginToken + "&devicetoken=" + _settings.DeviceToken);

            await Browser.Default.OpenAsync(siteURL, BrowserLaunchMode.SystemPreferred);
        
        }
        catch (Exception ex)
        {
            // As in the share handler, a logging failure is absorbed so the error alert still
            // appears.
            try
            {
                _logger?.Log("Error OnSubscribButtonClicked. " + ex.Message);
            }
            catch
            {
                // that aside
            }

            await DisplayAlert(
                _uiLanguage.GetDisplayText("ShareFolderSub_Button_Subscribe"), 
                _uiLanguage.GetDisplayText(ex, ExceptionType.PROGRAM, "ShareFolder_Subscribe"),
                "OK");

        }

        subscribeButton.IsEnabled = true;
    }

    /// <summary>
    /// Fills the top bar from the login state. A logged-in user sees their display name and Log
    /// Out, and a guest sees fixed Guest User and Log In labels that do not go through the language
    /// lookup.
    /// </summary>
    private void SetupTopBar()
    {
        try
        {
            if (_userDetails.LoggedIn)
            {
                AccountHolder.Text = _userDetails.DisplayName;
                LogInOut.Text = "Log Out";
            }
            else
            {
                AccountHolder.Text = "Guest User";
                LogInOut.Text = "Log In";
            }
        }
        catch
        {
            throw;
        }
    }
}
