/*
 * Asks a queue manager over PCF for its listener definitions, then makes a second inquiry for
 * listener status to mark which listeners are running, and returns the listeners that pass the
 * system-name and exclude filters as ListenerInfo objects. GetListenersAsync runs the blocking PCF
 * calls inside Task.Run and builds one PCFMessageAgent on the caller's MQQueueManager. That agent
 * is handed to GetListenerStatusMap so both inquiries use it, and it is disconnected in finally.
 * Failures are logged and produce an empty list instead of an exception, while a failed status
 * inquiry only leaves listeners reported as not running.
 */
using IBM.WMQ;
using IBM.WMQ.PCF;
using Microsoft.Extensions.Logging;
using Gallerel.Agent.IBM.Models;
using Gallerel.Agent.IBM.Models.Settings;
using Gallerel.Agent.IBM.Services.Utilities;
using QueueManager = Gallerel.Agent.IBM.Models.Settings.QueueManager;

namespace Gallerel.Agent.IBM.Services.Discovery;

/// <summary>
/// Discovers IBM MQ Listeners using PCF commands
/// </summary>
public class IBMMQListenerDiscoveryService(ILogger<IBMMQListenerDiscoveryService> logger)
{
    private readonly ILogger<IBMMQListenerDiscoveryService> _logger = logger;

    /// <summary>
    /// Get all listeners for a queue manager
    /// </summary>
    public async Task<List<ListenerInfo>> GetListenersAsync(QueueManager config, MQQueueManager qm, CancellationToken ct)
    {
        _logger.LogInformation("[{Manager}] ═══ LISTENER DISCOVERY - Starting ═══", config.Manager);

        // Passing ct to Task.Run only stops the task from starting if cancellation is already
        // requested; once it runs, cancellation is checked per response in the loop below.
        return await Task.Run(() =>
        {
            List<ListenerInfo> listeners = [];
            DateTime startTime = DateTime.UtcNow;
            int listenersProcessed = 0;
            int listenersSkipped = 0;

            // Step 1: Compile exclude filters
            List<System.Text.RegularExpressions.Regex> excludeFilterRegexes = MQFilterHelper.CompileExcludeFilters(config.ExcludeFilters ?? [], _logger);

            // Declared outside the try so finally can reach it; it stays null if the constructor
            // throws, which the null-conditional Disconnect allows for.
            PCFMessageAgent? agent = null;

            try
            {
                agent = new PCFMessageAgent(qm);
                // A PollTimeout of zero or below falls back to 110 seconds, so 0 or -5 gives 110
                // while 30 gives 30.
                MQPcfHelper.SetWaitIntervalSeconds(agent, config.PollTimeout > 0 ? config.PollTimeout : 110);

                // Inquire Listener attributes
                PCFMessage request = new(MQConstants.MQCMD_INQUIRE_LISTENER);
                // The generic name "*" requests every listener definition, and the responses are
                // walked one by one below.
                request.AddParameter(MQConstants.MQCACH_LISTENER_NAME, "*");

                // Send blocks, and an MQException here skips straight to the outer catch, so
                // nothing is returned but an empty list.
                PCFMessage[] responses = agent.Send(request);

                // Get listener status to determine running state
                Dictionary<string, int> listenerStatusMap = GetListenerStatusMap(agent, config.Manager);

                foreach (PCFMessage response in responses)
                {
                    try
                    {
                        // Breaking keeps the listeners gathered so far, and they are still logged
                        // as complete and returned.
                        if (ct.IsCancellationRequested)
                        {
                            break;
                        }

                        listenersProcessed++;

                        // Trimmed so the name matches the trimmed keys GetListenerStatusMap
                        // stores.
                        string listenerName = response.GetStringParameterValue(MQConstants.MQCACH_LISTENER_NAME)?.Trim();

                        if (string.IsNullOrEmpty(listenerName))
                        {
                            continue;
                        }

                        // Skip system listeners
                        if (MQFilterHelper.IsSystemName(listenerName, config.FilterSystemEnabled))
                        {
                            listenersSkipped++;
                            continue;
                        }

                        // Apply exclude filters
                        if (MQFilterHelper.IsExcluded(listenerName, excludeFilterRegexes))
                        {
                            listenersSkipped++;
                            continue;
                        }

                        // Determine listener status
                        listenerStatusMap.TryGetValue(listenerName, out int listenerStatus);

                        ListenerInfo listenerInfo = new()
                        {
                            Name = listenerName,
                            Port = response.GetIntParameterValue(MQConstants.MQIACH_PORT),
                            IPAddress = response.GetStringParameterValue(MQConstants.MQCACH_IP_ADDRESS)?.Trim(),
                            Description = response.GetStringParameterValue(MQConstants.MQCACH_LISTENER_DESC)?.Trim(),
                            IsRunning = (listenerStatus == (int)MQConstants.MQSVC_STATUS_RUNNING)
                        };

                        listeners.Add(listenerInfo);
                    }
                    catch (Exception ex)
                    {
                        // Only this one definition is dropped; the loop continues with the next
                        // response.
                        _logger.LogWarning(ex, "Failed to process listener definition - continuing");
                    }
                }

                TimeSpan totalTime = DateTime.UtcNow - startTime;
                _logger.LogInformation("[{Manager}] ═══ LISTENER DISCOVERY COMPLETE - {Count} listeners in {Sec:F2}s ═══",
                    config.Manager, listeners.Count, totalTime.TotalSeconds);

                return listeners;
            }
            catch (MQException mqEx)
            {
                // The reason code and the explanation from MQErrorHelper are logged as a boxed
                // block across four lines.
                _logger.LogError("╔═══ ERROR: Listener Discovery Failed ({Reason}) ═══", mqEx.ReasonCode);
                _logger.LogError("║ Manager: {Manager}", config.Manager);
                _logger.LogError("║ WHY: {Details}", MQErrorHelper.GetErrorDetails(mqEx.ReasonCode));
                _logger.LogError("╚═════════════════════════════════════════════════════");

                // Return empty list instead of throwing for graceful degradation
                return [];
            }
            catch (Exception ex)
            {
                // Any other exception also yields an empty list, so callers see the same result
                // for a failure as for no listeners.
                _logger.LogError(ex, "Listener discovery failed for {Manager}", config.Manager);
                return [];
            }
            finally
            {
                try
                {
                    // Disconnect errors are swallowed so they cannot replace the list being
                    // returned.
                    agent?.Disconnect();
                }
                catch
                {
                    // Ignore disconnect errors
                }
            }
        }, ct);
    }

