/*
 * Polls one SQL Server and turns the latest snapshot into monitored applications. Run checks
 * availability, then collects databases, backups, agent services, lock wait time, jobs, custom
 * statements and SSIS state for each enabled section. It stores the result as the current snapshot
 * and then sets IsUpdated on the shared settings object. GetResources waits for that flag and
 * feeds the snapshot through the SqlSourceHelper and SSISHelper evaluators to build
 * ResourcesApplications. Update copies changed settings onto the same SqlServerSettings instance
 * the worker polls with, so the next run uses them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

using LazyCache;
using log4net;

using Gallerel.MonitoringAgent.Database.Managers;
using Gallerel.MonitoringAgent.Database.Models;
using Gallerel.MonitoringAgent.Database.Models.Settings.SqlServer;
using Gallerel.MonitoringAgent.Database.Models.SQLServer;
using Gallerel.MonitoringAgent.Database.Helpers;
using Gallerel.MonitoringAgent.Database.DAL;
using Gallerel.MonitoringAgent.Database.Models.Settings.Comparers;

using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Service.Contracts;

namespace Gallerel.MonitoringAgent.Database.WorkerItems
{
    public class RequestSqlServerWorkerItem : PeasantWorkItem
    {
        private readonly LazyCache.IAppCache _cache;
        private readonly SqlServerPartialManager _sqlServerPartialManager;
        private readonly ExtendedServiceSettings _settings;
        private readonly SqlServerSettings _self;
        /// <summary>
        /// Set for the duration of Run, so an overlapping call returns at once without replacing
        /// the snapshot.
        /// </summary>
        private bool _isRunning;
        /// <summary>
        /// Last published snapshot, which starts empty. Run replaces the reference in a single
        /// assignment, so GetResources reads either the old state or the new one, never a
        /// half-filled one.
        /// </summary>
        private Models.SQLServer.SqlServerState _data = new Models.SQLServer.SqlServerState();

        internal RequestSqlServerWorkerItem(
           SqlServerSettings obj,
           ref SqlServerPartialManager sqlServerPartialManager, double interval,
           string currentUser,
           ref IServiceSettings settings,
           long requesterIndex)
            : base(interval, currentUser, ref settings)
        {
            WorkItemName = $"RequestSqlServerWorkerItem({requesterIndex})";

            _sqlServerPartialManager = sqlServerPartialManager;
            _settings = (ExtendedServiceSettings)settings;
            _self = obj;
            _self.Reset();
            _cache = new CachingService(new LazyCache.Providers.MemoryCacheProvider(new Microsoft.Extensions.Caching.Memory.MemoryCache(new Microsoft.Extensions.Caching.Memory.MemoryCacheOptions())));
        }

        protected override void Run()
        {
            var self = _self;
            // Prefixes this run's debug and error lines so they can be matched up.
            var correlationId = SequentialGuid.NewSequentialGuid();

            if (_settings.EnableDebugOutput)
            {
                _log.Debug($"{correlationId} Start run for {WorkItemName}");
            }

            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            var sqlServerState = new SqlServerState();

            // Returning here skips the snapshot and IsUpdated updates below.
            if (_isRunning)
            {
                return;
            }

            _isRunning = true;

            try
            {
                var cachedResourcesApplications = new ResourcesApplications();

                // Get SQL State - Major code.
                var sqlSourceHelper = new SqlSourceHelper(_settings);
                var dataAccess = new SQLServerDataAccess(self.ConnectionString);

                // Every query below depends on this check. For an unreachable server the snapshot
                // holds only the availability result and its log text, and the run still counts as
                // successful.
                sqlServerState.IsConnectionAvailable = sqlSourceHelper.CheckAvailability(self, out string isConnectionAvailableLogText);
                sqlServerState.IsConnectionAvailableLogText = isConnectionAvailableLogText;
                if (sqlServerState.IsConnectionAvailable)
                {
                    // 1. Databases / Backups.
                    try
                    {
                        // Each section has its own try, so one failing query does not lose the
                        // others. Its error flag is cleared first and set again only on failure.
                        // If ListDatabases succeeds but ListBackups throws, Databases is reset to
                        // an empty list and Backups keeps its default.
                        sqlServerState.HasDatabaseErrors = false;

                        if (self.SizeCheck.Enabled)
                        {
                            sqlServerState.Databases = dataAccess.ListDatabases();
                        }

                        if (self.Backup.Enabled)
                        {
                            sqlServerState.Backups = dataAccess.ListBackups();
                        }
                    }
                    catch (Exception e)
                    {
                        sqlServerState.Databases = new System.Collections.Generic.List<Models.SQLServer.SqlDatabaseState>();
                        _log.Error($"There is a problem to list Databases. Connection: '{self.Name}'", e);
                        sqlServerState.HasDatabaseErrors = true;
                    }

                    // 2. SQL Agent Services
                    try
                    {
                        sqlServerState.HasServiceErrors = false;

                        if (self.Agent.Enabled)
                        {
                            sqlServerState.Services = dataAccess.ListServices();
                        }
                    }
                    catch (Exception e)
                    {
                        sqlServerState.Services = new List<Models.SQLServer.ServiceState>();
                        _log.Error($"There is a problem to fetch information about Agent related Services. Connection: '{self.Name}'", e);
                        sqlServerState.HasServiceErrors = true;
                    }

                    // 3. Locks and Blockings.
                    try
                    {
                        sqlServerState.HasBlockingErrors = false;
                        if (self.Lock.Enabled)
                        {
                            sqlServerState.MaxLockWaitTime = dataAccess.GetMaxLockWaitTime();
                        }
                    }
                    catch (Exception e)
                    {
                        // A failed lock query reports a wait time of 0 together with
                        // HasBlockingErrors.
                        sqlServerState.MaxLockWaitTime = 0;
                        _log.Error($"There is a problem to fetch information about blocking processes. Connection: '{self.Name}'", e);
                        sqlServerState.HasBlockingErrors = true;
                    }

                    // 4. Jobs.
                    if (self.Job.Enabled)
                    {
                        // GetJobs catches its own failures and returns the same state object with
                        // HasJobErrors set.
                        sqlServerState = GetJobs(self, sqlServerState, dataAccess);
                    }

                    // Statements run without a section-level catch, so an exception here reaches
                    // the outer handler. In that case Error is set, RunCount is not increased and
                    // SSIS is not collected.
                    sqlServerState.SqlStatements = StatementEvaluator.ExecuteSqlStatements(dataAccess, self);

                    // 5. SSIS
                    if (self.SSIS.Enabled)
                    {
                        var sSISHelper = new SSISHelper(_settings);
                        sqlServerState.SSIS = sSISHelper.GetState(self);

                        if (_settings.EnableDebugOutput)
                        {
                            _log.Debug($"{correlationId} Got SSIS info for '{_self.Name}'");
                        }
                    }
                }

                // Clearing Error here removes a previous failure message once a run succeeds.
                _self.Error = null;
                _self.RunCount++;
                if (_settings.EnableDebugOutput)
                {
                    _log.Debug($"{correlationId} Time used to get status for resources {stopwatch.Elapsed.TotalMilliseconds} ms");
                }

                stopwatch.Stop();
            }
            catch (Exception e)
            {
                _self.Error = e.Message;
                _log.Error($"{correlationId} Run failed to get status for resources to monitor. Elapsed time: {stopwatch.Elapsed.TotalMilliseconds} ms", e);
            }
            finally
            {
                _isRunning = false;
            }

            // This runs after both success and the outer catch, so a partly filled state from a
            // failed run is still published.
            _data = sqlServerState;

            // Releases WaitForFullUpdate in GetResources once at least one run has finished.
            _self.IsUpdated = true;
        }

        /// <summary>
        /// Consecutive-fail counts come from one extra query, and only for jobs whose last run
        /// failed and whose name matches a specific job setting with NumberOfAllowedFails above 0.
        /// Example: with settings A (2 allowed) and B (0) and both jobs failed, only A is queried.
        /// A job absent from that result gets the FirstOrDefault default.
        /// </summary>
        private static SqlServerState GetJobs(SqlServerSettings connection, SqlServerState state, SQLServerDataAccess dataAccess)
        {
            // SQL Server Agent Jobs
            try
            {
                state.HasJobErrors = false;
                state.Jobs = dataAccess.GetJobs();

                // Fetch additional info how Many times the job has failed in a row if specified allowed fails
                var jobSettingsWithAllowedFails = connection.Job.SpecificJobs.Where(js => js.NumberOfAllowedFails > 0).ToList();
                if (jobSettingsWithAllowedFails.Count > 0)
                {
                    var jobStatesWithAllowedFailingJob = state.Jobs.Where(j => j.LastRunStatus == JobStatus.Failed && jobSettingsWithAllowedFails.Any(js => Strings.Compare(j.Name, js.JobName))).ToList();
                    if (jobStatesWithAllowedFailingJob.Count > 0)
                    {
                        var consecutiveFails = dataAccess.GetNumberOfConsecutiveFails(jobStatesWithAllowedFailingJob);
                        foreach (var jobStateWithAllowedFailingJob in jobStatesWithAllowedFailingJob)
                        {
                            jobStateWithAllowedFailingJob.ConsecutiveFails = consecutiveFails.FirstOrDefault(f => f.JobId == jobStateWithAllowedFailingJob.JobId);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _log.Error($"There is a problem fetching information about Jobs. Connection: '{connection.Name}'", e);
                state.HasJobErrors = true;
            }

            return state;
        }

        /// <summary>
        /// Waits for a completed run. On timeout it records the message in Error and still
        /// evaluates whatever snapshot is present, which may be the initial empty state. _data is
        /// read once so all evaluators see the same snapshot, and each evaluator's result is merged
        /// into the running ResourcesApplications.
        /// </summary>
        internal ResourcesApplications GetResources(ISourceManager sourceManager)
        {
            try
            {
                WaitForFullUpdate();
            }
            catch (Exception e)
            {
                _self.Error = e.Message;
            }

            var data = _data;

            var sqlSourceHelper = new SqlSourceHelper(_settings);

            var applications = new ResourcesApplications();
            // Builds a fresh application with a new id on every call, and every evaluator below
            // receives it.
            var currentApplication = CreateApplicationForSqlServer(_self, sourceManager);
            applications.Applications.Add(currentApplication);

            applications = applications.Add(sqlSourceHelper.EvaluateInstance(data, _self, currentApplication));
            applications = applications.Add(sqlSourceHelper.EvaluateSqlServerAgent(data, _self, currentApplication));
            applications = applications.Add(sqlSourceHelper.EvaluateLocks(data, _self, currentApplication));
            applications = applications.Add(sqlSourceHelper.EvaluateSizeCheck(data, _self, currentApplication));
            applications = applications.Add(sqlSourceHelper.EvaluateBackups(data, _self, currentApplication));
            applications = applications.Add(sqlSourceHelper.EvaluateJobs(data, _self, currentApplication));

            applications = applications.Add(sqlSourceHelper.EvaluateStatements(data, _self, 7, currentApplication));

            // SSIS results are evaluated only while SSIS is enabled in the current settings.
            if (_self.SSIS.Enabled)
            {
                var sSISHelper = new SSISHelper(_settings);
                applications = applications.Add(sSISHelper.Evaluate(data, _self, sourceManager));
                applications = applications.Add(sSISHelper.SSISInstance(data, currentApplication));
            }
            return applications;
        }

        /// <summary>
        /// Polls every 50 ms and throws once more than 110 seconds pass without IsUpdated. The
        /// calling thread is blocked while it waits.
        /// </summary>
        private void WaitForFullUpdate()
        {
            var stopwatch = new Stopwatch();
            stopwatch.Start();

            while (!_self.IsUpdated)
            {
                Thread.Sleep(50);

                if (stopwatch.Elapsed.TotalSeconds > 110)
                {
                    throw new Exception("Timeout while waiting for update for the thread for the SQL Server " + _self.Name);
                }
            }
        }

        internal Application CreateApplicationForSqlServer(SqlServerSettings settings, ISourceManager sourceManager)
        {
            var application = new Application
            {
                Name = settings.Name,
                ApplicationId = sourceManager.GetNextApplicationId(),
                Description = settings.Description
            };

            return application;
        }
       
        /// <summary>
        /// Nothing is copied when the comparer reports the settings as equal. Otherwise the fields
        /// are written onto the shared _self object, which the next Run reads, while Error,
        /// RunCount and IsUpdated keep their values. The cast throws InvalidCastException if the
        /// value is not a SqlServerSettings.
        /// </summary>
        public override void Update(KeyValuePair<long, object> tSetting)
        {
            var settings = (SqlServerSettings)tSetting.Value;
            var comparer = new SqlServerSettingsComparer();

            if (!comparer.Equals(_self, settings))
            {
                _self.Enabled = settings.Enabled;
                _self.Name = settings.Name;
                _self.Description = settings.Description;
                _self.ConnectionString = settings.ConnectionString;
                _self.SqlStatements = settings.SqlStatements;
                _self.Backup = settings.Backup;
                _self.Job = settings.Job;
                _self.Lock = settings.Lock;
                _self.SizeCheck = settings.SizeCheck;
                _self.SSIS = settings.SSIS;
            }
        }

        /// <summary>
        /// Static, so one logger serves all instances as well as the static GetJobs.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger("Request SQL Server Worker Item");
    }
}
