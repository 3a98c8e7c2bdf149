namespace EvleLia.Models;

/// <summary>
/// A pelmerex:// link opened in the app, with its query values.
/// </summary>
public class ProtocolEventArgs : EventArgs
{
    #region Constructors

    public ProtocolEventArgs(ProtocolTypes protocolType, Dictionary<string, string> protocolArgs)
    {
        ProtocolType = protocolType;
        ProtocolArgs = protocolArgs;
    }

    #endregion

    #region Properties

    public ProtocolTypes ProtocolType { get; }

    public Dictionary<string, string> ProtocolArgs { get; }

    #endregion
}