    /// <summary>
    /// Get listener status map (name -> STATUS value)
    /// </summary>
    private Dictionary<string, int> GetListenerStatusMap(PCFMessageAgent agent, string manager)
    {
        // Any listener missing from this map is read by the caller as status 0.
        Dictionary<string, int> statusMap = [];

        try
        {
            // Detailed status inquiry
            PCFMessage request = new(MQConstants.MQCMD_INQUIRE_LISTENER_STATUS);
            request.AddParameter(MQConstants.MQCACH_LISTENER_NAME, "*");

            PCFMessage[] responses = agent.Send(request);

            foreach (PCFMessage response in responses)
            {
                try
                {
                    string listenerName = response.GetStringParameterValue(MQConstants.MQCACH_LISTENER_NAME)?.Trim();
                    // The status comes from integer parameter 1599 and is stored unchanged for the
                    // caller to compare.
                    int status = response.GetIntParameterValue(1599);

                    if (!string.IsNullOrEmpty(listenerName))
                    {
                        // Indexer assignment lets a duplicate name overwrite the earlier entry
                        // instead of throwing as Add would.
                        statusMap[listenerName] = status;
                    }
                }
                catch
                {
                    // Skip malformed status entries
                }
            }
        }
        catch (MQException mqEx) when (mqEx.ReasonCode == 3250 || mqEx.ReasonCode == MQConstants.MQRC_UNKNOWN_OBJECT_NAME)
        {
            // No running listeners - that's okay
            _logger.LogDebug("No running listeners on {Manager} (reason: {Reason})", manager, mqEx.ReasonCode);
        }
        catch (MQException mqEx)
        {
            // Because Send is the only call that can raise this outside the inner catch, the map
            // is empty at this point.
            _logger.LogWarning("Failed to get listener status on {Manager}: reason code {Reason} - treating all listeners as status unknown", manager, mqEx.ReasonCode);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Unexpected error getting listener status on {Manager} - treating all listeners as status unknown", manager);
        }

        // The map holds whatever was gathered: full on success, empty whenever Send threw.
        return statusMap;
    }
}
