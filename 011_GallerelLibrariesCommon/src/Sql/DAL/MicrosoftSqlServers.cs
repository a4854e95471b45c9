/*
 * Runs administrative T-SQL through Dapper against the SQL Server instance named by the base
 * class's connection string. Its tasks are availability group lookup, database existence checks,
 * backup and restore, joining databases to or removing them from an availability group, and
 * reading or writing msdb's sysdac_instances rows. Most methods first append a LogMessage holding
 * the statement text to a private list, then take a connection from GetSqlConnection, run the
 * command and dispose the connection. Callers read that list with GetLogMessage, or take it and
 * reset it with DequeLogMessage. AvailabilityGroupBackupDatabaseOnPrimary returns the base file
 * name it used, which AvailabilityGroupBackupRestoreDatabaseOnSecondary accepts as backupFilename
 * to find the same .bak and .trn pair.
 */
using Dapper;

using Microsoft.Data.SqlClient;

using Gallerel.Libraries.Common.Sql.DAL.Base;
using Gallerel.Libraries.Models.Generic.Base.SQL;
using Gallerel.Libraries.Models.Generic.Base.SQL.AvailabilityGroups;
using Gallerel.Libraries.Models.Generic.Diagnostics;

using System.Data;

namespace Gallerel.Libraries.Common.Sql.DAL;

