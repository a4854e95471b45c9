/*
 * Serves the agent's settings file over HTTP. The GET routes read the file from the content root
 * as raw text and pair it with the version from options, either wrapped with a JSON schema for
 * editing or unwrapped for export. The PUT route checks the submitted JSON against many format and
 * uniqueness rules and answers 400 with every error it collected if any rule fails. Otherwise it
 * deserializes the JSON, assigns missing configuration IDs, hands the object to the
 * protected-settings save service, then reads the file back to build the response. Validation must
 * come first, because the later steps assume the monitoring section exists.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;

using Gallerel.Agent.Database.Settings.Database;
using Gallerel.Agent.Database.Settings.Database.AzureSqlDatabase;
using Gallerel.Agent.Database.Settings.Database.PostgreSql;
using Gallerel.Agent.Database.Settings.Database.SqlServer;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.ApiCollection;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.Database.Controllers;

/// <summary>
/// Each action carries its own absolute route. The logger and schema service are held by the
/// controller, and every other service is injected per action with FromServices.
/// </summary>
[ApiController]
public class ConfigurationController : ControllerBase
{
	/// <summary>
	/// Used only on the save path; read failures in Get and Export are rethrown instead of logged.
	/// </summary>
	private readonly ILogger<ConfigurationController> _logger;
	/// <summary>
	/// Supplies the JSON schema that GetApiCollection attaches to each response it builds, so it is
	/// called once per Get or successful save.
	/// </summary>
	private readonly IRemoteConfigJsonService _remoteConfigJsonService;


	/// <summary>
	/// The web host environment parameter is not stored; actions receive it again through
	/// FromServices.
	/// </summary>
	public ConfigurationController(
		ILogger<ConfigurationController> logger,
		IRemoteConfigJsonService remoteConfigJsonService,
		IWebHostEnvironment webHostEnvironment)
	{
		_logger = logger;
		_remoteConfigJsonService = remoteConfigJsonService;
	}

	/// <summary>
	/// Reads the settings file from disk on every call instead of caching it, so the response
	/// reflects any earlier save. The version comes from an options snapshot, which is resolved per
	/// request.
	/// </summary>
	[HttpGet]
	[Route("configuration")]
	public ApiCollectionDto Get(
		[FromServices] IOptionsSnapshot<VersionSettingsModel> versionModel,
		[FromServices] IWebHostEnvironment webHostEnvironment)
	{
		// Any failure, such as a missing settings file, is rethrown as a plain Exception carrying
		// the inner message, and the host's unhandled-exception handling then decides the status
		// code.
		try
		{
			(string agentSettings, string version) = GetSettingsAndVersion(versionModel, webHostEnvironment);

			// The raw file text goes into a RemoteConfigurationDto next to the schema, so a client
			// receives both the settings and the rules describing them in one response.
			ApiCollectionDto result = GetApiCollection(agentSettings, version);

			return result;
		}
		catch (Exception ex)
		{
			throw new Exception("Error while reading the configuration. Exception: " + ex.Message);
		}
	}
	/// <summary>
	/// The body is the whole settings document as a JSON string, not a bound object. It is parsed
	/// twice, once inside validation and once below, since validation does not hand its parsed
	/// object back.
	/// </summary>
	[HttpPut]
	[Route("saveconfiguration")]
	public async Task<ActionResult<ApiCollectionDto>> SaveConfiguration(
		[FromBody] string settings,
		[FromServices] IWebHostEnvironment webHostEnvironment,
		[FromServices] ISaveProtectedSettingsService saveSettingsService,
		[FromServices] IOptionsSnapshot<VersionSettingsModel> versionModel,
		[FromServices] IServiceScopeFactory serviceScopeFactory)
	{
		try
		{
			// ==================== SERVER-SIDE VALIDATION ====================
			// Validate configuration BEFORE saving to prevent invalid configurations
			if (!ValidateSettingsBeforeSaving(settings, out List<ErrorDto> validationErrors))
			{
				// Nothing is written when at least one rule fails, and all collected errors go
				// back in one response instead of only the first.
				return GetValidationBadRequest(validationErrors);
			}

			// ConfigurationId deserialize
			SettingsRoot agentSettings = System.Text.Json.JsonSerializer.Deserialize<SettingsRoot>(settings);
			// Passing validation means this same string already deserialized to an object with a
			// Monitoring section, which GenerateGuids dereferences without null checks.
			ArgumentNullException.ThrowIfNull(agentSettings, nameof(agentSettings));

			// Runs before saving so new entries are stored with their IDs already set.
			GenerateGuids(agentSettings);


			// Save updated file
			await saveSettingsService.SaveAsync(agentSettings);

			(string agentSettingsResult, string version) = GetSettingsAndVersion(versionModel, webHostEnvironment);

			// Built from the file as read back from disk after the save, not from the object just
			// saved, so the client sees the stored text.
			ApiCollectionDto result = GetApiCollection(agentSettingsResult, version);

			return Ok(result);
		}
		catch (Exception ex)
		{
			// Covers failures in deserialization, saving and the read-back; the exception details
			// go only to the log, not into the response.
			_logger.LogError(ex, "Error while saving the configuration");

			// Uses the same collection shape as success and validation failures, with an empty
			// item list and a generic message, so the client can read all three the same way.
			ApiCollectionDto result = new()
			{
				Collection = new CollectionDto()
				{
					Error = new ErrorDto()
					{
						Code = "500",
						Title = "Error while saving the configuration",
						Message = "Please review the diagnostic file for additional information."
					},
					Items = new List<ItemDto>()
				}
			};

			// Returned as a result instead of rethrown, unlike the handling in Get and Export.
			return StatusCode(500, result);
		}
	}

	/// <summary>
	/// Same file read as Get, but the raw file text is placed directly in the item's Data with no
	/// schema wrapper, so the client receives only the settings text and the version.
	/// </summary>
	[HttpGet]
	[Route("exportconfiguration")]
	public ApiCollectionDto ExportConfiguration(
		[FromServices] IOptionsSnapshot<VersionSettingsModel> versionModel,
		[FromServices] IWebHostEnvironment webHostEnvironment)
	{
		try
		{
			(string agentSettings, string version) = GetSettingsAndVersion(versionModel, webHostEnvironment);

			ApiCollectionDto result = new()
			{
				Collection = new CollectionDto()
				{
					Version = version,
					Items = [new ItemDto() { Data = agentSettings }]
				}
			};

			return result;
		}
		catch (Exception ex)
		{
			throw new Exception("Error while exporting the configuration. Exception: " + ex.Message);
		}
	}
	/// <summary>
	/// Collects every rule violation into errors instead of stopping at the first, and returns true
	/// only when the list is empty. At the SQL Server, Azure SQL and PostgreSQL level, disabled
	/// entries skip the per-entry checks but still count in the duplicate-name checks. Any
	/// exception, including a JsonException from malformed input, becomes a VALIDATION-ERROR entry
	/// and a false result, appended after whatever errors were already added.
	/// </summary>
	private bool ValidateSettingsBeforeSaving(string settings, out List<ErrorDto> errors)
	{
		errors = new List<ErrorDto>();

		try
		{
			// A body holding the JSON literal null deserializes to null, and the null-conditional
			// chain below turns that into SETTINGS-001 instead of an exception.
			SettingsRoot? agentSettings = System.Text.Json.JsonSerializer.Deserialize<SettingsRoot>(settings);

			// A missing Settings or Monitoring section ends validation at once, since every later
			// rule reads from Monitoring.
			if (agentSettings?.Settings?.Monitoring == null)
			{
				errors.Add(new ErrorDto
				{
					Code = "SETTINGS-001",
					Title = "Configuration error",
					Message = "Invalid settings structure."
				});
				return false;
			}

			Gallerel.Agent.Database.Settings.Monitoring monitoring = agentSettings.Settings.Monitoring;

			// ==================== GLOBAL UNIQUE NAME VALIDATION ====================
			// Collect all database configuration names from all database types
			List<string> allDatabaseNames = new();

			// Names are compared exactly as typed, with the default ordinal, case-sensitive string
			// comparer, so 'Prod' and 'prod' count as different. Null or empty names are left out,
			// so unnamed entries never collide with each other.
			if (monitoring.Connections != null)
			{
				allDatabaseNames.AddRange(monitoring.Connections.Where(c => !string.IsNullOrEmpty(c.Name)).Select(c => c.Name));
			}

			if (monitoring.AzureSqlDatabases != null)
			{
				allDatabaseNames.AddRange(monitoring.AzureSqlDatabases.Where(c => !string.IsNullOrEmpty(c.Name)).Select(c => c.Name));
			}

			if (monitoring.PostgreSqlDatabases != null)
			{
				allDatabaseNames.AddRange(monitoring.PostgreSqlDatabases.Where(c => !string.IsNullOrEmpty(c.Name)).Select(c => c.Name));
			}

			// Check for duplicates across all database types
			bool hasGlobalDuplicates = allDatabaseNames.GroupBy(name => name).Any(g => g.Count() > 1);
			// Example: a SQL Server entry and a PostgreSQL entry both named 'Main' produce this
			// error. Two SQL Server entries named 'Main' produce it and also SQL-DUPLICATE-001
			// below, so one clash can yield two errors.
			if (hasGlobalDuplicates)
			{
				errors.Add(new ErrorDto
				{
					Code = "CONFIG-DUPLICATE-001",
					Title = "Duplicate configuration name error",
					Message = "Duplicate configuration names are not allowed across all database types (SQL Server, Azure SQL, PostgreSQL). Make sure each configuration has a unique name."
				});
			}

			// ==================== SQL SERVER ====================
			if (monitoring.Connections != null && monitoring.Connections.Count > 0)
			{

				// Check for duplicates
				bool sqlDuplicates = monitoring.Connections
					.Where(t => !string.IsNullOrEmpty(t.Name))
					.GroupBy(x => x.Name)
					.Any(g => g.Count() > 1);

				// Checked over all SQL Server connections, whether enabled or not.
				if (sqlDuplicates)
				{
					errors.Add(new ErrorDto
					{
						Code = "SQL-DUPLICATE-001",
						Title = "Duplicate error",
						Message = "Duplicates are not allowed. Make sure to set a unique name for each SQL Server configuration"
					});
				}

				// Validate each enabled SQL Server connection
				foreach (SqlServerSettings connection in monitoring.Connections.Where(x => x.Enabled))
				{
					// SQLAPP01: Invalid connection string format
					if (!string.IsNullOrWhiteSpace(connection.ConnectionString) && !connection.ConnectionString.StartsWith("PROTECTED_", StringComparison.Ordinal))
					{
						// Only a parse is attempted. The builder throws on malformed key/value
						// syntax or unsupported keywords, and no connection is opened. Values
						// starting with PROTECTED_ are skipped, and so are blank ones, so an
						// enabled connection with an empty string passes this check.
						try
						{
							Microsoft.Data.SqlClient.SqlConnectionStringBuilder connectionStringBuilder = new(connection.ConnectionString);
						}
						catch (Exception)
						{
							errors.Add(new ErrorDto
							{
								Code = "SQLAPP01",
								Title = "Invalid format",
								Message = "The Connection string is invalid for '" + connection.Name + "'."
							});
						}
					}

					// Validate SQLJ - Job configuration
					if (connection.Job == null)
					{
						// An enabled connection must carry a Job section even when job monitoring
						// is off. A Job section that is present but disabled skips every check
						// below.
						errors.Add(new ErrorDto
						{
							Code = "SQLJ01",
							Title = "Invalid configuration",
							Message = "No Job configuration exists, please add at least one connection."
						});
					}
					else if (connection.Job.Enabled)
					{
						// Validate TimeSpan format for warning threshold
						if (!string.IsNullOrWhiteSpace(connection.Job.WarningTimeSpan))
						{
							// TimeSpan.TryParse follows the current culture. Example: '1.00:00:00'
							// parses as one day and '2:30' as two hours thirty minutes, while text
							// such as 'one day' adds SQLJ-TS-001. Blank values are not checked.
							if (!TimeSpan.TryParse(connection.Job.WarningTimeSpan, out _))
							{
								errors.Add(new ErrorDto
								{
									Code = "SQLJ-TS-001",
									Title = "Invalid TimeSpan format",
									Message = $"SQL Server '{connection.Name}' Job 'Warning Time Span' has invalid format: '{connection.Job.WarningTimeSpan}'. Expected format: days.hours:minutes:seconds (e.g., 1.00:00:00)"
								});
							}
						}

						// Validate TimeSpan format for error threshold
						if (!string.IsNullOrWhiteSpace(connection.Job.ErrorTimeSpan))
						{
							// Only the format is checked; the warning and error spans are never
							// compared with each other.
							if (!TimeSpan.TryParse(connection.Job.ErrorTimeSpan, out _))
							{
								errors.Add(new ErrorDto
								{
									Code = "SQLJ-TS-002",
									Title = "Invalid TimeSpan format",
									Message = $"SQL Server '{connection.Name}' Job 'Error Time Span' has invalid format: '{connection.Job.ErrorTimeSpan}'. Expected format: days.hours:minutes:seconds (e.g., 2.00:00:00)"
								});
							}
						}

						if (connection.Job.SpecificJobs != null && connection.Job.SpecificJobs.Count > 0)
						{
							// Check for duplicates
							bool sqlJobDuplicates = connection.Job.SpecificJobs
								.Where(j => !string.IsNullOrEmpty(j.JobName))
								.GroupBy(x => x.JobName)
								.Any(g => g.Count() > 1);

							// Job names only need to be unique within one connection, so the same
							// job name under two connections is allowed.
							if (sqlJobDuplicates)
							{
								errors.Add(new ErrorDto
								{
									Code = "SQLJ-DUPLICATE-001",
									Title = "Duplicate error",
									Message = "Duplicate job names found in SQL Server '" + connection.Name + "'. Make sure each job name is unique within the same server configuration."
								});
							}

							// Validate TimeSpan format for specific jobs
							foreach (SqlServerSpecificJob specificJob in connection.Job.SpecificJobs)
							{
								// Each specific job's spans are checked on their own, even when
								// the parent's spans are blank. A job with an empty JobName is
								// still checked here, although the duplicate test above leaves it
								// out.
								if (!string.IsNullOrWhiteSpace(specificJob.WarningTimeSpan))
								{
									if (!TimeSpan.TryParse(specificJob.WarningTimeSpan, out _))
									{
										errors.Add(new ErrorDto
										{
											Code = "SQLJ-TS-003",
											Title = "Invalid TimeSpan format",
											Message = $"SQL Server '{connection.Name}' specific job '{specificJob.JobName}' 'Warning Time Span' has invalid format: '{specificJob.WarningTimeSpan}'. Expected format: days.hours:minutes:seconds (e.g., 1.00:00:00)"
										});
									}
								}

								if (!string.IsNullOrWhiteSpace(specificJob.ErrorTimeSpan))
								{
									if (!TimeSpan.TryParse(specificJob.ErrorTimeSpan, out _))
									{
										errors.Add(new ErrorDto
										{
											Code = "SQLJ-TS-004",
											Title = "Invalid TimeSpan format",
											Message = $"SQL Server '{connection.Name}' specific job '{specificJob.JobName}' 'Error Time Span' has invalid format: '{specificJob.ErrorTimeSpan}'. Expected format: days.hours:minutes:seconds (e.g., 2.00:00:00)"
										});
									}
								}
							}
						}
					}

					// Validate SQLB - Backup configuration
					if (connection.Backup == null)
					{
						// Same rule as for Job: a missing Backup section is an error for any
						// enabled connection, while a present but disabled one is accepted with no
						// further checks.
						errors.Add(new ErrorDto
						{
							Code = "SQLB01",
							Title = "Invalid backup configuration",
							Message = "No backup configuration exists, please add at least one backup."
						});
					}
					else if (connection.Backup.Enabled)
					{
						// Validate TimeSpan format for warning threshold
						if (!string.IsNullOrWhiteSpace(connection.Backup.WarningTimeSpan))
						{
							if (!TimeSpan.TryParse(connection.Backup.WarningTimeSpan, out _))
							{
								errors.Add(new ErrorDto
								{
									Code = "SQLB-TS-001",
									Title = "Invalid TimeSpan format",
									Message = $"SQL Server '{connection.Name}' Backup 'Warning Time Span' has invalid format: '{connection.Backup.WarningTimeSpan}'. Expected format: days.hours:minutes:seconds (e.g., 1.00:00:00)"
								});
							}
						}

						// Validate TimeSpan format for error threshold
						if (!string.IsNullOrWhiteSpace(connection.Backup.ErrorTimeSpan))
						{
							if (!TimeSpan.TryParse(connection.Backup.ErrorTimeSpan, out _))
							{
								errors.Add(new ErrorDto
								{
									Code = "SQLB-TS-002",
									Title = "Invalid TimeSpan format",
									Message = $"SQL Server '{connection.Name}' Backup 'Error Time Span' has invalid format: '{connection.Backup.ErrorTimeSpan}'. Expected format: days.hours:minutes:seconds (e.g., 2.00:00:00)"
								});
							}
						}

						if (connection.Backup.SpecificBackups != null && connection.Backup.SpecificBackups.Count > 0)
						{
							// Check for duplicates
							bool sqlBackupDuplicates = connection.Backup.SpecificBackups
								.Where(b => !string.IsNullOrEmpty(b.DatabaseName))
								.GroupBy(x => x.DatabaseName)
								.Any(g => g.Count() > 1);

							// Specific backups are keyed by DatabaseName, so two entries for the
							// same database under one connection are rejected.
							if (sqlBackupDuplicates)
							{
								errors.Add(new ErrorDto
								{
									Code = "SQLB-DUPLICATE-001",
									Title = "Duplicate error",
									Message = "Duplicate database names found in backup configuration for SQL Server '" + connection.Name + "'. Make sure each database name is unique."
								});
							}

							// Validate TimeSpan format for specific backups
							foreach (SqlServerSpecificBackup specificBackup in connection.Backup.SpecificBackups)
							{
								// Same format rule and culture handling as the job spans, applied
								// per database entry.
								if (!string.IsNullOrWhiteSpace(specificBackup.WarningTimeSpan))
								{
									if (!TimeSpan.TryParse(specificBackup.WarningTimeSpan, out _))
									{
										errors.Add(new ErrorDto
										{
											Code = "SQLB-TS-003",
											Title = "Invalid TimeSpan format",
											Message = $"SQL Server '{connection.Name}' specific backup for database '{specificBackup.DatabaseName}' 'Warning Time Span' has invalid format: '{specificBackup.WarningTimeSpan}'. Expected format: days.hours:minutes:seconds (e.g., 1.00:00:00)"
										});
									}
								}

								if (!string.IsNullOrWhiteSpace(specificBackup.ErrorTimeSpan))
								{
									if (!TimeSpan.TryParse(specificBackup.ErrorTimeSpan, out _))
									{
										errors.Add(new ErrorDto
										{
											Code = "SQLB-TS-004",
											Title = "Invalid TimeSpan format",
											Message = $"SQL Server '{connection.Name}' specific backup for database '{specificBackup.DatabaseName}' 'Error Time Span' has invalid format: '{specificBackup.ErrorTimeSpan}'. Expected format: days.hours:minutes:seconds (e.g., 2.00:00:00)"
										});
									}
								}
							}
						}
					}

					// Validate SQLSC - Size check configuration
					if (connection.SizeCheck != null && connection.SizeCheck.Enabled)
					{
						// Unlike Job and Backup, a missing SizeCheck section is allowed. Only
						// duplicate database names are checked here, and there are no time span
						// checks.
						if (connection.SizeCheck.SpecificSizeChecks != null && connection.SizeCheck.SpecificSizeChecks.Count > 0)
						{
							// Check for duplicates
							bool sqlSizeCheckDuplicates = connection.SizeCheck.SpecificSizeChecks
								.Where(s => !string.IsNullOrEmpty(s.DatabaseName))
								.GroupBy(x => x.DatabaseName)
								.Any(g => g.Count() > 1);

							if (sqlSizeCheckDuplicates)
							{
								errors.Add(new ErrorDto
								{
									Code = "SQLSC-DUPLICATE-001",
									Title = "Duplicate error",
									Message = "Duplicate database names found in size check configuration for SQL Server '" + connection.Name + "'. Make sure each database name is unique."
								});
							}
						}
					}

					// Validate SSIS configuration
					if (connection.SSIS != null && connection.SSIS.Enabled)
					{
						// A null project list is treated as empty, so the loop simply does
						// nothing.
						foreach (SSISProject ssisProject in connection.SSIS.SSISProjects ?? Enumerable.Empty<SSISProject>())
						{
							// SSISDT-001: Validate ClearDateTime format
							if (!string.IsNullOrWhiteSpace(ssisProject.ClearDateTime))
							{
								// DateTime.TryParse also follows the current culture, so whether a
								// day-first or month-first string is accepted depends on the
								// server's regional settings.
								if (!DateTime.TryParse(ssisProject.ClearDateTime, out _))
								{
									errors.Add(new ErrorDto
									{
										Code = "SSISDT-001",
										Title = "Invalid",
										Message = $"SQL Server '{connection.Name}' for SSIS has invalid 'Clear Date Time' ('{ssisProject.ClearDateTime}') for project='{ssisProject.ProjectName}', folder='{ssisProject.FolderName}'"
									});
								}
							}

							// Validate package level ClearDateTime formats
							if (ssisProject.Packages != null)
							{
								foreach (SSISProjectPackage packageConfig in ssisProject.Packages)
								{
									if (!string.IsNullOrWhiteSpace(packageConfig.ClearDateTime))
									{
										if (!DateTime.TryParse(packageConfig.ClearDateTime, out _))
										{
											errors.Add(new ErrorDto
											{
												Code = "SSISDT-002",
												Title = "Invalid DateTime format",
												Message = $"SQL Server '{connection.Name}' SSIS package '{packageConfig.PackageName}' in project '{ssisProject.ProjectName}', folder '{ssisProject.FolderName}' has invalid 'Clear Date Time': '{packageConfig.ClearDateTime}'"
											});
										}
									}
								}
							}

							// Package names only need to be unique within one project; the same
							// package name in two projects is fine.
							if (ssisProject.Packages != null && ssisProject.Packages.Count > 0)
							{
								// Check for duplicate package names within the same project
								bool packageDuplicates = ssisProject.Packages
									.Where(p => !string.IsNullOrEmpty(p.PackageName))
									.GroupBy(p => p.PackageName)
									.Any(g => g.Count() > 1);

								if (packageDuplicates)
								{
									errors.Add(new ErrorDto
									{
										Code = "SSIS-DUPLICATE-001",
										Title = "Duplicate error",
										Message = $"Duplicate package names found in SSIS project '{ssisProject.ProjectName}' folder '{ssisProject.FolderName}' for SQL Server '{connection.Name}'. Make sure each package name is unique within the same project."
									});
								}
							}
						}

						if (connection.SSIS.SSISProjects != null && connection.SSIS.SSISProjects.Count > 0)
						{
							// Projects are keyed by folder and project name together, and
							// anonymous types compare by value. Example: entries 'F'/'P' and
							// 'F'/'P' collide, while 'F'/'P' and 'G'/'P' do not. Entries missing
							// either part are ignored.
							bool ssisProjectDuplicates = connection.SSIS.SSISProjects
								.Where(p => !string.IsNullOrEmpty(p.FolderName) && !string.IsNullOrEmpty(p.ProjectName))
								.GroupBy(p => new { p.FolderName, p.ProjectName })
								.Any(g => g.Count() > 1);

							if (ssisProjectDuplicates)
							{
								errors.Add(new ErrorDto
								{
									Code = "SSIS-DUPLICATE-002",
									Title = "Duplicate error",
									Message = $"Duplicate SSIS project configurations found for SQL Server '{connection.Name}'. Make sure each folder/project combination is unique."
								});
							}
						}
					}

					// SQL-STMT-DUPLICATE-001: Check for duplicate SQL Statement DisplayNames within the same SQL Server
					if (connection.SqlStatements != null && connection.SqlStatements.Count > 0)
					{
						// DisplayName uniqueness covers every statement of the connection,
						// disabled ones included, while the checks in the loop below run only for
						// enabled statements.
						bool sqlStatementsDuplicateDisplayNames = connection.SqlStatements
							.Where(s => !string.IsNullOrEmpty(s.DisplayName))
							.GroupBy(s => s.DisplayName)
							.Any(g => g.Count() > 1);

						if (sqlStatementsDuplicateDisplayNames)
						{
							errors.Add(new ErrorDto
							{
								Code = "SQL-STMT-DUPLICATE-001",
								Title = "Duplicate error",
								Message = "Duplicate SQL Statement DisplayNames found for SQL Server '" + connection.Name + "'. Make sure each DisplayName is unique."
							});
						}

						foreach (SqlStatement sqlStmt in connection.SqlStatements.Where(s => s.Enabled))
						{
							// An ExecuteCommand holding only whitespace counts as missing.
							if (string.IsNullOrWhiteSpace(sqlStmt.ExecuteCommand))
							{
								errors.Add(new ErrorDto
								{
									Code = "SQL-003",
									Title = "Mismatch",
									Message = "SQL Server SQL Statement configuration '" + sqlStmt.DisplayName + "' does not contain any definition of work to be performed which is invalid"
								});
							}

							// SQL-004: Username/password validation
							if (sqlStmt.EnableImpersonation)
							{
								// With impersonation on, both credentials must be non-blank. With
								// impersonation off, the credentials are not looked at, so values
								// left in them are accepted.
								if (string.IsNullOrWhiteSpace(sqlStmt.Password) || string.IsNullOrWhiteSpace(sqlStmt.UserName))
								{
									errors.Add(new ErrorDto
									{
										Code = "SQL-004",
										Title = "Mismatch",
										Message = "SQL Server SQL Statement configuration '" + sqlStmt.DisplayName + "' is invalid. Set both username and password for 'Impersonation' or leave both empty."
									});
								}
							}

							// ==================== CONNECTION STRING VALIDATION ====================
							// Validate connection string is REQUIRED and VALID for all SQL Statements
							if (string.IsNullOrWhiteSpace(sqlStmt.ConnectionString))
							{
								// Connection string is ALWAYS required
								errors.Add(new ErrorDto
								{
									Code = "SQL-007",
									Title = "Connection string required",
									Message = $"SQL Server SQL Statement configuration '{sqlStmt.DisplayName}' requires a connection string. Please provide a connection string for this statement."
								});
							}
							else if (!sqlStmt.ConnectionString.StartsWith("PROTECTED_", StringComparison.Ordinal)) // only manually edited formats can be checked
							{
								// Connection string is provided - validate format
								try
								{
									// Parsing here also exposes the Integrated Security flag,
									// which ties the statement's connection string to its
									// impersonation setting.
									Microsoft.Data.SqlClient.SqlConnectionStringBuilder stmtConnBuilder = new(sqlStmt.ConnectionString);

									// If integrated security is used in the statement's connection string,
									// impersonation must be enabled to provide the proper security context
									if (stmtConnBuilder.IntegratedSecurity && !sqlStmt.EnableImpersonation)
									{
										// Example: 'Server=S;Integrated Security=true' with
										// impersonation off adds SQL-006. The same string with
										// impersonation on and both credentials set passes.
										errors.Add(new ErrorDto
										{
											Code = "SQL-006",
											Title = "Impersonation required",
											Message = $"SQL Server SQL Statement configuration '{sqlStmt.DisplayName}' uses Integrated Security in its connection string. Please enable 'Use Impersonation' and provide a Domain username and password to execute this statement under the correct security context."
										});
									}
								}
								catch
								{
									// The bare catch covers any exception from the builder, so
									// every unparsable string ends as SQL-005, and SQL-006 is
									// never added for that statement.
									errors.Add(new ErrorDto
									{
										Code = "SQL-005",
										Title = "Invalid",
										Message = $"SQL Server SQL Statement configuration '{sqlStmt.DisplayName}' has an invalid connection string. This is not allowed."
									});
								}
							}

							// Validate SQL Scripts duplicate DisplayNames within the same SQL Statement
							if (sqlStmt.SqlScripts != null && sqlStmt.SqlScripts.Count > 0)
							{
								bool sqlScriptsDuplicateDisplayNames = sqlStmt.SqlScripts
									.Where(script => !string.IsNullOrEmpty(script.DisplayName))
									.GroupBy(script => script.DisplayName)
									.Any(g => g.Count() > 1);

								// Action script names only need to be unique within one statement;
								// two statements may reuse a name.
								if (sqlScriptsDuplicateDisplayNames)
								{
									errors.Add(new ErrorDto
									{
										Code = "SQL-SCRIPT-DUPLICATE-001",
										Title = "Duplicate error",
										Message = $"Duplicate Action Script DisplayNames found in SQL Statement '{sqlStmt.DisplayName}' for SQL Server '{connection.Name}'. Make sure each Action Script DisplayName is unique within the same SQL Statement."
									});
								}
							}
						}
					}
				}
			}

			// ==================== AZURE SQL ====================
			if (monitoring.AzureSqlDatabases != null && monitoring.AzureSqlDatabases.Count > 0)
			{
				// Check for duplicates - ConnectionString
				bool asqlDuplicates1 = monitoring.AzureSqlDatabases
					.Where(t => !string.IsNullOrEmpty(t.ConnectionString))
					.GroupBy(x => x.ConnectionString)
					.Any(g => g.Count() > 1);

				// Two Azure entries with the same connection string are rejected even if their
				// names differ. The comparison is on the raw text, so strings that differ only in
				// spacing or key order pass, and protected values are compared in their stored
				// form.
				if (asqlDuplicates1)
				{
					errors.Add(new ErrorDto
					{
						Code = "ASQL-DUPLICATE-002",
						Title = "Duplicate error",
						Message = "Duplicates are not allowed. Make sure to set unique connection strings for Azure SQL Server configurations"
					});
				}

				// Check for duplicates - Name
				bool asqlDuplicates2 = monitoring.AzureSqlDatabases
					.Where(t => !string.IsNullOrEmpty(t.Name))
					.GroupBy(x => x.Name)
					.Any(g => g.Count() > 1);

				// This repeats the global name check for Azure entries only, so a clash between
				// two Azure entries yields both this error and CONFIG-DUPLICATE-001.
				if (asqlDuplicates2)
				{
					errors.Add(new ErrorDto
					{
						Code = "ASQL-DUPLICATE-001",
						Title = "Duplicate error",
						Message = "Duplicates are not allowed. Make sure to set unique names for Azure SQL Server configurations"
					});
				}

				// Validate each enabled Azure SQL Database
				foreach (AzureSqlDatabaseSettings azureSqlDb in monitoring.AzureSqlDatabases.Where(x => x.Enabled))
				{
					// ASQLCONN01: Invalid connection string format
					if (!string.IsNullOrWhiteSpace(azureSqlDb.ConnectionString) && !azureSqlDb.ConnectionString.StartsWith("PROTECTED_", StringComparison.Ordinal))
					{
						try
						{
							// Same parse-only format check as for SQL Server connections, with the
							// same skip for blank and PROTECTED_ values.
							Microsoft.Data.SqlClient.SqlConnectionStringBuilder connectionStringBuilder = new(azureSqlDb.ConnectionString);
						}
						catch (Exception)
						{
							errors.Add(new ErrorDto
							{
								Code = "ASQLCONN01",
								Title = "Invalid format",
								Message = "The Connection string is invalid for Azure database configuration '" + azureSqlDb.Name + "'."
							});
						}
					}

					// Validate SQL Statements
					if (azureSqlDb.SqlStatements != null && azureSqlDb.SqlStatements.Count > 0)
					{
						// Check for duplicate DisplayNames
						bool asqlStmtDuplicateDisplayNames = azureSqlDb.SqlStatements
							.Where(t => !string.IsNullOrEmpty(t.DisplayName))
							.GroupBy(x => x.DisplayName)
							.Any(g => g.Count() > 1);

						if (asqlStmtDuplicateDisplayNames)
						{
							errors.Add(new ErrorDto
							{
								Code = "ASQL-DUPLICATE-003",
								Title = "Duplicate error",
								Message = "Duplicates of SQL Statements (DisplayName) are not allowed in Azure SQL Database '" + azureSqlDb.Name + "'. Make sure to set unique names"
							});
						}

						// Every statement is checked here, enabled or not, unlike the SQL Server
						// branch, which skips disabled ones. Azure statements get no impersonation
						// or connection string checks.
						foreach (SqlStatement sqlStmt in azureSqlDb.SqlStatements)
						{
							if (string.IsNullOrWhiteSpace(sqlStmt.ExecuteCommand))
							{
								errors.Add(new ErrorDto
								{
									Code = "ASQL-003",
									Title = "Mismatch",
									Message = "Azure database SQL Statement configuration '" + sqlStmt.DisplayName + "' does not contain any definition of work to be performed which is invalid"
								});
							}

							// Validate SQL Scripts
							if (sqlStmt.SqlScripts != null && sqlStmt.SqlScripts.Count > 0)
							{
								// Check for duplicate DisplayNames within SQL Scripts
								bool sqlScriptsDuplicateDisplayNames = sqlStmt.SqlScripts
									.Where(script => !string.IsNullOrEmpty(script.DisplayName))
									.GroupBy(script => script.DisplayName)
									.Any(g => g.Count() > 1);

								if (sqlScriptsDuplicateDisplayNames)
								{
									errors.Add(new ErrorDto
									{
										Code = "ASQL-SCRIPT-DUPLICATE-001",
										Title = "Duplicate error",
										Message = $"Duplicate Action Script DisplayNames found in SQL Statement '{sqlStmt.DisplayName}' for Azure SQL Database '{azureSqlDb.Name}'. Make sure each Action Script DisplayName is unique within the same SQL Statement."
									});
								}
							}
						}
					}
				}
			}

			// ==================== POSTGRESQL ====================
			if (monitoring.PostgreSqlDatabases != null && monitoring.PostgreSqlDatabases.Count > 0)
			{
				// Check for duplicates
				bool psqlDuplicates = monitoring.PostgreSqlDatabases
					.Where(t => !string.IsNullOrEmpty(t.Name))
					.GroupBy(x => x.Name)
					.Any(g => g.Count() > 1);

				// PostgreSQL entries get no connection string format check, and their names are
				// compared here only among themselves; the global check covers clashes with the
				// other types.
				if (psqlDuplicates)
				{
					errors.Add(new ErrorDto
					{
						Code = "PSQL-DUPLICATE-001",
						Title = "Duplicate error",
						Message = "Duplicates are not allowed. Make sure to set unique names for PostgreSQL Server configurations"
					});
				}

				// Validate each enabled PostgreSQL Database
				foreach (PostgreSqlSettings psqlDb in monitoring.PostgreSqlDatabases.Where(x => x.Enabled))
				{
					// Validate SQL Statements
					if (psqlDb.SqlStatements != null && psqlDb.SqlStatements.Count > 0)
					{
						// Check for duplicate DisplayNames
						bool psqlStmtDuplicateDisplayNames = psqlDb.SqlStatements
							.Where(t => !string.IsNullOrEmpty(t.DisplayName))
							.GroupBy(x => x.DisplayName)
							.Any(g => g.Count() > 1);

						if (psqlStmtDuplicateDisplayNames)
						{
							errors.Add(new ErrorDto
							{
								Code = "PSQL-DUPLICATE-002",
								Title = "Duplicate error",
								Message = "Duplicates of SQL Statements (DisplayName) are not allowed in PostgreSQL '" + psqlDb.Name + "'. Make sure to set unique names"
							});
						}

						// As for Azure, every statement's ExecuteCommand is checked regardless of
						// its Enabled flag.
						foreach (SqlStatement sqlStmt in psqlDb.SqlStatements)
						{
							if (string.IsNullOrWhiteSpace(sqlStmt.ExecuteCommand))
							{
								errors.Add(new ErrorDto
								{
									Code = "PSQL-003",
									Title = "Mismatch",
									Message = "PostgreSQL SQL Statement configuration '" + sqlStmt.DisplayName + "' does not contain any definition of work to be performed which is invalid"
								});
							}

							// Validate SQL Scripts
							if (sqlStmt.SqlScripts != null && sqlStmt.SqlScripts.Count > 0)
							{
								// Check for duplicate DisplayNames within SQL Scripts
								bool sqlScriptsDuplicateDisplayNames = sqlStmt.SqlScripts
									.Where(script => !string.IsNullOrEmpty(script.DisplayName))
									.GroupBy(script => script.DisplayName)
									.Any(g => g.Count() > 1);

								if (sqlScriptsDuplicateDisplayNames)
								{
									errors.Add(new ErrorDto
									{
										Code = "PSQL-SCRIPT-DUPLICATE-001",
										Title = "Duplicate error",
										Message = $"Duplicate Action Script DisplayNames found in SQL Statement '{sqlStmt.DisplayName}' for PostgreSQL '{psqlDb.Name}'. Make sure each Action Script DisplayName is unique within the same SQL Statement."
									});
								}
							}
						}
					}
				}
			}

			// There are no warnings: every entry added above blocks the save.
			return errors.Count == 0;
		}
		catch (Exception ex)
		{
			// Errors added before the exception stay in the list, so the caller may get a partial
			// set followed by this entry.
			errors.Add(new ErrorDto
			{
				Code = "VALIDATION-ERROR",
				Title = "Validation error",
				Message = "An error occurred during validation: " + ex.Message
			});
			return false;
		}
	}

	/// <summary>
	/// Wraps the errors in the collection shape used elsewhere. The top-level Error gives a generic
	/// 400 summary, and each validation error becomes one item's Data, in the order it was found.
	/// The only caller always passes a non-empty list, since validation never returns false without
	/// adding an error.
	/// </summary>
	private ActionResult<ApiCollectionDto> GetValidationBadRequest(List<ErrorDto> errors)
	{
		ApiCollectionDto result = new()
		{
			Collection = new CollectionDto()
			{
				Error = new ErrorDto()
				{
					Code = "400",
					Title = "Configuration Error",
					Message = "The configuration contains errors and could not be saved. Please correct the configuration and try again."
				},
				Items = new List<ItemDto>()
			}
		};

		// Add all validation errors to the response so the UI can display them
		foreach (ErrorDto error in errors)
		{
			result.Collection.Items.Add(new ItemDto { Data = error });
		}

		return BadRequest(result);
	}

	/// <summary>
	/// Returns the settings file's raw text without parsing it, so a file that exists but holds bad
	/// JSON still comes back. A missing file makes ReadAllText throw, which each caller turns into
	/// its own error. The path is built from the content root, not the working directory.
	/// </summary>
	private (string, string) GetSettingsAndVersion(
		IOptionsSnapshot<VersionSettingsModel> versionModel,
		IWebHostEnvironment webHostEnvironment)
	{
		// Read protected settings file
		string protectedSettingsPath = Path.Combine(webHostEnvironment.ContentRootPath, SettingFileName.Value);
		string protectedSettingsContent = System.IO.File.ReadAllText(protectedSettingsPath);

		// Get version so we can display the version in the UI
		string version = GetVersion(versionModel.Value);

		return (protectedSettingsContent, version);
	}

	/// <summary>
	/// Returns the bound options value as is, with no formatting.
	/// </summary>
	private string GetVersion(VersionSettingsModel versionModel)
	{
		string version = versionModel.Version;
		return version;
	}

	/// <summary>
	/// Builds a single-item collection whose Data pairs the settings text with the current schema.
	/// Used by Get and by the save path for its success response.
	/// </summary>
	private ApiCollectionDto GetApiCollection(string agentSettings, string version)
	{
		ApiCollectionDto result = new()
		{
			Collection = new CollectionDto()
			{
				Version = version,
				Items = [
					new ItemDto() {
						Data = new RemoteConfigurationDto() {
							Settings = agentSettings,
							Schema = _remoteConfigJsonService.GetSchema()
						}
					}
				]
			}
		};
		return result;
	}

	/// <summary>
	/// Gives each SQL Server, Azure SQL and PostgreSQL entry whose ConfigurationId equals
	/// Guid.Empty a fresh random ID, changing in place the object that is then saved. Null lists
	/// are treated as empty, but Settings and Monitoring are dereferenced directly, so this relies
	/// on validation having confirmed they exist.
	/// </summary>
	private void GenerateGuids(SettingsRoot agentSettings)
	{
		foreach (SqlServerSettings connection in agentSettings.Settings.Monitoring.Connections ?? Enumerable.Empty<SqlServerSettings>())
		{
			// Any other ID sent by the client is kept, so an entry keeps the same ID across saves
			// as long as the client sends it back.
			if (connection.ConfigurationId == Guid.Empty)
			{
				connection.ConfigurationId = Guid.NewGuid();
			}
		}

		foreach (AzureSqlDatabaseSettings azureSqlDatabase in agentSettings.Settings.Monitoring.AzureSqlDatabases ?? Enumerable.Empty<AzureSqlDatabaseSettings>())
		{
			if (azureSqlDatabase.ConfigurationId == Guid.Empty)
			{
				azureSqlDatabase.ConfigurationId = Guid.NewGuid();
			}
		}

		foreach (PostgreSqlSettings postgreSqlDatabase in agentSettings.Settings.Monitoring.PostgreSqlDatabases ?? Enumerable.Empty<PostgreSqlSettings>())
		{
			if (postgreSqlDatabase.ConfigurationId == Guid.Empty)
			{
				postgreSqlDatabase.ConfigurationId = Guid.NewGuid();
			}
		}
	}
}
