namespace EvleLia.PlatformsInterfaces;

/// <summary>
/// Shows a system notification.
/// </summary>
public interface INotificationService
{
    #region Methods

    void ShowNotification(string title, string message);

    #endregion
}
