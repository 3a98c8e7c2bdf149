namespace EvleLia.Controls;

/// <summary>
/// The button that opens a project's upload and download summary, named by its project user
/// token. It is a Button, so it can show the project's name as its text.
/// </summary>
public class ZPProjectImageButton : Button
{
#region Properties

    /// <summary>
    /// The bindable property behind <see cref="ProjectUserToken"/>.
    /// </summary>
    public static readonly BindableProperty ProjectUserTokenProperty =
        BindableProperty.Create(nameof(ProjectUserToken), typeof(string), typeof(ZPProjectImageButton));

    /// <summary>
    /// The project user token of the project this button opens.
    /// </summary>
    public string ProjectUserToken
    {
        get => (string)GetValue(ProjectUserTokenProperty);
        set => SetValue(ProjectUserTokenProperty, value);
    }

#endregion
}
