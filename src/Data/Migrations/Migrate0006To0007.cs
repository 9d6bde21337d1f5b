/*
 * Sets up access to PelroZo. It creates a read role with SELECT on the dbo, belterex and remote
 * schemas, and a manage role that may also insert, update, delete and execute there. It then
 * creates database users for three logins, adding one to the manage role and two to the read role.
 * Roles are created before the grants, and users before role membership, because each statement
 * needs the earlier object.
 */
using GallaTor.Data.Inspection;
using GallaTor.Data.ScriptDependencies;
using GallaTor.Data.SqlServer;
using Lordaren.Core.Data;
using Dapper;
using System;
using System.Numerics;

namespace Lordaren.Belterex.Data.Migrations
{

  internal class Migrate0006To0007 : BaseSqlServerDapperUpdater
  {

    public Migrate0006To0007 (IServiceProvider serviceProvider) : base(LordarenDatabases.PelroZo, serviceProvider)
    { }


    protected override void FillSqlCommands()
    {
      base.Enqueue("CREATE ROLE r_ReadData");
      base.Enqueue("CREATE ROLE r_ManageData");

      // Schema-level grants also cover objects added to these schemas later.
      base.Enqueue("GRANT SELECT ON SCHEMA::[dbo] TO r_ReadData");
      base.Enqueue("GRANT SELECT ON SCHEMA::[belterex] TO r_ReadData");
      base.Enqueue("GRANT SELECT ON SCHEMA::[remote] TO r_ReadData");

      base.Enqueue("GRANT SELECT, INSERT, UPDATE, DELETE, EXECUTE ON SCHEMA::[dbo] TO r_ManageData");
      base.Enqueue("GRANT SELECT, INSERT, UPDATE, DELETE, EXECUTE ON SCHEMA::[belterex] TO r_ManageData");
      base.Enqueue("GRANT SELECT, INSERT, UPDATE, DELETE, EXECUTE ON SCHEMA::[remote] TO r_ManageData");

      base.Enqueue("CREATE USER gestipg_v5 FOR LOGIN [gestipg_v5] WITH DEFAULT_SCHEMA = dbo;");
      base.Enqueue("ALTER ROLE r_ManageData ADD MEMBER gestipg_v5;");

      base.Enqueue("CREATE USER elevageAlsace FOR LOGIN [elevageAlsace] WITH DEFAULT_SCHEMA = dbo;");
      base.Enqueue("ALTER ROLE r_ReadData ADD MEMBER elevageAlsace;");

      base.Enqueue("CREATE USER gdsAlsace FOR LOGIN [gdsAlsace] WITH DEFAULT_SCHEMA = dbo;");
      base.Enqueue("ALTER ROLE r_ReadData ADD MEMBER gdsAlsace;");
    }

  }

}
