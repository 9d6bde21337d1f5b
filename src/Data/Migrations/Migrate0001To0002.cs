/*
 * Adds the department '68' ENV rows from EdeOld to the ENV table that Migrate0000To0001 created.
 * It then creates the RET table of BDNI error returns with its indexes, descriptions and insert
 * procedure, and copies every RET row from EdeOld. ENV must already exist, because this step does
 * not create it. Inside Create_RET the table is built before its own bulk copy runs.
 */
using GallaTor.Data;
using GallaTor.Data.SqlServer;
using Lordaren.Core.Data;
using Microsoft.Data.SqlClient;
using System;

namespace Lordaren.Belterex.Data.Migrations;

internal class Migrate0001To0002 : BaseSqlServerDapperUpdater
{
  /// <summary>
  /// Unlike the first step, this constructor adds no neighbor-database requirement and only hands
  /// the target database to the base.
  /// </summary>
  public Migrate0001To0002(IServiceProvider serviceProvider)
    : base(LordarenDatabases.PelroZo, serviceProvider)
  {
  }

  protected override void FillSqlCommands()
  {
    // Runs before RET is created. The '68' rows share the ENV primary key on Zone_E9 with the '67'
    // rows already copied, so a Zone_E9 value present in both departments makes this copy fail.
    Populate_ENV_68();

    Create_RET();
  }

  private void Populate_ENV_68()
  {
    // Same settings as the '67' copy except for the department literal, which has to match in both
    // the count and the reader query.
    var bulkParamsQ
      = new SqlServerQueryBulkCopyParams
      {
        SourceDBId = LordarenDatabases.EdeOld,
        SourceSqlCountCommand = "SELECT COUNT(*) FROM belterex.ENV WHERE Departement='68';",
        SourceSqlReaderCommand = "SELECT * FROM belterex.ENV WHERE Departement='68';",
        DestinationTableName = "belterex.ENV",
        BatchSize = 5000,
        NotifyAfter = 25000,
        Options = SqlBulkCopyOptions.Default
      };

    EnqueueBulkCopy(bulkParamsQ);
  }

