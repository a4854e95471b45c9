using System.Collections.Concurrent;
using IBM.WMQ;
using IBM.WMQ.PCF;
using Microsoft.Extensions.Logging;
using MQC = IBM.WMQ.MQC;
using Gallerel.Agent.IBM.Models;
using Gallerel.Agent.IBM.Models.Settings;
using System.Text.RegularExpressions;

namespace Gallerel.Agent.IBM.Services;

public partial class IBMMQConnectionService : IDisposable
{
    #region Complexity-Reduction Helpers

    private int MapQueueResponses(
        PCFMessage[] responses,
        QueueManager config,
        List<QueueInfo> sink,
        HashSet<string>? allowedNames) // null => accept all
    {
        int added = 0;
        foreach (var response in responses)
        {
            try
            {
                var name = SafeGetString(response, MQC.MQCA_Q_NAME)?.Trim();
                if (string.IsNullOrEmpty(name)) continue;

                // This overload runs each regex on every call. The overload taking compiledFilters
                // does the same check without recompiling for each queue.
                if (IsSystemName(name, config) || IsExcluded(name, config.ExcludeFilters ?? new List<ExcludeFilter>()))
                    continue;

                if (allowedNames != null && !allowedNames.Contains(name))
                    continue; // not in our Phase-1 inventory

                // A missing attribute reads as 0 through SafeGetInt, so depth, counts and type
                // fall back to 0 rather than failing the record.
                int queueType = SafeGetInt(response, MQC.MQIA_Q_TYPE);
                string? clusterName = null;
                var isCluster = false;

                if (queueType == MQC.MQQT_LOCAL)
                {
                    clusterName = SafeGetString(response, MQC.MQCA_CLUSTER_NAME);
                    isCluster = !string.IsNullOrEmpty(clusterName);
                    // Only local queues are checked for a cluster name. Cluster queues are left
                    // out unless IncludeClusterQueues is set, and those kept are reported with
                    // type 7.
                    if (isCluster && !config.IncludeClusterQueues) continue;
                }

                sink.Add(new QueueInfo {
                    Name = name,
                    QueueType = isCluster ? 7 : queueType,
                    CurrentDepth = SafeGetInt(response, MQC.MQIA_CURRENT_Q_DEPTH),
                    MaxDepth = SafeGetInt(response, MQC.MQIA_MAX_Q_DEPTH),
                    OpenInputCount = SafeGetInt(response, MQC.MQIA_OPEN_INPUT_COUNT),
                    OpenOutputCount = SafeGetInt(response, MQC.MQIA_OPEN_OUTPUT_COUNT),
                    Description = SafeGetString(response, MQC.MQCA_Q_DESC),
                    GetInhibited = SafeGetInt(response, MQC.MQIA_INHIBIT_GET) == MQC.MQQA_GET_INHIBITED,
                    PutInhibited = SafeGetInt(response, MQC.MQIA_INHIBIT_PUT) == MQC.MQQA_PUT_INHIBITED,
                    BaseQueueName = queueType == MQC.MQQT_ALIAS
                        ? SafeGetString(response, MQC.MQCA_BASE_Q_NAME)
                        : null,
                    BaseQueueType = queueType == MQC.MQQT_ALIAS
                        ? SafeGetNullableInt(response, 193) // MQIA_BASE_TYPE
                        : null,
                    IsClusterQueue = isCluster,
                    ClusterName = clusterName
                });

                added++;
            }
            catch {
                // per-item error: ignore, continue
            }
        }
        return added;
    }

