namespace EvleLia.Controls;

/// <summary>
/// A button that opens a project's folder.
/// </summary>
public class ZPFolderButton : Button
{
#region Properties

    /// <summary>
    /// The bindable property behind <see cref="ProjectFolder"/>.
    /// </summary>
    public static readonly BindableProperty ProjectFolderProperty =
        BindableProperty.Create(nameof(ProjectFolder), typeof(string), typeof(ZPFolderButton));

    /// <summary>
    /// The full path of the folder this button opens.
    /// </summary>
    public string ProjectFolder
    {
        get => (string)GetValue(ProjectFolderProperty);
        set => SetValue(ProjectFolderProperty, value);
    }

#endregion
}
