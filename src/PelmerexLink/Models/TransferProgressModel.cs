namespace PelmerexLink.Models;

/// <summary>
/// One progress bar: how far, out of how much, and what is being done.
/// </summary>
public class TransferProgressModel
{
    #region Constructors

    public TransferProgressModel(long maxValue, long currentValue, string description)
    {
        MaxValue = maxValue;
        CurrentValue = currentValue;
        Description = description;
    }

    #endregion

    #region Properties

    public long MaxValue { get; }

    public long CurrentValue { get; }

    public string Description { get; }

    #endregion
}
