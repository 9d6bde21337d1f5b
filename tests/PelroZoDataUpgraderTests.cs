using Dapper;
using GallaTor.Data;
using Lordaren.Belterex.Data.Example;
using Lordaren.Core.Data;
using Microsoft.Data.Sqlite;
using Stubs;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Lordaren.Belterex.Data.Tests;

// Runs PelroZoDataUpgrader as the example joins it: the stand-in for SQL Server, EdeOld from example/edeold.sql.
public class PelroZoDataUpgraderTests : IDisposable
{
  private readonly SqliteConnection edeOld = Deployment.LoadEdeOld("edeold.sql");
  /// <summary>
  /// The upgrader checks neighbour versions in this dictionary and records PelroZo's new version in
  /// it, so tests edit it before Upgrade and read it afterwards.
  /// </summary>
  private readonly VersionDbDictionary dbDic = Deployment.KnownVersions();
  private readonly IServiceProvider services;
  private readonly SqlServerStandIn sqlServer;

  public PelroZoDataUpgraderTests()
  {
    (services, sqlServer) = Deployment.CreateServices(edeOld);
  }

  public void Dispose()
  {
    edeOld.Dispose();
  }

  private int Upgrade()
  {
    return new PelroZoDataUpgrader(dbDic, services).Upgrade();
  }

  /// <summary>
  /// Falls back to an empty list when nothing reached PelroZo, so a run that fails early gives
  /// Count 0 instead of a KeyNotFoundException.
  /// </summary>
  private List<string> Sent => sqlServer.Statements.GetValueOrDefault(LordarenDatabases.PelroZo, new List<string>());

  /// <summary>
  /// Throws KeyNotFoundException when no bulk copy wrote to the table; the values keep the order in
  /// which the reader returned them.
  /// </summary>
  private IEnumerable<object> Copied(string table, string column)
  {
    return sqlServer.Rows[table].Select(row => row[column]);
  }

  [Fact]
  public void NewDatabaseReachesVersion8WithSchemaTablesIndexesProceduresAndView()
  {
    Assert.Equal(8, Upgrade());
    Assert.Equal(8, sqlServer.Versions[LordarenDatabases.PelroZo]);
    Assert.Equal(8, dbDic[LordarenDatabases.PelroZo]);

    Assert.Equal("CREATE SCHEMA [belterex] AUTHORIZATION [dbo]", Sent[0]);
    foreach (var table in new[] { "ENV", "RET", "QCRI", "QVAD", "QVAE" })
    {
      Assert.Single(Sent, statement => statement.StartsWith($"CREATE TABLE belterex.{table} ("));
      Assert.Single(Sent, statement => statement.StartsWith($"CREATE PROCEDURE belterex.sp_SPTBCH_V_{table}"));
    }
    Assert.Equal(16, Sent.Count(statement => statement.StartsWith("CREATE NONCLUSTERED INDEX")));
    Assert.Contains("CREATE NONCLUSTERED INDEX [QVAE_idx] ON [belterex].[QVAE] (Periode, Critere, Cheptel) INCLUDE (Valeur)", Sent);
    // Quote doubles the apostrophe, so d'envoi is sent as d''envoi, and a column description ends
    // with the level2 clause.
    Assert.Contains(Sent, statement => statement.Contains("@value = N'Date d''envoi du VSE.'") &&
                                       statement.EndsWith("@level2type = N'COLUMN', @level2name = N'TDatEnv'"));
    Assert.Single(Sent, statement => statement.StartsWith("CREATE VIEW belterex.V_SUIVI_APCA"));
  }

  [Fact]
  public void LegacyRowsAreCopiedOnceEach()
  {
    Upgrade();

    // These are compared as strings, so the values must come back from SQLite as text.
    Assert.Equal(new object[] { "67", "67", "68" }, Copied("belterex.ENV", "Departement"));
    foreach (var table in new[] { "belterex.RET", "belterex.QCRI", "belterex.QVAD" })
    {
      // Counting the source table itself shows that each row arrived once, with none lost or
      // repeated.
      Assert.Equal(edeOld.ExecuteScalar<int>($"SELECT COUNT(*) FROM {table}"), sqlServer.Rows[table].Count);
    }
    Assert.Equal(new object[] { "201203", "201706", "202105" }, Copied("belterex.QVAE", "Periode"));
  }

