// Replaces the maker's framework (GallaTor.Data.Inspection): where a SQL Server database keeps its version.
namespace GallaTor.Data.Inspection;

public static class DatabaseVersionSql
{
  public const string Read =
    "SELECT CONVERT(int, value) FROM sys.extended_properties WHERE class = 0 AND name = N'DatabaseVersion'";

  public const string Write =
    "IF EXISTS (SELECT 1 FROM sys.extended_properties WHERE class = 0 AND name = N'DatabaseVersion')\n" +
    "  EXEC sys.sp_updateextendedproperty @name = N'DatabaseVersion', @value = @version;\n" +
    "ELSE\n" +
    "  EXEC sys.sp_addextendedproperty @name = N'DatabaseVersion', @value = @version;";
}
