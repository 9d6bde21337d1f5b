// Upgrades PelroZo on the SQL Server stand-in, with EdeOld's legacy rows loaded from the SQL file named on the
// command line, then prints the version reached, the statements sent to PelroZo and the rows copied.
using Lordaren.Belterex.Data;
using Lordaren.Belterex.Data.Example;
using Lordaren.Core.Data;
using System;

using var edeOld = Deployment.LoadEdeOld(args[0]);
var (services, sqlServer) = Deployment.CreateServices(edeOld);

int version = new PelroZoDataUpgrader(Deployment.KnownVersions(), services).Upgrade();

Console.WriteLine($"PelroZo is at version {version}.");
foreach (var statement in sqlServer.Statements[LordarenDatabases.PelroZo])
{
  Console.WriteLine(statement + Environment.NewLine + "GO");
}
foreach (var (table, rows) in sqlServer.Rows)
{
  Console.WriteLine($"{table}: {rows.Count} rows copied");
}
