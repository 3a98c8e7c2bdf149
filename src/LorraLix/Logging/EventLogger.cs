/*
 * Writes Info-level log lines to a file through NLog's process-wide configuration. Each distinct
 * path gets one file target and one rule, both named by the path, and a logger of that same name.
 * As a result, several EventLogger instances with one path share a single target, and each logger
 * writes only to its own file.
 */
using NLog;
using NLog.Config;
using NLog.Targets;

namespace LorraLix.Logging;

/// <summary>
/// Writes log lines through NLog into Documents/Pelmerex/Logs, or into the file given.
/// </summary>
public class EventLogger : ILogger
{
    #region Fields

    private static readonly object ConfigLock = new();

    private readonly Logger _logger;

    #endregion

    #region Constructors

    public EventLogger(string logFilePath)
    {
        // An empty path selects pelmerex.log under Documents/Pelmerex/Logs.
        if (logFilePath == string.Empty)
        {
            logFilePath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                "Pelmerex", "Logs", "pelmerex.log");
        }

        // LogManager.Configuration is shared by the whole process. The lock keeps two constructors
        // from both adding a target for the same path or overwriting each other's changes.
        lock (ConfigLock)
        {
            var configuration = LogManager.Configuration ?? new LoggingConfiguration();
            if (configuration.FindTargetByName(logFilePath) == null)
            {
                var target = new FileTarget(logFilePath) { FileName = logFilePath };
                // The rule's logger-name pattern is the path itself, so only the logger fetched
                // below writes to this target. Debug and Trace lines are dropped.
                configuration.AddRule(LogLevel.Info, LogLevel.Fatal, target, logFilePath);
                LogManager.Configuration = configuration;
            }
        }

        _logger = LogManager.GetLogger(logFilePath);
    }

    #endregion

    #region Interface methods

    public void Log(string message)
    {
        _logger.Info(message);
    }

    #endregion
}
