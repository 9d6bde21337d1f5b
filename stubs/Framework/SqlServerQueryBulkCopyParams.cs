// Replaces the maker's framework (GallaTor.Data.SqlServer): where and how a bulk copy writes its rows.
using GallaTor.Data.Querying;
using Microsoft.Data.SqlClient;

namespace GallaTor.Data.SqlServer;

public class SqlServerQueryBulkCopyParams : QueryBulkCopyParams
{
  public string DestinationTableName { get; set; }
  public int BatchSize { get; set; }
  public int NotifyAfter { get; set; }
  // Seconds, as SqlBulkCopy.BulkCopyTimeout: 30 unless set, 0 for no limit.
  public int TimeOut { get; set; } = 30;
  public SqlBulkCopyOptions Options { get; set; }
}
