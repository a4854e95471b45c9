/*
 * Discovers the queues of one queue manager and stamps each with the time of its oldest message.
 * It works in two passes, each of which spreads name prefixes over parallel workers. The first
 * pass runs once per connectable queue type and sends a PCF queue inquiry for every prefix,
 * collecting the mapped queues into one shared dictionary keyed by queue name. The second pass
 * sends a status inquiry per prefix over a separately computed prefix set and copies
 * oldest-message ages onto the queues already found. Every worker opens and closes its own
 * connection, so the channel must allow that many concurrent instances.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using IBM.WMQ;
using IBM.WMQ.PCF;
using Gallerel.Agent.IBM.Models;
using Gallerel.Agent.IBM.Models.Settings;

namespace Gallerel.Agent.IBM.Services;

/// <summary>
/// MQ queue discovery service that handles queue enumeration and information retrieval.
/// </summary>
public partial class IBMMQConnectionService : IDisposable
{
    /// <summary>
    /// Core method to discover queues using PCF commands split across parallel prefix groups.
    /// Each worker opens its own connection and sends one inquiry per prefix in its group.
    /// After discovery, runs prefix-parallel INQUIRE_Q_STATUS (oldest message age) queries.
    /// </summary>
    public async Task<List<QueueInfo>> DiscoverAllQueuesAsync(QueueManager config, CancellationToken ct)
    {
        _logger.LogInformation("╔═══════════════════════════════════════════════════════════════");
        _logger.LogInformation("║ [{Manager}] QUEUE DISCOVERY - Starting queue sweep", config.Manager);
        // The advised MAXINSTC floor is the worker setting plus two, so 8 configured workers
        // produce a hint of 16 or more only if set that high, e.g. 8 gives 10.
        _logger.LogInformation("║ Parallel PCF: {Workers} workers (Ensure SVRCONN channel '{Channel}' MAXINSTC >= {MinRequired})",
            config.MaxParallelPcfConnections, config.Channel, config.MaxParallelPcfConnections + 2);
        _logger.LogInformation("╚═══════════════════════════════════════════════════════════════");

        // The whole sweep runs on the thread pool with the caller's token, so a token already
        // cancelled before start yields a cancelled task instead of running any phase.
        return await Task.Run(async () =>
        {
            // Connectable queues - these are the types that can be monitored and consumed
            var connectableQueueTypes = new[]
            {
                MQC.MQQT_LOCAL,       // Local queue
                MQC.MQQT_MODEL,       // Model queue (dynamic)
                MQC.MQQT_CLUSTER,     // Cluster queue
                MQC.MQQT_ALIAS        // Alias queue (targets connectable queues)
            };

            // Shared collections for parallel workers
            var results = new ConcurrentDictionary<string, QueueInfo>();
            // Exclusion patterns are compiled once and shared by every discovery worker and by the
            // status pass.
            var compiledFilters = CompileFilters(config.ExcludedQueuePatterns);

            // PHASE 1: Discover connectable queues per type using prefix-parallel workers
            foreach (var qType in connectableQueueTypes)
            {
                // The type name is only used in the log line below.
                var queueTypeName = GetQueueTypeName(qType);
                _logger.LogInformation("[{Manager}] Discovering {Type} queues using prefix-parallel + pagination...",
                    config.Manager, queueTypeName);

                // Attributes requested for each queue returned by the inquiry; the array is
                // rebuilt per type with identical contents.
                var qAttrs = new[]
                {
                    MQC.MQCA_Q_NAME,
                    MQC.MQCA_Q_DESC,
                    MQC.MQIA_Q_TYPE,
                    MQC.MQIA_CURRENT_Q_DEPTH,
                    MQC.MQIA_MAX_Q_DEPTH,
                    MQC.MQIA_OPEN_INPUT_COUNT,
                    MQC.MQIA_OPEN_OUTPUT_COUNT,
                    MQC.MQIA_INHIBIT_GET,
                    MQC.MQIA_INHIBIT_PUT,
                    MQC.MQIA_SHAREABILITY,
                    MQC.MQCA_BACKOUT_REQ_Q_NAME,
                    MQC.MQIA_USAGE,
                    MQC.MQIA_BACKOUT_THRESHOLD
                };

                // Generate prefix groups — split by length, then by second char if needed
                var prefixGroups = GeneratePrefixes(GetPrefixParallelism(config));
                // Because the partition key is index modulo the prefix count, every index lands in
                // its own group, so each worker ends up with exactly one prefix and the worker
                // count equals the prefix count; with no prefixes the partition list is empty and
                // the type is skipped.
                var parallelism = prefixGroups.Count;
                _logger.LogDebug("[{Manager}] Discovery using {Count} prefix groups: [{Prefixes}]",
                    config.Manager, parallelism, string.Join(", ", prefixGroups));

                // A fresh case-insensitive name set is made per queue type and passed into every
                // worker's mapping call for that type.
                var expectedNames = new System.Collections.Generic.HashSet<string>(StringComparer.OrdinalIgnoreCase);

                // These totals are combined with Interlocked.Add in each worker's finally block.
                int totalProcessed = 0;
                int totalErrors = 0;

                // Round-robin assign prefixes to workers
                var workerPartitions = prefixGroups
                    .Select((p, i) => new { index = i, prefix = p })
                    .GroupBy(x => x.index % parallelism)
                    .Select(g => g.Select(x => x.prefix).ToList())
                    .Where(g => g.Count > 0)
                    .ToList();

                // Each worker is a thread-pool task bound to the token; it handles its prefixes
                // one after another over a single connection.
                var workerTasks = workerPartitions.Select((partition, workerIdx) => Task.Run(() =>
                {
                    var workerStopwatch = Stopwatch.StartNew();
                    var processed = 0;
                    var errored = 0;
                    MQQueueManager? connection = null;
                    PCFMessageAgent? pcfAgent = null;

                    try
                    {
                        // Each worker opens ONE connection reused across its prefix group
                        connection = CreateConnectionSync(config);
                        pcfAgent = new PCFMessageAgent(connection);

                        // A non-positive PollTimeout falls back to 110 seconds for the PCF agent's
                        // wait.
                        SetWaitIntervalSeconds(pcfAgent, config.PollTimeout > 0 ? config.PollTimeout : 110);

                        foreach (var prefix in partition)
                        {
                            // Cancellation is checked between prefixes outside the per-prefix try,
                            // so it reaches the outer catch, is logged as a fatal worker error and
                            // rethrown.
                            ct.ThrowIfCancellationRequested();

                            try
                            {
                                // The prefix is sent as the queue name and the type as a filter,
                                // so each inquiry returns only queues of the current type that the
                                // manager matches against that name.
                                var inquireQ = new PCFMessage(MQC.MQCMD_INQUIRE_Q);
                                inquireQ.AddParameter(MQC.MQCA_Q_NAME, prefix);
                                inquireQ.AddParameter(MQC.MQIA_Q_TYPE, qType);
                                inquireQ.AddParameter(MQC.MQIACF_Q_ATTRS, qAttrs);

                                // Worker's single connection is reused
                                var response = pcfAgent.Send(inquireQ);
                                var queues = new List<QueueInfo>();
                                // The mapper fills a per-prefix list and returns the count that is
                                // added to this worker's processed total.
                                var count = MapQueueResponses(response, config, queues, expectedNames, compiledFilters);

                                foreach (var queue in queues)
                                {
                                    // TryAdd keeps the first entry for a name, so if the same name
                                    // arrives from another prefix or another queue type, the
                                    // earlier QueueInfo wins.
                                    results.TryAdd(queue.Name, queue);
                                }
                                processed += count;
                            }
                            catch (MQException ex) when (ex.ReasonCode == 2085)
                            {
                                // 2085 = No matching objects for prefix
                                // Empty results are valid for a prefix
                            }
                            catch (MQException ex) when (ex.ReasonCode == 3033)
                            {
                                // This reason code is counted as an error but not logged, and the
                                // worker moves on to its next prefix.
                                errored++;
                            }
                            catch (MQException ex) when (ex.ReasonCode == 2059)
                            {
                                // Reason 2059 is treated as fatal: after this banner it is
                                // rethrown, logged again by the outer catch, and fails the WhenAll
                                // below, which stops the remaining queue types and skips the
                                // status pass.
                                _logger.LogCritical("╔═══ CRITICAL: Worker {Worker} Connection Limit (2059) ═══", workerIdx);
                                _logger.LogCritical("║ Manager: {Manager}", config.Manager);
                                _logger.LogCritical("║ Channel: {Channel}", config.Channel);
                                _logger.LogCritical("║ Required Workers: {Workers}", config.MaxParallelPcfConnections);
                                _logger.LogCritical("║");
                                _logger.LogCritical("║ WHY:");
                                _logger.LogCritical("║   SVRCONN channel MAXINSTC limit too low");
                                _logger.LogCritical("║   Parallel PCF workers cannot connect");
                                _logger.LogCritical("║   MQ Error: MQRC_Q_MGR_NOT_AVAILABLE (2059)");
                                _logger.LogCritical("║");
                                _logger.LogCritical("║ FIX (Choose one):");
                                _logger.LogCritical("║   OPTION 1: Increase channel limit (BEST)");
                                _logger.LogCritical("║     Display current:");
                                _logger.LogCritical("║       DISPLAY CHANNEL({Channel}) MAXINSTC", config.Channel);
                                _logger.LogCritical("║     Increase limit:");
                                _logger.LogCritical("║       ALTER CHANNEL({Channel}) CHLTYPE(SVRCONN) MAXINSTC({IBMMQConstants.UnlimitedMaxInstc})", config.Channel, IBMMQConstants.UnlimitedMaxInstc);
                                _logger.LogCritical("║");
                                _logger.LogCritical("║   OPTION 2: Reduce worker count");
                                _logger.LogCritical("║     Edit appsettings.json:");
                                _logger.LogCritical("║       \"MaxParallelPcfConnections\": 4");
                                _logger.LogCritical("║     (Current: {Current})", config.MaxParallelPcfConnections);
                                _logger.LogCritical("╚═════════════════════════════════════════════════════");
                                throw;
                            }
                            catch (MQException ex)
                            {
                                // Other MQ failures only cost this prefix; the worker logs and
                                // continues with the rest of its partition.
                                errored++;
                                _logger.LogError("[{Manager}] Worker {Worker} MQ Error on prefix '{Prefix}': {Error}",
                                    config.Manager, workerIdx, prefix, ex.Message);
                            }
                            catch (Exception ex)
                            {
                                errored++;
                                _logger.LogError("[{Manager}] Worker {Worker} error on prefix '{Prefix}': {Error}",
                                    config.Manager, workerIdx, prefix, ex.Message);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Reached when the connection cannot be made, when cancellation is
                        // observed, or when a 2059 is rethrown; the exception is always rethrown
                        // after logging.
                        _logger.LogError("╔═══ ERROR: Worker {Worker} Fatal Error ═══", workerIdx);
                        _logger.LogError("║ Error: {Message}", ex.Message);
                        _logger.LogError("╚═════════════════════════════════════════");
                        _logger.LogError(ex, "Exception details");
                        throw;
                    }
                    finally
                    {
                        // The agent is disconnected before the connection, and each step swallows
                        // its own failure so cleanup and the counter updates still run after an
                        // error.
                        try { pcfAgent?.Disconnect(); } catch { }
                        try { if (connection?.IsConnected == true) connection.Disconnect(); } catch { }

                        Interlocked.Add(ref totalProcessed, processed);
                        Interlocked.Add(ref totalErrors, errored);
                    }
                }, ct));

                // WhenAll waits for every worker of this type even if one fails, then rethrows, so
                // types are processed strictly one after another.
                await Task.WhenAll(workerTasks);
            }

            // PHASE 2: Query all queue statuses with SEPARATE prefix-parallel pass
            // DECISION: Status queries use a DIFFERENT prefix split than discovery
            await QueryQueueStatusesSeparatelyAsync(config, results, compiledFilters, ct);

            // Snapshot taken after both passes, so status ages are already applied to these
            // objects.
            var finalResults = results.Values.ToList();

            _logger.LogInformation("╔═══════════════════════════════════════════════════════════════");
            _logger.LogInformation("║ [{Manager}] DISCOVERY SUMMARY", config.Manager);
            _logger.LogInformation("║ Total Queues: {Count}", finalResults.Count);
            // Idle, Reading and Writing require ThreadCount checks, while Both only needs both
            // open counts above zero.
            _logger.LogInformation("║ Idle: {Idle} | Reading: {Reading} | Writing: {Writing} | Both: {Both}",
                finalResults.Where(q => q.ThreadCount == 0).Count(),
                finalResults.Where(q => q.ThreadCount > 0 && q.OpenInputCount > 0 && q.OpenOutputCount == 0).Count(),
                finalResults.Where(q => q.ThreadCount > 0 && q.OpenOutputCount > 0 && q.OpenInputCount == 0).Count(),
                finalResults.Where(q => q.OpenInputCount > 0 && q.OpenOutputCount > 0).Count());
            _logger.LogInformation("╚═══════════════════════════════════════════════════════════════");

            return finalResults;
        }, ct);
    }

    /// <summary>
    /// Query queue statuses with prefix-parallel workers.
    /// Status queries use their OWN prefix split (via GetStatusPrefixParallelism).
    /// Each worker receives a disjoint prefix group and sends INQUIRE_Q_STATUS for each prefix.
    /// </summary>
    private async Task QueryQueueStatusesSeparatelyAsync(
        QueueManager config,
        ConcurrentDictionary<string, QueueInfo> results,
        List<Regex>? compiledFilters,
        CancellationToken ct)
    {
        // Taken after all discovery workers have finished, so this is the final number of distinct
        // queue names found.
        var queueCount = results.Count;
        _logger.LogInformation("[{Manager}] Querying status for {Count} queues using prefix-parallel + pagination...",
            config.Manager, queueCount);

        // DECISION: Use a DIFFERENT prefix split for status queries than discovery
        var prefixGroups = GeneratePrefixes(GetStatusPrefixParallelism(config));
        // Same partitioning as discovery: one prefix per worker, so the number of status workers
        // equals the prefix count from the status parallelism setting.
        var statusParallelism = prefixGroups.Count;
        // Same fallback as discovery: a PollTimeout of zero or less becomes 110 seconds.
        var statusWaitSeconds = config.PollTimeout > 0 ? config.PollTimeout : 110;

        // Maps queue name to oldest message age in seconds; TryAdd keeps the first age reported
        // for a name.
        var ageMap = new ConcurrentDictionary<string, int>();
        int totalBatches = 0;
        int totalStatusErrors = 0;

        _logger.LogDebug("[{Manager}] Status query using {Count} prefix groups: [{Prefixes}]",
            config.Manager, statusParallelism, string.Join(", ", prefixGroups));

        // Round-robin assign prefixes to workers
        var workerPartitions = prefixGroups
            .Select((p, i) => new { index = i, prefix = p })
            .GroupBy(x => x.index % statusParallelism)
            .Select(g => g.Select(x => x.prefix).ToList())
            .Where(g => g.Count > 0)
            .ToList();

        // Unlike discovery workers, these have no outer catch, so a connection failure or
        // cancellation propagates straight to WhenAll after the finally block runs.
        var statusWorkerTasks = workerPartitions.Select((partition, workerIdx) => Task.Run(() =>
        {
            var batches = 0;
            var errored = 0;

            MQQueueManager? connection = null;
            PCFMessageAgent? pcfAgent = null;

            try
            {
                // Each status worker opens its own connection, separate from the discovery
                // connections that were already closed.
                connection = CreateConnectionSync(config);
                pcfAgent = new PCFMessageAgent(connection);

                SetWaitIntervalSeconds(pcfAgent, statusWaitSeconds);

                foreach (var prefix in partition)
                {
                    // Checked between prefixes outside the per-prefix try, so cancellation ends
                    // this worker instead of being counted as a prefix error.
                    ct.ThrowIfCancellationRequested();

                    try
                    {
                        // Only the oldest message age is requested, keeping each status response
                        // small.
                        var statusRequest = new PCFMessage(MQC.MQCMD_INQUIRE_Q_STATUS);
                        statusRequest.AddParameter(MQC.MQCA_Q_NAME, prefix);
                        statusRequest.AddParameter(MQC.MQIACF_Q_STATUS_ATTRS,
                            new[] { MQC.MQIACF_OLDEST_MSG_AGE });

                        var response = pcfAgent.Send(statusRequest);

                        foreach (var msg in response)
                        {
                            // A response message whose fields cannot be read is skipped without
                            // affecting the rest of the batch or the error count.
                            try
                            {
                                var name = SafeGetString(msg, MQC.MQCA_Q_NAME);
                                var age = SafeGetInt(msg, MQC.MQIACF_OLDEST_MSG_AGE);

                                // Messages without a name are dropped since there is no key to
                                // match them to a discovered queue.
                                if (!string.IsNullOrEmpty(name))
                                {
                                    ageMap.TryAdd(name, age);
                                }
                            }
                            catch
                            {
                                // Skip missing fields
                            }
                        }
                        // Counts prefixes whose send completed, including those whose messages
                        // were all skipped.
                        batches++;
                    }
                    catch (MQException ex) when (ex.ReasonCode == 2085)
                    {
                        // 2085 = No matching status queues for prefix
                    }
                    catch (MQException ex) when (ex.ReasonCode == 3033)
                    {
                        // Counted but not logged; the worker continues with any remaining
                        // prefixes.
                        errored++;
                    }
                    catch (MQException ex) when (ex.ReasonCode == 2059)
                    {
                        // As in discovery, 2059 is logged and rethrown, faulting WhenAll; ages
                        // already collected by other workers are then never applied.
                        _logger.LogCritical("╔═══ CRITICAL: Status Worker {Worker} Connection Limit (2059) ═══", workerIdx);
                        _logger.LogCritical("║ Manager: {Manager}", config.Manager);
                        _logger.LogCritical("║ Channel: {Channel}", config.Channel);
                        _logger.LogCritical("║ Required Workers: {Workers}", statusParallelism);
                        _logger.LogCritical("║");
                        _logger.LogCritical("║ WHY:");
                        _logger.LogCritical("║   SVRCONN channel MAXINSTC limit too low");
                        _logger.LogCritical("║   Status query workers cannot connect");
                        _logger.LogCritical("║   MQ Error: MQRC_Q_MGR_NOT_AVAILABLE (2059)");
                        _logger.LogCritical("║");
                        _logger.LogCritical("║ FIX:");
                        _logger.LogCritical("║   DISPLAY CHANNEL({Channel}) MAXINSTC", config.Channel);
                        _logger.LogCritical("║   ALTER CHANNEL({Channel}) CHLTYPE(SVRCONN) MAXINSTC({IBMMQConstants.UnlimitedMaxInstc})", config.Channel, IBMMQConstants.UnlimitedMaxInstc);
                        _logger.LogCritical("╚═════════════════════════════════════════════════════");
                        throw;
                    }
                    catch (Exception ex)
                    {
                        // Any other failure, including non-MQ exceptions from Send, only costs
                        // this prefix and is logged at debug level.
                        errored++;
                        _logger.LogDebug("[{Manager}] Status worker {Worker} error on prefix '{Prefix}': {Error}",
                            config.Manager, workerIdx, prefix, ex.Message);
                    }
                }
            }
            finally
            {
                // Cleanup mirrors discovery: agent first, then connection if still connected, each
                // failure swallowed so the counters are always added.
                try { pcfAgent?.Disconnect(); } catch { }
                try { if (connection?.IsConnected == true) connection.Disconnect(); } catch { }

                Interlocked.Add(ref totalBatches, batches);
                Interlocked.Add(ref totalStatusErrors, errored);
            }
        }, ct));

        // Ages are applied only after every status worker has finished, so no queue is updated
        // while others are still writing to the age map.
        await Task.WhenAll(statusWorkerTasks);

        // Ages are in seconds relative to now; negative ages (MONQ off) leave OldestMessageTime unset.
        foreach (var queue in results.Values)
        {
            // Queues with no reported status or a negative age keep whatever OldestMessageTime
            // they already had.
            if (ageMap.TryGetValue(queue.Name, out var age) && age >= 0)
            {
                // UtcNow is read per queue; an age of 90 gives a time 90 seconds before that read.
                queue.OldestMessageTime = DateTime.UtcNow - TimeSpan.FromSeconds(age);
            }
        }

        // Placeholders fill by position: the count of answered prefixes appears as Processed, the
        // error total as Errors, and the prefix-group count as Batches.
        _logger.LogInformation("[{Manager}] Status query complete: {Processed} objects processed, {Errors} errors across {Batches} batches",
            config.Manager, totalBatches, totalStatusErrors, statusParallelism);
    }
}
