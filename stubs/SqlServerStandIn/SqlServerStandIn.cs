// A plain stand-in for SQL Server, which can't run on these machines. It takes the place of SqlServerDapperWorker
// and overrides only what touches the server: each statement is parsed as T-SQL and kept in order, each database's
// version is kept, and a bulk copy runs its count and reader queries on a SQLite database holding EdeOld's legacy
// tables (attached as belterex) and keeps the rows read under the destination table.
using Dapper;
using GallaTor.Data;
using GallaTor.Data.SqlServer;
using Microsoft.Data.Sqlite;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace Stubs;

public class SqlServerStandIn : SqlServerDapperWorker
{
  private readonly SqliteConnection edeOld;
  private readonly TSql170Parser parser = new TSql170Parser(true);

  public SqlServerStandIn(DBStore dbStore, SqliteConnection edeOld)
    : base(dbStore)
  {
    this.edeOld = edeOld;
  }

  public Dictionary<string, List<string>> Statements { get; } = new Dictionary<string, List<string>>();

  public Dictionary<string, int> Versions { get; } = new Dictionary<string, int>();

  public Dictionary<string, List<Dictionary<string, object>>> Rows { get; } =
    new Dictionary<string, List<Dictionary<string, object>>>();

  public override void Execute(string database, string sql)
  {
    parser.Parse(new StringReader(sql), out IList<ParseError> errors);
    if (errors.Count > 0)
    {
      throw new InvalidOperationException($"Line {errors[0].Line}: {errors[0].Message}{Environment.NewLine}{sql}");
    }
    ListOf(Statements, database).Add(sql);
  }

  public override int ReadVersion(string database)
  {
    return Versions.GetValueOrDefault(database);
  }

  public override void WriteVersion(string database, int version)
  {
    Versions[database] = version;
  }

  protected override long CountRows(string database, string sql)
  {
    return edeOld.ExecuteScalar<long>(sql);
  }

  protected override IDataReader OpenReader(string database, string sql)
  {
    return edeOld.ExecuteReader(sql);
  }

  protected override void WriteRows(string database, IDataReader reader, SqlServerQueryBulkCopyParams copyParams,
                                    Action<long> rowsCopied)
  {
    var rows = ListOf(Rows, copyParams.DestinationTableName);
    long copied = 0;
    while (reader.Read())
    {
      var row = new Dictionary<string, object>();
      for (int i = 0; i < reader.FieldCount; i++)
      {
        row[reader.GetName(i)] = reader.GetValue(i);
      }
      rows.Add(row);
      if (copyParams.NotifyAfter > 0 && ++copied % copyParams.NotifyAfter == 0)
      {
        rowsCopied(copied);
      }
    }
  }

  private static List<T> ListOf<T>(Dictionary<string, List<T>> lists, string key)
  {
    if (!lists.TryGetValue(key, out var list))
    {
      lists[key] = list = new List<T>();
    }
    return list;
  }
}
