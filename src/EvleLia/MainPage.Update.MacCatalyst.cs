/*
 * Asks the user whether to update and, on Yes, swaps the normal screen for an update-preparation
 * panel, downloads a Mac ".pkg" installer into an "Update" folder under the temp path, hands it on
 * for processing, then stops internal processes and quits the app. Any failure along that path
 * lands in one handler that logs it, restores the normal screen and shows a localized error.
 */
using PelmerexLink.Language;

namespace EvleLia
{
    public partial class MainPage : ContentPage
    {
        private async Task AskUserForUpdateAsync(string title, string message, string versionToken)
        {
            try
            {
                bool answer = await DisplayAlert(title, message, "Yes", "No");
                // On No nothing changes and the current screen stays as it is.
                if (answer)
                {
                    HeaderContent.IsVisible = false;
                    LogInOut.IsVisible = false;
                    MainMenuList.IsVisible = false;
                    ProgressBarContent.IsVisible = false;
                    ProgressBarSeparator.IsVisible = false;
                    ClearMenuContent();
                    Content_PrepareUpdate.IsVisible = true;

                    string downloadFolder = Path.Combine(_settings.TempFolderPath, "Update");
                    // CreateDirectory does nothing if the folder already exists, so a repeated
                    // update attempt reuses it.
                    Directory.CreateDirectory(downloadFolder);

                    await DownloadInstallerAsync(versionToken, downloadFolder, "Mac", ".pkg");
                    ProcessInstaller(downloadFolder);

                    // Quitting comes only after processing returns, so an exception in the
                    // download or processing skips the quit.
                    StopInternalProcesses();
                    Application.Current?.Quit();
                }
            }
            catch (Exception ex)
            {
                // A failing logger is swallowed so the screen is still restored.
                try { _logger?.Log("Error AskUserForUpdate. " + ex.Message); } catch { }

                // The normal screen comes back and the user is told why the update did not go on.
                HeaderContent.IsVisible = true;
                LogInOut.IsVisible = true;
                MainMenuList.IsVisible = true;
                ProgressBarContent.IsVisible = true;
                ProgressBarSeparator.IsVisible = true;
                Content_PrepareUpdate.IsVisible = false;
                // With no selected menu, the uploads-and-downloads view is reloaded.
                await LoadMenuItemAsync(_selectedMenuObject?.StyleId ?? "Menu_UploadsAndDownloads");
                await DisplayAlert(title, _uiLanguage.GetDisplayText(ex, ExceptionType.HTTP, "AboutUs_Update"), "OK");
            }
        }
    }
}
