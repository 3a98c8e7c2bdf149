/*
 * Prepares the app's local files and its first window. The constructor makes sure the
 * Documents/Pelmerex folder tree exists and copies bundled package files into it. CreateWindow
 * then loads saved settings through the dependency-injection container and picks the first shell
 * route. A stored version token that differs from UpdatePage.AppVersionToken goes to the update
 * page first. Otherwise an empty EULA value goes to the EULA page, and only then does the main
 * page open.
 */
using Microsoft.Extensions.DependencyInjection;
using LorraLix.Data;
using Path = System.IO.Path;


namespace EvleLia;

public partial class App : Application
{
    #region Constructors

    public App()
    {
        InitializeComponent();

        LocalSettings.SetLocalData();
    }

    #endregion

    #region Properties

    /// <summary>
    /// Resolved from the running platform application on each access; the null-forgiving operator
    /// assumes IPlatformApplication.Current is already set.
    /// </summary>
    IServiceProvider ServiceProvider => IPlatformApplication.Current!.Services;

    #endregion

    #region Methods
    
    protected override Window CreateWindow(IActivationState? activationState)
    {
        var settingsLoader =
            ServiceProvider.GetService<ISettingsLoader>()!;
        var settings = settingsLoader.LoadSettings();

        // Used for both the minimum and maximum sizes below, which keeps the window fixed at 1333
        // by 978.
        const int height = 978;
        const int width = 1333;

        var appShell = new AppShell();

        if (settings.VersionToken != UpdatePage.AppVersionToken)
            appShell.GoToAsync("//UpdatePage");
        else if (settings.EULA == string.Empty)
            appShell.GoToAsync("//EULAPage");
        else
            appShell.GoToAsync("//MainPage");

        var window = new Window(appShell)
        {
            Height = height,
            Width = width,
            MinimumHeight = height,
            MinimumWidth = width,
            MaximumHeight = height,
            MaximumWidth = width
        };
        
        return window;
    }
    
    #endregion

    private class LocalSettings
    {
        #region Methods

        /// <summary>
        /// Creates the folders under Documents/Pelmerex and copies each bundled file only when it is
        /// missing, so existing user copies are never overwritten.
        /// </summary>
        public static void SetLocalData()
        {
            var pelmerexDBResourceFileName = "PelmerexData.db";


            var myDocumentsFolderPath = Environment
                .GetFolderPath(System.Environment.SpecialFolder.MyDocuments);

            var resourcesPath = Path.Combine(
                myDocumentsFolderPath,
                "Pelmerex", "Resources");
            
            var pelmerexTempFolderPath = Path.Combine(
                myDocumentsFolderPath,
                "Pelmerex",
               "PelmerexTemp");
            
            var pelmerexDBFolderPath = Path.Combine(
                myDocumentsFolderPath,
                "Pelmerex",
                "PelmerexDB");

            
            var pelmerexDBFilePath = Path.Combine(
                pelmerexDBFolderPath, 
                pelmerexDBResourceFileName);
            
            // Must exist before the two resource files below are copied into it, because opening a
            // file for writing in a missing folder throws.
            Directory.CreateDirectory(resourcesPath);
            
            var excludeFilePath = Path.Combine(resourcesPath,
                "Exclude_Unity.txt");
            
            if (!File.Exists(excludeFilePath))
            {
                CopyPackageFile("Exclude_Unity.txt", excludeFilePath);
            }

            var eulaHtmlPath = Path.Combine(resourcesPath,
                "eula.html");
            
            if (!File.Exists(eulaHtmlPath))
            {
                CopyPackageFile("eula.html", eulaHtmlPath);
            }

            Directory.CreateDirectory(pelmerexTempFolderPath);
            
            // Created before the database copy for the same reason: File.OpenWrite cannot create
            // missing folders.
            Directory.CreateDirectory(pelmerexDBFolderPath);
            
            if (!File.Exists(pelmerexDBFilePath))
            {
                CopyPackageFile(pelmerexDBResourceFileName, pelmerexDBFilePath);
            }
        }
        
        public static void CopyPackageFile(string resourceFileName, string deviceFile)
        {
            using var output = File.OpenWrite(deviceFile);
            // Runs the asynchronous package open on the thread pool and blocks until its stream is
            // returned, because this method is synchronous.
            using var stream = Task.Run(async () => await FileSystem.OpenAppPackageFileAsync(resourceFileName)).ConfigureAwait(false).GetAwaiter().GetResult();
            using var writer = new BinaryWriter(output);
            using var reader = new BinaryReader(stream);
            
            var bytesToRead = 1024;
            byte[] content;
            
            // ReadBytes returns up to 1024 bytes, and an empty array at end of stream, which ends
            // the loop; a 2500-byte asset is copied as 1024, 1024 and then 452 bytes.
            while ((content = reader.ReadBytes(bytesToRead)).Length > 0)
            {
                writer.Write(content);
            }
        }
        #endregion
    }
}
