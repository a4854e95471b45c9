/*
 * Runs a once-a-minute endpoint sync for log agents that are active and have an active
 * BizTalkLogAgent. Before the first run it makes sure two default message types exist, using
 * retention days read from cached system parameters. Each run fetches the agent list again, asks
 * an IntervalSchedule which agents are due, and syncs those agents in parallel, each in its own DI
 * scope. After the pass it marks the injected LoggingServiceGlobalState as having run. Per-agent
 * failures and whole-run failures are logged and not rethrown.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LazyCache;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Core;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Service.LoggingServiceCore.SettingModels;

namespace Gallerel.Service.LoggingServiceCore.BackgroundServices
{
    public class SyncEndPointsWithBizTalkBackgroundService : AgentBackgroundService<LoggingServiceSettingsModel>
    {
        /// <summary>
        /// Serves as the run interval and as the step the schedule below is built with, so due
        /// checks happen at most once a minute.
        /// </summary>
        public static readonly TimeSpan Tick = TimeSpan.FromSeconds(60);

        private readonly IServiceScopeFactory _serviceScopeFactory;
        private readonly IAppCache _cache;
        private readonly LoggingServiceGlobalState _bizTalkBackgroundServiceState;
        private readonly bool _continueOnMissingParts = true;
        private readonly IntervalSchedule _schedule = new(Tick);
        /// <summary>
        /// Passed to TakeDue together with each agent's SyncEndPointsPollingInterval. With a
        /// 60-second tick, a 300-second value can only be met at one of the once-a-minute runs.
        /// </summary>
        private const int DefaultPollingSeconds = 300;

        public SyncEndPointsWithBizTalkBackgroundService(
            ILogger<SyncEndPointsWithBizTalkBackgroundService> logger,
            IOptionsMonitor<LoggingServiceSettingsModel> optionsMonitor,
            IServiceScopeFactory serviceScopeFactory,
            IAppCache cache,
            LoggingServiceGlobalState bizTalkBackgroundServiceState,
            bool startImmediately = true)
            : base(logger, optionsMonitor, startImmediately)
        {
            _serviceScopeFactory = serviceScopeFactory;
            _cache = cache;
            _bizTalkBackgroundServiceState = bizTalkBackgroundServiceState;
        }

        /// <summary>
        /// There is no try/catch here, so an ArgumentException from
        /// CreateBizTalkDefaultMessageTypes escapes before base.BeforeStart is called.
        /// </summary>
        protected override Task BeforeStart(LoggingServiceSettingsModel settings, CancellationToken stoppingToken)
        {
            using var scope = _serviceScopeFactory.CreateScope();
            var messageTypes = scope.ServiceProvider.GetRequiredService<MessageTypes>();
            var logAgentManager = scope.ServiceProvider.GetRequiredService<LogAgentManager>();
            var systemParameterManager = scope.ServiceProvider.GetRequiredService<SystemParameterManager>();

            var bizTalkLogAgents = logAgentManager.GetAllActive().Where(la => la.BizTalkLogAgent != null && la.BizTalkLogAgent.IsActive).ToList();

            // Default message types are created only when at least one qualifying agent exists at
            // startup. Agents activated later do not trigger creation here.
            if (bizTalkLogAgents.Count > 0)
            {
                CreateBizTalkDefaultMessageTypes(messageTypes, systemParameterManager);
            }

            return base.BeforeStart(settings, stoppingToken);
        }

        protected override Task DoWorkAsync(LoggingServiceSettingsModel settings, CancellationToken stoppingToken)
        {
            try
            {
                using var scope = _serviceScopeFactory.CreateScope();
                var logAgentManager = scope.ServiceProvider.GetRequiredService<LogAgentManager>();

                // The agent list is read again on every run, so agents activated or deactivated
                // since the last tick are picked up without a restart.
                var bizTalkLogAgents = logAgentManager.GetAllActive().Where(la => la.BizTalkLogAgent != null && la.BizTalkLogAgent.IsActive).ToList();

                var dueLogAgents = _schedule.TakeDue(bizTalkLogAgents,
                    la => la.LogAgentValueId,
                    la => la.BizTalkLogAgent.Changed,
                    la => la.BizTalkLogAgent.SyncEndPointsPollingInterval,
                    DefaultPollingSeconds);

                // Parallel.ForEach blocks until every due agent has been handled, so the flag
                // below is set only after the whole pass. Each iteration opens its own scope so
                // that scoped services are not shared between threads.
                Parallel.ForEach(dueLogAgents, (logAgent) =>
                {
                    try
                    {
                        using var scope = _serviceScopeFactory.CreateScope();
                        var endPointManager = scope.ServiceProvider.GetRequiredService<EndPointManager>();

                        endPointManager.SyncEndPointsWithBizTalk(logAgent.BizTalkLogAgent.SyncEndPointsTracking, logAgent.LogAgentId!.Value);
                    }
                    catch (Exception e)
                    {
                        // Catching per agent keeps one failing sync from stopping the others in
                        // the same pass.
                        _logger.LogError(e, "Error in SyncEndPointsWithBizTalkBackgroundService for logagent {logagentName}", logAgent.Name);
                    }
                });

                // Set even when some agents failed or none were due. Only an exception outside the
                // per-agent catch leaves it unset for this run.
                _bizTalkBackgroundServiceState.HasSyncEndPointsWithBizTalkBackgroundServiceRunForTheFirstTime = true;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error in SyncEndPointsWithBizTalkBackgroundService");
            }

            return Task.CompletedTask;
        }
        /// <summary>
        /// The run interval is fixed at the tick. Per-agent polling intervals are applied through
        /// the schedule instead.
        /// </summary>
        protected override TimeSpan GetIntervalFromSettings(LoggingServiceSettingsModel settings)
        {
            return Tick;
        }

        protected override Task SettingsUpdated(LoggingServiceSettingsModel settings, CancellationToken stoppingToken)
        {
            _settingsModel = settings;

            return Task.CompletedTask;
        }

        /// <summary>
        /// Reads three retention-day parameters, each cached for five minutes under its own key. It
        /// throws ArgumentException when any parameter is missing or not an integer, so no message
        /// type is created from a partial set. For example, a Value of "30" parses to 30 and is
        /// used, while "30d" or a null parameter throws before either CreateIfNotExists call.
        /// </summary>
        private void CreateBizTalkDefaultMessageTypes(MessageTypes messageTypes, SystemParameterManager systemParameterManager)
        {
            var daysToKeepMessageEventsDefaultParameter = _cache.GetOrAdd(SystemParameterKeys.DaysToKeepMessageEventsDefault, () =>
            {
                return systemParameterManager.GetByKey(SystemParameterKeys.DaysToKeepMessageEventsDefault);
            }, DateTimeOffset.Now.AddMinutes(5));

            if (daysToKeepMessageEventsDefaultParameter is null || !int.TryParse(daysToKeepMessageEventsDefaultParameter.Value, out int daysToKeepMessageEventsDefaultParameterValue))
            {
                throw new ArgumentException("Gallerel Logging Service: DaysToKeepMessageEventsDefault value is not of a valid integer data type.");
            }

            var daysToKeepMessageDataDefaultParameter = _cache.GetOrAdd(SystemParameterKeys.DaysToKeepMessageDataDefault, () =>
            {
                return systemParameterManager.GetByKey(SystemParameterKeys.DaysToKeepMessageDataDefault);
            }, DateTimeOffset.Now.AddMinutes(5));

            if (daysToKeepMessageDataDefaultParameter is null || !int.TryParse(daysToKeepMessageDataDefaultParameter.Value, out int daysToKeepMessageDataDefaultParameterValue))
            {
                throw new ArgumentException("Gallerel Logging Service: DaysToKeepMessageDataDefault value is not of a valid integer data type.");
            }

            var daysToKeepMessageContextDefaultParameter = _cache.GetOrAdd(SystemParameterKeys.DaysToKeepMessageContextDefault, () =>
            {
                return systemParameterManager.GetByKey(SystemParameterKeys.DaysToKeepMessageContextDefault);
            }, DateTimeOffset.Now.AddMinutes(5));

            if (daysToKeepMessageContextDefaultParameter is null || !int.TryParse(daysToKeepMessageContextDefaultParameter.Value, out int daysToKeepMessageContextDefaultParameterValue))
            {
                throw new ArgumentException("Gallerel Logging Service: daysToKeepMessageContextDefault value is not of a valid integer data type.");
            }

            // One sequential GUID is shared by both calls below, so the two message types handled
            // in one call receive the same value.
            var transinitData = SequentialGuid.NewSequentialGuid();

            // Both types receive the same three retention values, passed in events, data, context
            // order.
            messageTypes.CreateIfNotExists("Unparsed Interchange", daysToKeepMessageEventsDefaultParameterValue, daysToKeepMessageDataDefaultParameterValue, daysToKeepMessageContextDefaultParameterValue, transinitData);
            messageTypes.CreateIfNotExists("Serialized Interchange", daysToKeepMessageEventsDefaultParameterValue, daysToKeepMessageDataDefaultParameterValue, daysToKeepMessageContextDefaultParameterValue, transinitData);
        }
    }
}
