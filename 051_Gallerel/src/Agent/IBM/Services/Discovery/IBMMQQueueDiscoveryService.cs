/*
 * Discovers the queues on one IBM MQ queue manager through PCF inquiries and turns each reply into
 * a QueueInfo record. For each enabled queue type, GetQueuesAsync first asks for every name with
 * the "*" wildcard and filters system and excluded names in memory. LcpWildcardBuilder then turns
 * the kept names into wildcard patterns, which parallel workers inquire on connections of their
 * own. Names that the batches did not return are inquired again in ExecutePhase4Async, first by
 * reconciliation patterns and then one name at a time. MapQueueResponses is the shared step that
 * filters every reply and builds the records, and an optional pass adds oldest-message times from
 * queue status inquiries.
 */
using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using IBM.WMQ.PCF;
using Microsoft.Extensions.Logging;
using Gallerel.Agent.IBM.Models;
using Gallerel.Agent.IBM.Models.Settings;
using Gallerel.Agent.IBM.Services.Algorithms;
using Gallerel.Agent.IBM.Services.Connection;
using Gallerel.Agent.IBM.Services.Utilities;

namespace Gallerel.Agent.IBM.Services.Discovery;

/// <summary>
/// 4-Phase LCP Queue Discovery Service:
/// Phase 1: Name Enrich (Wildcard "*")
/// Phase 2: Set Filter (In-Memory)
/// Phase 3: LCP Wildcard Batching (Parallel PCF)
/// Phase 4: Reconcile & Clean (Wildcard disappearance fix)
/// </summary>
public class IBMMQQueueDiscoveryService
{
    private readonly ILogger<IBMMQQueueDiscoveryService> _logger;
    /// <summary>
    /// Source of new queue manager connections. The discovery run, each Phase 3 worker and the
    /// message age pass each open their own connection through it and disconnect it in their
    /// finally blocks.
    /// </summary>
    private readonly IBMMQConnectionService _connectionService;

    // Optimized attribute list: 12 attributes (excluded max_msg_length - not used in processing)
    private static readonly int[] QueueAttributes = new[]
    {
        global::IBM.WMQ.MQC.MQCA_Q_NAME,
        global::IBM.WMQ.MQC.MQIA_Q_TYPE,
        global::IBM.WMQ.MQC.MQCA_Q_DESC,
        global::IBM.WMQ.MQC.MQIA_CURRENT_Q_DEPTH,
        global::IBM.WMQ.MQC.MQIA_MAX_Q_DEPTH,
        global::IBM.WMQ.MQC.MQIA_OPEN_INPUT_COUNT,
        global::IBM.WMQ.MQC.MQIA_OPEN_OUTPUT_COUNT,
        global::IBM.WMQ.MQC.MQIA_INHIBIT_GET,
        global::IBM.WMQ.MQC.MQIA_INHIBIT_PUT,
        global::IBM.WMQ.MQC.MQCA_BASE_Q_NAME,
        global::IBM.WMQ.MQC.MQIA_BASE_TYPE,
        global::IBM.WMQ.MQC.MQCA_CLUSTER_NAME
    };

    public IBMMQQueueDiscoveryService(
        ILogger<IBMMQQueueDiscoveryService> logger,
        IBMMQConnectionService connectionService)
    {
        _logger = logger;
        _connectionService = connectionService;
    }

