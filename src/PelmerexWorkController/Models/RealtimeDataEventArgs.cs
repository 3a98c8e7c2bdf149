namespace PelmerexWorkController.Models;

/// <summary>
/// Account news from the server, such as "Logout" or "Subscription" = "Active".
/// </summary>
public class RealtimeDataEventArgs : EventArgs
{
    #region Properties

    public Dictionary<string, string> RealtimeData { get; set; } = [];

    #endregion
}