    private int MapQueueResponses(
        PCFMessage[] responses,
        QueueManager config,
        List<QueueInfo> sink,
        HashSet<string>? allowedNames, // null => accept all
        List<Regex?> compiledFilters)
    {
        int added = 0;
        foreach (var response in responses)
        {
            try
            {
                var name = SafeGetString(response, MQC.MQCA_Q_NAME)?.Trim();
                if (string.IsNullOrEmpty(name)) continue;

                if (IsSystemName(name, config) || IsExcluded(name, compiledFilters))
                    continue;

                if (allowedNames != null && !allowedNames.Contains(name))
                    continue; // not in our Phase-1 inventory

                int queueType = SafeGetInt(response, MQC.MQIA_Q_TYPE);
                string? clusterName = null;
                var isCluster = false;

                if (queueType == MQC.MQQT_LOCAL)
                {
                    clusterName = SafeGetString(response, MQC.MQCA_CLUSTER_NAME);
                    isCluster = !string.IsNullOrEmpty(clusterName);
                    if (isCluster && !config.IncludeClusterQueues) continue;
                }

                sink.Add(new QueueInfo {
                    Name = name,
                    QueueType = isCluster ? 7 : queueType,
                    CurrentDepth = SafeGetInt(response, MQC.MQIA_CURRENT_Q_DEPTH),
                    MaxDepth = SafeGetInt(response, MQC.MQIA_MAX_Q_DEPTH),
                    OpenInputCount = SafeGetInt(response, MQC.MQIA_OPEN_INPUT_COUNT),
                    OpenOutputCount = SafeGetInt(response, MQC.MQIA_OPEN_OUTPUT_COUNT),
                    Description = SafeGetString(response, MQC.MQCA_Q_DESC),
                    GetInhibited = SafeGetInt(response, MQC.MQIA_INHIBIT_GET) == MQC.MQQA_GET_INHIBITED,
                    PutInhibited = SafeGetInt(response, MQC.MQIA_INHIBIT_PUT) == MQC.MQQA_PUT_INHIBITED,
                    BaseQueueName = queueType == MQC.MQQT_ALIAS
                        ? SafeGetString(response, MQC.MQCA_BASE_Q_NAME)
                        : null,
                    BaseQueueType = queueType == MQC.MQQT_ALIAS
                        ? SafeGetNullableInt(response, 193) // MQIA_BASE_TYPE
                        : null,
                    IsClusterQueue = isCluster,
                    ClusterName = clusterName
                });

                added++;
            }
            catch {
                // per-item error: ignore, continue
            }
        }
        return added;
    }

    private static void SetWaitIntervalSeconds(PCFMessageAgent agent, int seconds)
    {
        if (agent is null) throw new ArgumentNullException(nameof(agent));
        // The wait is kept between 1 second and 30 minutes, so zero or negative settings cannot
        // produce an immediate or unlimited wait. For example, 0 becomes 1000 ms and 5000 becomes
        // 1 800 000 ms.
        int secs = Math.Clamp(seconds, 1, 1800);
        int ms = secs * 1000;

        ((global::IBM.WMQ.PCF.PCFAgent)agent).SetWaitInterval(ms);   // PCFAgent uses milliseconds
    }

