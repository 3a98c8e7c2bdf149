namespace PelmerexLink.Language;

/// <summary>
/// Where an exception came from, for choosing its display text.
/// </summary>
public enum ExceptionType
{
    None,
    HTTP,
    PROGRAM
}
