// Replaces the maker's framework (GallaTor.Data): the connection string of each database, by id.
using Microsoft.Data.SqlClient;
using System.Collections.Generic;

namespace GallaTor.Data;

public class DBStore : Dictionary<string, string>
{
  public string DatabaseName(string database)
  {
    return new SqlConnectionStringBuilder(this[database]).InitialCatalog;
  }
}