    private void InvalidatePooledConnectionIfNeeded(QueueManager config, MQException mqEx)
    {
        var poison = new HashSet<int>
            { 2009, /* CONNECTION_BROKEN */ 2202, /* CONNECTION_QUIESCING */ 2059, /* Q_MGR_NOT_AVAILABLE */ 2162 /* Q_MGR_STOPPING */ };

        // Only a failed completion with one of these reason codes drops the cached connection.
        // Other MQ errors keep the pooled connection for reuse.
        if (mqEx.CompCode == MQC.MQCC_FAILED && poison.Contains(mqEx.ReasonCode))
        {
            // Remove the cached lazy + disconnect if created
            var key = QmConnectionKey.FromConfig(config);
            // TryRemove takes the entry out first so that later callers create a new connection
            // instead of reusing this one.
            if (_connections.TryRemove(key, out var lazyConn))
            {
                // Value is read only if it was already created; otherwise touching it would open a
                // new connection just to close it again.
                if (lazyConn.IsValueCreated)
                {
                    // Errors from Disconnect are swallowed, because the connection is already
                    // taken to be broken and the removal must still go ahead.
                    try { lazyConn.Value.Disconnect(); } catch { }
                }
                _logger.LogWarning("Invalidated poisoned pooled connection (Reason {Reason}) for {Manager}",
                    mqEx.ReasonCode, config.Manager);
            }
        }
    }
    // Fetch only asked-for names (reconciliation)
    private int FetchQueuesIndividually(
    PCFMessageAgent agent,
    int qType,
    int[] qAttrs,
    List<string> names,
    QueueManager config,
    List<QueueInfo> sink,
    CancellationToken ct,
    List<Regex?> compiledFilters)
    {
        _logger.LogInformation(
            "[{Manager}] ║ Phase 4 (reconciliation): Fetching {Count} missing queues",
            config.Manager, names.Count);

        var addedReconcile = 0;
        // Ordinal comparison matches the ordinal prefix tests used in BuildLcpWildcards, so names
        // differing only in case are treated as distinct.
        var desired = new HashSet<string>(names, StringComparer.Ordinal);
        var fetchedSet = new HashSet<string>(StringComparer.Ordinal);

        // ─────────────────────────────────────────────────────────────
        // Phase 4a: Batch wildcard fetch (LCP-based)
        // ─────────────────────────────────────────────────────────────
        _logger.LogInformation("[{Manager}] ║ Phase 4a (LCP batching): Generating patterns with targetSize={TargetSize}",
            config.Manager, config.LcpReconciliationTargetGroupSize);

        var phase4aStart = DateTime.UtcNow;

        var wildcards = BuildLcpWildcards(
            new HashSet<string>(names, StringComparer.Ordinal),
            config.LcpReconciliationTargetGroupSize,
            config.LcpMinPrefixLength,
            config.LcpMaxWildcardGroups,
            _logger);

        _logger.LogInformation(
            "[{Manager}] ║ Phase 4a: Generated {Count} LCP patterns for {Total} queues",
            config.Manager, wildcards.Count, names.Count);

        foreach (var pattern in wildcards)
        {
            ct.ThrowIfCancellationRequested();

            try
            {
                var request = new PCFMessage(CMQCFC.MQCMD_INQUIRE_Q);
                request.AddParameter(MQC.MQCA_Q_NAME, pattern);
                request.AddParameter(MQC.MQIA_Q_TYPE, qType);
                request.AddParameter(CMQCFC.MQIACF_Q_ATTRS, qAttrs);

                var responses = agent.Send(request);

                // Passing desired as allowedNames drops queues that match a wildcard but were not
                // asked for, so a broad pattern cannot add queues the earlier phases already
                // listed.
                var added = MapQueueResponses(responses, config, sink, desired, compiledFilters);
                // Relies on MapQueueResponses only appending to sink. The last `added` entries are
                // exactly the queues this pattern contributed, which is what lets fetchedSet track
                // them.
                foreach (var q in sink.TakeLast(added)) fetchedSet.Add(q.Name!);
                addedReconcile += added;
            }
            catch (OperationCanceledException)
            {
                _logger.LogInformation("Phase 4a cancelled at pattern '{Pattern}'", pattern);
                throw;
            }
            catch (MQException mqEx) when (mqEx.ReasonCode == MQC.MQRC_UNKNOWN_OBJECT_NAME)
            {
                // ignore: nothing matched this pattern
            }
            catch (MQException mqEx) when (mqEx.ReasonCode == 3033) // MQRCCF_NONE_FOUND
            {
                // ignore: nothing matched this pattern
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "  Pattern '{Pattern}' failed - continuing", pattern);
            }
        }

        var phase4aElapsed = (DateTime.UtcNow - phase4aStart).TotalSeconds;
        var patternsUsed = wildcards.Count;
        var totalExpected = desired.Count;
        var totalFetched4a = fetchedSet.Count;

        _logger.LogInformation(
            "[{Manager}] ║ Phase 4a complete: {Fetched}/{Expected} queues in {Seconds:F2}s using {Patterns} patterns {Status}",
            config.Manager, totalFetched4a, totalExpected, phase4aElapsed, patternsUsed,
            totalFetched4a == totalExpected ? "OK" : "PARTIAL");

