/*
 * Sets up the APCA quality-tracking data in PelroZo: a criteria reference table QCRI,
 * department-level values QVAD and holding-level values QVAE. Each gets descriptions, an insert
 * procedure and a bulk copy from EdeOld. A view joining holding values to criterion labels comes
 * last. The tables are created before the view because a schema-bound view can only be created
 * once QVAE and QCRI exist. Only QCRI has a primary key; QVAD and QVAE accept duplicate rows.
 */
using GallaTor.Data;
using GallaTor.Data.SqlServer;
using Lordaren.Core.Data;
using Microsoft.Data.SqlClient;
using System;

namespace Lordaren.Belterex.Data.Migrations;

internal class Migrate0002To0003 : BaseSqlServerDapperUpdater
{
  public Migrate0002To0003(IServiceProvider serviceProvider)
    : base(LordarenDatabases.PelroZo, serviceProvider)
  {
  }

  protected override void FillSqlCommands()
  {
    // No foreign key ties QVAD or QVAE to QCRI, so value rows may name a Critere that QCRI lacks.
    // Such rows are only dropped at read time by the view's inner join.
    Create_QCRI();

    Create_QVAD();

    Create_QVAE();

    // Must run last, because WITH SCHEMABINDING needs the referenced tables to exist when the view
    // is created.
    Create_Views();
  }

  private void Create_QCRI()
  {
    // Critere is the clustered primary key with IGNORE_DUP_KEY OFF, so a repeated code, whether
    // copied or inserted through the procedure, raises an error. Since Critere is char(6), a code
    // such as 'AB' is stored padded to six characters and still compares equal to 'AB', because
    // SQL Server ignores trailing spaces in equality.
    EnqueueWithInfo("CREATE TABLE belterex.QCRI (" + Environment.NewLine +
                    "  Critere char(6) COLLATE French_CI_AS NOT NULL," + Environment.NewLine +
                    "  Libelle varchar(255) COLLATE French_CI_AS NULL," + Environment.NewLine +
                    "  Type char(1) COLLATE French_CI_AS NOT NULL," + Environment.NewLine +
                    "  Regional bit NOT NULL," + Environment.NewLine +
                    "  Valeur char(1) COLLATE French_CI_AS NOT NULL," + Environment.NewLine +
                    "  CONSTRAINT QCRI_pk PRIMARY KEY CLUSTERED (Critere)" + Environment.NewLine +
                    "    WITH (" + Environment.NewLine +
                    "      PAD_INDEX = OFF, IGNORE_DUP_KEY = OFF, STATISTICS_NORECOMPUTE = OFF," + Environment.NewLine +
                    "      ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON)" + Environment.NewLine +
                    ")" + Environment.NewLine +
                    "ON [PRIMARY]");

    EnqueueAddTableDescription("belterex", "QCRI", "Table de référence des critères du suivi qualité APCA.");
    EnqueueAddColumnDescription("belterex", "QCRI", "Critere", "Code du critère.");
    EnqueueAddColumnDescription("belterex", "QCRI", "Libelle", "Libellé décrivant le critère.");
    EnqueueAddColumnDescription("belterex", "QCRI", "Type", "Type critère (N National, D Départemental, E Exploitation).");
    EnqueueAddColumnDescription("belterex", "QCRI", "Regional", "Indique si le critère correspond au cahier des charges national ou à une spécificité régionale (0 Critère national APCA, 1 Critère régional).");
    EnqueueAddColumnDescription("belterex", "QCRI", "Valeur", "Indique comment est valorisé le critère (C Valeur calculée, S Valeur saisie).");

    // Inserts the parameters as passed, with no derived columns. @Libelle may be NULL, while a
    // NULL @Type, @Regional or @Valeur is rejected by the NOT NULL columns.
    EnqueueWithInfo("CREATE PROCEDURE belterex.sp_SPTBCH_V_QCRI" + Environment.NewLine +
                    "       @Critere char(6)," + Environment.NewLine +
                    "       @Libelle varchar(255)," + Environment.NewLine +
                    "       @Type char(1)," + Environment.NewLine +
                    "       @Regional bit," + Environment.NewLine +
                    "       @Valeur char(1)" + Environment.NewLine +
                    "AS" + Environment.NewLine +
                    "BEGIN" + Environment.NewLine + Environment.NewLine +
                    "     INSERT INTO belterex.QCRI" + Environment.NewLine +
                    "         (Critere," + Environment.NewLine +
                    "          Libelle," + Environment.NewLine +
                    "          Type," + Environment.NewLine +
                    "          Regional," + Environment.NewLine +
                    "          Valeur)" + Environment.NewLine +
                    "     VALUES" + Environment.NewLine +
                    "         (@Critere," + Environment.NewLine +
                    "          @Libelle," + Environment.NewLine +
                    "          @Type," + Environment.NewLine +
                    "          @Regional," + Environment.NewLine +
                    "          @Valeur)" + Environment.NewLine +
                    "END");

    // Copies the whole reference table, 25 rows per batch with a progress mark every 100. For
    // example, 230 source rows make ten batches, the last holding 5 rows, with marks at 100 and
    // 200.
    var bulkParamsQ
      = new SqlServerQueryBulkCopyParams
      {
        SourceDBId = LordarenDatabases.EdeOld,
        SourceSqlCountCommand = "SELECT COUNT(*) FROM belterex.QCRI;",
        SourceSqlReaderCommand = "SELECT * FROM belterex.QCRI;",
        DestinationTableName = "belterex.QCRI",
        BatchSize = 25,
        NotifyAfter = 100,
        TimeOut = 0,
        Options = SqlBulkCopyOptions.Default
      };

    EnqueueBulkCopy(bulkParamsQ);
  }

