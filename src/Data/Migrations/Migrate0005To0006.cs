/*
 * Links the PelroZo database to procedures in the Elevage and BelterexIpg databases. It creates a
 * remote schema, fills it with synonyms to three procedures in those databases, and adds two
 * belterex procedures that call through remote. Database names come from DBStore, so the synonyms
 * follow each deployment's naming.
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

  internal class Migrate0005To0006 : BaseSqlServerDapperUpdater
  {

    public Migrate0005To0006 (IServiceProvider serviceProvider) : base(LordarenDatabases.PelroZo, serviceProvider)
    {
      // Create_Remotes reads both of these databases, so they are declared as requirements of this
      // step.
      this.AddNeighborDbRequirement (LordarenDatabases.BelterexIpg, 12);
      this.AddNeighborDbRequirement (LordarenDatabases.Elevage, 12);
    }

    protected override void FillSqlCommands()
    {
      // The remote schema has to exist before Create_Remotes places synonyms in it.
      this.EnqueueCreateSchema("remote", "dbo");

      this.Create_Remotes();
      this.Create_Procedures();
    }

    private void Create_Remotes()
    {
      string elevageDbName = this.DBStore.DatabaseName(LordarenDatabases.Elevage);
      string belterexDbName = this.DBStore.DatabaseName(LordarenDatabases.BelterexIpg);

      this.EnqueueCreateSynonym("remote", elevageDbName, "ipg", "sp_Load_BDN_ATTRIBUTION_N98");
      this.EnqueueCreateSynonym("remote", elevageDbName, "stats", "sp_Reload_SYNTHESE_SUIVI_QUAL_DEPT");

      this.EnqueueCreateSynonym("remote", belterexDbName, "belterex", "sp_MajDtAttributionSKB");
    }

    private void Create_Procedures ()
    {
      // Runs the BDN_ATTRIBUTION_N98 reload before the SKB attribution date update.
      this.EnqueueWithInfo(@"CREATE PROCEDURE belterex.sp_SPTBAF_V_ENV
AS
BEGIN

  -- Rechargement de la table BDN_ATTRIBUTION_N98
  EXEC remote.stats_sp_Load_BDN_ATTRIBUTION_N98;

  -- Mise à jour de la date d'attribution sur SKB
  EXEC remote.belterex_sp_MajDtAttributionSKB;

END");

      this.EnqueueWithInfo(@"CREATE PROCEDURE belterex.sp_SPTBAF_V_QVAD
AS
BEGIN

  -- Rechargement de la table SYNTHESE_SUIVI_QUAL_DEPT
  EXEC remote.stats_sp_Reload_SYNTHESE_SUIVI_QUAL_DEPT

END");
    }

  }

}
