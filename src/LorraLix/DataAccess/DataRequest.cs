namespace LorraLix.DataAccess;

/// <summary>
/// One SQL command with its $name parameters; the table name names the result table of a
/// retrieve.
/// </summary>
public class DataRequest
{
    #region Constructors

    public DataRequest(string commandText, List<DataParameter>? parameters, string? tableName)
    {
        CommandText = commandText;
        Parameters = parameters ?? [];
        TableName = tableName ?? "Table";
    }

    #endregion

    #region Properties

    public string CommandText { get; }

    public List<DataParameter> Parameters { get; }

    public string TableName { get; }

    #endregion
}
