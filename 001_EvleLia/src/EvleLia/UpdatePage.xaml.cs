namespace EvleLia;

/// <summary>
/// Page UpdatePage: shown when the stored version token differs from this app's.
/// </summary>
public partial class UpdatePage : ContentPage
{
#region Constructor

    /// <summary>
    /// Builds the page.
    /// </summary>
    public UpdatePage()
    {
        InitializeComponent();
    }

#endregion
}