    /// <summary>
    /// Discovers all queues using 4-phase LCP algorithm.
    /// </summary>
    public async Task<List<QueueInfo>> GetQueuesAsync(
        QueueManager config,
        global::IBM.WMQ.MQQueueManager qm,
        CancellationToken ct)
    {
        _logger.LogInformation("╔═══════════════════════════════════════════════════════════════");
        _logger.LogInformation("║ [{Manager}] QUEUE DISCOVERY - Starting", config.Manager);
        _logger.LogInformation("║ Parallel PCF: {Workers} workers", config.MaxParallelPcfConnections);
        _logger.LogInformation("╚═══════════════════════════════════════════════════════════════");

        // The whole run goes onto a thread pool task because every agent.Send below is
        // synchronous. The token passed to Task.Run only prevents the start; after that,
        // cancellation is observed by the ThrowIfCancellationRequested checks between types,
        // patterns and names.
        return await Task.Run<List<QueueInfo>>(async () =>
        {
            var results = new List<QueueInfo>(4096);
            var start = DateTime.UtcNow;

            // Types come back in the fixed order local, model, alias, remote, holding only those
            // switched on. With none enabled, an empty list is returned before any connection is
            // opened.
            var enabledQTypes = GetEnabledQueueTypes(config);
            if (enabledQTypes.Count == 0)
            {
                LogNoQueueTypesWarning(config);
                return results;
            }

            // The filters are compiled once and handed to every phase. The same exclusions
            // therefore apply in the Phase 2 name filter and again in MapQueueResponses for
            // wildcard replies.
            var compiledFilters = MQFilterHelper.CompileExcludeFilters(config.ExcludeFilters ?? [], _logger);

            int totalFound = 0, totalFiltered = 0, totalReconciled = 0;

            global::IBM.WMQ.MQQueueManager? workerQm = null;
            global::IBM.WMQ.PCF.PCFMessageAgent? agent = null;

            try
            {
                // The Phase 1 name inquiries and the Phase 4 reconciliation run on this
                // connection. Phase 3 workers and the age pass open separate ones.
                workerQm = _connectionService.CreateConnectionSync(config);
                agent = new global::IBM.WMQ.PCF.PCFMessageAgent(workerQm);

                // A PollTimeout of zero or less falls back to 110 seconds as the PCF wait
                // interval. For example, PollTimeout 30 gives 30, while 0 or -5 gives 110.
                int pcfTimeout = config.PollTimeout > 0 ? config.PollTimeout : 110;
                MQPcfHelper.SetWaitIntervalSeconds(agent, pcfTimeout);

                foreach (var qType in enabledQTypes)
                {
                    // Cancellation is checked once per queue type. The OperationCanceledException
                    // passes the catch filter below and reaches the caller instead of becoming an
                    // empty list.
                    ct.ThrowIfCancellationRequested();

                    var typeStart = DateTime.UtcNow;
                    string qTypeName = MQPcfHelper.GetQueueTypeName(qType);

                    _logger.LogInformation("[{Manager}] ╔═══ Starting {QType} queues ═══",
                        config.Manager, qTypeName);

                    // Phase 1: Name Fetch (Wildcard)
                    var allNames = InquireQueueNames(agent!, "*", qType);
                    // The raw count includes system names, excluded names and any duplicates,
                    // before Phase 2 removes them.
                    totalFound += allNames.Length;

                    _logger.LogInformation("[{Manager}] ║ Phase 1: {Count} names found",
                        config.Manager, allNames.Length);

                    // Phase 2: Set Filter (Memory)
                    var filteredNames = allNames
                        .Where(n => !MQFilterHelper.IsSystemName(n, config) && !MQFilterHelper.IsExcluded(n, compiledFilters))
                        .Distinct(StringComparer.Ordinal)
                        .ToArray();

                    // Duplicates removed by Distinct count as filtered too. For example, 500 names
                    // with 40 system or excluded and 2 repeated leave 458 kept and add 42 here.
                    totalFiltered += allNames.Length - filteredNames.Length;

                    _logger.LogInformation("[{Manager}] ║ Phase 2: {Kept} kept, {Filtered} filtered",
                        config.Manager, filteredNames.Length, allNames.Length - filteredNames.Length);

                    // A type with nothing left is skipped before any pattern is built or worker
                    // connection opened.
                    if (filteredNames.Length == 0)
                    {
                        _logger.LogInformation("[{Manager}] ╚═══ {QType}: 0 queues - SKIPPED ═══",
                            config.Manager, qTypeName);
                        continue;
                    }

                    // The ordinal set of kept names serves two purposes. Phase 3 uses it to drop
                    // wildcard matches that Phase 2 did not keep, and its difference from the
                    // fetched names yields the Phase 4 work.
                    var expectedNames = new HashSet<string>(filteredNames, StringComparer.Ordinal);

                    // Phase 3: LCP Wildcard Batching
                    var batchResults = await ExecutePhase3Async(config, qType, expectedNames, compiledFilters, ct);

                    // Batch results are appended first; Phase 4 then appends to the same list, so
                    // recovered queues follow the batch ones.
                    results.AddRange(batchResults.Results);

                    // Phase 4: Reconciliation
                    var missing = expectedNames.Except(batchResults.FetchedNames, StringComparer.Ordinal).ToList();
                    // These are names kept in Phase 2 that no Phase 3 pattern returned, for
                    // example because that pattern's inquiry ended in an ignored error. Only these
                    // go to Phase 4, on the discovery connection.
                    if (missing.Count > 0)
                    {
                        int recFound = await ExecutePhase4Async(agent!, qType, missing, config, results, compiledFilters, ct);
                        totalReconciled += batchResults.FetchedNames.Count + recFound;
                    }
                    else
                    {
                        totalReconciled += batchResults.FetchedNames.Count;
                    }

                    var typeDuration = DateTime.UtcNow - typeStart;
                    double secs = typeDuration.TotalSeconds;

                    // The logged count covers Phase 3 fetches only; queues recovered in Phase 4
                    // are not included in it.
                    _logger.LogInformation("[{Manager}] ╚═══ {QType}: {Count} queues in {Sec:F2}s ═══",
                        config.Manager, qTypeName, batchResults.FetchedNames.Count, secs);
                }

                var duration = DateTime.UtcNow - start;
                _logger.LogInformation("╔═══════════════════════════════════════════════════════════════");
                _logger.LogInformation("║ [{Manager}] QUEUE DISCOVERY COMPLETE", config.Manager);
                _logger.LogInformation("║ Total: {Count} | Duration: {Secs:F1}s", results.Count, duration.TotalSeconds);
                _logger.LogInformation("╚═══════════════════════════════════════════════════════════════");

                // Ages are fetched only when enabled and at least one queue was found, using a
                // connection of their own.
                if (config.IncludeMessageAge && results.Count > 0)
                {
                    await PopulateMessageAgesAsync(config, results, ct);
                }

                return results;
            }
            catch (global::IBM.WMQ.MQException mqEx)
            {
                LogDiscoveryError(config, mqEx);
                // Any MQException, including one rethrown by a Phase 3 worker after Task.WhenAll,
                // is logged with its reason details. The method then returns an empty list,
                // discarding the queues already gathered for earlier types.
                return [];
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                _logger.LogError(ex, "Queue discovery failed for {Manager}", config.Manager);
                return [];
            }
            finally
            {
                // Each disconnect is wrapped on its own, so a failing agent disconnect neither
                // skips the connection disconnect nor replaces the result or the exception.
                try { agent?.Disconnect(); } catch { }
                try { workerQm?.Disconnect(); } catch { }
            }
        }, ct);
    }

