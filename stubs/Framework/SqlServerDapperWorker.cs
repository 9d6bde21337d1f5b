// Replaces the maker's framework (GallaTor.Data.SqlServer): the only part that talks to SQL Server.
// What touches the server stays in the virtual methods, so that a stand-in can take their place.
using Dapper;
using GallaTor.Data.Inspection;
using Microsoft.Data.SqlClient;
using System;
using System.Data;

namespace GallaTor.Data.SqlServer;

public class SqlServerDapperWorker
{
  public SqlServerDapperWorker(DBStore dbStore)
  {
    DBStore = dbStore;
  }

  protected DBStore DBStore { get; }

  // Seconds; the upgrader sets its own.
  public int CommandTimeout { get; set; } = 30;

  public virtual void Execute(string database, string sql)
  {
    using var connection = new SqlConnection(DBStore[database]);
    connection.Execute(sql, commandTimeout: CommandTimeout);
  }

  public virtual int ReadVersion(string database)
  {
    using var connection = new SqlConnection(DBStore[database]);
    return connection.ExecuteScalar<int?>(DatabaseVersionSql.Read, commandTimeout: CommandTimeout) ?? 0;
  }

  public virtual void WriteVersion(string database, int version)
  {
    using var connection = new SqlConnection(DBStore[database]);
    connection.Execute(DatabaseVersionSql.Write, new { version }, commandTimeout: CommandTimeout);
  }

  public void BulkCopy(string database, SqlServerQueryBulkCopyParams copyParams)
  {
    long total = CountRows(copyParams.SourceDBId, copyParams.SourceSqlCountCommand);
    using IDataReader reader = OpenReader(copyParams.SourceDBId, copyParams.SourceSqlReaderCommand);
    WriteRows(database, reader, copyParams,
              copied => Console.WriteLine($"{copyParams.DestinationTableName}: {copied} of {total} rows copied"));
  }

  protected virtual long CountRows(string database, string sql)
  {
    using var connection = new SqlConnection(DBStore[database]);
    return connection.ExecuteScalar<long>(sql, commandTimeout: CommandTimeout);
  }

  protected virtual IDataReader OpenReader(string database, string sql)
  {
    var connection = new SqlConnection(DBStore[database]);
    connection.Open();
    return connection.ExecuteReader(new CommandDefinition(sql, commandTimeout: CommandTimeout), CommandBehavior.CloseConnection);
  }

  // Writes the reader's rows into the destination table, calling rowsCopied every NotifyAfter rows.
  protected virtual void WriteRows(string database, IDataReader reader, SqlServerQueryBulkCopyParams copyParams,
                                   Action<long> rowsCopied)
  {
    using var bulkCopy = new SqlBulkCopy(DBStore[database], copyParams.Options)
    {
      DestinationTableName = copyParams.DestinationTableName,
      BatchSize = copyParams.BatchSize,
      NotifyAfter = copyParams.NotifyAfter,
      BulkCopyTimeout = copyParams.TimeOut
    };
    bulkCopy.SqlRowsCopied += (sender, e) => rowsCopied(e.RowsCopied);
    bulkCopy.WriteToServer(reader);
  }
}
