/*
 * Discovers the queues of one queue manager for each enabled queue type and, when configured,
 * stamps non-empty queues with the time of their oldest message. For each type it lists names with
 * a wildcard query and drops excluded and duplicate names. It then turns the survivors into
 * wildcard patterns that are dealt round-robin to parallel fetch workers, and fetches any names
 * the workers missed one at a time on the shared discovery agent. The optional status sweep
 * repeats the pattern-and-worker scheme on a second connection, fills a name-to-age map, queries
 * misses individually and converts the ages to timestamps. MQ failures during discovery yield an
 * empty list, while failures in the status sweep only log a warning and keep the discovered
 * queues.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IBM.WMQ;
using IBM.WMQ.PCF;
using Microsoft.Extensions.Logging;
using Gallerel.Agent.IBM.Models;
using Gallerel.Agent.IBM.Models.Settings;

namespace Gallerel.Agent.IBM.Services
{
    /// <summary>
    /// Manages IBM MQ connections optimized for high-performance parallel queue discovery
    /// Each method creates its own connection for thread-safety in parallel polling scenarios
    /// </summary>
    public partial class IBMMQConnectionService : IDisposable
    {
        /// <summary>
        /// Discover all queues of the enabled queue types, fetch their attributes in parallel
        /// LCP wildcard batches and optionally enrich non-empty queues with oldest message age.
        /// </summary>
        private async Task<List<QueueInfo>> DiscoverQueuesCoreAsync(IBMMQConfig config, CancellationToken ct)
        {
            // Pre-sized accumulator shared by every queue type; it is also what gets returned
            // unchanged when no type is enabled.
            var allQueues = new List<QueueInfo>(4096);
            // Start of the whole run, used only for the total duration in the completion banner.
            var discoveryStart = DateTime.UtcNow;

            // The order of the checks below fixes the processing order of types: local, model,
            // alias, then remote.
            var queueTypes = new List<int>();
            if (config.IncludeLocalQueues)
            {
                queueTypes.Add(MQC.MQQT_LOCAL);
            }
            if (config.IncludeModelQueues)
            {
                queueTypes.Add(MQC.MQQT_MODEL);
            }
            if (config.IncludeAliasQueues)
            {
                queueTypes.Add(MQC.MQQT_ALIAS);
            }
            if (config.IncludeRemoteQueues)
            {
                queueTypes.Add(MQC.MQQT_REMOTE);
            }

            // With no type enabled the method returns before opening any connection, so no MQ
            // error or cancellation can arise on this path.
            if (queueTypes.Count == 0)
            {
                _logger.LogWarning("╔═══ WARNING: No Queue Types Enabled ═══");
                _logger.LogWarning("║ Manager: {Manager}", config.Manager);
                _logger.LogWarning("║");
                _logger.LogWarning("║ WHY:");
                _logger.LogWarning("║   All queue type flags are disabled in configuration");
                _logger.LogWarning("║   Cannot discover any queues");
                _logger.LogWarning("║");
                _logger.LogWarning("║ Current Settings:");
                _logger.LogWarning("║   IncludeLocalQueues: {Local}", config.IncludeLocalQueues);
                _logger.LogWarning("║   IncludeAliasQueues: {Alias}", config.IncludeAliasQueues);
                _logger.LogWarning("║   IncludeRemoteQueues: {Remote}", config.IncludeRemoteQueues);
                _logger.LogWarning("║   IncludeModelQueues: {Model}", config.IncludeModelQueues);
                _logger.LogWarning("║   IncludeClusterQueues: {Cluster}", config.IncludeClusterQueues);
                _logger.LogWarning("║");
                _logger.LogWarning("║ FIX:");
                _logger.LogWarning("║   Edit appsettings.json, enable at least one:");
                _logger.LogWarning("║   \"IncludeLocalQueues\": true,  (RECOMMENDED)");
                _logger.LogWarning("║   \"IncludeAliasQueues\": true,");
                _logger.LogWarning("║   \"IncludeRemoteQueues\": true,");
                _logger.LogWarning("║   \"IncludeModelQueues\": false,");
                _logger.LogWarning("║   \"IncludeClusterQueues\": false");
                _logger.LogWarning("╚════════════════════════════════════════");
                return allQueues;
            }

            // A null filter list is replaced by an empty one, so compiling and the per-name check
            // always receive a list.
            var compiledFilters = CompileExcludeFilters(config.ExcludeFilters ?? new List<ExcludeFilter>());

            // Declared outside the try so the finally block can disconnect whatever was opened,
            // even when creating the agent or the first query throws.
            QueueManager? queueManager = null;
            PCFMessageAgent? agent = null;
            int totalNamesFound = 0;
            int totalFiltered = 0;
            int totalFetched = 0;

            try
            {
                // This connection and agent serve the name queries and the Phase 4 individual
                // fetches for every type, and they stay open through the status sweep. The
                // parallel workers are handed the config, not this agent.
                queueManager = CreateConnectionSync(config);
                agent = new PCFMessageAgent(queueManager);
                // A PollTimeout of zero or less falls back to 110 seconds of wait on PCF replies.
                var waitSeconds = config.PollTimeout > 0 ? config.PollTimeout : 110;
                SetWaitIntervalSeconds(agent, waitSeconds);

                // The same attribute selector array is passed to both the batched workers and the
                // individual reconciliation fetch, so both paths request identical attributes.
                var qAttrs = new int[] { 2016, 20, 2013, 3, 15, 17, 18, 9, 10, 2002, 193, 2029 };

                foreach (var qType in queueTypes)
                {
                    // A cancellation thrown here, or anywhere in discovery outside the status
                    // sweep, reaches the caller as an OperationCanceledException rather than an
                    // empty list.
                    ct.ThrowIfCancellationRequested();

                    // Per-type timer; it covers the name query, filtering, fetching and
                    // reconciliation for this type.
                    var typeStart = DateTime.UtcNow;
                    var typeName = GetQueueTypeName(qType);
                    int fetchedCount = 0;

                    _logger.LogInformation("[{Manager}] ╔═══ Starting {QType} queues ═══", config.Manager, typeName);

                    // Phase 1: name query
                    var nameQueryStart = DateTime.UtcNow;
                    // A single "*" query returns every name of this type, before exclusion filters
                    // are applied.
                    string[] names = InquireQueueNames(agent, "*", qType);
                    double nameQuerySeconds = (DateTime.UtcNow - nameQueryStart).TotalSeconds;
                    totalNamesFound += names.Length;
                    _logger.LogInformation("[{Manager}] ║ Phase 1 (name query): {Count} names in {Seconds:F2}s",
                        config.Manager, names.Length, nameQuerySeconds);

                    // Phase 2: filtering
                    var filterStart = DateTime.UtcNow;
                    // Filtering runs before de-duplication, and both reductions count as filtered:
                    // 500 names with 40 excluded and 3 repeated leave 457 kept and 43 filtered
                    // out.
                    string[] filteredNames = names
                        .Where(name => IsQueueIncluded(name, compiledFilters))
                        .Distinct(StringComparer.Ordinal)
                        .ToArray();
                    double filterSeconds = (DateTime.UtcNow - filterStart).TotalSeconds;
                    totalFiltered += names.Length - filteredNames.Length;
                    _logger.LogInformation("[{Manager}] ║ Phase 2 (filtering): {Filtered} kept, {Excluded} filtered out in {Seconds:F2}s",
                        config.Manager, filteredNames.Length, names.Length - filteredNames.Length, filterSeconds);

                    // A type whose names are all excluded skips pattern building and workers
                    // entirely and adds nothing to totalFetched.
                    if (filteredNames.Length == 0)
                    {
                        _logger.LogInformation("[{Manager}] ╚═══ {QType}: 0 queues (all filtered) - SKIPPED ═══", config.Manager, typeName);
                        continue;
                    }

                    // Phase 3: LCP wildcard batching
                    _logger.LogInformation("[{Manager}] ║ Phase 3 (LCP wildcard batching): Fetching {Count} queues using trie-based batching",
                        config.Manager, filteredNames.Length);

                    var fetchStart = DateTime.UtcNow;
                    // expectedNames is handed to every worker and later compared with what came
                    // back, so it must hold exactly the filtered, de-duplicated names.
                    var expectedNames = new HashSet<string>(filteredNames, StringComparer.Ordinal);
                    var fetchedNames = new HashSet<string>(StringComparer.Ordinal);

                    // The builder receives its own copy of the set, separate from expectedNames,
                    // which the workers share.
                    List<string> patterns = BuildLcpWildcards(
                        new HashSet<string>(filteredNames, StringComparer.Ordinal),
                        config.LcpTargetGroupSize,
                        config.LcpMinPrefixLength,
                        config.LcpMaxWildcardGroups,
                        _logger);

                    // About one worker per ten patterns, capped by MaxParallelPcfConnections and
                    // never below one. With 45 patterns and a cap of 8 this gives 4 workers; with
                    // 3 patterns it gives 1.
                    var parallelism = Math.Min(config.MaxParallelPcfConnections, Math.Max(1, patterns.Count / 10));
                    _logger.LogInformation("Generated {Count} LCP wildcard patterns for {Total} queues, using {Workers} parallel workers",
                        patterns.Count, filteredNames.Length, parallelism);

                    // Keyed by queue name with ordinal comparison, so a queue matched by more than
                    // one pattern ends up as a single entry.
                    var results = new ConcurrentDictionary<string, QueueInfo>(StringComparer.Ordinal);
                    // Incremented only through the Interlocked callbacks the workers invoke,
                    // because several workers update it concurrently.
                    int totalProcessed = 0;
                    int totalErrors = 0;

                    // Patterns are dealt round-robin by index modulo the worker count. With 45
                    // patterns over 4 workers, worker 0 gets indices 0, 4, …, 44 (12 patterns) and
                    // workers 1 to 3 get 11 each.
                    var batches = patterns
                        .Select((pattern, index) => new { pattern, index })
                        .GroupBy(x => x.index % parallelism)
                        .Select(g => g.Select(x => x.pattern).ToList())
                        .ToList();

                    // Each batch becomes one worker task, and each worker opens its own connection
                    // from config. Workers write only into the concurrent results map and the
                    // counters.
                    var workerTasks = batches
                        .Select((batch, workerIndex) => FetchQueueBatchAsync(
                            config, batch, workerIndex, qType, qAttrs, expectedNames, compiledFilters, results,
                            () => Interlocked.Increment(ref totalProcessed),
                            () => Interlocked.Increment(ref totalErrors),
                            ct))
                        .ToList();

                    // Task.WhenAll throws once any worker fails, but by then every task has
                    // finished, so all faults can be gathered from the task list.
                    try
                    {
                        await Task.WhenAll(workerTasks);
                    }
                    catch (Exception)
                    {
                        // Only faulted tasks contribute errors here. A task that ended cancelled
                        // is not faulted, so it adds nothing to this list.
                        var workerErrors = workerTasks
                            .Where(t => t.IsFaulted)
                            .SelectMany(t => t.Exception?.InnerExceptions ?? Enumerable.Empty<Exception>())
                            .ToList();

                        // Running out of connections is reported as a queue manager that is not
                        // available. It is singled out so the log can point at the channel
                        // instance limit.
                        var connectionLimitError = workerErrors
                            .OfType<MQException>()
                            .FirstOrDefault(e => e.ReasonCode == MQC.MQRC_Q_MGR_NOT_AVAILABLE);

                        // The rethrown MQException lands in the MQException handler below, which
                        // logs it and returns an empty list for the whole discovery. The suggested
                        // minimum is the cap plus two, e.g. 10 for a cap of 8.
                        if (connectionLimitError != null)
                        {
                            _logger.LogError("[{Manager}] PARALLEL PCF FAILED: Connection limit reached. Run 'DISPLAY CHANNEL({Channel}) MAXINSTC' and increase to >= {Required}, or reduce MaxParallelPcfConnections in configuration.",
                                config.Manager, config.Channel, config.MaxParallelPcfConnections + 2);
                            throw connectionLimitError;
                        }

                        foreach (var error in workerErrors)
                        {
                            _logger.LogError(error, "Worker task failed");
                        }

                        // Any other worker failure aborts discovery through the generic handler
                        // below, which also returns an empty list, dropping queues already
                        // gathered for earlier types.
                        if (workerErrors.Count > 0)
                        {
                            throw new AggregateException("One or more parallel worker tasks failed", workerErrors);
                        }
                    }

                    // fetchedNames mirrors the keys of results, so its count equals results.Count
                    // and feeds both the PARTIAL status and the Phase 4 difference.
                    allQueues.AddRange(results.Values);
                    foreach (var name in results.Keys)
                    {
                        fetchedNames.Add(name);
                    }

                    // Phase 3 duration runs from pattern building through the end of the workers.
                    double fetchSeconds = (DateTime.UtcNow - fetchStart).TotalSeconds;
                    // The 0.001 second floor avoids dividing by zero on very fast runs. 2000
                    // queues in 4 s log as 500 q/sec.
                    double rate = results.Count / Math.Max(0.001, fetchSeconds);
                    _logger.LogInformation("[{Manager}] ║ Phase 3 complete: {Fetched}/{Expected} queues in {Sec:F2}s ({Workers} workers, {Rate:F0} q/sec, {Errors} errors) {Status}",
                        config.Manager, fetchedNames.Count, expectedNames.Count, fetchSeconds, parallelism, rate, totalErrors,
                        fetchedNames.Count == expectedNames.Count ? "✓" : "PARTIAL");

                    // Phase 4: reconciliation of queues missed by the wildcard batches
                    var missingNames = expectedNames.Except(fetchedNames, StringComparer.Ordinal).ToList();
                    // Missing names are expected names no worker returned. If patterns were empty,
                    // every name would land here and go through the individual path.
                    if (missingNames.Count > 0)
                    {
                        // The log shows at most ten missing names: 25 missing print ten names
                        // followed by "(and 15 more)".
                        string sample = string.Join(", ", missingNames.Take(10));
                        string more = missingNames.Count > 10 ? $" (and {missingNames.Count - 10} more)" : "";
                        _logger.LogWarning("[{Manager}] WARNING: Phase 3 missed {Count} queues - triggering Phase 4 reconciliation. Sample: {Sample}{More}",
                            config.Manager, missingNames.Count, sample, more);
                        _logger.LogInformation("[{Manager}] ║ Phase 4 (reconciliation): Fetching {Count} missing queues individually",
                            config.Manager, missingNames.Count);

                        var reconcileStart = DateTime.UtcNow;
                        // This runs sequentially on the shared discovery agent rather than on
                        // worker connections. The method receives allQueues to append to, and its
                        // return value is taken as the number reconciled.
                        int reconciled = FetchQueuesIndividually(agent, qType, qAttrs, missingNames, config, allQueues, ct, compiledFilters);
                        double reconcileSeconds = (DateTime.UtcNow - reconcileStart).TotalSeconds;
                        _logger.LogInformation("[{Manager}] ║ Phase 4 complete: reconciled {Reconciled}/{Expected} queues in {Seconds:F2}s {Status}",
                            config.Manager, reconciled, missingNames.Count, reconcileSeconds, reconciled == missingNames.Count ? "OK" : "PARTIAL");

                        // The per-type count adds the Phase 3 hits to the reconciled ones. It can
                        // fall short of expectedNames.Count when some individual fetches fail.
                        fetchedCount = fetchedNames.Count + reconciled;
                    }
                    else
                    {
                        _logger.LogInformation("[{Manager}] ║ Phase 4 (reconciliation): SKIPPED - all queues fetched in Phase 3", config.Manager);
                        fetchedCount = fetchedNames.Count;
                    }

                    // totalFetched sums the per-type counts, while the banner's Total Queues reads
                    // allQueues.Count directly.
                    totalFetched += fetchedCount;
                    double typeSeconds = (DateTime.UtcNow - typeStart).TotalSeconds;
                    _logger.LogInformation("[{Manager}] ╚═══ {QType}: SUCCESS - {Count} queues in {Seconds:F2}s ═══",
                        config.Manager, typeName, fetchedCount, typeSeconds);
                }

                // The success banner is logged before the status sweep, so it does not include the
                // time the sweep takes.
                TimeSpan discoveryDuration = DateTime.UtcNow - discoveryStart;
                _logger.LogInformation("╔═══════════════════════════════════════════════════════════════");
                _logger.LogInformation("║ [{Manager}] QUEUE DISCOVERY COMPLETE - SUCCESS", config.Manager);
                _logger.LogInformation("║ Total Queues: {Count} | Duration: {Secs:F1}s", allQueues.Count, discoveryDuration.TotalSeconds);
                _logger.LogInformation("║ Names Found: {Names} | Filtered: {Filtered} | Fetched: {Fetched}", totalNamesFound, totalFiltered, totalFetched);
                _logger.LogInformation("╚═══════════════════════════════════════════════════════════════");

                if (!config.IncludeMessageAge)
                {
                    _logger.LogInformation("[{Manager}] ║ Message age queries: DISABLED (IncludeMessageAge = false)", config.Manager);
                }

                // The sweep needs at least one discovered queue. This guarantee also keeps the
                // percentage below from dividing by zero.
                if (config.IncludeMessageAge && allQueues.Count > 0)
                {
                    // Declared outside the nested try blocks so the outer finally can close them
                    // when connection creation itself throws, a case the inner finally never
                    // reaches.
                    QueueManager? statusQueueManager = null;
                    PCFMessageAgent? statusAgent = null;

                    try
                    {
                        // The middle try catches every failure of the sweep, so discovered queues
                        // are still returned even when no age data could be obtained.
                        try
                        {
                            var statusStart = DateTime.UtcNow;
                            // A second connection is opened while the discovery connection is
                            // still held, so at this point two non-worker connections are open at
                            // once.
                            statusQueueManager = CreateConnectionSync(config);
                            statusAgent = new PCFMessageAgent(statusQueueManager);
                            var statusWaitSeconds = config.PollTimeout > 0 ? config.PollTimeout : 110;
                            SetWaitIntervalSeconds(statusAgent, statusWaitSeconds);

                            // Only the agent creation precedes this try. The inner finally
                            // therefore runs for the early return below as well as for errors
                            // raised during the sweep.
                            try
                            {
                                // Depth comes from the discovery fetch. Empty queues are never
                                // queried for status, and their OldestMessageTime is left as it
                                // was.
                                var nonEmptyQueues = allQueues.Where(q => q.CurrentDepth > 0).ToList();
                                // Returning here still passes through both finally blocks, so the
                                // status connection is closed. The sweep success log is skipped.
                                if (nonEmptyQueues.Count == 0)
                                {
                                    _logger.LogInformation("[{Manager}] ║ Queue status: SKIPPED - all {QueueCount} queues are empty (CurrentDepth = 0)",
                                        config.Manager, allQueues.Count);
                                    return allQueues;
                                }

                                // The reduction counts the empty share: 1000 queues with 150
                                // non-empty log 85.0%.
                                _logger.LogInformation("[{Manager}] ║ Smart filtering: {NonEmpty} non-empty queues out of {Total} total queues ({Percent:F1}% reduction)",
                                    config.Manager, nonEmptyQueues.Count, allQueues.Count,
                                    (allQueues.Count - nonEmptyQueues.Count) * 100d / allQueues.Count);

                                // Patterns are rebuilt from only the non-empty names, with the
                                // same LCP settings as discovery, so they usually differ from the
                                // discovery patterns.
                                var nonEmptyNames = new HashSet<string>(nonEmptyQueues.Select(q => q.Name), StringComparer.Ordinal);
                                List<string> statusPatterns = BuildLcpWildcards(
                                    nonEmptyNames,
                                    config.LcpTargetGroupSize,
                                    config.LcpMinPrefixLength,
                                    config.LcpMaxWildcardGroups,
                                    _logger);

                                // Same sizing rule as discovery: about one worker per ten
                                // patterns, capped by MaxParallelPcfConnections.
                                var statusParallelism = Math.Min(config.MaxParallelPcfConnections, Math.Max(1, statusPatterns.Count / 10));
                                _logger.LogInformation("[{Manager}] ║ Querying status with {PatternCount} patterns for {QueueCount} non-empty queues ({Workers} workers)",
                                    config.Manager, statusPatterns.Count, nonEmptyQueues.Count, statusParallelism);

                                var statusQueryStart = DateTime.UtcNow;
                                // Queue name to oldest-message age in seconds, filled concurrently
                                // by the status workers and later by the reconciliation loop.
                                var ageMap = new ConcurrentDictionary<string, int>(StringComparer.Ordinal);
                                int totalBatches = 0;
                                int totalStatusErrors = 0;

                                // Same round-robin split as discovery, pattern index modulo the
                                // worker count.
                                var statusBatches = statusPatterns
                                    .Select((pattern, index) => new { pattern, index })
                                    .GroupBy(x => x.index % statusParallelism)
                                    .Select(g => g.Select(x => x.pattern).ToList())
                                    .ToList();

                                // Each status worker receives the wait interval and the shared age
                                // map, and reports batches and errors through the Interlocked
                                // callbacks.
                                var statusTasks = statusBatches
                                    .Select((batch, workerIndex) => QueryStatusBatchAsync(
                                        config, batch, workerIndex, statusWaitSeconds, ageMap,
                                        () => Interlocked.Increment(ref totalBatches),
                                        () => Interlocked.Increment(ref totalStatusErrors),
                                        ct))
                                    .ToList();

                                // Unlike discovery, worker failures here do not abort the sweep.
                                // Queues whose batch failed are retried one by one below.
                                try
                                {
                                    await Task.WhenAll(statusTasks);
                                }
                                catch (Exception)
                                {
                                    // As in discovery, only faulted tasks supply errors; cancelled
                                    // tasks are not collected.
                                    var statusErrors = statusTasks
                                        .Where(t => t.IsFaulted)
                                        .SelectMany(t => t.Exception?.InnerExceptions ?? Enumerable.Empty<Exception>())
                                        .ToList();

                                    var connectionLimitError = statusErrors
                                        .OfType<MQException>()
                                        .FirstOrDefault(e => e.ReasonCode == MQC.MQRC_Q_MGR_NOT_AVAILABLE);

                                    // The rethrown connection-limit error is neither cancellation
                                    // nor an unknown-object error, so the generic handler at the
                                    // end of the sweep logs it, and discovery still returns its
                                    // queues.
                                    if (connectionLimitError != null)
                                    {
                                        _logger.LogError("[{Manager}] STATUS SWEEP FAILED: Connection limit reached.", config.Manager);
                                        throw connectionLimitError;
                                    }

                                    foreach (var error in statusErrors)
                                    {
                                        _logger.LogWarning(error, "Status worker task failed");
                                    }
                                }

                                // Query duration is measured before reconciliation and is used as
                                // the divisor for the logged rate.
                                double queryDuration = (DateTime.UtcNow - statusQueryStart).TotalSeconds;

                                // Reconcile queues that the batched sweep did not return
                                var missedStatusNames = nonEmptyQueues
                                    .Where(q => !ageMap.ContainsKey(q.Name))
                                    .Select(q => q.Name)
                                    .ToList();

                                // Every non-empty queue without an age, whether from a failed
                                // batch or a pattern that missed it, is queried individually on
                                // the status agent.
                                if (missedStatusNames.Count > 0)
                                {
                                    _logger.LogDebug("║ Status reconciliation: Querying {Count} queues individually (missed in batched sweep)", missedStatusNames.Count);

                                    var reconcileStart = DateTime.UtcNow;
                                    // Incremented once per response that yielded an age, so a
                                    // queue returning several responses counts more than once.
                                    int reconciledCount = 0;

                                    // Cancellation is checked before and after each request, so a
                                    // long list can be interrupted between queues.
                                    foreach (var queueName in missedStatusNames)
                                    {
                                        ct.ThrowIfCancellationRequested();
                                        try
                                        {
                                            // The request names one queue and asks only for the
                                            // oldest message age.
                                            var request = new PCFMessage(MQC.MQCMD_INQUIRE_Q_STATUS);
                                            request.AddParameter(MQC.MQCA_Q_NAME, queueName);
                                            request.AddParameter(MQC.MQIACF_Q_STATUS_ATTRS, new int[] { MQC.MQIACF_OLDEST_MSG_AGE });
                                            // Sent synchronously on the single status agent, so
                                            // the individual queries run one after another.
                                            PCFMessage[] responses = statusAgent.Send(request);
                                            ct.ThrowIfCancellationRequested();

                                            // When several responses arrive, the last one with a
                                            // readable age wins for that queue.
                                            foreach (var response in responses)
                                            {
                                                try
                                                {
                                                    // A response whose age cannot be read is skipped,
                                                    // and the queue stays absent from the map.
                                                    int age = SafeGetInt(response, MQC.MQIACF_OLDEST_MSG_AGE);
                                                    ageMap[queueName] = age;
                                                    reconciledCount++;
                                                }
                                                catch
                                                {
                                                }
                                            }
                                        }
                                        catch (OperationCanceledException)
                                        {
                                            // Cancellation is rethrown out of the loop. The
                                            // generic handler of the sweep then logs it as a
                                            // failed status query, and the discovered queues are
                                            // still returned.
                                            _logger.LogInformation("Status reconciliation cancelled at queue '{Queue}'", queueName);
                                            throw;
                                        }
                                        catch (MQException ex) when (ex.ReasonCode == MQC.MQRC_UNKNOWN_OBJECT_NAME)
                                        {
                                        }
                                        catch
                                        {
                                        }
                                    }

                                    double reconcileSeconds = (DateTime.UtcNow - reconcileStart).TotalSeconds;
                                    _logger.LogDebug("║ Status reconciliation: {Count}/{Total} queues retrieved in {Duration:F2}s",
                                        reconciledCount, missedStatusNames.Count, reconcileSeconds);
                                }

                                // Map ages onto the discovered queues
                                var mapStart = DateTime.UtcNow;
                                // Limits the MONQ banner to a single output per discovery run,
                                // whichever queue reports -1 first.
                                bool monqWarningLogged = false;

                                // Walks every discovered queue, but only those present in the age
                                // map are changed.
                                foreach (var queue in allQueues)
                                {
                                    if (ageMap.TryGetValue(queue.Name, out var age))
                                    {
                                        // A non-negative age sets the timestamp. -1 triggers the
                                        // MONQ banner once and leaves the timestamp unchanged, and
                                        // other negative values are ignored.
                                        if (age >= 0)
                                        {
                                            // The age is counted back from the current time, so an
                                            // age of 90 gives a timestamp 90 seconds before now.
                                            queue.OldestMessageTime = DateTime.UtcNow - TimeSpan.FromSeconds(age);
                                        }
                                        else if (age == -1 && !monqWarningLogged)
                                        {
                                            _logger.LogWarning("╔═══ WARNING: Queue Monitoring Disabled ═══");
                                            _logger.LogWarning("║ Manager: {Manager}", config.Manager);
                                            _logger.LogWarning("║");
                                            _logger.LogWarning("║ WHY:");
                                            _logger.LogWarning("║   MONQ (Queue Monitoring) is disabled");
                                            _logger.LogWarning("║   INQUIRE_Q_STATUS returned age = -1 for all queues");
                                            _logger.LogWarning("║");
                                            _logger.LogWarning("║ IMPACT:");
                                            _logger.LogWarning("║   • OldestMessageTime will be NULL");
                                            _logger.LogWarning("║   • Age-based threshold alerts disabled");
                                            _logger.LogWarning("║   • Cannot detect stuck/aging messages");
                                            _logger.LogWarning("║");
                                            _logger.LogWarning("║ HOW TO FIX:");
                                            _logger.LogWarning("║   1. Enable globally (RECOMMENDED):");
                                            _logger.LogWarning("║      ALTER QMGR MONQ(MEDIUM)");
                                            _logger.LogWarning("║");
                                            _logger.LogWarning("║   2. Or enable per-queue:");
                                            _logger.LogWarning("║      ALTER QLOCAL({QueueName}) MONQ(QMGR)", queue.Name);
                                            _logger.LogWarning("║");
                                            _logger.LogWarning("║   3. Verify:");
                                            _logger.LogWarning("║      DISPLAY QMGR MONQ");
                                            _logger.LogWarning("║");
                                            _logger.LogWarning("║   4. Refresh:");
                                            _logger.LogWarning("║      REFRESH QMGR TYPE(REPOSITORY)");
                                            _logger.LogWarning("╚══════════════════════════════════════════");
                                            monqWarningLogged = true;
                                        }
                                    }
                                }

                                // The map phase is timed separately from the query phase. The
                                // total covers the sweep from connection creation through mapping.
                                double mapSeconds = (DateTime.UtcNow - mapStart).TotalSeconds;
                                double totalStatusSeconds = (DateTime.UtcNow - statusStart).TotalSeconds;
                                // The count includes queues reconciled individually, while the
                                // divisor is only the batched query time. The 0.001 floor avoids
                                // division by zero.
                                double statusRate = ageMap.Count / Math.Max(0.001, queryDuration);
                                _logger.LogInformation("[{Manager}] ║ Queue status sweep: SUCCESS - {Count} queues in {Total:F2}s ({Workers} workers, {Batches} batches, {Rate:F0} q/sec, query={Query:F2}s, map={Map:F2}s)",
                                    config.Manager, ageMap.Count, totalStatusSeconds, statusParallelism, totalBatches, statusRate, queryDuration, mapSeconds);
                            }
                            finally
                            {
                                // Agent then queue manager, each in its own try, so a failed
                                // disconnect neither masks the sweep result nor skips the second
                                // close.
                                try
                                {
                                    statusAgent?.Disconnect();
                                }
                                catch
                                {
                                }
                                // The IsConnected check avoids disconnecting a queue manager that
                                // is already closed.
                                try
                                {
                                    if (statusQueueManager != null && statusQueueManager.IsConnected)
                                    {
                                        statusQueueManager.Disconnect();
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                        catch (MQException ex) when (ex.ReasonCode == MQC.MQRC_UNKNOWN_OBJECT_NAME)
                        {
                            // An unknown-object reason for the whole sweep is logged at debug
                            // level only. Queues keep their existing OldestMessageTime.
                            _logger.LogDebug("No queue status available (MQRC_UNKNOWN_OBJECT_NAME) - skipping oldest message age");
                        }
                        catch (Exception ex)
                        {
                            // Every other sweep failure, including connection limits and
                            // cancellation, ends here as a warning. Ages already mapped stay in
                            // place and the discovered list is still returned.
                            _logger.LogWarning("╔═══ WARNING: Queue Status Query Failed ═══");
                            _logger.LogWarning("║ Manager: {Manager}", config.Manager);
                            _logger.LogWarning("║ Operation: INQUIRE_Q_STATUS (age data)");
                            _logger.LogWarning("║");
                            _logger.LogWarning("║ WHY:");
                            _logger.LogWarning("║   Possible causes:");
                            _logger.LogWarning("║   • Permission denied (MQRC 2035)");
                            _logger.LogWarning("║   • MONQ disabled (returns age = -1)");
                            _logger.LogWarning("║   • Network timeout");
                            _logger.LogWarning("║");
                            _logger.LogWarning("║ IMPACT:");
                            _logger.LogWarning("║   OldestMessageTime will be NULL for affected queues");
                            _logger.LogWarning("║   Continuing in degraded mode...");
                            _logger.LogWarning("║");
                            _logger.LogWarning("║ FIX:");
                            _logger.LogWarning("║   If permission denied:");
                            _logger.LogWarning("║     setmqaut -m {Manager} -n '**' -t queue -p <user> +inq +dsp", config.Manager);
                            _logger.LogWarning("║     REFRESH SECURITY TYPE(AUTHSERV)");
                            _logger.LogWarning("║");
                            _logger.LogWarning("║   If MONQ disabled:");
                            _logger.LogWarning("║     ALTER QMGR MONQ(MEDIUM)");
                            _logger.LogWarning("╚══════════════════════════════════════════");
                            _logger.LogWarning(ex, "Exception details");
                        }
                    }
                    finally
                    {
                        // Runs whether or not the inner finally did. It also covers the case where
                        // creating the status connection threw before the inner try began, and any
                        // repeated disconnect failure is swallowed.
                        try
                        {
                            statusAgent?.Disconnect();
                        }
                        catch
                        {
                        }
                        try
                        {
                            if (statusQueueManager != null && statusQueueManager.IsConnected)
                            {
                                statusQueueManager.Disconnect();
                            }
                        }
                        catch
                        {
                        }
                    }
                }

                // Reached after a complete discovery, whether or not the status sweep succeeded.
                return allQueues;
            }
            catch (MQException mqex)
            {
                // MQ errors from the name queries, the Phase 4 fetches or a rethrown worker
                // connection-limit error all end here.
                _logger.LogError("╔═══ ERROR: Queue Discovery Failed ({Reason}) ═══", mqex.ReasonCode);
                _logger.LogError("║ Manager: {Manager}", config.Manager);
                _logger.LogError("║ MQ Error: {Message}", mqex.Message);
                _logger.LogError("║ Reason Code: {Reason}", mqex.ReasonCode);
                _logger.LogError("║ Completion Code: {Comp}", mqex.CompCode);
                _logger.LogError("║");
                _logger.LogError("║ WHY: {Details}", GetMqErrorDetails(mqex.ReasonCode));
                _logger.LogError("║");

                // Permission remediation lines are added only for the not-authorized reason code.
                if (mqex.ReasonCode == MQC.MQRC_NOT_AUTHORIZED)
                {
                    _logger.LogError("║ FIX:");
                    string[] remediation = GetPermissionRemediationForError(MQC.MQRC_NOT_AUTHORIZED, config.Manager, config.Username, null, null);
                    foreach (var line in remediation)
                    {
                        _logger.LogError("║   {Line}", line);
                    }
                }

                _logger.LogError("║");
                _logger.LogError("║ IMPACT: Returning empty queue list - monitoring continues");
                _logger.LogError("╚═════════════════════════════════════════════════════");
                // A new empty list is returned, so queues gathered for earlier types are
                // discarded.
                return new List<QueueInfo>();
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                // Only cancellation tied to this token propagates. Any other
                // OperationCanceledException falls through to the generic handler and yields an
                // empty list.
                throw;
            }
            catch (Exception ex)
            {
                // Covers the AggregateException from failed workers as well as any other non-MQ
                // failure.
                _logger.LogError("╔═══ ERROR: Queue Discovery Failed (Unexpected) ═══");
                _logger.LogError("║ Manager: {Manager}", config.Manager);
                _logger.LogError("║ Error: {Message}", ex.Message);
                _logger.LogError("║");
                _logger.LogError("║ IMPACT: Returning empty queue list - monitoring continues");
                _logger.LogError("╚═════════════════════════════════════════════════════");
                _logger.LogError(ex, "Exception details");
                return new List<QueueInfo>();
            }
            finally
            {
                // Runs on success, early return and every handler. The agent is closed before its
                // queue manager, and each step swallows its own failure.
                try
                {
                    agent?.Disconnect();
                }
                catch
                {
                }
                try
                {
                    // Skips disconnecting when creation failed or the manager is already closed.
                    if (queueManager != null && queueManager.IsConnected)
                    {
                        queueManager.Disconnect();
                    }
                }
                catch
                {
                }
            }
        }
    }
}
