/*
 * Drains unprocessed events from each log database in batches, enriches and stores them, and on a
 * timer counts the stored events. A run resolves its data services from one scope and walks the
 * databases in order. For each database, ProcessEvents repeats three steps (prepare, sequential
 * enrichment, parallel plugin processing) until a batch comes back short or wholly unsaved, and
 * CountEventsInDatabase loops the same way for counting. The per-event helpers share the message
 * type, search field, log point and body size dictionaries held here, and these are flushed to the
 * database after every batch. A maintenance request in the shared global state is checked between
 * databases and between batches, and ends the run early.
 */
using System.Collections.Concurrent;
using System.Diagnostics;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

using Gallerel.Agent.Core;
using Gallerel.Agent.Core.Models.Lifecycle;
using Gallerel.Libraries.AspNetCore.SettingModels;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.Helpers;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.DAL.Log;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Model.Log.MessageProcessing;
using Gallerel.Libraries.Packager;
using Gallerel.Libraries.Utils.Helpers;
using Gallerel.Service.LoggingServiceCore.Helpers;
using Gallerel.Service.LoggingServiceCore.Models;
using Gallerel.Service.LoggingServiceCore.Services;
using Gallerel.Service.LoggingServiceCore.SettingModels;

namespace Gallerel.Service.LoggingServiceCore.BackgroundServices;

/// <summary>
/// Base class for Log Database backend background services.
/// Derived classes provide the Log Databases to process, their type and the interval between event counts.
/// </summary>
public abstract class EventProcessingDatabaseBase : AgentBackgroundService<LoggingServiceSettingsModel>
{
    /// <summary>
    /// Used for each run's scope and handed to every per-event helper.
    /// </summary>
    protected readonly IServiceScopeFactory _serviceScopeFactory;
    private readonly IEnumerable<ProcessingPlugin> _processingPlugins;
    /// <summary>
    /// Resolved once in the constructor and used only to mark events failed when their helper could
    /// not be built.
    /// </summary>
    private readonly EventManager _eventManager;
    /// <summary>
    /// Shared state whose maintenance flag ends a run, either between databases or between batches.
    /// </summary>
    private readonly LoggingServiceGlobalState _globalState;
    /// <summary>
    /// Local start time of the last count pass that reached every database. MinValue makes the
    /// first check after start-up due.
    /// </summary>
    protected DateTime _lastCountEventCheck;
    /// <summary>
    /// Minutes between count passes, taken once from the settings at construction, so settings
    /// later passed to DoWorkAsync do not change it.
    /// </summary>
    private readonly int _countCheckInterval;

    /// <summary>
    /// Maximum number of worker threads used for processing and counting events in parallel.
    /// </summary>
    private readonly int _maxNumberOfThreads = 25;

    /// <summary>
    /// Number of events fetched from the Log Databases each run cycle. Can be set to another size by changing the System Parameter <see cref="SystemParameterKeys.MessageProcessingBatchSize"/>.
    /// </summary>
    public const int DefaultBatchSize = 100;

    /// <summary>
    /// Maximum age of the cached Search Fields, older Search Fields are read again from the Configuration Database.
    /// </summary>
    public static readonly TimeSpan SearchFieldsMaxAge = TimeSpan.FromMinutes(1);

    /// <summary>
    /// How long each step of one batch took. Logged in whole milliseconds at information level when the batch is done.
    /// </summary>
    private sealed class BatchTimings
    {
        public TimeSpan Prepare { get; set; }
        public TimeSpan MessageType { get; set; }
        public TimeSpan RepositoryBinding { get; set; }
        public TimeSpan SearchFieldReads { get; set; }
        /// <summary>
        /// Number of search field cache misses in the batch that caused a database read.
        /// </summary>
        public int NumberOfSearchFieldReads { get; set; }
        public TimeSpan LogLevel { get; set; }
        public TimeSpan Process { get; set; }
        public TimeSpan SaveMetrics { get; set; }
        /// <summary>
        /// Distinct MessageTypeIds over all prepared events in the batch.
        /// </summary>
        public int NumberOfMessageTypes { get; set; }
    }

    /// <summary>
    /// Container class used to store additional information about an event to be processed.
    /// </summary>
    private class EventToProcessContainer
    {
        public EventToProcess EventToProcess { get; set; }
        /// <summary>
        /// Starts as InProcess and is replaced with any recorded failure state before plugin
        /// processing.
        /// </summary>
        public DefaultContextPropertyValues DefaultContextPropertyValues { get; set; }
        /// <summary>
        /// Null when the event has no context or its decompression failed. Repository binding and
        /// the log level step are then skipped.
        /// </summary>
        public IDictionary<string, string> ContextProperties { get; set; }
        /// <summary>
        /// One helper per event, all sharing this class's dictionaries.
        /// </summary>
        public EventProcessingHelper EPH { get; set; }
    }

    // Keep track of search fields for each MessageTypeId.
    // Kept across process cycles and cleared when older than SearchFieldsMaxAge.
    private readonly ConcurrentDictionary<int, IList<SearchField>> _searchFieldsForMessageTypeId = new();
    // Sharing MessageTypes dictionary across EventProcessingHelper instances to save time and avoid race conditions.
    private readonly ConcurrentDictionary<string, int> _messageTypes = new();
    // Sharing ExistingMessageType dictionary across EventProcessingHelper instances to save time and avoid race conditions.
    private readonly ConcurrentDictionary<int, bool> _existingMessageTypeIds = new();
    // Sharing LogPoint counters across EventprocessingHelper instances to save time and avoid race conditions.
    private readonly ConcurrentDictionary<KeyValuePair<int, int>, LogPoint> _logPoints = new();

    // Keep track of messages body sizes for each MessageTypeId.
    private readonly ConcurrentDictionary<int, MessageTypeMaxBodySize> _messageTypeMaxBodySizes = new();

    // When the Search Fields cache was last cleared, the cache is refreshed when older than SearchFieldsMaxAge.
    private DateTimeOffset _searchFieldsReadAt = DateTimeOffset.MinValue;

