// Replaces the maker's framework (GallaTor.Data): the version of each database, as the deploying program knows it.
using System.Collections.Generic;

namespace GallaTor.Data;

public class VersionDbDictionary : Dictionary<string, int>
{
}
