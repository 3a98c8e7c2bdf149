namespace EvleLia.Controls;

/// <summary>
/// A button that acts on one project, named by its project user token.
/// </summary>
public class ZPProjectButton : Button
{
#region Properties

    /// <summary>
    /// The bindable property behind <see cref="ProjectUserToken"/>.
    /// </summary>
    public static readonly BindableProperty ProjectUserTokenProperty =
        BindableProperty.Create(nameof(ProjectUserToken), typeof(string), typeof(ZPProjectButton));

    /// <summary>
    /// The project user token of the project this button acts on.
    /// </summary>
    public string ProjectUserToken
    {
        get => (string)GetValue(ProjectUserTokenProperty);
        set => SetValue(ProjectUserTokenProperty, value);
    }

#endregion
}