    /// <summary>
    /// Gets a single queue by name using the supplied queue manager connection.
    /// </summary>
    public async Task<QueueInfo?> GetQueueByNameAsync(
        QueueManager config,
        global::IBM.WMQ.MQQueueManager qm,
        string queueName,
        CancellationToken ct)
    {
        _logger.LogDebug("Getting single queue: {QueueName} on {Manager}", queueName, config.Manager);

        return await Task.Run<QueueInfo?>(() =>
        {
            var compiledFilters = MQFilterHelper.CompileExcludeFilters(config.ExcludeFilters ?? [], _logger);
            global::IBM.WMQ.PCF.PCFMessageAgent? agent = null;

            try
            {
                // The agent wraps the caller's connection. The finally block disconnects only the
                // agent, never qm itself.
                agent = new global::IBM.WMQ.PCF.PCFMessageAgent(qm);

                int pcfTimeout = config.PollTimeout > 0 ? config.PollTimeout : 110;
                MQPcfHelper.SetWaitIntervalSeconds(agent, pcfTimeout);

                var request = new global::IBM.WMQ.PCF.PCFMessage(global::IBM.WMQ.MQC.MQCMD_INQUIRE_Q);
                // No queue type parameter is added, so a queue of any type answers to the name.
                request.AddParameter(global::IBM.WMQ.MQC.MQCA_Q_NAME, queueName);
                request.AddParameter(global::IBM.WMQ.MQC.MQIACF_Q_ATTRS, QueueAttributes);

                var responses = agent.Send(request);
                var sink = new List<QueueInfo>();
                // With allowedNames null, only the system, exclude and cluster rules apply. A
                // queue those rules drop yields null, just as a missing one does.
                MapQueueResponses(responses, config, sink, null, compiledFilters);

                var queue = sink.FirstOrDefault();
                if (queue != null)
                {
                    // The age is read on the same agent; failures there are swallowed and leave
                    // the queue without a time.
                    PopulateSingleQueueAge(agent, queue, config);
                }

                return queue;
            }
            catch (global::IBM.WMQ.MQException mqEx) when (mqEx.ReasonCode == global::IBM.WMQ.MQC.MQRC_UNKNOWN_OBJECT_NAME)
            {
                // An unknown name is the expected miss and is logged at debug level. Any other
                // error is logged as an error and also yields null.
                _logger.LogDebug("Queue '{QueueName}' not found", queueName);
                return null;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to get queue '{QueueName}'", queueName);
                return null;
            }
            finally
            {
                agent?.Disconnect();
            }
        }, ct);
    }

