namespace LorraLix.Exceptions;

/// <summary>
/// The server refused the request because this version of the app is out of date.
/// </summary>
public class PelmerexOutOfDateException : Exception
{
    #region Constructors

    public PelmerexOutOfDateException() : base("PELMEREXOUTOFDATE")
    {
    }

    #endregion
}
