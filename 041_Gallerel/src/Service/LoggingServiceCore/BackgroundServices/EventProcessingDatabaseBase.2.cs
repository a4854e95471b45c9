/*
 * Runs one pass of event processing, and from time to time event counting, over the log databases
 * a subclass returns, for a background service. DoWorkAsync clears the per-run caches and reads
 * the batch size. For each database it calls ProcessEvents and, when the count interval has
 * passed, CountEventsInDatabase; both loop batch by batch and ask FetchNextBatch whether to go on.
 * A processing batch is prepared in parallel, then given message types, repository binding, search
 * fields and log level one event at a time, then processed in parallel by per-event
 * EventProcessingHelper instances that all receive this class's concurrent dictionaries. After
 * each batch the log point counts and max body sizes are written back, and a maintenance request
 * in the global state stops the run between databases or between batches.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Core;
using Gallerel.Libraries.AspNetCore.SettingModels;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.Helpers;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.DAL.Log;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Model.Log.MessageProcessing;
using Gallerel.Libraries.Packager;
using Gallerel.Libraries.Utils.Helpers;
using Microsoft.Extensions.DependencyInjection;
using Gallerel.Service.LoggingServiceCore.Helpers;
using Gallerel.Service.LoggingServiceCore.Models;
using Gallerel.Service.LoggingServiceCore.Services;
using Gallerel.Service.LoggingServiceCore.SettingModels;

namespace Gallerel.Service.LoggingServiceCore.BackgroundServices
{
    /// <summary>
    /// Subclasses supply the list of log databases, the label used in logs and audit names, and the
    /// count interval in minutes; the whole run logic lives in this class.
    /// </summary>
    public abstract class EventProcessingDatabaseBase : AgentBackgroundService<LoggingServiceSettingsModel>
    {
        /// <summary>
        /// DoWorkAsync creates one scope per run from it, and it is also handed to every
        /// EventProcessingHelper.
        /// </summary>
        protected readonly IServiceScopeFactory _serviceScopeFactory;
        /// <summary>
        /// Upper limit on parallel workers. ProcessEvents drops it to 1 for a very large batch,
        /// while ProcessCountEvents always uses the full value.
        /// </summary>
        readonly int _maxNumberOfThreads = 25;
        /// <summary>
        /// Search field lists keyed by message type id, filled in the sequential step of
        /// ProcessEvents and handed to every helper. Unlike the caches below it is not cleared per
        /// run; it is cleared by age or when a batch holds an overflowed event.
        /// </summary>
        private readonly ConcurrentDictionary<int, IList<SearchField>> _searchFieldsForMessageTypeId = [];
        /// <summary>
        /// Message type cache handed to every helper, which is why it is a concurrent dictionary;
        /// DoWorkAsync clears it at the start of each run.
        /// </summary>
        private readonly ConcurrentDictionary<string, int> _messageTypes = [];
        /// <summary>
        /// Log point counts handed to every helper; SaveAndResetLogPoints writes them out and
        /// empties the dictionary after each batch.
        /// </summary>
        private readonly ConcurrentDictionary<KeyValuePair<int, int>, LogPoint> _logPoints = [];
        /// <summary>
        /// Max body sizes handed to every helper. They are merged into MessageTypes after each
        /// batch and cleared only when that merge succeeds, so a failed merge carries them on to
        /// the next batch of the run.
        /// </summary>
        private readonly ConcurrentDictionary<int, MessageTypeMaxBodySize> _messageTypeMaxBodySizes = [];
        private readonly IEnumerable<ProcessingPlugin> _processingPlugins;
        /// <summary>
        /// Resolved once in the constructor and kept in the field for the life of the service.
        /// </summary>
        private readonly EventManager _eventManager;
        /// <summary>
        /// Its YieldToMaintenanceRequested flag is read before each database, between processing
        /// and counting, and in FetchNextBatch before each further batch.
        /// </summary>
        private readonly LoggingServiceGlobalState _globalState;
        /// <summary>
        /// Start time of the last count pass that covered every database without yielding.
        /// DateTime.MinValue makes the first run count.
        /// </summary>
        protected DateTime _lastCountEventCheck;
        /// <summary>
        /// Minutes between count passes, fixed at construction.
        /// </summary>
        private readonly int _countCheckInterval;

        /// <summary>
        /// Used when the MessageProcessingBatchSize system parameter is missing or not a whole
        /// number of 1 or more.
        /// </summary>
        public const int DefaultBatchSize = 100;

        /// <summary>
        ///     When the search field cache was last cleared.
        /// </summary>
        private DateTimeOffset _searchFieldsReadAt = DateTimeOffset.MinValue;

        /// <summary>
        ///     How long the cached search fields stay valid before they are read again. Kept short
        ///     so field changes surface within about one minute.
        /// </summary>
        public static readonly TimeSpan SearchFieldsMaxAge = TimeSpan.FromMinutes(1);

        /// <summary>
        ///     Per batch timings for diagnosing the makespan, written to the log at the end of the batch.
        /// </summary>
        private sealed class BatchTimings
        {
            /// <summary>
            /// Prepare is the wall time of the parallel preparation step. The next three spans and
            /// LogLevel are summed over the sequential per-event loop.
            /// </summary>
            public TimeSpan Prepare;
            public TimeSpan MessageType;
            public TimeSpan RepositoryBinding;
            public TimeSpan SearchFieldReads;
            public int NumberOfSearchFieldReads;
            public TimeSpan LogLevel;
            /// <summary>
            /// Process is the wall time of the parallel processing step, and SaveMetrics covers
            /// both saves in the finally block.
            /// </summary>
            public TimeSpan Process;
            public TimeSpan SaveMetrics;
            /// <summary>
            /// Distinct MessageTypeId values among prepared events, including the default id of
            /// events whose message type could not be created.
            /// </summary>
            public int NumberOfMessageTypes;
        }

        /// <summary>
        /// Resolves EventManager and the global state from a scope that is disposed when the
        /// constructor returns; the resolved objects stay in the fields.
        /// </summary>
        protected EventProcessingDatabaseBase(ILogger logger, IOptionsMonitor<LoggingServiceSettingsModel> optionsMonitor,
            IServiceScopeFactory serviceScopeFactory, IEnumerable<ProcessingPlugin> processingPlugins, bool startImmediately = true) : base(logger, optionsMonitor, startImmediately)
        {
            _serviceScopeFactory = serviceScopeFactory;
            _processingPlugins = processingPlugins;
            _lastCountEventCheck = DateTime.MinValue;
            // Read once here, so option changes after start do not change the count interval.
            _countCheckInterval = GetCountCheckInterval(optionsMonitor.CurrentValue);

            using var scope = _serviceScopeFactory.CreateScope();

            _eventManager = scope.ServiceProvider.GetRequiredService<EventManager>();
            _globalState = scope.ServiceProvider.GetRequiredService<LoggingServiceGlobalState>();
        }

        /// <summary>
        /// One run. It clears the per-run caches, resolves every service from a single scope, and
        /// walks the log databases in list order. A failure in one database is logged and the next
        /// database is still tried.
        /// </summary>
        protected override async Task DoWorkAsync(LoggingServiceSettingsModel settings, CancellationToken stoppingToken)
        {
            using var scope = _serviceScopeFactory.CreateScope();

            try
            {
                // Search fields are not cleared here; ProcessEvents ages that cache itself.
                _messageTypes.Clear();
                _logPoints.Clear();
                _messageTypeMaxBodySizes.Clear();

                var logDatabasesContext = scope.ServiceProvider.GetRequiredService<LogDatabases>();
                var messageDataContext = scope.ServiceProvider.GetRequiredService<MessageData>();
                var logPointManager = scope.ServiceProvider.GetRequiredService<LogPointManager>();
                var messageTypesContext = scope.ServiceProvider.GetRequiredService<MessageTypes>();
                var logPointMetricHelper = scope.ServiceProvider.GetRequiredService<LogPointMetricHelper>();
                var systemParameterManager = scope.ServiceProvider.GetRequiredService<SystemParameterManager>();
                var userService = scope.ServiceProvider.GetRequiredService<UserService>();
                var messageManager = scope.ServiceProvider.GetRequiredService<MessageManager>();
                var repositoryBindingHelper = scope.ServiceProvider.GetRequiredService<RepositoryBindingHelper>();
                var sfManager = scope.ServiceProvider.GetRequiredService<SearchFieldManager>();
                var connectionStringsSettings = scope.ServiceProvider.GetRequiredService<IOptionsSnapshot<ConnectionStringsSettingsModel>>().Value;
                string gallerelConfigurationDatabaseConnectionsString = connectionStringsSettings.GallerelConfigDatabaseConnectionString;
                // A missing parameter gives null, which TryGetBatchSize turns into
                // DefaultBatchSize.
                string? batchSizeSetting = ((Parameter?)systemParameterManager.GetByKey(SystemParameterKeys.MessageProcessingBatchSize))?.Value;
                // Example: "250" gives 250. "0", "abc" or null give 100 and log this warning.
                if (!TryGetBatchSize(batchSizeSetting, out int batchSize))
                {
                    _logger.LogWarning("The system parameter {key} is '{value}', not a whole number of 1 or more. Events are processed in batches of {defaultBatchSize}", SystemParameterKeys.MessageProcessingBatchSize, batchSizeSetting, DefaultBatchSize);
                }

                // One audit helper with a single correlation id is shared by every database and
                // every batch of the run, for both processing and counting.
                var logAuditHelper = new LogAuditHelper("Logging Service", $"Count Events ({LogDatabaseType()})", null)
                {
                    CorrelationId = SequentialGuid.NewSequentialGuid()
                };

                var logDatabases = GetLogDatabases();

                _logger.LogInformation("Perform processing and count of events in {logDatabaseCount} {LogDatabaseType} database(s)", logDatabases.Count, LogDatabaseType()
                   );

                // Decided once per run, so in a given run either every reached database is counted
                // or none is.
                var doCount = IsCountDue();
                // Taken before any work, so the next interval is measured from the start of this
                // pass and not from its end.
                var countPassStartedAt = DateTime.Now;
                // Set when any part of a due count was skipped. It keeps _lastCountEventCheck
                // unchanged, so the next run counts again.
                var countYielded = false;

                foreach (var logDatabase in logDatabases)
                {
                    // Checked before each database. A request stops the run, and when a count was
                    // due it also marks that count as incomplete.
                    if (_globalState.YieldToMaintenanceRequested)
                    {
                        if (doCount)
                        {
                            countYielded = true;
                        }

                        _logger.LogInformation("Ending the run so cleanup or database maintenance can start, the remaining {LogDatabaseType} database(s) are processed on the next run", LogDatabaseType());
                        break;
                    }

                    _logger.LogInformation("Run processing of events in database: {logDatabaseName}@{logDatabaseServer}", logDatabase.Database, logDatabase.Server);

                    try
                    {
                        // Processes every batch of this database before its count starts.
                        await ProcessEvents(logDatabasesContext,
                            messageDataContext, logPointManager, messageTypesContext, logPointMetricHelper, userService, messageManager,
                            repositoryBindingHelper, sfManager, gallerelConfigurationDatabaseConnectionsString, batchSize, logAuditHelper, logDatabase);
                    }
                    catch (Exception ex)
                    {
                        // Catching here lets the remaining databases run in this pass.
                        _logger.LogError(ex, "Processing of events failed in database {logdatabase}, it is retried on the next run", logDatabase.DatabaseOnServerToString());
                    }

                    // Counting is skipped for this database when maintenance was requested during
                    // its processing.
                    if (doCount && !_globalState.YieldToMaintenanceRequested)
                    {
                        try
                        {
                            // Returns false only when FetchNextBatch yielded to maintenance
                            // between count batches.
                            var countCompleted = CountEventsInDatabase(logDatabasesContext,
                                messageDataContext, userService, logPointManager, messageTypesContext, logPointMetricHelper, gallerelConfigurationDatabaseConnectionsString,
                                batchSize, logAuditHelper, logDatabase);
                            if (!countCompleted)
                            {
                                countYielded = true;
                            }
                        }
                        catch (Exception ex2)
                        {
                            // The exception is logged but does not set countYielded, so this pass
                            // can still update _lastCountEventCheck.
                            _logger.LogError(ex2, "Counting of events failed in database {logdatabase}, it is retried on the next count", logDatabase.DatabaseOnServerToString());
                        }
                    }
                    else if (doCount)
                    {
                        // Maintenance was requested after processing, so this database was not
                        // counted.
                        countYielded = true;
                    }
                }

                // Example: with an interval of 60, a pass started at 10:00 that counted every
                // database makes the next count due once Now passes 11:00.
                if (doCount && !countYielded)
                {
                    _lastCountEventCheck = countPassStartedAt;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// True when the last full count started more than _countCheckInterval minutes ago. Example
        /// with 30: after a count at 09:00, it is false at 09:29 and true at 09:31. The initial
        /// DateTime.MinValue makes the first run count.
        /// </summary>
        private bool IsCountDue()
        {
            return _lastCountEventCheck < DateTime.Now.AddMinutes(-_countCheckInterval);
        }

        /// <summary>
        /// Fetches and handles batches from one database until FetchNextBatch says stop or the
        /// database is unavailable. Each batch goes through parallel preparation, a sequential
        /// per-event setup, marking of failed events and parallel processing, followed by saving
        /// the metrics.
        /// </summary>
        private async Task ProcessEvents(LogDatabases logDatabasesContext,
            MessageData messageDataContext, LogPointManager logPointManager, MessageTypes messageTypesContext, LogPointMetricHelper logPointMetricHelper, UserService userService,
            MessageManager messageManager, RepositoryBindingHelper? repositoryBindingHelper, SearchFieldManager sfManager, string gallerelConfigurationDatabaseConnectionsString,
            int batchSize, LogAuditHelper logAuditHelper, LogDatabase logDatabase)
        {
            // These carry the last batch's size and not-saved count into the loop condition. The
            // else branch sets them to 0, so an empty batch ends the loop.
            var fetched = 0;
            var notSaved = 0;

            do
            {
                // Checked before every batch, so a database that goes offline during the run ends
                // this loop without an exception.
                if (!logDatabasesContext.CheckAvailability(logDatabase))
                {
                    _logger.LogError("Log database is not available and events cannot be processed {logdatabase}", logDatabase.DatabaseOnServerToString());
                    break;
                }

                _logger.LogInformation("Started to select messages to process from database [{logDatabaseServer}].[{logDatabaseDatabase}]", logDatabase.Server, logDatabase.Database);

                var getMessagesStopWatch = new Stopwatch();

                getMessagesStopWatch.Start();

                // DeadlockRetryPolicy retries the select. The Guid key of the result is reused as
                // the key in every dictionary below.
                var eventsToProcess = DeadlockRetryPolicy.Instance.Execute(() => messageDataContext.SelectMessagesToProcess(batchSize, logDatabase));

                if (eventsToProcess.Count > 0)
                {
                    var timings = new BatchTimings();
                    _logger.LogInformation($"Started processing {eventsToProcess.Count} messages from database [{logDatabase.Server}].[{logDatabase.Database}], took {getMessagesStopWatch.ElapsedMilliseconds} milliseconds to get messages");
                    // Restarted here, so the statistics time covers preparation, processing and
                    // saving but not the fetch.
                    getMessagesStopWatch.Restart();
                    var stats = new MessageProcessingStatistic();
                    // These start values let the first processed event set both times. When every
                    // event is skipped as failed, they stay at these extremes in the log.
                    var firstEvent = DateTimeOffset.MaxValue;
                    var lastEvent = DateTimeOffset.MinValue;
                    // Guards firstEvent and lastEvent, which the parallel workers update as a
                    // pair.
                    var eventTimesLock = new object();

                    // Keep each run on a single thread while the batch is huge, since several
                    // threads holding a huge batch at once is the out of memory worry.
                    var maxThreads = _maxNumberOfThreads;
                    // Events without a TotalSize add nothing. The threshold is 512 × 1024 × 1024 =
                    // 536,870,912. Example: three events of 200 × 1024 × 1024 each sum above it,
                    // so maxThreads becomes 1 for both parallel steps of this batch.
                    var totalSize = eventsToProcess.Where(e => e.Value.TotalSize.HasValue).Sum(e => e.Value.TotalSize);
                    if (totalSize is > 512L * 1024 * 1024)
                    {
                        maxThreads = 1;
                    }

                    // Read the search fields once and hand the same lists to every thread.
                    // Clear the cache on a fixed interval so a field changed elsewhere is picked up
                    // within a minute, or straight away when the batch holds an overflowed event.
                    var now = TimeProvider.GetUtcNow();
                    // _searchFieldsReadAt starts at MinValue, so the first batch always passes
                    // this test. The clear happens before any helper is created, so no step of
                    // this batch reads the cache while it is being emptied.
                    if (now - _searchFieldsReadAt >= SearchFieldsMaxAge ||
                        eventsToProcess.Values.Any(e => e.ProcessingState == ProcessingState.Overflowed))
                    {
                        _searchFieldsForMessageTypeId.Clear();
                        _searchFieldsReadAt = now;
                    }

                    var processStopWatch = new Stopwatch();
                    var prepareStopWatch = new Stopwatch();

                    // Only events whose helper was built get an entry here, under the same key as
                    // in eventsToProcess.
                    var messagesToProcessWithExtras = new ConcurrentDictionary<Guid, EventToProcessContainer>();
                    // Failed means the event is not processed and is marked failed. Partial means
                    // the event is processed with that state. Every write uses TryAdd, so the
                    // first state recorded for an event is the one kept.
                    var messagesWithException = new ConcurrentDictionary<Guid, ProcessingState>();

                    try
                    {
                        // Set up each event and decompress its context, in parallel.
                        prepareStopWatch.Restart();

                        // Each item catches its own exceptions, so one bad event does not stop the
                        // others.
                        Parallel.ForEach(eventsToProcess, new ParallelOptions
                        {
                            MaxDegreeOfParallelism = maxThreads
                        }, item =>
                        {
                            var eventToProcess = item.Value;

                            EventToProcessContainer? container = null;
                            try
                            {
                                // Every helper is handed the same shared dictionaries, the same
                                // connection string and the same batch size.
                                container = new EventToProcessContainer
                                {
                                    EventToProcess = eventToProcess,
                                    EPH = new EventProcessingHelper(_serviceScopeFactory, gallerelConfigurationDatabaseConnectionsString, userService.GetCurrentUser(), false, batchSize, _searchFieldsForMessageTypeId, _logPoints, _messageTypes, _messageTypeMaxBodySizes),
                                    DefaultContextPropertyValues = new DefaultContextPropertyValues { ProcessingState = ProcessingState.New }
                                };

                                // The container is added only after it was built. An event that
                                // failed above has no container and never reaches the later steps.
                                messagesToProcessWithExtras[item.Key] = container;
                            }
                            catch (Exception ex)
                            {
                                _logger.LogError(ex, $"Failed to initialize classes for message processing for event ID '{eventToProcess.EventId}'");

                                messagesWithException.TryAdd(item.Key, ProcessingState.Failed);
                                return;
                            }

                            if (eventToProcess.ContextToProcess != null)
                            {
                                try
                                {
                                    // The context is decompressed and then passed through
                                    // ProtectContextValues. The result feeds message type
                                    // creation, repository binding, log level and processing.
                                    container.ContextProperties = messageManager.ProtectContextValues(new DTASpyDecompressor().DecompressContext(eventToProcess.ContextToProcess.Context, eventToProcess.ContextToProcess.IsCompressed));
                                }
                                catch (Exception ex)
                                {
                                    _logger.LogWarning(ex, $"Failed to decompress context properties for event ID '{eventToProcess.EventId}'");
                                    container.ContextProperties = null;
                                    // Both the container's properties and the event's own context
                                    // are cleared, and the event goes on with state Partial.
                                    eventToProcess.ContextToProcess = null;
                                    messagesWithException.TryAdd(item.Key, ProcessingState.Partial);
                                }
                            }
                        });

                        // Elapsed since the Restart above, so it covers the whole parallel step.
                        timings.Prepare = prepareStopWatch.Elapsed;

                        // Create the message types one event at a time so each worker already has
                        // its MessageTypeId, then do repository binding, search field reads and log level.
                        foreach (var item in messagesToProcessWithExtras)
                        {
                            if (messagesWithException.TryGetValue(item.Key, out var state) && state == ProcessingState.Failed)
                            {
                                continue;
                            }

                            var messageToProcess = item.Value.EventToProcess;

                            prepareStopWatch.Restart();
                            try
                            {
                                // The with expression builds a new value carrying the
                                // MessageTypeId. When creation throws, the container keeps its
                                // earlier value, whose MessageTypeId is the default, and the event
                                // is marked Partial.
                                item.Value.DefaultContextPropertyValues = item.Value.DefaultContextPropertyValues with
                                {
                                    MessageTypeId = item.Value.EPH.CreateMessageTypeIfNotExists(logAuditHelper, item.Value.ContextProperties!, ref messageToProcess)
                                };
                            }
                            catch (Exception ex)
                            {
                                _logger.LogWarning(ex, $"Failed to create message type if it did not exist for event ID '{messageToProcess.EventId}'");
                                messagesWithException.TryAdd(item.Key, ProcessingState.Partial);
                            }

                            timings.MessageType += prepareStopWatch.Elapsed;

                            prepareStopWatch.Restart();
                            try
                            {
                                // Runs only when a context exists and a RepositoryBindingHelper
                                // was resolved and allows binding. It uses the MessageTypeId set
                                // just above.
                                if (item.Value.ContextProperties != null && repositoryBindingHelper != null && repositoryBindingHelper.AllowRepositoryBinding)
                                {
                                    repositoryBindingHelper.RepositoryBinding(logAuditHelper, item.Value.ContextProperties, ref messageToProcess, item.Value.DefaultContextPropertyValues.MessageTypeId);
                                }
                            }
                            catch (Exception ex)
                            {
                                _logger.LogWarning(ex, $"Failed to process repository binding for event ID '{messageToProcess.EventId}'");
                                messagesWithException.TryAdd(item.Key, ProcessingState.Partial);
                            }

                            timings.RepositoryBinding += prepareStopWatch.Elapsed;

                            prepareStopWatch.Restart();
                            try
                            {
                                // Reads each message type's search fields once per cache age.
                                // Later events of the same type, and later batches within the
                                // minute, find them in the cache. Example: 100 events of 3 types
                                // read 3 times when the cache starts empty. A read that throws is
                                // tried again for the next event of that type.
                                if (!_searchFieldsForMessageTypeId.ContainsKey(item.Value.DefaultContextPropertyValues.MessageTypeId))
                                {
                                    timings.NumberOfSearchFieldReads++;
                                    var searchFields = sfManager.GetForProcessingByMessageType(item.Value.DefaultContextPropertyValues.MessageTypeId, false);

                                    _searchFieldsForMessageTypeId.TryAdd(item.Value.DefaultContextPropertyValues.MessageTypeId, searchFields);
                                }
                            }
                            catch (Exception ex)
                            {
                                _logger.LogWarning(ex, $"Failed to get search fields for event ID '{messageToProcess.EventId}'");
                                messagesWithException.TryAdd(item.Key, ProcessingState.Partial);
                            }

                            timings.SearchFieldReads += prepareStopWatch.Elapsed;

                            prepareStopWatch.Restart();
                            try
                            {
                                if (item.Value.ContextProperties != null)
                                {
                                    // Skipped for events without a context.
                                    item.Value.EPH.LogLevel(messageToProcess.LogAgentValueId, messageToProcess.LogStatusId, messageToProcess.OriginalMessageTypeName, item.Value.ContextProperties, logAuditHelper);
                                }
                            }
                            catch (Exception ex)
                            {
                                _logger.LogWarning(ex, $"Failed to set LogStatusCode of event ID '{messageToProcess.EventId}'");
                                messagesWithException.TryAdd(item.Key, ProcessingState.Partial);
                            }

                            timings.LogLevel += prepareStopWatch.Elapsed;
                        }

                        // Counted after the loop over every container, for the statistics log.
                        timings.NumberOfMessageTypes = messagesToProcessWithExtras.Values.Select(c => c.DefaultContextPropertyValues.MessageTypeId).Distinct().Count();

                        // Mark the events that could not be prepared as failed.
                        foreach (var failed in messagesWithException)
                        {
                            // Only Failed entries are handled here; Partial events go on to
                            // processing with that state.
                            if (failed.Value == ProcessingState.Failed)
                            {
                                EventToProcess? realEvent = null;
                                if (eventsToProcess.TryGetValue(failed.Key, out realEvent))
                                {
                                    // Failed events are skipped by the processing step below, so
                                    // this call is their only handling in the batch. A false
                                    // return counts the event as not saved.
                                    if (!EventProcessingHelper.TryMarkEventAsFailed(_eventManager, _logger, realEvent, new DefaultContextPropertyValues { ProcessingState = ProcessingState.Failed }))
                                    {
                                        Interlocked.Increment(ref stats.NumberOfItemsNotSaved);
                                    }

                                    // Overflowed events are left out of the failed count, just as
                                    // processing leaves them out of every total except not saved.
                                    if (realEvent.ProcessingState != ProcessingState.Overflowed)
                                    {
                                        Interlocked.Increment(ref stats.NumberOfItemsFailed);
                                    }
                                }
                            }
                        }

                        // Process the events in parallel.
                        processStopWatch.Restart();
                        // Each worker uses the helper and the state prepared for its event. An
                        // exception from a worker ends this call and leaves ProcessEvents through
                        // the finally block, up to the per-database catch in DoWorkAsync.
                        await Parallel.ForEachAsync(messagesToProcessWithExtras, new ParallelOptions { MaxDegreeOfParallelism = maxThreads }, async (item, cancellationToken) =>
                        {
                            var processingState = default(ProcessingState);
                            // When there is no entry, processingState stays at the enum's default.
                            if (messagesWithException.TryGetValue(item.Key, out processingState) && processingState == ProcessingState.Failed)
                            {
                                return;
                            }

                            var messageToProcess = item.Value.EventToProcess;

                            // Get first and last event time for logging purposes, to be able to see how old the events are that we are processing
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

                            // A state recorded during preparation replaces the New state set at
                            // creation, unless that state equals the enum's default.
                            if (processingState != default)
                            {
                                item.Value.DefaultContextPropertyValues = item.Value.DefaultContextPropertyValues with { ProcessingState = processingState };
                            }

                            if (messageToProcess.ProcessingState != ProcessingState.Overflowed)
                            {
                                Interlocked.Increment(ref stats.NumberOfItems);
                            }

                            // ContextProperties is null for events with no context or a failed
                            // decompression; the ! only silences the compiler's nullability check.
                            var localStats = await item.Value.EPH.ProcessMessage(messageToProcess, _processingPlugins, item.Value.ContextProperties!, item.Value.DefaultContextPropertyValues);

                            // Overflowed events add nothing to the size, failed or search field
                            // totals, while their not-saved count is still added below.
                            if (messageToProcess.ProcessingState != ProcessingState.Overflowed)
                            {
                                Interlocked.Add(ref stats.TotalSize, localStats.TotalSize);
                                Interlocked.Add(ref stats.NumberOfItemsFailed, localStats.NumberOfItemsFailed);
                                Interlocked.Add(ref stats.TotalNumberOfSearchFieldValues, localStats.TotalNumberOfSearchFieldValues);
                            }

                            Interlocked.Add(ref stats.NumberOfItemsNotSaved, localStats.NumberOfItemsNotSaved);
                        });
                        timings.Process = processStopWatch.Elapsed;
                    }
                    finally
                    {
                        // Save the log point metrics and the max body sizes even when the processing failed.
                        var saveMetricsStopWatch = Stopwatch.StartNew();
                        try
                        {
                            // Runs even when preparation or processing threw, so the counts
                            // gathered by the workers are written once per batch. A failure is
                            // logged and not rethrown.
                            SaveAndResetLogPoints(_logPoints, logPointManager.Merge, logPointMetricHelper.Complete);
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError(ex, "Failed to save metrics to database: '{logdatabase}'", logDatabase.DatabaseOnServerToString());
                        }
                        finally
                        {
                            try
                            {
                                // This runs in a nested finally, so it happens whether or not the
                                // log point save succeeded. The clear follows the merge, so when
                                // the merge throws, the sizes stay and are merged again with the
                                // next batch of this run.
                                messageTypesContext.MergeMaxBodySize(_messageTypeMaxBodySizes.Select(kv => kv.Value).ToList());
                                _messageTypeMaxBodySizes.Clear();
                            }
                            catch (Exception ex)
                            {
                                _logger.LogError(ex, "Failed to save the max body sizes per Message Type to database: '{logdatabase}'", logDatabase.DatabaseOnServerToString());
                            }
                        }

                        timings.SaveMetrics = saveMetricsStopWatch.Elapsed;
                    }

                    // The stopwatch now spans from after the fetch to the end of the metric save.
                    getMessagesStopWatch.Stop();

                    _logger.LogInformation("Statistics: Processing time: {processingtime} milliseconds using [{logDatabaseServer}].[{logDatabaseDatabase}], #Number of messages: {NumberOfItems}, #Failed to process: {NumberOfItemsFailed}, #Not saved: {NumberOfItemsNotSaved}, #Search Field Values Inserted: {TotalNumberOfSearchFieldValues}, Total Size in bytes: {TotalSize}, First Event time: {firstEvent}, Last Event time: {lastEvent}, Time difference: {timedifference}, #Message Types: {numberOfMessageTypes}, Prepare: {prepareMs} ms, Message Types: {messageTypeMs} ms, Repository Binding: {repositoryBindingMs} ms, Search Field reads: {searchFieldReads} in {searchFieldReadMs} ms, Log Level: {logLevelMs} ms, Process: {processMs} ms, Save metrics: {saveMetricsMs} ms",
                        getMessagesStopWatch.ElapsedMilliseconds, logDatabase.Server, logDatabase.Database, stats.NumberOfItems, stats.NumberOfItemsFailed, stats.NumberOfItemsNotSaved, stats.TotalNumberOfSearchFieldValues, stats.TotalSize, firstEvent, lastEvent, lastEvent.Subtract(firstEvent).Floor().ToReadableString(), timings.NumberOfMessageTypes, (long)timings.Prepare.TotalMilliseconds, (long)timings.MessageType.TotalMilliseconds, (long)timings.RepositoryBinding.TotalMilliseconds, timings.NumberOfSearchFieldReads, (long)timings.SearchFieldReads.TotalMilliseconds, (long)timings.LogLevel.TotalMilliseconds, (long)timings.Process.TotalMilliseconds, (long)timings.SaveMetrics.TotalMilliseconds);

                    // These feed FetchNextBatch. Example: with a batch size of 100, if 100 are
                    // fetched and 4 are not saved, another batch is fetched.
                    fetched = eventsToProcess.Count;
                    notSaved = stats.NumberOfItemsNotSaved;
                }
                else
                {
                    _logger.LogInformation("Found no messages to process in the database: '{logdatabase}'", logDatabase.DatabaseOnServerToString());
                    fetched = 0;
                    notSaved = 0;
                }
            }
            while (FetchNextBatch(batchSize, fetched, notSaved, logDatabase, out _)); // End of batch
        }

        /// <summary>
        /// Counts the events of one database batch by batch, with the same stop rules as
        /// processing. It returns false only when it stopped to yield to maintenance; stopping
        /// because the database is unavailable returns true.
        /// </summary>
        internal bool CountEventsInDatabase(LogDatabases _logDatabasesContext,
            MessageData _messageDataContext, UserService userService, LogPointManager logPointManager, MessageTypes messageTypesContext, LogPointMetricHelper logPointMetricHelper, string gallerelConfigurationDatabaseConnectionsString,
            int batchSize, LogAuditHelper logAuditHelper, LogDatabase logDatabase)
        {
            // Make sure we got all events before returning
            int numberOfEvents;
            // Both values are assigned on every path that reaches the loop condition, because the
            // unavailable branch leaves through break.
            int numberOfItemsNotSaved;
            var yielded = false;
            do
            {
                // Checked before every batch. When the database is unavailable, the loop ends with
                // yielded still false.
                if (_logDatabasesContext.CheckAvailability(logDatabase))
                {
                    (numberOfEvents, numberOfItemsNotSaved) = ProcessCountEvents(_messageDataContext, userService,
                        logPointManager, messageTypesContext, logPointMetricHelper,
                        gallerelConfigurationDatabaseConnectionsString, batchSize, logAuditHelper, logDatabase);

                    _logger.LogInformation("Completed run processing of events to be counted - " + (numberOfEvents > 0 ? " Found events to count" : "No more events to count"));
                }
                else
                {
                    _logger.LogError("Log database is not available and events cannot be counted {logdatabase}", logDatabase.DatabaseOnServerToString());
                    break;
                }
            }
            while (FetchNextBatch(batchSize, numberOfEvents, numberOfItemsNotSaved, logDatabase, out yielded)); // End of batch

            GC.Collect();
            GC.Collect();

            return !yielded;
        }

        /// <summary>
        /// Fetches one batch of events to count and counts each one in parallel with up to
        /// _maxNumberOfThreads workers, then saves the log points and the max body sizes. It
        /// returns the number fetched and the number not saved, or (0, 0) for an empty batch.
        /// </summary>
        internal (int, int) ProcessCountEvents(MessageData _messageDataContext, UserService userService, LogPointManager logPointManager,
            MessageTypes messageTypesContext, LogPointMetricHelper _logPointMetricHelper, string gallerelConfigurationDatabaseConnectionsString,
            int batchSize, LogAuditHelper logAuditHelper, LogDatabase logDatabase)
        {
            _logger.LogInformation($"Started to select events to be counted from database [{logDatabase.Server}].[{logDatabase.Database}]");

            var countStopWatch = new Stopwatch();

            countStopWatch.Start();

            // Retried on deadlock, like the processing select.
            var eventsToBeCounted = DeadlockRetryPolicy.Instance.Execute(() => _messageDataContext.SelectEventsToBeCounted(batchSize, logDatabase));

            if (eventsToBeCounted.Count > 0)
            {
                _logger.LogInformation($"Started counting {eventsToBeCounted.Count} events from database [{logDatabase.Server}].[{logDatabase.Database}], took {countStopWatch.ElapsedMilliseconds} milliseconds to get events");
                countStopWatch.Restart();
                var stats = new MessageProcessingStatistic();
                var firstEvent = DateTimeOffset.MaxValue;
                var lastEvent = DateTimeOffset.MinValue;
                var eventTimesLock = new object();

                try
                {
                    // Unlike processing, there is no size check here, so the full worker limit is
                    // always used.
                    Parallel.ForEach(eventsToBeCounted, new ParallelOptions
                    {
                        MaxDegreeOfParallelism = _maxNumberOfThreads
                    }, eventToBeCounted =>
                    {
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

                        // A new helper is built for every event and given the same shared
                        // dictionaries as the processing helpers.
                        var eventProcessingHelper = new EventProcessingHelper(_serviceScopeFactory, gallerelConfigurationDatabaseConnectionsString, userService.GetCurrentUser(), false, batchSize, _searchFieldsForMessageTypeId, _logPoints, _messageTypes, _messageTypeMaxBodySizes);

                        Interlocked.Increment(ref stats.NumberOfItems);

                        // A false return from CountEvent counts the event as not saved, which lets
                        // FetchNextBatch stop on a full batch that saved nothing.
                        if (!eventProcessingHelper.CountEvent(eventToBeCounted.Value, logAuditHelper))
                        {
                            Interlocked.Increment(ref stats.NumberOfItemsNotSaved);
                        }
                    });
                }
                finally
                {
                    // Both saves run even when a worker threw. Each one is in its own try, so one
                    // failing does not skip the other.
                    try
                    {
                        SaveAndResetLogPoints(_logPoints, logPointManager.Merge, _logPointMetricHelper.Complete);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Failed to save metrics to database");
                    }

                    try
                    {
                        messageTypesContext.MergeMaxBodySize(_messageTypeMaxBodySizes.Select(kv => kv.Value).ToList());
                        // Cleared only after a successful merge, as in ProcessEvents.
                        _messageTypeMaxBodySizes.Clear();
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Failed to save the max body sizes per Message Type to database");
                    }
                }

                countStopWatch.Stop();

                _logger.LogInformation($"Counting the events took {countStopWatch.ElapsedMilliseconds} milliseconds [{logDatabase.Server}].[{logDatabase.Database}]. Number of messages {stats.NumberOfItems}, not saved {stats.NumberOfItemsNotSaved}, Event time: {firstEvent} between {lastEvent}");

                // These two values drive FetchNextBatch in CountEventsInDatabase.
                return (eventsToBeCounted.Count, stats.NumberOfItemsNotSaved);
            }

            return (0, 0);
        }

        /// <summary>
        /// Returns true when another batch should be fetched. A run processes one batch of at
        /// most batchSize events, but while a batch is full there can be more events. Only a
        /// full batch where at least one event was saved gives a new batch, never an identical
        /// full batch where nothing was saved. Then the failed events would be fetched again and
        /// again and the run would never end. A failed event is fetched again on the next run
        /// until it can be processed.
        /// </summary>
        public static bool ShouldFetchNextBatch(int batchSize, int fetched, int notSaved)
        {
            // Examples with batchSize 100: (100, 3) gives true, (100, 100) gives false and (60, 0)
            // gives false.
            return fetched == batchSize && notSaved < fetched;
        }

        /// <summary>
        /// Reads the system parameter MessageProcessingBatchSize as a whole number of 1 or more.
        /// When the parameter is missing or not a whole number of 1 or more, the default batch
        /// size is used and the method returns false, so that it can be logged.
        /// </summary>
        public static bool TryGetBatchSize(string? value, out int batchSize)
        {
            // int.TryParse with default styles accepts surrounding white space and a sign, so "
            // 250 " gives 250, while "-5" parses but fails the check.
            if (int.TryParse(value, out batchSize) && batchSize >= 1)
            {
                return true;
            }

            // On failure, TryParse leaves 0 or the rejected value in batchSize. It is overwritten
            // here so callers always get a usable size.
            batchSize = DefaultBatchSize;
            return false;
        }

        /// <summary>
        /// Checks whether another batch of events should be fetched in this run. Logs an error
        /// when the last batch was full of events that could not be processed, since the same
        /// events are fetched again on the next run. Logs and returns false when yielding to
        /// maintenance, so the remaining batches are processed on the next run.
        /// </summary>
        private bool FetchNextBatch(int batchSize, int fetched, int notSaved, LogDatabase logDatabase, out bool yielded)
        {
            // yielded becomes true only when another batch was due and maintenance was requested.
            yielded = false;
            var fetchNextBatch = ShouldFetchNextBatch(batchSize, fetched, notSaved);

            // Reached when a full batch saved nothing. Example: with a batch size of 100, 100
            // events fetched and 100 not saved.
            if (!fetchNextBatch && fetched > 0 && fetched == batchSize)
            {
                _logger.LogError("None of the {numberOfEvents} events in the last batch from {logdatabase} could be saved, so the next batch would be the same events. The database is retried on the next run", fetched, logDatabase.DatabaseOnServerToString());
            }

            // Checked only when another batch was due, so a database whose last batch was short
            // finishes without reporting a yield.
            if (fetchNextBatch && _globalState.YieldToMaintenanceRequested)
            {
                yielded = true;
                _logger.LogInformation("Ending the run after this batch so cleanup or database maintenance can start, {logdatabase} continues on the next run", logDatabase.DatabaseOnServerToString());
                return false;
            }

            return fetchNextBatch;
        }

        /// <summary>
        /// Merges the current run's log points into the database with a deadlock retry, then
        /// resets their counts, completes the metrics with a deadlock retry and clears the
        /// dictionary. When the merge fails, the counts stay in memory.
        /// </summary>
        public static void SaveAndResetLogPoints(
            ConcurrentDictionary<KeyValuePair<int, int>, LogPoint> logPoints,
            Func<List<LogPoint>, List<LogPoint>> mergeLogPoints,
            Action<List<LogPoint>, ConcurrentDictionary<KeyValuePair<int, int>, LogPoint>> completeMetrics)
        {
            // ToList runs inside the retry, so each attempt sends the current values. If the merge
            // still throws, nothing below runs, and the counts stay in the dictionary until a
            // later save in this run or the clear at the start of the next run.
            var mergedLogPoints = DeadlockRetryPolicy.Instance.Execute(() => mergeLogPoints(logPoints.Values.ToList()));

            foreach (var item in logPoints.Values)
            {
                // The counts are zeroed on the in-memory objects only after a successful merge,
                // before completeMetrics receives both the merged list and the dictionary.
                item.Count = 0;
            }

            // If this throws, the counts are already zero but the dictionary is not cleared.
            DeadlockRetryPolicy.Instance.Execute(() => completeMetrics(mergedLogPoints, logPoints));
            // Emptying the dictionary lets the next batch start with no log points.
            logPoints.Clear();
        }

        /// <summary>
        /// The log databases walked in each run, in list order.
        /// </summary>
        protected abstract List<LogDatabase> GetLogDatabases();
        /// <summary>
        /// Label used in log messages and in the audit helper's name.
        /// </summary>
        protected abstract string LogDatabaseType();
        /// <summary>
        /// Count interval in minutes. It is called from this base constructor before the derived
        /// constructor body runs, so it cannot rely on state set in that body.
        /// </summary>
        protected abstract int GetCountCheckInterval(LoggingServiceSettingsModel settings);

        /// <summary>
        /// Clock used only for the search field cache age; the count interval uses DateTime.Now.
        /// </summary>
        protected virtual TimeProvider TimeProvider => TimeProvider.System;

        /// <summary>
        /// Per-event bundle carried from the parallel preparation through the sequential setup to
        /// processing.
        /// </summary>
        private class EventToProcessContainer
        {
            public EventToProcess EventToProcess { get; set; } = null!;
            /// <summary>
            /// Replaced rather than changed in place, through with expressions, as the
            /// MessageTypeId and the processing state are filled in.
            /// </summary>
            public DefaultContextPropertyValues DefaultContextPropertyValues { get; set; }
            public IDictionary<string, string>? ContextProperties { get; set; }
            public EventProcessingHelper EPH { get; set; } = null!;
        }
    }
}
