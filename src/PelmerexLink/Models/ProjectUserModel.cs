using PelmerexLink.Helper;

namespace PelmerexLink.Models;

/// <summary>
/// A user of a project with the access the owner gave them.
/// </summary>
public class ProjectUserModel : ObservableModel
{
    #region Fields

    private string _name;
    private string _deviceName;
    private ShareTypes _shareType;
    private string _shareTypeDescription;

    #endregion

    #region Constructors

    public ProjectUserModel(string externalToken, string name, string email, string deviceName, ShareTypes shareType, string shareDate)
    {
        ExternalToken = externalToken;
        _name = name;
        Email = email;
        _deviceName = deviceName;
        _shareType = shareType;
        ShareDate = shareDate;
        _shareTypeDescription = shareType switch
        {
            ShareTypes.ReadOnly => "1-way",
            ShareTypes.ReadWrite => "2-way",
            _ => "Blocked"
        };
    }

    #endregion

    #region Properties

    public string ExternalToken { get; }

    /// <summary>
    /// Set only on the entry of the device's own user, which the lists leave out.
    /// </summary>
    public string? ProjectUserToken { get; set; }

    public string Name { get => _name; set => SetProperty(ref _name, value); }

    public string Email { get; }

    public string DeviceName { get => _deviceName; set => SetProperty(ref _deviceName, value); }

    public ShareTypes ShareType { get => _shareType; set => SetProperty(ref _shareType, value); }

    public string ShareDate { get; }

    public string ShareTypeDescription { get => _shareTypeDescription; set => SetProperty(ref _shareTypeDescription, value); }

    #endregion
}
