using EvleLia.Controls;
using EvleLia.Models;
using EvleLia.PlatformsInterfaces;
using PelmerexLink.Language;
using PelmerexLink.Authentication;
using PelmerexLink.Projects;
using PelmerexLink.Transfers;
using PelmerexLink.Helper;
using PelmerexLink.Models;
using PelmerexLink.Product;
using PelmerexLink.User;
using LorraLix.Exceptions;

#if MACCATALYST
using EvleLia.Platforms.MacCatalyst;
#endif

namespace EvleLia
{
    public partial class MainPage : ContentPage
    {
        private async void OnTopLoginButtonClickedAsync(object sender, EventArgs e)
        {
            try
            {
                if (sender is not Button loginButton)
                {
                    return;
                }

                loginButton.IsEnabled = false;

                if (Resources.TryGetValue("ZPNavigationButtonRoundedUnselected", out var styleObj) && styleObj is Style buttonStyle)
                {
                    loginButton.Style = buttonStyle;
                }

                if (_userDetails!.LoggedIn)
                {
                    var confirm = await DisplayAlert(_uiLanguage.GetDisplayText("Main_Button_Logout"), _uiLanguage.GetDisplayText("Main_Logout_Confirm"), "Yes", "No");
                    if (!confirm)
                    {
                        loginButton.IsEnabled = true;
                        return;
                    }

                    if (!await PerformLogOutAsync())
                    {
                        loginButton.IsEnabled = true;
                        return;
                    }
                }
                else
                {
                    SetupLogIn();
                }

                loginButton.IsEnabled = true;
            }
            catch (Exception ex)
            {
                await DisplayAlert("TODO: ERROR OnTopLoginButtonClicked", ex.Message + System.Environment.NewLine + ex.StackTrace, "OK");
                ((Button)sender).IsEnabled = true;
            }
        }

        private async Task<bool> PerformLogOutAsync()
        {
            if (!await ServiceProvider.GetService<ILoginUser>()!.LogOutAsync())
            {
                return false;
            }

            _userDetails = await ServiceProvider.GetService<IRetrieveUser>()!.RetrieveUserDataAsync();

            foreach (var project in ProjectData)
            {
                project.Owner = false;
            }

            _shareProjectAlreadyLoaded = string.Empty;
            _shareProjectFolder = string.Empty;

            SetupTopBar();
            SetupSideBar();

            if (_selectedMenuObject != null && _selectedMenuObject.StyleId == nameof(Menu_ShareProject))
            {
                await LoadMenuItemAsync(_selectedMenuObject.StyleId);
            }

            return true;
        }

        private void SetupTransferProgress()
        {
            try
            {
                SetTransferProgressDisplay(DefaultProgressDisplay);
                _transferProgressThread = new Thread(ProcessTransferProgress);
                _transferProgressThread.Start();
            }
            catch
            {
                throw;
            }
        }

        private void DisposeTransferProgress()
        {
            try
            {
                _transferProgressThread?.Join();
            }
            catch
            {
                throw;
            }
        }

