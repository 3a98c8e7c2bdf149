namespace EvleLia.Controls;

/// <summary>
/// A button used as a radio button or checkbox. The page keeps <see cref="Checked"/> and the
/// style in step; buttons with the same <see cref="GroupName"/> form one group.
/// </summary>
public class ZPRadioButton : Button
{
#region Properties

    /// <summary>
    /// The bindable property behind <see cref="GroupName"/>.
    /// </summary>
    public static readonly BindableProperty GroupNameProperty =
        BindableProperty.Create(nameof(GroupName), typeof(string), typeof(ZPRadioButton));

    /// <summary>
    /// The group this button belongs to (a share row binds it to the row's unique ID).
    /// </summary>
    public string GroupName
    {
        get => (string)GetValue(GroupNameProperty);
        set => SetValue(GroupNameProperty, value);
    }

    /// <summary>
    /// Whether this button is the chosen one of its group.
    /// </summary>
    public bool Checked { get; set; }

#endregion
}
