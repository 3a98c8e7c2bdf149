namespace PelmerexLink.Models;

/// <summary>
/// The logged-in user, or a guest when LoggedIn is false.
/// </summary>
public class UserModel
{
    #region Properties

    public bool LoggedIn { get; set; }

    public string LoginToken { get; set; } = string.Empty;

    public string DisplayName { get; set; } = "Guest User";

    /// <summary>
    /// The user may buy storage and subscriptions for the account.
    /// </summary>
    public bool Owner { get; set; }

    public bool Subscription { get; set; }

    public bool FirstUploadComplete { get; set; }

    /// <summary>
    /// The project user tokens of the projects this user owns.
    /// </summary>
    public List<string> OwnedProjects { get; set; } = [];

    #endregion
}