/// <summary>
/// Class MicrosoftSqlServers.
/// Implements the <see cref="Gallerel.Libraries.Common.Sql.DAL.Base.DataAccess" />
/// </summary>
/// <seealso cref="Gallerel.Libraries.Common.Sql.DAL.Base.DataAccess" />
internal class MicrosoftSqlServers
	: DataAccess
{
	/// <summary>
	/// Collects one LogMessage per logged statement, holding the time, the connection string as
	/// logger and the SQL text. DequeLogMessage replaces the list rather than clearing it.
	/// </summary>
	private List<LogMessage> _sqlQueries = [];

	/// <summary>
	/// Initializes a new instance of the <see cref="MicrosoftSqlServers"/> class.
	/// </summary>
	/// <param name="connectionString">The connection string.</param>
	public MicrosoftSqlServers(string connectionString) : base(connectionString)
	{ }

	/// <summary>
	/// Returns the live list itself, so the caller's reference keeps growing with later statements
	/// until DequeLogMessage swaps in a new list.
	/// </summary>
	internal virtual List<LogMessage> GetLogMessage()
	{
		return _sqlQueries;
	}

	/// <summary>
	/// Hands the current list to the caller and starts an empty one, so messages logged afterwards
	/// go only into the new list and no message is returned by two dequeues.
	/// </summary>
	internal virtual List<LogMessage> DequeLogMessage()
	{
		List<LogMessage> logMnessages = _sqlQueries;
		_sqlQueries = [];

		return logMnessages;
	}

	/// <summary>
	/// Selects the availability group.
	/// </summary>
	/// <param name="listenerName">Name of the listener.</param>
	/// <returns>AvailabilityGroup.</returns>
	internal AvailabilityGroup? SelectAvailabilityGroup(string listenerName)
	{
		// The batch takes the major version as the text before the first dot of ProductVersion
		// (for example '15.0.2000.5' gives 15) and reads IsHadrEnabled. Only when HADR is enabled
		// and the major version is at least 13 does it run the catalog query through sp_executesql
		// with @listenerName bound. Otherwise it returns a zero-row result with matching column
		// names, so the mapping below sees no rows. Rows come ordered by group name, primary
		// replica first, then database name.
		const string agqueryNoVariables = @"DECLARE @tsql NVARCHAR(MAX), @paramDef NVARCHAR(MAX), @agSupport INT, @version NVARCHAR(128)
SET @version = CAST(SERVERPROPERTY('ProductVersion') AS NVARCHAR)
SET @version = CAST(SUBSTRING(@version, 1, CHARINDEX('.', @version) - 1) AS INT)
SELECT @agSupport = CAST(SERVERPROPERTY ('IsHadrEnabled') AS INT)
IF @agSupport = 1 AND @version >= 13
BEGIN
SET @tsql = '
WITH AvailabilityGroup AS(
SELECT
Groups.[group_id] AS [AvailabilityGroupId],
Groups.[name] AS [Name],
Groups.[dtc_support] AS [DtcSupport],
CAST(Listeners.[listener_id] AS UNIQUEIDENTIFIER) AS [ListenerId],
Listeners.[dns_name] AS [DnsName],
Listeners.[port] AS [Port],
Replicas.[replica_id] AS [ReplicaId],
Replicas.[replica_server_name] AS [ServerName],
CASE WHEN  (States.[primary_replica]  = Replicas.[replica_server_name]) THEN CONVERT(BIT, 1) ELSE CONVERT(BIT, 0) END AS [IsPrimary],
Replicas.[availability_mode] AS [AvailabilityMode],
Replicas.[failover_mode] AS [FailoverMode],
Replicas.[primary_role_allow_connections] AS [PrimaryRoleAllowConnections],
Replicas.[secondary_role_allow_connections] AS [SecondaryRoleAllowConnections],
Replicas.[seeding_mode] AS [SeedingMode],
DB.[group_database_id] AS [DatabaseId],
DB.[name] AS [DatabaseName],
ReplicaDB.[is_local] AS [IsLocal],
ReplicaDB.[synchronization_state] AS [SynchronizationState],
ReplicaDB.[synchronization_health] AS [SynchronizationHealth],
ReplicaDB.[database_state] AS [DatabaseState],
ReplicaDB.[is_suspended] AS [IsSuspended],
ReplicaDB.[suspend_reason] AS [SuspendedReason]
FROM [master].[sys].[availability_groups] Groups
INNER JOIN [master].[sys].[availability_group_listeners] Listeners ON Groups.group_id = Listeners.group_id
INNER JOIN [master].[sys].[availability_replicas] Replicas ON Groups.group_id = Replicas.group_id
INNER JOIN [master].[sys].[dm_hadr_availability_group_states] States ON Groups.group_id = States.group_id
LEFT JOIN [master].[sys].[dm_hadr_database_replica_states] ReplicaDB ON Replicas.replica_id = ReplicaDB.replica_id
LEFT JOIN [master].[sys].[databases] DB ON ReplicaDB.database_id = DB.database_id
WHERE Listeners.dns_name = @listenerName
)
SELECT * FROM AvailabilityGroup ORDER BY [Name] ASC, [IsPrimary] DESC, [DatabaseName]'
SET @paramDef='@listenerName NVARCHAR(MAX)'
EXEC sp_executesql @tsql, @paramDef, @listenerName
END
ELSE
BEGIN
WITH AvailabilityGroup AS(
SELECT
NULL AS [AvailabilityGroupId],
NULL AS [Name],
NULL AS [DtcSupport],
NULL AS [ListenerId],
NULL AS [DnsName],
NULL AS [Port],
NULL AS [ReplicaId],
NULL AS [ServerName],
NULL AS [IsPrimary],
NULL AS [AvailabilityMode],
NULL AS [FailoverMode],
NULL AS [PrimaryRoleAllowConnections],
NULL AS [SecondaryRoleAllowConnections],
NULL AS [DatabaseId],
NULL AS [DatabaseName],
NULL AS [IsLocal],
NULL AS [SynchronizationState],
NULL AS [SynchronizationHealth],
NULL AS [DatabaseState],
NULL AS [IsSuspended],
NULL AS [SuspendedReason]
)
SELECT TOP 0 * FROM AvailabilityGroup
END";

		// Bound to the outer batch, which forwards it to sp_executesql as the inner query's
		// parameter.
		var sqlParameters = new DynamicParameters();
		sqlParameters.Add("@listenerName", listenerName);

		// Happily do queue
		this._sqlQueries.Add(new()
		{
			date = DateTime.Now,
			logger = this.connectionString,
			message = "DECLARE @listenerName VARCHAR(MAX) = '" + listenerName + "'" +
						Environment.NewLine + Environment.NewLine +
						agqueryNoVariables
		});

		// Holds the group being built across rows. The mapping lambda closes over this variable,
		// so every row reads and updates the same aggregate.
		AvailabilityGroup? Aggregate = null;

		using (SqlConnection conn = this.GetSqlConnection())
		{
			// Dapper splits each row at ListenerId, ReplicaId and DatabaseId into four objects,
			// and the columns before ListenerId feed AvailabilityGroup. The lambda's return values
			// are discarded, and the result is read from Aggregate once the query ends.
			conn.Query<AvailabilityGroup, Listener, Replica, Database, AvailabilityGroup>(agqueryNoVariables,
				(ag, l, r, db) =>
				{
					// A different group id replaces the aggregate with the new row's group and
					// empty lists, so the method returns the group from the last rows read.
					if (Aggregate == null || Aggregate.AvailabilityGroupId != ag.AvailabilityGroupId)
					{
						Aggregate = ag;
						Aggregate.Listeners = [];
						Aggregate.Replicas = [];
					}

					// The joins give one row per listener, replica and database combination, so
					// each row repeats the listener columns. A listener is added only if its
					// ListenerId is not yet present.
					if (l != null && !Aggregate.Listeners.Any(cl => cl.ListenerId == l.ListenerId))
					{
						Aggregate.Listeners.Add(l);
					}

					if (r != null)
					{
						// Finds the replica already collected for this ReplicaId, so the rows for
						// one replica, one per database, merge into a single Replica.
						Replica? cr = Aggregate.Replicas.FirstOrDefault(cr => cr.ReplicaId == r.ReplicaId);

						if (cr == null)
						{
							// A new replica gets its own list. db is null when the left joins find
							// no database state for the replica, which leaves that replica with an
							// empty list.
							r.Databases = [];
							if (db != null)
							{
								r.Databases.Add(db);
							}
							Aggregate.Replicas.Add(r);
						}
						else if (db != null && !cr.Databases.Any(rdb => rdb.DatabaseId == db.DatabaseId))
						{
							// Adds the database to an existing replica unless one with that
							// DatabaseId is already there, as happens when several listeners
							// repeat the same replica rows.
							cr.Databases.Add(db);
						}
					}

					return Aggregate;
				}, sqlParameters,
				commandType: CommandType.Text,
				splitOn: "ListenerId,ReplicaId,DatabaseId");
		}

		// Null when no rows came back: HADR disabled, major version below 13, or no listener with
		// that DNS name.
		return Aggregate;
	}

	/// <summary>
	/// Determines whether this instance can connect.
	/// </summary>
	/// <returns><c>true</c> if this instance can connect; otherwise, <c>false</c>.</returns>
	internal bool CanConnect()
	{
		// The result reflects only whether GetSqlConnection returns and the connection disposes
		// without throwing. No query is sent, and any exception counts as false.
		try
		{
			using SqlConnection conn = this.GetSqlConnection();
			return true;
		}
		catch
		{
			return false;
		}
	}

	/// <summary>
	/// Availabilities the group backup database on secondary.
	/// </summary>
	/// <param name="databaseName">Name of the database.</param>
	/// <param name="backupDirectory">The backup directory.</param>
	/// <param name="backupFilename">The backup filename.</param>
	/// <param name="move">The move.</param>
	internal void AvailabilityGroupBackupRestoreDatabaseOnSecondary(string databaseName, string? backupDirectory, string? backupFilename, List<string> move)
	{
		// A null directory becomes the registry backup directory read on this server, so the
		// restore looks in the path configured on this instance itself.
		if (backupDirectory == null)
		{
			backupDirectory = this.SelectDefaultBackupDirectory();
		}

		if (backupFilename == null)
		{
			// Without an explicit name the restore expects <databaseName>.bak and .trn. The
			// primary backup's default name is timestamped, so its returned name must be passed in
			// to find those files.
			backupFilename = databaseName;
		}

		// Directory and file name sit inside a T-SQL string literal, so single quotes are doubled;
		// for example O'Hara becomes O''Hara.
		backupDirectory = backupDirectory.Replace("'", "''");
		backupFilename = backupFilename.Replace("'", "''");
		// The name is placed inside [ ], so brackets are stripped rather than escaped; for example
		// my]db becomes mydb.
		databaseName = databaseName.Replace("[", "").Replace("]", "");

		var movefiles = "";
		// The caller's list is left as it is. Each entry is preceded by ",\r\n", so the MOVE
		// clauses follow NORECOVERY. For example ["MOVE 'a' TO 'x'"] gives ",\r\nMOVE 'a' TO 'x'".
		// An empty list adds nothing.
		if (move.Count > 0)
		{
			movefiles = string.Concat(move.Select(m => ",\r\n" + m));
		}

		// Both restores use NORECOVERY, which leaves the database restoring so the log can be
		// applied and the database can later join the group. REPLACE overwrites an existing
		// database of that name.
		var sql = $@"
RESTORE DATABASE [{databaseName}] FROM DISK = '{backupDirectory}\{backupFilename}.bak' WITH REPLACE, NORECOVERY{movefiles};
WAITFOR DELAY '00:00:01.000'
RESTORE LOG [{databaseName}] FROM DISK = '{backupDirectory}\{backupFilename}.trn' WITH REPLACE, NORECOVERY
WAITFOR DELAY '00:00:01.000'
";

		// Happily do queue
		this._sqlQueries.Add(new()
		{
			date = DateTime.Now,
			logger = this.connectionString,
			message = sql
		});

		using SqlConnection conn = this.GetSqlConnection();
		// Runs both restores as one batch with no parameters, since every value is already
		// inlined.
		conn.Execute(sql, commandType: CommandType.Text);
	}

	internal bool CheckIfDatabaseExists(string databaseName)
	{
		using SqlConnection conn = this.GetSqlConnection();

		// COUNT(1) returns exactly one row, so First() below has a row to read even when no
		// database matches, and the count is 0.
		var query = "SELECT COUNT(1) FROM sys.databases WHERE name = @databaseName";

		var sqlParameters = new DynamicParameters();
		sqlParameters.Add("@databaseName", databaseName);

		// Happily do queue
		this._sqlQueries.Add(new()
		{
			date = DateTime.Now,
			logger = this.connectionString,
			message = "DECLARE @databaseName VARCHAR(MAX) = '" + databaseName + "'" +
						Environment.NewLine + Environment.NewLine +
						query
		});

		return conn.Query<int>(query, sqlParameters, commandType: CommandType.Text).First() > 0;
	}

	internal SysdacInstance? SelectSysdacInstance(string databaseName)
	{
		// Reads the columns that SysdacInstance maps by name, filtered on instance_name.
		var query = "SELECT type_name,instance_id, " +
						"instance_name,type_version,description,type_stream " +
						"FROM [msdb].[dbo].[sysdac_instances] WHERE instance_name = @databaseName";

		var sqlParameters = new DynamicParameters();
		sqlParameters.Add("@databaseName", databaseName);

		// Happily do queue
		this._sqlQueries.Add(new()
		{
			date = DateTime.Now,
			logger = this.connectionString,
			message = "DECLARE @databaseName VARCHAR(MAX) = '" + databaseName + "'" +
						Environment.NewLine + Environment.NewLine +
						query
		});

		using SqlConnection conn = this.GetSqlConnection();
		// Null when no row has that instance_name. If several match, the first row returned is
		// used, with no ORDER BY to fix which.
		return conn.Query<SysdacInstance>(query, sqlParameters, commandType: CommandType.Text).FirstOrDefault();
	}

	internal void UpdateSysdacInstance(SysdacInstance sysdacInstance)
	{
		// Only type_version changes. Every row with that instance_name is updated, and nothing
		// happens if none match.
		var query = "UPDATE [msdb].[dbo].[sysdac_instances] SET [type_version] = @type_version WHERE instance_name = @instance_name";

		var sqlParameters = new DynamicParameters();
		sqlParameters.Add("@instance_name", sysdacInstance.instance_name);
		sqlParameters.Add("@type_version", sysdacInstance.type_version);

		// Happily do queue
		this._sqlQueries.Add(new()
		{
			date = DateTime.Now,
			logger = this.connectionString,
			message = $"DECLARE @instance_name VARCHAR(MAX) = '{sysdacInstance.instance_name}" +
						Environment.NewLine +
						"@type_version VARCHAR(MAX) = '" + sysdacInstance.type_version + "'" +
						Environment.NewLine + Environment.NewLine +
						query
		});

		using SqlConnection conn = this.GetSqlConnection();
		conn.Execute(query, sqlParameters, commandType: CommandType.Text);
	}

	internal void InsertSysdacInstance(SysdacInstance sysdacInstance)
	{
		var sqlParameters = new DynamicParameters();
		sqlParameters.Add("@type_name", sysdacInstance.type_name);
		sqlParameters.Add("@instance_id", sysdacInstance.instance_id);
		sqlParameters.Add("@instance_name", sysdacInstance.instance_name);
		sqlParameters.Add("@type_version", sysdacInstance.type_version);
		sqlParameters.Add("@description", sysdacInstance.description);
		sqlParameters.Add("@type_stream", sysdacInstance.type_stream);

		using SqlConnection conn = this.GetSqlConnection();
		// Calls sp_sysdac_add_instance with all six properties as named parameters. Unlike the
		// other writes, this call adds nothing to the log list.
		conn.Execute("sp_sysdac_add_instance", sqlParameters, commandType: CommandType.StoredProcedure);
	}

	internal string? SelectServerproperty(string name)
	{
		// The property name is bound as a parameter. An unknown name makes SERVERPROPERTY return
		// NULL, which gives null here.
		var query = "SELECT SERVERPROPERTY(@name)";

		var sqlParameters = new DynamicParameters();
		sqlParameters.Add("@name", name);

		using SqlConnection conn = this.GetSqlConnection();
		return conn.Query<string>(query, sqlParameters, commandType: CommandType.Text).FirstOrDefault();
	}

	internal string? SelectDefaultBackupDirectory()
	{
		// xp_instance_regread resolves the MSSQLServer key for this instance and writes
		// BackupDirectory into @path. The 'no_output' argument suppresses its own result set, so
		// only SELECT @path comes back.
		var query = @"DECLARE @path NVARCHAR(4000)
EXEC master.dbo.xp_instance_regread 
N'HKEY_LOCAL_MACHINE', 
N'Software\Microsoft\MSSQLServer\MSSQLServer',N'BackupDirectory', 
@path OUTPUT,  
'no_output'

SELECT @path";

		this._sqlQueries.Add(new()
		{
			date = DateTime.Now,
			logger = this.connectionString,
			message = query
		});

		using SqlConnection conn = this.GetSqlConnection();
		// Null when the registry value is not set, because @path then stays NULL.
		return conn.Query<string>(query, commandType: CommandType.Text).FirstOrDefault();
	}

	internal string? SelectDefaultDataDirectory()
	{
		// Both directory lookups go through SelectServerproperty, so neither adds a message to the
		// log list.
		return this.SelectServerproperty("InstanceDefaultDataPath");
	}

	internal string? SelectDefaultLogDirectory()
	{
		return this.SelectServerproperty("InstanceDefaultLogPath");
	}

	internal List<FileListTable> SelectBackupFileList(string databaseName, string? backupDirectory, string? backupFilename)
	{
		// Applies the same defaults and quote doubling as the secondary restore, so for the same
		// arguments it reads the same .bak file that the restore uses.
		if (backupDirectory == null)
		{
			backupDirectory = this.SelectDefaultBackupDirectory();
		}

		if (backupFilename == null)
		{
			backupFilename = databaseName;
		}

		backupDirectory = backupDirectory.Replace("'", "''");
		backupFilename = backupFilename.Replace("'", "''");

		// The N prefix makes the path a Unicode literal. FILELISTONLY lists the backup's data and
		// log files, one row each, without restoring anything.
		var query = $@"RESTORE FILELISTONLY FROM DISK = N'{backupDirectory}\{backupFilename}.bak' WITH NOUNLOAD";

		// Happily do queue
		this._sqlQueries.Add(new()
		{
			date = DateTime.Now,
			logger = this.connectionString,
			message = query
		});

		using SqlConnection conn = this.GetSqlConnection();
		// ToList materialises every row before the connection is disposed.
		return conn.Query<FileListTable>(query, commandType: CommandType.Text).ToList();
	}

	/// <summary>
	/// Availabilities the group backup database on primary.
	/// </summary>
	/// <param name="databaseName">Name of the database.</param>
	/// <param name="backupDirectory">The backup directory.</param>
	/// <param name="backupFilename">The backup filename.</param>
	internal string AvailabilityGroupBackupDatabaseOnPrimary(string databaseName, string? backupDirectory, string? backupFilename)
	{
		if (backupDirectory == null)
		{
			backupDirectory = this.SelectDefaultBackupDirectory();
		}

		if (backupFilename == null)
		{
			// HHmmss_f gives hours, minutes, seconds and tenths; for example 14:05:09.3 gives
			// 140509_3, so the default name looks like Sales_140509_3.
			var time = DateTime.Now.ToString("HHmmss_f");
			backupFilename = databaseName + "_" + time;
		}

		backupDirectory = backupDirectory.Replace("'", "''");
		// Only the copy used in SQL is escaped, so backupFilename keeps its original text for the
		// return value.
		var escapedFilename = backupFilename.Replace("'", "''");
		databaseName = databaseName.Replace("[", "").Replace("]", "");

		// A full backup followed by a log backup, to files sharing one base name. This is the .bak
		// and .trn pair that the secondary restore reads.
		var sql = $@"
BACKUP DATABASE [{databaseName}] TO DISK = '{backupDirectory}\{escapedFilename}.bak'
WAITFOR DELAY '00:00:01.000'
BACKUP LOG [{databaseName}] TO DISK = '{backupDirectory}\{escapedFilename}.trn'
WAITFOR DELAY '00:00:01.000'
";

		this._sqlQueries.Add(new()
		{
			date = DateTime.Now,
			logger = this.connectionString,
			message = sql
		});

		// An exception from Execute propagates, so a name is returned only after both backups have
		// run.
		using (SqlConnection conn = this.GetSqlConnection())
		{
			conn.Execute(sql, commandType: CommandType.Text);
		}

		// Returns the file name unescaped. Callers pass it back as backupFilename for the
		// secondary restore, which escapes it itself.
		return backupFilename;
	}

	internal void AlterAvailabilityGroupAddDatabaseOnPrimary(string availabilityGroupName, string databaseName)
	{
		// Both names are placed inside [ ] in the statement, so their brackets are stripped.
		availabilityGroupName = availabilityGroupName.Replace("[", "").Replace("]", "");
		databaseName = databaseName.Replace("[", "").Replace("]", "");

		// Adds the database to the group on the primary. The restored copy on a secondary is
		// joined separately with AlterAvailabilityGroupAddDatabaseOnSecondary.
		var sql = $@"USE [master]
ALTER AVAILABILITY GROUP [{availabilityGroupName}] ADD DATABASE [{databaseName}]";

		this._sqlQueries.Add(new()
		{
			date = DateTime.Now,
			logger = this.connectionString,
			message = sql
		});

		using SqlConnection conn = this.GetSqlConnection();
		conn.Execute(sql, commandType: CommandType.Text);
	}

	/// <summary>
	/// Joins the database to the availability group on the secondary replica.
	/// </summary>
	/// <param name="availabilityGroupName">Name of the availability group.</param>
	/// <param name="databaseName">Name of the database.</param>
	internal void AlterAvailabilityGroupAddDatabaseOnSecondary(string availabilityGroupName, string databaseName)
	{
		availabilityGroupName = availabilityGroupName.Replace("[", "").Replace("]", "");
		databaseName = databaseName.Replace("[", "").Replace("]", "");

		// SET HADR AVAILABILITY GROUP joins this replica's copy, restored WITH NORECOVERY, to the
		// named group.
		var sql = $@"USE [master]
ALTER DATABASE [{databaseName}] SET HADR AVAILABILITY GROUP = [{availabilityGroupName}]";

		this._sqlQueries.Add(new()
		{
			date = DateTime.Now,
			logger = this.connectionString,
			message = sql
		});

		using SqlConnection conn = this.GetSqlConnection();
		conn.Execute(sql, commandType: CommandType.Text);
	}

	/// <summary>
	/// Availabilities the group remove database on primary.
	/// </summary>
	/// <param name="databaseName">Name of the database.</param>
	internal void AlterAvailabilityGroupRemoveDatabaseOnPrimary(string availabilityGroupName, string databaseName)
	{
		availabilityGroupName = availabilityGroupName.Replace("[", "").Replace("]", "");
		databaseName = databaseName.Replace("[", "").Replace("]", "");

		// Removing at the primary names both the group and the database. The secondary removal
		// needs only the database name.
		var sql = $@"USE [master]
ALTER AVAILABILITY GROUP [{availabilityGroupName}] REMOVE DATABASE [{databaseName}]";

		this._sqlQueries.Add(new()
		{
			date = DateTime.Now,
			logger = this.connectionString,
			message = sql
		});

		using SqlConnection conn = this.GetSqlConnection();
		conn.Execute(sql, commandType: CommandType.Text);
	}

	/// <summary>
	/// Availabilities the group remove database on secondary.
	/// </summary>
	internal void AlterAvailabilityGroupRemoveDatabaseOnSecondary(string databaseName)
	{
		databaseName = databaseName.Replace("[", "").Replace("]", "");

		// SET HADR OFF detaches only this replica's copy of the database from its group, so no
		// group name is needed.
		var sql = "USE [master]" + Environment.NewLine +
				  "ALTER DATABASE [" + databaseName + "] SET HADR OFF";

		this._sqlQueries.Add(new()
		{
			date = DateTime.Now,
			logger = this.connectionString,
			message = sql
		});

		using SqlConnection conn = this.GetSqlConnection();
		conn.Execute(sql, commandType: CommandType.Text);
	}
}
