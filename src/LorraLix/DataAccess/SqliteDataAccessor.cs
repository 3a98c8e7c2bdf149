/*
 * Carries out data requests against a SQLite file. Each call opens its own unpooled connection and
 * disposes it before returning, so no connection outlives a call. Retrieve reads one query into a
 * single DataTable inside a DataSet. Execute runs a batch of commands in one transaction and
 * returns the total number of affected rows. An empty path in either call selects the database
 * file given to the constructor.
 */
using System.Data;
using Microsoft.Data.Sqlite;

namespace LorraLix.DataAccess;

/// <summary>
/// IDataAccessor on a SQLite database file. Execute runs all its requests in one transaction.
/// </summary>
public class SqliteDataAccessor : IDataAccessor
{
    #region Fields

    private readonly string _databasePath;

    #endregion

    #region Constructors

    public SqliteDataAccessor(string databasePath)
    {
        _databasePath = databasePath;
    }

    #endregion

    #region Interface methods

    public DataSet? Retrieve(DataRequest dataRequest, string databasePath)
    {
        // Every column is typed object, and SQL NULLs come through as DBNull.Value. The table
        // takes the request's TableName, and a query with no rows still gives a table with its
        // columns.
        using var connection = Open(databasePath);
        using var command = CreateCommand(connection, dataRequest);
        using var reader = command.ExecuteReader();
        var table = new DataTable(dataRequest.TableName);
        for (var i = 0; i < reader.FieldCount; i++)
        {
            table.Columns.Add(reader.GetName(i), typeof(object));
        }

        while (reader.Read())
        {
            var values = new object[reader.FieldCount];
            reader.GetValues(values);
            table.Rows.Add(values);
        }

        var dataSet = new DataSet();
        dataSet.Tables.Add(table);
        return dataSet;
    }

    public int Execute(IEnumerable<DataRequest> dataRequests, string databasePath)
    {
        using var connection = Open(databasePath);
        // If any command throws, the transaction is disposed without Commit and rolled back, so
        // none of the batch's changes are kept.
        using var transaction = connection.BeginTransaction();
        var affected = 0;
        foreach (var dataRequest in dataRequests)
        {
            using var command = CreateCommand(connection, dataRequest);
            command.Transaction = transaction;
            affected += command.ExecuteNonQuery();
        }

        transaction.Commit();
        return affected;
    }

    #endregion

    #region Methods

    private SqliteConnection Open(string databasePath)
    {
        // ReadWrite mode opens an existing file but does not create one. With pooling off, the
        // file is released as soon as the connection is disposed.
        var connection = new SqliteConnection(new SqliteConnectionStringBuilder
        {
            DataSource = databasePath == string.Empty ? _databasePath : databasePath,
            Mode = SqliteOpenMode.ReadWrite,
            Pooling = false
        }.ToString());
        connection.Open();
        return connection;
    }

    private static SqliteCommand CreateCommand(SqliteConnection connection, DataRequest dataRequest)
    {
        var command = connection.CreateCommand();
        command.CommandText = dataRequest.CommandText;
        foreach (var parameter in dataRequest.Parameters)
        {
            // A null parameter value is sent as DBNull.Value, so it is stored as SQL NULL.
            command.Parameters.AddWithValue(parameter.Key, parameter.Value ?? DBNull.Value);
        }

        return command;
    }

    #endregion
}
