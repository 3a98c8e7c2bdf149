/*
 * Holds one row of a project's activity list as six fixed strings, set once in the constructor and
 * never changed. The transfer date is kept as already formatted text.
 */
namespace EvleLia.Models;

/// <summary>
/// A row of a project's activity tab.
/// </summary>
public class ProjectUserUsageModel
{
    #region Constructors

    public ProjectUserUsageModel(string name, string email, string deviceName, string details, string transferTypeStatus, string transferDate)
    {
        Name = name;
        Email = email;
        DeviceName = deviceName;
        Details = details;
        TransferTypeStatus = transferTypeStatus;
        TransferDate = transferDate;
    }

    #endregion

    #region Properties

    public string Name { get; }

    public string Email { get; }

    public string DeviceName { get; }

    public string Details { get; }

    public string TransferTypeStatus { get; }

    public string TransferDate { get; }

    #endregion
}
