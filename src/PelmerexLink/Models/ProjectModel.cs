/*
 * Holds a project folder known on this device as a bindable model. Name, folder, owner flag,
 * critical-error flag, e-mail setting and the two pending amounts raise change notifications
 * through SetProperty. The token, project type, download item token and user list are plain
 * properties that do not notify.
 */
using PelmerexLink.Helper;

namespace PelmerexLink.Models;

/// <summary>
/// A project folder known on this device, with its pending amounts and users.
/// </summary>
public class ProjectModel : ObservableModel
{
    #region Fields

    private string _displayName = string.Empty;
    private string _projectFolder = string.Empty;
    private bool _owner;
    private bool _lastTransferCriticalError;
    private bool _sendEmails;
    private long _uploadAmount;
    private long _downloadAmount;

    #endregion

    #region Properties

    /// <summary>
    /// This token is the key of the project in zp_Project and zp_ProjectUser. Its setter does not
    /// notify.
    /// </summary>
    public string ProjectUserToken { get; set; } = string.Empty;

    public string DisplayName { get => _displayName; set => SetProperty(ref _displayName, value); }

    public string ProjectFolder { get => _projectFolder; set => SetProperty(ref _projectFolder, value); }

    public bool Owner { get => _owner; set => SetProperty(ref _owner, value); }

    public bool LastTransferCriticalError { get => _lastTransferCriticalError; set => SetProperty(ref _lastTransferCriticalError, value); }

    public bool SendEmails { get => _sendEmails; set => SetProperty(ref _sendEmails, value); }

    public long UploadAmount { get => _uploadAmount; set => SetProperty(ref _uploadAmount, value); }

    public long DownloadAmount { get => _downloadAmount; set => SetProperty(ref _downloadAmount, value); }

    public ProjectTypes ProjectType { get; set; }

    /// <summary>
    /// This holds the last download item token fetched from the server. It is updated only after
    /// the items have been stored.
    /// </summary>
    public string DownloadItemToken { get; set; } = string.Empty;

    /// <summary>
    /// The list starts empty. Assigning a new list raises no notification.
    /// </summary>
    public List<ProjectUserModel> ProjectUsers { get; set; } = [];

    #endregion
}