    /// <summary>
    /// Runs the Phase 3 pattern inquiries in parallel and returns the mapped queues together with
    /// the ordinal set of their names. GetQueuesAsync compares that set with the expected names to
    /// find what Phase 4 must recover.
    /// </summary>
    private async Task<(List<QueueInfo> Results, HashSet<string> FetchedNames)> ExecutePhase3Async(
        QueueManager config,
        int qType,
        HashSet<string> expectedNames,
        List<Regex> compiledFilters,
        CancellationToken ct)
    {
        _logger.LogInformation("[{Manager}] ║ Phase 3: LCP wildcard batching", config.Manager);

        var patterns = LcpWildcardBuilder.Build(
            expectedNames,
            config.LcpTargetGroupSize,
            config.LcpMinPrefixLength,
            config.LcpMaxWildcardGroups,
            _logger);

        // One worker is used per ten patterns, at least one and at most MaxParallelPcfConnections.
        // With a cap of 8: 45 patterns give min(8, max(1, 4)) = 4 workers, 200 give 8, and 5 give
        // 1.
        int parallelism = Math.Min(config.MaxParallelPcfConnections, Math.Max(1, patterns.Count / 10));
        _logger.LogInformation("Generated {Count} patterns, using {Workers} workers", patterns.Count, parallelism);

        // Keying by name lets workers add concurrently. When two patterns return the same queue,
        // TryAdd keeps the first record, so overlapping patterns do not produce duplicates.
        var results = new ConcurrentDictionary<string, QueueInfo>(StringComparer.Ordinal);
        var fetchedNames = new HashSet<string>(StringComparer.Ordinal);

        // Patterns are dealt round-robin by index modulo the worker count. With 4 workers and 10
        // patterns, worker 0 gets 0, 4 and 8, worker 1 gets 1, 5 and 9, worker 2 gets 2 and 6, and
        // worker 3 gets 3 and 7. Zero patterns give zero partitions and no workers.
        var partitions = patterns
            .Select((pattern, index) => new { pattern, index })
            .GroupBy(x => x.index % parallelism)
            .Select(g => g.Select(x => x.pattern).ToList())
            .ToList();

        // Each worker opens its own connection and agent because workers send at the same time.
        // Inside a partition, the patterns are inquired one after another.
        var workers = partitions.Select((partition, workerIdx) => Task.Run(() =>
        {
            global::IBM.WMQ.MQQueueManager? workerQm = null;
            global::IBM.WMQ.PCF.PCFMessageAgent? workerAgent = null;

            try
            {
                workerQm = _connectionService.CreateConnectionSync(config);
                workerAgent = new PCFMessageAgent(workerQm);

                MQPcfHelper.SetWaitIntervalSeconds(workerAgent, config.PollTimeout > 0 ? config.PollTimeout : 110);

                foreach (var p in partition)
                {
                    ct.ThrowIfCancellationRequested();
                    ProcessPattern(workerAgent, p, qType, config, results, expectedNames, compiledFilters);
                }
            }
            catch (global::IBM.WMQ.MQException mqEx) when (mqEx.ReasonCode == 2059)
            {
                // For reason 2059 the connection limit details are logged with the worker index
                // before rethrowing. Other exceptions propagate without this log; either way
                // Task.WhenAll faults.
                LogConnectionLimitError(config, workerIdx);
                throw;
            }
            finally
            {
                // The worker's agent and connection are released whether it finished, was
                // cancelled or failed.
                try { workerAgent?.Disconnect(); } catch { }
                try { workerQm?.Disconnect(); } catch { }
            }
        }, ct)).ToList();

        // The await waits for all workers; if any faulted, it rethrows one of their exceptions
        // only after the others have finished.
        await Task.WhenAll(workers);

        // The plain HashSet is filled only after every worker has completed, so it is never
        // written concurrently.
        foreach (var key in results.Keys)
        {
            fetchedNames.Add(key);
        }

        // The list order follows dictionary enumeration, not pattern order.
        return (results.Values.ToList(), fetchedNames);
    }

    private void ProcessPattern(
        global::IBM.WMQ.PCF.PCFMessageAgent agent,
        string pattern,
        int qType,
        QueueManager config,
        ConcurrentDictionary<string, QueueInfo> results,
        HashSet<string> expectedNames,
        List<Regex> compiledFilters)
    {
        // An unknown object name (the pattern matched nothing) and reason 3033 are ignored. That
        // pattern then contributes nothing, and its names fall to Phase 4, while other MQ errors
        // propagate to the worker.
        try
        {
            var request = new global::IBM.WMQ.PCF.PCFMessage(global::IBM.WMQ.MQC.MQCMD_INQUIRE_Q);
            request.AddParameter(global::IBM.WMQ.MQC.MQCA_Q_NAME, pattern);
            // The type filter keeps a pattern from returning same-named objects of other queue
            // types.
            request.AddParameter(global::IBM.WMQ.MQC.MQIA_Q_TYPE, qType);
            request.AddParameter(global::IBM.WMQ.MQC.MQIACF_Q_ATTRS, QueueAttributes);

            var responses = agent.Send(request);
            var sink = new List<QueueInfo>();
            // Passing expectedNames drops wildcard matches that Phase 2 filtered out or that did
            // not exist at the Phase 1 name inquiry.
            MapQueueResponses(responses, config, sink, expectedNames, compiledFilters);

            foreach (var q in sink)
            {
                results.TryAdd(q.Name, q);
            }
        }
        catch (global::IBM.WMQ.MQException mqEx) when (mqEx.ReasonCode == global::IBM.WMQ.MQC.MQRC_UNKNOWN_OBJECT_NAME) { }
        catch (global::IBM.WMQ.MQException mqEx) when (mqEx.ReasonCode == 3033) { }
    }

