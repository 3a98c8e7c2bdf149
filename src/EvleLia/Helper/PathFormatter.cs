namespace EvleLia.Helper;

/// <summary>
/// Brings folder paths to one form, so that stored and picked paths compare equal.
/// </summary>
public static class PathFormatter
{
    #region Methods

    public static string FormatPath(string? path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return string.Empty;
        }

        var fullPath = Path.GetFullPath(path);
        var trimmed = fullPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        return trimmed.Length == 0 ? fullPath : trimmed;
    }

    #endregion
}
