using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using LazyCache;

using Gallerel.Agent.Core;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Service.LoggingServiceCore.SettingModels;

namespace Gallerel.Service.LoggingServiceCore.BackgroundServices;

/// <summary>
/// This background service is used to sync endpoints with BizTalk.
/// </summary>
/// <remarks>
/// <para>
/// The <see cref="SyncEndPointsWithBizTalkBackgroundService"></see> class is a background service that syncs endpoints with BizTalk. It uses the <see cref="EndPointManager"></see> to perform the sync operation.
/// </para>
/// <para>
/// All Gallerel services has application settings used to set polling intervals, has a "Settings" area in the application (please see "/Settings") and some settings has to be loaded on the fly when the corresponding service has started.
/// </para>
/// </remarks>
public class SyncEndPointsWithBizTalkBackgroundService : AgentBackgroundService<LoggingServiceSettingsModel>
{
    private readonly IServiceScopeFactory _serviceScopeFactory;
    private readonly IAppCache _cache;
    private readonly LoggingServiceGlobalState _bizTalkBackgroundServiceState;
    private readonly bool _continueOnMissingParts = true;


    /// <summary>
    /// Initializes a new instance of the <see cref="SyncEndPointsWithBizTalkBackgroundService"/> class.
    /// </summary>
    /// <param name="logger">The logger to use.</param>
    /// <param name="serviceScopeFactory">The service provider that holds all services.</param>
    /// <param name="cache">The global cache.</param>
    public SyncEndPointsWithBizTalkBackgroundService(ILogger<SyncEndPointsWithBizTalkBackgroundService> logger, IOptionsMonitor<LoggingServiceSettingsModel> optionsMonitor, IServiceScopeFactory serviceScopeFactory, IAppCache cache, LoggingServiceGlobalState bizTalkBackgroundServiceState, bool startImmediately = true) : base(logger, optionsMonitor, startImmediately)
    {
        _serviceScopeFactory = serviceScopeFactory;
        _cache = cache;
        _bizTalkBackgroundServiceState = bizTalkBackgroundServiceState;
    }

    /// <summary>
    /// Do this BEFORE the background service starts. This is the place to do any initialization that must be done before the background service starts.
    /// </summary>
    /// <param name="settings">Current settings model.</param>
    /// <param name="stoppingToken">Cancellation token.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    protected override Task BeforeStart(LoggingServiceSettingsModel settings, CancellationToken stoppingToken)
    {
        // Hosted services live as singletons, so scoped managers have to be resolved from a scope
        // created here. The scope is disposed before base.BeforeStart runs.
        using (IServiceScope serviceScope = _serviceScopeFactory.CreateScope())
        {
            MessageTypes messageTypes = serviceScope.ServiceProvider.GetRequiredService<MessageTypes>();
            LogAgentManager logAgentManager = serviceScope.ServiceProvider.GetRequiredService<LogAgentManager>();
            SystemParameterManager systemParameterManager = serviceScope.ServiceProvider.GetRequiredService<SystemParameterManager>();

            // Only agents that are active themselves and have a non-null, active BizTalkLogAgent
            // are counted. With none of them, the default message types are not created at this
            // point.
            List<LogAgent> hasAnyActiveBizTalkLogAgents = logAgentManager.GetAllActive().Where(la => la.BizTalkLogAgent != null && la.BizTalkLogAgent.IsActive).ToList();

            if (hasAnyActiveBizTalkLogAgents.Count > 0)
            {
                CreateBizTalkDefaultMessageTypes(messageTypes, systemParameterManager);
            }
        }

        return base.BeforeStart(settings, stoppingToken);
    }