    /// <summary>
    /// Recovers the missing names in two passes on the discovery agent, appending straight into the
    /// caller's results list. It returns the number of records appended.
    /// </summary>
    private async Task<int> ExecutePhase4Async(
        global::IBM.WMQ.PCF.PCFMessageAgent agent,
        int qType,
        List<string> missing,
        QueueManager config,
        List<QueueInfo> sink,
        List<Regex> compiledFilters,
        CancellationToken ct)
    {
        _logger.LogInformation("[{Manager}] ║ Phase 4: Reconciling {Count} missing queues", config.Manager, missing.Count);

        int totalReconciled = 0;
        var missingSet = new HashSet<string>(missing, StringComparer.Ordinal);
        // Reconciliation patterns use their own target group size, while the prefix and group
        // limits are shared with Phase 3.
        var recPatterns = LcpWildcardBuilder.Build(missingSet, config.LcpReconciliationTargetGroupSize,
            config.LcpMinPrefixLength, config.LcpMaxWildcardGroups, _logger);

        var foundInRetries = new HashSet<string>(StringComparer.Ordinal);

        foreach (var p in recPatterns)
        {
            ct.ThrowIfCancellationRequested();
            // Any MQException on a pattern is ignored. Its names stay out of foundInRetries and
            // each gets a single-name inquiry in the second pass.
            try
            {
                var request = new global::IBM.WMQ.PCF.PCFMessage(global::IBM.WMQ.MQC.MQCMD_INQUIRE_Q);
                request.AddParameter(global::IBM.WMQ.MQC.MQCA_Q_NAME, p);
                request.AddParameter(global::IBM.WMQ.MQC.MQIA_Q_TYPE, qType);
                request.AddParameter(global::IBM.WMQ.MQC.MQIACF_Q_ATTRS, QueueAttributes);

                var responses = agent.Send(request);
                // missingSet limits additions to names still being sought, so queues that Phase 3
                // already fetched are not appended again.
                int found = MapQueueResponses(responses, config, sink, missingSet, compiledFilters);

                // MapQueueResponses appends exactly the number it returns to the end of sink, so
                // the last found entries are the ones this pattern added.
                foreach (var q in sink.TakeLast(found))
                {
                    foundInRetries.Add(q.Name);
                }

                totalReconciled += found;
            }
            catch (global::IBM.WMQ.MQException) { }
        }

        // These are the names that no reconciliation pattern produced; each one is inquired by its
        // exact name.
        var notFound = missingSet.Except(foundInRetries, StringComparer.Ordinal).ToList();
        if (notFound.Count > 0)
        {
            foreach (var name in notFound)
            {
                ct.ThrowIfCancellationRequested();
                try
                {
                    var request = new global::IBM.WMQ.PCF.PCFMessage(global::IBM.WMQ.MQC.MQCMD_INQUIRE_Q);
                    request.AddParameter(global::IBM.WMQ.MQC.MQCA_Q_NAME, name);
                    request.AddParameter(global::IBM.WMQ.MQC.MQIA_Q_TYPE, qType);
                    request.AddParameter(global::IBM.WMQ.MQC.MQIACF_Q_ATTRS, QueueAttributes);

                    var responses = agent.Send(request);
                    // allowedNames is null because the inquiry uses one exact name. Only an
                    // unknown-object error is ignored here; any other MQException propagates, and
                    // GetQueuesAsync then returns an empty list.
                    totalReconciled += MapQueueResponses(responses, config, sink, null, compiledFilters);
                }
                catch (global::IBM.WMQ.MQException mqEx) when (mqEx.ReasonCode == global::IBM.WMQ.MQC.MQRC_UNKNOWN_OBJECT_NAME) { }
            }
        }

        return totalReconciled;
    }