  private void Create_QVAD()
  {
    // Without a primary key, the same period, criterion and department can be stored more than
    // once. numeric(10, 2) allows eight digits before the point and two after, so 12345678.99 fits
    // and 123456789 overflows.
    EnqueueWithInfo("CREATE TABLE belterex.QVAD (" + Environment.NewLine +
                    "  Periode char(6) COLLATE French_CI_AS NOT NULL," + Environment.NewLine +
                    "  Critere char(6) COLLATE French_CI_AS NOT NULL," + Environment.NewLine +
                    "  Valeur numeric(10, 2) NOT NULL," + Environment.NewLine +
                    "  Departement varchar(2) COLLATE French_CI_AS NOT NULL" + Environment.NewLine +
                    ")" + Environment.NewLine +
                    "ON [PRIMARY]");

    // Separate single-column indexes, so each of Periode, Critere and Departement can be searched
    // on its own.
    EnqueueCreateIndex("belterex", "QVAD", "QVAD_idx", "Periode");
    EnqueueCreateIndex("belterex", "QVAD", "QVAD_idx2", "Critere");
    EnqueueCreateIndex("belterex", "QVAD", "QVAD_idx3", "Departement");

    EnqueueAddTableDescription("belterex", "QVAD", "Table des critères de suivi qualité APCA au niveau départemental.");
    EnqueueAddColumnDescription("belterex", "QVAD", "Periode", "Mois de fin de période concernant le calcul (AAAAMM).");
    EnqueueAddColumnDescription("belterex", "QVAD", "Critere", "Code du critère.");
    EnqueueAddColumnDescription("belterex", "QVAD", "Valeur", "Valeur concernant le critère.");
    EnqueueAddColumnDescription("belterex", "QVAD", "Departement", "Département concerné.");

    // Plain insert. The numeric(10,2) parameter rounds extra decimals before the value reaches the
    // table, so 3.456 is stored as 3.46.
    EnqueueWithInfo("CREATE PROCEDURE belterex.sp_SPTBCH_V_QVAD" + Environment.NewLine +
                    "       @Periode char(6)," + Environment.NewLine +
                    "       @Critere char(6)," + Environment.NewLine +
                    "       @Valeur numeric(10,2)," + Environment.NewLine +
                    "       @Departement varchar(2)" + Environment.NewLine +
                    "AS" + Environment.NewLine +
                    "BEGIN" + Environment.NewLine + Environment.NewLine +
                    "     INSERT INTO belterex.QVAD" + Environment.NewLine +
                    "         (Periode," + Environment.NewLine +
                    "          Critere," + Environment.NewLine +
                    "          Valeur," + Environment.NewLine +
                    "          Departement)" + Environment.NewLine +
                    "     VALUES" + Environment.NewLine +
                    "         (@Periode," + Environment.NewLine +
                    "          @Critere," + Environment.NewLine +
                    "          @Valeur," + Environment.NewLine +
                    "          @Departement)" + Environment.NewLine +
                    "END");

    // Copies every QVAD row with no period or department filter, 100 rows per batch and a progress
    // mark every 1000.
    var bulkParamsQ
      = new SqlServerQueryBulkCopyParams
      {
        SourceDBId = LordarenDatabases.EdeOld,
        SourceSqlCountCommand = "SELECT COUNT(*) FROM belterex.QVAD;",
        SourceSqlReaderCommand = "SELECT * FROM belterex.QVAD;",
        DestinationTableName = "belterex.QVAD",
        BatchSize = 100,
        NotifyAfter = 1000,
        TimeOut = 0,
        Options = SqlBulkCopyOptions.Default
      };

    EnqueueBulkCopy(bulkParamsQ);
  }

