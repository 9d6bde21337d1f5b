/*
 * Redefines belterex.sp_SPTBAF_V_ENV so that its first step calls
 * remote.ipg_sp_Load_BDN_ATTRIBUTION_N98 instead of the stats_ name, with the SKB attribution date
 * update still after it. ALTER needs the procedure created in the 0005-to-0006 step.
 */
using GallaTor.Data;
using GallaTor.Data.Querying;
using GallaTor.Data.ScriptDependencies;
using GallaTor.Data.SqlServer;
using Lordaren.Core.Data;
using Dapper;
using System;

namespace Lordaren.Belterex.Data.Migrations
{

  internal class Migrate0007To0008 : BaseSqlServerDapperUpdater
  {

    public Migrate0007To0008 (IServiceProvider serviceProvider) : base(LordarenDatabases.PelroZo, serviceProvider)
    {  }

    protected override void FillSqlCommands()
    {
      this.EnqueueWithInfo(@"ALTER PROCEDURE belterex.sp_SPTBAF_V_ENV
AS
BEGIN

  -- Rechargement de la table BDN_ATTRIBUTION_N98
  EXEC remote.ipg_sp_Load_BDN_ATTRIBUTION_N98;

  -- Mise à jour de la date d'attribution sur SKB
  EXEC remote.belterex_sp_MajDtAttributionSKB;

END");
    }

  }

}