    private async Task PopulateMessageAgesAsync(QueueManager config, List<QueueInfo> queues, CancellationToken ct)
    {
        // Only queues holding messages are queried. If every queue is empty, no connection is
        // opened.
        var nonEmptyQueues = queues.Where(q => q.CurrentDepth > 0).ToList();
        if (nonEmptyQueues.Count == 0)
        {
            _logger.LogInformation("[{Manager}] ║ Message age: SKIPPED - all queues empty", config.Manager);
            return;
        }

        _logger.LogInformation("[{Manager}] ║ Message age: Querying {Count} non-empty queues",
            config.Manager, nonEmptyQueues.Count);

        global::IBM.WMQ.MQQueueManager? qm = null;
        global::IBM.WMQ.PCF.PCFMessageAgent? agent = null;

        try
        {
            qm = _connectionService.CreateConnectionSync(config);
            agent = new global::IBM.WMQ.PCF.PCFMessageAgent(qm);

            MQPcfHelper.SetWaitIntervalSeconds(agent, config.PollTimeout > 0 ? config.PollTimeout : 110);

            var nonEmptyNames = new HashSet<string>(nonEmptyQueues.Select(q => q.Name), StringComparer.Ordinal);
            // A status pattern may also match queues outside nonEmptyNames, and their entries land
            // in ageMap as well. The apply loop uses any entry it finds for a queue.
            var agePatterns = LcpWildcardBuilder.Build(nonEmptyNames, config.LcpTargetGroupSize,
                config.LcpMinPrefixLength, config.LcpMaxWildcardGroups, _logger);

            var ageMap = new ConcurrentDictionary<string, int>(StringComparer.Ordinal);

            foreach (var p in agePatterns)
            {
                ct.ThrowIfCancellationRequested();
                try
                {
                    var request = new global::IBM.WMQ.PCF.PCFMessage(global::IBM.WMQ.MQC.MQCMD_INQUIRE_Q_STATUS);
                    request.AddParameter(global::IBM.WMQ.MQC.MQCA_Q_NAME, p);
                    // Only the oldest-message age is requested from each status reply.
                    request.AddParameter(global::IBM.WMQ.MQC.MQIACF_Q_STATUS_ATTRS, new[] { global::IBM.WMQ.MQC.MQIACF_OLDEST_MSG_AGE });

                    var responses = agent.Send(request);
                    foreach (var resp in responses)
                    {
                        try
                        {
                            // A reply that fails to parse is skipped, and TryAdd keeps the first
                            // age seen for a name.
                            string qName = MQPcfHelper.SafeGetString(resp, global::IBM.WMQ.MQC.MQCA_Q_NAME);
                            int age = MQPcfHelper.SafeGetInt(resp, global::IBM.WMQ.MQC.MQIACF_OLDEST_MSG_AGE);
                            if (!string.IsNullOrEmpty(qName))
                                ageMap.TryAdd(qName, age);
                        }
                        catch
                        {
                            // Individual response parsing failed - continue
                        }
                    }
                }
                catch (global::IBM.WMQ.MQException) { }
            }

            bool monitoringDisabledWarningShown = false;
            foreach (var q in queues)
            {
                // A queue with no status entry keeps its OldestMessageTime unchanged.
                if (!ageMap.TryGetValue(q.Name, out int age))
                    continue;

                if (age >= 0)
                {
                    // The age is in seconds and is converted to a point in time. For example, an
                    // age of 90 gives the current UTC time minus 90 seconds.
                    q.OldestMessageTime = DateTime.UtcNow - TimeSpan.FromSeconds(age);
                }
                else if (age == -1 && !monitoringDisabledWarningShown)
                {
                    // An age of -1 is taken as monitoring being off, and the warning is logged
                    // once per call. Other negative values are ignored.
                    _logger.LogWarning("Queue monitoring (MONQ) is disabled. Enable with: ALTER QMGR MONQ(MEDIUM)");
                    monitoringDisabledWarningShown = true;
                }
            }

            // The count is of ageMap entries, which can include wildcard matches beyond the
            // non-empty queues.
            _logger.LogInformation("[{Manager}] ║ Message age: Retrieved for {Count} queues",
                config.Manager, ageMap.Count);
        }
        catch (Exception ex)
        {
            // Any exception here, cancellation included, is logged as a warning and swallowed.
            // Discovery still returns its queues, with ages only where the apply loop had already
            // set them.
            _logger.LogWarning(ex, "Failed to get message ages - continuing without age data");
        }
        finally
        {
            try { agent?.Disconnect(); } catch { }
            try { qm?.Disconnect(); } catch { }
        }
    }

