namespace EvleLia.PlatformsInterfaces;

/// <summary>
/// Shows a system notification.
/// </summary>
public interface INotificationService
{
    void ShowNotification(string title, string message);
}
