namespace EvleLia.Models;

/// <summary>
/// A row of the items summary: one file or folder waiting to be uploaded or downloaded.
/// </summary>
public class TransferItemModel
{
    #region Constructors

    public TransferItemModel(string itemType, string relativePath, string? fullPathTooltip, string status, string sizeText, string modifiedText)
    {
        ItemType = itemType;
        RelativePath = relativePath;
        FullPathTooltip = fullPathTooltip;
        Status = status;
        SizeText = sizeText;
        ModifiedText = modifiedText;
    }

    #endregion

    #region Properties

    public string ItemType { get; }

    public string RelativePath { get; }

    public string? FullPathTooltip { get; }

    public string Status { get; }

    public string SizeText { get; }

    public string ModifiedText { get; }

    #endregion
}