    /// <summary>
    /// Asks for the status of one exact name. Each reply with a non-negative age sets the
    /// oldest-message time, and every error is swallowed so the single-queue lookup never fails
    /// over an age.
    /// </summary>
    private void PopulateSingleQueueAge(global::IBM.WMQ.PCF.PCFMessageAgent agent, QueueInfo queue, QueueManager config)
    {
        try
        {
            var request = new global::IBM.WMQ.PCF.PCFMessage(global::IBM.WMQ.MQC.MQCMD_INQUIRE_Q_STATUS);
            request.AddParameter(global::IBM.WMQ.MQC.MQCA_Q_NAME, queue.Name);
            request.AddParameter(global::IBM.WMQ.MQC.MQIACF_Q_STATUS_ATTRS, new[] { global::IBM.WMQ.MQC.MQIACF_OLDEST_MSG_AGE });

            var responses = agent.Send(request);
            foreach (var resp in responses)
            {
                int age = MQPcfHelper.SafeGetInt(resp, global::IBM.WMQ.MQC.MQIACF_OLDEST_MSG_AGE);
                if (age >= 0)
                {
                    queue.OldestMessageTime = DateTime.UtcNow - TimeSpan.FromSeconds(age);
                }
            }
        }
        catch { }
    }

    /// <summary>
    /// Names-only inquiry filtered by queue type. Errors are not caught here, so a failure ends
    /// discovery through GetQueuesAsync's handlers.
    /// </summary>
    private static string[] InquireQueueNames(global::IBM.WMQ.PCF.PCFMessageAgent agent, string pattern, int queueType)
    {
        var request = new global::IBM.WMQ.PCF.PCFMessage(global::IBM.WMQ.MQC.MQCMD_INQUIRE_Q_NAMES);
        request.AddParameter(global::IBM.WMQ.MQC.MQCA_Q_NAME, pattern);
        request.AddParameter(global::IBM.WMQ.MQC.MQIA_Q_TYPE, queueType);

        var responses = agent.Send(request);
        var names = new List<string>(capacity: 8192);

        foreach (var resp in responses)
        {
            // Each reply's list is read from MQCACF_Q_NAMES, falling back to MQCA_Q_NAME when that
            // parameter yields null.
            var list = resp.GetStringListParameterValue(global::IBM.WMQ.MQC.MQCACF_Q_NAMES) ??
                       resp.GetStringListParameterValue(global::IBM.WMQ.MQC.MQCA_Q_NAME);

            if (list != null)
            {
                foreach (var name in list)
                {
                    // Blank entries are dropped and the rest trimmed, so the ordinal sets in later
                    // phases compare names without surrounding spaces.
                    if (!string.IsNullOrWhiteSpace(name))
                    {
                        names.Add(name.Trim());
                    }
                }
            }
        }

        return names.ToArray();
    }

