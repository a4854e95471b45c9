using IBM.WMQ;
using IBM.WMQ.PCF;
using Gallerel.Agent.IBM.Models;
using Gallerel.Agent.IBM.Models.Settings;

namespace Gallerel.Agent.IBM.Services.Discovery;

/// <summary>
/// Service for discovering IBM MQ channels and their runtime status.
/// Extracts channel metadata (type, connection name, description) and cross-references with runtime status.
/// </summary>
/// <remarks>
/// Channel Discovery combines:
/// - PCF Inquire Channels
/// - PCF Inquire Channel Status
/// - System/pattern filtering (consistent with queue discovery)
/// - Runtime status mapping for real-time monitoring
/// </remarks>
public class IBMMQChannelDiscoveryService
{
    private readonly ILogger<IBMMQChannelDiscoveryService> _logger;

    public IBMMQChannelDiscoveryService(ILogger<IBMMQChannelDiscoveryService> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Discover all channels on a queue manager with metadata and optional runtime status.
    /// </summary>
    /// <param name="config">Queue manager configuration with filter settings.</param>
    /// <param name="qm">Connected MQQueueManager instance.</param>
    /// <param name="ct">Cancellation token for graceful shutdown.</param>
    /// <returns>List of ChannelInfo objects with discovered channels.</returns>
    public async Task<List<ChannelInfo>> GetChannelsAsync(QueueManager config, MQQueueManager qm, CancellationToken ct)
    {
        _logger.LogInformation("[{Manager}] ═══ CHANNEL DISCOVERY - Starting ═══", config.Manager);

        // The PCF calls block, so discovery runs off the request thread. Cancellation stops
        // processing only between responses.
        return await Task.Run(() =>
        {
            var discovered = new List<ChannelInfo>();
            var startTime = DateTime.UtcNow;
            int totalScanned = 0;
            int filteredCount = 0;

            // Compile exclude filters once upfront for performance
            var excludeRegexList = Gallerel.Agent.IBM.Services.Utilities.MQFilterHelper.CompileExcludeFilters(
                config.ExcludeFilters ?? new List<Models.Settings.ExcludeFilter>(),
                _logger);

            PCFMessageAgent? agent = null;
            try
            {
                agent = new PCFMessageAgent(qm);
                Gallerel.Agent.IBM.Services.Utilities.MQPcfHelper.SetWaitIntervalSeconds(
                    agent,
                    config.PollTimeout > 0 ? config.PollTimeout : 110);

                // PCF Inquire Channels - wildcard (*) fetches ALL
                var request = new PCFMessage(CMQCFC.MQCMD_INQUIRE_CHANNEL);
                request.AddParameter(CMQC.MQCACH_CHANNEL_NAME, "*");

                var responses = agent.Send(request);
                // Channel status is fetched once with the same agent before the loop. If it fails,
                // the map is empty and every channel is reported without a status.
                var channelStatusMap = GetChannelStatusMap(agent, config.Manager);

                foreach (var response in responses)
                {
                    try
                    {
                        // On cancellation, the channels collected so far are returned as a partial
                        // list, not thrown away.
                        if (ct.IsCancellationRequested)
                            break;

                        // totalScanned counts every response that is examined, including ones
                        // skipped later because they have no name or type.
                        totalScanned++;
                        string channelName = string.Empty;

                        try
                        {
                            channelName = response.GetStringParameterValue(CMQC.MQCACH_CHANNEL_NAME)?.Trim() ?? string.Empty;
                        }
                        catch { continue; }

                        if (string.IsNullOrEmpty(channelName))
                            continue;

                        // System channel filter
                        if (Gallerel.Agent.IBM.Services.Utilities.MQFilterHelper.IsSystemName(channelName, config.FilterSystemEnabled))
                        {
                            filteredCount++;
                            continue;
                        }

                        // Exclude filter
                        if (Gallerel.Agent.IBM.Services.Utilities.MQFilterHelper.IsExcluded(channelName, excludeRegexList))
                        {
                            filteredCount++;
                            continue;
                        }

                        // Channel type from CHLTYPE (type semantics determined at monitoring time)
                        int chlType;
                        try
                        {
                            chlType = response.GetIntParameterValue(CMQCFC.MQIACH_CHANNEL_TYPE);
                        }
                        catch { continue; }

                        // Connection name only for SENDER/REQUESTER/CLUSTER/CLNTCONN
                        string? connectionName = null;
                        try
                        {
                            // For other channel types, any connection name in the definition is
                            // not read.
                            if (chlType is CMQC.MQCHT_SENDER or CMQC.MQCHT_REQUESTER
                                or CMQC.MQCHT_CLUSSDR or CMQC.MQCHT_CLUSRCVR or CMQC.MQCHT_CLNTCONN)
                            {
                                connectionName = response.GetStringParameterValue(CMQC.MQCACH_CONNECTION_NAME)?.Trim();
                            }
                        }
                        catch { }

                        // Optional description
                        string? description = null;
                        try { description = response.GetStringParameterValue(CMQC.MQCACH_DESC)?.Trim(); }
                        catch { }

                        // Cross-reference with channel status
                        channelStatusMap.TryGetValue(channelName, out var channelStatus);

                        discovered.Add(new ChannelInfo
                        {
                            Name = channelName,
                            ChannelType = chlType,
                            ConnectionName = connectionName,
                            Description = description,
                            ChannelStatus = channelStatus != 0 ? channelStatus : null
                        });
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(ex,
                            "Failed to process channel definition - continuing");
                    }
                }

                var elapsed = DateTime.UtcNow - startTime;
                _logger.LogInformation(
                    "[{Manager}] ═══ CHANNEL DISCOVERY COMPLETE - {Count} channels in {Sec:F2}s ═══",
                    config.Manager, discovered.Count, elapsed.TotalSeconds);
            }
            catch (MQException mqEx)
            {
                LogError(config, mqEx, "Channel Discovery");
                // An MQ failure returns an empty list, not a partial one, so callers cannot tell
                // it apart from a queue manager with no channels.
                return new List<ChannelInfo>();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Channel discovery failed for {Manager}", config.Manager);
                return new List<ChannelInfo>();
            }
            finally
            {
                // The agent is disconnected on every path, and a failed disconnect cannot replace
                // the result.
                try { agent?.Disconnect(); } catch { }
            }

            return discovered;
        }, ct);
    }

    /// <summary>
    /// Retrieve channel runtime status using PCF Inquire Channel Status.
    /// Returns dictionary mapping channel name to MQCHS_* state code.
    /// Returns empty dictionary if not supported or error occurs.
    /// </summary>
    private Dictionary<string, int> GetChannelStatusMap(PCFMessageAgent agent, string manager)
    {
        var statusMap = new Dictionary<string, int>();

        try
        {
            var statusRequest = new PCFMessage(CMQCFC.MQCMD_INQUIRE_CHANNEL_STATUS);
            statusRequest.AddParameter(CMQC.MQCACH_CHANNEL_NAME, "*");

            var statusResponses = agent.Send(statusRequest);

            foreach (var response in statusResponses)
            {
                try
                {
                    var name = response.GetStringParameterValue(CMQC.MQCACH_CHANNEL_NAME)?.Trim();
                    var state = response.GetIntParameterValue(CMQCFC.MQIACH_CHANNEL_STATUS);

                    if (!string.IsNullOrEmpty(name))
                    {
                        // If a channel has several status instances, the last response received
                        // wins.
                        statusMap[name] = state;
                    }
                }
                catch { }
            }
        }
        catch (MQException mqEx) when (mqEx.ReasonCode == CMQCFC.MQRCCF_CHL_STATUS_NOT_FOUND)
        {
            _logger.LogDebug("No running channels on {Manager}", manager);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Channel status retrieval failed for {Manager}", manager);
        }

        return statusMap;
    }

    /// <summary>
    /// Log detailed MQ error with context via structured Serilog properties.
    /// </summary>
    private void LogError(QueueManager config, MQException mqEx, string operation)
    {
        _logger.LogError("╔═══ ERROR: {Operation} Failed ({Reason}) ═══", operation, mqEx.ReasonCode);
        _logger.LogError("║ Manager: {Manager}", config.Manager);
        _logger.LogError("║ WHY: {Details}", Gallerel.Agent.IBM.Services.Utilities.MQErrorHelper.GetErrorDetails(mqEx.ReasonCode));
        _logger.LogError("╚═════════════════════════════════════════════════════");
    }
}