    /// <summary>
    /// Resolves the event manager and global state from a short-lived scope and keeps them for the
    /// lifetime of the service. The count interval is fixed here from the current settings.
    /// </summary>
    protected EventProcessingDatabaseBase(
        ILogger logger,
        IOptionsMonitor<LoggingServiceSettingsModel> optionsMonitor,
        IServiceScopeFactory serviceScopeFactory,
        IEnumerable<ProcessingPlugin> processingPlugins,
        bool startImmediately = true) :
        base(logger, optionsMonitor, startImmediately)
    {
        _serviceScopeFactory = serviceScopeFactory;
        _processingPlugins = processingPlugins;
        _lastCountEventCheck = DateTime.MinValue;
        _countCheckInterval = GetCountCheckInterval(optionsMonitor.CurrentValue);

        // The scope is disposed when the constructor ends; only the two resolved services are
        // kept.
        using var scope = _serviceScopeFactory.CreateScope();
        _eventManager = scope.ServiceProvider.GetRequiredService<EventManager>();
        _globalState = scope.ServiceProvider.GetRequiredService<LoggingServiceGlobalState>();
    }

    /// <summary>
    /// Databases handled in each run, in the order returned.
    /// </summary>
    abstract protected List<LogDatabase> GetLogDatabases();
    /// <summary>
    /// Label for the kind of database, used in log lines and in the audit name of the run.
    /// </summary>
    abstract protected string LogDatabaseType();
    /// <summary>
    /// Count interval in minutes. It is called from this base constructor before a derived
    /// constructor body runs, so it must not rely on state set there.
    /// </summary>
    abstract protected int GetCountCheckInterval(LoggingServiceSettingsModel settings);

    /// <summary>
    /// Time source for the Search Fields refresh.
    /// </summary>
    protected virtual TimeProvider TimeProvider => TimeProvider.System;

