namespace LorraLix.DataAccess;

/// <summary>
/// A named SQL parameter, such as $deviceToken.
/// </summary>
public class DataParameter
{
    #region Properties

    public string Key { get; set; } = string.Empty;

    public object? Value { get; set; }

    #endregion
}