    /// <summary>
    /// Performs the work done by the background service. This method is called periodically by the background service and should perform the actual work of the background service.
    /// </summary>
    /// <param name="settings">Current settings model.</param>
    /// <param name="stoppingToken">Cancellation token.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    protected override Task DoWorkAsync(LoggingServiceSettingsModel settings, CancellationToken stoppingToken)
    {
        try
        {
            using (IServiceScope serviceScope = _serviceScopeFactory.CreateScope())
            {
                LogAgentManager logAgentManager = serviceScope.ServiceProvider.GetRequiredService<LogAgentManager>();
                // This uses the same filter as BeforeStart. It is re-queried every cycle, so
                // agents activated or deactivated since the last run are picked up.
                List<LogAgent> logAgentsWithBizTalkSyncEnabled = logAgentManager.GetAllActive().Where(la => la.BizTalkLogAgent != null && la.BizTalkLogAgent.IsActive).ToList();

                // Run in parallel, each LogAgent will have a separate scope and will not interfere with each other.
                Parallel.ForEach(logAgentsWithBizTalkSyncEnabled, (LogAgent logAgent) =>
                {
                    // Each agent has its own catch. Without it, one failing agent would make
                    // Parallel.ForEach stop starting new iterations and throw an
                    // AggregateException, so the remaining agents would not sync in this cycle.
                    try
                    {
                        // Create a new scope for each LogAgent to avoid any issues with concurrent access.
                        // This is important because the EndPointManager is typically a scoped service, and we don't want to share the same instance across multiple threads.
                        // We hope this won't create too many database connections, but it should be fine since we are using a separate scope for each LogAgent and the connections
                        // should be closed when the scope is disposed.
                        using (IServiceScope serviceScope = _serviceScopeFactory.CreateScope())
                        {
                            EndPointManager endPointManager = serviceScope.ServiceProvider.GetRequiredService<EndPointManager>();
                            // The filter above guarantees BizTalkLogAgent is non-null here.
                            // LogAgentId.Value is dereferenced with the null-forgiving operator.
                            endPointManager.SyncEndPointsWithBizTalk(logAgent.BizTalkLogAgent.SyncEndPointsTracking, logAgent.LogAgentId.Value!);
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Error in SyncEndPointsWithBizTalkBackgroundService for logagent {logagentName}", logAgent.Name);
                    }
                });
            }

            // This is set once Parallel.ForEach has returned, so every agent has finished. It is
            // set even if some agents failed, because their exceptions were caught above. It is
            // not set if scope creation or the agent query throws.
            _bizTalkBackgroundServiceState.HasSyncEndPointsWithBizTalkBackgroundServiceRunForTheFirstTime = true;
        }
        catch (Exception ex)
        {
            // Failures outside the per-agent loop are logged, and the method still returns a
            // completed task.
            _logger.LogError(ex, "Error in SyncEndPointsWithBizTalkBackgroundService");
        }

        // The work is synchronous. Parallel.ForEach blocks the calling thread until every agent
        // has finished.
        return Task.CompletedTask;
    }

    /// <summary>
    /// Gets the interval from the settings. This method is called by the background service to determine the interval between calls to the DoWorkAsync method.
    /// </summary>
    /// <param name="settings">The settings.</param>
    /// <returns>The interval.</returns>
    protected override TimeSpan GetIntervalFromSettings(LoggingServiceSettingsModel settings)
    {
        // 5 minutes
        return TimeSpan.FromMinutes(5);
    }

    /// <summary>
    /// Sets the settings. Settings might change between updates.
    /// </summary>
    /// <param name="settings">The settings.</param>
    /// <param name="stoppingToken">Cancellation token.</param>
    /// <returns>.NET Task.</returns>
    protected override Task SettingsUpdated(LoggingServiceSettingsModel settings, CancellationToken stoppingToken)
    {
        _settingsModel = settings;
        return Task.CompletedTask;
    }

    /// <summary>
    /// All three parameters must parse as int before either message type is created. Any failure
    /// throws out of BeforeStart, and nothing is created. Each value is read through the shared
    /// cache with a five-minute absolute expiry, so a parameter changed in the database may be seen
    /// up to five minutes late. The same applies to other readers of the same keys.
    /// </summary>
    private void CreateBizTalkDefaultMessageTypes(MessageTypes messageTypes, SystemParameterManager systemParameterManager)
    {
        // Create BizTalk MessageTypes if they don't already exist:
        // Unparsed Interchange
        // Serialized Interchange

        //Days to keep message events default
        SystemParameter daysToKeepMessageEventsDefaultConfig = _cache.GetOrAdd(SystemParameterKeys.DaysToKeepMessageEventsDefault, () => systemParameterManager.GetByKey(SystemParameterKeys.DaysToKeepMessageEventsDefault), DateTimeOffset.Now.AddMinutes(5));

        // The null-conditional keeps a missing parameter from throwing NullReferenceException.
        // int.TryParse returns false for null, so a missing parameter and a missing Value both
        // fail the check. "30" gives 30. "30.5" and "" fail. "-1" parses and is accepted.
        var validStringToInt = int.TryParse(daysToKeepMessageEventsDefaultConfig?.Value, out int daysToKeepMessageEventsDefaultInt);

        if (daysToKeepMessageEventsDefaultConfig == null || !validStringToInt)
        {
            throw new ArgumentException("Gallerel Logging Service: DaysToKeepMessageEventsDefault value is not of a valid integer data type.");
        }


        //Days to keep message data default
        SystemParameter daysToKeepMessageDataDefaultConfig = _cache.GetOrAdd(SystemParameterKeys.DaysToKeepMessageDataDefault, () => systemParameterManager.GetByKey(SystemParameterKeys.DaysToKeepMessageDataDefault), DateTimeOffset.Now.AddMinutes(5));

        validStringToInt = int.TryParse(daysToKeepMessageDataDefaultConfig?.Value, out int daysToKeepMessageDataDefaultInt);

        if (daysToKeepMessageDataDefaultConfig == null || !validStringToInt)
        {
            throw new ArgumentException("Gallerel Logging Service: DaysToKeepMessageDataDefault value is not of a valid integer data type.");
        }


        //Days to keep message context default
        SystemParameter daysToKeepMessageContextDefaultConfig = _cache.GetOrAdd(SystemParameterKeys.DaysToKeepMessageContextDefault, () => systemParameterManager.GetByKey(SystemParameterKeys.DaysToKeepMessageContextDefault), DateTimeOffset.Now.AddMinutes(5));

        validStringToInt = int.TryParse(daysToKeepMessageContextDefaultConfig?.Value, out int daysToKeepMessageContextDefaultInt);

        if (daysToKeepMessageContextDefaultConfig == null || !validStringToInt)
        {
            throw new ArgumentException("Gallerel Logging Service: daysToKeepMessageContextDefault value is not of a valid integer data type.");
        }


        Libraries.Common.Generic.SequentialGuid sequntialGuid = Libraries.Common.Generic.SequentialGuid.NewSequentialGuid();  // With sequential GUIDs we get better performance when inserting into the database.

        // CreateIfNotExists means repeated startups do not add duplicates. Both types get the same
        // three retention values.
        messageTypes.CreateIfNotExists("Unparsed Interchange", daysToKeepMessageEventsDefaultInt, daysToKeepMessageDataDefaultInt, daysToKeepMessageContextDefaultInt, sequntialGuid);
        messageTypes.CreateIfNotExists("Serialized Interchange", daysToKeepMessageEventsDefaultInt, daysToKeepMessageDataDefaultInt, daysToKeepMessageContextDefaultInt, sequntialGuid);
    }
}