    /// <summary>
    /// Turns PCF inquiry replies into QueueInfo records appended to sink and returns how many it
    /// appended; Phase 4 relies on that count matching the additions. A reply that fails to map is
    /// skipped so the other replies are kept.
    /// </summary>
    private int MapQueueResponses(
        PCFMessage[] responses,
        QueueManager config,
        List<QueueInfo> sink,
        HashSet<string>? allowedNames,
        List<Regex> compiledFilters)
    {
        int count = 0;
        foreach (var resp in responses)
        {
            try
            {
                string name = MQPcfHelper.SafeGetString(resp, global::IBM.WMQ.MQC.MQCA_Q_NAME);
                if (string.IsNullOrEmpty(name)) continue;

                // The system and exclude rules are checked again because wildcard replies can
                // carry names that Phase 2 never saw.
                if (MQFilterHelper.IsSystemName(name, config) || MQFilterHelper.IsExcluded(name, compiledFilters))
                    continue;

                if (allowedNames != null && !allowedNames.Contains(name))
                    continue;

                int type = MQPcfHelper.SafeGetInt(resp, global::IBM.WMQ.MQC.MQIA_Q_TYPE);

                string? clusterName = null;
                bool isCluster = false;

                // The cluster name is read only for local queues, so other types are never treated
                // as clustered.
                if (type == global::IBM.WMQ.MQC.MQQT_LOCAL)
                {
                    clusterName = MQPcfHelper.SafeGetString(resp, global::IBM.WMQ.MQC.MQCA_CLUSTER_NAME);
                    isCluster = !string.IsNullOrEmpty(clusterName);
                }

                // Clustered local queues are dropped unless IncludeClusterQueues is set. Those
                // kept are recorded with the cluster queue type rather than the local one.
                if (isCluster && !config.IncludeClusterQueues)
                    continue;

                // Base queue name and base type are filled only for alias queues and are null for
                // every other type.
                sink.Add(new QueueInfo
                {
                    Name = name,
                    QueueType = isCluster ? global::IBM.WMQ.MQC.MQQT_CLUSTER : type,
                    CurrentDepth = MQPcfHelper.SafeGetInt(resp, global::IBM.WMQ.MQC.MQIA_CURRENT_Q_DEPTH),
                    MaxDepth = MQPcfHelper.SafeGetInt(resp, global::IBM.WMQ.MQC.MQIA_MAX_Q_DEPTH),
                    OpenInputCount = MQPcfHelper.SafeGetInt(resp, global::IBM.WMQ.MQC.MQIA_OPEN_INPUT_COUNT),
                    OpenOutputCount = MQPcfHelper.SafeGetInt(resp, global::IBM.WMQ.MQC.MQIA_OPEN_OUTPUT_COUNT),
                    Description = MQPcfHelper.SafeGetString(resp, global::IBM.WMQ.MQC.MQCA_Q_DESC),
                    GetInhibited = MQPcfHelper.SafeGetInt(resp, global::IBM.WMQ.MQC.MQIA_INHIBIT_GET) == global::IBM.WMQ.MQC.MQQA_GET_INHIBITED,
                    PutInhibited = MQPcfHelper.SafeGetInt(resp, global::IBM.WMQ.MQC.MQIA_INHIBIT_PUT) == global::IBM.WMQ.MQC.MQQA_PUT_INHIBITED,
                    BaseQueueName = type == global::IBM.WMQ.MQC.MQQT_ALIAS
                        ? MQPcfHelper.SafeGetString(resp, global::IBM.WMQ.MQC.MQCA_BASE_Q_NAME)
                        : null,
                    BaseQueueType = type == global::IBM.WMQ.MQC.MQQT_ALIAS
                        ? MQPcfHelper.SafeGetNullableInt(resp, global::IBM.WMQ.MQC.MQIA_BASE_TYPE)
                        : null,
                    IsClusterQueue = isCluster,
                    ClusterName = clusterName
                });
                count++;
            }
            catch { }
        }
        return count;
    }

    /// <summary>
    /// Builds the list of queue types to discover from the include flags, in a fixed order. An
    /// empty list stops discovery before any connection is opened.
    /// </summary>
    private static List<int> GetEnabledQueueTypes(QueueManager config)
    {
        var types = new List<int>();
        if (config.IncludeLocalQueues) types.Add(global::IBM.WMQ.MQC.MQQT_LOCAL);
        if (config.IncludeModelQueues) types.Add(global::IBM.WMQ.MQC.MQQT_MODEL);
        if (config.IncludeAliasQueues) types.Add(global::IBM.WMQ.MQC.MQQT_ALIAS);
        if (config.IncludeRemoteQueues) types.Add(global::IBM.WMQ.MQC.MQQT_REMOTE);
        return types;
    }

    private void LogNoQueueTypesWarning(QueueManager config)
    {
        _logger.LogWarning("╔═══ WARNING: No Queue Types Enabled ═══");
        _logger.LogWarning("║ Manager: {Manager}", config.Manager);
        _logger.LogWarning("║ Enable at least one: IncludeLocalQueues, IncludeAliasQueues, etc.");
        _logger.LogWarning("╚════════════════════════════════════════");
    }

    /// <summary>
    /// Logs the failing worker, the manager and the channel, together with the channel change
    /// command that the message suggests.
    /// </summary>
    private void LogConnectionLimitError(QueueManager config, int workerIdx)
    {
        _logger.LogCritical("╔═══ CRITICAL: Worker {Worker} Connection Limit (2059) ═══", workerIdx);
        _logger.LogCritical("║ Manager: {Manager}", config.Manager);
        _logger.LogCritical("║ Channel: {Channel}", config.Channel);
        _logger.LogCritical("║ FIX: ALTER CHANNEL({Channel}) CHLTYPE(SVRCONN) MAXINSTC({Limit})",
            config.Channel, 999999999);
        _logger.LogCritical("╚═════════════════════════════════════════════════════");
    }

    /// <summary>
    /// Logs the MQ reason code along with the explanation text that MQErrorHelper gives for it.
    /// </summary>
    private void LogDiscoveryError(QueueManager config, global::IBM.WMQ.MQException mqEx)
    {
        _logger.LogError("╔═══ ERROR: Queue Discovery Failed ({Reason}) ═══", mqEx.ReasonCode);
        _logger.LogError("║ Manager: {Manager}", config.Manager);
        _logger.LogError("║ WHY: {Details}", MQErrorHelper.GetErrorDetails(mqEx.ReasonCode));
        _logger.LogError("╚═════════════════════════════════════════════════════");
    }
}
