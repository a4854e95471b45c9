/*
 * Builds BizTalk health-check resources by querying the management, MessageBox, tracking and msdb
 * databases through SqlClient, and turns counts and flags into ResourceStatusCode values with log
 * text. The static Initialize sets spool and tracking-data thresholds and grace times that every
 * instance shares. The constructor reads per-instance thresholds, the command timeout and the SQL
 * Agent and SSO switches. DoHealthCheck and DoHealthCheckAsync build the main resource list.
 * DoSpoolDataTrackingCheck(Async) compares counts against static first-breach timestamps, so a
 * breach escalates only after its grace time, and records statistics that callers read and reset.
 * Maintenance methods close orphaned tracking instances and rebuild message reference counts.
 */
using Microsoft.Data.SqlClient;

using Gallerel.Libraries.Api.Extensions;
using Gallerel.Libraries.Common.Assemblies;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.Base.Time;
using Gallerel.Libraries.Models.Generic.Metrics;
using Gallerel.Libraries.Models.Generic.Metrics.Colors;
using Gallerel.Libraries.Models.Generic.Metrics.DataSet;
using Gallerel.Libraries.Models.Generic.Metrics.Interfaces;
using Gallerel.Libraries.Models.Generic.Metrics.Storage;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.MonitoringAgent.BizTalk.Models;
using Gallerel.MonitoringAgent.BizTalk.Models.Data;
using Gallerel.MonitoringAgent.BizTalk.Models.Settings;

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Gallerel.MonitoringAgent.BizTalk.Helpers
{
    /// <summary>
    /// Monitoring helper
    /// </summary>
    internal class HealthCheckHelper : MessageBoxHelper
    {
        #region Private Fields
        /// <summary>
        /// Static, so one set of values serves every instance, and only Initialize changes it.
        /// Until Initialize assigns a Spool section, both count thresholds stay 0, so
        /// EvaluateSpoolCount takes its error branch for any non-negative count and, with zero
        /// grace, reports Error on the first call.
        /// </summary>
        private static int _spoolCountWarningThreshold = 0;
        private static int _spoolCountErrorThreshold = 0;
        /// <summary>
        /// Nullable, but Initialize stores only the result of NormalizeGraceTime, which is never
        /// null. The evaluators still coalesce to TimeSpan.Zero, and a zero grace time turns a
        /// breach into a status on the first evaluation.
        /// </summary>
        private static TimeSpan? _spoolGraceTimeWarningThreshold = TimeSpan.Zero;
        private static TimeSpan? _spoolGraceTimeErrorThreshold = TimeSpan.Zero;
        /// <summary>
        /// Same static pattern as the spool fields, read by EvaluateTrackingDataCount. The count
        /// thresholds default to 0, so without a TrackingData section any non-negative count falls
        /// into the error branch.
        /// </summary>
        private static int _trackingDataCountWarningThreshold = 0;
        private static int _trackingDataCountErrorThreshold = 0;
        private static TimeSpan? _trackingDataGraceTimeWarningThreshold = TimeSpan.Zero;
        private static TimeSpan? _trackingDataGraceTimeErrorThreshold = TimeSpan.Zero;

        /// <summary>
        /// Per-instance thresholds set only in the constructor. They are compared with a strict
        /// greater-than, so the default 0 flags a single orphaned instance or bad message as Error.
        /// </summary>
        private readonly int _orphanedInstancesWarningThreshold;
        private readonly int _orphanedInstancesErrorThreshold;
        private readonly int _messagesWithNegativeRefCountWarningThreshold;
        private readonly int _messagesWithNegativeRefCountErrorThreshold;
        private readonly int _messagesWithoutRefCountWarningThreshold;
        private readonly int _messagesWithoutRefCountErrorThreshold;
        /// <summary>
        /// Applied to every SqlCommand and SqlBulkCopy in this class. The constructor replaces the
        /// 30-second default only with a positive configured value.
        /// </summary>
        private readonly int _commandTimeoutSeconds = 30;
        private readonly bool _sqlAgentJobsEnabled = true;
        /// <summary>
        /// Starts as an empty list rather than null, so when no SqlAgentJobs section or no
        /// Overrides are configured the classifier still receives a list and finds no matching
        /// override.
        /// </summary>
        private readonly List<SqlAgentJobOverride> _sqlAgentJobOverrides = new List<SqlAgentJobOverride>();
        private readonly bool _ssoEnabled = true;

        /// <summary>
        /// Static result of the most recent EvaluateSpoolCount call from any instance, returned by
        /// GetSpoolStatusCode. A failed spool query leaves it unchanged.
        /// </summary>
        private static ResourceStatusCode _statusCodeSpool = ResourceStatusCode.Success;

        /// <summary>
        /// Per-instance history: each spool check appends one entry, and the list grows until
        /// ResetSpoolStatistics replaces it.
        /// </summary>
        private List<SpoolStatistic> _spoolStatistics;

        private static ResourceStatusCode _statusCodeTrackingData = ResourceStatusCode.Success;

        private List<TrackingDataStatistic> _trackingDataStatistics;

        /// <summary>
        /// Static first-breach timestamps that drive the grace-time logic: set when a count first
        /// reaches a threshold, kept while it stays there, and cleared to null when it drops below.
        /// Being static, they carry over between calls and across instances.
        /// </summary>
        private static DateTime? _lastWarningTimeSpoolCount;
        private static DateTime? _lastErrorTimeSpoolCount;
        private static DateTime? _lastWarningTimeTrackingDataCount;
        private static DateTime? _lastErrorTimeTrackingDataCount;

        private const string sqlFile = "SelectAllPipelines";
        /// <summary>
        /// Loaded once per instance from an embedded resource in the assembly that contains
        /// SqlConnector. It is the unfiltered pipeline query and also the base that the constructor
        /// extends for the default-pipelines filter.
        /// </summary>
        private readonly string sqlProcTrackingForPiplines = EmbeddedResources.GetString(
                                              $"Gallerel.MonitoringAgent.BizTalk.SQL.SelectAllPipelines.sql",
                                              Assembly.GetAssembly(typeof(Connectors.SqlConnector)));
        /// <summary>
        /// Built in the constructor by appending a WHERE clause to the base query, so it works only
        /// if the embedded text ends where a WHERE clause can follow.
        /// </summary>
        private readonly string sqlProcTrackingForDefaultPipelines;

        #endregion

        #region public static void Initialize(IServiceSettings settings)
        /// <summary>
        /// Initializes the specified settings.
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <returns></returns>
        public static void Initialize(IServiceSettings settings)
        {
            // Any other settings type returns without touching the statics, which keep their
            // defaults or the values from an earlier call.
            if (settings is not ExtendedServiceSettings extendedSettings)
            {
                return;
            }

            // Each section is applied on its own. A missing section keeps the previous values, and
            // a later call with different settings overwrites them for every instance.
            if (extendedSettings.HealthCheckConfiguration?.Spool != null)
            {
                _spoolCountWarningThreshold = extendedSettings.HealthCheckConfiguration.Spool.WarningThreshold;
                _spoolCountErrorThreshold = extendedSettings.HealthCheckConfiguration.Spool.ErrorThreshold;
                // A missing grace time becomes zero, which means a threshold breach counts as
                // lasting long enough on the first evaluation.
                _spoolGraceTimeWarningThreshold = NormalizeGraceTime(extendedSettings.HealthCheckConfiguration.Spool.WarningGraceTime);
                _spoolGraceTimeErrorThreshold = NormalizeGraceTime(extendedSettings.HealthCheckConfiguration.Spool.ErrorGraceTime);
            }

            if (extendedSettings.HealthCheckConfiguration?.TrackingData != null)
            {
                _trackingDataCountWarningThreshold = extendedSettings.HealthCheckConfiguration.TrackingData.WarningThreshold;
                _trackingDataCountErrorThreshold = extendedSettings.HealthCheckConfiguration.TrackingData.ErrorThreshold;
                _trackingDataGraceTimeWarningThreshold = NormalizeGraceTime(extendedSettings.HealthCheckConfiguration.TrackingData.WarningGraceTime);
                _trackingDataGraceTimeErrorThreshold = NormalizeGraceTime(extendedSettings.HealthCheckConfiguration.TrackingData.ErrorGraceTime);
            }
        }

        /// <summary>
        /// Returns the configured value when present and TimeSpan.Zero when null, so the static
        /// grace fields always receive a concrete TimeSpan.
        /// </summary>
        private static TimeSpan NormalizeGraceTime(TimeSpan? configuredValue) =>
            configuredValue.HasValue ? configuredValue.GetValueOrDefault() : TimeSpan.Zero;
        #endregion

        #region public HealthCheckHelper(ref IServiceSettings settings)
        /// <summary>
        /// Initializes a new instance of the <see cref="HealthCheckHelper"/> class.
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <returns></returns>
        public HealthCheckHelper(ref IServiceSettings settings) : base(ref settings, "HealthCheckHelper")
        {
            // The base constructor runs before this body, so _settings is already available here.
            // The filter keeps only pipelines whose name starts with the default-pipelines
            // namespace; the dot before the % wildcard excludes names that merely share the
            // prefix.
            sqlProcTrackingForDefaultPipelines = sqlProcTrackingForPiplines + " WHERE [P].[Name] LIKE 'Microsoft.BizTalk.DefaultPipelines.%'";

            // Fresh per-instance lists, separate from the static thresholds and timestamps.
            _spoolStatistics = [];
            _trackingDataStatistics = [];

            // The null-conditional comparison is false for a null _settings or a non-positive
            // timeout, so the 30-second default stays in those cases.
            if (_settings?.SqlCommandTimeoutSeconds > 0)
            {
                _commandTimeoutSeconds = _settings.SqlCommandTimeoutSeconds;
            }

            // A missing section leaves both orphaned-instance thresholds at 0, so
            // GetResourceOrphanedInstances reports Error for any orphan found.
            if (_settings.HealthCheckConfiguration?.OrphanedInstances != null)
            {
                _orphanedInstancesWarningThreshold = _settings.HealthCheckConfiguration.OrphanedInstances.WarningThreshold;
                _orphanedInstancesErrorThreshold = _settings.HealthCheckConfiguration.OrphanedInstances.ErrorThreshold;
            }

            // Without this section both thresholds stay 0. The negative-ref-count check also
            // requires a count above zero, so a zero count is Success whatever the thresholds are.
            if (_settings.HealthCheckConfiguration?.MessagesWithNegativeRefCount != null)
            {
                _messagesWithNegativeRefCountWarningThreshold = _settings.HealthCheckConfiguration.MessagesWithNegativeRefCount.WarningThreshold;
                _messagesWithNegativeRefCountErrorThreshold = _settings.HealthCheckConfiguration.MessagesWithNegativeRefCount.ErrorThreshold;
            }

            // Without this section both thresholds stay 0, so one message without a ref count
            // produces Error.
            if (_settings.HealthCheckConfiguration?.MessagesWithoutRefCount != null)
            {
                _messagesWithoutRefCountWarningThreshold = _settings.HealthCheckConfiguration.MessagesWithoutRefCount.WarningThreshold;
                _messagesWithoutRefCountErrorThreshold = _settings.HealthCheckConfiguration.MessagesWithoutRefCount.ErrorThreshold;
            }

            // The job check defaults to enabled, and only a present section can switch it off. A
            // null Overrides list keeps the empty default, so the classifier never gets null from
            // this instance.
            if (_settings.HealthCheckConfiguration?.SqlAgentJobs != null)
            {
                _sqlAgentJobsEnabled = _settings.HealthCheckConfiguration.SqlAgentJobs.Enabled;

                if (_settings.HealthCheckConfiguration.SqlAgentJobs.Overrides != null)
                {
                    _sqlAgentJobOverrides = _settings.HealthCheckConfiguration.SqlAgentJobs.Overrides;
                }
            }

            // SSO monitoring stays on unless a present Sso section disables it.
            if (_settings.HealthCheckConfiguration?.Sso != null)
            {
                _ssoEnabled = _settings.HealthCheckConfiguration.Sso.Enabled;
            }
        }
        #endregion

        #region public List<Resource> DoHealthCheck()
        /// <summary>
        /// Queries the specified SQL database instance.
        /// </summary>
        /// <returns></returns>
        public List<Resource> DoHealthCheck()
        {
            // Builds six resources in a fixed order, then the optional SQL Agent and SSO
            // resources. Each builder catches its own query failures and reports them as
            // Unavailable, so one broken database does not stop the rest of the list.
            LogDebug($"{nameof(DoHealthCheck)}");

            // The configuration overview and suspended-instances entries run no query and are
            // constant Success. Only the middle four entries touch SQL here.
            var health = new List<Resource>
            {
                GetResourceBizTalkConfigurationOverview(),

                GetResourceOrphanedInstances(),
                GetResourceMessagesWithNegativeRefCount(),
                GetResourceMessagesWithoutRefCount(),
                GetResourceTrackingForDefaultPipelines(),
                GetResourceSuspendedInstances()
            };

            // The flag comes from configuration at construction, so the resource count for an
            // instance is fixed: six, seven or eight.
            if (_sqlAgentJobsEnabled)
            {
                health.Add(GetResourceSqlAgentJobs());
            }

            if (_ssoEnabled)
            {
                health.Add(GetResourceSso());
            }

            return health;
        }
        #endregion

        #region public async Task<List<Resource>> DoHealthCheckAsync(CancellationToken cancellationToken = default)
        /// <summary>
        /// Queries the specified SQL database instance asynchronously.
        /// </summary>
        /// <returns></returns>
        public async Task<List<Resource>> DoHealthCheckAsync(CancellationToken cancellationToken = default)
        {
            // Produces the same resources in the same order as DoHealthCheck. The awaited checks
            // run one after another, not concurrently, and the default-pipelines,
            // suspended-instances and SSO entries still run synchronously on the calling thread.
            LogDebug($"{nameof(DoHealthCheckAsync)}");

            var resources = new List<Resource>
            {
                GetResourceBizTalkConfigurationOverview()
            };

            // ConfigureAwait(false) lets the continuations run on any thread, so nothing after
            // each await depends on the caller's synchronization context.
            resources.Add(await GetResourceOrphanedInstancesAsync(cancellationToken).ConfigureAwait(false));
            resources.Add(await GetResourceMessagesWithNegativeRefCountAsync(cancellationToken).ConfigureAwait(false));
            resources.Add(await GetResourceMessagesWithoutRefCountAsync(cancellationToken).ConfigureAwait(false));

            // No async version of the default-pipelines check is used here; this call blocks while
            // it queries the management database.
            resources.Add(GetResourceTrackingForDefaultPipelines());
            resources.Add(GetResourceSuspendedInstances());

            if (_sqlAgentJobsEnabled)
            {
                // Awaits the SQL Agent scan directly instead of going through the blocking wrapper
                // that the synchronous DoHealthCheck uses.
                resources.Add(await GetResourceSqlAgentJobsAsync(cancellationToken).ConfigureAwait(false));
            }

            if (_ssoEnabled)
            {
                resources.Add(GetResourceSso());
            }

            return resources;
        }
        #endregion

        #region public List<Resource> DoSpoolDataTrackingCheck()
        /// <summary>
        /// Does the spool data tracking check.
        /// </summary>
        /// <returns></returns>
        public List<Resource> DoSpoolDataTrackingCheck()
        {
            // Produces exactly two resources, spool count then tracking-data count. It also
            // appends one statistic to each per-instance list, whether or not the query succeeded.
            LogDebug($"{nameof(DoSpoolDataTrackingCheck)}");

            var resources = new List<Resource>();

            // Both statistics share this timestamp: DateTime.UtcNow passed through StartOf with
            // the day unit, so checks made in the same period get the same LogDateTime.
            var now = DateTime.UtcNow.StartOf(DateTimes.Unit.Day);

            var spoolCountStatistic = new SpoolStatistic
            {
                LogDateTime = now
            };

            // The resource builder fills SpoolCount on the statistic before the statistic is
            // stored. If the query throws, SpoolCount keeps its default and the entry is still
            // added.
            resources.Add(GetResourceMsgBoxDbSpoolCount(spoolCountStatistic));
            // Adding after the builder call means the stored entry already holds the count, or the
            // default after a failure.
            _spoolStatistics.Add(spoolCountStatistic);

            var trackingDataStatistic = new TrackingDataStatistic
            {
                LogDateTime = now
            };

            // Same pattern as the spool statistic. TrackingDataCount stays at its default when the
            // query fails.
            resources.Add(GetResourceMsgBoxDbTrackingDataCount(trackingDataStatistic));
            _trackingDataStatistics.Add(trackingDataStatistic);

            return resources;
        }
        #endregion

        #region public async Task<List<Resource>> DoSpoolDataTrackingCheckAsync(CancellationToken cancellationToken)
        /// <summary>
        /// Does the spool data tracking check.
        /// </summary>
        /// <returns></returns>
        public async Task<List<Resource>> DoSpoolDataTrackingCheckAsync(CancellationToken cancellationToken = default)
        {
            LogDebug($"{nameof(DoSpoolDataTrackingCheckAsync)}");

            var resources = new List<Resource>();

            // Same day-based timestamp as the synchronous version, computed once for both
            // statistics.
            var now = DateTime.UtcNow.StartOf(DateTimes.Unit.Day);

            var spoolCountStatistic = new SpoolStatistic
            {
                LogDateTime = now
            };

            // The cancellation token flows into the spool query, but the builder catches every
            // exception, including a cancellation, and turns it into an Unavailable resource.
            resources.Add(await GetResourceMsgBoxDbSpoolCountAsync(spoolCountStatistic, cancellationToken).ConfigureAwait(false));
            _spoolStatistics.Add(spoolCountStatistic);

            var trackingDataStatistic = new TrackingDataStatistic
            {
                LogDateTime = now
            };

            // The tracking-data count is queried only after the spool count finishes, so the two
            // database round trips are sequential.
            resources.Add(await GetResourceMsgBoxDbTrackingDataCountAsync(trackingDataStatistic, cancellationToken).ConfigureAwait(false));
            _trackingDataStatistics.Add(trackingDataStatistic);

            return resources;
        }
        #endregion

        #region private Resource GetResourceBizTalkConfigurationOverview()
        /// <summary>
        /// Gets the resource biz talk configuration overview.
        /// </summary>
        /// <returns></returns>
        private Resource GetResourceBizTalkConfigurationOverview()
        {
            // Runs no query and evaluates nothing, so this resource is always Success. It carries
            // only a name, a category and a description.
            var statusCode = ResourceStatusCode.Success;

            // ApplicationId int.MaxValue is the value every resource built in this class uses.
            return new Resource()
            {
                ApplicationId = int.MaxValue,
                Name = "BizTalk configuration overview",
                CategoryId = BizTalkCategories.HealthCheck,
                Description = "List all BizTalk artifacts sorted on last modified",
                StatusCode = statusCode,
            };
        }
        #endregion

        #region public List<SpoolStatistic> GetSpoolMetrics()
        /// <summary>
        /// Gets the spool metrics.
        /// </summary>
        /// <returns></returns>
        public List<SpoolStatistic> GetSpoolMetrics() => _spoolStatistics;
        #endregion

        #region public void ResetSpoolStatistics()
        /// <summary>
        /// Resets the spool statistics.
        /// </summary>
        public void ResetSpoolStatistics() => _spoolStatistics = [];
        #endregion

        #region public List<TrackingDataStatistic> GetTrackingDataMetrics()
        /// <summary>
        /// Gets the tracking data metrics.
        /// </summary>
        /// <returns></returns>
        public List<TrackingDataStatistic> GetTrackingDataMetrics() => _trackingDataStatistics;
        #endregion

        #region public void ResetTrackingDataStatistic()
        /// <summary>
        /// Resets the tracking data statistic.
        /// </summary>
        public void ResetTrackingDataStatistic() => _trackingDataStatistics = [];
        #endregion

        #region private Resource GetResourceSuspendedInstances()
        /// <summary>
        /// Gets the resource suspended instances.
        /// </summary>
        /// <returns></returns>
        private Resource GetResourceSuspendedInstances()
        {
            // A constant Success entry with no database query behind it.
            return new Resource
            {
                ApplicationId = int.MaxValue,
                Name = "Suspended instances",
                StatusCode = ResourceStatusCode.Success,
                CategoryId = BizTalkCategories.HealthCheck
            };
        }
        #endregion

        #region private Resource GetResourceMsgBoxDbSpoolCount(SpoolStatistic healthStatistic)
        /// <summary>
        /// Gets the resource message box database spool count.
        /// </summary>
        /// <param name="healthStatistic">The health statistic.</param>
        /// <returns></returns>
        private Resource GetResourceMsgBoxDbSpoolCount(SpoolStatistic healthStatistic)
        {
            // Stays empty on Success because EvaluateSpoolCount assigns an empty string when no
            // threshold has held long enough.
            var logText = string.Empty;

            ResourceStatusCode statusCode;
            int spoolCount = 0;

            try
            {
                // May return a value cached within the last 60 seconds. On failure the exception
                // lands in the catch below, EvaluateSpoolCount is skipped, and the static
                // timestamps and last status keep their previous values.
                spoolCount = GetMsgBoxDbSpoolCount();
                healthStatistic.SpoolCount = spoolCount;
                statusCode = EvaluateSpoolCount(spoolCount, out logText, healthStatistic.LogDateTime);
            }
            catch (Exception ex)
            {
                var texts = "Unable to retrieve the Spool count";
                LogError(texts, ex);
                // The full exception goes only to the log; the resource carries a short pointer to
                // the diagnostics file.
                logText = $"{texts}. Please check the diagnostics file for more information";

                statusCode = ResourceStatusCode.Unavailable;
            }

            return new Resource()
            {
                CategoryId = BizTalkCategories.HealthCheck,
                ApplicationId = int.MaxValue,
                Name = "Spool count",
                StatusCode = statusCode,
                LogText = logText
            };
        }
        #endregion

        #region private async Task<Resource> GetResourceMsgBoxDbSpoolCountAsync(SpoolStatistic healthStatistic, CancellationToken cancellationToken)
        /// <summary>
        /// Gets the resource message box database spool count.
        /// </summary>
        /// <param name="healthStatistic">The health statistic.</param>
        /// <returns></returns>
        private async Task<Resource> GetResourceMsgBoxDbSpoolCountAsync(SpoolStatistic healthStatistic, CancellationToken cancellationToken)
        {
            var logText = string.Empty;

            ResourceStatusCode statusCode;
            int spoolCount = 0;

            try
            {
                // Passes only the token, so useCache keeps its default and a cached total can be
                // reused. A cancellation is caught below like any other failure.
                spoolCount = await GetMsgBoxDbSpoolCountAsync(cancellationToken: cancellationToken).ConfigureAwait(false);
                healthStatistic.SpoolCount = spoolCount;
                statusCode = EvaluateSpoolCount(spoolCount, out logText, healthStatistic.LogDateTime);
            }
            catch (Exception ex)
            {
                var texts = "Unable to retrieve the Spool count";
                LogError(texts, ex);
                logText = $"{texts}. Please check the diagnostics file for more information";

                statusCode = ResourceStatusCode.Unavailable;
            }

            return new Resource()
            {
                CategoryId = BizTalkCategories.HealthCheck,
                ApplicationId = int.MaxValue,
                Name = "Spool count",
                StatusCode = statusCode,
                LogText = logText
            };
        }
        #endregion

        #region public static ResourceStatusCode EvaluateSpoolCount(int spoolCount, out string logText, DateTime logDateTime)
        /// <summary>
        /// Evaluates the number of spool rows. Works for both acceptance tests and monitoring purposes.
        /// </summary>
        /// <param name="spoolCount"></param>
        /// <param name="logText"></param>
        /// <param name="logDateTime"></param>
        /// <returns></returns>
        public static ResourceStatusCode EvaluateSpoolCount(int spoolCount, out string logText, DateTime logDateTime)
        {
            // Combines a count threshold with a grace time held in static timestamps. Example with
            // warning 100, error 500, warning grace 5 min, error grace 15 min: 600 at t0 starts
            // both clocks and returns Success. 600 at t0+6m is still under the error grace but
            // past the warning grace, so Warning. 600 at t0+16m gives Error. 200 at t0+17m clears
            // the error clock and keeps the warning clock, so Warning. 50 clears both and gives
            // Success.
            var statusCode = ResourceStatusCode.Success;

            logText = string.Empty;

            var timestamp = DateTime.UtcNow;

            var warningGraceTime = _spoolGraceTimeWarningThreshold ?? TimeSpan.Zero;
            var errorGraceTime = _spoolGraceTimeErrorThreshold ?? TimeSpan.Zero;

            // The error branch is tested first, so a count at or above the error threshold never
            // reaches the warning-only branch. A count exactly equal to a threshold counts as a
            // breach.
            if (spoolCount >= _spoolCountErrorThreshold)
            {
                _lastErrorTimeSpoolCount ??= timestamp; // Set only if null
                // The warning clock also starts here, so a count that jumps straight past the
                // error threshold is already aging toward a warning while the error grace runs.
                _lastWarningTimeSpoolCount ??= timestamp;

                // The ! operators are needed only for the compiler; both timestamps were assigned
                // just above. Elapsed time is measured from the first breach, not from the
                // previous call.
                TimeSpan errorTimeSpoolCount = DateTime.UtcNow - _lastErrorTimeSpoolCount!.Value;
                TimeSpan warningTimeSpoolCount = DateTime.UtcNow - _lastWarningTimeSpoolCount!.Value;

                // With a zero error grace, the first breach satisfies this test immediately.
                if (errorTimeSpoolCount >= errorGraceTime)
                {
                    statusCode = ResourceStatusCode.Error;
                    // The grace time is formatted with the TimeSpan default format, for example
                    // 00:15:00.
                    logText = string.Format("Spool count is above the error threshold for too long time. {0}", errorGraceTime);
                }
                else if (warningTimeSpoolCount >= warningGraceTime)
                {
                    statusCode = ResourceStatusCode.Warning;
                    logText = string.Format("Spool count is above the warning threshold for too long time. {0}", warningGraceTime);
                }
            }
            else if (spoolCount >= _spoolCountWarningThreshold)
            {
                // Keeps the warning clock from an earlier error-level breach, so time spent above
                // the error threshold counts toward the warning grace.
                _lastWarningTimeSpoolCount ??= timestamp; // Set only if null

                var warningTimeSpoolCount = DateTime.UtcNow - _lastWarningTimeSpoolCount!.Value;

                if (warningTimeSpoolCount >= warningGraceTime)
                {
                    statusCode = ResourceStatusCode.Warning;
                    logText = string.Format("Spool count is above the warning threshold for too long time. {0}", warningGraceTime);
                }
                // Leaving the error band resets only the error clock, so crossing the error
                // threshold again starts a new error grace period.
                _lastErrorTimeSpoolCount = null;
            }
            else
            {
                // Below both thresholds, both clocks reset, and a later breach starts its grace
                // periods over.
                _lastErrorTimeSpoolCount = null;
                _lastWarningTimeSpoolCount = null;
            }

            // Stored statically, so the last evaluation from any instance or test call wins.
            _statusCodeSpool = statusCode;

            return statusCode;
        }
        #endregion

        #region public static ResourceStatusCode GetSpoolStatusCode()
        /// <summary>
        /// Gets the spool status code.
        /// </summary>
        /// <returns></returns>
        public static ResourceStatusCode GetSpoolStatusCode()
        {
            // Returns Success until EvaluateSpoolCount has run at least once in the process.
            return _statusCodeSpool;
        }
        #endregion

        #region public int GetMsgBoxDbSpoolCount(bool useCache = true)
        /// <summary>
        /// Queries the specified SQL database instance.
        /// </summary>
        /// <returns></returns>
        public int GetMsgBoxDbSpoolCount(bool useCache = true)
        {
            // Checks the cache for a total stored under the method's name. The total is recomputed
            // when no value is found or when useCache is false, and a recomputed total is stored
            // again with a 60-second TTL.
            var cache = new Cache();
            var keyName = $"{nameof(GetMsgBoxDbSpoolCount)}";

            // The unboxing cast gives null when no entry exists and requires any stored entry to
            // be an int.
            var count = (int?)cache.Get(keyName);

            if (count == null || !useCache)
            {
                // The total restarts at zero here, so a cached value is discarded and not added
                // to.
                count = 0;

                try
                {
                    //  Get first MessageBox database info from current BizTalk BizTalkMsgBoxDb 
                    var connectionStrings = GetMsgBoxDbConnectionStrings();

                    // Sums one count per MessageBox database. An empty list of connection strings
                    // gives a total of 0, and that 0 is cached.
                    foreach (var connectionString in connectionStrings)
                    {
                        count += MsgBoxSqlQueryCount(connectionString.ConnectionString, $"MsgBox_SpoolCount");
                    }

                    // Cache interactive for a short while
                    cache.Add(keyName, count, cachePriority: CachePriority.Default, ttlSeconds: 60);
                }
                catch (Exception ex)
                {
                    // Drops the entry and rethrows, so the next call queries again and the caller
                    // decides how to report the failure.
                    cache.Remove(keyName);

                    LogError($"{nameof(GetMsgBoxDbSpoolCount)}() - Failed to get BizTalk MessageBox Spool count. Exception: ", ex);
                    throw;
                }
            }

            return count.Value;
        }
        #endregion

        #region public async Task<int> GetMsgBoxDbSpoolCountAsync(bool useCache = true, CancellationToken cancellationToken = default)
        /// <summary>
        /// Queries the specified SQL database instance asynchronously.
        /// </summary>
        /// <param name="useCache">If true, uses cached value if available.</param>
        /// <param name="cancellationToken">Cancellation token to abort the operation.</param>
        /// <returns>Total number of rows in spool tables.</returns>
        /// <exception cref="System.Threading.Tasks.TaskCanceledException">If operation is cancelled.</exception>
        public async Task<int> GetMsgBoxDbSpoolCountAsync(bool useCache = true, CancellationToken cancellationToken = default)
        {
            var cache = new Cache();
            // Uses the same key as the synchronous method, so both versions read and write the
            // same cached total.
            var keyName = $"{nameof(GetMsgBoxDbSpoolCount)}";

            var count = (int?)cache.Get(keyName);

            if (count == null || !useCache)
            {
                count = 0;

                try
                {
                    //  Get first MessageBox database info from current BizTalk BizTalkMsgBoxDb 
                    var connectionStrings = await GetMsgBoxDbConnectionStringsAsync(cancellationToken).ConfigureAwait(false);

                    foreach (var connectionString in connectionStrings)
                    {
                        // Queries the databases one at a time; the token can abort the current
                        // query, and the catch then removes the entry and rethrows.
                        count += await MsgBoxSqlQueryCountAsync(connectionString.ConnectionString, $"MsgBox_SpoolCount", cancellationToken).ConfigureAwait(false);
                    }

                    // Cache interactive for a short while
                    cache.Add(keyName, count, cachePriority: CachePriority.Default, ttlSeconds: 60);
                }
                catch (Exception ex)
                {
                    cache.Remove(keyName);

                    LogError($"{nameof(GetMsgBoxDbSpoolCountAsync)}() - Failed to get BizTalk MessageBox Spool count. Exception: ", ex);
                    throw;
                }
            }

            return count.Value;
        }

        #endregion

        #region private Resource GetResourceMsgBoxDbTrackingDataCount(TrackingDataStatistic trackingDataStatistic)
        /// <summary>
        /// Gets the resource MsgBox Database Tracking Data Count.
        /// </summary>
        /// <param name="trackingDataStatistic">Statistics instance.</param>
        /// <returns>Resource with status and details.</returns>
        private Resource GetResourceMsgBoxDbTrackingDataCount(TrackingDataStatistic trackingDataStatistic)
        {
            // Mirrors the spool builder: a failure yields Unavailable, skips
            // EvaluateTrackingDataCount and leaves its static state unchanged.
            var logText = string.Empty;

            ResourceStatusCode statusCode;

            try
            {
                var trackingDataCount = GetMsgBoxDbTrackingdataCount();
                trackingDataStatistic.TrackingDataCount = trackingDataCount;
                statusCode = EvaluateTrackingDataCount(trackingDataCount, out logText);
            }
            catch (Exception ex)
            {
                // The same text is logged and returned, unlike the spool builder, which logs a
                // shorter message.
                logText = $"Unable to retrieve the Tracking Data count from the BizTalk MessageBox database"
                          + $". Please check the diagnostics file for more information";
                LogError(logText, ex);
                statusCode = ResourceStatusCode.Unavailable;
            }

            return new Resource()
            {
                CategoryId = BizTalkCategories.HealthCheck,
                ApplicationId = int.MaxValue,
                Name = "Tracking Data count",
                StatusCode = statusCode,
                LogText = logText
            };
        }
        #endregion

        #region private async Task<Resource> GetResourceMsgBoxDbTrackingDataCountAsync(TrackingDataStatistic trackingDataStatistic)
        /// <summary>
        /// Gets the resource MsgBox Database Tracking Data Count.
        /// </summary>
        /// <param name="trackingDataStatistic">Statistics instance.</param>
        /// <returns>Resource with status and details.</returns>
        private async Task<Resource> GetResourceMsgBoxDbTrackingDataCountAsync(TrackingDataStatistic trackingDataStatistic, CancellationToken cancellationToken)
        {
            var logText = string.Empty;

            ResourceStatusCode statusCode;

            try
            {
                // Only the token is passed, so the cached total from the last 60 seconds can be
                // reused.
                var trackingDataCount = await GetMsgBoxDbTrackingdataCountAsync(cancellationToken: cancellationToken).ConfigureAwait(false);
                trackingDataStatistic.TrackingDataCount = trackingDataCount;
                statusCode = EvaluateTrackingDataCount(trackingDataCount, out logText);
            }
            catch (Exception ex)
            {
                logText = $"Unable to retrieve the Tracking Data count from the BizTalk MessageBox database"
                          + $". Please check the diagnostics file for more information";
                LogError(logText, ex);
                statusCode = ResourceStatusCode.Unavailable;
            }

            return new Resource()
            {
                CategoryId = BizTalkCategories.HealthCheck,
                ApplicationId = int.MaxValue,
                Name = "Tracking Data count",
                StatusCode = statusCode,
                LogText = logText
            };
        }
        #endregion


        #region public static ResourceStatusCode EvaluateTrackingDataCount(int trackingDataCount, out string logText)
        /// <summary>
        /// Evaluates the number of TrackingData rows. Works for both acceptance tests and monitoring purposes.
        /// </summary>
        /// <param name="trackingDataCount">Row count to evaluate.</param>
        /// <param name="logText">Resulting log text.</param>
        /// <returns>Resource status code.</returns>
        public static ResourceStatusCode EvaluateTrackingDataCount(int trackingDataCount, out string logText)
        {
            // Same state machine as EvaluateSpoolCount with its own static clocks and thresholds.
            // The elapsed time uses the single timestamp taken above. Example with warning 1000,
            // error 5000 and both grace times zero: 1200 starts the warning clock, elapsed 0 is at
            // least 0, so Warning at once. 6000 then starts the error clock and returns Error. 300
            // resets both and returns Success.
            var statusCode = ResourceStatusCode.Success;

            logText = string.Empty;

            var timestamp = DateTime.UtcNow;

            var warningGraceTime = _trackingDataGraceTimeWarningThreshold ?? TimeSpan.Zero;
            var errorGraceTime = _trackingDataGraceTimeErrorThreshold ?? TimeSpan.Zero;

            // Tested before the warning band, so the error band wins whenever both thresholds are
            // met.
            if (trackingDataCount >= _trackingDataCountErrorThreshold)
            {
                _lastErrorTimeTrackingDataCount ??= timestamp; // Set only if null
                // The warning clock starts too, so a later drop into the warning band keeps this
                // start time.
                _lastWarningTimeTrackingDataCount ??= timestamp;

                TimeSpan errorTimeTDataCount = timestamp - _lastErrorTimeTrackingDataCount!.Value;
                var warningTimeTDataCount = timestamp - _lastWarningTimeTrackingDataCount!.Value;

                if (errorTimeTDataCount >= errorGraceTime)
                {
                    statusCode = ResourceStatusCode.Error;
                    logText = string.Format("Tracking Data count is above the error threshold for too long time. {0}", errorGraceTime);
                }
                else if (warningTimeTDataCount >= warningGraceTime)
                {
                    statusCode = ResourceStatusCode.Warning;
                    logText = string.Format("Tracking Data count is above the warning threshold for too long time. {0}", warningGraceTime);
                }
            }
            else if (trackingDataCount >= _trackingDataCountWarningThreshold)
            {
                // A warning clock left by an error-level breach is kept, so the warning grace
                // counts from the first breach.
                _lastWarningTimeTrackingDataCount ??= timestamp; // Set only if null

                var warningTimeDataCount = timestamp - _lastWarningTimeTrackingDataCount!.Value;

                if (warningTimeDataCount >= warningGraceTime)
                {
                    statusCode = ResourceStatusCode.Warning;
                    logText = string.Format("Tracking Data count is above the warning threshold for too long time. {0}", warningGraceTime);
                }
                // Leaving the error band clears only the error clock.
                _lastErrorTimeTrackingDataCount = null;
            }
            else
            {
                _lastErrorTimeTrackingDataCount = null;
                _lastWarningTimeTrackingDataCount = null;
            }

            // Static and shared; GetTrackingDataStatusCode returns it.
            _statusCodeTrackingData = statusCode;

            return statusCode;
        }
        #endregion

        #region public static ResourceStatusCode GetTrackingDataStatusCode()
        /// <summary>
        /// Gets the tracking data status code.
        /// </summary>
        /// <returns>Status code from last evaluation.</returns>
        public static ResourceStatusCode GetTrackingDataStatusCode()
        {
            // Returns Success until EvaluateTrackingDataCount has run in the process.
            return _statusCodeTrackingData;
        }
        #endregion

        #region public int GetMsgBoxDbTrackingdataCount(bool useCache = true)
        /// <summary>
        /// Gets the total number of tracking data rows in BizTalkMsgBoxDb.
        /// </summary>
        /// <param name="useCache">If true, uses cached value if available.</param>
        /// <returns>Total number of tracking data rows.</returns>
        /// <remarks>
        /// This method may throw exceptions if the database connection fails or the count cannot be retrieved.
        /// </remarks>
        public int GetMsgBoxDbTrackingdataCount(bool useCache = true)
        {
            // Its key differs from the spool key, so the two totals are cached separately, each
            // with a 60-second TTL.
            var cache = new Cache();
            var keyName = "GetMsgBoxDbTrackingDataCount";

            var count = (int?)cache.Get(keyName);

            if (count == null || !useCache)
            {
                count = 0;

                // Called before the try, so a failure here propagates without the cache removal
                // below; nothing has been cached at that point.
                var connectionStrings = GetMsgBoxDbConnectionStrings();

                try
                {
                    foreach (var connectionString in connectionStrings)
                    {
                        count += MsgBoxSqlQueryCount(connectionString.ConnectionString, $"MsgBox_TrackingdataCount");
                    }

                    cache.Add(keyName, count, cachePriority: CachePriority.Default, ttlSeconds: 60);
                }
                catch
                {
                    // Removes the entry and rethrows without logging; the resource builders log
                    // the failure.
                    cache.Remove(keyName);

                    throw;
                }
            }

            return count.Value;
        }
        #endregion

        #region public async Task<int> GetMsgBoxDbTrackingdataCountAsync(bool useCache = true, CancellationToken cancellationToken = default)
        /// <summary>
        /// Gets the total number of tracking data rows in BizTalkMsgBoxDb.
        /// </summary>
        /// <param name="useCache">If true, uses cached value if available.</param>
        /// <param name="cancellationToken">Cancellation token to abort the operation.</param>
        /// <returns>Total number of tracking data rows.</returns>
        /// <exception cref="TaskCanceledException">If operation is cancelled.</exception>
        public async Task<int> GetMsgBoxDbTrackingdataCountAsync(bool useCache = true, CancellationToken cancellationToken = default)
        {
            var cache = new Cache();
            // Same key as the synchronous tracking-data method, so both share one cached total.
            var keyName = "GetMsgBoxDbTrackingDataCount";

            var count = (int?)cache.Get(keyName);

            if (count == null || !useCache)
            {
                count = 0;

                // Outside the try, matching the synchronous version, so a failure to list the
                // databases propagates directly.
                var connectionStrings = await GetMsgBoxDbConnectionStringsAsync(cancellationToken).ConfigureAwait(false);

                try
                {
                    foreach (var connectionString in connectionStrings)
                    {
                        count += await MsgBoxSqlQueryCountAsync(connectionString.ConnectionString, $"MsgBox_TrackingdataCount", cancellationToken).ConfigureAwait(false);
                    }

                    cache.Add(keyName, count, cachePriority: CachePriority.Default, ttlSeconds: 60);
                }
                catch
                {
                    cache.Remove(keyName);

                    throw;
                }
            }

            return count.Value;
        }
        #endregion

        #region private  SqlConnectionStringBuilder GetDtaDbConnectionStrings()
        /// <summary>
        /// Gets the dta database connection strings.
        /// </summary>
        /// <returns></returns>
        private SqlConnectionStringBuilder GetDtaDbConnectionStrings()
        {
            // Returns a builder for the tracking database. It starts from the configured
            // connection string, so credentials and options are inherited, and DataSource and
            // InitialCatalog come from the query. With no rows it logs an error and returns an
            // empty builder, and opening that empty connection string fails later in
            // GetOrphanedInstances.
            var sqlConnectionStringBuilder = new SqlConnectionStringBuilder();

            // Parse metadata Server from ConnectionString
            var sqlConnectionStringBuilderGroup = new SqlConnectionStringBuilder() { ConnectionString = _settings.ConnectionString };

            // Connect to first MessageBox database (example "BizTalkMgmtDb", "BizTalkAnalysisDb", ...)
            var databaseName = sqlConnectionStringBuilderGroup.InitialCatalog;
            // Connects with the configured connection string itself, which points at the
            // management database.
            using (var sqlConnection = new SqlConnection(_settings.ConnectionString))
            {
                sqlConnection.Open();
                // The embedded query text and the management database name, taken from the
                // InitialCatalog of the configured connection string, go to
                // ReplaceMgmtDbPlaceholder before execution.
                using (var sqlCommand = new SqlCommand(BaseHelper.ReplaceMgmtDbPlaceholder(EmbeddedResources.GetString(
                           $"Gallerel.MonitoringAgent.BizTalk.SQL.SelectAdmGroup_TrackingDB.sql",
                                              Assembly.GetAssembly(typeof(HealthCheckHelper))), databaseName), sqlConnection))
                {
                    sqlCommand.CommandTimeout = _commandTimeoutSeconds;

                    // The reader is closed explicitly at the end of the block; disposing the
                    // connection also ends it.
                    var dataReader = sqlCommand.ExecuteReader();

                    if (dataReader.HasRows)
                    {
                        // Every row overwrites the builder, so with several rows the last one
                        // decides the server and database.
                        while (dataReader.Read())
                        {
                            sqlConnectionStringBuilder.ConnectionString = _settings.ConnectionString;
                            // Column 0 is the server and column 1 the database. GetString throws
                            // on a NULL value, and the exception propagates to the caller.
                            sqlConnectionStringBuilder.DataSource = dataReader.GetString(0);
                            sqlConnectionStringBuilder.InitialCatalog = dataReader.GetString(1);
                        }
                    }
                    else
                    {
                        LogError($"No BizTalkDTADb found", null);
                    }
                    dataReader.Close();
                }
            }

            return sqlConnectionStringBuilder;
        }
        #endregion

        #region private List<BizTalkPipelineTracking> GetTrackingForPipelines(String sqlQuery)
        /// <summary>
        /// Gets the tracking for pipelines.
        /// </summary>
        /// <returns></returns>
        private List<BizTalkPipelineTracking> GetTrackingForPipelines(String sqlQuery)
        {
            // Runs the given pipeline query against the management database and maps each row. The
            // columns are read in order: GUID Id, Name, a smallint Category, the binary Tracking
            // blob, an int ApplicationId and a string Version. No rows logs an error and returns
            // an empty list.
            var sqlConnectionStringBuilderGroup = new SqlConnectionStringBuilder() { ConnectionString = _settings.ConnectionString };
            var databaseName = sqlConnectionStringBuilderGroup.InitialCatalog;

            var result = new List<BizTalkPipelineTracking>();

            using (var sqlConnection = new SqlConnection(_settings.ConnectionString))
            {
                sqlConnection.Open();
                // The management database name is substituted into the caller's query in the same
                // way as in GetDtaDbConnectionStrings.
                using (var sqlCommand = new SqlCommand(BaseHelper.ReplaceMgmtDbPlaceholder(sqlQuery, databaseName), sqlConnection))
                {
                    sqlCommand.CommandTimeout = _commandTimeoutSeconds;

                    var dataReader = sqlCommand.ExecuteReader();

                    if (dataReader.HasRows)
                    {
                        while (dataReader.Read())
                        {
                            var data = GetBytes(dataReader, 3); // Do not remove due to issue of large sets of data > 8000
                            // The typed getters do not convert types, so Category must be a
                            // smallint and ApplicationId an int in the query result, or an
                            // InvalidCastException is thrown.
                            result.Add(new BizTalkPipelineTracking { Id = dataReader.GetGuid(0), Name = dataReader.GetString(1), Category = dataReader.GetInt16(2),
                                Tracking = data, ApplicationId = dataReader.GetInt32(4), Version = dataReader.GetString(5) });
                        }
                    }
                    else
                    {
                        LogError($"No Tracking for pipelines found", null);
                    }
                    dataReader.Close();
                }
            }
            return result;
        }
        #endregion

        #region public List<BizTalkPipelineTracking> GetTrackingForPipelines()
        /// <summary>
        /// Gets the tracking for pipelines.
        /// </summary>
        /// <returns></returns>
        public List<BizTalkPipelineTracking> GetTrackingForPipelines()
        {
            // Uses the base query without the default-pipelines filter, so every pipeline is
            // returned.
            return GetTrackingForPipelines(sqlProcTrackingForPiplines);
        }
        #endregion

        #region  private async Task<List<BizTalkPipelineTracking>> GetTrackingForPipelinesAsync(String sqlQuery)
        /// <summary>
        /// Gets the tracking for pipelines.
        /// </summary>
        /// <returns></returns>
        private async Task<List<BizTalkPipelineTracking>> GetTrackingForPipelinesAsync(String sqlQuery, CancellationToken cancellationToken)
        {
            // Same column layout and empty-result logging as the synchronous overload. The reader
            // here is disposed through a using block.
            var sqlConnectionStringBuilderGroup = new SqlConnectionStringBuilder() { ConnectionString = _settings.ConnectionString };
            var mgmtDbName = sqlConnectionStringBuilderGroup.InitialCatalog;

            var result = new List<BizTalkPipelineTracking>();

            using (var connection = new SqlConnection(_settings.ConnectionString))
            {
                await connection.OpenAsync(cancellationToken).ConfigureAwait(false);

                using (var command = new SqlCommand(BaseHelper.ReplaceMgmtDbPlaceholder(sqlQuery, mgmtDbName), connection))
                {
                    command.CommandTimeout = _commandTimeoutSeconds;

                    using (var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false))
                    {
                        if (reader.HasRows)
                        {
                            while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
                            {
                                // ExecuteReaderAsync on a SqlCommand yields a SqlDataReader, so
                                // the synchronous GetBytes helper fits; the blob itself is read
                                // without awaiting.
                                var data = GetBytes(reader, 3);
                                result.Add(new BizTalkPipelineTracking
                                {
                                    Id = reader.GetGuid(0),
                                    Name = reader.GetString(1),
                                    Category = reader.GetInt16(2),
                                    Tracking = data,
                                    ApplicationId = reader.GetInt32(4),
                                    Version = reader.GetString(5)
                                });
                            }
                        }
                        else
                        {
                            LogError("No Tracking for pipelines found", null);
                        }
                    }
                }
            }

            return result;
        }

        #endregion

        #region public async Task<List<BizTalkPipelineTracking>> GetTrackingForPipelinesAsync()
        /// <summary>
        /// Gets the tracking for pipelines.
        /// </summary>
        /// <returns></returns>
        public Task<List<BizTalkPipelineTracking>> GetTrackingForPipelinesAsync(CancellationToken cancellationToken = default)
        {
            // Returns the private overload's task directly, without an extra async state machine.
            return GetTrackingForPipelinesAsync(sqlProcTrackingForPiplines, cancellationToken);
        }
        #endregion

        #region private static byte[] GetBytes(SqlDataReader reader, int ordinal)
        /// <summary>
        /// Gets the bytes.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="ordinal">The ordinal.</param>
        /// <returns></returns>
        private static byte[]? GetBytes(SqlDataReader reader, int ordinal)
        {
            // Returns null for a NULL column and otherwise a buffer sized from the field length. A
            // zero-length value gives an empty array: the loop never runs.
            byte[]? result = null;
            if (!reader.IsDBNull(ordinal))
            {
                const int CHUNK_SIZE = 1024;
                // Passing a null buffer asks the reader for the field's total length without
                // copying any data.
                var totalBytes = reader.GetBytes(ordinal, 0, null, 0, 0);
                result = new byte[totalBytes];
                long fieldOffset = 0;
                var offset = 0;
                // Reads in 1024-byte chunks and adds each returned byte count to fieldOffset until
                // it reaches the total. A 1024-byte blob takes one read: fieldOffset becomes 1024,
                // equal to the total, and the loop ends.
                while (fieldOffset < totalBytes)
                {
                    fieldOffset += reader.GetBytes(ordinal, offset, result, offset, CHUNK_SIZE);
                    offset += CHUNK_SIZE;
                }
            }
            return result;
        }
        #endregion

        #region private Resource GetResourceMessagesWithoutRefCount()
        /// <summary>
        /// Gets the resource messages without ref count.
        /// </summary>
        /// <returns></returns>
        private Resource GetResourceMessagesWithoutRefCount()
        {
            // Adds one count per MessageBox database, then applies the thresholds. The threshold
            // test runs even after a failure, so a partial sum can replace Unavailable. For
            // example, with thresholds 0, a first database returning 5 and a second one throwing,
            // the result is Error with the "exists" text.
            var logText = string.Empty;

            var numberOfMessagesWithoutRefCount = 0;
            var statusCode = ResourceStatusCode.Success;

            try
            {
                // Get first MessageBox database info from current BizTalk BizTalkMsgBoxDb 
                var connectionStrings = GetMsgBoxDbConnectionStrings();

                foreach (var connectionString in connectionStrings)
                {
                    // Argument order here is file name first, then connection string, the reverse
                    // of MsgBoxSqlQueryCount.
                    numberOfMessagesWithoutRefCount += CountSqlQuery(($"MsgBox_ViewCountofMessagesWithoutRefCount"), connectionString.ConnectionString);
                }
            }
            catch (Exception ex)
            {
                var text = "Unable to retrieve the Messages without ref count";
                LogError(text, ex);
                logText = text + ". Please check the diagnostics file for more information";

                statusCode = ResourceStatusCode.Unavailable;
            }

            // The test is strictly greater than, and the error threshold is checked first. With
            // error 10 and warning 2, a count of 3 gives Warning, 10 stays Warning, and 11 gives
            // Error.
            if (numberOfMessagesWithoutRefCount > _messagesWithoutRefCountErrorThreshold)
            {
                logText = "Messages without ref count exists";
                statusCode = ResourceStatusCode.Error;
            }
            else if (numberOfMessagesWithoutRefCount > _messagesWithoutRefCountWarningThreshold)
            {
                logText = "Messages without ref count exists";
                statusCode = ResourceStatusCode.Warning;
            }

            return new Resource
            {
                CategoryId = BizTalkCategories.HealthCheck,
                ApplicationId = int.MaxValue,
                Description = string.Empty,
                Name = "Messages without ref count",
                StatusCode = statusCode,
                LogText = logText
            };
        }
        #endregion

        #region private async Task<Resource> GetResourceMessagesWithoutRefCountAsync(CancellationToken cancellationToken)
        /// <summary>
        /// Gets the resource messages without ref count.
        /// </summary>
        /// <returns></returns>
        private async Task<Resource> GetResourceMessagesWithoutRefCountAsync(CancellationToken cancellationToken)
        {
            // Same logic and thresholds as the synchronous version, with the databases queried one
            // after another through awaited calls.
            var logText = string.Empty;

            var numberOfMessagesWithoutRefCount = 0;
            var statusCode = ResourceStatusCode.Success;

            try
            {
                // Get first MessageBox database info from current BizTalk BizTalkMsgBoxDb 
                var connectionStrings = await GetMsgBoxDbConnectionStringsAsync(cancellationToken).ConfigureAwait(false);

                foreach (var connectionString in connectionStrings)
                {
                    numberOfMessagesWithoutRefCount += await CountSqlQueryAsync(($"MsgBox_ViewCountofMessagesWithoutRefCount"), connectionString.ConnectionString, cancellationToken).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                var text = "Unable to retrieve the Messages without ref count";
                LogError(text, ex);
                logText = text + ". Please check the diagnostics file for more information";

                statusCode = ResourceStatusCode.Unavailable;
            }

            // A partial sum collected before a failure is still compared with the thresholds here,
            // as in the synchronous version.
            if (numberOfMessagesWithoutRefCount > _messagesWithoutRefCountErrorThreshold)
            {
                logText = "Messages without ref count exists";
                statusCode = ResourceStatusCode.Error;
            }
            else if (numberOfMessagesWithoutRefCount > _messagesWithoutRefCountWarningThreshold)
            {
                logText = "Messages without ref count exists";
                statusCode = ResourceStatusCode.Warning;
            }

            return new Resource
            {
                CategoryId = BizTalkCategories.HealthCheck,
                ApplicationId = int.MaxValue,
                Description = string.Empty,
                Name = "Messages without ref count",
                StatusCode = statusCode,
                LogText = logText
            };
        }

        #endregion

        #region private Resource GetResourceMessagesWithNegativeRefCount()
        /// <summary>
        /// Gets the resource messages with negative ref count.
        /// </summary>
        /// <returns></returns>
        private Resource GetResourceMessagesWithNegativeRefCount()
        {
            // Same structure as the without-ref-count check, plus a debug log. The outer test for
            // a count above zero means a zero count stays Success even with negative thresholds,
            // whereas the without-ref-count check would flag 0 against a threshold of -1.
            var logText = string.Empty;

            var numberOfMessagesWithNegativeRefCount = 0;
            var statusCode = ResourceStatusCode.Success;

            try
            {
                // Get first MessageBox database info from current BizTalk BizTalkMsgBoxDb 
                var connectionStrings = GetMsgBoxDbConnectionStrings();

                foreach (var connectionString in connectionStrings)
                {
                    // Each MessageBox database adds its count, and a failure leaves the sum from
                    // the databases already queried.
                    numberOfMessagesWithNegativeRefCount += CountSqlQuery($"MsgBox_ViewCountofMessagesWithNegativeRefCount", connectionString.ConnectionString);
                }
            }
            catch (Exception ex)
            {
                var text = "Unable to retrieve the Messages with negative ref count";
                LogError(text, ex);
                logText = text + ". Please check the diagnostics file for more information";

                statusCode = ResourceStatusCode.Unavailable;
            }

            // Logs the raw count before thresholds apply, so the debug log shows negative ref
            // counts even when the thresholds keep the status at Success.
            if (numberOfMessagesWithNegativeRefCount > 0)
            {
                LogDebug($"The health check operation found messages with negative ref count : {numberOfMessagesWithNegativeRefCount}");
                if (numberOfMessagesWithNegativeRefCount > _messagesWithNegativeRefCountErrorThreshold)
                {
                    logText = "Messages with negative ref count exists";
                    statusCode = ResourceStatusCode.Error;
                }
                else if (numberOfMessagesWithNegativeRefCount > _messagesWithNegativeRefCountWarningThreshold)
                {
                    logText = "Messages with negative ref count exists";
                    statusCode = ResourceStatusCode.Warning;
                }
            }

            return new Resource
            {
                CategoryId = BizTalkCategories.HealthCheck,
                ApplicationId = int.MaxValue,
                Description = string.Empty,
                Name = "Messages with negative ref count",
                StatusCode = statusCode,
                LogText = logText
            };
        }
        #endregion

        #region private async Task<Resource> GetResourceMessagesWithNegativeRefCountAsync(CancellationToken cancellationToken)
        /// <summary>
        /// Gets the resource messages with negative ref count.
        /// </summary>
        /// <returns></returns>
        private async Task<Resource> GetResourceMessagesWithNegativeRefCountAsync(CancellationToken cancellationToken)
        {
            // Async twin of the negative-ref-count check with the same zero guard and strict
            // thresholds.
            var logText = string.Empty;

            var numberOfMessagesWithNegativeRefCount = 0;
            var statusCode = ResourceStatusCode.Success;

            try
            {
                // Get first MessageBox database info from current BizTalk BizTalkMsgBoxDb 
                var connectionStrings = await GetMsgBoxDbConnectionStringsAsync(cancellationToken).ConfigureAwait(false);

                foreach (var connectionString in connectionStrings)
                {
                    numberOfMessagesWithNegativeRefCount += await CountSqlQueryAsync($"MsgBox_ViewCountofMessagesWithNegativeRefCount", connectionString.ConnectionString, cancellationToken).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                var text = "Unable to retrieve the Messages with negative ref count";
                LogError(text, ex);
                logText = text + ". Please check the diagnostics file for more information";

                statusCode = ResourceStatusCode.Unavailable;
            }

            if (numberOfMessagesWithNegativeRefCount > 0)
            {
                LogDebug($"The health check operation found messages with negative ref count : {numberOfMessagesWithNegativeRefCount}");
                if (numberOfMessagesWithNegativeRefCount > _messagesWithNegativeRefCountErrorThreshold)
                {
                    logText = "Messages with negative ref count exists";
                    statusCode = ResourceStatusCode.Error;
                }
                else if (numberOfMessagesWithNegativeRefCount > _messagesWithNegativeRefCountWarningThreshold)
                {
                    logText = "Messages with negative ref count exists";
                    statusCode = ResourceStatusCode.Warning;
                }
            }

            return new Resource
            {
                CategoryId = BizTalkCategories.HealthCheck,
                ApplicationId = int.MaxValue,
                Description = string.Empty,
                Name = "Messages with negative ref count",
                StatusCode = statusCode,
                LogText = logText
            };
        }

        #endregion

        #region private Resource GetResourceOrphanedInstances()
        /// <summary>
        /// Gets the orphaned instances.
        /// </summary>
        /// <returns></returns>
        private Resource GetResourceOrphanedInstances()
        {
            // The count comes from the set difference in GetOrphanedInstances. A failure leaves
            // the count at 0, so the Unavailable status survives the threshold tests below.
            var logText = string.Empty;
            var numberOfOrphanedInstances = 0;
            var statusCode = ResourceStatusCode.Success;

            try
            {
                // Count() enumerates the deferred Except result; the database queries ran before
                // GetOrphanedInstances returned.
                numberOfOrphanedInstances = GetOrphanedInstances().Count();
            }
            catch (Exception ex)
            {
                var text = "Unable to retrieve orphaned instances from the BizTalk tracking database";
                LogError(text, ex);
                logText = text + ". Please check the diagnostics file for more information";
                statusCode = ResourceStatusCode.Unavailable;
            }

            // Strictly greater than the threshold, with error checked first. With error 5 and
            // warning 0, a count of 1 to 5 gives Warning and 6 gives Error.
            if (numberOfOrphanedInstances > _orphanedInstancesErrorThreshold)
            {
                logText = $"Too many orphaned DTA service instances have been identified (>={_orphanedInstancesErrorThreshold})";
                statusCode = ResourceStatusCode.Error;
            }
            else if (numberOfOrphanedInstances > _orphanedInstancesWarningThreshold)
            {
                logText = $"Too many orphaned DTA service instances have been identified (>={_orphanedInstancesWarningThreshold})";
                statusCode = ResourceStatusCode.Warning;
            }

            return new Resource
            {
                CategoryId = BizTalkCategories.HealthCheck,
                ApplicationId = int.MaxValue,
                Description = string.Empty,
                Name = "Orphaned DTA service instances",
                StatusCode = statusCode,
                LogText = logText
            };
        }
        #endregion

        #region private async Task<Resource> GetResourceOrphanedInstancesAsync(CancellationToken cancellationToken)
        /// <summary>
        /// Gets the orphaned instances (asynchronously).
        /// </summary>
        /// <returns></returns>
        private async Task<Resource> GetResourceOrphanedInstancesAsync(CancellationToken cancellationToken)
        {
            var logText = string.Empty;
            var numberOfOrphanedInstances = 0;
            var statusCode = ResourceStatusCode.Success;

            try
            {
                // The awaited result is a deferred Except sequence; Count() on the next line
                // enumerates it.
                var orphaned = await GetOrphanedInstancesAsync(cancellationToken).ConfigureAwait(false);
                numberOfOrphanedInstances = orphaned.Count();
            }
            catch (Exception ex)
            {
                var text = "Unable to retrieve orphaned instances from the BizTalk tracking database";
                LogError(text, ex);
                logText = text + ". Please check the diagnostics file for more information";
                statusCode = ResourceStatusCode.Unavailable;
            }

            // Same strict comparison and order as the synchronous check.
            if (numberOfOrphanedInstances > _orphanedInstancesErrorThreshold)
            {
                logText = $"Too many orphaned DTA service instances have been identified (>={_orphanedInstancesErrorThreshold})";
                statusCode = ResourceStatusCode.Error;
            }
            else if (numberOfOrphanedInstances > _orphanedInstancesWarningThreshold)
            {
                logText = $"Too many orphaned DTA service instances have been identified (>={_orphanedInstancesWarningThreshold})";
                statusCode = ResourceStatusCode.Warning;
            }

            return new Resource
            {
                CategoryId = BizTalkCategories.HealthCheck,
                ApplicationId = int.MaxValue,
                Description = string.Empty,
                Name = "Orphaned DTA service instances",
                StatusCode = statusCode,
                LogText = logText
            };
        }
        #endregion

        #region private Resource GetResourceTrackingForDefaultPipelines()
        /// <summary>
        /// Gets the resource tracking for default pipelines.
        /// </summary>
        /// <returns></returns>
        private Resource GetResourceTrackingForDefaultPipelines()
        {
            // Uses the filtered default-pipelines query. The result is Error when port start/end
            // or message send/receive tracking is off, or when before- or after-pipeline message
            // tracking is on. With no pipelines returned it stays Success; after a failure the
            // list is empty and the status stays Unavailable.
            var logText = string.Empty;
            var statusCode = ResourceStatusCode.Success;

            var pipelines = new List<BizTalkPipelineTracking>();

            try
            {
                pipelines = GetTrackingForPipelines(sqlProcTrackingForDefaultPipelines);
            }
            catch (Exception ex)
            {
                LogError("HealthCheck (Tracking For Default Pipelines) Exception: ", ex);
                // Unlike the other builders, this one puts the exception message into the returned
                // log text.
                logText = $"Failed to get Tracking For Default Pipelines Error: {ex.Message}";
                statusCode = ResourceStatusCode.Unavailable;
            }

            // Stops at the first pipeline that fails the tracking test, so one bad pipeline is
            // enough for Error.
            foreach (var pipeline in pipelines)
            {
                if (!pipeline.TrackEvents_PortStartAndEndEvents || !pipeline.TrackEvents_MessageSendAndReceiveEvents ||
                    pipeline.TrackEvents_MessageBeforePipelineProcessing || pipeline.TrackEvents_MessageAfterPipelineProcessing)
                {
                    logText = "Tracking is not enabled for the Default Pipelines";
                    statusCode = ResourceStatusCode.Error;
                    break;
                }
            }

            var resource = new Resource
            {
                CategoryId = BizTalkCategories.HealthCheck,
                ApplicationId = int.MaxValue,
                Description = "Check that tracking is enabled for Microsoft.BizTalk.DefaultPipelines",
                Name = "Tracking for default pipelines",
                StatusCode = statusCode,
                LogText = logText
            };
            return resource;
        }
        #endregion

        #region private int CountSqlQuery(string sqlFileName, string connectionString)
        /// <summary>
        /// Queries the specified SQL database instance.
        /// </summary>
        /// <returns></returns>
        private int CountSqlQuery(string sqlFileName, string connectionString)
        {
            // Opens a connection to the given database, runs the embedded query and reads column 0
            // of each row as an int. The last row wins, and no rows gives 0. GetInt32 throws on
            // NULL or on a non-int column such as bigint.
            int count = 0;
            // The file name is turned into a resource name by prefixing the fixed SQL resource
            // namespace and appending .sql, so "MsgBox_SpoolCount" must exist as an embedded .sql
            // file in this assembly.
            var sqlQuery = GetSqlCommandFromFile(sqlFileName);

            using (SqlConnection sqlConnection = new SqlConnection(connectionString))
            {
                sqlConnection.Open();
                using (var sqlCommand = new SqlCommand(sqlQuery, sqlConnection))
                {
                    sqlCommand.CommandTimeout = _commandTimeoutSeconds;

                    // This reader is not wrapped in its own using; disposing the connection at the
                    // end of the block ends it.
                    var dataReader = sqlCommand.ExecuteReader();

                    if (dataReader.HasRows)
                    {
                        while (dataReader.Read())
                        {
                            count = dataReader.GetInt32(0);
                        }
                    }
                }
            }
            return count;
        }
        #endregion

        #region private async Task<int> CountSqlQueryAsync(string sqlFileName, string connectionString, CancellationToken cancellationToken)
        /// <summary>
        /// Count SQL query asynchronously.
        /// </summary>
        /// <param name="sqlFileName">SQL file name.</param>
        /// <param name="connectionString">Connection string.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns><see cref="int"/>.</returns>
        private async Task<int> CountSqlQueryAsync(string sqlFileName, string connectionString, CancellationToken cancellationToken)
        {
            // Async twin of CountSqlQuery with the same rules: last row's column 0 as int, 0 when
            // no rows.
            var count = 0;
            var sql = GetSqlCommandFromFile(sqlFileName);

            using (var connection = new SqlConnection(connectionString))
            {
                await connection.OpenAsync(cancellationToken).ConfigureAwait(false);

                using (var command = new SqlCommand(sql, connection))
                {
                    command.CommandTimeout = _commandTimeoutSeconds;

                    using (var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false))
                    {
                        if (reader.HasRows)
                        {
                            while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
                            {
                                count = reader.GetInt32(0);
                            }
                        }
                    }
                }
            }

            return count;
        }
        #endregion

        #region private int MsgBoxSqlQueryCount(string connectionString, string sqlFileName)
        /// <summary>
        /// MsgBoxes the SQL query count.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        /// <param name="sqlFileName">Name of the SQL file.</param>
        /// <returns></returns>
        private int MsgBoxSqlQueryCount(string connectionString, string sqlFileName)
        {
            // The same logic as CountSqlQuery, but with the parameters in the opposite order:
            // connection string first, then file name. Swapping them compiles but fails at
            // runtime.
            int count = 0;
            var sqlQuery = GetSqlCommandFromFile(sqlFileName);

            using (SqlConnection sqlConnection = new SqlConnection(connectionString))
            {
                sqlConnection.Open();
                using (var sqlCommand = new SqlCommand(sqlQuery, sqlConnection))
                {
                    sqlCommand.CommandTimeout = _commandTimeoutSeconds;

                    var dataReader = sqlCommand.ExecuteReader();

                    if (dataReader.HasRows)
                    {
                        while (dataReader.Read())
                        {
                            count = dataReader.GetInt32(0);
                        }
                    }
                }
            }
            return count;
        }
        #endregion

        #region private async Task<int> MsgBoxSqlQueryCountAsync(string connectionString, string sqlFileName, CancellationToken cancellationToken)
        
        /// <summary>
        /// Async twin of MsgBoxSqlQueryCount, keeping the connection-string-first parameter order;
        /// the last row's column 0 is returned, and 0 when there are no rows.
        /// </summary>
        private async Task<int> MsgBoxSqlQueryCountAsync(string connectionString, string sqlFileName, CancellationToken cancellationToken)
        {
            int result = 0;
            var sql = GetSqlCommandFromFile(sqlFileName);

            using (var connection = new SqlConnection(connectionString))
            {
                await connection.OpenAsync(cancellationToken).ConfigureAwait(false);

                using (var command = new SqlCommand(sql, connection))
                {
                    command.CommandTimeout = _commandTimeoutSeconds;

                    using (var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false))
                    {
                        if (reader.HasRows)
                        {
                            while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
                            {
                                result = reader.GetInt32(0);
                            }
                        }
                    }
                }
            }

            return result;
        }
        #endregion

        #region private List<Guid> QuerySqlQuery(string sqlFileName, string connectionString)
        /// <summary>
        /// Gets the list of ids returned by the query.
        /// </summary>
        /// <param name="sqlFileName"></param>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        private List<Guid> QuerySqlQuery(string sqlFileName, string connectionString)
        {
            // Collects column 0 of every row as a Guid, keeping duplicates and order. GetGuid
            // throws on NULL or non-uniqueidentifier columns.
            var result = new List<Guid>();
            var sqlQuery = GetSqlCommandFromFile(sqlFileName);

            using (SqlConnection sqlConnection = new SqlConnection(connectionString))
            {
                sqlConnection.Open();
                using (var sqlCommand = new SqlCommand(sqlQuery, sqlConnection))
                {
                    sqlCommand.CommandTimeout = _commandTimeoutSeconds;

                    var dataReader = sqlCommand.ExecuteReader();
                    if (dataReader.HasRows)
                    {
                        while (dataReader.Read())
                        {
                            result.Add(dataReader.GetGuid(0));
                        }
                    }
                }
            }
            return result;
        }
        #endregion

        #region private async Task<List<Guid>> QuerySqlQueryAsync(string sqlFileName, string connectionString, CancellationToken cancellationToken)
        /// <summary>
        /// Gets the list of ids returned by the query asynchronously.
        /// </summary>
        /// <param name="sqlFileName">SQL file name.</param>
        /// <param name="connectionString">Connection string.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>List of Guid.</returns>
        private async Task<List<Guid>> QuerySqlQueryAsync(string sqlFileName, string connectionString, CancellationToken cancellationToken)
        {
            // Async twin of QuerySqlQuery; the list is returned only after all rows are read.
            var result = new List<Guid>();
            var sql = GetSqlCommandFromFile(sqlFileName);

            using (var connection = new SqlConnection(connectionString))
            {
                await connection.OpenAsync(cancellationToken).ConfigureAwait(false);

                using (var command = new SqlCommand(sql, connection))
                {
                    command.CommandTimeout = _commandTimeoutSeconds;

                    using (var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false))
                    {
                        if (reader.HasRows)
                        {
                            while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
                            {
                                result.Add(reader.GetGuid(0));
                            }
                        }
                    }
                }
            }

            return result;
        }
        #endregion

        #region private void ExecuteSqlQuery(string sqlFileName, string connectionString)
        /// <summary>
        /// Executes the SQL query.
        /// </summary>
        /// <param name="sqlFileName"></param>
        /// <param name="connectionString"></param>
        private void ExecuteSqlQuery(string sqlFileName, string connectionString)
        {
            // Runs an embedded script with ExecuteNonQuery and discards the affected-row count.
            var sqlQuery = GetSqlCommandFromFile(sqlFileName);

            using (var sqlConnection = new SqlConnection(connectionString))
            {
                sqlConnection.Open();
                using (var sqlCommand = new SqlCommand(sqlQuery, sqlConnection))
                {
                    sqlCommand.CommandTimeout = _commandTimeoutSeconds;

                    sqlCommand.ExecuteNonQuery();
                }
            }
        }
        #endregion

        #region private async Task ExecuteSqlQueryAsync(string sqlFileName, string connectionString, CancellationToken cancellationToken)
        /// <summary>
        /// Executes the SQL query asynchronously.
        /// </summary>
        /// <param name="sqlFileName">SQL file name.</param>
        /// <param name="connectionString">Connection string.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        private async Task ExecuteSqlQueryAsync(string sqlFileName, string connectionString, CancellationToken cancellationToken)
        {
            // Async version; the token can cancel both the connection open and the execution.
            var sql = GetSqlCommandFromFile(sqlFileName);

            using (var connection = new SqlConnection(connectionString))
            {
                await connection.OpenAsync(cancellationToken).ConfigureAwait(false);

                using (var command = new SqlCommand(sql, connection))
                {
                    command.CommandTimeout = _commandTimeoutSeconds;

                    await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
                }
            }
        }
        #endregion

        #region public int GetNumberOfOrphanedInstances()
        /// <summary>
        /// Gets the number of orphaned instances.
        /// </summary>
        /// <returns></returns>
        public int GetNumberOfOrphanedInstances()
        {
            // Turns any failure into a logged error and a return value of 0, so callers cannot
            // tell a failure from having no orphans.
            var numberOfOrphanedInstances = 0;

            try
            {
                numberOfOrphanedInstances = GetOrphanedInstances().Count();
            }
            catch (Exception ex)
            {
                LogError($"{nameof(GetNumberOfOrphanedInstances)}. Exception: ", ex);
            }

            return numberOfOrphanedInstances;
        }
        #endregion

        #region private IEnumerable<Guid> GetOrphanedInstances()


        /// <summary>
        /// Returns the service instance IDs listed by the tracking-database query that no
        /// MessageBox query lists. Example: tracking {A, B, C} and MessageBox {B} gives {A, C}.
        /// Except is a set difference, so duplicates disappear, and it is deferred, but the
        /// database queries above run eagerly.
        /// </summary>
        private IEnumerable<Guid> GetOrphanedInstances()
        {
            // If the tracking-database lookup found no rows, this builder has an empty connection
            // string, and opening it in QuerySqlQuery throws InvalidOperationException.
            var dtaConnectionStrings = GetDtaDbConnectionStrings();

            var dtaInstances = QuerySqlQuery("Dta_OrphanedServiceInstances", dtaConnectionStrings.ConnectionString);

            var sqlConnectionStrings = GetMsgBoxDbConnectionStrings();

            var msgBoxInstances = new List<Guid>();
            // IDs from every MessageBox database are merged, so an instance active in any of them
            // is not counted as orphaned.
            foreach (var sqlConnectionString in sqlConnectionStrings)
            {
                msgBoxInstances.AddRange(QuerySqlQuery($"MsgBox_OrphanedServiceInstances", sqlConnectionString.ConnectionString));
            }

            return dtaInstances.Except(msgBoxInstances);
        }
        #endregion

        #region private async Task<IEnumerable<Guid>> GetOrphanedInstancesAsync(CancellationToken cancellationToken)
        /// <summary>
        /// Gets the orphaned instances asynchronously.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>Task returning IEnumerable of orphaned service instance ids.</returns>
        /// <exception cref="TaskCanceledException">Thrown when operation is cancelled.</exception>
        private async Task<IEnumerable<Guid>> GetOrphanedInstancesAsync(CancellationToken cancellationToken)
        {
            // The tracking-database lookup is still the synchronous method, so this call blocks
            // before the first await.
            var dtaConnectionStrings = GetDtaDbConnectionStrings();

            var dtaInstances = await QuerySqlQueryAsync("Dta_OrphanedServiceInstances", dtaConnectionStrings.ConnectionString, cancellationToken).ConfigureAwait(false);

            var sqlConnectionStrings = await GetMsgBoxDbConnectionStringsAsync(cancellationToken).ConfigureAwait(false);

            var msgBoxInstances = new List<Guid>();
            foreach (var sqlConnectionString in sqlConnectionStrings)
            {
                var instances = await QuerySqlQueryAsync("MsgBox_OrphanedServiceInstances", sqlConnectionString.ConnectionString, cancellationToken).ConfigureAwait(false);
                msgBoxInstances.AddRange(instances);
            }

            // The deferred difference is returned inside the task; callers enumerate it with
            // Count() or ToList().
            return dtaInstances.Except(msgBoxInstances);
        }
        #endregion

        #region public int GetNumberOfMessagesWithoutRefCount()
        /// <summary>
        /// Gets the number of messages without ref count.
        /// </summary>
        /// <returns></returns>
        public int GetNumberOfMessagesWithoutRefCount()
        {
            // The connection strings are fetched outside the try, so a failure listing databases
            // propagates. Query failures are logged and return the sum collected so far.
            var number = 0;

            // Get first MessageBox database info from current BizTalk BizTalkMsgBoxDb 
            var connectionStrings = GetMsgBoxDbConnectionStrings();

            try
            {
                foreach (var connectionString in connectionStrings)
                {
                    number += CountSqlQuery($"MsgBox_ViewCountofMessagesWithoutRefCount", connectionString.ConnectionString);
                }
            }
            catch (Exception ex)
            {
                LogError($"HealthCheck (Messages without ref count) Exception: ", ex);
            }

            return number;
        }
        #endregion

        #region public int GetNumberOfMessagesWithNegativeRefCount()
        /// <summary>
        /// Gets the number of messages with negative ref count.
        /// </summary>
        /// <returns></returns>
        public int GetNumberOfMessagesWithNegativeRefCount()
        {
            // Same error handling as GetNumberOfMessagesWithoutRefCount: only query failures are
            // swallowed, and a partial sum is returned.
            var number = 0;

            // Get first MessageBox database info from current BizTalk BizTalkMsgBoxDb 
            var connectionStrings = GetMsgBoxDbConnectionStrings();

            try
            {
                foreach (var connectionString in connectionStrings)
                {
                    number += CountSqlQuery($"MsgBox_ViewCountofMessagesWithNegativeRefCount", connectionString.ConnectionString);
                }
            }
            catch (Exception ex)
            {
                LogError($"HealthCheck (Messages with negative ref count) Exception: ", ex);
            }

            return number;
        }
        #endregion

        #region  public int RemoveOrphanedInstances()
        /// <summary>
        /// Removes the orphaned instances.
        /// </summary>
        /// <returns></returns>
        public int RemoveOrphanedInstances()
        {
            // Delegates with CancellationToken.None, so the run cannot be cancelled.
            return RemoveOrphanedInstances(CancellationToken.None);
        }

        /// <summary>
        /// Removes the orphaned instances with cancellation support.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>Number of rows affected, or 0 if no rows were updated.</returns>
        /// <exception cref="TaskCanceledException">Thrown when operation is cancelled.</exception>
        public int RemoveOrphanedInstances(CancellationToken cancellationToken)
        {
            // Sets dtEndTime on orphaned rows in dta_ServiceInstances. It loads the IDs into a
            // session temp table and updates through a join. Returns the number of rows updated,
            // which can be less than the orphan count because rows that already have an end time
            // are skipped.
            var totalRowsAffected = 0;

            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                // The tracking-database builder is fetched here for the update connection;
                // GetOrphanedInstances fetches it again for its own query.
                var dta = GetDtaDbConnectionStrings();

                // Query once to avoid TOCTOU race condition
                var orphanedList = GetOrphanedInstances().ToList();
                // Checked again after the queries, so a cancellation during the lookup stops
                // before anything is written.
                cancellationToken.ThrowIfCancellationRequested();

                // With no orphans nothing is opened or written, and the method returns 0.
                if (orphanedList.Count > 0)
                {
                    using (var connection = new SqlConnection(dta.ConnectionString))
                    {
                        // The create, bulk copy and update must share this one open connection,
                        // because a #-prefixed temp table lives only in the session that created
                        // it and disappears when the connection closes.
                        connection.Open();

                        // Create temp table to hold orphan IDs
                        using (var createCmd = new SqlCommand(
                            @"CREATE TABLE #OrphanIds ([uidServiceInstanceId] UNIQUEIDENTIFIER NOT NULL PRIMARY KEY);", 
                            connection))
                        {
                            // The primary key on the temp table rejects duplicate IDs; the list
                            // from Except has none.
                            createCmd.CommandTimeout = _commandTimeoutSeconds;
                            createCmd.ExecuteNonQuery();
                        }

                        // Bulk insert orphan IDs
                        var orphanIdsTable = new DataTable();
                        // The column name must match both the temp table column and the bulk-copy
                        // mapping below.
                        orphanIdsTable.Columns.Add("uidServiceInstanceId", typeof(Guid));
                        
                        foreach (var orphanId in orphanedList)
                        {
                            // Cancellation is checked per row while the in-memory table is built,
                            // before any data reaches the server.
                            cancellationToken.ThrowIfCancellationRequested();
                            orphanIdsTable.Rows.Add(orphanId);
                        }

                        using (var bulkCopy = new SqlBulkCopy(connection))
                        {
                            // Bulk copy on the same connection reaches the session's temp table.
                            bulkCopy.DestinationTableName = "#OrphanIds";
                            bulkCopy.BulkCopyTimeout = _commandTimeoutSeconds;
                            bulkCopy.ColumnMappings.Add("uidServiceInstanceId", "uidServiceInstanceId");
                            bulkCopy.WriteToServer(orphanIdsTable);
                        }

                        // Update using JOIN instead of IN clause
                        using (var updateCmd = new SqlCommand(
                            @"UPDATE d SET [dtEndTime] = GetUTCDate()
                              FROM [dbo].[dta_ServiceInstances] d
                              INNER JOIN #OrphanIds t ON d.[uidServiceInstanceId] = t.[uidServiceInstanceId]
                              WHERE d.[dtEndTime] IS NULL;
                              SELECT @@ROWCOUNT;", 
                            connection))
                        {
                            updateCmd.CommandTimeout = _commandTimeoutSeconds;

                            // The UPDATE returns no result set, so the scalar is the value of
                            // SELECT @@ROWCOUNT. Example: three orphan IDs, one of which already
                            // has an end time, return 2.
                            var result = updateCmd.ExecuteScalar();
                            
                            if (result != null)
                            {
                                // If parsing fails, TryParse sets the value to 0, so an unexpected
                                // scalar reports zero rows.
                                int.TryParse(result.ToString(), out totalRowsAffected);
                            }
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown without logging, while other failures are logged and
                // then rethrown.
                throw;
            }
            catch (Exception ex)
            {
                LogError("HealthCheck (Remove Orphaned Instances)", ex);
                throw;
            }

            return totalRowsAffected;
        }
        #endregion

        #region public async Task<int> RemoveOrphanedInstancesAsync(CancellationToken cancellationToken)
        /// <summary>
        /// Removes the orphaned instances asynchronously.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>Number of rows affected.</returns>
        /// <exception cref="TaskCanceledException">Thrown when operation is cancelled.</exception>
        public async Task<int> RemoveOrphanedInstancesAsync(CancellationToken cancellationToken)
        {
            // Same steps as the synchronous version, with no try/catch, so failures propagate
            // without being logged here.
            var totalRowsAffected = 0;

            cancellationToken.ThrowIfCancellationRequested();

            // Synchronous call inside the async method; it blocks while reading the
            // tracking-database location.
            var dta = GetDtaDbConnectionStrings();

            // Query once to avoid TOCTOU race condition
            var orphanedList = (await GetOrphanedInstancesAsync(cancellationToken).ConfigureAwait(false)).ToList();
            cancellationToken.ThrowIfCancellationRequested();

            // Returns before opening a connection when there is nothing to close.
            if (orphanedList.Count == 0)
            {
                return 0;
            }

            using (var connection = new SqlConnection(dta.ConnectionString))
            {
                // The temp table, bulk copy and update again share this single connection.
                await connection.OpenAsync(cancellationToken).ConfigureAwait(false);

                // Create temp table to hold orphan IDs
                using (var createCmd = new SqlCommand(
                    @"CREATE TABLE #OrphanIds ([uidServiceInstanceId] UNIQUEIDENTIFIER NOT NULL PRIMARY KEY);", 
                    connection))
                {
                    createCmd.CommandTimeout = _commandTimeoutSeconds;
                    await createCmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
                }

                // Bulk insert orphan IDs
                var orphanIdsTable = new DataTable();
                orphanIdsTable.Columns.Add("uidServiceInstanceId", typeof(Guid));
                
                foreach (var orphanId in orphanedList)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    orphanIdsTable.Rows.Add(orphanId);
                }

                using (var bulkCopy = new SqlBulkCopy(connection))
                {
                    bulkCopy.DestinationTableName = "#OrphanIds";
                    bulkCopy.BulkCopyTimeout = _commandTimeoutSeconds;
                    bulkCopy.ColumnMappings.Add("uidServiceInstanceId", "uidServiceInstanceId");
                    // Awaiting the bulk copy lets the token stop a long insert.
                    await bulkCopy.WriteToServerAsync(orphanIdsTable, cancellationToken).ConfigureAwait(false);
                }

                // Update using JOIN instead of IN clause
                using (var updateCmd = new SqlCommand(
                    @"UPDATE d SET [dtEndTime] = GetUTCDate()
                      FROM [dbo].[dta_ServiceInstances] d
                      INNER JOIN #OrphanIds t ON d.[uidServiceInstanceId] = t.[uidServiceInstanceId]
                      WHERE d.[dtEndTime] IS NULL;
                      SELECT @@ROWCOUNT;", 
                    connection))
                {
                    updateCmd.CommandTimeout = _commandTimeoutSeconds;

                    // The scalar is the @@ROWCOUNT from the update, as in the synchronous version.
                    var result = await updateCmd.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
                    
                    if (result != null)
                    {
                        int.TryParse(result.ToString(), out totalRowsAffected);
                    }
                }
            }

            return totalRowsAffected;
        }
        #endregion

        #region private string GetSqlCommandFromFile(string sqlFileName)
        /// <summary>
        /// Gets the SQL command from file.
        /// </summary>
        /// <param name="sqlFileName"></param>
        /// <returns></returns>
        private static string GetSqlCommandFromFile(string sqlFileName)
        {
            // Resource embedded SQL file (Right-Click menu)
            return EmbeddedResources.GetString($"Gallerel.MonitoringAgent.BizTalk.SQL.{sqlFileName}.sql", Assembly.GetAssembly(typeof(HealthCheckHelper)));
        }
        #endregion

        #region public int RepairRefCountsForAllMessages()
        /// <summary>
        /// Repairs the ref counts for all messages.
        /// </summary>
        /// <returns></returns>
        public int RepairRefCountsForAllMessages()
        {
            // Counts messages without a ref count and with a negative ref count, and runs the
            // rebuild script on every MessageBox database only when that sum is above zero. It
            // returns the count taken before the rebuild, not the rows the script changed. The two
            // counting methods swallow query errors, so only listing or rebuild failures reach the
            // catch, where they are logged and rethrown.
            var connectionStrings = GetMsgBoxDbConnectionStrings();

            int affectedRows;
            try
            {
                // Each counting method lists the MessageBox databases again and sums across all of
                // them.
                affectedRows = GetNumberOfMessagesWithoutRefCount() + GetNumberOfMessagesWithNegativeRefCount();

                if (affectedRows > 0)
                {
                    // Run on all databases
                    foreach (var connectionString in connectionStrings)
                    {
                        ExecuteSqlQuery("MsgBox_RebuildMessagesRefCount", connectionString.ConnectionString);
                    }
                }
            }
            catch (Exception ex)
            {
                LogError($"HealthCheck (Repair ref counts for all messages). Exception: ", ex);
                throw;
            }

            return affectedRows;
        }
        #endregion

        #region public async Task<int> RepairRefCountsForAllMessagesAsync(CancellationToken cancellationToken = default)
        /// <summary>
        /// Repairs the ref counts for all messages asynchronously.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token to abort the operation.</param>
        /// <returns>Number of rows affected.</returns>
        public async Task<int> RepairRefCountsForAllMessagesAsync(CancellationToken cancellationToken = default)
        {
            // Only the listing and the rebuild are awaited; the counting step below uses the
            // synchronous methods and blocks.
            var connectionStrings = await GetMsgBoxDbConnectionStringsAsync(cancellationToken).ConfigureAwait(false);

            int affectedRows;
            try
            {
                affectedRows = GetNumberOfMessagesWithoutRefCount() + GetNumberOfMessagesWithNegativeRefCount();

                if (affectedRows > 0)
                {
                    // Run on all databases
                    foreach (var connectionString in connectionStrings)
                    {
                        // The rebuild runs one database at a time; a failure stops the loop,
                        // leaving later databases unrepaired, and is rethrown.
                        await ExecuteSqlQueryAsync("MsgBox_RebuildMessagesRefCount", connectionString.ConnectionString, cancellationToken).ConfigureAwait(false);
                    }
                }
            }
            catch (Exception ex)
            {
                LogError($"HealthCheck (Repair ref counts for all messages). Exception: ", ex);
                throw;
            }

            return affectedRows;
        }
        #endregion

        #region SQL Agent Jobs
        /// <summary>
        /// Blocks the calling thread until the async scan finishes. The async method catches its
        /// own exceptions, so this wrapper returns a resource rather than throwing.
        /// </summary>
        private Resource GetResourceSqlAgentJobs() => GetResourceSqlAgentJobsAsync(CancellationToken.None).GetAwaiter().GetResult();

        /// <summary>
        /// Builds the SQL Agent jobs resource. A successful scan is evaluated into a status and
        /// text, and failures become Unavailable.
        /// </summary>
        private async Task<Resource> GetResourceSqlAgentJobsAsync(CancellationToken cancellationToken)
        {
            string logText;
            ResourceStatusCode statusCode;

            try
            {
                // The snapshot already holds per-instance errors collected while scanning, so this
                // line throws only for failures outside those per-instance handlers.
                var snapshot = await QuerySqlAgentJobsAsync(cancellationToken).ConfigureAwait(false);
                statusCode = EvaluateSqlAgentJobsSnapshot(snapshot, out logText);
            }
            catch (SqlException ex) when (ex.Number == 229 || ex.Number == 916)
            {
                // Missing permission to read msdb
                var text = "The agent service account does not have permission to read SQL Agent job status from msdb.";
                // Logged as a warning rather than an error, and the returned text tells the
                // operator which permission to grant.
                LogWarning(text);
                logText = text + " Grant the service account VIEW permission on msdb.dbo.sysjobs or membership in the SQLAgentReaderRole.";
                statusCode = ResourceStatusCode.Unavailable;
            }
            catch (Exception ex)
            {
                var text = "Unable to retrieve SQL Agent jobs";
                LogError(text, ex);
                logText = text + ". Please check the diagnostics file for more information";
                statusCode = ResourceStatusCode.Unavailable;
            }

            return new Resource
            {
                CategoryId = BizTalkCategories.HealthCheck,
                ApplicationId = int.MaxValue,
                Description = "Monitors BizTalk-related SQL Server Agent jobs across all BizTalk database SQL instances "
                    + "(management, tracking, rule engine and MessageBox). Classifies each job by its expected behavior and "
                    + "reports failures, jobs disabled against BizTalk's design, jobs enabled that should be disabled, and "
                    + "continuous jobs that have stopped.",
                Name = "SQL Agent jobs",
                StatusCode = statusCode,
                LogText = logText
            };
        }

        /// <summary>
        /// With no jobs, the result is Unavailable when an instance failed and Warning otherwise.
        /// With jobs, the status comes from their classification, and instance failures add text
        /// and raise Success to Warning. Example: two instances, one unreachable, all jobs healthy:
        /// Warning with an "Additionally, 1 SQL instance(s)..." message.
        /// </summary>
        private ResourceStatusCode EvaluateSqlAgentJobsSnapshot(SqlAgentJobsSnapshot snapshot, out string logText)
        {
            if (snapshot.Jobs.Count == 0)
            {
                if (snapshot.HasInstanceErrors)
                {
                    logText = "Unable to query SQL Agent jobs. " + string.Join(" ", snapshot.InstanceErrors);
                    return ResourceStatusCode.Unavailable;
                }

                logText = "No BizTalk-related SQL Agent jobs found on any BizTalk database SQL instance.";
                return ResourceStatusCode.Warning;
            }

            // Uses this instance's configured overrides; the jobs in the snapshot are updated in
            // place during classification.
            var statusCode = EvaluateSqlAgentJobs(snapshot.Jobs, _sqlAgentJobOverrides, out logText);

            if (snapshot.HasInstanceErrors)
            {
                var errorText = $"Additionally, {snapshot.InstanceErrors.Count} SQL instance(s) could not be queried: {string.Join(" ", snapshot.InstanceErrors)}";
                logText = string.IsNullOrEmpty(logText) ? errorText : logText + " " + errorText;

                // Only Success is raised; a Warning or Error from the jobs stays as it is.
                if (statusCode == ResourceStatusCode.Success)
                {
                    statusCode = ResourceStatusCode.Warning;
                }
            }

            return statusCode;
        }

        /// <summary>
        /// Classifies BizTalk SQL Agent jobs and returns a status code based on the evaluated health.
        /// </summary>
        internal static ResourceStatusCode EvaluateSqlAgentJobs(List<SqlAgentJobInfo> jobs, IReadOnlyList<SqlAgentJobOverride>? overrides, out string logText)
        {
            // Classifies the jobs in place, then keeps the non-ignored ones with Warning or Error
            // health. Ignored jobs get Info health and never count. The list must not be null,
            // because FindAll is called on it.
            ClassifySqlAgentJobs(jobs, overrides);

            var deviations = jobs.FindAll(j => !j.IsIgnored && (j.Health == SqlAgentJobHealth.Warning || j.Health == SqlAgentJobHealth.Error));

            if (deviations.Count == 0)
            {
                logText = string.Empty;
                return ResourceStatusCode.Success;
            }

            // Any Error among the deviations makes the whole result Error; otherwise it is
            // Warning.
            var hasError = deviations.FindAll(j => j.Health == SqlAgentJobHealth.Error).Count > 0;
            logText = hasError
                ? "One or more BizTalk SQL Agent job(s) require immediate attention"
                : "One or more BizTalk SQL Agent job(s) deviate from the expected configuration";

            return hasError ? ResourceStatusCode.Error : ResourceStatusCode.Warning;
        }

        /// <summary>
        /// Annotates BizTalk SQL Agent jobs with their expected behavior, expected state and health.
        /// Built-in catalog metadata can be overridden (or an unmatched/custom job given metadata) through configuration.
        /// </summary>
        internal static void ClassifySqlAgentJobs(List<SqlAgentJobInfo> jobs, IReadOnlyList<SqlAgentJobOverride>? overrides)
        {
            // A null list is accepted here and leaves nothing to classify.
            if (jobs == null)
            {
                return;
            }

            foreach (var job in jobs)
            {
                ClassifySqlAgentJob(job, overrides);
            }
        }

        /// <summary>
        /// Health and text fields are reset first, so classifying the same job again gives the same
        /// result. Definition-derived fields are written only when a definition is found. An
        /// override's canonical name takes precedence over the catalog match by job name, and an
        /// ignore override stops before health evaluation.
        /// </summary>
        private static void ClassifySqlAgentJob(SqlAgentJobInfo job, IReadOnlyList<SqlAgentJobOverride>? overrides)
        {
            BizTalkSqlAgentJobDefinition? def = null;

            job.Health = SqlAgentJobHealth.Ok;
            job.DeviationText = string.Empty;
            job.ConfigurationDescription = string.Empty;
            job.ConfiguredBuiltInJobName = string.Empty;

            // The name-based catalog match is computed up front and used only when no override
            // supplies a valid canonical definition.
            var matchedCatalog = BizTalkSqlAgentJobCatalog.Match(job.JobName);

            var matchingOverride = FindSqlAgentJobOverride(job, overrides);

            if (matchingOverride != null)
            {
                job.ConfigurationDescription = (matchingOverride.Description ?? string.Empty).Trim();

                // A canonical name that matches nothing leaves def null, so the name match is used
                // at the coalesce below.
                var canonicalDefinition = BizTalkSqlAgentJobCatalog.MatchCanonical(matchingOverride.BuiltInJobCanonicalName);
                if (canonicalDefinition != null)
                {
                    def = canonicalDefinition;
                    job.ConfiguredBuiltInJobName = canonicalDefinition.CanonicalName;
                }
            }

            def ??= matchedCatalog;

            // True when either the override or the name match supplied a definition; custom jobs
            // without either stay unknown.
            job.IsKnownJob = def != null;

            ApplySqlAgentJobDefinition(job, def);

            // Ignore wins over everything else: the expected-state override is not applied, and
            // health is Info rather than Ok.
            if (matchingOverride != null && matchingOverride.Ignore)
            {
                job.IsIgnored = true;
                job.Health = SqlAgentJobHealth.Info;
                job.DeviationText = "Excluded from monitoring by configuration.";
                job.ExpectedStateText = ExpectedStateText(job.ExpectedEnabled);
                return;
            }

            // Applied after the definition, so configuration can replace the catalog's expected
            // state.
            if (matchingOverride != null && matchingOverride.OverrideExpectedState)
            {
                job.ExpectedEnabled = matchingOverride.ExpectedEnabled;
            }

            job.ExpectedStateText = ExpectedStateText(job.ExpectedEnabled);

            EvaluateSqlAgentJobHealth(job);
        }

        /// <summary>
        /// A null definition returns immediately, leaving any values already on the job unchanged.
        /// </summary>
        private static void ApplySqlAgentJobDefinition(SqlAgentJobInfo job, BizTalkSqlAgentJobDefinition? def)
        {
            if (def == null)
            {
                return;
            }

            job.Behavior = def.Behavior;
            job.BehaviorText = FriendlyBehavior(def.Behavior);
            job.ExpectedEnabled = def.ExpectedEnabled;
            job.DefaultSchedule = def.DefaultSchedule;
            job.WhatItDoes = def.WhatItDoes;
            job.ExpectedDuration = def.ExpectedDuration;
            job.WhatToMonitor = def.WhatToMonitor;
            job.IntroducedInProduct = def.IntroducedInProduct;
        }

        /// <summary>
        /// Runs three independent checks and keeps the worst severity; all deviation texts are
        /// joined with spaces. Example: a ScheduledCritical job expected enabled but disabled gives
        /// Error, and the failure check is skipped because the job is disabled. An enabled
        /// Continuous job that is not running and whose last run failed gives Warning with two
        /// texts.
        /// </summary>
        private static void EvaluateSqlAgentJobHealth(SqlAgentJobInfo job)
        {
            var behavior = job.Behavior;
            var deviations = new List<string>();
            var health = SqlAgentJobHealth.Ok;

            // A null ExpectedEnabled means either state is acceptable, so this check is skipped.
            if (job.ExpectedEnabled.HasValue && job.IsEnabled != job.ExpectedEnabled.Value)
            {
                // Critical schedules are error-level; other operational schedules are warnings.
                var severity = behavior == MonitoringBehavior.ScheduledCritical ? SqlAgentJobHealth.Error : SqlAgentJobHealth.Warning;
                deviations.Add(job.IsEnabled
                    ? "Job is enabled but is expected to be disabled by BizTalk design."
                    : "Job is expected to be enabled but is currently disabled.");
                health = Max(health, severity);
            }

            // A continuous job counts as stopped only while it is enabled; a disabled one is
            // handled by the state check above.
            if (behavior == MonitoringBehavior.Continuous && job.IsEnabled && !job.IsCurrentlyRunning)
            {
                deviations.Add("Job is designed to run continuously but is not currently running.");
                health = Max(health, SqlAgentJobHealth.Warning);
            }

            // Triggered jobs are excluded from the failure check, and failures of disabled jobs
            // are not reported.
            if (job.IsEnabled && job.HasFailed
                && behavior != MonitoringBehavior.Triggered)
            {
                var severity = behavior == MonitoringBehavior.ScheduledCritical || behavior == MonitoringBehavior.HealthScanner
                    ? SqlAgentJobHealth.Error
                    : SqlAgentJobHealth.Warning;
                deviations.Add("Last execution failed.");
                health = Max(health, severity);
            }

            job.Health = health;
            job.DeviationText = string.Join(" ", deviations);
        }

        /// <summary>
        /// Returns the first enabled override with a non-blank filter whose trimmed text equals the
        /// job name, ignoring case, or whose normalized form equals the normalized job name. List
        /// order matters: an earlier match hides later ones.
        /// </summary>
        private static SqlAgentJobOverride? FindSqlAgentJobOverride(SqlAgentJobInfo job, IReadOnlyList<SqlAgentJobOverride>? overrides)
        {
            if (overrides == null)
            {
                return null;
            }

            var normalized = BizTalkSqlAgentJobCatalog.Normalize(job.JobName);

            foreach (var entry in overrides)
            {
                // Null entries, disabled entries and blank filters are skipped rather than treated
                // as errors.
                if (entry == null || !entry.Enabled || string.IsNullOrWhiteSpace(entry.Filter))
                {
                    continue;
                }

                var filter = entry.Filter.Trim();

                if (string.Equals(filter, job.JobName, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(BizTalkSqlAgentJobCatalog.Normalize(filter), normalized, StringComparison.OrdinalIgnoreCase))
                {
                    return entry;
                }
            }

            return null;
        }

        /// <summary>
        /// Relies on the enum's underlying values rising with severity, so a larger value is the
        /// worse health.
        /// </summary>
        private static SqlAgentJobHealth Max(SqlAgentJobHealth a, SqlAgentJobHealth b) => a >= b ? a : b;

        /// <summary>
        /// Null means the job may be in either state, and the text says so.
        /// </summary>
        private static string ExpectedStateText(bool? expectedEnabled)
        {
            if (!expectedEnabled.HasValue)
            {
                return "Either (enabled or disabled)";
            }

            return expectedEnabled.Value ? "Enabled" : "Disabled";
        }

        /// <summary>
        /// Any behavior not listed, including values added to the enum later, is shown as Generic.
        /// </summary>
        private static string FriendlyBehavior(MonitoringBehavior behavior)
        {
            return behavior switch
            {
                MonitoringBehavior.Scheduled => "Scheduled",
                MonitoringBehavior.ScheduledCritical => "Scheduled (critical)",
                MonitoringBehavior.ScheduledLongRunning => "Scheduled (long-running)",
                MonitoringBehavior.Continuous => "Continuous",
                MonitoringBehavior.Triggered => "Triggered (started internally)",
                MonitoringBehavior.Conditional => "Conditional",
                MonitoringBehavior.HealthScanner => "Health scanner",
                _ => "Generic",
            };
        }

        /// <summary>
        /// Lists BizTalk-related SQL Agent jobs, classified with their expected behavior, expected state and health.
        /// </summary>
        public SqlAgentJobsSnapshot GetSqlAgentJobsSnapshot()
        {
            // Blocks until the scan finishes and classifies the jobs, but computes no overall
            // status. Unlike the resource builder, it has no catch, so failures outside the
            // per-instance handlers reach the caller.
            var snapshot = QuerySqlAgentJobsAsync(CancellationToken.None).GetAwaiter().GetResult();
            ClassifySqlAgentJobs(snapshot.Jobs, _sqlAgentJobOverrides);
            return snapshot;
        }

        internal static string NormalizeSqlServerName(string? serverName)
        {
            if (string.IsNullOrWhiteSpace(serverName))
            {
                return string.Empty;
            }

            var normalized = serverName.Trim();

            // Handle bracket notation [server]
            if (normalized.StartsWith("[") && normalized.EndsWith("]"))
            {
                // Removes exactly one leading and one trailing character, the brackets.
                normalized = normalized.Substring(1, normalized.Length - 2);
            }

            // Handle (local) or () as current machine
            normalized = normalized.Trim('(', ')');

            // Expand local references to machine name
            if (string.Equals(normalized, ".", StringComparison.OrdinalIgnoreCase)
                || string.Equals(normalized, "local", StringComparison.OrdinalIgnoreCase)
                || string.Equals(normalized, "(local)", StringComparison.OrdinalIgnoreCase)
                || string.Equals(normalized, "localhost", StringComparison.OrdinalIgnoreCase)
                || string.Equals(normalized, "127.0.0.1", StringComparison.OrdinalIgnoreCase)
                || string.Equals(normalized, "::1", StringComparison.OrdinalIgnoreCase))
            {
                normalized = Environment.MachineName;
            }

            string serverPart = normalized;
            string instancePart = string.Empty;

            int backslashIndex = normalized.IndexOf('\\');
            // Only a backslash after at least one character splits the name; a leading backslash
            // leaves the whole string as the server part.
            if (backslashIndex > 0)
            {
                serverPart = normalized.Substring(0, backslashIndex);
                instancePart = normalized.Substring(backslashIndex + 1);
            }

            // Normalize local references in server part
            if (string.Equals(serverPart, ".", StringComparison.OrdinalIgnoreCase)
                || string.Equals(serverPart, "local", StringComparison.OrdinalIgnoreCase)
                || string.Equals(serverPart, "(local)", StringComparison.OrdinalIgnoreCase)
                || string.Equals(serverPart, "localhost", StringComparison.OrdinalIgnoreCase)
                || string.Equals(serverPart, "127.0.0.1", StringComparison.OrdinalIgnoreCase)
                || string.Equals(serverPart, "::1", StringComparison.OrdinalIgnoreCase))
            {
                serverPart = Environment.MachineName;
            }

            // Remove FQDN/domain suffix from server part (e.g., "server.domain.com" -> "server")
            if (!string.IsNullOrWhiteSpace(serverPart))
            {
                serverPart = serverPart.Trim();
                if (serverPart.Contains("."))
                {
                    serverPart = serverPart.Split('.')[0];
                }
            }

            // The default instance names collapse to the bare server, so "sql01" and
            // "sql01\MSSQLSERVER" give the same key.
            if (string.IsNullOrWhiteSpace(instancePart)
                || string.Equals(instancePart, "MSSQLSERVER", StringComparison.OrdinalIgnoreCase)
                || string.Equals(instancePart, "DEFAULT", StringComparison.OrdinalIgnoreCase))
            {
                return serverPart;
            }

            return serverPart + "\\" + instancePart;
        }

        /// <summary>
        /// Collects the distinct SQL instances to scan. Sources are the configured server, the
        /// tracking and rule-engine servers from the group information, and every MessageBox
        /// server. The first spelling seen for a normalized name is kept; each builder inherits the
        /// configured credentials but points at master on that server.
        /// </summary>
        private async Task<List<SqlConnectionStringBuilder>> GetBizTalkJobSqlInstancesAsync(CancellationToken cancellationToken)
        {
            var byServer = new Dictionary<string, SqlConnectionStringBuilder>(StringComparer.OrdinalIgnoreCase);

            void AddServer(string? serverName)
            {
                var normalized = NormalizeSqlServerName(serverName);
                // Blank names and names already present are skipped, so the first source that
                // reports a server decides its stored spelling.
                if (string.IsNullOrWhiteSpace(normalized) || byServer.ContainsKey(normalized))
                {
                    return;
                }

                // DataSource keeps the trimmed original name, not the normalized key, because the
                // key may drop parts needed to connect, such as the domain suffix.
                byServer[normalized] = new SqlConnectionStringBuilder
                {
                    ConnectionString = _settings.ConnectionString,
                    DataSource = serverName!.Trim(),
                    InitialCatalog = "master"
                };
            }

            // Management database instance: fresh connection so we can read adm_Group
            var baseBuilder = new SqlConnectionStringBuilder { ConnectionString = _settings.ConnectionString };
            // Added before any query, so the configured server is scanned even if both lookups
            // below fail.
            AddServer(baseBuilder.DataSource);

            try
            {
                // The same embedded group query that GetSsoServerName uses, here read for other
                // columns.
                var sql = GetSqlCommandFromFile("SelectGroupInformation");

                using (var connection = new SqlConnection(_settings.ConnectionString))
                {
                    await connection.OpenAsync(cancellationToken).ConfigureAwait(false);

                    using (var command = new SqlCommand(BaseHelper.ReplaceMgmtDbPlaceholder(sql, baseBuilder.InitialCatalog), connection))
                    {
                        command.CommandTimeout = _commandTimeoutSeconds;

                        using (var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false))
                        {
                            // Only the first row is read.
                            if (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
                            {
                                // TrackingDatabaseServer (index 5) and RuleEngineDatabaseServer (index 13)
                                AddServer(reader.IsDBNull(5) ? null : reader.GetString(5));
                                AddServer(reader.IsDBNull(13) ? null : reader.GetString(13));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // adm_Group is optional for SQL jobs scanning; MessageBox instances still give us coverage.
                LogWarning("Unable to read tracking/rule-engine DB server names from adm_Group. " + ex.Message);
            }

            // MessageBox database instances
            try
            {
                // MessageBox servers are added after the group servers; any already seen under
                // another spelling are skipped.
                var msgBoxConnectionStrings = await GetMsgBoxDbConnectionStringsAsync(cancellationToken).ConfigureAwait(false);

                foreach (var connectionString in msgBoxConnectionStrings)
                {
                    AddServer(connectionString.DataSource);
                }
            }
            catch (Exception ex)
            {
                // A failure here is a warning only; the scan still covers the servers collected so
                // far.
                LogWarning("Unable to enumerate MessageBox DB server names. " + ex.Message);
            }

            return byServer.Values.ToList();
        }

        /// <summary>
        /// Queries SQL Agent jobs from msdb on each distinct BizTalk database SQL instance.
        /// Each job carries its own server name so the UI can show where it resides.
        /// </summary>
        private async Task<SqlAgentJobsSnapshot> QuerySqlAgentJobsAsync(CancellationToken cancellationToken)
        {
            // Scans each instance in turn with one shared msdb query. Per-instance failures are
            // recorded in InstanceErrors instead of thrown. Jobs are deduplicated by name at the
            // end, so a job name found on two instances keeps the one from the instance scanned
            // first.
            var snapshot = new SqlAgentJobsSnapshot();

            var sql = GetSqlCommandFromFile("MgmtDb_SqlAgentJobs");

            var instances = await GetBizTalkJobSqlInstancesAsync(cancellationToken).ConfigureAwait(false);

            // InstanceCount counts instances attempted, including ones that later fail.
            snapshot.InstanceCount = instances.Count;

            var collected = new List<SqlAgentJobInfo>();
            foreach (var instance in instances)
            {
                // Appends into shared lists; rows read from an instance before it failed stay in
                // the collected list.
                await QueryInstanceSqlAgentJobsAsync(instance, sql, collected, snapshot.InstanceErrors, cancellationToken).ConfigureAwait(false);
            }

            // Safety net: dedupe by job name after normalizing server list.
            snapshot.Jobs = DeduplicateSqlAgentJobs(collected);

            return snapshot;
        }

        /// <summary>
        /// Queries BizTalk SQL Agent jobs on a single SQL instance and appends the results (tagged with that instance).
        /// </summary>
        private async Task QueryInstanceSqlAgentJobsAsync(SqlConnectionStringBuilder instance, string sql, List<SqlAgentJobInfo> collected, List<string> instanceErrors, CancellationToken cancellationToken)
        {
            // Each instance has its own handlers, so one unreachable server does not stop the
            // others. The general handler also catches OperationCanceledException, so a cancelled
            // token is recorded as an instance error rather than ending the scan.
            try
            {
                using (var connection = new SqlConnection(instance.ConnectionString))
                {
                    await connection.OpenAsync(cancellationToken).ConfigureAwait(false);

                    using (var command = new SqlCommand(sql, connection))
                    {
                        command.CommandTimeout = _commandTimeoutSeconds;

                        using (var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false))
                        {
                            // No HasRows test is needed: an empty result simply adds nothing.
                            while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
                            {
                                // ServerName is the configured instance name, not the name SQL
                                // Server reports. The column types are fixed by the embedded msdb
                                // query, with the enabled flag as a byte.
                                collected.Add(new SqlAgentJobInfo
                                {
                                    ServerName = instance.DataSource,
                                    JobName = reader.GetString(0),
                                    SqlDescription = reader.IsDBNull(1) ? string.Empty : reader.GetString(1),
                                    IsEnabled = reader.GetByte(2) == 1,
                                    LastRunStatus = reader.IsDBNull(3) ? (int?)null : reader.GetInt32(3),
                                    LastRunDate = reader.IsDBNull(4) ? (int?)null : reader.GetInt32(4),
                                    LastRunTime = reader.IsDBNull(5) ? (int?)null : reader.GetInt32(5),
                                    LastRunDuration = reader.IsDBNull(6) ? (int?)null : reader.GetInt32(6),
                                    IsCurrentlyRunning = !reader.IsDBNull(7) && reader.GetInt32(7) == 1
                                });
                            }
                        }
                    }
                }
            }
            catch (SqlException ex) when (ex.Number == 229 || ex.Number == 916)
            {
                // The two error numbers are treated as a permission denial; the recorded text
                // names the instance so the summary shows where access is missing.
                instanceErrors.Add($"'{instance.DataSource}': the agent account lacks permission to read msdb job status");
                LogWarning($"SQL Agent jobs: permission denied reading msdb on '{instance.DataSource}'. " + ex.Message);
            }
            catch (Exception ex)
            {
                // Any other failure records the raw exception message next to the instance name.
                instanceErrors.Add($"'{instance.DataSource}': {ex.Message}");
                LogWarning($"SQL Agent jobs: unable to query msdb on '{instance.DataSource}'. " + ex.Message);
            }
        }

        /// <summary>
        /// Removes duplicate BizTalk SQL Agent job names (case-insensitive).
        /// </summary>
        internal static List<SqlAgentJobInfo> DeduplicateSqlAgentJobs(List<SqlAgentJobInfo> jobs)
        {
            // Keeps the first job with each name, ignoring case, and preserves order; jobs with a
            // null name are dropped.
            var unique = new List<SqlAgentJobInfo>();
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (var job in jobs)
            {
                if (job.JobName != null && seen.Add(job.JobName))
                {
                    unique.Add(job);
                }
            }

            return unique;
        }
        #endregion

        #region Enterprise SSO
        /// <summary>
        /// Starts as Success. Any exception from the probe or the evaluation becomes Unavailable
        /// with a pointer to the diagnostics file.
        /// </summary>
        private Resource GetResourceSso()
        {
            string logText = string.Empty;
            ResourceStatusCode statusCode = ResourceStatusCode.Success;

            try
            {
                var ssoInfo = QuerySsoServiceStatus();
                statusCode = EvaluateSsoHealth(ssoInfo, out logText);
            }
            catch (Exception ex)
            {
                var text = "Unable to retrieve Enterprise SSO";
                LogError(text, ex);
                logText = text + ". Please check the diagnostics file for more information";
                statusCode = ResourceStatusCode.Unavailable;
            }

            return new Resource
            {
                CategoryId = BizTalkCategories.HealthCheck,
                ApplicationId = int.MaxValue,
                Description = "Monitors the Enterprise Single Sign-On (SSO) system through the SSO client. "
                    + "Reports whether SSO is online and the master secret server is running, working even when "
                    + "the master secret server is a different machine than the agent host.",
                Name = "Enterprise SSO",
                StatusCode = statusCode,
                LogText = logText
            };
        }

        /// <summary>
        /// Queries the Enterprise SSO client for status via COM.
        /// </summary>
        internal SsoServiceInfo QuerySsoServiceStatus()
        {
            // Probes the SSO client, then adds the SSO server name from the management database.
            // The same lookup fills SqlServer when the probe left it blank; each call is a
            // separate database query. A warning is logged only for a failed probe that carries a
            // diagnostic message.
            var ssoInfo = SsoInteropProbe.Probe();
            ssoInfo.GroupSsoServerName = GetSsoServerName();

            if (string.IsNullOrWhiteSpace(ssoInfo.SqlServer))
            {
                ssoInfo.SqlServer = GetSsoServerName();
            }

            if (!ssoInfo.ProbeSucceeded && !string.IsNullOrWhiteSpace(ssoInfo.DiagnosticMessage))
            {
                var serverText = ssoInfo.ServerName;
                if (string.IsNullOrWhiteSpace(serverText))
                {
                    // The server shown in the warning falls back from ServerName to SqlServer to
                    // the word "unknown".
                    serverText = string.IsNullOrWhiteSpace(ssoInfo.SqlServer) ? "unknown" : ssoInfo.SqlServer;
                }

                LogWarning("Enterprise SSO probe failed for server '" + serverText + "'. " + ssoInfo.DiagnosticMessage);
            }

            return ssoInfo;
        }

        /// <summary>
        /// Reads the SSO server name from the BizTalk management database (adm_Group).
        /// </summary>
        private string? GetSsoServerName()
        {
            // Returns the SSO server column from the first row of the group query, and null when
            // there is no row or anything fails, including a NULL value, which makes GetString
            // throw. Failures are logged and not rethrown.
            try
            {
                var sql = GetSqlCommandFromFile("SelectGroupInformation");

                var connectionStringBuilder = new SqlConnectionStringBuilder { ConnectionString = _settings.ConnectionString };
                var mgmtDb = connectionStringBuilder.InitialCatalog;

                using (var sqlConnection = new SqlConnection(_settings.ConnectionString))
                {
                    sqlConnection.Open();
                    using (var sqlCommand = new SqlCommand(BaseHelper.ReplaceMgmtDbPlaceholder(sql, mgmtDb), sqlConnection))
                    {
                        sqlCommand.CommandTimeout = _commandTimeoutSeconds;

                        using (var reader = sqlCommand.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                // Column 15: SSOServer (0-based index)
                                return reader.GetString(15);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogError("Failed to read SSO server name from BizTalk management database.", ex);
            }

            return null;
        }

        /// <summary>
        /// Evaluates the Enterprise SSO status and returns a status code.
        /// Single source of truth for SSO evaluation, consumed by both the agent and the service for SSO info display.
        /// </summary>
        internal static ResourceStatusCode EvaluateSsoHealth(SsoServiceInfo? ssoInfo, out string logText)
        {
            // Checks run in order and the first match decides the result. A null info is
            // Unavailable. A failed probe is Unavailable when the client is missing and Error
            // otherwise. Then offline, a stopped master secret server and error events each give
            // Error, and warning events give Warning. Example: online, secret server running, 0
            // error events, 3 warning events gives Warning.
            if (ssoInfo == null)
            {
                logText = "Unable to determine the Enterprise SSO status.";
                return ResourceStatusCode.Unavailable;
            }

            if (!ssoInfo.ProbeSucceeded)
            {
                if (ssoInfo.IsClientMissing)
                {
                    // Only the missing-client case passes the probe's own diagnostic text through;
                    // other probe failures get a fixed message.
                    logText = string.IsNullOrEmpty(ssoInfo.DiagnosticMessage)
                        ? "Unable to query the Enterprise SSO system. Please check the diagnostics file for more information"
                        : ssoInfo.DiagnosticMessage;
                }
                else
                {
                    logText = "Failed to query the Enterprise SSO system. Please check the diagnostics file for more information";
                }

                return ssoInfo.IsClientMissing ? ResourceStatusCode.Unavailable : ResourceStatusCode.Error;
            }

            if (!ssoInfo.IsOnline)
            {
                logText = "The Enterprise SSO system is offline (SSO server '" + ssoInfo.ServerName
                    + "'). All BizTalk applications depend on SSO for credential resolution.";
                return ResourceStatusCode.Error;
            }

            if (!ssoInfo.IsSecretServerRunning)
            {
                logText = "The SSO master secret server '" + ssoInfo.ServerName
                    + "' is not running. All BizTalk applications depend on SSO for credential resolution.";
                return ResourceStatusCode.Error;
            }

            // Error events are checked before warning events, so any error event gives Error
            // whatever the warning count.
            if (ssoInfo.EventCountError > 0)
            {
                logText = "Enterprise SSO reported one or more error events (aggregate counter). Open Details for guidance.";
                return ResourceStatusCode.Error;
            }

            if (ssoInfo.EventCountWarning > 0)
            {
                logText = "Enterprise SSO reported one or more warning events (aggregate counter). Open Details for guidance.";
                return ResourceStatusCode.Warning;
            }

            logText = string.Empty;
            return ResourceStatusCode.Success;
        }
        #endregion

        /// <summary>
        /// Converts a Metric to a List of DateTimes ordered and limited.
        /// </summary>
        /// <param name="metric">Holds values.</param>
        /// <param name="name">Name of metric.</param>
        /// <param name="dateTimes">Ordered List of DateTime used for X-axis.</param>
        /// <returns></returns>
        internal static LineDoubleDataSet ConvertToLineDoubleDataSet(Metric metric, string name, List<DateTime> dateTimes)
        {
            // Produces one point per entry in dateTimes, in that order: the value whose DateTime
            // matches exactly, or NaN where none does. Example: dates d1, d2, d3 with values at d1
            // and d3 give [v1, NaN, v3].
            var lineDataSet = new LineDoubleDataSet
            {
                label = name,
                data = [],

            };

            // Every data set built here gets the same blue color.
            lineDataSet.SetColor(GallerelColor.Blue);

            IEnumerable<MetricValue> result = new List<MetricValue>();

            if (metric.MetricValues != null)
            {
                // A lazy projection; each FirstOrDefault below scans it again, so the cost grows
                // with dates times values.
                result = metric.MetricValues.Select(mv => mv.Value);
            }

            foreach (var dateTime in dateTimes)
            {
                var foundMetricValue = result.FirstOrDefault(mv => mv.DateTime == dateTime);

                if (foundMetricValue != null)
                {
                    // Add value
                    switch (metric.MetricDataType)
                    {
                        // Only the Integer data type adds a value for a matched date.
                        case MetricDataTypes.Integer:
                            lineDataSet.data.Add(foundMetricValue.GetIntValue(metric));
                            break;
                    }
                }
                else
                {
                    // Add no value
                    lineDataSet.data.Add(double.NaN);
                }

            }
            return lineDataSet;
        }
    }

}