    /// <summary>
    /// Main method to process events that have been logged.
    /// <para>This method performs two main tasks on all log databases:</para>
    /// <para>- Reads events stored in the Log Database. If there are any events they are processed and stored in the Message table in the Gallerel Configuration Database.</para>
    /// <para>- Counts events that have been processed and stored in the Message table in the Gallerel Configuration Database.</para>
    /// </summary>
    /// <param name="stoppingToken">A token to stop the loop. Cancels gracefully.</param>
    /// <returns></returns>
    protected override async Task DoWorkAsync(LoggingServiceSettingsModel settings, CancellationToken stoppingToken)
    {
        // One scope per run, so every scoped service and the connection string snapshot are fresh
        // each run and are disposed when it ends.
        using var scope = _serviceScopeFactory.CreateScope();
        try
        {
            // Clear all sharable dictionaries to avoid duplicate checks across different EventProcessingHelper instances used in the same batch.
            _messageTypes.Clear();
            _existingMessageTypeIds.Clear();
            _logPoints.Clear();
            // The search field cache is not cleared here. It is kept across runs and refreshed by
            // age inside ProcessEvents.
            _messageTypeMaxBodySizes.Clear();

            // Initialize classes needed for processing
            var  logDatabasesContext   = scope.ServiceProvider.GetRequiredService<LogDatabases>();
            var  messageDataContext    = scope.ServiceProvider.GetRequiredService<MessageData>();
            var  logPointManager       = scope.ServiceProvider.GetRequiredService<LogPointManager>();
            var  messageTypesContext   = scope.ServiceProvider.GetRequiredService<MessageTypes>();
            var  logPointMetricHelper  = scope.ServiceProvider.GetRequiredService<LogPointMetricHelper>();
            var  systemParameters      = scope.ServiceProvider.GetRequiredService<SystemParameterManager>();
            var  userService           = scope.ServiceProvider.GetRequiredService<UserService>();
            var  messageManager        = scope.ServiceProvider.GetRequiredService<MessageManager>();
            var  repositoryBindingHelper = scope.ServiceProvider.GetRequiredService<RepositoryBindingHelper>();
            var  sfManager             = scope.ServiceProvider.GetRequiredService<SearchFieldManager>();
            // Read through IOptionsSnapshot, so a changed connection string is picked up on the
            // next run.
            var  gallerelConfigurationDatabaseConnectionsString = scope.ServiceProvider.GetRequiredService<IOptionsSnapshot<ConnectionStringsSettingsModel>>().Value.GallerelConfigDatabaseConnectionString;

            // Find number of events to fetch in each batch per log database.
            var batchSizeParameter = systemParameters.GetByKey(SystemParameterKeys.MessageProcessingBatchSize)?.Value;
            // Examples: '250' gives 250. '0', '-5', 'abc' or a missing parameter give false, a
            // batch size of 100 and a warning.
            if (!TryGetBatchSize(batchSizeParameter, out var batchSize))
            {
                _logger.LogWarning("The system parameter {key} is '{value}', not a whole number of 1 or more. Events are processed in batches of {defaultBatchSize}", SystemParameterKeys.MessageProcessingBatchSize, batchSizeParameter, DefaultBatchSize);
            }

            // One audit helper with one correlation id serves both processing and counting of
            // every database in this run.
            var logAuditHelper = new LogAuditHelper("Logging Service", $"Count Events ({LogDatabaseType()})") { CorrelationId = SequentialGuid.NewSequentialGuid() };

            // The list is read once per run, so changes to it take effect on the next run.
            var logDatabases = GetLogDatabases();
            _logger.LogInformation("Perform processing and count of events in {logDatabaseCount} {LogDatabaseType} database(s)", logDatabases.Count, LogDatabaseType());

            // Decided once for the whole run, so the databases of this run are either all due for
            // counting or none are.
            var doCount = IsCountDue();
            // Taken before any work, so the next interval is measured from the start of the pass,
            // not its end. Example: interval 5, the pass starts at 10:00 and takes 3 minutes, so
            // the next count is due after 10:05.
            var countPassStartedAt = DateTime.Now;
            // Set when any database misses its count in this pass, which keeps the count due for
            // the next run.
            var countYielded = false;

            // Databases are handled one after another; the parallelism is only inside a batch.
            foreach (var logDatabase in logDatabases)
            {
                // Checked before each database. Inside a database the same flag is checked after
                // each batch by FetchNextBatch.
                if (_globalState.YieldToMaintenanceRequested)
                {
                    // Stop here so cleanup or database maintenance can start.
                    // The count stays pending, the remaining databases are handled on the next run.
                    if (doCount)
                    {
                        countYielded = true;
                    }
                    _logger.LogInformation("Ending the run so cleanup or database maintenance can start, the remaining {LogDatabaseType} database(s) are processed on the next run", LogDatabaseType());
                    break;
                }

                _logger.LogInformation("Run processing of events in database: {logDatabaseName}@{logDatabaseServer}", logDatabase.Database, logDatabase.Server);
                // A processing failure in one database is logged and stops neither the other
                // databases nor the count of this one.
                try
                {
                    // First we process all events that have been logged in the Log Database and store them in the Gallerel Configuration Database (Message, Metric, LogPoint).
                    await ProcessEvents(logDatabasesContext, messageDataContext, logPointManager, messageTypesContext, logPointMetricHelper, userService, messageManager, repositoryBindingHelper, sfManager, gallerelConfigurationDatabaseConnectionsString, batchSize, logAuditHelper, logDatabase);
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "Processing of events failed in database {logdatabase}, it is retried on the next run", logDatabase.DatabaseOnServerToString());
                }

                // Counting is skipped when maintenance was requested during processing, and the
                // pass then counts as not complete.
                if (doCount && !_globalState.YieldToMaintenanceRequested)
                {
                    // Now we count the events that have been processed to automatically display them on the Dashboard and in the Activity Monitor.
                    try
                    {
                        // A false result means counting stopped early for maintenance, so the pass
                        // is incomplete.
                        if (!CountEventsInDatabase(logDatabasesContext, messageDataContext, userService, logPointManager, messageTypesContext, logPointMetricHelper, gallerelConfigurationDatabaseConnectionsString, batchSize, logAuditHelper, logDatabase))
                        {
                            countYielded = true;
                        }
                    }
                    catch (Exception e)
                    {
                        _logger.LogError(e, "Counting of events failed in database {logdatabase}, it is retried on the next count", logDatabase.DatabaseOnServerToString());
                    }
                }
                else if (doCount)
                {
                    countYielded = true;
                }
            }

            // A count that threw and was logged above does not set countYielded, so it still lets
            // the interval restart. Only maintenance yields keep the count due.
            if (doCount && !countYielded)
            {
                // All Log Databases have been counted for this count pass, the next count starts the count interval after this pass started.
                _lastCountEventCheck = countPassStartedAt;
            }
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// Whether the event count is due, the first count starts right away after the service has started.
    /// </summary>
    private bool IsCountDue()
    {
        // Example with an interval of 5: the last pass started at 10:00. At 10:04 the cutoff is
        // 9:59 and no count is due. At 10:06 the cutoff is 10:01 and the count runs.
        return _lastCountEventCheck < DateTime.Now.AddMinutes(-_countCheckInterval);
    }

    /// <summary>
    /// This method processes the events that have been logged in the Log Database batch by batch and stores them in the Gallerel Configuration Database (Message, Metric, LogPoint).
    /// </summary>
    /// <param name="logDatabasesContext"></param>
    /// <param name="messageDataContext"></param>
    /// <param name="logPointManager"></param>
    /// <param name="messageTypesContext"></param>
    /// <param name="logPointMetricHelper"></param>
    /// <param name="userService"></param>
    /// <param name="messageManager"></param>
    /// <param name="gallerelConfigurationDatabaseConnectionsString"></param>
    /// <param name="logAuditHelper"></param>
    /// <param name="logDatabase"></param>
    private async Task ProcessEvents(
        LogDatabases logDatabasesContext,
        MessageData messageDataContext,
        LogPointManager logPointManager,
        MessageTypes messageTypesContext,
        LogPointMetricHelper logPointMetricHelper,
        UserService userService,
        MessageManager messageManager,
        RepositoryBindingHelper repositoryBindingHelper,
        SearchFieldManager sfManager,
        string gallerelConfigurationDatabaseConnectionsString,
        int batchSize,
        LogAuditHelper logAuditHelper,
        LogDatabase logDatabase)
    {
        // Set at the end of each loop pass from FetchNextBatch. An unavailable database returns
        // before it is set.
        bool thereAreMoreMessagesToStore;

        do
        {
            // Number of events fetched and not saved in this batch, used to decide whether to fetch the next batch.
            var numberOfItems = 0;
            // Both stay 0 when the database has no events, which ends the loop.
            var numberOfItemsNotSaved = 0;

            // Availability is checked again before every batch. An unavailable database ends
            // processing for this run without throwing.
            if (logDatabasesContext.CheckAvailability(logDatabase))
            {
                // Initialize stopwatch to measure time to process all messages in the batch.
                _logger.LogInformation("Started to select messages to process from database [{logDatabaseServer}].[{logDatabaseDatabase}]", logDatabase.Server, logDatabase.Database);
                var stopWatch = new Stopwatch();
                stopWatch.Start();

                // Get all events that have been logged in the Log Database but not yet processed.
                var messagesToProcess = DeadlockRetryPolicy.Instance.Execute(() => messageDataContext.SelectMessagesToProcess(batchSize, logDatabase));

                // If there are any messages to process.
                if (messagesToProcess.Count > 0)
                {
                    _logger.LogInformation("Started processing {numberOfMessages} messages from database [{logdatabaseserver}].[{logdatabasedatabase}], took {miliseconds} milliseconds to get messages", messagesToProcess.Count, logDatabase.Server, logDatabase.Database, stopWatch.ElapsedMilliseconds);
                    // Restarted so the statistics line reports the batch time without the select
                    // time.
                    stopWatch.Restart();
                    // Phase times are summed over all events and logged in whole milliseconds
                    // after the batch.
                    var batchTimings = new BatchTimings();

                    // Statistics for the batch.
                    var stats = new MessageProcessingStatistic();
                    // These start at opposite extremes so the first processed event sets both.
                    // They stay unchanged when every event is faulty.
                    var firstEvent = DateTimeOffset.MaxValue;
                    var lastEvent = DateTimeOffset.MinValue;
                    var eventTimesLock = new object();

                    // Calculate the number of threads to use for the message processing.
                    // Only one thread is used if the total size of the messages is greater than 512MB to avoid memory pressure.
                    var maxNumberOfThreads = _maxNumberOfThreads;

                    // Events without a size are ignored in the sum. Example: 100 events of 6 MB
                    // each are about 600 MB, over the 512 MB limit, so the batch runs on one
                    // thread.
                    if (messagesToProcess.Where(e => e.Value.TotalSize.HasValue).Sum(e => e.Value.TotalSize) > 512 * 1024 * 1024)
                    {
                        maxNumberOfThreads = 1;
                    }

                    // Refresh the cached Search Fields when they are older than SearchFieldsMaxAge or when the batch holds events that are not synchronized.
                    var now = TimeProvider.GetUtcNow();
                    // Example: the cache was last cleared at 10:00:00. A batch at 10:00:40 keeps
                    // it unless one of its events is NotSynchronized; a batch at 10:01:00 clears
                    // it. Clearing only empties the cache, and entries are read again lazily in
                    // the sequential pass.
                    if (now - _searchFieldsReadAt >= SearchFieldsMaxAge || messagesToProcess.Values.Any(e => e.ProcessingState == ProcessingState.NotSynchronized))
                    {
                        _searchFieldsForMessageTypeId.Clear();
                        _searchFieldsReadAt = now;
                    }

                    // The finally below saves log points and body sizes even when a phase throws.
                    // The exception then leaves ProcessEvents, and the run moves on to counting.
                    try
                    {
                        // Holds only events whose helper was built. Events that failed while being
                        // built are tracked only in messagesWithException.
                        var messagesToProcessWithExtras = new ConcurrentDictionary<Guid, EventToProcessContainer>();
                        // The first recorded state per event wins through TryAdd. The one
                        // exception is a missing message type, which overwrites it with Faulty.
                        var messagesWithException = new ConcurrentDictionary<Guid, ProcessingState>();

                        // Iterate through all messages to process in parallel.
                        // Decompress context properties and find all search fields for each message.
                        var prepareStart = Stopwatch.GetTimestamp();
                        // Builds one helper per event and decompresses its context, in parallel up
                        // to the computed thread limit.
                        Parallel.ForEach(messagesToProcess, new ParallelOptions { MaxDegreeOfParallelism = maxNumberOfThreads }, (item) =>
                        {
                            var messageToProcess = item.Value;

                            EventToProcessContainer container = null;

                            try
                            {
                                container = new EventToProcessContainer
                                {
                                    EventToProcess = messageToProcess,
                                    EPH = new EventProcessingHelper
                                    (
                                    _serviceScopeFactory,
                                        gallerelConfigurationDatabaseConnectionsString,
                                        userService.GetCurrentUser(),
                                        false,
                                        batchSize,
                                        _searchFieldsForMessageTypeId,
                                        _logPoints,
                                        _messageTypes,
                                        _messageTypeMaxBodySizes,
                                        _existingMessageTypeIds
                                    ),
                                    DefaultContextPropertyValues = new DefaultContextPropertyValues()
                                    {
                                        ProcessingState = ProcessingState.InProcess
                                    }
                                };

                                // Stored only once the container is fully built, so a construction
                                // failure leaves the event out of the later passes.
                                messagesToProcessWithExtras[item.Key] = container;
                            }
                            catch (Exception ex)
                            {
                                // Unable to initialize a classes needed for processing of the message.
                                _logger.LogError(ex, "Failed to initialize classes for message processing for event ID '{eventId}'", messageToProcess.EventId);
                                // These events are later marked failed through the event manager,
                                // without a helper.
                                messagesWithException.TryAdd(item.Key, ProcessingState.Faulty);
                                return;
                            }

                            // Events without context keep ContextProperties null and still go on
                            // to the next phases.
                            if (messageToProcess.ContextToProcess != null)
                            {
                                try
                                {
                                    // Decompress context properties
                                    container.ContextProperties = messageManager.ProtectContextValues(
                                        new DTASpyDecompressor().DecompressContext(messageToProcess.ContextToProcess.Context, messageToProcess.ContextToProcess.IsCompressed)
                                    );
                                }
                                catch (Exception ex)
                                {
                                    _logger.LogWarning(ex, "Failed to decompress context properties for event ID '{eventId}'", messageToProcess.EventId);
                                    container.ContextProperties = null;
                                    messageToProcess.ContextToProcess = null; // Nulling to avoid getting sent to the plugins.
                                    // The event stays in the batch and is still processed, with
                                    // this state replacing InProcess.
                                    messagesWithException.TryAdd(item.Key, ProcessingState.UnableToProcessContextProperties);
                                    return;
                                }
                            }
                        });

                        // Prepare time covers helper construction and decompression for all events
                        // together.
                        batchTimings.Prepare = Stopwatch.GetElapsedTime(prepareStart);

                        // Sequential pre-processing pass: MessageType, repository binding, search fields and log level.
                        var cancelledInPhase = new HashSet<Guid>();

                        // Runs on one thread, so the cache check and read of search fields for a
                        // message type happen once, even when many events share that type.
                        foreach (var item in messagesToProcessWithExtras)
                        {
                            // Only construction failures are skipped here; events with unreadable
                            // context still get a message type.
                            if (messagesWithException.TryGetValue(item.Key, out var existingException) && existingException == ProcessingState.Faulty)
                            {
                                continue;
                            }

                            var messageToProcess = item.Value.EventToProcess;
                            var container = item.Value;

                            // Create MessageType if it doesn't exists.
                            var phaseStart = Stopwatch.GetTimestamp();
                            try
                            {
                                // The value is read, given the new MessageTypeId and assigned
                                // back, so the container holds the change.
                                var defaultContextPropertyValues = container.DefaultContextPropertyValues;
                                defaultContextPropertyValues.MessageTypeId = container.EPH.CreateMessageTypeIfNotExists(logAuditHelper, container.ContextProperties, ref messageToProcess);
                                container.DefaultContextPropertyValues = defaultContextPropertyValues;
                            }
                            catch (Exception ex)
                            {
                                _logger.LogWarning(ex, "Failed to create message type if it did not exist for event ID '{eventId}'", messageToProcess.EventId);
                                messagesWithException.TryAdd(item.Key, ProcessingState.UnableToProcessContextProperties);
                            }
                            // Times add up over all events, giving the batch total per phase.
                            batchTimings.MessageType += Stopwatch.GetElapsedTime(phaseStart);

                            // Without a MessageType the message cannot be processed, mark it as faulty.
                            if (EventProcessingHelper.HasNoMessageType(messageToProcess, container.DefaultContextPropertyValues.MessageTypeId))
                            {
                                // Uses the indexer, not TryAdd, so Faulty replaces an earlier
                                // context failure of the same event.
                                messagesWithException[item.Key] = ProcessingState.Faulty;
                                // Remembered so the failure is saved through this event's helper
                                // instead of the event manager.
                                cancelledInPhase.Add(item.Key);
                                continue;
                            }

                            // Process repository binding if applicable
                            phaseStart = Stopwatch.GetTimestamp();
                            try
                            {
                                // Skipped when there is no context, no binding helper, or binding
                                // is not allowed.
                                if (container.ContextProperties != null && repositoryBindingHelper != null && repositoryBindingHelper.AllowRepositoryBinding)
                                {
                                    repositoryBindingHelper.RepositoryBinding(logAuditHelper, container.ContextProperties, ref messageToProcess, container.DefaultContextPropertyValues.MessageTypeId);
                                }
                            }
                            catch (Exception ex)
                            {
                                _logger.LogWarning(ex, "Failed to process repository binding for event ID '{eventId}'", messageToProcess.EventId);
                                messagesWithException.TryAdd(item.Key, ProcessingState.UnableToProcessContextProperties);
                            }
                            batchTimings.RepositoryBinding += Stopwatch.GetElapsedTime(phaseStart);

                            phaseStart = Stopwatch.GetTimestamp();
                            try
                            {
                                // Fetch the search fields are at this moment connected to the MessageTypeId.
                                if (!_searchFieldsForMessageTypeId.ContainsKey(container.DefaultContextPropertyValues.MessageTypeId))
                                {
                                    // Counts cache misses that lead to a database read.
                                    batchTimings.NumberOfSearchFieldReads++;
                                    var sfForMessageType = sfManager.GetForProcessingByMessageType(container.DefaultContextPropertyValues.MessageTypeId, false);

                                    // A failed read adds nothing, so the next event of the same
                                    // type tries the read again.
                                    _searchFieldsForMessageTypeId.TryAdd(container.DefaultContextPropertyValues.MessageTypeId, sfForMessageType);
                                }
                            }
                            catch (Exception ex)
                            {
                                _logger.LogWarning(ex, "Failed to get search fields for event ID '{eventId}'", messageToProcess.EventId);
                                messagesWithException.TryAdd(item.Key, ProcessingState.UnableToProcessContextProperties);
                            }
                            batchTimings.SearchFieldReads += Stopwatch.GetElapsedTime(phaseStart);

                            // Process log level on message, side effect this solves both LogLevel column and preprocessing of LogStatus.
                            phaseStart = Stopwatch.GetTimestamp();
                            try
                            {
                                // Without context this step is skipped.
                                if (container.ContextProperties != null)
                                {
                                    container.EPH.LogLevel(messageToProcess.LogAgentValueId, messageToProcess.LogStatusId, messageToProcess.OriginalMessageTypeName, container.ContextProperties, logAuditHelper);
                                }
                            }
                            catch (Exception ex)
                            {
                                _logger.LogWarning(ex, "Failed to set LogStatusCode of event ID '{eventId}'", messageToProcess.EventId);
                                messagesWithException.TryAdd(item.Key, ProcessingState.UnableToProcessContextProperties);
                            }
                            batchTimings.LogLevel += Stopwatch.GetElapsedTime(phaseStart);
                        }

                        // Includes the events that were marked faulty after the message type step.
                        batchTimings.NumberOfMessageTypes = messagesToProcessWithExtras.Values.Select(c => c.DefaultContextPropertyValues.MessageTypeId).Distinct().Count();

                        // Mark the faulty messages as failed, those without a MessageType are failed by the helper.
                        foreach (var item in messagesWithException)
                        {
                            // Only Faulty events are marked failed here. Events in other failure
                            // states still go through plugin processing.
                            if (item.Value != ProcessingState.Faulty || !messagesToProcess.TryGetValue(item.Key, out var messageToProcess))
                            {
                                continue;
                            }

                            // Events without a message type are failed by their own helper. Events
                            // whose helper could not be built are failed through the shared event
                            // manager.
                            var saved = cancelledInPhase.Contains(item.Key)
                                ? messagesToProcessWithExtras[item.Key].EPH.FailEventWithoutMessageType(messageToProcess, logAuditHelper)
                                : EventProcessingHelper.TryMarkEventAsFailed(_eventManager, _logger, messageToProcess, new DefaultContextPropertyValues() { ProcessingState = ProcessingState.Faulty });
                            // A failed save counts as not saved, which feeds the decision whether
                            // to fetch the next batch.
                            if (!saved)
                            {
                                Interlocked.Increment(ref stats.NumberOfItemsNotSaved);
                            }

                            // NotSynchronized events are left out of the failure count, as they
                            // are from the other processed totals below.
                            if (messageToProcess.ProcessingState != ProcessingState.NotSynchronized)
                            {
                                Interlocked.Increment(ref stats.NumberOfItemsFailed);
                            }
                        }

                        var processStart = Stopwatch.GetTimestamp();

                        // Parallel processing of all messages to process.
                        await Parallel.ForEachAsync(messagesToProcessWithExtras, new ParallelOptions { MaxDegreeOfParallelism = maxNumberOfThreads }, async (item, cancellationToken) =>
                        {
                            var processingState = ProcessingState.New;

                            // Skip messages marked as faulty, they have already been handled.
                            if (messagesWithException.TryGetValue(item.Key, out processingState) && processingState == ProcessingState.Faulty)
                            {
                                // Faulty events were already marked failed above, so they are
                                // neither processed nor counted in the first and last event times.
                                return;
                            }

                            var messageToProcess = item.Value.EventToProcess;

                            // Get first and last event time for statistics.
                            lock (eventTimesLock)
                            {
                                if (messageToProcess.LogDateTime > lastEvent)
                                {
                                    lastEvent = messageToProcess.LogDateTime;
                                }
                                if (messageToProcess.LogDateTime < firstEvent)
                                {
                                    firstEvent = messageToProcess.LogDateTime;
                                }
                            }

                            // A recorded state such as UnableToProcessContextProperties replaces
                            // InProcess, so the event is processed with that state.
                            if (processingState != ProcessingState.New)
                            {
                                // Adjust the processing state to reflect any failure to process the message.
                                item.Value.DefaultContextPropertyValues = item.Value.DefaultContextPropertyValues with
                                {
                                    ProcessingState = processingState
                                };
                            }

                            // Just increase the number of items that will be sent to plugins for processing. Number of items received probably different then number of items stored on database.
                            if (messageToProcess.ProcessingState != ProcessingState.NotSynchronized)
                            {
                                // Counters are updated with Interlocked because events run in
                                // parallel.
                                Interlocked.Increment(ref stats.NumberOfItems);
                            }

                            // ContextProperties is null for events without readable context.
                            var messageStatistics = await item.Value.EPH.ProcessMessage(messageToProcess, _processingPlugins, item.Value.ContextProperties, item.Value.DefaultContextPropertyValues);

                            if (messageToProcess.ProcessingState != ProcessingState.NotSynchronized)
                            {
                                Interlocked.Add(ref stats.TotalSize, messageStatistics.TotalSize);
                                Interlocked.Add(ref stats.NumberOfItemsFailed, messageStatistics.NumberOfItemsFailed);
                                Interlocked.Add(ref stats.TotalNumberOfSearchFieldValues, messageStatistics.TotalNumberOfSearchFieldValues);
                            }

                            // Unlike the totals above, the not-saved count includes
                            // NotSynchronized events, since it steers whether another batch is
                            // fetched.
                            Interlocked.Add(ref stats.NumberOfItemsNotSaved, messageStatistics.NumberOfItemsNotSaved);
                        });

                        batchTimings.Process = Stopwatch.GetElapsedTime(processStart);
                    }
                    finally
                    {
                        // Runs even when a processing phase threw, so counters gathered before the
                        // failure are written.
                        var saveMetricsStart = Stopwatch.GetTimestamp();
                        try
                        {
                            // Log points whose End Point or Message Type was deleted while pending
                            // are returned here and logged as a warning.
                            LogSkippedLogPoints(
                                SaveAndResetLogPoints(
                                    _logPoints,
                                    logPointManager.Merge,
                                    (mergedLogPoints, all) => logPointMetricHelper.Complete(mergedLogPoints, all)
                                ),
                            logDatabase);
                        }
                        catch (Exception ex)
                        {
                            // If saving throws before the final clear, the pending entries stay in
                            // the dictionary and go out with the next batch of this run.
                            // DoWorkAsync clears them when the next run starts.
                            _logger.LogError(ex, "Failed to save metrics to database: '{logdatabase}'", logDatabase.DatabaseOnServerToString());
                        }

                        try
                        {
                            messageTypesContext.MergeMaxBodySize(_messageTypeMaxBodySizes.Select(kv => kv.Value).ToList());
                            // Cleared only after a successful merge, so sizes that failed to save
                            // are tried again with the next batch.
                            _messageTypeMaxBodySizes.Clear();
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError(ex, "Failed to save the max body sizes per Message Type to database: '{logdatabase}'", logDatabase.DatabaseOnServerToString());
                        }
                        batchTimings.SaveMetrics = Stopwatch.GetElapsedTime(saveMetricsStart);
                    }

                    stopWatch.Stop();
                    _logger.LogInformation("Statistics: Processing time: {miliseconds} milliseconds using [{logDatabaseServer}].[{logDatabaseDatabase}], #Number of messages: {numberOfMessages}, #Failed to process: {numberOfItemsFailed}, #Not saved: {numberOfItemsNotSaved}, #Search Field Values Inserted: {totalNumberOfSearchFieldValues}, Total Size in bytes: {totalSize}, First Event time: {firstEvent}, Last Event time: {lastEvent}, Time difference: {timeDifference}, #Message Types: {numberOfMessageTypes}, Prepare: {preparemiliseconds} ms, Message Types: {messageTypemiliseconds} ms, Repository Binding: {repositoryBindingmiliseconds} ms, Search Field reads: {numberOfSearchFieldReads} in {numberOfSearchFieldReadsmiliseconds} ms, Log Level: {logLevelmiliseconds} ms, Process: {processmiliseconds} ms, Save metrics: {saveMetricsmiliseconds} ms",
                        stopWatch.ElapsedMilliseconds,
                        logDatabase.Server,
                        logDatabase.Database,
                        stats.NumberOfItems,
                        stats.NumberOfItemsFailed,
                        stats.NumberOfItemsNotSaved,
                        stats.TotalNumberOfSearchFieldValues,
                        stats.TotalSize,
                        firstEvent,
                        lastEvent,
                        TimeSpans.ToReadableString(TimeSpans.Floor(lastEvent.Subtract(firstEvent), 1), 1, TimeSpans.DisplayFormat.LongName),
                        batchTimings.NumberOfMessageTypes,
                        (long)batchTimings.Prepare.TotalMilliseconds,
                        (long)batchTimings.MessageType.TotalMilliseconds,
                        (long)batchTimings.RepositoryBinding.TotalMilliseconds,
                        batchTimings.NumberOfSearchFieldReads,
                        (long)batchTimings.SearchFieldReads.TotalMilliseconds,
                        (long)batchTimings.LogLevel.TotalMilliseconds,
                        (long)batchTimings.Process.TotalMilliseconds,
                        (long)batchTimings.SaveMetrics.TotalMilliseconds);

                    // The fetched count, not the processed count, drives the next-batch decision.
                    // Example: 100 fetched with 5 faulty still leads to another fetch when any
                    // event was saved.
                    numberOfItems = messagesToProcess.Count;
                    numberOfItemsNotSaved = stats.NumberOfItemsNotSaved;
                }
                else
                {
                    // numberOfItems stays 0, so the loop ends below.
                    _logger.LogInformation("Found no messages to process in the database: '{logdatabase}'", logDatabase.DatabaseOnServerToString());
                }
            }
            else
            {
                _logger.LogError("Log database is not available and events cannot be processed {logdatabase}", logDatabase.DatabaseOnServerToString());
                // Leaves without calling FetchNextBatch, so no further batch is tried for this
                // database in this run.
                return;
            }

            // Stops after a short batch, a wholly unsaved batch or a maintenance request. A
            // database that stopped for maintenance resumes on the next run.
            thereAreMoreMessagesToStore = FetchNextBatch(batchSize, numberOfItems, numberOfItemsNotSaved, logDatabase, out _);
        } while (thereAreMoreMessagesToStore);
    }

    /// <summary>
    /// Counts events that have been processed and stored in the Message table in the Gallerel Configuration Database.
    /// </summary>
    /// <param name="_messageDataContext"></param>
    /// <param name="userService"></param>
    /// <param name="logPointManager"></param>
    /// <param name="messageTypesContext"></param>
    /// <param name="logPointMetricHelper"></param>
    /// <param name="gallerelConfigurationDatabaseConnectionsString"></param>
    /// <param name="logAuditHelper"></param>
    /// <param name="logDatabase"></param>
    internal bool CountEventsInDatabase(LogDatabases _logDatabasesContext, MessageData _messageDataContext, UserService userService, LogPointManager logPointManager, MessageTypes messageTypesContext, LogPointMetricHelper logPointMetricHelper, string gallerelConfigurationDatabaseConnectionsString, int batchSize, LogAuditHelper logAuditHelper, LogDatabase logDatabase)
    {
        int numberOfItems;
        int numberOfItemsNotSaved;
        // Only FetchNextBatch sets this to true. An unavailable database leaves it false, so that
        // database counts as done for the pass.
        bool yielded = false;

        do
        {
            // Checked before every counting batch.
            if (_logDatabasesContext.CheckAvailability(logDatabase))
            {
                // Select and deleted already counted events and count new events in batch mode.
                var processCount = ProcessCountEvents(_messageDataContext, userService, logPointManager, messageTypesContext, logPointMetricHelper, gallerelConfigurationDatabaseConnectionsString, batchSize, logAuditHelper, logDatabase);
                numberOfItems = processCount.numberOfItems;
                numberOfItemsNotSaved = processCount.numberOfItemsNotSaved;

                _logger.LogInformation("Completed run processing of events to be counted - {isMoreWork}", numberOfItems > 0 ? " Found events to count" : "No more events to count");
            }
            else
            {
                _logger.LogError("Log database is not available and events cannot be counted {logdatabase}", logDatabase.DatabaseOnServerToString());
                break;
            }
        } while (FetchNextBatch(batchSize, numberOfItems, numberOfItemsNotSaved, logDatabase, out yielded));

        // Run Garbage collection 2 times to avoid memory pressure after processing all messages.
        GC.Collect();
        GC.Collect();
        // True when the count finished or the database was unavailable; false when it ended early
        // for maintenance.
        return !yielded;
    }

    /// <summary>
    /// Counts one batch: it selects up to batchSize events due for counting, counts each through
    /// its own helper in parallel, then writes log points and body sizes. It returns how many
    /// events were fetched and how many could not be saved; (0, 0) means nothing was left and ends
    /// the counting loop.
    /// </summary>
    internal (int numberOfItems, int numberOfItemsNotSaved) ProcessCountEvents(MessageData _messageDataContext, UserService userService, LogPointManager logPointManager, MessageTypes messageTypesContext, LogPointMetricHelper _logPointMetricHelper, string gallerelConfigurationDatabaseConnectionsString, int batchSize, LogAuditHelper logAuditHelper, LogDatabase logDatabase)
    {
        _logger.LogInformation("Started to select events to be counted from database [{logDatabaseServer}].[{logDatabaseDatabase}]", logDatabase.Server, logDatabase.Database);
        var stopWatch = new Stopwatch();
        stopWatch.Start();

        // Get all events that have been logged in the Log Database already counted and are to be counted now.
        var messagesToCount = DeadlockRetryPolicy.Instance.Execute(() => _messageDataContext.SelectEventsToBeCounted(batchSize, logDatabase));

        // If there any events handled in this batch
        if (messagesToCount.Count > 0)
        {
            _logger.LogInformation($"Started counting {messagesToCount.Count} events from database [{logDatabase.Server}].[{logDatabase.Database}], took {stopWatch.ElapsedMilliseconds} milliseconds to get events");
            stopWatch.Restart();

            var stats = new MessageProcessingStatistic();
            var firstEvent = DateTimeOffset.MaxValue;
            var lastEvent = DateTimeOffset.MinValue;
            var eventTimesLock = new object();

            try
            {
                // Iterate through all messages to process in parallel.
                Parallel.ForEach(messagesToCount, new ParallelOptions { MaxDegreeOfParallelism = _maxNumberOfThreads }, (eventToBeCounted) =>
                {
                    // Get first and last event time for statistics.
                    lock (eventTimesLock)
                    {
                        if (eventToBeCounted.Value.LogDateTime > lastEvent)
                        {
                            lastEvent = eventToBeCounted.Value.LogDateTime;
                        }
                        if (eventToBeCounted.Value.LogDateTime < firstEvent)
                        {
                            firstEvent = eventToBeCounted.Value.LogDateTime;
                        }
                    }

                    // A helper per event, given the same shared dictionaries as in event
                    // processing.
                    var EPH = new EventProcessingHelper
                    (
                    _serviceScopeFactory,
                        gallerelConfigurationDatabaseConnectionsString,
                        userService.GetCurrentUser(),
                        false,
                        batchSize,
                        _searchFieldsForMessageTypeId,
                        _logPoints,
                        _messageTypes,
                        _messageTypeMaxBodySizes,
                        _existingMessageTypeIds
                    );

                    // Unlike processing, no 512 MB limit applies here; counting always uses the
                    // full thread limit.
                    Interlocked.Increment(ref stats.NumberOfItems);

                    // A false result counts as not saved. A full batch in which every event
                    // returns false stops the loop.
                    if (!EPH.CountEvent(eventToBeCounted.Value, logAuditHelper))
                    {
                        Interlocked.Increment(ref stats.NumberOfItemsNotSaved);
                    }
                });
            }
            finally
            {
                try
                {
                    // The same save as after processing, done once per batch so pending counters
                    // do not pile up across batches.
                    LogSkippedLogPoints(
                        SaveAndResetLogPoints(
                            _logPoints,
                            logPointManager.Merge,
                            (mergedLogPoints, all) => _logPointMetricHelper.Complete(mergedLogPoints, all)
                    ),
                        logDatabase);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Failed to save metrics to database");
                }

                try
                {
                    messageTypesContext.MergeMaxBodySize(_messageTypeMaxBodySizes.Select(kv => kv.Value).ToList());
                    _messageTypeMaxBodySizes.Clear();
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Failed to save the max body sizes per Message Type to database");
                }
            }

            stopWatch.Stop();
            _logger.LogInformation($"Counting the events took {stopWatch.ElapsedMilliseconds} milliseconds [{logDatabase.Server}].[{logDatabase.Database}]. Number of messages {stats.NumberOfItems}, not saved {stats.NumberOfItemsNotSaved}, Event time: {firstEvent} between {lastEvent}");

            // Returns the fetched count, so a full batch leads to another select.
            return (numberOfItems: messagesToCount.Count, numberOfItemsNotSaved: stats.NumberOfItemsNotSaved);
        }
        else
        {
            // Stop processing if there are no events to process.
            return (0, 0);
        }
    }

    /// <summary>
    /// The batch size from the System Parameter value, default <see cref="DefaultBatchSize"/> when it is missing, not a number or below 1 so one run always reads and counts events.
    /// </summary>
    public static bool TryGetBatchSize(string value, out int batchSize)
    {
        // int.TryParse also rejects null, empty and non-numeric text.
        if (int.TryParse(value, out batchSize) && batchSize >= 1)
        {
            return true;
        }

        // Overwrites whatever TryParse left, which is 0 or the rejected number such as -5.
        batchSize = DefaultBatchSize;
        return false;
    }

    /// <summary>
    /// Whether to fetch the next batch after a batch is handled, unless cleanup or database maintenance has requested the run to end.
    /// </summary>
    private bool FetchNextBatch(int batchSize, int fetched, int notSaved, LogDatabase logDatabase, out bool yielded)
    {
        yielded = false;
        // Example with a batch size of 100: 100 fetched and 3 not saved gives true; 100 fetched
        // and 100 not saved gives false; 40 fetched gives false because the source is drained.
        var thereAreMoreMessagesToStore = ShouldFetchNextBatch(batchSize, fetched, notSaved);

        // The case where a full batch is refused only because nothing in it was saved; fetching
        // again would select the same events.
        if (!thereAreMoreMessagesToStore && fetched > 0 && fetched == batchSize)
        {
            _logger.LogError("None of the {numberOfEvents} events in the last batch from {logdatabase} could be saved, so the next batch would be the same events. The database is retried on the next run", fetched, logDatabase.DatabaseOnServerToString());
        }

        // The flag is checked only when another batch would be fetched, so a database that has
        // finished never reports a yield.
        if (thereAreMoreMessagesToStore && _globalState.YieldToMaintenanceRequested)
        {
            yielded = true;
            _logger.LogInformation("Ending the run after this batch so cleanup or database maintenance can start, {logdatabase} continues on the next run", logDatabase.DatabaseOnServerToString());
            return false;
        }

        return thereAreMoreMessagesToStore;
    }

    /// <summary>
    /// Whether to fetch another batch of events, a full batch in which at least one event was saved.
    /// </summary>
    public static bool ShouldFetchNextBatch(int batchSize, int fetched, int notSaved)
    {
        // With a batch size of at least 1, an empty batch always returns false.
        return fetched == batchSize && notSaved < fetched;
    }

    /// <summary>
    /// Takes all pending <see cref="LogPoint"/> counters, merges them into the database and completes the metrics.
    /// </summary>
    /// <param name="logPoints">Shared map of pending Log Point counters from the event processing.</param>
    /// <param name="mergeLogPoints">Merges the sent Log Points into the database and returns the merged Log Points.</param>
    /// <param name="completeMetrics">Receives the merged Log Points and the pending Log Points. It is called once with all merged Log Points.</param>
    /// <returns>
    /// Pending Log Points that were not saved to the database, because their End Point or Message Type was permanently deleted while they were pending.
    /// Keys are the EndPointId and MessageTypeId that the Log Point was counted for.
    /// </returns>
    public static List<KeyValuePair<int, int>> SaveAndResetLogPoints(
            ConcurrentDictionary<KeyValuePair<int, int>, LogPoint> logPoints,
            Func<List<LogPoint>, List<LogPoint>> mergeLogPoints,
            Action<List<LogPoint>, ConcurrentDictionary<KeyValuePair<int, int>, LogPoint>> completeMetrics)
    {
        // Snapshot of the pending counters. Both callers run this after their parallel loop has
        // ended, so no event adds entries while it is saved.
        var sent = logPoints.Values.ToList();

        // Retried on deadlock. The merged list it returns is what later identifies skipped points.
        var mergedLogPoints = DeadlockRetryPolicy.Instance.Execute(() => mergeLogPoints(sent));

        // Reset the counters of the pending Log Points.
        foreach (var logPoint in logPoints.Values)
        {
            // Zeroed before completion runs, so completeMetrics receives the dictionary with its
            // counts already reset.
            logPoint.Count = 0;
        }

        // Find the Log Points that were not merged, then complete the metrics.
        var skippedLogPoints = SkippedByMerge(logPoints.Keys, mergedLogPoints, sent.Count);
        // Called once with the whole merged list and the pending dictionary, and also retried on
        // deadlock.
        DeadlockRetryPolicy.Instance.Execute(() => completeMetrics(mergedLogPoints, logPoints));

        // Remove all pending Log Points.
        logPoints.Clear();

        return skippedLogPoints;
    }

    /// <summary>
    /// Which of the sent counting keys are not part of the merged Log Points. Log Points are not saved to the database for End Points and Message Types that have been permanently deleted.
    /// </summary>
    private static List<KeyValuePair<int, int>> SkippedByMerge(IEnumerable<KeyValuePair<int, int>> sentKeys, List<LogPoint> merged, int sentCount)
    {
        // When as many points were merged as were sent, none were skipped and no key set is built.
        if (merged.Count >= sentCount)
        {
            return [];
        }

        // Merged points without an EndPointId are left out, and a missing MessageType maps to 0.
        // Example: sent (3,7), (3,9) and (4,7), merged (3,7) and (4,7), so (3,9) is returned.
        var mergedKeys = merged
            .Where(lp => lp.EndPoint?.EndPointId != null)
            .Select(lp => new KeyValuePair<int, int>(lp.EndPoint.EndPointId.Value, lp.MessageType?.MessageTypeId ?? 0))
            .ToHashSet();

        return sentKeys.Where(key => !mergedKeys.Contains(key)).ToList();
    }

    /// <summary>
    /// Logs at warning level when pending Log Points were not saved to the database, the EndPoint or Message Type of the Log Point was permanently deleted while the Log Point was pending.
    /// </summary>
    private void LogSkippedLogPoints(List<KeyValuePair<int, int>> skipped, LogDatabase logDatabase)
    {
        if (skipped.Count == 0)
        {
            return;
        }

        // Each key is shown as EndPointId/MessageTypeId, for example 3/9, joined by commas.
        _logger.LogWarning(
            "{SkippedLogPointCount} Log Point(s) counted in '{logdatabase}' were not saved because their End Point or Message Type was permanently deleted in the meantime (EndPointId/MessageTypeId): {SkippedLogPoints}",
            skipped.Count,
            logDatabase.DatabaseOnServerToString(),
            string.Join(", ", skipped.Select(k => $"{k.Key}/{k.Value}")));
    }
}
