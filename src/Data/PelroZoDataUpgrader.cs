/*
 * Runs the PelroZo schema upgrades: it binds the base upgrader to PelroZo with the given version
 * dictionary and points it at the assembly that holds this class.
 */
using GallaTor.Data;
using GallaTor.Data.SqlServer;
using Lordaren.Core.Data;
using System;
using System.Reflection;

namespace Lordaren.Belterex.Data;

public class PelroZoDataUpgrader : BaseSqlServerDapperUpgrader<SqlServerDapperWorker, BaseSqlServerDapperUpdater>
{
  public PelroZoDataUpgrader(VersionDbDictionary dbDic, IServiceProvider serviceProvider)
    : base(LordarenDatabases.PelroZo, serviceProvider, 300, dbDic)
  {
  }

  public override Assembly DefineRunningAssembly()
  {
    return typeof(PelroZoDataUpgrader).Assembly;
  }
}
