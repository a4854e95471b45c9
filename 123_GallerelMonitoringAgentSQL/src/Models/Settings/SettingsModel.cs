/*
 * Holds the agent's settings (environment, debug flag, version, culture, Applications and the SQL
 * Server, Azure SQL and PostgreSQL targets) and checks them for consistency. IsValidConfiguration
 * starts a fresh error list, requires at least one Application, then checks each kind of target in
 * turn, adding an Error for duplicates, ApplicationIds not found in Applications, connection
 * strings that cannot be parsed, bad times and blank commands. Most checks keep going so that one
 * call can report many problems. While it validates, it also writes each connection's
 * ApplicationId into that connection's Job, Backup, SizeCheck and SSIS projects, so the call
 * changes the settings it checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using System.Data.SqlClient;

namespace Gallerel.MonitoringAgent.SQL.Models.Settings
{
  public class SettingsModel
  {
    /// <summary>
    /// Only Applications and Connections start as empty lists. AzureSqlDatabases and
    /// PostgreSqlDatabases stay null unless they are assigned, which is why validation checks them
    /// for null before use.
    /// </summary>
    public SettingsModel()
    {
      Applications = new List<Gallerel.Libraries.Contracts.DataContracts.Application>();
      Connections = new List<Connection>();
    }

    public string Environment { get; set; }

    public bool Debug { get; set; }

    public string Version { get; set; }

    public string CultureInfo { get; set; }

    public List<Gallerel.Libraries.Contracts.DataContracts.Application> Applications { get; set; }

    public List<Connection> Connections { get; set; }

	public List<AzureSqlDatabase> AzureSqlDatabases { get; set; }

	public List<PostgreSqlDatabase> PostgreSqlDatabases { get; set; }

	/// <summary>
	/// Returns true only when no Error was collected. It stops early only when Applications is
	/// empty, or when a connection's Job or Backup validation returns false. In that case the
	/// errors list holds everything found up to that point.
	/// </summary>
	public bool IsValidConfiguration(out List<Error> errors)
	{
		// The same flag is reused for each duplicate test and for the Job and Backup results, so
		// its value only matters directly after it is assigned.
		var result = false;

		errors = new List<Error>();

		// Every later check looks up ApplicationIds in Applications, so with none defined all of
		// them would fail. Validation stops here with this single error.
		if (Applications == null || Applications.Count == 0)
		{
			errors.Add(new Error { Code = "APP-001", Title = "Configuration error", Message = "No Applications are defined. You must associate all configurations with an Application. Add one or more Applications and retry the operation." });
			return false;
		}

		// Entries with a null or empty Name are skipped. The rest are grouped by name, and the
		// test fails if any group has more than one entry. For example, names A, A and B give
		// groups A(2) and B(1), which raises APP-002 once no matter how many names repeat.
		result = Applications.Where(t => !string.IsNullOrEmpty(t.Name)).GroupBy(x => x.Name).Any(g => g.Count() > 1);
		if (result)
		{
			errors.Add(new Error { Code = "APP-002", Title = "Duplicate error", Message = "Duplicates of Applications (Name) are not allowed. Make sure to set unique names" });
		}

		// Ids are compared by their formatted text. Two Applications that both have ApplicationId
		// 5 form one group of two and raise APP-003 once.
		result = Applications.Where(t => !string.IsNullOrEmpty(string.Format("{0}", t.ApplicationId))).GroupBy(x => string.Format("{0}", x.ApplicationId)).Any(g => g.Count() > 1);
		if (result)
		{
			errors.Add(new Error { Code = "APP-003", Title = "Duplicate error", Message = "Duplicates of Applications (ApplicationId) are not allowed. Make sure to set unique Ids" });
		}

		// A null or empty Connections list skips every SQL Server check, including the Job,
		// Backup, SSIS and statement checks.
		if (Connections != null && Connections.Count > 0)
		{
			result =
			Connections.Where(t => !string.IsNullOrEmpty(t.Name))
			.GroupBy(x => x.Name)
			.Any(g => g.Count() > 1);

			if (result)
			{
				errors.Add(new Error { Code = "SQL-DUPLICATE-001", Title = "Duplicate error", Message = "Duplicates are not allowed. Make sure to set a unique name for each SQL Server configuration" });
			}

			result =
			Connections.Where(t => !string.IsNullOrEmpty(t.ConnectionString))
			.GroupBy(x => x.ConnectionString)
			.Any(g => g.Count() > 1);

			if (result)
			{
				errors.Add(new Error { Code = "SQL-DUPLICATE-002", Title = "Duplicate error", Message = "Duplicates are not allowed. Make sure to set a unique connection string for each SQL Server configuration" });
			}

			// Each connection needs its own ApplicationId. Two connections that both use 3 raise
			// SQL-DUPLICATE-003 once.
			result =
			Connections.Where(t => !string.IsNullOrEmpty(t.ApplicationId.ToString()))
			.GroupBy(x => x.ApplicationId.ToString())
			.Any(g => g.Count() > 1);

			if (result)
			{
				errors.Add(new Error { Code = "SQL-DUPLICATE-003", Title = "Duplicate error", Message = "Duplicates are not allowed. Make sure to set a unique ApplicationId for each SQL Server configuration" });
			}

			foreach (var connection in Connections)
			{
				// The connection's ApplicationId must match the ApplicationId of some Application,
				// otherwise SQL-001 names both the connection and the missing id.
				if (!Applications.Any(cus => cus.ApplicationId == connection.ApplicationId))
				{
					errors.Add(new Error { Code = "SQL-001", Title = "Mismatch", Message = string.Format("'SQL Server configuration '{0}' is configured to use ApplicationId '{1}' which does not exists in the Applications collection", connection.Name, connection.ApplicationId) });
				}

				try
				{
					// The builder is used only to parse the string and is then discarded. A string
					// it rejects throws, and the exception is turned into SQLAPP01 instead of
					// ending validation.
					var sb = new SqlConnectionStringBuilder(connection.ConnectionString);
				}
				catch (Exception)
				{
					errors.Add(new Error { Code = "SQLAPP01", Title = "Invalid format", Message = "The Connection string is invalid for '" + connection.Name + "'." });
				}

				if (connection.Job == null)
				{
					errors.Add(new Error { Code = "SQLJ01", Title = "Invalid configuration", Message = "No Job configuration exists, please add at least one connection." });
				}
				else
				{
					// The job takes the connection's ApplicationId, overwriting any value it had,
					// before it is validated with the same Applications and connection.
					connection.Job.ApplicationId = connection.ApplicationId;

					result = connection.Job.IsValid(errors, Applications, connection);

					// A false result from the job ends validation for all remaining connections
					// and targets, returning false with the errors gathered so far.
					if (!result)
					{
						return result;
					}
				}

				if (connection.Backup == null)
				{
					errors.Add(new Error { Code = "SQLB01", Title = "Invalid backup configuration", Message = "No backup configuration exists, please add at least one backup." });
				}
				else
				{
					// As with the job, the backup gets the connection's ApplicationId first, and a
					// false result from its validation returns immediately.
					connection.Backup.ApplicationId = connection.ApplicationId;

					result = connection.Backup.IsValid(errors, Applications, connection);

					if (!result)
					{
						return result;
					}
				}

				if (connection.SizeCheck != null)
				{
					// After this assignment the following lookup tests the connection's own
					// ApplicationId, so SCSQL-002 appears exactly when SQL-001 did for this
					// connection.
					connection.SizeCheck.ApplicationId = connection.ApplicationId;

					if (!Applications.Any(cus => cus.ApplicationId == connection.SizeCheck.ApplicationId))
					{
						errors.Add(new Error { Code = "SCSQL-002", Title = "Mismatch", Message = string.Format("SQL Server global Size Check configuration is configured to use ApplicationId '{0}' which does not exists in the Applications collection", connection.SizeCheck.ApplicationId) });
					}

					// Each per-database size check keeps its own ApplicationId, which is not
					// overwritten, so each one is looked up separately and reported with its
					// DatabaseName.
					foreach (var check in connection.SizeCheck.SpecificSizeChecks)
					{
						if (!Applications.Any(cus => cus.ApplicationId == check.ApplicationId))
						{
							errors.Add(new Error { Code = "SCSQL-003", Title = "Mismatch", Message = string.Format("SQL Server connection '{0}' specific SQL Size Check configuration '{1}' is configured to use ApplicationId '{2}' which does not exists in the Applications collection", connection.Name, check.DatabaseName, check.ApplicationId) });
						}
					}
				}

				if (connection.SSIS != null)
				{
					// The parsed value is never used. The parse is done only to test whether
					// ClearDateTime can be read as a date.
					var parsedDateTime = DateTime.MinValue;

					foreach (var project in connection.SSIS.SSISProjects)
					{
						// Every SSIS project of the connection is stamped with the connection's
						// ApplicationId, whatever it held before.
						project.ApplicationId = connection.ApplicationId;

						// A blank ClearDateTime is allowed and skipped. Otherwise
						// DateTime.TryParse must accept it under the current culture, or
						// SSISDT-001 is added.
						if (!string.IsNullOrWhiteSpace(project.ClearDateTime))
						{
							if (!DateTime.TryParse(project.ClearDateTime, out parsedDateTime))
							{
								errors.Add(new Error { Code = "SSISDT-001", Title = "Invalid", Message = "SQL Server '" + connection.Name + "' for SSIS has invalid 'Clear Date Time' ('" + project.ClearDateTime + "') for project='" + project.ProjectName + "', folder='" + project.FolderName + "'" });
							}
						}

						// Projects with no time configuration, or with no intervals, get no
						// interval checks.
						if (project.TimeConfiguration != null && project.TimeConfiguration.Intervals != null && project.TimeConfiguration.Intervals.Count > 0)
						{
							TimeSpan parsedTimeSpan;

							foreach (var interval in project.TimeConfiguration.Intervals)
							{
								// Default and Floating intervals need no extra fields.
								// FloatingMultipleDays must also have a FloatingTimeSpan that
								// parses and at least one selected day.
								switch (interval.Type)
								{
								case PartialIntervalType.Default:
									break;
								case PartialIntervalType.Floating:
									break;
								case PartialIntervalType.FloatingMultipleDays:
									if (!TimeSpan.TryParse(interval.FloatingTimeSpan, out parsedTimeSpan))
									{
										errors.Add(new Error { Code = "SSISDT-003", Title = "Invalid", Message = "SQL Server '" + connection.Name + "' for SSIS partial interval '" + interval.DisplayName + "' has invalid 'Floating interval' ('" + interval.FloatingTimeSpan + "') for project='" + project.ProjectName + "', folder='" + project.FolderName + "'" });
									}
									if (string.IsNullOrWhiteSpace(interval.DaysOfWeek.Selected))
									{
										errors.Add(new Error { Code = "SSISDT-004", Title = "Invalid", Message = "SQL Server '" + connection.Name + "' for SSIS partial interval '" + interval.DisplayName + "' has no 'Days' selected for project='" + project.ProjectName + "', folder='" + project.FolderName + "'" });
									}
									break;
								}

								// Every interval type, whatever its Type, must have Start and End
								// times that TimeSpan.TryParse accepts, such as 08:30 or
								// 1.02:00:00 (one day, two hours).
								if (!TimeSpan.TryParse(interval.Start.Time, out parsedTimeSpan))
								{
									errors.Add(new Error { Code = "SSISDT-002", Title = "Invalid", Message = "SQL Server '" + connection.Name + "' for SSIS partial interval '" + interval.DisplayName + "' has invalid 'Start time' ('" + interval.Start.Time + "') for project='" + project.ProjectName + "', folder='" + project.FolderName + "'" });
								}
								if (!TimeSpan.TryParse(interval.End.Time, out parsedTimeSpan))
								{
									errors.Add(new Error { Code = "SSISDT-003", Title = "Invalid", Message = "SQL Server '" + connection.Name + "' for SSIS partial interval '" + interval.DisplayName + "' has invalid 'End time' ('" + interval.End.Time + "') for project='" + project.ProjectName + "', folder='" + project.FolderName + "'" });
								}
							}
						}
					}
				}

				// Each statement on the connection is checked for a known ApplicationId and for a
				// non-blank ExecuteCommand.
				foreach (var statement in connection.SqlStatements)
				{
					if (!Applications.Any(cus => cus.ApplicationId == statement.ApplicationId))
					{
						errors.Add(new Error { Code = "ASQL-002", Title = "Mismatch", Message = string.Format("SQL Server SQL Statement configuration '{0}' is configured to use ApplicationId '{1}' which does not exists in the Applications collection", statement.DisplayName, statement.ApplicationId) });
					}

					if (string.IsNullOrWhiteSpace(statement.ExecuteCommand))
					{
						errors.Add(new Error { Code = "ASQL-003", Title = "Mismatch", Message = "SQL Server SQL Statement configuration '" + statement.DisplayName + "' does not contain any definition of work to be performed which is invalid" });
					}
				}
			}
		}

		// Azure databases are validated independently of the SQL Server connections. Duplicate
		// connection strings and duplicate names are tested across all of them, ignoring empty
		// values.
		if (AzureSqlDatabases != null && AzureSqlDatabases.Count > 0)
		{
			result =
			AzureSqlDatabases.Where(t => !string.IsNullOrEmpty(t.ConnectionString))
			.GroupBy(x => x.ConnectionString)
			.Any(g => g.Count() > 1);

			if (result)
			{
				errors.Add(new Error { Code = "ASQL-DUPLICATE-002", Title = "Duplicate error", Message = "Duplicates are not allowed. Make sure to set unique connection strings for Azure SQL Server configurations" });
			}

			result =
			AzureSqlDatabases.Where(t => !string.IsNullOrEmpty(t.Name))
			.GroupBy(x => x.Name)
			.Any(g => g.Count() > 1);

			if (result)
			{
				errors.Add(new Error { Code = "ASQL-DUPLICATE-001", Title = "Duplicate error", Message = "Duplicates are not allowed. Make sure to set unique names for Azure SQL Server configurations" });
			}

			// Each Azure database is checked for a known ApplicationId and a connection string the
			// SqlConnectionStringBuilder can parse. Both failures are recorded as errors, and
			// validation continues to the next database.
			foreach (var database in AzureSqlDatabases)
			{
				if (!Applications.Any(cus => cus.ApplicationId == database.ApplicationId))
				{
					errors.Add(new Error { Code = "ASQL-001", Title = "Mismatch", Message = string.Format("'Azure database configuration '{0}' is configured to use ApplicationId '{1}' which does not exists in the Applications collection", database.Name, database.ApplicationId) });
				}

				try
				{
					var sb = new SqlConnectionStringBuilder(database.ConnectionString);
				}
				catch (Exception)
				{
					errors.Add(new Error { Code = "ASQLCONN01", Title = "Invalid format", Message = "The Connection string is invalid for Azure database configuration '" + database.Name + "'." });
				}

				// Statements are optional here. When present, their DisplayNames must be unique,
				// and each must have a known ApplicationId and a non-blank ExecuteCommand.
				if (database.SqlStatements != null && database.SqlStatements.Count > 0)
				{
					result =
					database.SqlStatements.Where(t => !string.IsNullOrEmpty(t.DisplayName))
					.GroupBy(x => x.DisplayName)
					.Any(g => g.Count() > 1);

					if (result)
					{
						errors.Add(new Error { Code = "ASQL-DUPLICATE-002", Title = "Duplicate error", Message = "Duplicates of SQL Statements (DisplayName) are not allowed. Make sure to set unique names" });
					}

					foreach (var statement in database.SqlStatements)
					{
						if (!Applications.Any(cus => cus.ApplicationId == statement.ApplicationId))
						{
							errors.Add(new Error { Code = "ASQL-002", Title = "Mismatch", Message = string.Format("Azure database SQL Statement configuration '{0}' is configured to use ApplicationId '{1}' which does not exists in the Applications collection", statement.DisplayName, statement.ApplicationId) });
						}

						if (string.IsNullOrWhiteSpace(statement.ExecuteCommand))
						{
							errors.Add(new Error { Code = "ASQL-003", Title = "Mismatch", Message = "Azure database SQL Statement configuration '" + statement.DisplayName + "' does not contain any definition of work to be performed which is invalid" });
						}
					}
				}				
			}
		}

		// For PostgreSQL only the names are tested for duplicates across databases, and empty
		// names are ignored.
		if (PostgreSqlDatabases != null && PostgreSqlDatabases.Count > 0)
		{
			result = PostgreSqlDatabases.Where(t => !string.IsNullOrEmpty(t.Name)).GroupBy(x => x.Name).Any(g => g.Count() > 1);
			if (result)
			{
				errors.Add(new Error { Code = "PSQL-DUPLICATE-001", Title = "Duplicate error", Message = "Duplicates are not allowed. Make sure to set unique names for PostgreSQL Server configurations" });
			}

			foreach (var database in PostgreSqlDatabases)
			{
				// A database with no statements gets no further checks, including the check of its
				// own ApplicationId.
				if (database.SqlStatements != null && database.SqlStatements.Count > 0)
				{
					if (!Applications.Any(cus => cus.ApplicationId == database.ApplicationId))
					{
						errors.Add(new Error { Code = "PSQL-001", Title = "Mismatch", Message = string.Format("'PostgreSQL configuration '{0}' is configured to use ApplicationId '{1}' which does not exists in the Applications collection", database.Name, database.ApplicationId) });
					}

					result = database.SqlStatements.Where(t => !string.IsNullOrEmpty(t.DisplayName)).GroupBy(x => x.DisplayName).Any(g => g.Count() > 1);
					if (result)
					{
						errors.Add(new Error { Code = "PSQL-DUPLICATE-002", Title = "Duplicate error", Message = "Duplicates of SQL Statements (DisplayName) are not allowed. Make sure to set unique names" });
					}

					foreach (var statement in database.SqlStatements)
					{
						if (!Applications.Any(cus => cus.ApplicationId == statement.ApplicationId))
						{
							errors.Add(new Error { Code = "PSQL-002", Title = "Mismatch", Message = string.Format("PostgreSQL SQL Statement configuration '{0}' is configured to use ApplicationId '{1}' which does not exists in the Applications collection", statement.DisplayName, statement.ApplicationId) });
						}

						if (string.IsNullOrWhiteSpace(statement.ExecuteCommand))
						{
							errors.Add(new Error { Code = "PSQL-003", Title = "Mismatch", Message = "PostgreSQL SQL Statement configuration '" + statement.DisplayName + "' does not contain any definition of work to be performed which is invalid" });
						}
					}
				}
			}
		}

		// Errors from every section are collected in one list, so a single error anywhere makes
		// the whole configuration invalid.
		return errors.Count == 0;
	}
	}
}
