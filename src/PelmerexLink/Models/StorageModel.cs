namespace PelmerexLink.Models;

/// <summary>
/// The result of a storage check: whether the account has room for the bytes a transfer needs.
/// </summary>
public class StorageModel
{
    #region Constructors

    public StorageModel(Guid checkToken, bool passed, long storageRequired, long storageDeficit, bool isOwner)
    {
        CheckToken = checkToken;
        Passed = passed;
        StorageRequired = storageRequired;
        StorageDeficit = storageDeficit;
        IsOwner = isOwner;
    }

    #endregion

    #region Properties

    public Guid CheckToken { get; }

    public bool Passed { get; }

    public long StorageRequired { get; }

    public long StorageDeficit { get; }

    public bool IsOwner { get; }

    #endregion
}
