using Gallerel.Libraries.Common.Sql.DAL;
using Gallerel.Libraries.Models.Generic.Base.SQL;
using Gallerel.Libraries.Models.Generic.Base.SQL.AvailabilityGroups;

using Microsoft.Data.SqlClient;

namespace Gallerel.Libraries.Common.Sql;

/// <summary>
/// Instance work on the SQL Server a connection string points at: Always On availability groups
/// and DAC registrations. Primary work runs on that connection (a listener leads to the primary),
/// secondary work on each replica's master.
/// </summary>
public class MicrosoftSqlServerManager
{
	private readonly string _connectionString;

	public MicrosoftSqlServerManager(string connectionString)
	{
		_connectionString = connectionString;
	}

	/// <summary>
	/// The group whose listener is the connection's server, or null when it is no listener.
	/// </summary>
	public AvailabilityGroup? GetAvailabilityGroup()
	{
		// The listener's dns_name is the short network name: protocol, port, instance and domain go.
		var host = new ServerInstance(new SqlConnectionStringBuilder(_connectionString).DataSource).GetHostWithoutPortConfig();
		return new MicrosoftSqlServers(_connectionString).SelectAvailabilityGroup(host.Split(':').Last().Split('.')[0]);
	}

	/// <summary>
	/// Full and log backup on the primary; returns the file name the secondaries restore.
	/// </summary>
	public string AvailabilityGroupBackupDatabaseOnPrimary(AvailabilityGroup availabilityGroup, string databaseName, string? backupDirectory, string? backupFilename)
	{
		return new MicrosoftSqlServers(_connectionString).AvailabilityGroupBackupDatabaseOnPrimary(databaseName, backupDirectory, backupFilename);
	}

	public void AvailabilityGroupAddDatabaseOnPrimary(AvailabilityGroup availabilityGroup, string databaseName)
	{
		new MicrosoftSqlServers(_connectionString).AlterAvailabilityGroupAddDatabaseOnPrimary(availabilityGroup.Name, databaseName);
	}

	/// <summary>
	/// Restores the primary's backup WITH NORECOVERY on each manually seeded secondary, moving the
	/// files into that replica's default data and log folders.
	/// </summary>
	public void AvailabilityGroupBackupRestoreDatabaseOnSecondary(AvailabilityGroup availabilityGroup, string databaseName, string? backupDirectory, string? backupFilename)
	{
		foreach (var replica in availabilityGroup.GetSecondaryReplicas().Where(r => r.SeedingMode == SeedingMode.MANUAL))
		{
			var secondary = ForReplica(replica);
			var dataDirectory = secondary.SelectDefaultDataDirectory()?.TrimEnd('\\', '/');
			var logDirectory = secondary.SelectDefaultLogDirectory()?.TrimEnd('\\', '/');

			var move = secondary.SelectBackupFileList(databaseName, backupDirectory, backupFilename)
				.Select(f => $"MOVE N'{Quote(f.LogicalName)}' TO N'{Quote((f.Type == "L" ? logDirectory : dataDirectory) + "\\" + f.PhysicalName?.Substring(f.PhysicalName.LastIndexOfAny(['\\', '/']) + 1))}'")
				.ToList();

			secondary.AvailabilityGroupBackupRestoreDatabaseOnSecondary(databaseName, backupDirectory, backupFilename, move);
		}
	}

	public void AvailabilityGroupAddDatabaseOnSecondary(AvailabilityGroup availabilityGroup, string databaseName)
	{
		foreach (var replica in availabilityGroup.GetSecondaryReplicas().Where(r => r.SeedingMode == SeedingMode.MANUAL))
		{
			ForReplica(replica).AlterAvailabilityGroupAddDatabaseOnSecondary(availabilityGroup.Name, databaseName);
		}
	}

	/// <summary>
	/// msdb is not in the group, so the primary's DAC registration is copied to every secondary.
	/// </summary>
	public void RegisterDacpacOnAllReplicas(AvailabilityGroup availabilityGroup, string databaseName)
	{
		var sysdacInstance = new MicrosoftSqlServers(_connectionString).SelectSysdacInstance(databaseName);

		if (sysdacInstance == null)
		{
			return;
		}

		foreach (var replica in availabilityGroup.GetSecondaryReplicas())
		{
			var secondary = ForReplica(replica);

			if (secondary.SelectSysdacInstance(databaseName) == null)
			{
				secondary.InsertSysdacInstance(sysdacInstance);
			}
			else
			{
				secondary.UpdateSysdacInstance(sysdacInstance);
			}
		}
	}

	/// <summary>
	/// The DAC version registered in msdb for the database, or null when none is.
	/// </summary>
	public Version? GetVersionOfDeployedDacPac(string databaseName)
	{
		var version = new MicrosoftSqlServers(_connectionString).SelectSysdacInstance(databaseName)?.type_version;
		return version == null ? null : new Version(version);
	}

	private static string? Quote(string? value)
	{
		return value?.Replace("'", "''");
	}

	private MicrosoftSqlServers ForReplica(Replica replica)
	{
		return new MicrosoftSqlServers(new SqlConnectionStringBuilder(_connectionString) { DataSource = replica.ServerName, InitialCatalog = "master" }.ConnectionString);
	}
}
