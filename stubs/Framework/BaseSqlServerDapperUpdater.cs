// Replaces the maker's framework (GallaTor.Data.SqlServer): one migration, its statements kept in order.
using GallaTor.Data.ScriptDependencies;
using System;
using System.Collections.Generic;

namespace GallaTor.Data.SqlServer;

public abstract class BaseSqlServerDapperUpdater
{
  private readonly string database;
  private readonly IServiceProvider serviceProvider;
  private readonly List<Action<SqlServerDapperWorker>> commands = new List<Action<SqlServerDapperWorker>>();
  private readonly List<NeighborDbRequirement> neighborDbRequirements = new List<NeighborDbRequirement>();

  protected BaseSqlServerDapperUpdater(string database, IServiceProvider serviceProvider)
  {
    this.database = database;
    this.serviceProvider = serviceProvider;
  }

  public IReadOnlyList<NeighborDbRequirement> NeighborDbRequirements => neighborDbRequirements;

  protected DBStore DBStore => (DBStore)serviceProvider.GetService(typeof(DBStore));

  protected abstract void FillSqlCommands();

  public void Run(SqlServerDapperWorker worker)
  {
    FillSqlCommands();
    foreach (var command in commands)
    {
      command(worker);
    }
  }

  protected void AddNeighborDbRequirement(string neighborDatabase, int version)
  {
    neighborDbRequirements.Add(new NeighborDbRequirement(neighborDatabase, version));
  }

  protected void Enqueue(string sql)
  {
    commands.Add(worker => worker.Execute(database, sql));
  }

  protected void EnqueueWithInfo(string sql)
  {
    commands.Add(worker =>
    {
      Console.WriteLine(sql.Split('\n')[0].TrimEnd());
      worker.Execute(database, sql);
    });
  }

  protected void EnqueueBulkCopy(SqlServerQueryBulkCopyParams copyParams)
  {
    commands.Add(worker => worker.BulkCopy(database, copyParams));
  }

  protected void EnqueueCreateSchema(string schema, string owner)
  {
    Enqueue($"CREATE SCHEMA [{schema}] AUTHORIZATION [{owner}]");
  }

  // The columns go verbatim between the parentheses, so that they may end with ") INCLUDE (...".
  protected void EnqueueCreateIndex(string schema, string table, string index, string columns)
  {
    Enqueue($"CREATE NONCLUSTERED INDEX [{index}] ON [{schema}].[{table}] ({columns})");
  }

  protected void EnqueueAddTableDescription(string schema, string table, string description)
  {
    Enqueue(DescriptionSql(schema, table, description));
  }

  protected void EnqueueAddColumnDescription(string schema, string table, string column, string description)
  {
    Enqueue(DescriptionSql(schema, table, description) + $", @level2type = N'COLUMN', @level2name = {Quote(column)}");
  }

  protected void EnqueueCreateSynonym(string synonymSchema, string targetDatabase, string schema, string name)
  {
    Enqueue($"CREATE SYNONYM [{synonymSchema}].[{schema}_{name}] FOR [{targetDatabase}].[{schema}].[{name}]");
  }

  private static string DescriptionSql(string schema, string table, string description)
  {
    return $"EXEC sys.sp_addextendedproperty @name = N'MS_Description', @value = {Quote(description)}, " +
           $"@level0type = N'SCHEMA', @level0name = {Quote(schema)}, @level1type = N'TABLE', @level1name = {Quote(table)}";
  }

  private static string Quote(string text)
  {
    return "N'" + text.Replace("'", "''") + "'";
  }
}