        private void ProcessTransferProgress()
        {
            try
            {
                var transferStatusGetter = ServiceProvider.GetService<ITransferStatusLocal>()!;
                while (_doProcess)
                {
                    var transferStatus = transferStatusGetter!.GetStatus();

                    if (transferStatus.ProjectUserToken == string.Empty)
                    {
                        if (_runningTransfer is { } runningTransfer)
                        {
                            var lastErrorCheck = ServiceProvider.GetService<IProjectCheckLastTransferCriticalLocal>()!.LastTransferCriticalData(runningTransfer.ProjectUserToken);
                            if (lastErrorCheck.IsCritical == true)
                            {
                                var projectDisplay = ProjectData.FirstOrDefault(item => item.ProjectUserToken == runningTransfer.ProjectUserToken);
                                if (projectDisplay != null)
                                {
                                    projectDisplay.LastTransferCriticalError = true;
                                }
                                runningTransfer.UploadData.SetCriticalErrorStatus(true);
                                runningTransfer.DownloadData.SetCriticalErrorStatus(true);
                                runningTransfer.CriticalError = true;
                                MainThread.InvokeOnMainThreadAsync(() => { SetAllUploadDownloadStyles(); });
                                MainThread.InvokeOnMainThreadAsync(() =>
                                {
                                    SetTransferProgressDisplay(DefaultProgressDisplay);
                                });
                            }
                            else
                            {
                                SendTransferCompleteNotification();
                                MainThread.InvokeOnMainThreadAsync(async () => await ResetRunningTransferDisplayAsync(transferStatusGetter));
                            }
                        }
                    }
                    else if (transferStatus.ProjectUserToken != string.Empty)
                    {
                        var startingTransfer = false;
                        if (_runningTransfer == null || _runningTransfer.ProjectUserToken != transferStatus.ProjectUserToken)
                        {
                            if (!_settingUpTransfer)
                            {
                                _settingUpTransfer = true;
                                SendTransferCompleteNotification();
                                MainThread.InvokeOnMainThreadAsync(async () =>
                                {
                                    await ResetRunningTransferDisplayAsync(transferStatusGetter);
                                    _runningTransfer = UploadDownloadAvailable.FirstOrDefault(item => item.ProjectUserToken == transferStatus.ProjectUserToken);
                                    (transferStatus.SyncType == TransferTypes.Upload ? _runningTransfer?.UploadData : _runningTransfer?.DownloadData)?.SetTransferAmount(transferStatus.TransferSize);
                                    _settingUpTransfer = false;
                                });

                                startingTransfer = true;
                            }
                        }

                        if (!startingTransfer && _runningTransfer is { } runningTransfer && runningTransfer.CriticalError != transferStatus.IsCriticalError)
                        {
                            runningTransfer.SetCriticalErrorStatus(transferStatus.IsCriticalError);
                            MainThread.InvokeOnMainThreadAsync(() => { SetAllUploadDownloadStyles(); });
                        }

                        MainThread.InvokeOnMainThreadAsync(() =>
                        {
                            SetTransferProgressDisplay(transferStatus);
                        });
                    }

                    for (var x = 0; x < ProcessingSleepSteps; x++)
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

        private void SendTransferCompleteNotification()
        {
            var runningTransfer = _runningTransfer;
            if (runningTransfer == null || runningTransfer.CriticalError)
            {
                return;
            }

            if (runningTransfer.UploadData.TransferAmount > 0)
            {
                var firstUpload = false;
                if (!_userDetails.FirstUploadComplete)
                {
                    var project = ProjectData.FirstOrDefault(item => item.ProjectUserToken == runningTransfer.ProjectUserToken);
                    if (project != null && project.Owner == true)
                    {
                        firstUpload = true;
                    }
                }

                if (firstUpload)
                {
                    ServiceProvider.GetService<INotificationService>()?.ShowNotification(
                        "Pelmerex",
                        "Congratulations on your first upload."
                    );

                    _userDetails.FirstUploadComplete = true;
                }
                else
                {
                    ServiceProvider.GetService<INotificationService>()?.ShowNotification(
                        "Pelmerex", 
                        $"Upload for {runningTransfer.DisplayName} completed."
                    );
                }
            }
            else
            {
                ServiceProvider.GetService<INotificationService>()?.ShowNotification(
                    "Pelmerex",
                    $"Download for {runningTransfer.DisplayName} completed."
                );
            }
        }

        private async Task ResetRunningTransferDisplayAsync(ITransferStatusLocal transferStatusGetter)
        {
            if (_runningTransfer == null || _runningTransfer.CriticalError)
            {
                return;
            }

            var storageFail = transferStatusGetter.GetErrorStatus() == "DOWN_STORAGE";
            var transferType = TransferTypes.Upload;
            if (_runningTransfer.DownloadData.TransferAmount != 0)
            {
                transferType = TransferTypes.Download;
            }

            if (storageFail)
            {
                if (_runningTransfer.UploadData.TransferAmount != 0)
                {
                    _runningTransfer.UploadData.SetAmount(_runningTransfer.UploadData.TransferAmount);
                }

                if (_runningTransfer.DownloadData.TransferAmount != 0)
                {
                    _runningTransfer.DownloadData.SetAmount(_runningTransfer.DownloadData.TransferAmount);
                }
            }

            SetTransferProgressDisplay(DefaultProgressDisplay);
            if (_runningTransfer.UploadData.TransferAmount != 0)
            {
                _runningTransfer.UploadData.SetTransferAmount(0);
            }
            if (_runningTransfer.DownloadData.TransferAmount != 0)
            {
                _runningTransfer.DownloadData.SetTransferAmount(0);
            }

            if (_runningTransfer.UploadData.Amount == 0 && _runningTransfer.DownloadData.Amount == 0)
            {
                UploadDownloadAvailable.Remove(_runningTransfer);
            }

            if (!storageFail && transferType == TransferTypes.Download && Directory.Exists(_runningTransfer.ProjectFolder))
            {
                ServiceProvider.GetService<IFolderOpener>()?.Open(_runningTransfer.ProjectFolder);
            }

            _runningTransfer = null;
            SetAllUploadDownloadStyles();

            if (storageFail)
            {
                if (transferType == TransferTypes.Upload)
                {
                    await DisplayAlert(_uiLanguage.GetDisplayText("Main_SyncUp_Title"), _uiLanguage.GetDisplayText("Main_SyncUp_LocalStorage"), "OK");
                }
                else
                {
                    await DisplayAlert(_uiLanguage.GetDisplayText("Main_SyncDown_Title"), _uiLanguage.GetDisplayText("Main_SyncDown_LocalStorage"), "OK");
                }
            }
        }

        private void SetTransferProgressDisplay(TransferStatusModel transferStatus)
        {
            ProgressProjectName.Text = transferStatus.ProjectName;

            if (transferStatus.ProjectUserToken == string.Empty || _runningTransfer == null)
            {
                ProgressProjectNameDash.IsVisible = false;
                ProgressProjectSize.Text = string.Empty;
            }
            else
            {
                ProgressProjectNameDash.IsVisible = true;
                if (transferStatus.SyncType == TransferTypes.Upload)
                {
                    ProgressProjectSize.Text = $"{_runningTransfer.UploadData.SizeDisplay}";
                }
                else
                {
                    ProgressProjectSize.Text = $"{_runningTransfer.DownloadData.SizeDisplay}";
                }
            }

            if (transferStatus.MainProgress.MaxValue > 0)
            {
                var completedPercent = (int)Math.Floor(((double)transferStatus.MainProgress.CurrentValue / (double)transferStatus.MainProgress.MaxValue) * 100);
                ProgressProjectMainCompleted.IsVisible = true;
                ProgressProjectMainCompleted.Text = $"{completedPercent}% Completed";
            }
            else
            {
                ProgressProjectMainCompleted.IsVisible = false;
            }

            ProgressProjectMainStatus.Text = $"Progress - {transferStatus.MainProgress.Description}";
            ProgressProjectTaskStatus.Text = transferStatus.TaskProgress.Description;

            if (transferStatus.MainProgress.MaxValue > 0)
            {
                ProgressProjectBarMain.ProgressTo((double)transferStatus.MainProgress.CurrentValue / (double)transferStatus.MainProgress.MaxValue, 10, Easing.Linear);
            }
            else
            {
                ProgressProjectBarMain.ProgressTo(0, 1, Easing.Linear);
            }

            if (transferStatus.TaskProgress.MaxValue > 0)
            {
                ProgressProjectBarTask.ProgressTo((double)transferStatus.TaskProgress.CurrentValue / (double)transferStatus.TaskProgress.MaxValue, 10, Easing.Linear);
            }
            else
            {
                ProgressProjectBarTask.ProgressTo(0, 1, Easing.Linear);
            }
        }

        #region match to Pelmerex.WinUI
        private async Task DownloadInstallerAsync(string versionToken, string installerFolder, string sourceType, string outputFileType)
        {
            var downloadBaseUrl = $"{_settings!.StatusWebserviceConnection.EndPoint.Replace("PelmerexStatus/PelmerexStatus.asmx", "")}Pelmerex%20Updates/{versionToken}";
            using var client = new HttpClient();
            var downloadUrl = $"{downloadBaseUrl}/{sourceType}/Pelmerex{outputFileType}";
            var response = await client.GetAsync(downloadUrl);
            response.EnsureSuccessStatusCode();
            await using var outputStream = new FileStream(Path.Combine(installerFolder, "Pelmerex" + outputFileType), FileMode.Create);
            await response.Content.CopyToAsync(outputStream);
        }

        private void ProcessInstaller(string installerFolder)
        {
            var escapedFolder = installerFolder.Replace("\\", "\\\\").Replace("\"", "\\\"");
            var command = $$"""
                    tell application "Finder"
                        set myFolder to quoted form of(POSIX path of "{{escapedFolder}}")
                    end tell

                    set command to "open " & myFolder & "/Pelmerex.pkg"

                    do shell script command
                """;

#if MACCATALYST
            var exec = new ExecuteAppleScript();
            exec.ExecuteCommand(command);
#endif
        }
        #endregion
        #region UploadsAndDownloads
        private void SetupUploadsAndDownloads()
        {
            try
            {
                ClearMenuContent();
                UploadsAndDownloads_Description.Text = _uiLanguage.GetDisplayText("UploadsAndDownloads_Description");

                Content_UploadsAndDownloads.IsVisible = true;
            }
            catch
            {
                throw;
            }
        }

        private UploadDownloadModel? AddUploadDownloadAvailable(ProjectModel data)
        {
            try
            {
                var newModel = UploadDownloadAvailable.FirstOrDefault(item => item.ProjectUserToken == data.ProjectUserToken);
                if (newModel == null)
                {
                    newModel = new UploadDownloadModel(data, null, null);
                    UploadDownloadAvailable.Add(newModel);
                }

                MainThread.InvokeOnMainThreadAsync(() =>
                {
                    SetUploadDownloadItemStyles(newModel);
                });

                return newModel;
            }
            catch
            {
                throw;
            }
        }

        private async void OnUpDownSummaryButtonClickedAsync(object sender, EventArgs e)
        {
            if (sender is not ZPProjectImageButton summaryButton)
            {
                return;
            }

            try
            {
                summaryButton.IsEnabled = false;
                var selectedProject = ProjectData.Where(project => project.ProjectUserToken == summaryButton.ProjectUserToken).FirstOrDefault();
                if (selectedProject != null)
                {
                    SetupUploadsAndDownloadsSummaryAsync(selectedProject);
                }
                summaryButton.IsEnabled = true;
            }
            catch (Exception ex)
            {
                await DisplayAlert("TODO: ERROR OnManageProjectButtonClicked", ex.Message + System.Environment.NewLine + ex.StackTrace, "OK");
            }

            summaryButton.IsEnabled = true;
        }

        private async void OnUploadButtonClickedAsync(object sender, EventArgs e)
        {
            try
            {
                if (sender is not ZPProjectButton uploadButton)
                {
                    return;
                }

                ToggleAllUploadDownloadButtons(false);
                var uploadProject = ProjectData.Where(project => project.ProjectUserToken == uploadButton.ProjectUserToken).FirstOrDefault();
                if (uploadProject == null)
                {
                    ToggleAllUploadDownloadButtons(true);
                    return;
                }

                if (!Directory.Exists(uploadProject.ProjectFolder))
                {
                    ToggleAllUploadDownloadButtons(true);
                    await DisplayAlert(_uiLanguage.GetDisplayText("Main_SyncUp_Title"),
                        string.Format(_uiLanguage.GetDisplayText("Main_SyncUp_NoFolder"), uploadProject.ProjectFolder), "OK");
                    return;
                }

                var storageModel = await ServiceProvider.GetService<IProjectStorageCheck>()!.CheckStorageAsync(uploadProject, ShareUsers.Count, _settings);
                if (!storageModel.Passed)
                {
                    if (storageModel.IsOwner)
                    {
                        if (!await DisplayAlert(_uiLanguage.GetDisplayText("Main_SyncUp_Title"), string.Format(_uiLanguage.GetDisplayText("SpaceRequired_Label_Main"), storageModel.StorageDeficit), "Purchase", "Cancel"))
                        {
                            ToggleAllUploadDownloadButtons(true);
                            return;
                        }

                        var authToken = await ServiceProvider.GetService<IAuthenticateAutoLogin>()!.AuthenticateAsync(_userDetails!, "mybilling", _settings);
                        if (authToken == "LOGINFAIL")
                        {
                            await DisplayAlert(_uiLanguage.GetDisplayText("ShareFolder_Share_Title"), _uiLanguage.GetDisplayText("ShareFolder_Purchase_LoginError"), "OK");
                            ToggleAllUploadDownloadButtons(true);
                            return;
                        }
                        if (!Guid.TryParse(authToken, out _))
                        {
                            await DisplayAlert(_uiLanguage.GetDisplayText("ShareFolder_Share_Title"), _uiLanguage.GetDisplayText("ShareFolder_Purchase_Error"), "OK");
                            ToggleAllUploadDownloadButtons(true);
                            return;
                        }

                        var uri = new Uri($"https://{_settings!.WebsiteAccountURL}/appsso?commandtoken={authToken}&logintoken={_userDetails!.LoginToken}&devicetoken={_settings!.DeviceToken}");
                        await Browser.Default.OpenAsync(uri, BrowserLaunchMode.SystemPreferred);
                    }
                    else
                    {
                        await DisplayAlert(_uiLanguage.GetDisplayText("Main_SyncUp_Title"), string.Format(_uiLanguage.GetDisplayText("SpaceRequired_Upload_NotOwner"), storageModel.StorageDeficit), "OK");
                    }

                    ToggleAllUploadDownloadButtons(true);
                    return;
                }

                var emailMessage = GetTransferMessage(uploadButton.ProjectUserToken);
                var result = await ServiceProvider.GetService<IValidateTransferRequest>()!.ValidateAsync(uploadProject.ProjectUserToken, TransferTypes.Upload, _settings, storageModel);
                if (result == ValidateTransferRequestResult.One_Success)
                {
                    await ServiceProvider.GetService<IScheduleTransferLocal>()!.CreateAsync(uploadProject.ProjectUserToken, TransferTypes.Upload, storageModel.StorageRequired, emailMessage, false);
                }
                else
                {
                    ProcessValidateTransferResultFails(result, _uiLanguage.GetDisplayText("Main_SyncUp_Title"));
                    ToggleAllUploadDownloadButtons(true);
                }
            }
            catch (PelmerexOutOfDateException)
            {
                try
                {
                    var updateCheckResult = await ServiceProvider.GetService<IUpdateChecker>()!.CheckForUpdateAsync(_settings);
                    await AskUserForUpdateAsync(_uiLanguage.GetDisplayText("Main_SyncUp_Title"), _uiLanguage.GetDisplayText("Main_SyncUp_ERROR_PELMEREXOUTOFDATE"), updateCheckResult.TargetUpdateToken);
                }
                catch (Exception ex)
                {
                    await DisplayAlert(_uiLanguage.GetDisplayText("Main_SyncUp_Title"), _uiLanguage.GetDisplayText(ex, ExceptionType.None, "Main_SyncUp"), "OK");
                }
                ToggleAllUploadDownloadButtons(true);
            }
            catch (Exception ex)
            {
                try
                {
                    _logger?.Log("Error OnUploadButtonClickedAsync. " + ex.Message);
                }
                catch
                {
                    // This is best effort only
                }

                await DisplayAlert(_uiLanguage.GetDisplayText("Main_SyncUp_Title"), _uiLanguage.GetDisplayText(ex, ExceptionType.None, "Main_SyncUp"), "OK");
                ToggleAllUploadDownloadButtons(true);
            }
        }

        private async void OnDownloadButtonClickedAsync(object sender, EventArgs e)
        {
            try
            {
                if (sender is not ZPProjectButton downloadButton)
                {
                    return;
                }

                ToggleAllUploadDownloadButtons(false);
                var downloadData = UploadDownloadAvailable.FirstOrDefault(item => item.ProjectUserToken == downloadButton.ProjectUserToken);
                if (downloadData == null)
                {
                    ToggleAllUploadDownloadButtons(true);
                    return;
                }

                if (!Directory.Exists(downloadData.ProjectFolder))
                {
                    ToggleAllUploadDownloadButtons(true);
                    await DisplayAlert(_uiLanguage.GetDisplayText("Main_SyncDown_Title"), 
                        string.Format(_uiLanguage.GetDisplayText("Main_SyncDown_NoFolder"), downloadData.ProjectFolder), "OK");
                    return;
                }

                var emailMessage = GetTransferMessage(downloadButton.ProjectUserToken);
                var result = await ServiceProvider.GetService<IValidateTransferRequest>()!.ValidateAsync(downloadButton.ProjectUserToken, TransferTypes.Download, _settings, new StorageModel(Guid.NewGuid(), true, 0, 0, false));
                if (result == ValidateTransferRequestResult.One_Success)
                {
                    await ServiceProvider.GetService<IScheduleTransferLocal>()!.CreateAsync(downloadButton.ProjectUserToken, TransferTypes.Download, downloadData.DownloadData.Amount, emailMessage, false);
                }
                else
                {
                    ProcessValidateTransferResultFails(result, _uiLanguage.GetDisplayText("Main_SyncDown_Title"));
                    ToggleAllUploadDownloadButtons(true);
                }
            }
            catch (PelmerexOutOfDateException)
            {
                try
                {
                    var updateCheckResult = await ServiceProvider.GetService<IUpdateChecker>()!.CheckForUpdateAsync(_settings);
                    await AskUserForUpdateAsync(_uiLanguage.GetDisplayText("Main_SyncDown_Title"), _uiLanguage.GetDisplayText("Main_SyncDown_ERROR_PELMEREXOUTOFDATE"), updateCheckResult.TargetUpdateToken);
                }
                catch (Exception ex)
                {
                    await DisplayAlert(_uiLanguage.GetDisplayText("Main_SyncDown_Title"), _uiLanguage.GetDisplayText(ex, ExceptionType.None, "Main_SyncDown"), "OK");
                }
                ToggleAllUploadDownloadButtons(true);
            }
            catch (Exception ex)
            {
                try
                {
                    _logger?.Log("Error OnDownloadButtonClickedAsync. " + ex.Message);
                }
                catch
                {
                    // This is best effort only
                }

                await DisplayAlert(_uiLanguage.GetDisplayText("Main_SyncDown_Title"), _uiLanguage.GetDisplayText(ex, ExceptionType.None, "Main_SyncDown"), "OK");
                ToggleAllUploadDownloadButtons(true);
            }
        }

        private async void ProcessValidateTransferResultFails(ValidateTransferRequestResult failResult, string title)
        {
            var message = "";
            switch (failResult)
            {
                case ValidateTransferRequestResult.One_Success:
                    break;
                case ValidateTransferRequestResult.FAIL_SQLError:
                    message = _uiLanguage.GetDisplayText("Main_Sync_SQLError");
                    break;
                case ValidateTransferRequestResult.FAIL_ExceedFileSize:
                    message = _uiLanguage.GetDisplayText("Main_SyncUp_FileSize");
                    break;
                case ValidateTransferRequestResult.FAIL_SyncUpDenied:
                    message = _uiLanguage.GetDisplayText("Main_SyncUp_Denied");
                    break;
                case ValidateTransferRequestResult.FAIL_SyncDownDenied:
                    message = _uiLanguage.GetDisplayText("Main_SyncDown_Denied");
                    break;
                case ValidateTransferRequestResult.FAIL_BackupInProgress:
                    message = _uiLanguage.GetDisplayText("Main_Sync_ReleaseInProgress");
                    break;
                case ValidateTransferRequestResult.FAIL_DownRequired:
                    message = _uiLanguage.GetDisplayText("Main_SyncDown_DownRequired");
                    break;
                case ValidateTransferRequestResult.FAIL_TeamLeaderVersion:
                    message = _uiLanguage.GetDisplayText("Main_Sync_TeamLeader");
                    break;
                case ValidateTransferRequestResult.FAIL_ProjectUnavailable:
                    message = _uiLanguage.GetDisplayText("Main_Sync_ProjectUnavailable");
                    break;
            }
            await DisplayAlert(title, message, "OK");
        }

        private string GetTransferMessage(string projectUserToken)
        {
            try
            {
                var message = string.Empty;
                var project = ProjectData.FirstOrDefault(item => item.ProjectUserToken == projectUserToken);
                if (project == null)
                {
                    return message;
                }

                if (!project.SendEmails)
                {
                    message = "#~#ZP_NOEMAILS#~#";
                }

                return message;
            }
            catch
            {
                throw;
            }
        }

        private void SetAllUploadDownloadStyles()
        {
            foreach (var item in UploadDownloadAvailable)
            {
                SetUploadDownloadItemStyles(item);
            }
        }
        #endregion
    }
}
