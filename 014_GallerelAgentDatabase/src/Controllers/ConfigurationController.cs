/*
 * Serves the agent's monitoring configuration over HTTP: one GET returns the current settings text
 * together with its schema and version, another GET exports the settings text alone, and a PUT
 * validates, stamps and stores a new configuration. A save always runs in the same order. First
 * the body string goes through ValidateSettingsBeforeSaving, which gathers every problem into one
 * list instead of stopping at the first. Only when that list is empty is the body parsed again,
 * given identifiers by GenerateGuids, written through the save service, and read back through
 * GetSettingsAndVersion to build the response. Both read paths take the persisted settings text
 * first and serialize the injected SettingsRoot only when nothing persisted comes back.
 */
using Azure.Core;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Database.Settings.Database;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.ApiCollection;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SettingsProtection;
using System.Text.Json;

namespace Gallerel.Agent.Database.Controllers;

/// <summary>
/// Constructor-injected services: the logger records save failures, remoteConfigJsonService
/// supplies the schema placed beside the settings in responses, and settingsProtectionService reads
/// persisted settings and serializes the fallback text for every reply built through
/// GetSettingsAndVersion.
/// </summary>
[ApiController]
public class ConfigurationController(
    ILogger<ConfigurationController> logger,
    IRemoteConfigJsonService remoteConfigJsonService,
    IWebHostEnvironment webHostEnvironment,
    Gallerel.Libraries.SettingsProtection.ISaveProtectedSettingsService settingsProtectionService) : ControllerBase
{
    /// <summary>
    /// Combines GetSettingsAndVersion with GetApiCollection. The client receives one item holding
    /// the settings text and its JSON schema, with the version set on the collection. Any failure
    /// is rethrown as a plain Exception whose text includes the original message, and it propagates
    /// out of the action.
    /// </summary>
    [HttpGet]
    [Route("configuration")]
    public async Task<ApiCollectionDto> Get(
        [FromServices] SettingsRoot agentSettings,
        [FromServices] IOptionsSnapshot<VersionSettingsModel> versionModel)
    {
        try
        {
            // The injected SettingsRoot is used only when no persisted settings text is returned
            // (see GetSettingsAndVersion).
            var (settings, version) = await GetSettingsAndVersion(versionModel, agentSettings);

            ApiCollectionDto result = GetApiCollection(settings, version);

            return result;
        }
        catch(Exception exception)
        {
            // Only the caught exception's message is carried into the new exception's text.
            throw new Exception($"Error while reading the configuration. Exception: {exception.Message}");
        }
    }

    /// <summary>
    /// Takes the whole configuration as one string in the body and parses it itself, so structural
    /// problems come back as validation errors rather than model-binding failures. Returns 200 with
    /// the settings and schema, 400 with one item per validation error, or 500 when anything after
    /// validation throws.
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
            // Validation deserializes its own copy and collects every error. Nothing is parsed for
            // saving, stamped or written unless the list comes back empty.
            if (!ValidateSettingsBeforeSaving(settings, out var errors))
            {
                return GetValidationBadRequest(errors);
            }

            // The validator's deserialized object is local to it, so the body is parsed a second
            // time here. A body holding JSON null yields null, but the validator has already
            // rejected that case with SETTINGS-001.
            SettingsRoot? agentSettings = JsonSerializer.Deserialize<SettingsRoot>(settings);
            // A throw here lands in the catch below and answers 500, not 400.
            ArgumentNullException.ThrowIfNull(agentSettings, nameof(agentSettings));

            // Identifiers must be filled in before SaveAsync so that the written settings carry
            // them. Entries that already hold a non-empty ConfigurationId keep it, which leaves
            // IDs stable across repeated saves.
            GenerateGuids(agentSettings);

            // The write uses the method-injected save service. If it throws, the catch answers 500
            // and nothing is read back.
            await saveSettingsService.SaveAsync(agentSettings);

            // The read-back uses the constructor-injected protection service. agentSettings, which
            // now holds the new identifiers, is serialized only when no persisted text is
            // returned.
            var (savedSettings, version) = await GetSettingsAndVersion(versionModel, agentSettings);
            return Ok(GetApiCollection(savedSettings, version));
        }
        catch (Exception exception)
        {
            // The full exception goes only to the log. The client gets the fixed text below, so
            // the log is the one place that records the cause.
            logger.LogError(exception, "Error while saving the configuration");

            // Same envelope shape as the validation failure: a collection-level Error and an empty
            // Items list, so a client can read Collection.Error for both 400 and 500.
            ApiCollectionDto errorCollection = new()
            {
                Collection = new CollectionDto
                {
                    Error = new ErrorDto
                    {
                        Code = "500",
                        Title = "Error while saving the configuration",
                        Message = "Please review the diagnostic file for additional information."
                    },
                    Items = []
                }
            };

            return StatusCode(StatusCodes.Status500InternalServerError, errorCollection);
        }
    }

    /// <summary>
    /// Unlike Get, the single item's Data is the settings string itself rather than a
    /// RemoteConfigurationDto, so no schema is attached. The version still sits on the collection,
    /// and failures are rethrown the same way as in Get.
    /// </summary>
    [HttpGet]
    [Route("exportconfiguration")]
    public async Task<ApiCollectionDto> ExportConfiguration(
        [FromServices] SettingsRoot agentSettings,
        [FromServices] IOptionsSnapshot<VersionSettingsModel> versionModel)
    {
        try
        {
            var (settings, version) = await GetSettingsAndVersion(versionModel, agentSettings);

            ApiCollectionDto result = new()
            {
                Collection = new CollectionDto
                {
                    Version = version,
                    Items =
                [
                    new ItemDto
                    {
                        Data = settings
                    }
                ]
                }
            };

            return result;
        }
        catch (Exception exception)
        {
            throw new Exception($"Error while exporting the configuration. Exception: {exception.Message}");
        }
    }

    /// <summary>
    /// Persisted text wins: ReadPersistedAsync is awaited first, and agentSettings is serialized
    /// only when that call yields null. The version is read from IOptionsSnapshot, which is
    /// recomputed per request, so a changed version setting shows on the next call.
    /// </summary>
    private async Task<(string Settings, string Version)> GetSettingsAndVersion(IOptionsSnapshot<VersionSettingsModel> versionModel, SettingsRoot agentSettings)
    {
        string settings = await settingsProtectionService.ReadPersistedAsync()
                          ?? settingsProtectionService.Serialize(agentSettings);
        string version = GetVersion(versionModel.Value);

        return (settings, version);
    }

    private string GetVersion(VersionSettingsModel versionModel)
    {
        return versionModel.Version;
    }

    /// <summary>
    /// Returns true only when no error was collected, and errors is always assigned. The checks run
    /// in sections: names across all database types, then SQL Server, Azure SQL and PostgreSQL.
    /// Each section adds ErrorDto entries without stopping, so one call reports every problem it
    /// reaches. Any exception thrown inside, including malformed JSON, becomes a single
    /// VALIDATION-ERROR entry added to whatever was already collected.
    /// </summary>
    private bool ValidateSettingsBeforeSaving(string settings, out List<ErrorDto> errors)
    {
        // Assigned before the try so that the out parameter holds a list on every return path,
        // including the catch.
        errors = [];

        try
        {
            // Malformed JSON makes Deserialize throw, which the catch at the end turns into
            // VALIDATION-ERROR. A body of JSON null returns null instead and is handled just
            // below.
            var settingsRoot = JsonSerializer.Deserialize<SettingsRoot>(settings);
            // A missing root, Settings or Monitoring object ends validation at once with this
            // single error, since every later check walks down from Monitoring.
            if (settingsRoot?.Settings?.Monitoring == null)
            {
                errors.Add(new ErrorDto
                {
                    Code = "SETTINGS-001",
                    Title = "Configuration error",
                    Message = "Invalid settings structure."
                });
                return false;
            }

            var monitoring = settingsRoot.Settings.Monitoring;

            // Check for duplicate configuration names across ALL database types
            var allConfigurationNames = new List<string>();

            // Null lists are skipped and null or empty names are left out, so any number of
            // unnamed entries never counts as a duplicate.
            if (monitoring.Connections != null)
            {
                allConfigurationNames.AddRange(
                    monitoring.Connections.Where(c => !string.IsNullOrEmpty(c.Name)).Select(c => c.Name));
            }

            if (monitoring.AzureSqlDatabases != null)
            {
                allConfigurationNames.AddRange(
                    monitoring.AzureSqlDatabases.Where(c => !string.IsNullOrEmpty(c.Name)).Select(c => c.Name));
            }

            if (monitoring.PostgreSqlDatabases != null)
            {
                allConfigurationNames.AddRange(
                    monitoring.PostgreSqlDatabases.Where(c => !string.IsNullOrEmpty(c.Name)).Select(c => c.Name));
            }

            // Check for duplicates across all database types
            var duplicateNames = allConfigurationNames
                .GroupBy(name => name)
                .Any(g => g.Count() > 1);

            // Names are grouped with the default string comparer, so matching is exact and
            // case-sensitive. For names ['Main', 'Db', 'Main'] the 'Main' group has two entries
            // and the error is added, while 'Main' and 'main' pass. A SQL Server 'Main' together
            // with a PostgreSQL 'Main' is caught here. A name repeated inside one type is also
            // reported again by that type's own check below.
            if (duplicateNames)
            {
                errors.Add(new ErrorDto
                {
                    Code = "CONFIG-DUPLICATE-001",
                    Title = "Duplicate configuration name error",
                    Message = "Duplicate configuration names are not allowed across all database types (SQL Server, Azure SQL, PostgreSQL). Make sure each configuration has a unique name."
                });
            }

            // This block covers SQL Server connections. The duplicate check spans the whole list,
            // while the detailed checks look only at enabled entries.
            if (monitoring.Connections != null && monitoring.Connections.Count > 0)
            {
                // Disabled connections take part in this grouping, so a disabled entry still
                // claims its name.
                var duplicates = monitoring.Connections
                    .Where(t => !string.IsNullOrEmpty(t.Name))
                    .GroupBy(x => x.Name)
                    .Any(g => g.Count() > 1);

                if (duplicates)
                {
                    errors.Add(new ErrorDto
                    {
                        Code = "SQL-DUPLICATE-001",
                        Title = "Duplicate error",
                        Message = "Duplicates are not allowed. Make sure to set a unique name for each SQL Server configuration"
                    });
                }

                // From here on only enabled SQL Server connections are inspected. Disabled ones
                // are saved without the job, backup, SSIS or statement checks.
                foreach (var connection in monitoring.Connections.Where(x => x.Enabled))
                {
                    // Blank strings and values starting with PROTECTED_ (compared ordinally, so
                    // the case must match) are not parsed. Any other text is handed to
                    // SqlConnectionStringBuilder.
                    if (!string.IsNullOrWhiteSpace(connection.ConnectionString) && !connection.ConnectionString.StartsWith("PROTECTED_", StringComparison.Ordinal))
                    {
                        try
                        {
                            // The builder is created only to parse the string and is thrown away.
                            // Its constructor throws on an unknown keyword or a malformed
                            // key/value pair, which the catch turns into SQLAPP01 naming the
                            // connection.
                            _ = new SqlConnectionStringBuilder(connection.ConnectionString);
                        }
                        catch (Exception)
                        {
                            errors.Add(new ErrorDto
                            {
                                Code = "SQLAPP01",
                                Title = "Invalid format",
                                Message = $"The Connection string is invalid for '{connection.Name}'."
                            });
                        }
                    }

                    // ========== SQL SERVER JOB VALIDATION ==========
                    if (connection.Job == null)
                    {
                        // A missing Job object is an error for every enabled connection. A Job
                        // that is present but disabled skips all job checks below.
                        errors.Add(new ErrorDto
                        {
                            Code = "SQLJ01",
                            Title = "Invalid configuration",
                            Message = "No Job configuration exists, please add at least one connection."
                        });
                    }
                    else
                    {
                        if (connection.Job.Enabled)
                        {
                            // Validate warning/error timespan format
                            if (!string.IsNullOrWhiteSpace(connection.Job.WarningTimeSpan))
                            {
                                // TimeSpan.TryParse uses the current culture. '1.00:00:00' reads
                                // as one day and a bare '30' as thirty days, while text such as '1
                                // day' fails. Empty or whitespace values are not checked at all,
                                // so leaving a span blank is allowed.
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

                            // Checked independently of the warning span, so both can fail and add
                            // two errors. Their relative sizes are not compared.
                            if (!string.IsNullOrWhiteSpace(connection.Job.ErrorTimeSpan))
                            {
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

                            // Check for duplicate job names within the same configuration
                            if (connection.Job.SpecificJobs != null && connection.Job.SpecificJobs.Count > 0)
                            {
                                // Job names are compared exactly and unnamed jobs are ignored.
                                // This check and the per-job span checks run only when the list
                                // has entries.
                                var duplicateJobs = connection.Job.SpecificJobs
                                    .Where(j => !string.IsNullOrEmpty(j.JobName))
                                    .GroupBy(j => j.JobName)
                                    .Any(g => g.Count() > 1);

                                if (duplicateJobs)
                                {
                                    errors.Add(new ErrorDto
                                    {
                                        Code = "SQLJ-DUPLICATE-001",
                                        Title = "Duplicate error",
                                        Message = $"Duplicate job names found in SQL Server '{connection.Name}'. Make sure each job name is unique within the same server configuration."
                                    });
                                }

                                // Validate specific job time spans
                                foreach (var job in connection.Job.SpecificJobs)
                                {
                                    // Every specific job is checked regardless of the duplicate
                                    // result, and each bad span adds its own error naming the job.
                                    if (!string.IsNullOrWhiteSpace(job.WarningTimeSpan))
                                    {
                                        if (!TimeSpan.TryParse(job.WarningTimeSpan, out _))
                                        {
                                            errors.Add(new ErrorDto
                                            {
                                                Code = "SQLJ-TS-003",
                                                Title = "Invalid TimeSpan format",
                                                Message = $"SQL Server '{connection.Name}' specific job '{job.JobName}' 'Warning Time Span' has invalid format: '{job.WarningTimeSpan}'. Expected format: days.hours:minutes:seconds (e.g., 1.00:00:00)"
                                            });
                                        }
                                    }

                                    if (!string.IsNullOrWhiteSpace(job.ErrorTimeSpan))
                                    {
                                        if (!TimeSpan.TryParse(job.ErrorTimeSpan, out _))
                                        {
                                            errors.Add(new ErrorDto
                                            {
                                                Code = "SQLJ-TS-004",
                                                Title = "Invalid TimeSpan format",
                                                Message = $"SQL Server '{connection.Name}' specific job '{job.JobName}' 'Error Time Span' has invalid format: '{job.ErrorTimeSpan}'. Expected format: days.hours:minutes:seconds (e.g., 2.00:00:00)"
                                            });
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // ========== SQL SERVER BACKUP VALIDATION ==========
                    if (connection.Backup == null)
                    {
                        // Follows the Job pattern: a null Backup is an error, and a disabled one
                        // skips the span and duplicate checks.
                        errors.Add(new ErrorDto
                        {
                            Code = "SQLB01",
                            Title = "Invalid backup configuration",
                            Message = "No backup configuration exists, please add at least one backup."
                        });
                    }
                    else
                    {
                        if (connection.Backup.Enabled)
                        {
                            // Validate warning/error timespan format
                            if (!string.IsNullOrWhiteSpace(connection.Backup.WarningTimeSpan))
                            {
                                // Same parsing rules as the job spans: culture-dependent, with
                                // blank values allowed.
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

                            // Check for duplicate database names within the same configuration
                            if (connection.Backup.SpecificBackups != null && connection.Backup.SpecificBackups.Count > 0)
                            {
                                // Specific backups are keyed by DatabaseName, so two entries for
                                // 'Sales' are rejected even when their spans differ. Entries with
                                // no database name are ignored.
                                var duplicateBackups = connection.Backup.SpecificBackups
                                    .Where(b => !string.IsNullOrEmpty(b.DatabaseName))
                                    .GroupBy(b => b.DatabaseName)
                                    .Any(g => g.Count() > 1);

                                if (duplicateBackups)
                                {
                                    errors.Add(new ErrorDto
                                    {
                                        Code = "SQLB-DUPLICATE-001",
                                        Title = "Duplicate error",
                                        Message = $"Duplicate database names found in backup configuration for SQL Server '{connection.Name}'. Make sure each database name is unique."
                                    });
                                }

                                // Validate specific backup time spans
                                foreach (var specificBackup in connection.Backup.SpecificBackups)
                                {
                                    // Each specific backup's spans are validated on their own, and
                                    // the error message names the database so that several
                                    // failures can be told apart.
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
                    }

                    // ========== SIZE CHECK VALIDATION ==========
                    if (connection.SizeCheck != null && connection.SizeCheck.Enabled)
                    {
                        // Size checks are optional: a null or disabled SizeCheck adds nothing, and
                        // only duplicate database names are checked, with no span parsing.
                        if (connection.SizeCheck.SpecificSizeChecks != null && connection.SizeCheck.SpecificSizeChecks.Count > 0)
                        {
                            var duplicateSizeChecks = connection.SizeCheck.SpecificSizeChecks
                                .Where(s => !string.IsNullOrEmpty(s.DatabaseName))
                                .GroupBy(s => s.DatabaseName)
                                .Any(g => g.Count() > 1);

                            if (duplicateSizeChecks)
                            {
                                errors.Add(new ErrorDto
                                {
                                    Code = "SQLSC-DUPLICATE-001",
                                    Title = "Duplicate error",
                                    Message = $"Duplicate database names found in size check configuration for SQL Server '{connection.Name}'. Make sure each database name is unique."
                                });
                            }
                        }
                    }

                    // ========== SSIS VALIDATION ==========
                    if (connection.SSIS != null && connection.SSIS.Enabled)
                    {
                        // For each project the ClearDateTime and its packages are checked first.
                        // The folder/project duplicate check over the whole list follows after the
                        // loop.
                        foreach (var project in connection.SSIS.SSISProjects ?? [])
                        {
                            // Validate project-level clear date time
                            if (!string.IsNullOrWhiteSpace(project.ClearDateTime))
                            {
                                // DateTime.TryParse uses the current culture, so the accepted date
                                // order follows the agent's locale. An empty value is allowed and
                                // not checked.
                                if (!DateTime.TryParse(project.ClearDateTime, out _))
                                {
                                    errors.Add(new ErrorDto
                                    {
                                        Code = "SSISDT-001",
                                        Title = "Invalid",
                                        Message = $"SQL Server '{connection.Name}' for SSIS has invalid 'Clear Date Time' ('{project.ClearDateTime}') for project='{project.ProjectName}', folder='{project.FolderName}'"
                                    });
                                }
                            }

                            // Check for duplicate package names within the same project
                            if (project.Packages != null)
                            {
                                // Validate package-level clear date time
                                foreach (var package in project.Packages)
                                {
                                    // Each package's ClearDateTime is checked the same way as the
                                    // project's, and every bad value adds its own error.
                                    if (!string.IsNullOrWhiteSpace(package.ClearDateTime))
                                    {
                                        if (!DateTime.TryParse(package.ClearDateTime, out _))
                                        {
                                            errors.Add(new ErrorDto
                                            {
                                                Code = "SSISDT-002",
                                                Title = "Invalid DateTime format",
                                                Message = $"SQL Server '{connection.Name}' SSIS package '{package.PackageName}' in project '{project.ProjectName}', folder '{project.FolderName}' has invalid 'Clear Date Time': '{package.ClearDateTime}'"
                                            });
                                        }
                                    }
                                }
                                // Package names are compared within one project only, so the same
                                // package name under two projects is allowed.
                                var duplicatePackages = project.Packages
                                    .Where(p => !string.IsNullOrEmpty(p.PackageName))
                                    .GroupBy(p => p.PackageName)
                                    .Any(g => g.Count() > 1);

                                if (duplicatePackages)
                                {
                                    errors.Add(new ErrorDto
                                    {
                                        Code = "SSIS-DUPLICATE-001",
                                        Title = "Duplicate error",
                                        Message = $"Duplicate package names found in SSIS project '{project.ProjectName}' folder '{project.FolderName}' for SQL Server '{connection.Name}'. Make sure each package name is unique within the same project."
                                    });
                                }
                            }
                        }

                        // Check for duplicate project configurations (same folder/project combination)
                        if (connection.SSIS.SSISProjects != null && connection.SSIS.SSISProjects.Count > 0)
                        {
                            // Projects are keyed by the folder and project name pair. 'Etl'/'Load'
                            // twice is a duplicate, while 'Etl'/'Load' and 'Ops'/'Load' are not.
                            // Entries missing either name are skipped.
                            var duplicateProjects = connection.SSIS.SSISProjects
                                .Where(p => !string.IsNullOrEmpty(p.FolderName) && !string.IsNullOrEmpty(p.ProjectName))
                                .GroupBy(p => new { p.FolderName, p.ProjectName })
                                .Any(g => g.Count() > 1);

                            if (duplicateProjects)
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

                    // ========== SQL STATEMENTS VALIDATION ==========
                    if (connection.SqlStatements != null && connection.SqlStatements.Count > 0)
                    {
                        // Statement DisplayNames must be unique within one connection. Disabled
                        // statements count too, since this runs over the whole list.
                        var duplicateSqlStatements = connection.SqlStatements
                            .Where(s => !string.IsNullOrEmpty(s.DisplayName))
                            .GroupBy(s => s.DisplayName)
                            .Any(g => g.Count() > 1);

                        if (duplicateSqlStatements)
                        {
                            errors.Add(new ErrorDto
                            {
                                Code = "SQL-STMT-DUPLICATE-001",
                                Title = "Duplicate error",
                                Message = $"Duplicate SQL Statement DisplayNames found for SQL Server '{connection.Name}'. Make sure each DisplayName is unique."
                            });
                        }

                        // Checks monitoring statement names across all statements of this
                        // connection, enabled or not (see AddDuplicateMonitoringStatementError).
                        AddDuplicateMonitoringStatementError(connection, "SQL-STMT-DUPLICATE-002", $"SQL Server '{connection.Name}'", errors);

                        // The content checks below look only at enabled statements, and within
                        // them only at enabled monitoring statements. A null MonitoringStatements
                        // list counts as empty.
                        foreach (var sqlStmt in connection.SqlStatements.Where(s => s.Enabled))
                        {
                            foreach (var monitoringStatement in (sqlStmt.MonitoringStatements ?? new List<SqlMonitoringStatement>()).Where(m => m.Enabled))
                            {
                                // An enabled monitoring statement with a blank ExecuteCommand has
                                // nothing to run and is rejected.
                                if (string.IsNullOrWhiteSpace(monitoringStatement.ExecuteCommand))
                                {
                                    errors.Add(new ErrorDto
                                    {
                                        Code = "SQL-003",
                                        Title = "Mismatch",
                                        Message = $"SQL Server monitoring statement '{monitoringStatement.DisplayName}' of SQL Statement configuration '{sqlStmt.DisplayName}' does not contain any definition of work to be performed which is invalid"
                                    });
                                }
                            }

                            // With impersonation on, both credentials are required, and either one
                            // blank adds SQL-004. With impersonation off, neither field is checked
                            // here.
                            if (sqlStmt.EnableImpersonation)
                            {
                                if (string.IsNullOrWhiteSpace(sqlStmt.Password) || string.IsNullOrWhiteSpace(sqlStmt.UserName))
                                {
                                    errors.Add(new ErrorDto
                                    {
                                        Code = "SQL-004",
                                        Title = "Mismatch",
                                        Message = $"SQL Server SQL Statement configuration '{sqlStmt.DisplayName}' is invalid. Set both username and password for 'Impersonation' or leave both empty."
                                    });
                                }
                            }

                            // Validate connection string presence and integrated security/impersonation configuration
                            if (string.IsNullOrWhiteSpace(sqlStmt.ConnectionString))
                            {
                                // Separate from the connection-level string: every enabled
                                // statement must carry its own connection string, whatever the
                                // connection's setting.
                                errors.Add(new ErrorDto
                                {
                                    Code = "SQL-007",
                                    Title = "Connection string required",
                                    Message = $"SQL Server SQL Statement configuration '{sqlStmt.DisplayName}' requires a connection string. Please provide a connection string for this statement."
                                });
                            }
                            else if (!sqlStmt.ConnectionString.StartsWith("PROTECTED_", StringComparison.Ordinal))
                            {
                                // Strings with the PROTECTED_ prefix are not parsed, so their
                                // security mode is not inspected. Plain strings are parsed to read
                                // IntegratedSecurity.
                                try
                                {
                                    var csb = new SqlConnectionStringBuilder(sqlStmt.ConnectionString);
                                    // A string with Integrated Security runs under a Windows
                                    // identity, so it is accepted only with impersonation enabled.
                                    // The SQL-004 check above then also demands a username and
                                    // password.
                                    if (csb.IntegratedSecurity)
                                    {
                                        if (!sqlStmt.EnableImpersonation)
                                        {
                                            errors.Add(new ErrorDto
                                            {
                                                Code = "SQL-006",
                                                Title = "Impersonation required",
                                                Message = $"SQL Server SQL Statement configuration '{sqlStmt.DisplayName}' uses Integrated Security in its connection string. Please enable 'Use Impersonation' and provide a Domain username and password to execute this statement under the correct security context."
                                            });
                                        }
                                    }
                                }
                                catch
                                {
                                    // A parse failure adds SQL-005 and skips the Integrated
                                    // Security check for this statement.
                                    errors.Add(new ErrorDto
                                    {
                                        Code = "SQL-005",
                                        Title = "Invalid",
                                        Message = $"SQL Server SQL Statement configuration '{sqlStmt.DisplayName}' has an invalid connection string. This is not allowed."
                                    });
                                }
                            }

                            // Check for duplicate SQL script DisplayNames within the same SQL Statement
                            if (sqlStmt.SqlScripts != null && sqlStmt.SqlScripts.Count > 0)
                            {
                                // Action script names must be unique within one statement only, so
                                // two statements may each have a script named 'Cleanup'.
                                var duplicateSqlScripts = sqlStmt.SqlScripts
                                    .Where(script => !string.IsNullOrEmpty(script.DisplayName))
                                    .GroupBy(script => script.DisplayName)
                                    .Any(g => g.Count() > 1);

                                if (duplicateSqlScripts)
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

            // ========== AZURE SQL VALIDATION ==========
            if (monitoring.AzureSqlDatabases != null && monitoring.AzureSqlDatabases.Count > 0)
            {
                // Connection strings are compared as exact text across all Azure entries, enabled
                // or not. Blank strings are ignored.
                var duplicateAzureConnectionStrings = monitoring.AzureSqlDatabases
                    .Where(t => !string.IsNullOrEmpty(t.ConnectionString))
                    .GroupBy(x => x.ConnectionString)
                    .Any(g => g.Count() > 1);

                if (duplicateAzureConnectionStrings)
                {
                    errors.Add(new ErrorDto
                    {
                        Code = "ASQL-DUPLICATE-002",
                        Title = "Duplicate error",
                        Message = "Duplicates are not allowed. Make sure to set unique connection strings for Azure SQL Server configurations"
                    });
                }

                // Azure names are checked here as well as in the check across all types, so a
                // repeated Azure name yields both ASQL-DUPLICATE-001 and CONFIG-DUPLICATE-001.
                var duplicateAzureNames = monitoring.AzureSqlDatabases
                    .Where(t => !string.IsNullOrEmpty(t.Name))
                    .GroupBy(x => x.Name)
                    .Any(g => g.Count() > 1);

                if (duplicateAzureNames)
                {
                    errors.Add(new ErrorDto
                    {
                        Code = "ASQL-DUPLICATE-001",
                        Title = "Duplicate error",
                        Message = "Duplicates are not allowed. Make sure to set unique names for Azure SQL Server configurations"
                    });
                }

                // The per-connection checks cover enabled Azure entries only.
                foreach (var connection in monitoring.AzureSqlDatabases.Where(x => x.Enabled))
                {
                    // Same parsing rule as for SQL Server: blank and PROTECTED_ strings are
                    // skipped, and anything else must satisfy SqlConnectionStringBuilder.
                    if (!string.IsNullOrWhiteSpace(connection.ConnectionString) && !connection.ConnectionString.StartsWith("PROTECTED_", StringComparison.Ordinal))
                    {
                        try
                        {
                            _ = new SqlConnectionStringBuilder(connection.ConnectionString);
                        }
                        catch (Exception)
                        {
                            errors.Add(new ErrorDto
                            {
                                Code = "ASQLCONN01",
                                Title = "Invalid format",
                                Message = $"The Connection string is invalid for Azure database configuration '{connection.Name}'."
                            });
                        }
                    }

                    // Check for duplicate SQL statement DisplayNames within the same Azure SQL configuration
                    if (connection.SqlStatements != null && connection.SqlStatements.Count > 0)
                    {
                        // Statement DisplayNames must be unique within this Azure configuration.
                        // Statements with no name are left out of the grouping.
                        var duplicateSqlStatements = connection.SqlStatements
                            .Where(t => !string.IsNullOrEmpty(t.DisplayName))
                            .GroupBy(x => x.DisplayName)
                            .Any(g => g.Count() > 1);

                        if (duplicateSqlStatements)
                        {
                            errors.Add(new ErrorDto
                            {
                                Code = "ASQL-DUPLICATE-003",
                                Title = "Duplicate error",
                                Message = $"Duplicates of SQL Statements (DisplayName) are not allowed in Azure SQL Database '{connection.Name}'. Make sure to set unique names"
                            });
                        }

                        // Same cross-statement rule as for SQL Server, reported under the Azure
                        // code.
                        AddDuplicateMonitoringStatementError(connection, "ASQL-DUPLICATE-004", $"Azure SQL Database '{connection.Name}'", errors);

                        // Here every statement and every monitoring statement is checked whatever
                        // its Enabled flag, unlike the SQL Server section. Statement connection
                        // strings and impersonation are not checked for Azure.
                        foreach (var sqlStmt in connection.SqlStatements)
                        {
                            foreach (var monitoringStatement in sqlStmt.MonitoringStatements ?? new List<SqlMonitoringStatement>())
                            {
                                if (string.IsNullOrWhiteSpace(monitoringStatement.ExecuteCommand))
                                {
                                    errors.Add(new ErrorDto
                                    {
                                        Code = "ASQL-003",
                                        Title = "Mismatch",
                                        Message = $"Azure database monitoring statement '{monitoringStatement.DisplayName}' of SQL Statement configuration '{sqlStmt.DisplayName}' does not contain any definition of work to be performed which is invalid"
                                    });
                                }
                            }

                            // Check for duplicate SQL script DisplayNames within the same SQL Statement for Azure SQL
                            if (sqlStmt.SqlScripts != null && sqlStmt.SqlScripts.Count > 0)
                            {
                                // Action script names must be unique within each statement, as in
                                // the other sections.
                                var duplicateSqlScripts = sqlStmt.SqlScripts
                                    .Where(script => !string.IsNullOrEmpty(script.DisplayName))
                                    .GroupBy(script => script.DisplayName)
                                    .Any(g => g.Count() > 1);

                                if (duplicateSqlScripts)
                                {
                                    errors.Add(new ErrorDto
                                    {
                                        Code = "ASQL-SCRIPT-DUPLICATE-001",
                                        Title = "Duplicate error",
                                        Message = $"Duplicate Action Script DisplayNames found in SQL Statement '{sqlStmt.DisplayName}' for Azure SQL Database '{connection.Name}'. Make sure each Action Script DisplayName is unique within the same SQL Statement."
                                    });
                                }
                            }
                        }
                    }
                }
            }

            // ========== POSTGRESQL VALIDATION ==========
            if (monitoring.PostgreSqlDatabases != null && monitoring.PostgreSqlDatabases.Count > 0)
            {
                // PostgreSQL names must be unique among PostgreSQL entries, including disabled
                // ones. This section parses no connection string.
                var duplicatePsqlNames = monitoring.PostgreSqlDatabases
                    .Where(t => !string.IsNullOrEmpty(t.Name))
                    .GroupBy(x => x.Name)
                    .Any(g => g.Count() > 1);

                if (duplicatePsqlNames)
                {
                    errors.Add(new ErrorDto
                    {
                        Code = "PSQL-DUPLICATE-001",
                        Title = "Duplicate error",
                        Message = "Duplicates are not allowed. Make sure to set unique names for PostgreSQL Server configurations"
                    });
                }

                // Only enabled PostgreSQL entries get the statement checks.
                foreach (var connection in monitoring.PostgreSqlDatabases.Where(x => x.Enabled))
                {
                    if (connection.SqlStatements != null && connection.SqlStatements.Count > 0)
                    {
                        var duplicateSqlStatements = connection.SqlStatements
                            .Where(t => !string.IsNullOrEmpty(t.DisplayName))
                            .GroupBy(x => x.DisplayName)
                            .Any(g => g.Count() > 1);

                        if (duplicateSqlStatements)
                        {
                            errors.Add(new ErrorDto
                            {
                                Code = "PSQL-DUPLICATE-002",
                                Title = "Duplicate error",
                                Message = $"Duplicates of SQL Statements (DisplayName) are not allowed in PostgreSQL '{connection.Name}'. Make sure to set unique names"
                            });
                        }

                        // Same cross-statement rule for monitoring statement names, reported under
                        // the PostgreSQL code.
                        AddDuplicateMonitoringStatementError(connection, "PSQL-DUPLICATE-003", $"PostgreSQL '{connection.Name}'", errors);

                        // As in the Azure section, all statements and monitoring statements are
                        // checked regardless of Enabled, and a blank ExecuteCommand adds PSQL-003.
                        foreach (var sqlStmt in connection.SqlStatements)
                        {
                            foreach (var monitoringStatement in sqlStmt.MonitoringStatements ?? new List<SqlMonitoringStatement>())
                            {
                                if (string.IsNullOrWhiteSpace(monitoringStatement.ExecuteCommand))
                                {
                                    errors.Add(new ErrorDto
                                    {
                                        Code = "PSQL-003",
                                        Title = "Mismatch",
                                        Message = $"PostgreSQL monitoring statement '{monitoringStatement.DisplayName}' of SQL Statement configuration '{sqlStmt.DisplayName}' does not contain any definition of work to be performed which is invalid"
                                    });
                                }
                            }

                            // Check for duplicate SQL script DisplayNames within the same SQL Statement for PostgreSQL
                            if (sqlStmt.SqlScripts != null && sqlStmt.SqlScripts.Count > 0)
                            {
                                // Action script names must be unique within each statement,
                                // compared exactly, with blank names ignored.
                                var duplicateSqlScripts = sqlStmt.SqlScripts
                                    .Where(script => !string.IsNullOrEmpty(script.DisplayName))
                                    .GroupBy(script => script.DisplayName)
                                    .Any(g => g.Count() > 1);

                                if (duplicateSqlScripts)
                                {
                                    errors.Add(new ErrorDto
                                    {
                                        Code = "PSQL-SCRIPT-DUPLICATE-001",
                                        Title = "Duplicate error",
                                        Message = $"Duplicate Action Script DisplayNames found in SQL Statement '{sqlStmt.DisplayName}' for PostgreSQL '{connection.Name}'. Make sure each Action Script DisplayName is unique within the same SQL Statement."
                                    });
                                }
                            }
                        }
                    }
                }
            }

            // True only when no section added an error. The SETTINGS-001 case has already returned
            // false earlier.
            return errors.Count == 0;
        }
        catch (Exception exception)
        {
            // A throw anywhere above, for example from malformed JSON, stops the remaining checks.
            // Errors gathered before it stay in the list and this entry is appended.
            errors.Add(new ErrorDto
            {
                Code = "VALIDATION-ERROR",
                Title = "Validation error",
                Message = $"An error occurred during validation: {exception.Message}"
            });
            return false;
        }
    }

    /// <summary>
    /// Flattens the monitoring statements of every SQL statement in one configuration and adds a
    /// single error under the given code if any DisplayName repeats. For example, statement S1 with
    /// 'CPU' and 'Disk' and statement S2 with 'CPU' give a 'CPU' group of two, so one error is
    /// added. Names are compared exactly, null or empty names and null lists are skipped, and
    /// Enabled flags are ignored. Because it accepts ConnectionBase, the SQL Server, Azure SQL and
    /// PostgreSQL sections can all use it, each passing its own code and label.
    /// </summary>
    private static void AddDuplicateMonitoringStatementError(
        ConnectionBase configuration,
        string code,
        string configurationText,
        List<ErrorDto> errors)
    {
        var duplicateMonitoringStatements = (configuration.SqlStatements ?? new List<SqlStatement>())
            .SelectMany(statement => statement.MonitoringStatements ?? new List<SqlMonitoringStatement>())
            .Where(monitoringStatement => !string.IsNullOrEmpty(monitoringStatement.DisplayName))
            .GroupBy(monitoringStatement => monitoringStatement.DisplayName)
            .Any(group => group.Count() > 1);

        if (duplicateMonitoringStatements)
        {
            errors.Add(new ErrorDto
            {
                Code = code,
                Title = "Duplicate error",
                Message = $"Duplicate monitoring statement DisplayNames found for {configurationText}. Make sure each monitoring statement DisplayName is unique within the configuration, also across its SQL Statements."
            });
        }
    }

    /// <summary>
    /// Wraps the collected errors in a 400 response. The collection-level Error carries the fixed
    /// summary, and each ErrorDto becomes one ItemDto in the order found, so SQLJ01 and SQLB01
    /// together give an Items list of length two.
    /// </summary>
    private ActionResult<ApiCollectionDto> GetValidationBadRequest(List<ErrorDto> errors)
    {
        ApiCollectionDto badRequest = new()
        {
            Collection = new CollectionDto
            {
                Error = new ErrorDto
                {
                    Code = "400",
                    Title = "Configuration Error",
                    Message = "The configuration contains errors and could not be saved. Please correct the configuration and try again."
                },
                Items = []
            }
        };

        foreach (var error in errors)
        {
            badRequest.Collection.Items.Add(new ItemDto
            {
                Data = error
            });
        }

        return BadRequest(badRequest);
    }

    /// <summary>
    /// Synchronous overload that reads the settings file directly from the content root, bypassing
    /// the protection service. File.ReadAllText throws if the file is missing.
    /// </summary>
    private (string Settings, string Version) GetSettingsAndVersion(IOptionsSnapshot<VersionSettingsModel> versionModel, IWebHostEnvironment webHostEnvironment)
    {
        var filePath = Path.Combine(webHostEnvironment.ContentRootPath, Gallerel.Libraries.SettingsProtection.SettingFileName.Value);
        var settings = System.IO.File.ReadAllText(filePath);
        var version = GetVersion(versionModel.Value);
        return (settings, version);
    }

    /// <summary>
    /// Pairs the settings text with the schema from remoteConfigJsonService in a single
    /// RemoteConfigurationDto item, so Get and a successful save answer in the same shape.
    /// </summary>
    private ApiCollectionDto GetApiCollection(string agentSettings, string version)
    {
        ApiCollectionDto result = new()
        {
            Collection = new()
            {
                Version = version,
                Items = [
                    new ItemDto
                    {
                        Data = new RemoteConfigurationDto
                        {
                            Settings = agentSettings,
                            Schema = remoteConfigJsonService.GetSchema()
                        }
                    } ]
            }
        };

        return result;
    }

    /// <summary>
    /// Gives every SQL Server, Azure SQL and PostgreSQL entry that lacks an identifier a fresh
    /// random Guid. Entries that already have one keep it, so saving the same configuration twice
    /// leaves the identifiers unchanged. A null list, which validation allows, is skipped.
    /// </summary>
    private void GenerateGuids(SettingsRoot agentSettings)
    {
        foreach (var connection in agentSettings.Settings.Monitoring.Connections ?? [])
        {
            // Guid.Empty is the marker for an entry that has no identifier yet. Any other value,
            // even one typed in by hand, is kept as is.
            if (connection.ConfigurationId == Guid.Empty)
            {
                connection.ConfigurationId = Guid.NewGuid();
            }
        }

        foreach (var connection in agentSettings.Settings.Monitoring.AzureSqlDatabases ?? [])
        {
            if (connection.ConfigurationId == Guid.Empty)
            {
                connection.ConfigurationId = Guid.NewGuid();
            }
        }

        foreach (var connection in agentSettings.Settings.Monitoring.PostgreSqlDatabases ?? [])
        {
            if (connection.ConfigurationId == Guid.Empty)
            {
                connection.ConfigurationId = Guid.NewGuid();
            }
        }
    }
}
