/*
 * Runs blocking IBM MQ work on the thread pool against a caller-supplied queue manager connection:
 * PCF inquiries that list topics and listeners, a non-destructive browse of a queue's messages,
 * and a destructive purge. The two discovery methods share one pattern. Each creates a
 * PCFMessageAgent, sets its wait interval from PollTimeout and sends a generic "*" inquiry. It
 * then drops blank, SYSTEM.* (when enabled), AMQ.* and configured-exclude names, builds model
 * objects and disconnects the agent in a finally block. Discovery failures are logged and become
 * an empty list, while browse and purge failures are logged and rethrown; both of those loop MQGET
 * with no wait until the queue reports no message available, closing the queue in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Gallerel.Agent.IBM.Models;
using Gallerel.Agent.IBM.Models.Settings;
using IBM.WMQ;
using IBM.WMQ.PCF;

namespace Gallerel.Agent.IBM.Services
{
    /// <summary>
    /// Enhanced IBM MQ connection service with PCF command support for topics, listeners, and queue operations
    /// </summary>
    public partial class IBMMQConnectionService : IDisposable
    {
        /// <summary>
        /// Discover all topics using PCF commands
        /// </summary>
        public async Task<List<TopicInfo>> GetTopicsAsync(
            QueueManager config,
            MQQueueManager qm,
            CancellationToken ct)
        {
            _logger.LogInformation("[{Manager}] ═══ TOPIC DISCOVERY - Starting ═══", config.Manager);

            // The PCF calls block, so the whole discovery runs on a pool thread; ct only prevents
            // the task from starting if it is already cancelled, and after that it is checked once
            // per response inside the loop.
            var topics = await Task.Run(() =>
            {
                var topicList = new List<TopicInfo>();
                // Start time is taken inside the task, so the logged duration covers agent
                // creation, the PCF round trip and filtering, but not time spent waiting for a
                // pool thread.
                var startTime = DateTime.UtcNow;
                // totalCount counts every response read before cancellation, filteredCount only
                // those dropped by the SYSTEM., AMQ. or exclude rules; blank names and responses
                // that throw add to the total only. Example: 10 responses with 1 blank name and 3
                // SYSTEM. names give Count=6, Filtered=3, Total=10.
                var totalCount = 0;
                var filteredCount = 0;

                // Compile exclude patterns
                var excludeFilters = CompileExcludeFilters(config.ExcludeFilters ?? new List<ExcludeFilter>());

                // agent starts as null so the finally block can skip Disconnect when the
                // constructor itself threw; a null ExcludeFilters setting above is compiled as an
                // empty list, leaving IsExcluded no custom patterns to match.
                PCFMessageAgent agent = null;

                try
                {
                    // The agent is built on the caller's connection; the wait interval set next
                    // falls back to 110 seconds when PollTimeout is zero or negative, e.g.
                    // PollTimeout=30 gives 30, PollTimeout=0 gives 110.
                    agent = new PCFMessageAgent(qm);
                    
                    // Set PCF wait interval from configuration (PollTimeout, default 110 seconds)
                    SetWaitIntervalSeconds(agent, config.PollTimeout > 0 ? config.PollTimeout : 110);

                    // Create PCF command for Inquire Topics
                    var request = new PCFMessage(CMQCFC.MQCMD_INQUIRE_TOPIC);
                    // The generic name "*" asks for every topic object in one command, and all
                    // filtering of the responses happens client-side below.
                    request.AddParameter(CMQC.MQCA_TOPIC_NAME, "*"); // All topics

                    // Send PCF command (blocking call)
                    var responses = agent.Send(request);

                    // Process each topic response
                    foreach (var response in responses)
                    {
                        // Each response has its own try so one malformed topic definition is
                        // logged and skipped without losing the rest; MQ errors raised here are
                        // caught by it and never reach the outer MQException handler.
                        try
                        {
                            // Check for cancellation mid-iteration
                            if (ct.IsCancellationRequested)
                            {
                                _logger.LogWarning("Topic retrieval cancelled");
                                // Breaking rather than throwing means a cancelled discovery still
                                // reaches the success log and returns the topics gathered so far.
                                break;
                            }

                            totalCount++;
                            
                            // MQ character attributes come back blank-padded, so names are trimmed
                            // before the empty check and prefix matching; a name of only spaces
                            // becomes empty and is skipped.
                            var topicName = response.GetStringParameterValue(CMQC.MQCA_TOPIC_NAME)?.Trim();
                            
                            // Skip null or empty names
                            if (string.IsNullOrEmpty(topicName))
                                continue;
                            
                            // Skip system topics (SYSTEM.*) when system filtering is enabled
                            if (config.FilterSystemEnabled && topicName.StartsWith("SYSTEM.", StringComparison.Ordinal))
                            {
                                // SYSTEM.* is dropped only when FilterSystemEnabled is set, while
                                // the AMQ.* check below applies regardless of that setting; both
                                // prefix tests are ordinal and case-sensitive, so a name like
                                // system.x is kept.
                                filteredCount++;
                                continue;
                            }

                            // Skip AMQ.* reserved topics
                            if (topicName.StartsWith("AMQ.", StringComparison.Ordinal))
                            {
                                filteredCount++;
                                continue;
                            }

                            // Check custom exclude filters
                            if (IsExcluded(topicName, excludeFilters))
                            {
                                // Custom excludes are tested after the prefix rules, so a name
                                // matching both is counted once.
                                filteredCount++;
                                continue;
                            }

                            // Try to get subscription count
                            var subscriptionCount = 0;
                            try
                            {
                                // A missing or unreadable subscription count leaves 0 instead of
                                // discarding the topic.
                                subscriptionCount = response.GetIntParameterValue(CMQC.MQIA_SUB_COUNT);
                            }
                            catch
                            {
                                // Some queue managers may not support this parameter
                            }

                            // Try to get publish inhibit state
                            var inhibitPublish = 0;
                            try
                            {
                                // If the inhibit attribute cannot be read, inhibitPublish stays 0
                                // and the topic is reported as allowing puts; any non-zero value
                                // makes AllowPutMessages false.
                                inhibitPublish = response.GetIntParameterValue(CMQC.MQIA_INHIBIT_PUB);
                            }
                            catch
                            {
                                // Some queue managers may not support this parameter
                            }

                            // Extract topic attributes
                            var topic = new TopicInfo
                            {
                                Name = topicName,
                                TopicString = response.GetStringParameterValue(CMQC.MQCA_TOPIC_STRING)?.Trim(),
                                Description = response.GetStringParameterValue(CMQC.MQCA_TOPIC_DESC)?.Trim(),
                                AllowPutMessages = inhibitPublish == 0,
                                SubscriptionCount = subscriptionCount
                            };

                            // TopicString and Description are read without their own guard, so an
                            // error reading either drops the whole topic through the per-response
                            // catch; a null value just stays null through the ?. trim.
                            topicList.Add(topic);
                        }
                        catch (Exception ex)
                        {
                            _logger.LogWarning(ex, "Failed to process one topic definition - continuing with others");
                        }
                    }

                    var totalDuration = DateTime.UtcNow - startTime;
                    _logger.LogInformation(
                        "[{Manager}] ═══ TOPIC DISCOVERY COMPLETE - SUCCESS - {Count} topics in {Sec:F2}s (Total={Total}, Filtered={Filtered}) ═══",
                        config.Manager, topicList.Count, totalDuration.TotalSeconds, totalCount, filteredCount);

                    return topicList;
                }
                catch (MQException mqEx)
                {
                    // Reached by MQ errors from agent creation or the Send, not from the loop,
                    // whose per-response catch takes everything; the reason code also feeds
                    // GetMqErrorDetails for the WHY line.
                    _logger.LogError("╔═══ ERROR: Topic Discovery Failed ({Reason}) ═══", mqEx.ReasonCode);
                    _logger.LogError("║ Manager: {Manager}", config.Manager);
                    _logger.LogError("║ MQ Error: {Message}", mqEx.Message);
                    _logger.LogError("║ Reason Code: {Reason}", mqEx.ReasonCode);
                    _logger.LogError("║ Completion Code: {Comp}", mqEx.CompCode);
                    _logger.LogError("║");
                    _logger.LogError("║ WHY: {Details}", GetMqErrorDetails(mqEx.ReasonCode));
                    _logger.LogError("║");
                    _logger.LogError("║ IMPACT: Returning empty topic list - monitoring continues");
                    _logger.LogError("╚═════════════════════════════════════════════════════");
                    // After the log block, config and the exception are handed to
                    // InvalidatePooledConnectionIfNeeded; the non-MQ catch below skips that step.
                    _logger.LogError(mqEx, "Exception details");

                    // Check if this is a connection-related error and invalidate pooled connection if needed
                    InvalidatePooledConnectionIfNeeded(config, mqEx);

                    // Non-fatal: return empty list so queues/other queue managers can still be monitored
                    return new List<TopicInfo>();
                }
                catch (Exception ex)
                {
                    // Any other exception type also yields an empty list, but without reason codes
                    // and without the pooled-connection check.
                    _logger.LogError("╔═══ ERROR: Topic Discovery Failed (Unexpected) ═══");
                    _logger.LogError("║ Manager: {Manager}", config.Manager);
                    _logger.LogError("║ Error: {Message}", ex.Message);
                    _logger.LogError("║");
                    _logger.LogError("║ IMPACT: Returning empty topic list - monitoring continues");
                    _logger.LogError("╚═════════════════════════════════════════════════════");
                    _logger.LogError(ex, "Exception details");

                    // Non-fatal: return empty list so queues/other queue managers can still be monitored
                    return new List<TopicInfo>();
                }
                finally
                {
                    // Cleanup PCF agent
                    try
                    {
                        // Disconnect runs on success and after either catch returns; its errors
                        // are swallowed so they cannot replace the list being returned.
                        agent?.Disconnect();
                    }
                    catch
                    {
                        // Ignore cleanup errors
                    }
                }
            }, ct);

            // Because the task turns its own errors into an empty list, awaiting it normally
            // throws only when ct was cancelled before the task started.
            return topics;
        }

        /// <summary>
        /// Discover all listeners using PCF commands
        /// </summary>
        public async Task<List<ListenerInfo>> GetListenersAsync(
            QueueManager config,
            MQQueueManager qm,
            CancellationToken ct)
        {
            _logger.LogInformation("[{Manager}] ═══ LISTENER DISCOVERY - Starting ═══", config.Manager);

            // Same pattern as topic discovery, with a second PCF inquiry for runtime status sent
            // on the same agent before the definitions are walked.
            var listeners = await Task.Run(() =>
            {
                var listenerList = new List<ListenerInfo>();
                var startTime = DateTime.UtcNow;
                // Counters follow the topic rules: Total counts every definition read before
                // cancellation, Filtered only prefix and exclude drops.
                var totalCount = 0;
                var filteredCount = 0;

                // Compile exclude patterns
                var excludeFilters = CompileExcludeFilters(config.ExcludeFilters ?? new List<ExcludeFilter>());

                PCFMessageAgent agent = null;

                try
                {
                    // The same 110-second fallback applies when PollTimeout is zero or negative.
                    agent = new PCFMessageAgent(qm);
                    
                    // Set PCF wait interval from configuration (PollTimeout, default 110 seconds)
                    SetWaitIntervalSeconds(agent, config.PollTimeout > 0 ? config.PollTimeout : 110);

                    // Get listener definitions
                    var request = new PCFMessage(CMQCFC.MQCMD_INQUIRE_LISTENER);
                    request.AddParameter(CMQCFC.MQCACH_LISTENER_NAME, "*"); // All listeners

                    // If this definitions Send throws, the status inquiry never runs and the outer
                    // catch returns an empty list.
                    var responses = agent.Send(request);

                    // Also get listener runtime status
                    var statusMap = new Dictionary<string, int>();
                    // The status inquiry has its own try so an MQException with reason code 3250
                    // is logged at debug level and discovery continues with an empty status map;
                    // any other exception from it falls through to the outer catches and ends
                    // listener discovery with an empty list.
                    try
                    {
                        var statusRequest = new PCFMessage(CMQCFC.MQCMD_INQUIRE_LISTENER_STATUS);
                        statusRequest.AddParameter(CMQCFC.MQCACH_LISTENER_NAME, "*");
                        var statusResponses = agent.Send(statusRequest);

                        foreach (var statusResponse in statusResponses)
                        {
                            try
                            {
                                var listenerName = statusResponse.GetStringParameterValue(CMQCFC.MQCACH_LISTENER_NAME)?.Trim();
                                var status = statusResponse.GetIntParameterValue(CMQCFC.MQIACH_LISTENER_STATUS);
                                
                                if (!string.IsNullOrEmpty(listenerName))
                                {
                                    // Keys are trimmed names, matched ordinally and
                                    // case-sensitively against the trimmed definition names below;
                                    // if two status responses share a name, the later one
                                    // overwrites the earlier.
                                    statusMap[listenerName] = status;
                                }
                            }
                            catch
                            {
                                // Continue even if status retrieval fails for one listener
                            }
                        }
                    }
                    catch (MQException mqStatEx) when (mqStatEx.ReasonCode == 3250)
                    {
                        _logger.LogDebug("No listener status on {Manager}", config.Manager);
                    }

                    // Process listener definitions
                    foreach (var response in responses)
                    {
                        // As with topics, each definition is isolated so a bad response only costs
                        // that one listener.
                        try
                        {
                            // Check for cancellation mid-iteration
                            if (ct.IsCancellationRequested)
                            {
                                _logger.LogWarning("Listener retrieval cancelled");
                                // Stops at the first cancelled check and returns the listeners
                                // gathered so far through the normal success path.
                                break;
                            }

                            totalCount++;
                            
                            var listenerName = response.GetStringParameterValue(CMQCFC.MQCACH_LISTENER_NAME)?.Trim();
                            
                            // Skip null or empty names
                            if (string.IsNullOrEmpty(listenerName))
                                continue;
                            
                            // Skip system listeners (SYSTEM.*) when system filtering is enabled
                            if (config.FilterSystemEnabled && listenerName.StartsWith("SYSTEM.", StringComparison.Ordinal))
                            {
                                // SYSTEM.* is dropped only when FilterSystemEnabled is set; AMQ.*
                                // listeners are dropped always.
                                filteredCount++;
                                continue;
                            }

                            // Skip AMQ.* reserved listeners
                            if (listenerName.StartsWith("AMQ.", StringComparison.Ordinal))
                            {
                                filteredCount++;
                                continue;
                            }

                            // Check custom exclude filters
                            if (IsExcluded(listenerName, excludeFilters))
                            {
                                filteredCount++;
                                continue;
                            }

                            // Determine listener state
                            statusMap.TryGetValue(listenerName, out var listenerStatus);
                            // A listener with no entry in statusMap gets 0 from TryGetValue and is
                            // compared as such; only an exact match with MQSVC_STATUS_RUNNING
                            // marks it running.
                            var isRunning = listenerStatus == CMQCFC.MQSVC_STATUS_RUNNING;

                            // Extract listener attributes
                            var listener = new ListenerInfo
                            {
                                Name = listenerName,
                                Port = response.GetIntParameterValue(CMQCFC.MQIACH_PORT),
                                IPAddress = response.GetStringParameterValue(CMQCFC.MQCACH_IP_ADDRESS)?.Trim(),
                                Description = response.GetStringParameterValue(CMQCFC.MQCACH_LISTENER_DESC)?.Trim(),
                                IsRunning = isRunning
                            };

                            // Port is read without a guard, so a definition lacking that parameter
                            // throws, is logged by the catch below and is left out, unlike the
                            // topic attributes that default to 0.
                            listenerList.Add(listener);
                        }
                        catch (Exception ex)
                        {
                            _logger.LogWarning(ex, "Failed to process one listener definition - continuing with others");
                        }
                    }

                    var totalDuration = DateTime.UtcNow - startTime;
                    _logger.LogInformation(
                        "[{Manager}] ═══ LISTENER DISCOVERY COMPLETE - SUCCESS - {Count} listeners in {Sec:F2}s (Total={Total}, Filtered={Filtered}) ═══",
                        config.Manager, listenerList.Count, totalDuration.TotalSeconds, totalCount, filteredCount);

                    return listenerList;
                }
                catch (MQException mqEx)
                {
                    _logger.LogError("╔═══ ERROR: Listener Discovery Failed ({Reason}) ═══", mqEx.ReasonCode);
                    _logger.LogError("║ Manager: {Manager}", config.Manager);
                    _logger.LogError("║ MQ Error: {Message}", mqEx.Message);
                    _logger.LogError("║ Reason Code: {Reason}", mqEx.ReasonCode);
                    _logger.LogError("║ Completion Code: {Comp}", mqEx.CompCode);
                    _logger.LogError("║");
                    _logger.LogError("║ WHY: {Details}", GetMqErrorDetails(mqEx.ReasonCode));
                    _logger.LogError("║");
                    _logger.LogError("║ IMPACT: Returning empty listener list - monitoring continues");
                    _logger.LogError("╚═════════════════════════════════════════════════════");
                    _logger.LogError(mqEx, "Exception details");

                    // Check if this is a connection-related error and invalidate pooled connection if needed
                    InvalidatePooledConnectionIfNeeded(config, mqEx);

                    // Listeners may not be available on all queue managers - return empty list
                    return new List<ListenerInfo>();
                }
                catch (Exception ex)
                {
                    // Unexpected errors also produce an empty list, with no pooled-connection
                    // check.
                    _logger.LogError("╔═══ ERROR: Listener Discovery Failed (Unexpected) ═══");
                    _logger.LogError("║ Manager: {Manager}", config.Manager);
                    _logger.LogError("║ Error: {Message}", ex.Message);
                    _logger.LogError("║");
                    _logger.LogError("║ IMPACT: Returning empty listener list - monitoring continues");
                    _logger.LogError("╚═════════════════════════════════════════════════════");
                    _logger.LogError(ex, "Exception details");

                    // Listeners may not be available - return empty list (non-fatal)
                    return new List<ListenerInfo>();
                }
                finally
                {
                    // Cleanup PCF agent
                    try
                    {
                        // Disconnect happens once, after both inquiries, because they share this
                        // one agent.
                        agent?.Disconnect();
                    }
                    catch
                    {
                        // Ignore cleanup errors
                    }
                }
            }, ct);

            return listeners;
        }

        /// <summary>
        /// Browse messages in a queue without removing them
        /// </summary>
        public async Task<List<MessageInfo>> BrowseMessagesAsync(
            MQQueueManager qm,
            string queueName,
            int maxMessages,
            CancellationToken ct)
        {
            // maxMessages caps how many are browsed; browsing leaves every message on the queue.
            _logger.LogDebug("Browsing messages from queue: {QueueName} (max={MaxMessages})", queueName, maxMessages);

            // Unlike discovery, failures here are rethrown, so awaiting this task can raise the
            // wrapped or original exception, or a cancellation.
            var messages = await Task.Run(() =>
            {
                var messageList = new List<MessageInfo>();
                var startTime = DateTime.UtcNow;

                try
                {
                    // Opened for browse only; if AccessQueue throws there is no handle to close
                    // and the outer catches deal with it directly.
                    var queue = qm.AccessQueue(queueName, 
                        CMQC.MQOO_BROWSE | 
                        CMQC.MQOO_FAIL_IF_QUIESCING);

                    try
                    {
                        // NO_WAIT makes each get return at once with MQRC_NO_MSG_AVAILABLE when
                        // nothing is left, which is how the loop ends instead of blocking.
                        var gmo = new MQGetMessageOptions
                        {
                            Options = CMQC.MQGMO_BROWSE_FIRST | 
                                     CMQC.MQGMO_NO_WAIT |
                                     CMQC.MQGMO_FAIL_IF_QUIESCING
                        };

                        // Browse first message
                        var message = new MQMessage();
                        // The first get uses BROWSE_FIRST outside the loop, so an empty queue
                        // throws NO_MSG_AVAILABLE at once and an empty list is returned; when the
                        // queue has messages, one is browsed even if maxMessages is zero or less.
                        queue.Get(message, gmo);
                        // Sequence numbers are 1-based positions in browse order.
                        messageList.Add(CreateMessageInfo(message, messageList.Count + 1));

                        // Browse next messages
                        gmo.Options = CMQC.MQGMO_BROWSE_NEXT | 
                                     CMQC.MQGMO_NO_WAIT |
                                     CMQC.MQGMO_FAIL_IF_QUIESCING;

                        // Example with maxMessages=3 and 5 messages: the first get adds #1, the
                        // loop adds #2 and #3 and stops when Count reaches 3; with only 2 messages
                        // the next get throws NO_MSG_AVAILABLE and the list holds 2.
                        while (messageList.Count < maxMessages)
                        {
                            // Cancellation throws OperationCanceledException, which the outer
                            // general catch logs and rethrows after the queue is closed.
                            ct.ThrowIfCancellationRequested();

                            // A fresh MQMessage starts with empty identifiers, so the get is not
                            // limited to the previous message's MsgId or CorrelId.
                            message = new MQMessage();
                            queue.Get(message, gmo);
                            messageList.Add(CreateMessageInfo(message, messageList.Count + 1));
                        }
                    }
                    catch (MQException mqReadEx) when (mqReadEx.ReasonCode == CMQC.MQRC_NO_MSG_AVAILABLE)
                    {
                        // No more messages - this is normal
                        _logger.LogDebug("Reached end of queue {QueueName} after browsing {Count} messages", 
                            queueName, messageList.Count);
                    }
                    catch (MQException mqReadEx) when (mqReadEx.ReasonCode == CMQC.MQRC_GET_INHIBITED)
                    {
                        // Get inhibited becomes a plain Exception; it passes the finally (queue
                        // closed) and is then logged and rethrown unchanged by the outer general
                        // catch, not the MQException one.
                        _logger.LogWarning("Get inhibited on queue {QueueName}", queueName);
                        throw new Exception($"Queue '{queueName}' has Get inhibited");
                    }
                    finally
                    {
                        try
                        {
                            // Close runs whether the loop ended normally, by reaching maxMessages,
                            // or by an exception, and its own errors are ignored so they do not
                            // mask the outcome.
                            queue.Close();
                        }
                        catch
                        {
                            // Ignore cleanup errors
                        }
                    }

                    var totalDuration = DateTime.UtcNow - startTime;
                    _logger.LogInformation("Browsed {Count} messages from {QueueName} in {Sec:F2}s", 
                        messageList.Count, queueName, totalDuration.TotalSeconds);

                    return messageList;
                }
                catch (MQException mqEx)
                {
                    _logger.LogError("╔═══ ERROR: Browse Messages Failed ({Reason}) ═══", mqEx.ReasonCode);
                    _logger.LogError("║ Queue: {QueueName}", queueName);
                    _logger.LogError("║ MQ Error: {Message}", mqEx.Message);
                    _logger.LogError("║ Reason Code: {Reason}", mqEx.ReasonCode);
                    _logger.LogError("║ Completion Code: {Comp}", mqEx.CompCode);
                    _logger.LogError("║");
                    _logger.LogError("║ WHY: {Details}", GetMqErrorDetails(mqEx.ReasonCode));
                    _logger.LogError("╚═══════════════════════════════════════════");
                    _logger.LogError(mqEx, "Exception details");

                    // Any other MQException, from AccessQueue or from a get with a different
                    // reason code, is wrapped with the queue name and reason code, keeping the
                    // original as InnerException.
                    throw new Exception($"Failed to browse messages from queue '{queueName}': {mqEx.Message} (Reason {mqEx.ReasonCode})", mqEx);
                }
                catch (Exception ex)
                {
                    _logger.LogError("╔═══ ERROR: Browse Messages Failed (Unexpected) ═══");
                    _logger.LogError("║ Queue: {QueueName}", queueName);
                    _logger.LogError("║ Error: {Message}", ex.Message);
                    _logger.LogError("╚═══════════════════════════════════════════");
                    _logger.LogError(ex, "Exception details");

                    // throw; keeps the original stack trace; this path covers the get-inhibited
                    // Exception, cancellations and non-MQ errors.
                    throw;
                }
            }, ct);

            return messages;
        }

        /// <summary>
        /// Purge all messages from a queue (MQGET and discard)
        /// </summary>
        public async Task<int> PurgeQueueAsync(
            MQQueueManager qm,
            string queueName,
            CancellationToken ct)
        {
            _logger.LogDebug("Purging queue: {QueueName}", queueName);

            // Returns the number of messages removed; as with browse, errors propagate to the
            // caller.
            var purgedCount = await Task.Run(() =>
            {
                var count = 0;
                var startTime = DateTime.UtcNow;

                try
                {
                    // INPUT_AS_Q_DEF opens for destructive gets using the queue's default shared
                    // or exclusive input setting.
                    var queue = qm.AccessQueue(queueName, 
                        CMQC.MQOO_INPUT_AS_Q_DEF | 
                        CMQC.MQOO_FAIL_IF_QUIESCING);

                    try
                    {
                        // ACCEPT_TRUNCATED_MSG lets a get remove a message even when it does not
                        // fit the buffer, so an oversized message cannot stop the purge; NO_WAIT
                        // ends the loop with NO_MSG_AVAILABLE once the queue is empty.
                        var gmo = new MQGetMessageOptions
                        {
                            Options = CMQC.MQGMO_FAIL_IF_QUIESCING |
                                     CMQC.MQGMO_NO_WAIT |
                                     CMQC.MQGMO_ACCEPT_TRUNCATED_MSG
                        };

                        // The loop has no exit of its own and ends only through an exception,
                        // normally NO_MSG_AVAILABLE; messages put while it runs are removed as
                        // well.
                        while (true)
                        {
                            ct.ThrowIfCancellationRequested();

                            // MQGET and discard (destructive read)
                            var message = new MQMessage();
                            queue.Get(message, gmo);
                            // count rises only after a get succeeds, so it matches messages
                            // actually removed; e.g. 4 successful gets followed by
                            // NO_MSG_AVAILABLE return 4.
                            count++;
                        }
                    }
                    catch (MQException mqReadEx) when (mqReadEx.ReasonCode == CMQC.MQRC_NO_MSG_AVAILABLE)
                    {
                        // Expected - queue is now empty
                        _logger.LogDebug("Queue {QueueName} is now empty after purging {Count} messages", queueName, count);
                    }
                    catch (MQException mqReadEx) when (mqReadEx.ReasonCode == CMQC.MQRC_GET_INHIBITED)
                    {
                        _logger.LogWarning("Get inhibited on queue {QueueName} after purging {Count} messages", queueName, count);
                        // Messages already removed stay removed; the count goes into the message
                        // text because this Exception replaces the return value.
                        throw new Exception($"Queue '{queueName}' has Get inhibited (purged {count} messages before stopping)");
                    }
                    finally
                    {
                        try
                        {
                            // Closing in the finally releases the input handle on every exit path;
                            // close errors are ignored so they do not hide the count or the
                            // original error.
                            queue.Close();
                        }
                        catch
                        {
                            // Ignore cleanup errors
                        }
                    }

                    var totalDuration = DateTime.UtcNow - startTime;
                    _logger.LogInformation("Purged {Count} messages from {QueueName} in {Sec:F2}s", count, queueName, totalDuration.TotalSeconds);
                    return count;
                }
                catch (MQException mqEx)
                {
                    _logger.LogError("╔═══ ERROR: Purge Queue Failed ({Reason}) ═══", mqEx.ReasonCode);
                    _logger.LogError("║ Queue: {QueueName}", queueName);
                    _logger.LogError("║ MQ Error: {Message}", mqEx.Message);
                    _logger.LogError("║ Reason Code: {Reason}", mqEx.ReasonCode);
                    _logger.LogError("║ Completion Code: {Comp}", mqEx.CompCode);
                    _logger.LogError("║");
                    _logger.LogError("║ WHY: {Details}", GetMqErrorDetails(mqEx.ReasonCode));
                    _logger.LogError("╚═══════════════════════════════════════════");
                    _logger.LogError(mqEx, "Exception details");

                    // Other MQ reason codes are wrapped with the queue name and code, the original
                    // kept as InnerException; the count is not included in this message.
                    throw new Exception($"Failed to purge queue '{queueName}': {mqEx.Message} (Reason {mqEx.ReasonCode})", mqEx);
                }
                catch (Exception ex)
                {
                    _logger.LogError("╔═══ ERROR: Purge Queue Failed (Unexpected) ═══");
                    _logger.LogError("║ Queue: {QueueName}", queueName);
                    _logger.LogError("║ Error: {Message}", ex.Message);
                    _logger.LogError("╚═══════════════════════════════════════════");
                    _logger.LogError(ex, "Exception details");

                    // Rethrows the get-inhibited Exception, cancellations and non-MQ errors after
                    // logging.
                    throw;
                }
            }, ct);

            return purgedCount;
        }

        // ========== Helper Methods ==========

        private MessageInfo CreateMessageInfo(MQMessage message, int sequenceNumber)
        {
            // Builds the summary for one browsed message; any exception while reading properties
            // is logged and replaced by a placeholder, so one bad message does not abort the
            // browse.
            try
            {
                // Ids are rendered as uppercase hex with the separators removed: bytes 0A FF
                // become "0A-FF" from BitConverter and then "0AFF".
                return new MessageInfo
                {
                    SequenceNumber = sequenceNumber,
                    MessageId = BitConverter.ToString(message.MQMD.MsgId.ToArray()).Replace("-", ""),
                    CorrelationId = BitConverter.ToString(message.MQMD.CorrelId.ToArray()).Replace("-", ""),
                    PutDateTime = message.PutDateTime,
                    Format = message.Format?.Trim(),
                    Priority = message.Priority,
                    Persistence = message.Persistence,
                    MessageLength = message.MessageLength,
                    Expiry = message.Expiry,
                    ReplyToQueueName = message.ReplyToQueueName?.Trim(),
                    ReplyToQueueManagerName = message.ReplyToQueueManagerName?.Trim(),
                    ApplicationIdData = message.ApplicationIdData?.Trim(),
                    PutApplicationType = message.PutApplicationType,
                    PutApplicationName = message.PutApplicationName?.Trim()
                };
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Error extracting message properties for message {Seq}", sequenceNumber);
                
                // The placeholder keeps the sequence number so positions stay continuous; ids read
                // "ERROR", PutDateTime is DateTime.MinValue and all other fields keep their
                // defaults.
                return new MessageInfo
                {
                    SequenceNumber = sequenceNumber,
                    MessageId = "ERROR",
                    CorrelationId = "ERROR",
                    PutDateTime = DateTime.MinValue
                };
            }
        }
    }
}
