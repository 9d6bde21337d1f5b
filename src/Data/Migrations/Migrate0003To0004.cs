/*
 * Copies rows of belterex.QVAE from the EdeOld database into the same table on PelroZo by queuing
 * one bulk copy from FillSqlCommands. The count query and the reader query use the same filter, so
 * both describe the same set of rows. Rows are moved in batches of 5000, with a notification every
 * 25000.
 */
using GallaTor.Data;
using GallaTor.Data.Querying;
using GallaTor.Data.ScriptDependencies;
using GallaTor.Data.SqlServer;
using Lordaren.Core.Data;
using Dapper;
using Microsoft.Data.SqlClient;
using System;

namespace Lordaren.Belterex.Data.Migrations
{

  internal class Migrate0003To0004 : BaseSqlServerDapperUpdater
  {

    public Migrate0003To0004 (IServiceProvider serviceProvider) : base(LordarenDatabases.PelroZo, serviceProvider)
    { }

    protected override void FillSqlCommands()
    {
      Populate_QVAE ();
    }

    private void Populate_QVAE ()
    {
      // Periode is compared as text with strict bounds. Values '201501' through '201912' pass,
      // while '201500' and '202000' themselves do not.
      SqlServerQueryBulkCopyParams copyParams = new SqlServerQueryBulkCopyParams()
      {
        // Source
        SourceDBId = LordarenDatabases.EdeOld,
        SourceSqlCountCommand = "SELECT COUNT(*) FROM belterex.QVAE WHERE ((Periode > '201500') AND (Periode < '202000'));",
        SourceSqlReaderCommand = "SELECT * FROM belterex.QVAE WHERE ((Periode > '201500') AND (Periode < '202000'));",
        // Destination
        DestinationTableName = "belterex.QVAE",
        // Behavior
        BatchSize = 5000,
        NotifyAfter = 25000,
        TimeOut = 0,
        Options = SqlBulkCopyOptions.Default,
      };

      this.EnqueueBulkCopy (copyParams);
    }

  }

}
