namespace PelmerexLink.Helper;

/// <summary>
/// The direction of a transfer.
/// </summary>
public enum TransferTypes
{
    Upload = 1,
    Download = 2,
    UPLOAD = Upload
}
