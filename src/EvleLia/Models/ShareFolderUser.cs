using PelmerexLink.Models;

namespace EvleLia.Models;

/// <summary>
/// A row of the share page: a user's e-mail; NewUser rows are typed in, the others come from the
/// project.
/// </summary>
public class ShareFolderUser : ObservableModel
{
    #region Fields

    private string _email;
    private bool _canDelete;

    #endregion

    #region Constructors

    public ShareFolderUser(string uniqueID, string email, bool newUser, bool canDelete)
    {
        UniqueID = uniqueID;
        _email = email;
        NewUser = newUser;
        _canDelete = canDelete;
    }

    #endregion

    #region Properties

    public string UniqueID { get; }

    public string Email { get => _email; set => SetProperty(ref _email, value ?? string.Empty); }

    public bool NewUser { get; }

    public bool CanDelete { get => _canDelete; set => SetProperty(ref _canDelete, value); }

    #endregion
}