  [Fact]
  public void SynonymsNameTheNeighbourCatalogsAndTheProceduresCallThem()
  {
    Upgrade();

    // Each synonym is named schema_name inside remote and points at the neighbour's catalog, such
    // as ElevageAlsace.
    Assert.Contains("CREATE SYNONYM [remote].[ipg_sp_Load_BDN_ATTRIBUTION_N98] FOR [ElevageAlsace].[ipg].[sp_Load_BDN_ATTRIBUTION_N98]", Sent);
    Assert.Contains("CREATE SYNONYM [remote].[stats_sp_Reload_SYNTHESE_SUIVI_QUAL_DEPT] FOR [ElevageAlsace].[stats].[sp_Reload_SYNTHESE_SUIVI_QUAL_DEPT]", Sent);
    Assert.Contains("CREATE SYNONYM [remote].[belterex_sp_MajDtAttributionSKB] FOR [BelterexIpgAlsace].[belterex].[sp_MajDtAttributionSKB]", Sent);
    // Last picks the newest statement that names the procedure, and that statement must be an
    // ALTER calling the synonym.
    var procedure = Sent.Last(statement => statement.Contains("PROCEDURE belterex.sp_SPTBAF_V_ENV"));
    Assert.StartsWith("ALTER PROCEDURE", procedure);
    Assert.Contains("EXEC remote.ipg_sp_Load_BDN_ATTRIBUTION_N98;", procedure);
  }

  [Fact]
  public void RolesAndTheirUsersAreCreated()
  {
    Upgrade();

    Assert.Contains("CREATE ROLE r_ReadData", Sent);
    Assert.Contains("CREATE ROLE r_ManageData", Sent);
    Assert.Contains("ALTER ROLE r_ManageData ADD MEMBER gestipg_v5;", Sent);
    Assert.Contains("ALTER ROLE r_ReadData ADD MEMBER elevageAlsace;", Sent);
    Assert.Contains("ALTER ROLE r_ReadData ADD MEMBER gdsAlsace;", Sent);
  }

  [Fact]
  public void DatabaseAtVersion5GetsOnlyTheLastThreeMigrations()
  {
    // ReadVersion now returns 5, so the chain starts at the migration keyed 5 and skips the ones
    // that create tables and copy rows.
    sqlServer.Versions[LordarenDatabases.PelroZo] = 5;

    Assert.Equal(8, Upgrade());
    Assert.Equal("CREATE SCHEMA [remote] AUTHORIZATION [dbo]", Sent[0]);
    Assert.DoesNotContain(Sent, statement => statement.StartsWith("CREATE TABLE"));
    Assert.Empty(sqlServer.Rows);
    Assert.StartsWith("ALTER PROCEDURE belterex.sp_SPTBAF_V_ENV", Sent.Last());
  }

  [Fact]
  public void OlderNeighbourStopsTheUpgradeBeforeTheMigrationThatNeedsIt()
  {
    // Migrate0005To0006 needs Elevage 12, and requirements are checked before Run, so nothing of
    // that migration is sent and PelroZo stays at 5.
    dbDic[LordarenDatabases.Elevage] = 11;

    var error = Assert.Throws<InvalidOperationException>(() => Upgrade());
    Assert.Equal("Migrate0005To0006 needs Elevage at version 12 or later, and Elevage is at version 11.", error.Message);
    Assert.Equal(5, sqlServer.Versions[LordarenDatabases.PelroZo]);
    Assert.Equal(5, dbDic[LordarenDatabases.PelroZo]);
    Assert.DoesNotContain(Sent, statement => statement.Contains("remote"));
  }

  [Fact]
  public void MissingNeighbourStopsTheUpgradeAt0()
  {
    // With no entry for InfraElevage, Check throws at the very first migration, before any
    // statement is sent.
    dbDic.Remove(LordarenDatabases.InfraElevage);

    var error = Assert.Throws<InvalidOperationException>(() => Upgrade());
    Assert.Equal("Migrate0000To0001 needs InfraElevage at version 1 or later, and InfraElevage has no version.", error.Message);
    Assert.Equal(0, sqlServer.ReadVersion(LordarenDatabases.PelroZo));
    Assert.Empty(Sent);
  }

  [Fact]
  public void MissingLegacyTableStopsTheUpgradeAtTheLastCompletedVersion()
  {
    // The bulk copy's SQLite query then throws inside Run; the version is written only after Run,
    // so it stays at 2, the last migration that finished.
    edeOld.Execute("DROP TABLE belterex.QVAD");

    Assert.Throws<SqliteException>(() => Upgrade());
    Assert.Equal(2, sqlServer.Versions[LordarenDatabases.PelroZo]);
    Assert.Equal(2, dbDic[LordarenDatabases.PelroZo]);
  }
}