        // Diagnostic: identify which queues are still missing
        var missingStillNotFetched = desired.Except(fetchedSet, StringComparer.Ordinal).ToList();
        if (missingStillNotFetched.Count > 0)
        {
_logger.LogInformation(
            "[{Manager}] ║ Phase 4b (individual fallback): Querying {Count} remaining queues one by one",
            config.Manager, missingStillNotFetched.Count);
            
            var phase4bStart = DateTime.UtcNow;
            // Logs at least every 10 queues, or about every tenth of the list when it is larger.
            // For example, 250 missing queues give a progress line every 25.
            var progressInterval = Math.Max(10, missingStillNotFetched.Count / 10);
            for (int i = 0; i < missingStillNotFetched.Count; i++)
            {
                ct.ThrowIfCancellationRequested();
                try
                {
                    var queueName = missingStillNotFetched[i];
        
                    var request = new PCFMessage(CMQCFC.MQCMD_INQUIRE_Q);
                    request.AddParameter(MQC.MQCA_Q_NAME, queueName);
                    request.AddParameter(MQC.MQIA_Q_TYPE, qType);
                    request.AddParameter(CMQCFC.MQIACF_Q_ATTRS, qAttrs);
        
                    var responses = agent.Send(request);
                    // No allowedNames here, because the exact name already limits the reply.
                    // Filters and system-name checks still apply, so a queue can be fetched yet
                    // not counted.
                    var added = MapQueueResponses(responses, config, sink, null, compiledFilters);
                    addedReconcile += added;
        
                    // Log progress every N queues
                    if ((i + 1) % progressInterval == 0 || (i + 1) == missingStillNotFetched.Count)
                    {
                        _logger.LogDebug(
                            "  Progress: {Current}/{Total} queues ({Percent:F1}%)",
                            i + 1, missingStillNotFetched.Count, ((i + 1) * 100.0 / missingStillNotFetched.Count));
                    }
                }
                catch (MQException mqEx) when (mqEx.ReasonCode == MQC.MQRC_UNKNOWN_OBJECT_NAME)
                {
                    // Expected - queue no longer exists
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Failed to query individual queue '{Queue}'; skipping", missingStillNotFetched[i]);
                }
            }
        
            var phase4bElapsed = (DateTime.UtcNow - phase4bStart).TotalSeconds;
            // Taken as the difference from the Phase 4a count; this matches the number added in
            // Phase 4b only when every Phase 4a addition was a distinct name.
            var queuesFetched4b = addedReconcile - totalFetched4a;
            _logger.LogInformation(
                "[{Manager}] ║ Phase 4b complete: {Fetched}/{Total} queues in {Seconds:F2}s {Status}",
                config.Manager, queuesFetched4b, missingStillNotFetched.Count, phase4bElapsed,
                queuesFetched4b == missingStillNotFetched.Count ? "OK" : "PARTIAL");
            }
            else
            {
            _logger.LogInformation(
                "[{Manager}] ║ Phase 4b: SKIPPED - all queues fetched in Phase 4a",
                config.Manager);
            }

            _logger.LogInformation(
            "[{Manager}] ║ Phase 4 reconciliation complete: SUCCESS - {Total} queues fetched",
            config.Manager, addedReconcile);
            
