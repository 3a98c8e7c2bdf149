namespace LorraLix.Logging;

/// <summary>
/// Writes one line to the application log.
/// </summary>
public interface ILogger
{
    #region Methods

    void Log(string message);

    #endregion
}
