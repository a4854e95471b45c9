using System.Globalization;
using System.Text.Json;
using Microsoft.Data.SqlClient;
using Gallerel.Agent.Database.DAL;
using Gallerel.Agent.Database.Models;
using Gallerel.Agent.Database.Settings;
using Gallerel.Agent.Database.Settings.Database;
using Gallerel.Agent.Database.Settings.Database.AzureSqlDatabase;
using Gallerel.Agent.Database.Settings.Database.PostgreSql;
using Gallerel.Agent.Database.Settings.Database.SqlServer;
using Gallerel.Agent.Database.Utilities;
using Gallerel.Agent.Database.ViewModels;
using Gallerel.Libraries.Agent.Dtos.Actions;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.Agent.Database.Services;

/// <summary>
/// The work behind the remote actions: finds the monitored connection a resource belongs to in the
/// agent settings, then reads or changes the settings, or runs the action against the server.
/// </summary>
public class ActionsHelperService(
    ILogger<ActionsHelperService> logger,
    SqlServerHelperService sqlServerHelper,
    PostgreSqlDatabaseHelperService postgreSqlHelper,
    SqlServerDataAccess sqlServerDataAccess)
{
    private const int PageSize = 20;

    private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNameCaseInsensitive = true };

    public JsonSerializerOptions GetJsonSerializerOptions() => JsonOptions;

    public void ValidateArgs(string resourceName, string categoryName, string applicationName)
    {
        if (string.IsNullOrWhiteSpace(resourceName) || string.IsNullOrWhiteSpace(categoryName) || string.IsNullOrWhiteSpace(applicationName))
        {
            throw new ArgumentException("The arguments 'resourceName', 'categoryName' and 'applicationName' are required.");
        }
    }

    #region Connections

    private static T GetConnection<T>(IEnumerable<T> connections, string applicationName) where T : ConnectionBase
        => connections.FirstOrDefault(c => c.Enabled && AgentHelper.Compare(c.Name, applicationName))
           ?? throw new ArgumentException($"No enabled connection named '{applicationName}' is configured.");

    private static SqlServerSettings GetSqlServer(AgentSettingsModel settings, string applicationName)
        => GetConnection(settings.Monitoring.Connections, applicationName);

    private static ConnectionBase GetConnection(AgentSettingsModel settings, string categoryName, string applicationName)
    {
        if (AgentHelper.Compare(categoryName, CategoryTypeService.AzureSqlStatements.Name) || AgentHelper.Compare(categoryName, CategoryTypeService.AzureSqlSizeChecks.Name))
            return GetConnection(settings.Monitoring.AzureSqlDatabases, applicationName);
        if (AgentHelper.Compare(categoryName, CategoryTypeService.PostgreSqlStatements.Name))
            return GetConnection(settings.Monitoring.PostgreSqlDatabases, applicationName);
        return GetSqlServer(settings, applicationName);
    }

    /// <summary>
    /// The statement whose monitoring statement is the resource (resource name = display name).
    /// </summary>
    private static (ConnectionBase Connection, SqlStatement Statement, SqlMonitoringStatement Monitoring) GetStatement(AgentSettingsModel settings, string resourceName, string applicationName, string categoryName)
    {
        var connection = GetConnection(settings, categoryName, applicationName);
        foreach (var statement in connection.SqlStatements)
        {
            var monitoring = statement.MonitoringStatements?.FirstOrDefault(m => AgentHelper.Compare(m.DisplayName, resourceName));
            if (monitoring != null)
                return (connection, statement, monitoring);
        }

        throw new ArgumentException($"No SQL statement named '{resourceName}' is configured for '{applicationName}'.");
    }

    private (SqlServerSettings Connection, string Folder, string Project) GetSsis(AgentSettingsModel settings, string applicationName)
    {
        if (!sqlServerHelper.TryParseSSISNames(applicationName, out var connectionName, out var folder, out var project))
            throw new ArgumentException($"'{applicationName}' is not an SSIS application name (connection/folder/project).");
        return (GetSqlServer(settings, connectionName), folder, project);
    }

    #endregion

    #region Views

    public (bool, object, string) GetSQLJobsDetailsViewModel(AgentSettingsModel settings, string resourceName, string applicationName)
    {
        var cs = GetSqlServer(settings, applicationName).ConnectionString;
        var details = sqlServerDataAccess.GetJobDetails(cs, resourceName);
        if (details == null)
            return (false, null, $"The SQL Job '{resourceName}' was not found.");

        var now = DateTime.UtcNow;
        var steps = sqlServerDataAccess.GetJobSteps(cs, details.JobId);
        var history = sqlServerDataAccess.JobHistory(cs, details.JobId, 1, PageSize);
        return (true, new
        {
            Job = new JobDetailsViewModel(details, now),
            Steps = steps.Select(s => new JobDetailsStepsViewModel(s, steps, now)).ToList(),
            Schedules = sqlServerDataAccess.GetJobSchedules(cs, details.JobId).Select(s => new JobDetailsScheduleViewModel(s, now, CultureInfo.CurrentCulture.Name)).ToList(),
            History = history.GroupBy(h => h.GroupNumber).Select(g => new JobHistoryGroupViewModel(g.Select(h => new JobHistoryViewModel(h)).ToList(), g.Key)).ToList()
        }, null);
    }

    public object GetSQLJobsListViewModel(AgentSettingsModel settings, string resourceName, string applicationName)
    {
        var (jobs, hasError) = sqlServerHelper.GetJobs(GetSqlServer(settings, applicationName));
        return new { Jobs = jobs, HasError = hasError };
    }

    public (bool, object, string) GetSQLJobsEditViewModel(AgentSettingsModel settings, string resourceName, string applicationName)
    {
        var job = GetSqlServer(settings, applicationName).Job;
        var specific = job.SpecificJobs.FirstOrDefault(j => AgentHelper.Compare(j.JobName, resourceName));
        return (true, new { JobName = resourceName, IsSpecific = specific != null, Settings = (object)specific ?? job }, null);
    }

    public object GetSQLJobsStartAtStepViewModel(AgentSettingsModel settings, string resourceName, string applicationName)
    {
        var cs = GetSqlServer(settings, applicationName).ConnectionString;
        var jobId = sqlServerDataAccess.GetJobId(cs, resourceName);
        return new { JobId = jobId, JobName = resourceName, Steps = sqlServerDataAccess.GetJobSteps(cs, jobId) };
    }

    public object GetAzureSQLSizeChecksEditViewModel(AgentSettingsModel settings, string resourceName, string applicationName)
        => GetConnection(settings.Monitoring.AzureSqlDatabases, applicationName).SizeCheck;

    public object GetStatementDetails(AgentSettingsModel settings, string resourceName, string applicationName, string categoryName)
    {
        var (_, statement, monitoring) = GetStatement(settings, resourceName, applicationName, categoryName);
        return new { Statement = statement.DisplayName, monitoring.DisplayName, monitoring.Description, monitoring.CommandType, monitoring.ExecuteCommand };
    }

    public object GetStatementActionScripts(AgentSettingsModel settings, string resourceName, string applicationName, string categoryName)
    {
        var (_, statement, _) = GetStatement(settings, resourceName, applicationName, categoryName);
        return new { ActionScripts = statement.SqlScripts.Where(s => s.Visible).ToList() };
    }

    public object GetSQLBackupsEditViewModel(AgentSettingsModel settings, string resourceName, string applicationName)
    {
        var backup = GetSqlServer(settings, applicationName).Backup;
        var specific = backup.SpecificBackups.FirstOrDefault(b => AgentHelper.Compare(b.DatabaseName, resourceName));
        return new { DatabaseName = resourceName, IsSpecific = specific != null, Settings = (SqlServerBackupBase)specific ?? backup };
    }

    public object GetSQLSizeChecksEditViewModel(AgentSettingsModel settings, string resourceName, string applicationName)
    {
        var sizeCheck = GetSqlServer(settings, applicationName).SizeCheck;
        var specific = sizeCheck.SpecificSizeChecks.FirstOrDefault(s => AgentHelper.Compare(s.DatabaseName, resourceName));
        return new { DatabaseName = resourceName, IsSpecific = specific != null, Settings = (Settings.Database.Base.SizeBase)specific ?? sizeCheck };
    }

    public object GetSQLInstanceDetailsViewModel(AgentSettingsModel settings, string resourceName, string applicationName)
        => sqlServerHelper.SQLInstanceDetails(GetSqlServer(settings, applicationName));

    public object GetSQLInstanceViewSqlServerLogViewModel(AgentSettingsModel settings, string resourceName, string applicationName, int? page)
    {
        var connection = GetSqlServer(settings, applicationName);
        var pagination = new PaginationViewModel(sqlServerHelper.ServerLogCount(connection), page ?? 1, PageSize);
        pagination.GeneratePages();
        return new { Entries = sqlServerHelper.ServerLog(connection, page ?? 1, PageSize), Pagination = pagination };
    }

    public object GetSQLBlockingEditViewModel(AgentSettingsModel settings, string resourceName, string applicationName)
        => GetSqlServer(settings, applicationName).Lock;

    public object GetSQLBlockingListViewModel(AgentSettingsModel settings, string resourceName, string applicationName)
        => new { Processes = sqlServerDataAccess.ListBlockedProcesses(GetSqlServer(settings, applicationName).ConnectionString) };

    public object GetSQLServerAgentDetailsViewModel(AgentSettingsModel settings, string resourceName, string applicationName)
        => sqlServerHelper.SQLAgentDetails(GetSqlServer(settings, applicationName));

    #endregion

    #region SSIS

    public (bool, string, string, string) ClearSSISPackage(AgentSettingsModel settings, string resourceName, string applicationName)
    {
        const string title = "Clear SSIS Package";
        var (connection, folder, project) = GetSsis(settings, applicationName);
        var projectSettings = connection.SSIS.GetSSISProject(folder, project);
        if (projectSettings == null)
            return (false, title, null, $"The SSIS project '{folder}/{project}' is not configured for '{connection.Name}'.");

        var package = projectSettings.Packages.FirstOrDefault(p => AgentHelper.Compare(p.PackageName, resourceName));
        if (package == null)
            projectSettings.Packages.Add(SSISProjectPackage.DefaultSettings(resourceName, DateTime.UtcNow));
        else
            package.ClearDateTime = DateTime.UtcNow.ToString("O");

        return (true, title, $"Failed executions of the SSIS package '{resourceName}' before now are ignored.", null);
    }

    public (bool, string, string, string) ClearSSISProjectLog(AgentSettingsModel settings, string resourceName, string applicationName)
    {
        var (connection, folder, project) = GetSsis(settings, applicationName);
        var projectSettings = connection.SSIS.GetSSISProject(folder, project);
        if (projectSettings == null)
        {
            projectSettings = SSISProject.DefaultSettings();
            projectSettings.FolderName = folder;
            projectSettings.ProjectName = project;
            connection.SSIS.SSISProjects.Add(projectSettings);
        }

        projectSettings.ClearDateTime = DateTime.UtcNow.ToString("O");
        return (true, "Clear SSIS Project", $"Failed executions of the SSIS project '{project}' before now are ignored.", null);
    }

    public (bool, object, string) GetSSISEventOverview(AgentSettingsModel settings, string applicationName, string data)
    {
        if (!long.TryParse(data, out var operationId))
            return (false, null, $"'{data}' is not an SSIS operation id.");

        var (connection, _, _) = GetSsis(settings, applicationName);
        var pagination = new PaginationViewModel(sqlServerHelper.SSISPackageExecutionOverviewCount(connection, operationId), 1, PageSize);
        return (true, new { Overview = sqlServerHelper.SSISPackageExecutionOverview(connection, operationId, 1, PageSize), Pagination = pagination }, null);
    }

    public (bool, object, string) GetSSISEventMessages(AgentSettingsModel settings, string applicationName, string data)
    {
        if (!long.TryParse(data, out var operationId))
            return (false, null, $"'{data}' is not an SSIS operation id.");

        var (connection, _, _) = GetSsis(settings, applicationName);
        var pagination = new PaginationViewModel(sqlServerHelper.SSISPackageEventMessagesCount(connection, operationId), 1, PageSize);
        return (true, new { Messages = sqlServerHelper.SSISPackageEventMessages(connection, operationId, 1, PageSize), Pagination = pagination }, null);
    }

    public (bool, object, string) GetSSISExecutionsView(AgentSettingsModel settings, string resourceName, string categoryName, string applicationName, string data)
    {
        var (connection, folder, project) = GetSsis(settings, applicationName);
        var filters = string.IsNullOrWhiteSpace(data) ? new SSISViewExecutionsFilterSettings() : JsonSerializer.Deserialize<SSISViewExecutionsFilterSettings>(data, JsonOptions);
        if (!AgentHelper.Compare(categoryName, CategoryTypeService.SsisProject.Name))
            filters.PackageName ??= resourceName;

        var pagination = new PaginationViewModel((int)sqlServerHelper.SSISPackageExecutionsCount(folder, project, filters, connection), filters.Page, PageSize);
        pagination.GeneratePages();
        return (true, new { Folder = folder, Project = project, Filters = filters, Executions = sqlServerHelper.SSISPackageExecutions(folder, project, filters, connection, filters.Page, PageSize), Pagination = pagination }, null);
    }

    #endregion

    #region Settings changes

    public void SaveStatementDescription(AgentSettingsModel settings, string resourceName, string categoryName, string applicationName, string description)
        => GetStatement(settings, resourceName, applicationName, categoryName).Monitoring.Description = description;

    /// <summary>
    /// Saves an edit form (Data) into the settings of the resource; nothing changes when it is invalid.
    /// </summary>
    public (bool, string, string, string) SaveData(AgentSettingsModel settings, ActionPostRequestDto data)
    {
        var errors = new List<Error>();
        string heading;
        if (AgentHelper.Compare(data.CategoryName, CategoryTypeService.SqlServerBackups.Name))
        {
            heading = "Save Backup";
            var save = JsonSerializer.Deserialize<SQLServerBackupSave>(data.Data, JsonOptions);
            var check = new SqlServerSpecificBackup { DatabaseName = data.ResourceName, Description = save.Description, WarningTimeSpan = save.WarningTimeSpan, ErrorTimeSpan = save.ErrorTimeSpan };
            if (check.IsValid(errors))
            {
                var backups = GetSqlServer(settings, data.ApplicationName).Backup.SpecificBackups;
                backups.RemoveAll(b => AgentHelper.Compare(b.DatabaseName, data.ResourceName));
                backups.Add(check);
            }
        }
        else if (AgentHelper.Compare(data.CategoryName, CategoryTypeService.SqlServerSizeChecks.Name))
        {
            heading = "Save Size Check";
            var save = JsonSerializer.Deserialize<SQLServerSizeCheckSave>(data.Data, JsonOptions);
            if (save.WarningSize > save.ErrorSize || save.WarningSizeLog > save.ErrorSizeLog)
                errors.Add(new Error { Code = "SIZE-01", Title = "Invalid configuration", Message = "A warning size must not be larger than its error size." });
            else
            {
                var checks = GetSqlServer(settings, data.ApplicationName).SizeCheck.SpecificSizeChecks;
                checks.RemoveAll(c => AgentHelper.Compare(c.DatabaseName, data.ResourceName));
                checks.Add(new SqlServerSpecificSizeCheck { DatabaseName = data.ResourceName, Description = save.Description, WarningSizeMB = save.WarningSize, ErrorSizeMB = save.ErrorSize, TransactionLogWarningSizeMB = save.WarningSizeLog, TransactionLogErrorSizeMB = save.ErrorSizeLog });
            }
        }
        else if (AgentHelper.Compare(data.CategoryName, CategoryTypeService.SqlServerJobs.Name))
        {
            heading = "Save SQL Job";
            var save = JsonSerializer.Deserialize<SqlServerJobSave>(data.Data, JsonOptions);
            var job = new SqlServerSpecificJob
            {
                JobName = data.ResourceName, Description = save.Description, WarningTimeSpan = save.WarningTimeSpan, ErrorTimeSpan = save.ErrorTimeSpan,
                DurationWarning = save.DurationWarning, DurationError = save.DurationError, ExpectedState = save.ExpectedState, NumberOfAllowedFails = save.NumberOfAllowedFails,
                LastClearDateTimeUTC = DateTime.TryParse(save.LastClearDateTimeUTC, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out var cleared) ? cleared : null
            };
            if (job.IsValid(errors))
            {
                var jobs = GetSqlServer(settings, data.ApplicationName).Job.SpecificJobs;
                jobs.RemoveAll(j => AgentHelper.Compare(j.JobName, data.ResourceName));
                jobs.Add(job);
            }
        }
        else if (AgentHelper.Compare(data.CategoryName, CategoryTypeService.SqlServerBlocking.Name))
        {
            heading = "Save Blocking";
            var save = JsonSerializer.Deserialize<SqlServerLock>(data.Data, JsonOptions);
            var current = GetSqlServer(settings, data.ApplicationName).Lock;
            (current.DurationWarning, current.DurationError) = (save.DurationWarning, save.DurationError);
        }
        else if (AgentHelper.Compare(data.CategoryName, CategoryTypeService.AzureSqlSizeChecks.Name))
        {
            heading = "Save Size Check";
            var save = JsonSerializer.Deserialize<AzureSqlDatabaseSizeCheck>(data.Data, JsonOptions);
            var current = GetConnection(settings.Monitoring.AzureSqlDatabases, data.ApplicationName).SizeCheck;
            (current.WarningSize, current.ErrorSize, current.SizeEvaluationType) = (save.WarningSize, save.ErrorSize, save.SizeEvaluationType);
        }
        else
        {
            return (false, null, null, $"Saving is not supported for the category '{data.CategoryName}'.");
        }

        return errors.Count == 0
            ? (true, heading, $"The settings of '{data.ResourceName}' were saved.", null)
            : (false, heading, null, string.Join(Environment.NewLine, errors.Select(e => e.Message)));
    }

    public void ClearSqlJob(AgentSettingsModel settings, string resourceName, string applicationName)
    {
        var jobs = GetSqlServer(settings, applicationName).Job.SpecificJobs;
        var job = jobs.FirstOrDefault(j => AgentHelper.Compare(j.JobName, resourceName));
        if (job == null)
        {
            job = SqlServerSpecificJob.DefaultSettings();
            job.JobName = resourceName;
            jobs.Add(job);
        }

        job.LastClearDateTimeUTC = DateTime.UtcNow;
    }

    #endregion

    #region Server actions

    /// <summary>
    /// Starts DBCC SHRINKDATABASE in the background; its outcome is only logged.
    /// </summary>
    public (bool, string) ShrinkDatabase(AgentSettingsModel settings, string resourceName, string applicationName)
    {
        var connection = GetSqlServer(settings, applicationName);
        _ = Task.Run(() =>
        {
            try
            {
                using var conn = new SqlConnection(connection.ConnectionString);
                using var cmd = new SqlCommand("DBCC SHRINKDATABASE(@databaseName)", conn) { CommandTimeout = 0 };
                cmd.Parameters.AddWithValue("@databaseName", resourceName);
                conn.Open();
                cmd.ExecuteNonQuery();
                logger.LogInformation("Shrink of database '{DatabaseName}' on '{ConnectionName}' completed", resourceName, connection.Name);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Shrink of database '{DatabaseName}' on '{ConnectionName}' failed", resourceName, connection.Name);
            }
        });
        return (true, null);
    }

    public (bool, string) TerminateBlockingProcess(AgentSettingsModel settings, string applicationName, int spid)
    {
        try
        {
            sqlServerDataAccess.TerminateServiceProcess(GetSqlServer(settings, applicationName).ConnectionString, spid);
            return (true, null);
        }
        catch (SqlException ex)
        {
            return (false, $"Cannot connect to or terminate on '{applicationName}': {ex.Message}");
        }
        catch (Exception ex) when (ex is ArgumentException or InvalidOperationException)
        {
            return (false, ex.Message);
        }
    }

    public (bool, string, string, string) StartSqlJob(AgentSettingsModel settings, string resourceName, string applicationName)
    {
        var cs = GetSqlServer(settings, applicationName).ConnectionString;
        var jobId = sqlServerDataAccess.GetJobId(cs, resourceName);
        if (jobId == Guid.Empty)
            return (false, resourceName, null, $"The SQL Job '{resourceName}' was not found.");

        var firstStep = sqlServerDataAccess.GetJobSteps(cs, jobId).OrderBy(s => s.Number).FirstOrDefault();
        sqlServerDataAccess.StartJob(cs, jobId.ToString());
        return (true, resourceName, $"{firstStep?.Number}", null);
    }

    public (bool, int?, string) SqlJobStartAtStep(AgentSettingsModel settings, string resourceName, string applicationName, string data)
    {
        var step = JsonSerializer.Deserialize<SQLServerJobStep>(data ?? "null", JsonOptions);
        if (step == null)
            return (false, null, "The step to start at is missing.");

        var cs = GetSqlServer(settings, applicationName).ConnectionString;
        var jobId = sqlServerDataAccess.GetJobId(cs, resourceName);
        var stepDb = sqlServerDataAccess.GetJobSteps(cs, jobId).FirstOrDefault(s => s.Number == step.Number);
        if (stepDb == null)
            return (false, null, $"The SQL Job '{resourceName}' has no step {step.Number}.");

        sqlServerDataAccess.StartJobAtStep(cs, jobId.ToString(), stepDb.Name);
        return (true, step.Number, null);
    }

    public (bool, string) StopSqlJob(AgentSettingsModel settings, string resourceName, string applicationName)
        => sqlServerHelper.StopSqlJob(resourceName, GetSqlServer(settings, applicationName))
            ? (true, null)
            : (false, $"The SQL Job '{resourceName}' is not running.");

    public void EnableSqlJob(AgentSettingsModel settings, string resourceName, string applicationName)
        => sqlServerHelper.UpdateSqlJob(resourceName, true, GetSqlServer(settings, applicationName));

    public void DisableSqlJob(AgentSettingsModel settings, string resourceName, string applicationName)
        => sqlServerHelper.UpdateSqlJob(resourceName, false, GetSqlServer(settings, applicationName));

    /// <summary>
    /// Runs the action script named in Data, one of the visible scripts of the resource's statement.
    /// </summary>
    public (bool, object, string) ExecuteActionScript(AgentSettingsModel settings, string resourceName, string categoryName, string applicationName, string data)
    {
        try
        {
            var (connection, statement, _) = GetStatement(settings, resourceName, applicationName, categoryName);
            var script = statement.SqlScripts.FirstOrDefault(s => s.Visible && AgentHelper.Compare(s.DisplayName, data))
                         ?? throw new ArgumentException($"No action script named '{data}' is available for '{resourceName}'.");
            object result = connection is PostgreSqlSettings
                ? postgreSqlHelper.ExecuteActionScript(connection.ConnectionString, script, statement)
                : new BaseConnectionDataAccess(connection.ConnectionString).ExecuteActionScript(script, statement);
            return (true, result, null);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Action script '{Script}' for '{ResourceName}' failed", data, resourceName);
            return (false, null, ex.Message);
        }
    }

    #endregion
}