  private void Create_RET()
  {
    // RET has no primary key or clustered index, so it is a heap that accepts duplicate rows.
    // Unlike ENV, its Entete, Corps and Pied columns are nullable varchar, so missing parts are
    // allowed and no padding is added.
    EnqueueWithInfo("CREATE TABLE belterex.RET (" + Environment.NewLine +
                    "  CodeAno char(4) COLLATE French_CI_AS NOT NULL," + Environment.NewLine +
                    "  CodeArchi bit NOT NULL," + Environment.NewLine +
                    "  TDatRecep date NOT NULL," + Environment.NewLine +
                    "  HeureRecep char(6) COLLATE French_CI_AS NULL," + Environment.NewLine +
                    "  Bovin varchar(12) COLLATE French_CI_AS NULL," + Environment.NewLine +
                    "  Cheptel varchar(8) COLLATE French_CI_AS NULL," + Environment.NewLine +
                    "  Entete varchar(62) COLLATE French_CI_AS NULL," + Environment.NewLine +
                    "  Corps varchar(168) COLLATE French_CI_AS NULL," + Environment.NewLine +
                    "  Pied varchar(26) COLLATE French_CI_AS NULL," + Environment.NewLine +
                    "  TDatarchi date NULL," + Environment.NewLine +
                    "  Zone_C1 varchar(2) COLLATE French_CI_AS NULL," + Environment.NewLine +
                    "  Zone_C2 varchar(12) COLLATE French_CI_AS NULL," + Environment.NewLine +
                    "  Departement varchar(2) COLLATE French_CI_AS NOT NULL" + Environment.NewLine +
                    ")" + Environment.NewLine +
                    "ON [PRIMARY]");

    // Six single-column indexes. CodeArchi is a NOT NULL bit, so its index splits the rows into at
    // most two values.
    EnqueueCreateIndex("belterex", "RET", "RET_idx", "CodeAno");
    EnqueueCreateIndex("belterex", "RET", "RET_idx2", "Bovin");
    EnqueueCreateIndex("belterex", "RET", "RET_idx3", "Cheptel");
    EnqueueCreateIndex("belterex", "RET", "RET_idx4", "CodeArchi");
    EnqueueCreateIndex("belterex", "RET", "RET_idx5", "Zone_C1");
    EnqueueCreateIndex("belterex", "RET", "RET_idx6", "Zone_C2");

    EnqueueAddTableDescription("belterex", "RET", "Table des retours BDNI en erreur.");
    EnqueueAddColumnDescription("belterex", "RET", "CodeAno", "Code de l'anomalie.");
    EnqueueAddColumnDescription("belterex", "RET", "CodeArchi", "Indicateur d'archivage.");
    EnqueueAddColumnDescription("belterex", "RET", "TDatRecep", "Date de réception de l'erreur.");
    EnqueueAddColumnDescription("belterex", "RET", "HeureRecep", "Heure de réception de l'erreur.");
    EnqueueAddColumnDescription("belterex", "RET", "Bovin", "Numéro du bovin concerné par l'erreur.");
    EnqueueAddColumnDescription("belterex", "RET", "Cheptel", "Cheptel concerné par l'erreur.");
    EnqueueAddColumnDescription("belterex", "RET", "Entete", "Entête du VSE en erreur.");
    EnqueueAddColumnDescription("belterex", "RET", "Corps", "Corps du VSE en erreur.");
    EnqueueAddColumnDescription("belterex", "RET", "Pied", "Pied du VSE en erreur.");
    EnqueueAddColumnDescription("belterex", "RET", "TDatarchi", "Date d'archivage de l'erreur.");
    EnqueueAddColumnDescription("belterex", "RET", "Zone_C1", "Zone C1 du VSE en erreur.");
    EnqueueAddColumnDescription("belterex", "RET", "Zone_C2", "Zone C2 du VSE en erreur.");
    EnqueueAddColumnDescription("belterex", "RET", "Departement", "Département recevant l'erreur.");

    // The IF steps run in order: a blank @TDatarchi becomes NULL, @CodeArchi=0 forces NULL, and
    // @CodeArchi=1 with no date gets '1950.01.01', which style 102 converts to a date. So
    // CodeArchi=1 with '   ' stores 1950-01-01, and CodeArchi=0 with any date stores NULL. A NULL
    // @CodeArchi matches neither test, and the NOT NULL column then rejects the row. The zones use
    // different Corps offsets from ENV: Zone_C1 is characters 8 to 9, and Zone_C2 is characters 10
    // to 21 with trailing spaces removed.
    EnqueueWithInfo("CREATE PROCEDURE belterex.sp_SPTBCH_V_RET" + Environment.NewLine +
                    "       @CodeAno char(4)," + Environment.NewLine +
                    "       @CodeArchi bit," + Environment.NewLine +
                    "       @TDatRecep varchar(10)," + Environment.NewLine +
                    "       @HeureRecep char(6)," + Environment.NewLine +
                    "       @Bovin varchar(12)," + Environment.NewLine +
                    "       @Cheptel varchar(8)," + Environment.NewLine +
                    "       @Entete varchar(62)," + Environment.NewLine +
                    "       @Corps varchar(168)," + Environment.NewLine +
                    "       @Pied varchar(26)," + Environment.NewLine +
                    "       @TDatarchi varchar(10)," + Environment.NewLine +
                    "       @Departement varchar(2)" + Environment.NewLine +
                    "AS" + Environment.NewLine +
                    "BEGIN" + Environment.NewLine + Environment.NewLine +
                    "     IF (RTRIM(@TDatarchi)='') SET @TDatarchi=NULL;" + Environment.NewLine + Environment.NewLine +
                    "     IF (@CodeArchi=0) SET @TDatarchi=NULL;" + Environment.NewLine + Environment.NewLine +
                    "     IF ((@CodeArchi=1) AND (@TDatarchi IS NULL)) SET @TDatarchi='1950.01.01';" + Environment.NewLine + Environment.NewLine +
                    "     INSERT INTO belterex.RET" + Environment.NewLine +
                    "         (CodeAno," + Environment.NewLine +
                    "          CodeArchi," + Environment.NewLine +
                    "          TDatRecep," + Environment.NewLine +
                    "          HeureRecep," + Environment.NewLine +
                    "          Bovin," + Environment.NewLine +
                    "          Cheptel," + Environment.NewLine +
                    "          Entete," + Environment.NewLine +
                    "          Corps," + Environment.NewLine +
                    "          Pied," + Environment.NewLine +
                    "          TDatarchi," + Environment.NewLine +
                    "          Zone_C1," + Environment.NewLine +
                    "          Zone_C2," + Environment.NewLine +
                    "          Departement)" + Environment.NewLine +
                    "     VALUES" + Environment.NewLine +
                    "         (@CodeAno," + Environment.NewLine +
                    "          @CodeArchi," + Environment.NewLine +
                    "          CONVERT(date, @TDatRecep, 102)," + Environment.NewLine +
                    "          @HeureRecep," + Environment.NewLine +
                    "          @Bovin," + Environment.NewLine +
                    "          @Cheptel," + Environment.NewLine +
                    "          @Entete," + Environment.NewLine +
                    "          @Corps," + Environment.NewLine +
                    "          @Pied," + Environment.NewLine +
                    "          CONVERT(date, @TDatarchi, 102)," + Environment.NewLine +
                    "          SUBSTRING(@Corps,8,2)," + Environment.NewLine +
                    "          RTRIM(SUBSTRING(@Corps,10,12))," + Environment.NewLine +
                    "          @Departement);" + Environment.NewLine + Environment.NewLine +
                    "END");

    // Copies every RET row with no department filter. It uses smaller batches than ENV (2500 rows,
    // a progress mark every 10000) and sets TimeOut to 0, which the ENV copies leave unset.
    // Because RET has no key, a second run would duplicate every row instead of failing.
    var bulkParamsQ
      = new SqlServerQueryBulkCopyParams
      {
        SourceDBId = LordarenDatabases.EdeOld,
        SourceSqlCountCommand = "SELECT COUNT(*) FROM belterex.RET;",
        SourceSqlReaderCommand = "SELECT * FROM belterex.RET;",
        DestinationTableName = "belterex.RET",
        BatchSize = 2500,
        NotifyAfter = 10000,
        TimeOut = 0,
        Options = SqlBulkCopyOptions.Default
      };

    EnqueueBulkCopy(bulkParamsQ);
  }
}
