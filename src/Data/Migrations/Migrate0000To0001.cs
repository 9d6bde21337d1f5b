/*
 * Creates the belterex schema in the PelroZo database, then the ENV table of sent VSE records with
 * its indexes, column descriptions and an insert procedure, and finally copies the department '67'
 * ENV rows from the EdeOld database into it. FillSqlCommands sets the order: schema first, then
 * the table and the objects that depend on it, then the bulk copy into the finished table. Each
 * step needs the objects made before it.
 */
using GallaTor.Data;
using GallaTor.Data.SqlServer;
using Lordaren.Core.Data;
using Microsoft.Data.SqlClient;
using System;

namespace Lordaren.Belterex.Data.Migrations;

internal class Migrate0000To0001 : BaseSqlServerDapperUpdater
{
  public Migrate0000To0001(IServiceProvider serviceProvider)
    : base(LordarenDatabases.PelroZo, serviceProvider)
  {
    // Registers InfraElevage with the value 1 as a neighbor-database requirement. The other two
    // migration classes add none, so among them only this first step carries that dependency.
    AddNeighborDbRequirement(LordarenDatabases.InfraElevage, 1);
  }

  protected override void FillSqlCommands()
  {
    // Comes first because every later statement in this class names objects inside belterex.
    EnqueueCreateSchema("belterex", "dbo");

    Create_ENV();

    Populate_ENV_67();
  }

