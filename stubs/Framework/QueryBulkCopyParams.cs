// Replaces the maker's framework (GallaTor.Data.Querying): where a bulk copy reads its rows.
namespace GallaTor.Data.Querying;

public class QueryBulkCopyParams
{
  public string SourceDBId { get; set; }
  public string SourceSqlCountCommand { get; set; }
  public string SourceSqlReaderCommand { get; set; }
}
