// Replaces the maker's framework (GallaTor.Data.ScriptDependencies): a migration's need of another database's version.
using System;

namespace GallaTor.Data.ScriptDependencies;

public record NeighborDbRequirement(string Database, int Version)
{
  public void Check(VersionDbDictionary dbDic, string migration)
  {
    if (!dbDic.TryGetValue(Database, out int actual))
    {
      throw new InvalidOperationException($"{migration} needs {Database} at version {Version} or later, and {Database} has no version.");
    }
    if (actual < Version)
    {
      throw new InvalidOperationException($"{migration} needs {Database} at version {Version} or later, and {Database} is at version {actual}.");
    }
  }
}