  private void Create_QVAE()
  {
    // A holding is identified by CpCheptel together with Cheptel, both fixed-width and NOT NULL.
    // There is no key, so a period, criterion and holding combination is not kept unique.
    EnqueueWithInfo("CREATE TABLE belterex.QVAE (" + Environment.NewLine +
                    "  Periode char(6) COLLATE French_CI_AS NOT NULL," + Environment.NewLine +
                    "  Critere char(6) COLLATE French_CI_AS NOT NULL," + Environment.NewLine +
                    "  CpCheptel char(2) COLLATE French_CI_AS NOT NULL," + Environment.NewLine +
                    "  Cheptel char(8) COLLATE French_CI_AS NOT NULL," + Environment.NewLine +
                    "  Valeur numeric(10, 2) NOT NULL," + Environment.NewLine +
                    "  Departement varchar(2) COLLATE French_CI_AS NOT NULL" + Environment.NewLine +
                    ")" + Environment.NewLine +
                    "ON [PRIMARY]");

    // The column text closes the key list and opens an INCLUDE list. If the helper wraps its
    // column argument in parentheses, this yields an index keyed on (Periode, Critere, Cheptel)
    // that carries Valeur at the leaf level. A query filtering on those keys and reading Valeur
    // can then be answered from the index alone. CpCheptel is not part of the key.
    EnqueueCreateIndex("belterex", "QVAE", "QVAE_idx", "Periode, Critere, Cheptel) INCLUDE (Valeur");
    EnqueueCreateIndex("belterex", "QVAE", "QVAE_idx2", "Departement");

    EnqueueAddTableDescription("belterex", "QVAE", "Table des critères de suivi qualité APCA au niveau d'une exploitation.");
    EnqueueAddColumnDescription("belterex", "QVAE", "Periode", "Mois de fin de période concernant le calcul (AAAAMM).");
    EnqueueAddColumnDescription("belterex", "QVAE", "Critere", "Code du critère.");
    EnqueueAddColumnDescription("belterex", "QVAE", "CpCheptel", "Code pays du cheptel.");
    EnqueueAddColumnDescription("belterex", "QVAE", "Cheptel", "Numéro du cheptel.");
    EnqueueAddColumnDescription("belterex", "QVAE", "Valeur", "Valeur concernant le critère.");
    EnqueueAddColumnDescription("belterex", "QVAE", "Departement", "Département concerné.");

    // Plain insert of all six values. Cheptel is char(8), so a shorter number such as '1234' is
    // stored followed by four spaces.
    EnqueueWithInfo("CREATE PROCEDURE belterex.sp_SPTBCH_V_QVAE" + Environment.NewLine +
                    "       @Periode char(6)," + Environment.NewLine +
                    "       @Critere char(6)," + Environment.NewLine +
                    "       @CpCheptel char(2)," + Environment.NewLine +
                    "       @Cheptel char(8)," + Environment.NewLine +
                    "       @Valeur numeric(10,2)," + Environment.NewLine +
                    "       @Departement varchar(2)" + Environment.NewLine +
                    "AS" + Environment.NewLine +
                    "BEGIN" + Environment.NewLine + Environment.NewLine +
                    "     INSERT INTO belterex.QVAE" + Environment.NewLine +
                    "         (Periode," + Environment.NewLine +
                    "          Critere," + Environment.NewLine +
                    "          CpCheptel," + Environment.NewLine +
                    "          Cheptel," + Environment.NewLine +
                    "          Valeur," + Environment.NewLine +
                    "          Departement)" + Environment.NewLine +
                    "     VALUES" + Environment.NewLine +
                    "         (@Periode," + Environment.NewLine +
                    "          @Critere," + Environment.NewLine +
                    "          @CpCheptel," + Environment.NewLine +
                    "          @Cheptel," + Environment.NewLine +
                    "          @Valeur," + Environment.NewLine +
                    "          @Departement);" + Environment.NewLine + Environment.NewLine +
                    "END");

    // Copies only periods strictly between '201000' and '201500'. The comparison is on text, which
    // for six-digit AAAAMM values follows month order, so '201001' through '201412' are taken and
    // '201000', '201500' and anything later are left out. Both queries must keep the same bounds
    // so that the count matches the rows read.
    var bulkParamsQ
      = new SqlServerQueryBulkCopyParams
      {
        SourceDBId = LordarenDatabases.EdeOld,
        SourceSqlCountCommand = "SELECT COUNT(*) FROM belterex.QVAE WHERE ((Periode > '201000') AND (Periode < '201500'));",
        SourceSqlReaderCommand = "SELECT * FROM belterex.QVAE WHERE ((Periode > '201000') AND (Periode < '201500'));",
        DestinationTableName = "belterex.QVAE",
        BatchSize = 5000,
        NotifyAfter = 25000,
        TimeOut = 0,
        Options = SqlBulkCopyOptions.Default
      };

    EnqueueBulkCopy(bulkParamsQ);
  }

  private void Create_Views()
  {
    // Because of the inner join, a QVAE row whose Critere is missing from QCRI is left out. Since
    // QCRI.Critere is unique, each QVAE row appears at most once. SCHEMABINDING requires the
    // two-part belterex names used here. While the view exists, it also blocks dropping QVAE or
    // QCRI and altering the columns the view uses.
    EnqueueWithInfo("CREATE VIEW belterex.V_SUIVI_APCA" + Environment.NewLine +
                    "WITH SCHEMABINDING" + Environment.NewLine +
                    "AS" + Environment.NewLine +
                    "  SELECT s.CpCheptel," + Environment.NewLine +
                    "         s.Cheptel," + Environment.NewLine +
                    "         s.Critere," + Environment.NewLine +
                    "         l.Libelle," + Environment.NewLine +
                    "         s.Departement," + Environment.NewLine +
                    "         s.Periode," + Environment.NewLine +
                    "         s.Valeur" + Environment.NewLine +
                    "  FROM belterex.QVAE s" + Environment.NewLine +
                    "  INNER JOIN belterex.QCRI l" + Environment.NewLine +
                    "  ON s.Critere = l.Critere");
  }
}
