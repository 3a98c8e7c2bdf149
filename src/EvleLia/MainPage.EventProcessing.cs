/*
 * Keeps the upload and download list, project users and account flags in step with background
 * events, and handles links opened through the app's protocol. Four polling loops each drain a
 * concurrent queue into a local list on every pass. They apply those events to the shared
 * ProjectData, UploadDownloadAvailable and _userDetails, then sleep in short steps until
 * _doProcess is cleared. The loops post their list and style changes through MainThread.
 * SetUploadDownloadItemStyles sets each item's button state from its own error and full check
 * flags and from the shared _runningTransfer. Protocol events reach ProcessProtocolEvent only
 * after SetupProtocolListener subscribes it; they are checked there and passed to registration,
 * folder sharing or folder opening.
 */
using EvleLia.Helper;
using EvleLia.Models;
using EvleLia.PlatformsInterfaces;
using PelmerexLink.Helper;
using PelmerexLink.Models;
using PelmerexLink.Projects;
using PelmerexLink.Transfers;
using PelmerexProcessor.Transfer.Models;
using PelmerexWorkController.Models;

namespace EvleLia
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Sets both Enabled flags and button styles for one item, checking three cases in priority
        /// order: the item's own critical error, then a running transfer with no critical error,
        /// then the item's full check state. Styles come from page Resources by key; a missing key
        /// or a value that is not a Style leaves the style null. Any exception is logged and
        /// swallowed, so the item keeps whatever settings were applied before the failure.
        /// </summary>
        private void SetUploadDownloadItemStyles(UploadDownloadModel upDownItem)
        {
            try
            {
                // A critical error outranks everything else: both buttons get the error style,
                // even when this item owns the running transfer.
                if (upDownItem.CriticalError)
                {
                    Style disabledStyle = null;

                    if (Resources.TryGetValue("ZPArrowButtonError", out var disableBtnStyleObject) && disableBtnStyleObject is Style)
                    {
                        disabledStyle = (Style)disableBtnStyleObject;
                    }

                    upDownItem.UploadData.Enabled = false;
                    upDownItem.DownloadData.Enabled = false;
                    upDownItem.UploadData.ButtonStyle = disabledStyle;
                    upDownItem.DownloadData.ButtonStyle = disabledStyle;
                }
                else if (_runningTransfer != null && !_runningTransfer.CriticalError)
                {
                    // While a transfer runs, every item is disabled, including the one being
                    // transferred; the cases below only choose which style each button shows.
                    upDownItem.UploadData.Enabled = false;
                    upDownItem.DownloadData.Enabled = false;

                    Style inProgressButtonStyle = null;
                    Style disabledButtonStyle = null;

                    if (Resources.TryGetValue("ZPArrowButtonInProgress", out var btnStyleObject) && btnStyleObject is Style)
                    {
                        inProgressButtonStyle = (Style)btnStyleObject;
                    }
                    if (Resources.TryGetValue("ZPArrowButtonAnotherInProgress", out var btnUnclickableStyleObject) && btnUnclickableStyleObject is Style)
                    {
                        disabledButtonStyle = (Style)btnUnclickableStyleObject;
                    }

                    // For the item that owns the transfer, each direction is styled separately.
                    // For example, upload TransferAmount 3 and download 0 give the upload button
                    // the in-progress style and the download button the "another in progress"
                    // style. Every other item gets that second style on both buttons.
                    if (_runningTransfer.ProjectUserToken == upDownItem.ProjectUserToken)
                    {
                        if (_runningTransfer.UploadData.TransferAmount == 0)
                        {
                            upDownItem.UploadData.ButtonStyle = disabledButtonStyle;
                        }
                        else
                        {
                            upDownItem.UploadData.ButtonStyle = inProgressButtonStyle;
                        }

                        if (_runningTransfer.DownloadData.TransferAmount == 0)
                        {
                            upDownItem.DownloadData.ButtonStyle = disabledButtonStyle;
                        }
                        else
                        {
                            upDownItem.DownloadData.ButtonStyle = inProgressButtonStyle;
                        }
                    }
                    else
                    {
                        upDownItem.UploadData.ButtonStyle = disabledButtonStyle;
                        upDownItem.DownloadData.ButtonStyle = disabledButtonStyle;
                    }
                }
                else
                {
                    // Reached when no transfer is running, or when the running one has a critical
                    // error.
                    Style enabledStyle = null;
                    Style disabledStyle = null;


                    if (Resources.TryGetValue("ZPArrowButtonUnselected", out var enableBtnStyleObject) && enableBtnStyleObject is Style)
                    {
                        enabledStyle = (Style)enableBtnStyleObject;
                    }
                    if (Resources.TryGetValue("ZPArrowButtonDisabled", out var disableBtnStyleObject) && disableBtnStyleObject is Style)
                    {
                        disabledStyle = (Style)disableBtnStyleObject;
                    }


                    // A full check in progress keeps both buttons disabled; once it ends, both
                    // buttons are enabled with the unselected style.
                    if (upDownItem.FullCheckRunning)
                    {
                        upDownItem.UploadData.Enabled = false;
                        upDownItem.DownloadData.Enabled = false;

                        upDownItem.UploadData.ButtonStyle = disabledStyle;
                        upDownItem.DownloadData.ButtonStyle = disabledStyle;
                    }
                    else
                    {
                        upDownItem.UploadData.Enabled = true;
                        upDownItem.DownloadData.Enabled = true;

                        upDownItem.UploadData.ButtonStyle = enabledStyle;
                        upDownItem.DownloadData.ButtonStyle = enabledStyle;
                    }
                }
            }
            catch (Exception ex)
            {
                // The nested try keeps a failing logger from throwing out of the catch block.
                try
                {
                    _logger?.Log($"Error processing SetUploadDownloadItemStyles. {ex.Message}");
                }
                catch
                {
                    // Ignore
                }
            }
        }

        /// <summary>
        /// Sets the Enabled flag for both directions on every item in UploadDownloadAvailable.
        /// Styles are left unchanged, so the flags and styles can disagree until
        /// SetUploadDownloadItemStyles runs again.
        /// </summary>
        private void ToggleAllUploadDownloadButtons(bool status)
        {
            try
            {
                foreach (UploadDownloadModel upDownItem in UploadDownloadAvailable)
                {
                    upDownItem.UploadData.Enabled = status;
                    upDownItem.DownloadData.Enabled = status;
                }
            }
            catch
            {
                throw;
            }
        }


        #region Processing of Uploads and Downloads

        /// <summary>
        /// Builds the summary page for one project. It resets the header, tabs and both item lists,
        /// and loads uploads only when UploadAmount is positive. For downloads, it first runs the
        /// external retrieve and then reads the local list. It then selects a tab. Any failure
        /// while loading switches the page to its error state. Either way, the menu content is
        /// cleared and the summary panel is shown.
        /// </summary>
        private async void SetupUploadsAndDownloadsSummaryAsync(ProjectModel upDownSummaryProject)
        {
            try
            {
                // The field is set before any loading, so it points at this project even when
                // loading fails.
                _upDownSummaryProject = upDownSummaryProject;
                UpDownSummaryProject.Text = $"Upload & Download Summary - {_upDownSummaryProject.DisplayName}";
                UpDownSummaryError.IsVisible = false;
                TabUpload.IsEnabled = true;
                TabDownload.IsEnabled = true;

                // Clearing first keeps the items of a previously shown project out of the lists.
                UploadItems.Clear();
                DownloadItems.Clear();

                UpSummaryContent.IsVisible = false;
                DownSummaryContent.IsVisible = false;

                try
                {
                    if (upDownSummaryProject.UploadAmount > 0)
                    {
                        IEnumerable<ProjectTransferItemModel> uploadFiles = await this.ServiceProvider.GetService<IProjectUploadItemsRetrieve>().RetrieveAsync(upDownSummaryProject);

                        foreach (ProjectTransferItemModel item in uploadFiles)
                        {
                            string fullPathTooltip = null;
                            // Only paths longer than 40 characters carry themselves as a tooltip.
                            // A 55-character path gets one; a path of exactly 40 characters gets
                            // null.
                            if (item.RelativePath.Length > 40)
                            {
                                fullPathTooltip = item.RelativePath;
                            }

                            string itemSize = "N/A";
                            // Deleted items show "N/A" instead of a formatted byte count.
                            if(item.Status != "Deleted")
                            {
                                itemSize = SizeFormatter.FormatByteAmount(item.Size);
                            }
                            
                            // ModifiedDate goes through Convert.ToDateTime and is shifted to local
                            // time, then formatted as day/month/year with a 24-hour clock. A value
                            // that cannot be converted throws, and the whole summary falls into
                            // the error state below.
                            UploadItems.Add(new TransferItemModel(item.ItemType,
                                item.RelativePath,
                                fullPathTooltip,
                                item.Status,
                                itemSize,
                                Convert.ToDateTime(item.ModifiedDate).ToLocalTime().ToString("dd/MM/yyyy HH:mm:ss")));
                        }

                        UploadItemsCollection.IsVisible = true;
                        UploadNoItems.IsVisible = false;
                    }
                    else
                    {
                        UploadItemsCollection.IsVisible = false;
                        UploadNoItems.IsVisible = true;
                    }

                    if (upDownSummaryProject.DownloadAmount > 0)
                    {
                        // The external retrieve is awaited to completion before the local retrieve
                        // starts; its result, if any, is not used here.
                        await this.ServiceProvider.GetService<IProjectDownloadItemsRetrieveExternal>().RetrieveAsync(upDownSummaryProject, _settings);

                        IEnumerable<ProjectTransferItemModel> downloadFiles = await this.ServiceProvider.GetService<IProjectDownloadItemsRetrieveLocal>().RetrieveAsync(upDownSummaryProject);

                        foreach (ProjectTransferItemModel item in downloadFiles)
                        {
                            string fullPathTooltip = null;
                            // Same 40-character tooltip rule as for uploads.
                            if (item.RelativePath.Length > 40)
                            {
                                fullPathTooltip = item.RelativePath;
                            }

                            string itemSize = "N/A";
                            // Same "N/A" rule for deleted items as in the upload list.
                            if (item.Status != "Deleted")
                            {
                                itemSize = SizeFormatter.FormatByteAmount(item.Size);
                            }

                            DownloadItems.Add(new TransferItemModel(item.ItemType,
                                item.RelativePath,
                                fullPathTooltip,
                                item.Status,
                                itemSize,
                                Convert.ToDateTime(item.ModifiedDate).ToLocalTime().ToString("dd/MM/yyyy HH:mm:ss")));
                        }

                        DownloadItemsCollection.IsVisible = true;
                        DownloadNoItems.IsVisible = false;
                    }
                    else
                    {
                        DownloadItemsCollection.IsVisible = false;
                        DownloadNoItems.IsVisible = true;
                    }


                    // The upload tab opens when there are uploads; otherwise the download tab
                    // opens, even when the download amount is also zero.
                    if (upDownSummaryProject.UploadAmount > 0)
                    {
                        this.ProcessTabClicked(TabUpload);
                    }
                    else
                    {
                        this.ProcessTabClicked(TabDownload);
                    }
                }
                catch
                {
                    // Any exception from the retrieves, conversions or tab selection lands here.
                    // Items added before the failure stay in the collections, but both contents
                    // are hidden and both tabs disabled.
                    UpDownSummaryError.IsVisible = true;
                    
                    UpSummaryContent.IsVisible = false;
                    DownSummaryContent.IsVisible = false;

                    TabUpload.IsEnabled = false;
                    TabDownload.IsEnabled = false;
                }

                // This runs after both the success path and the error path, so the summary panel
                // is shown in either case.
                ClearMenuContent();
                Content_UpDownSummary.IsVisible = true;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Rebuilds the uploads and downloads view from the back button. The button is disabled
        /// while SetupUploadsAndDownloads runs and enabled again afterwards. If that call throws,
        /// the button stays disabled and an alert shows the message and stack trace.
        /// </summary>
        private async void OnBackToUpDownButtonClickedAsync(object sender, EventArgs e)
        {
            try
            {
                // Senders that are not a Button are ignored without any change.
                if(!(sender is Button btnBack))
                {
                    return;
                }

                btnBack.IsEnabled = false;

                // The style is replaced only when the resource exists and is a Style.
                if (Resources.TryGetValue("ZPBackButtonUnselected", out var btnObject))
                {
                    if(btnObject is Style btnStyle)
                    {
                        btnBack.Style = btnStyle;
                    }
                }
               
                SetupUploadsAndDownloads();

                btnBack.IsEnabled = true;
                
            }
            catch (Exception ex)
            {
                await this.DisplayAlert("TODO: ERROR OnBackToUpDownButtonClickedAsync", $"{ex.Message}{Environment.NewLine}{ex.StackTrace}", "OK");
            }
        }

        #endregion

        #region Protocol functions

        /// <summary>
        /// Registers a new project for the given access token. The folder picker reopens until the
        /// user cancels or picks a folder that is not in use and has no path segment ending in a
        /// space; each rejected pick shows an alert first. Registration then runs. The returned
        /// project is added to ProjectData and a download transfer is scheduled for it. Its list
        /// item is then created and the page moves to the uploads and downloads menu.
        /// </summary>
        private async Task ProcessProtocolFullRegistrationAsync(string accessToken)
        {
            try
            {
                IFolderPicker folderPicker = this.ServiceProvider.GetService<IFolderPicker>();
                IProjectCheckFolderInUseLocal checkFolderInUseLocal = ServiceProvider.GetService<IProjectCheckFolderInUseLocal>();
                string folderPath;

                do
                {
                    folderPath = await folderPicker.PickFolderAsync();

                    // A null or empty path means the picker was cancelled; the method returns
                    // without registering anything.
                    if (string.IsNullOrEmpty(folderPath))
                    {
                        return;
                    }

                    // The in-use check comes before the space check, so a folder failing both only
                    // shows the in-use alert.
                    if (checkFolderInUseLocal.FolderInUse(folderPath))
                    {
                        await MainThread.InvokeOnMainThreadAsync(async () =>
                        {
                            await this.DisplayAlert(_uiLanguage.GetDisplayText("Attach_Attach_Title"), _uiLanguage.GetDisplayText("Main_FolderSet_InUse"), "OK");
                            // This return only ends the alert callback; the loop continues and the
                            // picker opens again.
                            return;
                        });
                    }
                    else
                    {
                        if (this.CheckFolderSpaces(folderPath))
                        {
                            await MainThread.InvokeOnMainThreadAsync(async () =>
                            {
                                await this.DisplayAlert(_uiLanguage.GetDisplayText("Attach_Attach_Title"), _uiLanguage.GetDisplayText("ShareFolderFolderSpace_Label_Main"), "OK");
                                return;
                            });
                        }
                        else
                        {
                            // Apart from cancellation, this is the only way out of the loop.
                            break;
                        }
                    }
                }
                while (true);
                
                ProjectModel currentProject = await this.ServiceProvider.GetService<IProjectCreate>().RegisterUserAsync(accessToken, folderPath, _settings);

                // A null project or one without a ProjectUserToken counts as an invalid
                // registration; nothing is added or scheduled.
                if(currentProject == null || string.IsNullOrEmpty(currentProject.ProjectUserToken))
                {
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        await this.DisplayAlert(_uiLanguage.GetDisplayText("Main_Register_Title"), _uiLanguage.GetDisplayText("Main_Register_Invalid"), "OK");
                        return;
                    });

                    // This return leaves the method; the one inside the callback only ends the
                    // alert.
                    return;
                }

                //Add to current list of projects
                ProjectData.Add(currentProject);

                //Add to schedule for transfers
                await this.ServiceProvider
                    .GetService<IScheduleTransferLocal>()
                    .CreateAsync(currentProject.ProjectUserToken,
                                TransferTypes.Download,
                                currentProject.DownloadAmount,
                                ShareProjectMessage.Text,
                                false);


                // The list item is added and the menu loaded on the main thread. This happens
                // after the project was added to ProjectData and the download was scheduled.
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    this.AddUploadDownloadAvailable(currentProject);

                    //go to uploads and downloads
                    await LoadMenuItemAsync("Menu_UploadsAndDownloads");
                });

            }
            catch (Exception ex) 
            {
                // An exception whose message is exactly "INVALID" gets the same alert as a null
                // registration result. Every other exception is only logged, with no message to
                // the user.
                if (ex.Message == "INVALID")
                {
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        await this.DisplayAlert(_uiLanguage.GetDisplayText("Main_Register_Title"), _uiLanguage.GetDisplayText("Main_Register_Invalid"), "OK");
                        return;
                    });

                    return;
                }

                try
                {
                    _logger?.Log($"Error ProcessProtocolFullRegistrationAsync: {ex.Message}");
                }
                catch
                {
                    // Ignore
                }
            }
        }

        /// <summary>
        /// Returns true when any segment of the path, split on the platform separator, ends with a
        /// space. For example, on Windows "C:\Data \Work" splits into "C:", "Data " and "Work", so
        /// the result is true. Leading spaces are not detected. A trailing separator yields an
        /// empty last segment, which does not count.
        /// </summary>
        private bool CheckFolderSpaces(string folderPath)
        {
            var parentDirectoryStructure = folderPath.Split(Path.DirectorySeparatorChar);

            foreach (string folder in parentDirectoryStructure)
            {
                if (folder.EndsWith(' '))
                {
                    return true;
                }
            }

            return false;
        }

        #endregion

        #region Protocol handling methods

        /// <summary>
        /// Each call adds another subscription, so calling it twice makes every protocol event run
        /// ProcessProtocolEvent twice.
        /// </summary>
        private void SetupProtocolListener()
        {
            try
            {
                MauiProgram.ProtocolEvent += this.ProcessProtocolEvent;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Removes one subscription; if none exists, the removal has no effect.
        /// </summary>
        private void DisposeProtocolListener()
        {
            try
            {
                MauiProgram.ProtocolEvent -= this.ProcessProtocolEvent;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Handles a protocol event from MauiProgram. Each supported type needs exactly one
        /// argument, under a fixed key. Tokens must parse as a Guid. Any event failing a check is
        /// dropped silently, and protocol types without a case do nothing. Because the method is
        /// async void, exceptions are logged here rather than passed to the raiser.
        /// </summary>
        private async void ProcessProtocolEvent(object sender, EventArgs e)
        {
            try
            {
                if (e is not ProtocolEventArgs protocolEvent)
                {
                    return;
                }

                switch (protocolEvent.ProtocolType)
                {
                    case ProtocolTypes.FullRegistration:

                        // An event with extra arguments is rejected even when "accesstoken" is
                        // among them.
                        if (protocolEvent.ProtocolArgs.Count != 1)
                        {
                            return;
                        }

                        if (!protocolEvent.ProtocolArgs.TryGetValue("accesstoken", out string accessTokenValue))
                        {
                            return;
                        }

                        // Guid.TryParse accepts several layouts, such as with or without hyphens
                        // or braces; the unparsed string is what gets passed on.
                        if (!Guid.TryParse(accessTokenValue, out _))
                        {
                            return;
                        }

                        await this.ProcessProtocolFullRegistrationAsync(accessTokenValue);

                        break;
                    case ProtocolTypes.ShareFolder:

                        if (protocolEvent.ProtocolArgs.Count != 1)
                        {
                            return;
                        }

                        if (!protocolEvent.ProtocolArgs.TryGetValue("folderpath", out string folderPath))
                        {
                            return;
                        }

                        // The shared folder path is passed on without further checks here.
                        await this.ProcessProtocolShareFolderAsync(folderPath);

                        break;
                    case ProtocolTypes.OpenFolder:

                        if (protocolEvent.ProtocolArgs.Count != 1)
                        {
                            return;
                        }

                        if (!protocolEvent.ProtocolArgs.TryGetValue("projectUserToken", out string openFolderUserToken))
                        {
                            return;
                        }

                        // Same Guid check as for registration; the original string is used for the
                        // lookup.
                        if (!Guid.TryParse(openFolderUserToken, out _))
                        {
                            return;
                        }

                        this.ProcessProtocolOpenFolder(openFolderUserToken);

                        break;
                }

            }
            catch (Exception ex)
            {
                try
                {
                    _logger?.Log($"Error processing protocol. {ex.Message}{Environment.NewLine}{ex.StackTrace}");
                }
                catch
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Finds the first project whose token matches, ignoring case, and opens its folder. An
        /// unknown token does nothing, and so does an unregistered IFolderOpener service, because
        /// of the null-conditional call.
        /// </summary>
        private void ProcessProtocolOpenFolder(string projectUserToken)
        {
            try
            {
                ProjectModel project = ProjectData.FirstOrDefault(project => string.Equals(project.ProjectUserToken, projectUserToken, StringComparison.OrdinalIgnoreCase));

                if (project != null)
                {
                    this.ServiceProvider.GetService<IFolderOpener>()?.Open(project.ProjectFolder);
                }
            }
            catch
            {
                throw;
            }
        }

        private async Task ProcessProtocolShareFolderAsync(string folderPath)
        {
            try
            {
                // Both fields are set before the menu loads, so the share project menu starts with
                // this folder already stored.
                _shareProjectFolder = folderPath;

                _initialMenuToLoad = "Menu_ShareProject";

                await LoadMenuItemAsync("Menu_ShareProject");
            }
            catch
            {
                throw;
            }
        }

        #endregion

        #region Event processing
        /// <summary>
        /// Applies full check events. On each pass the queue is drained first, so events arriving
        /// during processing wait for the next pass. When a check has finished, the project's local
        /// total size drives the result. It can create a new item for a project not yet listed, or
        /// drop an idle empty item, or update the upload amount. After that, the item's full check
        /// flag is set and its styles refreshed on the main thread.
        /// </summary>
        private void ProcessFullCheckEvents()
        {
            try
            {
                while (_doProcess)
                {
                    List<FullCheckEventArgs> fullCheckEventCache = new List<FullCheckEventArgs>();
                    while (_fullCheckEventQueue.TryDequeue(out FullCheckEventArgs currEvent))
                    {
                        if (currEvent != null)
                        {
                            fullCheckEventCache.Add(currEvent);
                        }
                    }

                    foreach (FullCheckEventArgs currEvent in fullCheckEventCache)
                    {
                        if (currEvent != null)
                        {
                            UploadDownloadModel foundUpDown = UploadDownloadAvailable.FirstOrDefault(updown => updown.ProjectUserToken == currEvent.ProjectUserToken);

                            // All size logic runs only for finished checks. A start event for a
                            // project with no item changes nothing.
                            if (!currEvent.FullCheckRunning)
                            {
                                if (foundUpDown != null)
                                {
                                    if (foundUpDown.CriticalError)
                                    {
                                        // Skipping here also skips the status update below, so an
                                        // item with a critical error keeps its current full check
                                        // flag and styles.
                                        continue;
                                    }
                                }

                                long totalFileSize = this.ServiceProvider.GetService<IProjectStorageChangeLocal>().GetTotalSize(currEvent.ProjectUserToken);

                                if (foundUpDown == null)
                                {
                                    // A project with no item and no local bytes gets no item.
                                    if (totalFileSize == 0)
                                    {
                                        continue;
                                    }

                                    ProjectModel project = ProjectData.FirstOrDefault(item => item.ProjectUserToken == currEvent.ProjectUserToken);

                                    if (project == null)
                                    {
                                        continue;
                                    }

                                    // UploadAmount is set before the item is built from the
                                    // project, so the new item starts with the scanned size.
                                    project.UploadAmount = totalFileSize;

                                    // GetResult blocks this loop until the main thread has added
                                    // the item, so foundUpDown is not null for the status update
                                    // below.
                                    foundUpDown = MainThread.InvokeOnMainThreadAsync(() => this.AddUploadDownloadAvailable(project)).GetAwaiter().GetResult();
                                }
                                else if (foundUpDown.UploadData.TransferAmount == 0
                                   && foundUpDown.DownloadData.TransferAmount == 0
                                   && totalFileSize == 0
                                   && foundUpDown.DownloadData.Amount == 0)
                                {
                                    // An entry is dropped only when nothing is pending in either
                                    // direction and the scan found no bytes. The list is changed
                                    // on the UI thread.
                                    MainThread.InvokeOnMainThreadAsync(() => UploadDownloadAvailable.Remove(foundUpDown));

                                    // The removed item is not updated further. The removal is
                                    // posted and not awaited, so it may finish after the loop
                                    // moves on.
                                    continue;
                                }

                                // This is a reference comparison: the item owning the running
                                // transfer keeps its upload amount until the transfer ends.
                                if (foundUpDown != _runningTransfer)
                                {
                                    foundUpDown.SetUploadAmount(totalFileSize);
                                }
                            }

                            // Update change in full check status
                            if (foundUpDown != null)
                            {
                                // The flag is set on this loop's thread; the styles that depend on
                                // it are applied later on the main thread.
                                foundUpDown.SetFullCheckStatus(currEvent.FullCheckRunning);

                                MainThread.InvokeOnMainThreadAsync(() =>
                                {
                                    this.SetUploadDownloadItemStyles(foundUpDown);
                                });
                            }
                        }
                    }

                    // The loop waits ProcessingSleepSteps times, each for ProcessingSleepSteps
                    // milliseconds, checking _doProcess between waits. With the value 10 that is
                    // about 0.1 seconds per pass, and stopping takes at most about 10 ms.
                    for (int count = 0; count < ProcessingSleepSteps; count++)
                    {
                        Thread.Sleep(ProcessingSleepSteps);

                        if (!_doProcess)
                        {
                            break;
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Applies project user events to ProjectData. An active event adds an unknown user or
        /// updates a known one. An inactive event removes a known user, and an inactive event for
        /// an unknown user does nothing. Events for unknown projects are ignored. ProjectUsers is
        /// changed directly from this loop, not through MainThread.
        /// </summary>
        private void ProcessProjectUserEvents()
        {
            try
            {
                while (_doProcess)
                {
                    List<ProjectUserEventArgs> projectUserEventCache = new List<ProjectUserEventArgs>();
                    while (_projectUserEventQueue.TryDequeue(out ProjectUserEventArgs currEvent))
                    {
                        if (currEvent != null)
                        {
                            projectUserEventCache.Add(currEvent);
                        }
                    }

                    foreach (var currEvent in projectUserEventCache)
                    {
                        if (currEvent != null)
                        {
                            var foundProject = ProjectData.FirstOrDefault(item => item.ProjectUserToken == currEvent.ProjectUserToken);

                            if (foundProject != null)
                            {
                                var foundProjectUser = foundProject.ProjectUsers.FirstOrDefault(item => item.ExternalToken == currEvent.ExternalToken);

                                if (currEvent.IsActive && foundProjectUser == null)
                                {
                                    // An integer that is not a defined ShareTypes value drops the
                                    // event, so no user is added.
                                    if (!Enum.IsDefined(typeof(ShareTypes), currEvent.ShareType))
                                    {
                                        continue;
                                    }

                                    // Email is stored only when a user is added; the update branch
                                    // below leaves an existing user's Email unchanged.
                                    foundProject.ProjectUsers.Add(new ProjectUserModel(currEvent.ExternalToken,
                                        currEvent.Name,
                                        currEvent.Email,
                                        currEvent.DeviceName,
                                        (ShareTypes)currEvent.ShareType,
                                        currEvent.ShareDate));
                                }
                                else if (currEvent.IsActive && foundProjectUser != null)
                                {
                                    // An undefined share type also drops updates, leaving the
                                    // user's earlier values in place.
                                    if (!Enum.IsDefined(typeof(ShareTypes), currEvent.ShareType))
                                    {
                                        continue;
                                    }

                                    foundProjectUser.Name = currEvent.Name;
                                    foundProjectUser.DeviceName = currEvent.DeviceName;
                                    foundProjectUser.ShareType = (ShareTypes)currEvent.ShareType;
                                    // Only these three values get a description; any other defined
                                    // value keeps the previous description.
                                    switch (foundProjectUser.ShareType)
                                    {
                                        case ShareTypes.ReadOnly:
                                            foundProjectUser.ShareTypeDescription = "1-way";
                                            break;
                                        case ShareTypes.ReadWrite:
                                            foundProjectUser.ShareTypeDescription = "2-way";
                                            break;
                                        case ShareTypes.Blocked:
                                            foundProjectUser.ShareTypeDescription = "Blocked";
                                            break;
                                    }
                                }
                                else if (!currEvent.IsActive && foundProjectUser != null)
                                {
                                    // Users are matched by ExternalToken only, so an inactive
                                    // event removes at most the first matching entry.
                                    foundProject.ProjectUsers.Remove(foundProjectUser);
                                }

                                //Final cleanup - not required, but nice to have
                                foreach (var userToRemove in foundProject.ProjectUsers.FindAll(item => item.ProjectUserToken == item.ExternalToken))
                                {
                                    // Drops entries whose own ProjectUserToken equals their
                                    // ExternalToken. This runs after every event for a found
                                    // project, not only after removals.
                                    foundProject.ProjectUsers.Remove(userToRemove);
                                }
                            }
                        }
                    }

                    // Same stepped wait as in the full check loop.
                    for (int count = 0; count < ProcessingSleepSteps; count++)
                    {
                        Thread.Sleep(ProcessingSleepSteps);

                        if (!_doProcess)
                        {
                            break;
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Applies realtime account events. A "Logout" key while logged in starts a logout on the
        /// main thread; the alert shows only if the logout returned true. A "Subscription" key sets
        /// the subscription flag. The logout callback is posted and not awaited, so the loop goes
        /// on with the next event right away.
        /// </summary>
        private void ProcessRealtimeEvents()
        {
            try
            {
                while (_doProcess)
                {
                    List<RealtimeDataEventArgs> realtimeEventCache = new List<RealtimeDataEventArgs>();
                    while (_realtimeEventQueue.TryDequeue(out RealtimeDataEventArgs currEvent))
                    {
                        if (currEvent != null)
                        {
                            realtimeEventCache.Add(currEvent);
                        }
                    }

                    foreach (var currEvent in realtimeEventCache)
                    {
                        if (currEvent != null)
                        {
                            if (currEvent.RealtimeData.ContainsKey("Logout") && _userDetails.LoggedIn)
                            {
                                MainThread.InvokeOnMainThreadAsync(async () =>
                                {
                                    if (await this.PerformLogOutAsync())
                                    {
                                        // The delay in milliseconds equals ProcessingSleepSteps;
                                        // the alert follows the logout after this pause.
                                        await Task.Delay(ProcessingSleepSteps);

                                        await this.DisplayAlert(_uiLanguage.GetDisplayText("AutoLogout_Title"),
                                            _uiLanguage.GetDisplayText("AutoLogout_Message_RemovedUser"),
                                            "OK");
                                    }

                                    return;
                                });
                            }

                            if (currEvent.RealtimeData.ContainsKey("Subscription"))
                            {
                                // Only the exact, case-sensitive value "Active" counts; any other
                                // value, such as "active", clears the flag.
                                if (currEvent.RealtimeData["Subscription"].ToString() == "Active")
                                {
                                    _userDetails.Subscription = true;
                                }
                                else
                                {
                                    _userDetails.Subscription = false;
                                }
                            }
                        }
                    }

                    // Same stepped wait as in the full check loop.
                    for (int count = 0; count < ProcessingSleepSteps; count++)
                    {
                        Thread.Sleep(ProcessingSleepSteps);

                        if (!_doProcess)
                        {
                            break;
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Applies transfer status events to ProjectData. Only the last event per project in each
        /// pass is used. ERROR_CRITICAL sets the project's critical error flag and
        /// TRANSFER_ROLLBACK clears it. TRANSFER_COMPLETE resets the download item token. Other
        /// statuses change nothing.
        /// </summary>
        private void ProcessTransferEvents()
        {
            try
            {
                while (_doProcess)
                {
                    List<FileTransferStatusArgs> transferEventCache = new List<FileTransferStatusArgs>();
                    while (_transferEventQueue.TryDequeue(out FileTransferStatusArgs currEvent))
                    {
                        if (currEvent != null)
                        {
                            transferEventCache.Add(currEvent);
                        }
                    }

                    // GroupBy keeps queue order within each group, so LastOrDefault is the newest
                    // event. For example, ERROR_CRITICAL followed by TRANSFER_COMPLETE for one
                    // project in the same pass handles only the completion and leaves the error
                    // flag as it was. Nulls were filtered while draining, so the key selector
                    // never sees one.
                    foreach (FileTransferStatusArgs currEvent in transferEventCache
                        .GroupBy(e => e.ProjectUserToken)
                        .Select(e => e.LastOrDefault())
                        .ToList())
                    {
                        if (currEvent != null)
                        {
                            ProjectModel project = ProjectData.FirstOrDefault(project => project.ProjectUserToken == currEvent.ProjectUserToken);

                            if (project != null)
                            {
                                // Statuses are compared exactly and case-sensitively.
                                if (currEvent.TransferStatus == "ERROR_CRITICAL")
                                {
                                    project.LastTransferCriticalError = true;
                                }
                                else if (currEvent.TransferStatus == "TRANSFER_ROLLBACK")
                                {
                                    project.LastTransferCriticalError = false;
                                }
                                else if (currEvent.TransferStatus == "TRANSFER_COMPLETE")
                                {
                                    // The reset is started but not awaited; the token field below
                                    // is assigned straight away, whatever the reset's outcome.
                                    this.ServiceProvider.GetService<IProjectDownloadItemsRetrieveReset>().ResetTokenAsync(project);

                                    project.DownloadItemToken = "00000000-0000-0000-0000-000000000000";
                                }
                            }
                        }
                    }

                    // Same stepped wait as in the full check loop.
                    for (int count = 0; count < ProcessingSleepSteps; count++)
                    {
                        Thread.Sleep(ProcessingSleepSteps);

                        if (!_doProcess)
                        {
                            break;
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
        }
        #endregion
    }
}