  private void Create_ENV()
  {
    // Zone_E9 is the clustered primary key with IGNORE_DUP_KEY OFF, so a second row with the same
    // Zone_E9 raises an error instead of being skipped. Entete, Corps and Pied are fixed-width
    // char, so shorter values are stored padded with trailing spaces.
    EnqueueWithInfo("CREATE TABLE belterex.ENV (" + Environment.NewLine +
                    "  TDatEnv date NOT NULL," + Environment.NewLine +
                    "  HeureEnv char(6) COLLATE French_CI_AS NOT NULL," + Environment.NewLine +
                    "  Entete char(62) COLLATE French_CI_AS NOT NULL," + Environment.NewLine +
                    "  Corps char(168) COLLATE French_CI_AS NOT NULL," + Environment.NewLine +
                    "  Pied char(26) COLLATE French_CI_AS NOT NULL," + Environment.NewLine +
                    "  Bovin varchar(12) COLLATE French_CI_AS NULL," + Environment.NewLine +
                    "  Cheptel varchar(8) COLLATE French_CI_AS NULL," + Environment.NewLine +
                    "  CodRelanc bit NOT NULL," + Environment.NewLine +
                    "  Zone_C1 varchar(2) COLLATE French_CI_AS NOT NULL," + Environment.NewLine +
                    "  Zone_C2 varchar(12) COLLATE French_CI_AS NOT NULL," + Environment.NewLine +
                    "  Zone_E5 char(3) COLLATE French_CI_AS NOT NULL," + Environment.NewLine +
                    "  Zone_E6 char(4) COLLATE French_CI_AS NOT NULL," + Environment.NewLine +
                    "  Zone_E9 int NOT NULL," + Environment.NewLine +
                    "  Departement char(2) COLLATE French_CI_AS NOT NULL," + Environment.NewLine +
                    "  CONSTRAINT ENV_pk PRIMARY KEY CLUSTERED (Zone_E9)" + Environment.NewLine +
                    "    WITH (" + Environment.NewLine +
                    "      PAD_INDEX = OFF, IGNORE_DUP_KEY = OFF, STATISTICS_NORECOMPUTE = OFF," + Environment.NewLine +
                    "      ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON)" + Environment.NewLine +
                    ")" + Environment.NewLine +
                    "ON [PRIMARY]");

    // ENV_idx2 is composite with Zone_C1 leading, so it serves searches on Zone_C1 alone or on
    // Zone_C1 with Zone_C2, but not on Zone_C2 alone.
    EnqueueCreateIndex("belterex", "ENV", "ENV_idx", "TDatEnv");
    EnqueueCreateIndex("belterex", "ENV", "ENV_idx2", "Zone_C1, Zone_C2");
    EnqueueCreateIndex("belterex", "ENV", "ENV_idx3", "Zone_E5");
    EnqueueCreateIndex("belterex", "ENV", "ENV_idx4", "Zone_E6");
    EnqueueCreateIndex("belterex", "ENV", "ENV_idx5", "Departement");

    EnqueueAddTableDescription("belterex", "ENV", "Table des VSE envoyés à la BDNI.");
    EnqueueAddColumnDescription("belterex", "ENV", "TDatEnv", "Date d'envoi du VSE.");
    EnqueueAddColumnDescription("belterex", "ENV", "HeureEnv", "Heure d'envoi du VSE.");
    EnqueueAddColumnDescription("belterex", "ENV", "Entete", "Entete du VSE.");
    EnqueueAddColumnDescription("belterex", "ENV", "Corps", "Corps du VSE.");
    EnqueueAddColumnDescription("belterex", "ENV", "Pied", "Pied du VSE.");
    EnqueueAddColumnDescription("belterex", "ENV", "Bovin", "Bovin concerné par le VSE.");
    EnqueueAddColumnDescription("belterex", "ENV", "Cheptel", "Cheptel concerné par le VSE.");
    EnqueueAddColumnDescription("belterex", "ENV", "CodRelanc", "Code de relance (vrai s'il s'agit d'une relance).");
    EnqueueAddColumnDescription("belterex", "ENV", "Zone_C1", "Zone C1 du VSE.");
    EnqueueAddColumnDescription("belterex", "ENV", "Zone_C2", "Zone C2 du VSE.");
    EnqueueAddColumnDescription("belterex", "ENV", "Zone_E5", "Zone E5 du VSE.");
    EnqueueAddColumnDescription("belterex", "ENV", "Zone_E6", "Zone E6 du VSE.");
    EnqueueAddColumnDescription("belterex", "ENV", "Zone_E9", "Zone E9 du VSE.");
    EnqueueAddColumnDescription("belterex", "ENV", "Departement", "Département pour lequel ce VSE a été généré.");

    // The five Zone columns are not parameters; they are cut from fixed 1-based positions, so they
    // always agree with the stored text. Zone_C1 is Corps characters 1 to 2, Zone_C2 is characters
    // 3 to 14 with trailing spaces removed, Zone_E5 is Entete 19 to 21, Zone_E6 is 22 to 25, and
    // Zone_E9 converts characters 35 to 42 to int. If those eight characters are not digits,
    // CONVERT fails and nothing is inserted. A NULL @Corps or @Entete yields NULL zones, which the
    // NOT NULL columns reject. @TDatEnv must be text in style 102, yyyy.mm.dd.
    EnqueueWithInfo("CREATE PROCEDURE belterex.sp_SPTBCH_V_ENV" + Environment.NewLine +
                    "       @TDatEnv varchar(10)," + Environment.NewLine +
                    "       @HeureEnv char(6)," + Environment.NewLine +
                    "       @Entete varchar(62)," + Environment.NewLine +
                    "       @Corps varchar(168)," + Environment.NewLine +
                    "       @Pied varchar(26)," + Environment.NewLine +
                    "       @Bovin varchar(12)," + Environment.NewLine +
                    "       @Cheptel varchar(8)," + Environment.NewLine +
                    "       @CodRelanc bit," + Environment.NewLine +
                    "       @Departement varchar(2)" + Environment.NewLine +
                    "AS" + Environment.NewLine +
                    "BEGIN" + Environment.NewLine + Environment.NewLine +
                    "     INSERT INTO belterex.ENV" + Environment.NewLine +
                    "         (TDatEnv," + Environment.NewLine +
                    "          HeureEnv," + Environment.NewLine +
                    "          Entete," + Environment.NewLine +
                    "          Corps," + Environment.NewLine +
                    "          Pied," + Environment.NewLine +
                    "          Bovin," + Environment.NewLine +
                    "          Cheptel," + Environment.NewLine +
                    "          CodRelanc," + Environment.NewLine +
                    "          Zone_C1," + Environment.NewLine +
                    "          Zone_C2," + Environment.NewLine +
                    "          Zone_E5," + Environment.NewLine +
                    "          Zone_E6," + Environment.NewLine +
                    "          Zone_E9," + Environment.NewLine +
                    "          Departement)" + Environment.NewLine +
                    "     VALUES" + Environment.NewLine +
                    "         (CONVERT(date, @TDatEnv, 102)," + Environment.NewLine +
                    "          @HeureEnv," + Environment.NewLine +
                    "          @Entete," + Environment.NewLine +
                    "          @Corps," + Environment.NewLine +
                    "          @Pied," + Environment.NewLine +
                    "          @Bovin," + Environment.NewLine +
                    "          @Cheptel," + Environment.NewLine +
                    "          @CodRelanc," + Environment.NewLine +
                    "          SUBSTRING(@Corps,1,2)," + Environment.NewLine +
                    "          RTRIM(SUBSTRING(@Corps,3,12))," + Environment.NewLine +
                    "          SUBSTRING(@Entete,19,3)," + Environment.NewLine +
                    "          SUBSTRING(@Entete,22,4)," + Environment.NewLine +
                    "          CONVERT(int,SUBSTRING(@Entete,35,8))," + Environment.NewLine +
                    "          @Departement);" + Environment.NewLine + Environment.NewLine +
                    "END");
  }

  /// <summary>
  /// Copies only rows whose Departement is '67' from the same-named table in EdeOld. The count and
  /// reader queries carry the same WHERE clause and must change together so the count describes the
  /// rows actually read. A source row whose Zone_E9 is already present in the destination breaks
  /// the primary key and stops the copy.
  /// </summary>
  private void Populate_ENV_67()
  {
    // With BatchSize 5000 and NotifyAfter 25000, 60000 source rows make 12 batches and two
    // progress marks. SqlBulkCopyOptions.Default sets no flags, so KeepIdentity, CheckConstraints
    // and FireTriggers are all off.
    var bulkParamsQ
      = new SqlServerQueryBulkCopyParams
      {
        SourceDBId = LordarenDatabases.EdeOld,
        SourceSqlCountCommand = "SELECT COUNT(*) FROM belterex.ENV WHERE Departement='67';",
        SourceSqlReaderCommand = "SELECT * FROM belterex.ENV WHERE Departement='67';",
        DestinationTableName = "belterex.ENV",
        BatchSize = 5000,
        NotifyAfter = 25000,
        Options = SqlBulkCopyOptions.Default
      };

    EnqueueBulkCopy(bulkParamsQ);
  }
}
