// Replaces the maker's framework (Lordaren.Core.Data): the ids of Lordaren's databases.
namespace Lordaren.Core.Data;

public static class LordarenDatabases
{
  public const string PelroZo = "PelroZo";
  public const string EdeOld = "EdeOld";
  public const string InfraElevage = "InfraElevage";
  public const string BelterexIpg = "BelterexIpg";
  public const string Elevage = "Elevage";
}