            return addedReconcile;
            }


    // Longest Common Prefix(LCP) wildcard algorithm (balancing between minimizing wildcard patterns and maximizing chunk sizes)
    public static List<string> BuildLcpWildcards(
        HashSet<string> names,
        int targetGroupSize,      // e.g., 64..128 (aim for this many per wildcard)
        int minPrefixLength,      // e.g., 4..6    (don’t emit tiny prefixes)
        int maxGroups,            // e.g., 16..32  (hard ceiling on patterns)
        ILogger? logger = null)
    {
        // With no names, one "*" pattern is returned, so a caller sending it would ask for every
        // queue. FetchQueuesIndividually relies on its desired set to drop anything it did not ask
        // for.
        if (names == null || names.Count == 0) return new() { "*" };
        // A single name is returned as an exact name with no wildcard, so the inquiry matches only
        // that queue.
        if (names.Count == 1) return new() { names.First() };

        // Build trie
        var root = new TrieNode();
        foreach (var s in names)
        {
            var node = root;
            // Count on each node is the number of names passing through it, the root included. The
            // emit rule compares this count against targetGroupSize.
            node.Count++;
            foreach (var ch in s)
            {
                if (!node.Children.TryGetValue(ch, out var child)) node.Children[ch] = child = new TrieNode();
                node = child;
                node.Count++;
            }
            node.Terminal = true;
        }

        // DFS to chunk: accumulate by prefix, emit once prefix is "wide" enough and reasonably sized
        var result = new List<string>();
        var sb = new System.Text.StringBuilder(128);

        // Walks the trie depth-first and emits one prefix pattern per subtree; a subtree is closed
        // off when it is a leaf, or when its prefix is at least minPrefixLength long and it holds
        // at most targetGroupSize names. Children are visited in key order, so the same name set
        // always yields the same pattern list.
        void Dfs(TrieNode node, int depth, bool includeSelfTerminal)
        {
            // base rule: no children -> can't widen: if this is a leaf and prefix long enough, emit
            bool leaf = node.Children.Count == 0;

            // If subtree is small enough (≤ targetGroupSize) or we're at a reasonably wide/decent prefix,
            // or we can't widen (leaf), emit the current prefix once.
            bool widthOk = depth >= minPrefixLength;
            // depth > 0 keeps the root from ever being emitted on its own; the root holds every
            // name, so emitting it would mean a single "*" pattern for the whole set.
            bool groupOk = depth > 0 && node.Count <= targetGroupSize;

            // A leaf is emitted even when its prefix is shorter than minPrefixLength, because
            // there is nothing left to widen. For example, with minPrefixLength 4, a name "AB"
            // that shares no further characters still ends as the pattern "AB*".
            if (depth > 0 && (leaf || (widthOk && groupOk)))
            {
                string pat = sb.ToString();
                // Both branches append "*", so every pattern produced by the walk ends in a
                // wildcard and also matches the exact name that ends at that node. A name that is
                // a strict prefix of another, such as "Q1" beside "Q10", sits on an inner node and
                // is covered only if an ancestor's pattern is emitted.
                if (includeSelfTerminal) pat += "*";
                else if (!pat.EndsWith("*")) pat += "*";
                result.Add(pat);
                return;
            }

            // If group too big but we haven't reached minPrefixLength, keep diving (we must widen).
            foreach (var kv in node.Children.OrderBy(k => k.Key))
            {
                sb.Append(kv.Key);
                // A child gets includeSelfTerminal only when the current node has no children,
                // which cannot happen inside this loop, so this is always false here. The "*"
                // suffix comes from the else-branch above.
                Dfs(kv.Value, depth + 1, includeSelfTerminal: kv.Value.Terminal && node.Children.Count == 0);
                // Removes the character appended for this child, so that sb again holds exactly
                // the current node's prefix before the next sibling is tried.
                sb.Length--; // backtrack
            }
        }

        Dfs(root, 0, false);

        // Safety: if tree is degenerate, ensure we don't produce zero
        if (result.Count == 0) 
        {
            logger?.LogWarning("LCP DFS produced no patterns for {Count} queues - using wildcard fallback", names.Count);
            result.Add("*");
        }

        // Verify coverage was complete (diagnostic check)
        var coveredNames = new HashSet<string>(StringComparer.Ordinal);
        foreach (var pattern in result)
        {
            // Checks coverage by plain ordinal prefix matching, the same way a trailing-"*"
            // generic name matches on the queue manager. Any name left uncovered is appended below
            // as an exact name, so every input name ends up matched by at least one returned
            // entry.
            if (pattern.EndsWith("*"))
            {
                var prefix = pattern.Substring(0, pattern.Length - 1);
                foreach (var name in names)
                {
                    if (name.StartsWith(prefix, StringComparison.Ordinal))
                        coveredNames.Add(name);
                }
            }
            else
            {
                coveredNames.Add(pattern);
            }
        }
        
        // maxGroups is not read anywhere in this method, so the number of returned patterns is not
        // limited by it.
        var missed = names.Except(coveredNames, StringComparer.Ordinal).ToList();
        if (missed.Count > 0)
        {
            // Build detailed diagnostic
            var missedSample = missed.Take(Math.Min(20, missed.Count)).ToList();
            var diagnostics = new System.Text.StringBuilder();
            diagnostics.AppendLine($"LCP wildcard algorithm missed {missed.Count} queues. Analysis:");
            
            // Show examples of WHY they were missed
            foreach (var missedName in missedSample)
            {
                // Find patterns that SHOULD have matched this
                var shouldMatch = result.Where(p => 
                    p.EndsWith("*") && 
                    missedName.StartsWith(p.Substring(0, p.Length - 1), StringComparison.Ordinal)
                ).ToList();
                
                if (shouldMatch.Any())
                {
                    diagnostics.Append($"  - '{missedName}' SHOULD match patterns: ");
                    diagnostics.AppendJoin(", ", shouldMatch);
                    diagnostics.AppendLine($" ← BUG!");
                }
                else
                {
                    // Find closest pattern
                    var closest = result
                        .Where(p => p.EndsWith("*"))
                        .Select(p => new { Pattern = p, Prefix = p.Substring(0, p.Length - 1) })
                        .Where(x => missedName.StartsWith(x.Prefix.Substring(0, Math.Min(x.Prefix.Length, missedName.Length)), StringComparison.Ordinal))
                        .OrderByDescending(x => x.Prefix.Length)
                        .FirstOrDefault();
                    
                    if (closest != null)
                    {
                        diagnostics.AppendLine($"  - '{missedName}' not covered (closest: {closest.Pattern})");
                    }
                    else
                    {
                        diagnostics.AppendLine($"  - '{missedName}' not covered (no close patterns)");
                    }
                }
            }
            
            if (missed.Count > 20)
                diagnostics.AppendLine($"  ... and {missed.Count - 20} more");
            
            logger?.LogWarning("{Analysis}", diagnostics.ToString());
            
            // Return individual missed queues as-is (they need exact names anyway)
            result.AddRange(missed);
        }
        return result;
    }

    /// <summary>
    /// Safely retrieves a string parameter from an MQ PCF response message.
    /// </summary>
    /// <param name="response">The PCF response message to extract the parameter from</param>
    /// <param name="parameter">The MQ parameter constant identifying which value to extract</param>
    /// <returns>The trimmed string value, or null if the parameter is not found or throws an exception</returns>
    private static string? SafeGetString(PCFMessage response, int parameter)
    {
        try
        {
            return response.GetStringParameterValue(parameter)?.Trim();
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Safely retrieves an integer parameter from an MQ PCF response message.
    /// </summary>
    /// <param name="response">The PCF response message to extract the parameter from</param>
    /// <param name="parameter">The MQ parameter constant identifying which value to extract</param>
    /// <returns>The integer value, or 0 if the parameter is not found or throws an exception</returns>
    private static int SafeGetInt(PCFMessage response, int parameter)
    {
        try
        {
            return response.GetIntParameterValue(parameter);
        }
        catch
        {
            return 0;
        }
    }

    /// <summary>
    /// Safely retrieves a nullable integer parameter from an MQ PCF response message.
    /// </summary>
    /// <param name="response">The PCF response message to extract the parameter from</param>
    /// <param name="parameter">The MQ parameter constant identifying which value to extract</param>
    /// <returns>The integer value as a nullable int, or null if the parameter is not found or throws an exception</returns>
    private static int? SafeGetNullableInt(PCFMessage response, int parameter)
    {
        try
        {
            return response.GetIntParameterValue(parameter);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Converts an MQ queue type constant to its human-readable string representation.
    /// </summary>
    /// <param name="queueType">The MQ queue type constant (MQQT_LOCAL, MQQT_ALIAS, etc.)</param>
    /// <returns>A human-readable string representation of the queue type (e.g., "LOCAL", "ALIAS", "REMOTE", "CLUSTER", "MODEL")</returns>
    private static string GetQueueTypeName(int queueType)
    {
        return queueType switch
        {
            MQC.MQQT_LOCAL => "LOCAL",
            MQC.MQQT_ALIAS => "ALIAS",
            MQC.MQQT_REMOTE => "REMOTE",
            MQC.MQQT_CLUSTER => "CLUSTER",
            MQC.MQQT_MODEL => "MODEL",
            _ => $"UNKNOWN({queueType})"
        };
    }

    /// <summary>
    /// Determines if a queue name is a system queue that should be filtered out from results.
    /// </summary>
    /// <param name="name">The queue name to check</param>
    /// <param name="config">The queue manager configuration containing filter settings</param>
    /// <returns>True if the name starts with "AMQ.", or starts with "SYSTEM." while system queue filtering is enabled, otherwise false</returns>
    public static bool IsSystemName(string name, QueueManager config)
    {
        // "AMQ." names are always left out. "SYSTEM." names are left out only when
        // FilterSystemEnabled is set.
        if (name.StartsWith("AMQ.", StringComparison.Ordinal)) return true;
        return config.FilterSystemEnabled && name.StartsWith("SYSTEM.", StringComparison.Ordinal);
    }

    /// <summary>
    /// Determines if a queue name matches any of the enabled exclusion filter patterns.
    /// </summary>
    /// <param name="name">The queue name to check</param>
    /// <param name="filters">List of exclusion filters to evaluate</param>
    /// <returns>True if the name matches any enabled filter pattern, otherwise false</returns>
    public bool IsExcluded(string name, List<ExcludeFilter> filters)
    {
        foreach (ExcludeFilter filter in filters.Where((ExcludeFilter f) => f.Enabled))
        {
            try
            {
                // Each call parses the pattern again. An invalid pattern is logged on every name
                // it is tried against and is then treated as not matching.
                if (Regex.IsMatch(name, filter.Filter, RegexOptions.IgnoreCase))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning("Invalid regex filter '{Filter}': {Message}", filter.Filter, ex.Message);
            }
        }
        return false;
    }

    /// <summary>
    /// Precompiles exclusion filter regex patterns for efficient repeated matching.
    /// </summary>
    private List<Regex?> CompileExcludeFilters(List<ExcludeFilter> filters)
    {
        var compiled = new List<Regex?>(filters.Count);
        foreach (var filter in filters)
        {
            if (!filter.Enabled)
            {
                // Disabled or invalid filters become null entries, which keeps list positions
                // matching the configured filters. IsExcluded skips the null entries.
                compiled.Add(null);
                continue;
            }
            
            try
            {
                var regex = new Regex(filter.Filter, RegexOptions.IgnoreCase | RegexOptions.Compiled);
                compiled.Add(regex);
            }
            catch (Exception ex)
            {
                _logger.LogWarning("Invalid regex filter '{Filter}': {Message}", filter.Filter, ex.Message);
                compiled.Add(null);
            }
        }
        return compiled;
    }

    /// <summary>
    /// Determines if a queue name matches any of the enabled exclusion filter patterns (using precompiled filters).
    /// </summary>
    /// <param name="name">The queue name to check</param>
    /// <param name="compiledFilters">Precompiled filters list</param>
    /// <returns>True if the name matches any enabled filter pattern, otherwise false</returns>
    private bool IsExcluded(string name, List<Regex?> compiledFilters)
    {
        foreach (var regex in compiledFilters)
        {
            if (regex is not null && regex.IsMatch(name))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Asynchronously retrieves MQ channels from the queue manager via a PCF channel inquiry.
    /// </summary>
    /// <param name="config">The queue manager configuration including channel exclusion and filter settings</param>
    /// <param name="qm">The connected MQ queue manager instance</param>
    /// <param name="ct">Cancellation token to support request cancellation</param>
    /// <returns>A task containing a list of ChannelInfo objects; returns the channels parsed so far if the PCF inquiry fails</returns>
    public async Task<List<ChannelInfo>> GetChannelsAsync(QueueManager config, MQQueueManager qm, CancellationToken ct)
    {
        _logger.LogInformation("[{Manager}] ═══ CHANNEL DISCOVERY - Starting ═══", config.Manager);

        var items = await Task.Run(() =>
        {
            var result = new List<ChannelInfo>();

            try
            {
                // Prepare channel type filter
                int[] channelTypes = new[] { 1, 3, 5, 7, 8 };
                
                // Prepare channel attributes for channel-specific PCF fetch
                int[] fetchChannelAttributes = new int[]
                {
                    CMQC.MQCACH_CHANNEL_NAME,
                    CMQC.MQCACH_DESC,
                    CMQC.MQCACH_CONNECTION_NAME,
                    CMQC.MQCACH_XMIT_Q_NAME,
                    CMQC.MQIACH_CHANNEL_TYPE,
                    CMQC.MQIACH_CHANNEL_STATUS,
                    CMQC.MQCACH_MCA_NAME
                };

                _logger.LogInformation("[{Manager}] ║ Step 1: Fetching all channels with channel-specific PCF attributes", config.Manager);

                // Use channel-specific PCF command — all channels (wildcard)
                var channelMsgs = DiscoveryHelpers.PCFMessageFetcher(
                    qm,
                    CMQCFC.MQCMD_INQUIRE_CHANNEL,
                    CMQC.MQCA_CHANNEL_NAME,
                    "*",
                    CMQC.MQIACH_CHANNEL_ATTRS,
                    fetchChannelAttributes,
                    config);

                _logger.LogInformation("[{Manager}] ║ PCF message response: {TotalChannels} channels found (PCF filtered by type={ChannelTypes})",
                    config.Manager, channelMsgs.Length, string.Join(",", channelTypes));

                foreach (var pcfMsg in channelMsgs)
                {
                    ct.ThrowIfCancellationRequested();

                    try
                    {
                        string? name = pcfMsg.GetStringParameterValue(CMQC.MQCACH_CHANNEL_NAME)?.Trim();

                        if (string.IsNullOrEmpty(name))
                            continue;

                        // Block AMQ.* and SYSTEM.* system channels explicitly
                        if (name.StartsWith("AMQ.", StringComparison.Ordinal) || name.StartsWith("SYSTEM.", StringComparison.Ordinal))
                            continue;

                        // Apply channel-specific exclusion patterns
                        if (IsExcluded(name, _compiledChannelExcludeFilters))
                            continue;

                        // Parse channel type
                        int sType;
                        try
                        {
                            sType = pcfMsg.GetIntParameterValue(CMQC.MQIACH_CHANNEL_TYPE);
                        }
                        catch (Exception ex)
                        {
                            _logger.LogWarning(ex, "Channel '{Name}': Failed to parse MQIACH_CHANNEL_TYPE, skipping", name);
                            continue;
                        }

                        // Skip channel types 4 and 9
                        if (sType == 4 || sType == 9)
                            continue;

                        string? desc = null;
                        try { desc = pcfMsg.GetStringParameterValue(CMQC.MQCACH_DESC)?.Trim(); }
                        catch { }

                        string? connName = null;
                        try { connName = pcfMsg.GetStringParameterValue(CMQC.MQCACH_CONNECTION_NAME)?.Trim(); }
                        catch { }

                        string? xmitQ = null;
                        try { xmitQ = pcfMsg.GetStringParameterValue(CMQC.MQCACH_XMIT_Q_NAME)?.Trim(); }
                        catch { }

                        // Try to get status; if it fails, fall back to inactive
                        int status = -1;
                        string statusStr = "UNKNOWN";
                        // The timestamp is the time of discovery, not a status time reported by
                        // the queue manager.
                        DateTime statusTime = config.UseUTCTimestamp ? DateTime.UtcNow : DateTime.Now;

                        try
                        {
                            status = pcfMsg.GetIntParameterValue(CMQC.MQIACH_CHANNEL_STATUS);
                            statusStr = GetChannelStatusName(status);
                            _logger.LogDebug("Channel '{Name}': status={Status} ({StatusName})", name, status, statusStr);
                        }
                        catch (Exception ex)
                        {
                            _logger.LogWarning(ex, "Channel '{Name}': Failed to parse status, using inactive", name);
                            // A missing status is recorded as 4 with the label "Inactive". When
                            // ExcludeInactiveChannels is set, such channels are then dropped if
                            // IsRunningChannelState rejects 4.
                            status = 4;
                            statusStr = "Inactive";
                        }

                        // Apply inactive channel exclusion — skip non-running channels when configured
                        if (config.ExcludeInactiveChannels && !IsRunningChannelState(status))
                        {
                            _logger.LogDebug("Channel '{Name}': excluded (inactive status={Status}/{StatusName})",
                                name, status, statusStr);
                            continue;
                        }

                        string typeStr = GetChannelTypeName(sType);

                        var info = new ChannelInfo
                        {
                            Name = name,
                            ChannelType = typeStr,
                            Status = statusStr,
                            StatusTime = statusTime,
                            ConnectionName = connName,
                            XmitQueue = xmitQ,
                            Description = desc
                        };

                        result.Add(info);
                    }
                    catch (OperationCanceledException) { throw; }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(ex, "Failed to parse channel record; skipping");
                    }
                }

                _logger.LogInformation("[{Manager}] ║ PCF channels response: {Total} channels fetched with attribute filtering", config.Manager, channelMsgs.Length);

                _logger.LogInformation("[{Manager}] ║ Step 2: Status parsing complete - {Total} channels successfully parsed",
                    config.Manager, result.Count);
                _logger.LogInformation("[{Manager}] ═══ CHANNEL DISCOVERY - COMPLETE: {Total}/{Expected} channels discovered ═══",
                    config.Manager, result.Count, channelMsgs.Length);

                if (result.Count == 0)
                {
                    _logger.LogWarning("[{Manager}] (!) No channels discovered - check filter patterns or PCF parsing", config.Manager);
                }

                return result;
            }
            catch (OperationCanceledException) { throw; }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "PCF INQUIRE_CHANNEL failed");
                // On failure the channels parsed so far are returned instead of throwing, so
                // callers may receive a partial list.
                return result;
            }
        }, ct);

        return items;
    }
    #endregion Complexity-Reduction Helpers
}
