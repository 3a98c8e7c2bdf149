namespace PelmerexLink.Language;

/// <summary>
/// The display texts of the user interface.
/// </summary>
public interface IUILanguage
{
    #region Methods

    string GetDisplayText(string key);

    string GetDisplayText(Exception ex, ExceptionType exceptionType, string keyPrefix);

    #endregion
}
