/*
 * Wraps a ProjectModel as a row of the uploads-and-downloads list. The constructor copies the
 * project's token, name, folder and critical flag, and builds one TransferDirectionModel per
 * direction from its pending amounts and an optional button style. Later changes go through the
 * Set methods, not through the project. The critical flag is pushed down to both direction models,
 * so the row and its buttons stay in step.
 */
using PelmerexLink.Models;

namespace EvleLia.Models;

/// <summary>
/// A row of the uploads-and-downloads list: a project with pending changes.
/// </summary>
public class UploadDownloadModel : ObservableModel
{
    #region Fields

    private bool _criticalError;
    private bool _fullCheckRunning;

    #endregion

    #region Constructors

    /// <summary>
    /// The values are copied, so later changes to the ProjectModel do not reach this row. Either
    /// style may be null.
    /// </summary>
    public UploadDownloadModel(ProjectModel project, Style? uploadButtonStyle, Style? downloadButtonStyle)
    {
        ProjectUserToken = project.ProjectUserToken;
        DisplayName = project.DisplayName;
        ProjectFolder = project.ProjectFolder;
        _criticalError = project.LastTransferCriticalError;
        UploadData = new TransferDirectionModel(project.UploadAmount, uploadButtonStyle);
        DownloadData = new TransferDirectionModel(project.DownloadAmount, downloadButtonStyle);
    }

    #endregion

    #region Properties

    public string ProjectUserToken { get; }

    public string DisplayName { get; }

    public string ProjectFolder { get; }

    /// <summary>
    /// Setting this through SetProperty updates only the row. Use SetCriticalErrorStatus to update
    /// the two direction models as well.
    /// </summary>
    public bool CriticalError { get => _criticalError; set => SetProperty(ref _criticalError, value); }

    /// <summary>
    /// The property has no setter. It changes only through SetFullCheckStatus.
    /// </summary>
    public bool FullCheckRunning => _fullCheckRunning;

    public TransferDirectionModel UploadData { get; }

    public TransferDirectionModel DownloadData { get; }

    #endregion

    #region Methods

    public void SetUploadAmount(long amount) => UploadData.SetAmount(amount);

    public void SetDownloadAmount(long amount) => DownloadData.SetAmount(amount);

    /// <summary>
    /// The row flag and both direction models are set together, so the row and its buttons never
    /// show different error states.
    /// </summary>
    public void SetCriticalErrorStatus(bool criticalError)
    {
        CriticalError = criticalError;
        UploadData.SetCriticalErrorStatus(criticalError);
        DownloadData.SetCriticalErrorStatus(criticalError);
    }

    /// <summary>
    /// The property name is passed explicitly because this call is not made from inside the
    /// property.
    /// </summary>
    public void SetFullCheckStatus(bool fullCheckRunning) => SetProperty(ref _fullCheckRunning, fullCheckRunning, nameof(FullCheckRunning));

    #endregion
}
