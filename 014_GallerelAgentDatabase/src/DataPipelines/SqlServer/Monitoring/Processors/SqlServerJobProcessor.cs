/*
 * Keeps an in-memory set of SQL Server job resources up to date from monitoring messages and
 * grades each job as Ok, Warning, Error or Unavailable. ProcessAsync sends each full-state message
 * down one of three paths: marking initial collection complete, deleting a resource, or rebuilding
 * job resources through ProcessJobs. ProcessJobs looks up the connection's settings, chooses
 * general or per-job thresholds, and the evaluators mostly change status through RaiseStatusCode,
 * which never lowers it. Every resource is keyed by name, application and category, compared
 * case-insensitively, and AddOrUpdate replaces any earlier entry with the same key.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Agent.Database.DataPipelines.SqlServer.Monitoring.Models;
using Gallerel.Agent.Database.Services;
using Gallerel.Agent.Database.Settings;
using Gallerel.Agent.Database.Settings.Database.SqlServer;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.Database.DataPipelines.SqlServer.Monitoring.Processors
{
    /// <summary>
    /// Processor for SQL Server Job monitoring events from Bus.
    /// </summary>
    public class SqlServerJobProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
    {
        private readonly ILogger<SqlServerJobProcessor> _logger;
        private readonly IOptionsMonitor<AgentSettingsModel> _agentSettings;
        /// <summary>
        /// Category id fetched once in the constructor; every resource this class creates carries
        /// it, and every removal here matches on it, so entries of other categories are left alone.
        /// </summary>
        private readonly int _categoryId;

        /// <summary>
        /// Shared case-insensitive ordinal comparer for job, application and connection names, so
        /// 'Backup' and 'BACKUP' identify the same resource and the same settings entry.
        /// </summary>
        private static readonly StringComparer _stringComparer = StringComparer.OrdinalIgnoreCase;

        public SourceType HandledType => SourceType.SqlServerJob;

        /// <summary>
        /// Set to true when a message flags the initial collection as complete; nothing in this
        /// class sets it back to false.
        /// </summary>
        public bool InitialProsessingComplete { get; set; }

        /// <summary>
        /// Accumulated state of the processor; within this class entries change only through
        /// AddOrUpdate, RemoveResource and HandleDeletion.
        /// </summary>
        public ResourceCollection Resources { get; } = new();

        public SqlServerJobProcessor(IOptionsMonitor<AgentSettingsModel> options, ILogger<SqlServerJobProcessor> logger)
        {
            _logger = logger;
            _agentSettings = options;
            _categoryId = CategoryTypeService.SqlServerJobs.CategoryId;
        }

        /// <summary>
        /// Handles one message synchronously and returns an already completed task. Messages
        /// without full-state data are ignored. The completion flag is checked before Delete, so a
        /// message carrying both is treated only as the completion marker. Exceptions are logged
        /// and swallowed, so one bad message does not fault the caller.
        /// </summary>
        public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
        {
            try
            {
                _logger.LogTrace("SqlServerJobProcessor: Processing message of type {Type}", message.Type);

                if (message.SqlServerFullStateData is { } fullStateData)
                {
                    if (fullStateData.InitialCollectionComplete)
                    {
                        _logger.LogInformation("SqlServerJobProcessor: Initial collection complete - {ResourceCount} resources", Resources.Count);

                        InitialProsessingComplete = true;
                    }
                    else if (fullStateData.Delete)
                    {
                        _logger.LogTrace("SqlServerJobProcessor: Processing deletion for resource '{ResourceName}' in application '{ApplicationName}'", message.SqlServerFullStateData.ResourceName, message.SqlServerFullStateData.ApplicationName);

                        HandleDeletion(message.SqlServerFullStateData);
                    }
                    else
                    {
                        _logger.LogTrace("SqlServerJobProcessor: Processing job data for application '{ApplicationName}'", message.SqlServerFullStateData.ApplicationName);

                        ProcessJobs(message.SqlServerFullStateData);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "SqlServerJobProcessor: Error processing message of type {Type}", message.Type);
            }

            return Task.CompletedTask;
        }

        #region Job processing methods

        private void ProcessJobs(SqlServerFullStateData fullStateData)
        {
            try
            {
                // The application name serves both to find the connection's settings and as the
                // Application key on every resource written below.
                var connectionName = fullStateData.ApplicationName;

                _logger.LogTrace("SqlServerJobProcessor: Processing jobs for connection '{ConnectionName}'", connectionName);

                // Get connection settings for thresholds
                var connectionSettings = GetConnectionSettings(connectionName);
                // Without a matching configured connection nothing is added or removed, so
                // existing resources for that connection keep their last state.
                if (connectionSettings == null)
                {
                    _logger.LogWarning("SqlServerJobProcessor: Connection settings not found for: {ConnectionName}", connectionName);
                    return;
                }

                // Check if connection was unavailable
                if (fullStateData.SqlServerInstance != null && !fullStateData.SqlServerInstance.IsConnectionAvailable)
                {
                    // When the instance reports the connection unavailable, only placeholders for
                    // specific jobs are written; job resources from earlier messages are not
                    // cleared. A missing job payload becomes an empty list, giving zero
                    // placeholders.
                    var unavailablePlaceholders = fullStateData.SqlServerJob?.UnavailableSpecificResources ?? new List<UnavailableResourceData>();

                    _logger.LogWarning("SqlServerJobProcessor: Connection '{ConnectionName}' is unavailable - rendering {Count} specific job placeholders", connectionName, unavailablePlaceholders.Count);

                    // Render placeholders for specific jobs using their configured thresholds
                    foreach (var placeholder in unavailablePlaceholders)
                    {
                        AddUnavailableSpecificResource(placeholder, connectionName, fullStateData.Description);
                    }

                    return; // Don't process further if connection unavailable
                }

                // Check if job data is available
                var jobData = fullStateData.SqlServerJob;
                // An available connection with no job payload leaves all resources unchanged.
                if (jobData == null)
                {
                    _logger.LogTrace("SqlServerJobProcessor: No job data present for connection '{ConnectionName}'", connectionName);
                    return;
                }

                // Check for job errors
                if (jobData.HasJobErrors)
                {
                    // A collection error yields one virtual resource under the shared SqlJobs name
                    // for this connection, replacing any earlier one; individual job resources
                    // keep their last state.
                    _logger.LogWarning("SqlServerJobProcessor: Job data has errors for connection '{ConnectionName}' - creating UNAVAILABLE resource", connectionName);

                    // Create an "Unavailable" resource to indicate monitoring issue
                    AddOrUpdate(new Resource
                    {
                        Name = Database.Models.Constants.SqlJobs,
                        Application = connectionName,
                        ApplicationDescription = fullStateData.Description,
                        Description = "This is a virtual resource and exists only because there is a problem with either the configuration or fetching information about jobs from the target SQL Server instance. Please contact the system administrator to review the root cause of this problem",
                        LogText = "There was a problem fetching information about jobs. Please review the diagnostics file",
                        CategoryId = _categoryId,
                        StatusCode = ResourceStatusCodeDto.Unavailable
                    });

                    return; // Don't process individual jobs if there are collection errors
                }

                // Success - remove "Unavailable" resource
                RemoveResource(Database.Models.Constants.SqlJobs, connectionName);

                // Process each job
                _logger.LogTrace("SqlServerJobProcessor: Processing {JobCount} jobs for connection '{ConnectionName}'", jobData.Jobs.Count, connectionName);
                // Reaching this loop means collection succeeded, so the virtual error resource
                // from an earlier failing message has just been removed. Each job starts as Ok
                // with empty log text and is changed only by the evaluators and the Clear check
                // below.
                foreach (var job in jobData.Jobs)
                {
                    _logger.LogTrace("SqlServerJobProcessor: Evaluating job '{JobName}' (Enabled: {Enabled}, LastRunStatus: {LastRunStatus})", job.Name, job.Enabled, job.LastRunStatus);

                    var resource = new Resource
                    {
                        Name = job.Name,
                        Description = job.Description ?? string.Empty,
                        CategoryId = _categoryId,
                        Application = connectionName,
                        ApplicationDescription = fullStateData.Description,
                        StatusCode = ResourceStatusCodeDto.Ok,
                        LogText = string.Empty
                    };

                    var specificJobListed = false;

                    // Check for specific job settings
                    var specificJob = connectionSettings.Job.SpecificJobs.FirstOrDefault(t => _stringComparer.Equals(t.JobName, job.Name));
                    // Job names are matched against SpecificJobs case-insensitively and the first
                    // match wins; unlisted jobs fall back to the connection's general Job
                    // thresholds.
                    if (specificJob == null)
                    {
                        // Use general JobSettings
                        _logger.LogTrace("SqlServerJobProcessor: Evaluating job '{JobName}' with general settings", job.Name);

                        EvaluateJobWithGeneralSettings(job, connectionSettings.Job, resource);
                    }
                    else
                    {
                        specificJobListed = true;

                        // Use SpecificJobs settings
                        _logger.LogTrace("SqlServerJobProcessor: Evaluating job '{JobName}' with specific settings", job.Name);

                        EvaluateJobWithSpecificSettings(job, specificJob, resource);
                    }

                    // Check if errors should be suppressed due to Clear operation (only for specific jobs)
                    if (resource.StatusCode == ResourceStatusCodeDto.Error && specificJobListed)
                    {
                        // Clear suppression applies only to listed jobs and only when both
                        // timestamps exist. Example: a job whose last run was at 08:00 and which
                        // was cleared at 09:00 goes back to Ok with the explanation prefixed; a
                        // run at 10:00 after that Clear keeps its Error. The reset covers any
                        // Error, whether from a failure, the expected-state check, the time frame
                        // or the duration.
                        if (specificJob.LastClearDateTimeUTC != null && job.LastRunTime != null)
                        {
                            if (job.LastRunTime.Value < specificJob.LastClearDateTimeUTC.Value)
                            {
                                _logger.LogDebug("SqlServerJobProcessor: Suppressing error for job '{JobName}' due to Clear operation at {ClearTime}", job.Name, specificJob.LastClearDateTimeUTC.Value);

                                // Error happened before the Clear - suppress it
                                resource.StatusCode = ResourceStatusCodeDto.Ok;
                                resource.LogText = "The previous run failed, but the system suppressed the error state due to an earlier Clear operation. " + resource.LogText;
                            }
                        }
                    }

                    // Written after all checks so the stored resource holds the final status and
                    // text.
                    AddOrUpdate(resource);
                }

                // Render placeholders for specifically monitored jobs that don't exist on the instance
                var unavailableSpecificResources = jobData.UnavailableSpecificResources;
                // The warning is logged only when placeholders exist, while the loop below simply
                // does nothing on an empty list.
                if (unavailableSpecificResources.Count > 0)
                {
                    _logger.LogWarning("SqlServerJobProcessor: Rendering {MissingCount} placeholders for specifically monitored jobs not found on '{ConnectionName}'", unavailableSpecificResources.Count, connectionName);
                }

                foreach (var placeholder in unavailableSpecificResources)
                {
                    AddUnavailableSpecificResource(placeholder, connectionName, fullStateData.Description);
                }
            }
            catch (Exception ex)
            {
                // A failure is logged for the whole message; resources already written earlier in
                // the same call stay in the collection.
                _logger.LogError(ex, "SqlServerJobProcessor: Error processing jobs for connection '{ConnectionName}'", fullStateData.ApplicationName);
            }
        }

        private void EvaluateJobWithGeneralSettings(JobState job, SqlServerJob generalSettings, Resource resource)
        {
            // General settings grade a disabled job as Warning; enabled jobs are checked with zero
            // allowed fails, so any failed last run becomes an Error.
            if (job.Enabled)
            {
                EvaluateEnabledJob(job, generalSettings.DurationWarning, generalSettings.DurationError, generalSettings.WarningTimeSpan, generalSettings.ErrorTimeSpan, 0, resource);
            }
            else
            {
                resource.StatusCode = ResourceStatusCodeDto.Warning;
                resource.LogText = "SQL Job is disabled";
            }
        }

        private void EvaluateJobWithSpecificSettings(JobState job, SqlServerSpecificJob specificSettings, Resource resource)
        {
            // An enabled job that should be disabled is set to Error yet still goes through the
            // enabled checks; later time-frame and duration results replace it only if their code
            // compares higher, while a failed run appends its text to the existing message.
            if (job.Enabled == true)
            {
                if (specificSettings.ExpectedState == false)
                {
                    resource.StatusCode = ResourceStatusCodeDto.Error;
                    resource.LogText = "SQL Job is not in the expected state (Disabled)";
                }

                EvaluateEnabledJob(job, specificSettings.DurationWarning, specificSettings.DurationError, specificSettings.WarningTimeSpan, specificSettings.ErrorTimeSpan, specificSettings.NumberOfAllowedFails, resource);
            }
            else if (specificSettings.ExpectedState == true)
            {
                resource.StatusCode = ResourceStatusCodeDto.Error;
                resource.LogText = "SQL Job is not in the expected state (Enabled)";
            }
            else
            {
                // Any ExpectedState other than true leaves a disabled job Ok.
                resource.StatusCode = ResourceStatusCodeDto.Ok;
                resource.LogText = "SQL Job is in the expected state (Disabled)";
            }
        }

        /// <summary>
        /// Checks run in a fixed order: last-run failure, current run duration, time since last
        /// run, last run duration. The failure branch sets Error directly and appends text; the
        /// rest go through RaiseStatusCode, so a later result replaces status and text only when
        /// its code compares higher.
        /// </summary>
        private void EvaluateEnabledJob(JobState job, int durationWarning, int durationError, string warningTimeSpan, string errorTimeSpan, int numberOfAllowedFails, Resource resource)
        {
            // Check job failure status
            if (job.LastRunStatus == JobStatus.Failed)
            {
                // With N allowed fails above zero, an Error needs more than N consecutive fails:
                // with N = 3 a count of 4 is an Error, while 3 or a missing count leaves the
                // status unchanged.
                if (numberOfAllowedFails > 0)
                {
                    if (job.ConsecutiveFails != null && job.ConsecutiveFails.ConsecutiveFails > numberOfAllowedFails)
                    {
                        resource.StatusCode = ResourceStatusCodeDto.Error;
                        SetResourceLogText(resource, $"SQL Job failed. The alert is active because the allowed consecutive fails exceed the monitoring threshold of {numberOfAllowedFails} attempts");
                    }
                }
                else
                {
                    resource.StatusCode = ResourceStatusCodeDto.Error;
                    SetResourceLogText(resource, "SQL Job failed");
                }
            }

            // Check for currently running job
            if (job.IsRunning)
            {
                // A running job is timed against the same duration thresholds as finished runs,
                // using its elapsed run time.
                if (job.CurrentRunDuration != null)
                {
                    var timeStatusCode = EvaluateExpectedDuration((long)job.CurrentRunDuration, durationWarning, durationError, out var logText);
                    RaiseStatusCode(resource, timeStatusCode, logText);
                }
            }

            // Jobs with no last run status skip both the time-frame check and the last-run
            // duration check.
            if (job.LastRunStatus != null)
            {
                var timeStatusCode = EvaluateExpectedTimeFrame(job, warningTimeSpan, errorTimeSpan, out var logText);
                RaiseStatusCode(resource, timeStatusCode, logText);

                // Check execution duration for completed jobs
                if (job.LastRunDuration != null)
                {
                    timeStatusCode = EvaluateExpectedDuration(job.LastRunDuration.Value, durationWarning, durationError, out logText);
                    RaiseStatusCode(resource, timeStatusCode, logText);
                }
            }
        }

        private ResourceStatusCodeDto EvaluateExpectedTimeFrame(JobState job, string warningTimeSpan, string errorTimeSpan, out string logText)
        {
            // Uses local time for the cut-off. The error span is tested first, so a job past both
            // thresholds reports Error. Example: with an error span of 1.00:00:00 and a warning
            // span of 06:00:00, a last run 8 hours ago is Warning and one 30 hours ago is Error. A
            // string TimeSpan.TryParse rejects disables that threshold, and a missing LastRunTime
            // makes both comparisons false, giving Ok.
            var now = DateTime.Now;
            logText = string.Empty;

            // Check for error threshold first
            if (TimeSpan.TryParse(errorTimeSpan, out var threeshholdErrorTimeSpan))
            {
                if (job.LastRunTime < now.Subtract(threeshholdErrorTimeSpan))
                {
                    // A run still in progress gets the shared still-running text instead of the
                    // not-run text.
                    logText = job.LastRunStatus == JobStatus.InProgress
                        ? Database.Models.Constants.StillRunningJob_ErrorThresholdMessage
                        : "SQL Job has NOT run within the expected time frame, Error threshold time span " + Libraries.Common.Generic.TimeSpans.ToReadableString(threeshholdErrorTimeSpan);
                    return ResourceStatusCodeDto.Error;
                }
            }

            // Check for warning threshold
            if (TimeSpan.TryParse(warningTimeSpan, out var threeshholdWarningTimeSpan))
            {
                if (job.LastRunTime < now.Subtract(threeshholdWarningTimeSpan))
                {
                    logText = job.LastRunStatus == JobStatus.InProgress
                        ? Database.Models.Constants.StillRunningJob_WarningThresholdMessage
                        : "SQL Job has NOT run within the expected time frame, Warning threshold time span " + Libraries.Common.Generic.TimeSpans.ToReadableString(threeshholdWarningTimeSpan);

                    return ResourceStatusCodeDto.Warning;
                }
            }

            return ResourceStatusCodeDto.Ok;
        }

        private ResourceStatusCodeDto EvaluateExpectedDuration(long lastRunDuration, int durationWarning, int durationError, out string logText)
        {
            // A negative threshold turns that check off. Example: with warning 60 and error 300, a
            // 120-second run is Warning, 400 is Error, and exactly 300 is only Warning because the
            // test is strictly greater. A threshold of 0 flags any run longer than zero seconds.
            logText = string.Empty;

            // SQL returns durations as seconds
            if (durationError >= 0 && lastRunDuration > durationError)
            {
                logText = $"The SQL Job execution time is long and has exceeded the Error threshold duration of {durationError} seconds";

                return ResourceStatusCodeDto.Error;
            }

            if (durationWarning >= 0 && lastRunDuration > durationWarning)
            {
                logText = $"The SQL Job execution time is long and has exceeded the Warning threshold duration of {durationWarning} seconds";

                return ResourceStatusCodeDto.Warning;
            }

            return ResourceStatusCodeDto.Ok;
        }

        /// <summary>
        /// Builds an Unavailable resource from a placeholder's name and text, keyed like a real
        /// job, so a later real job of that name in the same connection replaces it.
        /// </summary>
        private void AddUnavailableSpecificResource(UnavailableResourceData placeholder, string connectionName, string description)
        {
            AddOrUpdate(new Resource
            {
                Name = placeholder.Name,
                Application = connectionName,
                ApplicationDescription = description,
                Description = placeholder.Description ?? string.Empty,
                CategoryId = _categoryId,
                LogText = placeholder.LogText,
                StatusCode = ResourceStatusCodeDto.Unavailable
            });
        }

        #endregion Job processing methods

        #region Utility methods

        private void HandleDeletion(SqlServerFullStateData message)
        {
            try
            {
                // Removes every entry matching the deleted name and application in this category;
                // a count of zero is logged as a no-op, not treated as an error.
                var removed = Resources.RemoveAll(r =>
                    _stringComparer.Equals(r.Name, message.ResourceName) &&
                    _stringComparer.Equals(r.Application, message.ApplicationName) &&
                    r.CategoryId == _categoryId);

                if (removed == 0)
                {
                    _logger.LogDebug("SqlServerJobProcessor: No resources found to delete for '{ResourceName}' in '{ApplicationName}'", message.ResourceName, message.ApplicationName);
                }
                else
                {
                    _logger.LogInformation("SqlServerJobProcessor: Removed {Count} job resource(s) '{ResourceName}' for '{ConnectionName}'", removed, message.ResourceName, message.ApplicationName);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "SqlServerJobProcessor: Error deleting resource '{ResourceName}' for '{ApplicationName}'", message.ResourceName, message.ApplicationName);
            }
        }

        private SqlServerSettings? GetConnectionSettings(string connectionName)
        {
            // Read through CurrentValue on each call, so edited settings apply from the next
            // message on. A missing monitoring or connections section yields null, which the
            // caller treats as an unconfigured connection.
            var monitoring = _agentSettings.CurrentValue.Monitoring;

            return monitoring?.Connections?.FirstOrDefault(c => _stringComparer.Equals(c.Name, connectionName));
        }

        private void RemoveResource(string resourceName, string applicationName)
        {
            // Uses the same key as AddOrUpdate; when nothing matches it returns quietly without
            // logging.
            var removed = Resources.RemoveAll(r => _stringComparer.Equals(r.Name, resourceName) && _stringComparer.Equals(r.Application, applicationName) && r.CategoryId == _categoryId);

            if (removed > 0)
            {
                _logger.LogInformation("SqlServerJobProcessor: Removed stale job resource '{ResourceName}' for '{ConnectionName}'", resourceName, applicationName);
            }
        }

        private void AddOrUpdate(Resource resource)
        {
            try
            {
                // The previous entry is fetched before replacement so the log can report whether
                // the status changed; both lookups use the same name, category and application
                // key.
                var previousResource = Resources.FirstOrDefault(r => _stringComparer.Equals(r.Name, resource.Name) && r.CategoryId == resource.CategoryId && _stringComparer.Equals(r.Application, resource.Application));

                Resources.AddOrReplace(resource, r => _stringComparer.Equals(r.Name, resource.Name) && r.CategoryId == resource.CategoryId && _stringComparer.Equals(r.Application, resource.Application));

                // Log status changes with appropriate level
                if (previousResource != null)
                {
                    if (previousResource.StatusCode != resource.StatusCode)
                    {
                        _logger.LogDebug("SqlServerJobProcessor: Resource '{Name}' status changed from {OldStatus} to {NewStatus}", resource.Name, previousResource.StatusCode, resource.StatusCode);
                    }
                    else
                    {
                        _logger.LogTrace("SqlServerJobProcessor: Resource '{Name}' updated with same status {StatusCode}", resource.Name, resource.StatusCode);
                    }
                }
                else
                {
                    _logger.LogInformation("SqlServerJobProcessor: Added new resource '{Name}' - Status: {StatusCode}", resource.Name, resource.StatusCode);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "SqlServerJobProcessor: Error adding or updating resource '{Name}' in application '{Application}'", resource.Name, resource.Application);
            }
        }

        /// <summary>
        /// Compares by the enum's underlying value, so an equal or lower code leaves status and
        /// text untouched. A non-empty logText replaces the current text rather than appending; an
        /// empty one keeps the old text while still raising the code.
        /// </summary>
        private static void RaiseStatusCode(Resource resource, ResourceStatusCodeDto newStatus, string? logText = null)
        {
            // Only escalate, never downgrade
            if (newStatus > resource.StatusCode)
            {
                resource.StatusCode = newStatus;
                if (!string.IsNullOrEmpty(logText))
                {
                    resource.LogText = logText;
                }
            }
        }

        private static void SetResourceLogText(Resource resource, string msg)
        {
            // Whitespace-only text is overwritten. Example: existing text 'SQL Job is not in the
            // expected state (Disabled)' plus 'SQL Job failed' gives both joined by '. '.
            if (string.IsNullOrWhiteSpace(resource.LogText))
            {
                resource.LogText = msg;
            }
            else
            {
                resource.LogText = resource.LogText + ". " + msg;
            }
        }

        #endregion Utility methods
    }
}
