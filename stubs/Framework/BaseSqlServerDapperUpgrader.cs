// Replaces the maker's framework (GallaTor.Data.SqlServer): brings a database to its newest version by running
// the MigrateNNNNToMMMM updaters of the running assembly as a chain from the version the database has.
using System;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace GallaTor.Data.SqlServer;

public abstract class BaseSqlServerDapperUpgrader<TWorker, TUpdater>
  where TWorker : SqlServerDapperWorker
  where TUpdater : BaseSqlServerDapperUpdater
{
  private static readonly Regex MigrationName = new Regex(@"^Migrate(\d{4})To(\d{4})$");

  private readonly string database;
  private readonly IServiceProvider serviceProvider;
  private readonly int commandTimeout;
  private readonly VersionDbDictionary dbDic;

  protected BaseSqlServerDapperUpgrader(string database, IServiceProvider serviceProvider, int commandTimeout,
                                        VersionDbDictionary dbDic)
  {
    this.database = database;
    this.serviceProvider = serviceProvider;
    this.commandTimeout = commandTimeout;
    this.dbDic = dbDic;
  }

  public abstract Assembly DefineRunningAssembly();

  // Returns the version reached; a failure stops the upgrade at the last completed version and is thrown.
  public int Upgrade()
  {
    var worker = (TWorker)serviceProvider.GetService(typeof(TWorker))
                 ?? throw new InvalidOperationException($"No {typeof(TWorker).Name} is registered.");
    worker.CommandTimeout = commandTimeout;

    var migrations = DefineRunningAssembly().GetTypes()
      .Where(type => typeof(TUpdater).IsAssignableFrom(type) && !type.IsAbstract)
      .Select(type => (Type: type, Match: MigrationName.Match(type.Name)))
      .Where(migration => migration.Match.Success)
      .ToDictionary(migration => int.Parse(migration.Match.Groups[1].Value),
                    migration => (migration.Type, To: int.Parse(migration.Match.Groups[2].Value)));

    int version = worker.ReadVersion(database);
    while (migrations.TryGetValue(version, out var migration))
    {
      var updater = (TUpdater)Activator.CreateInstance(migration.Type, serviceProvider);
      foreach (var requirement in updater.NeighborDbRequirements)
      {
        requirement.Check(dbDic, migration.Type.Name);
      }

      updater.Run(worker);
      worker.WriteVersion(database, migration.To);
      dbDic[database] = version = migration.To;
    }
    return version;
  }
}
