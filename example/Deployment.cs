/*
 * Prepares what the example upgrade runs on: an in-memory SQLite database filled from a SQL
 * script, a fixed map of known database versions, and a service provider whose
 * SqlServerDapperWorker is a SqlServerStandIn. LoadEdeOld comes first, because CreateServices
 * passes its connection to that worker.
 */
using Dapper;
using GallaTor.Data;
using GallaTor.Data.SqlServer;
using Lordaren.Core.Data;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Stubs;
using System;
using System.IO;

namespace Lordaren.Belterex.Data.Example;

// The deploying program's part: the services and the versions that PelroZoDataUpgrader is given,
// with the SQL Server stand-in of stubs/ in the worker's place.
public static class Deployment
{
  public static SqliteConnection LoadEdeOld(string sqlFile)
  {
    var edeOld = new SqliteConnection("Data Source=:memory:");
    // An in-memory SQLite database exists only while its connection is open, so the connection is
    // returned open and the caller must keep it alive.
    edeOld.Open();
    edeOld.Execute(File.ReadAllText(sqlFile));
    return edeOld;
  }

  public static VersionDbDictionary KnownVersions()
  {
    return new VersionDbDictionary
    {
      [LordarenDatabases.InfraElevage] = 1,
      [LordarenDatabases.Elevage] = 12,
      [LordarenDatabases.BelterexIpg] = 12
    };
  }

  public static (IServiceProvider Services, SqlServerStandIn SqlServer) CreateServices(SqliteConnection edeOld)
  {
    var dbStore = new DBStore
    {
      [LordarenDatabases.PelroZo] = "Server=localhost;Database=PelroZo;Integrated Security=true",
      [LordarenDatabases.EdeOld] = "Server=localhost;Database=EdeOld;Integrated Security=true",
      [LordarenDatabases.InfraElevage] = "Server=localhost;Database=InfraElevage;Integrated Security=true",
      [LordarenDatabases.Elevage] = "Server=localhost;Database=ElevageAlsace;Integrated Security=true",
      [LordarenDatabases.BelterexIpg] = "Server=localhost;Database=BelterexIpgAlsace;Integrated Security=true"
    };
    var sqlServer = new SqlServerStandIn(dbStore, edeOld);
    // The one SqlServerStandIn instance is both registered and returned, so the caller can read
    // what the upgrade sent to it.
    var services = new ServiceCollection()
      .AddSingleton(dbStore)
      .AddSingleton<SqlServerDapperWorker>(sqlServer)
      .BuildServiceProvider();
    return (services, sqlServer);
  }
}
