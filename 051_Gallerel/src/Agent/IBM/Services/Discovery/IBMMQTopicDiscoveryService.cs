using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using IBM.WMQ;
using IBM.WMQ.PCF;
using Gallerel.Agent.IBM.Models;
using Gallerel.Agent.IBM.Services.Utilities;

namespace Gallerel.Agent.IBM.Services.Discovery;

/// <summary>
/// Discovers topic definitions on a queue manager.
/// Uses PCF MQCMD_INQUIRE_TOPIC with topic name wildcard '*' to enumerate topic definitions.
/// </summary>
public class IBMMQTopicDiscoveryService
{
    private readonly ILogger<IBMMQTopicDiscoveryService> _logger;

    public IBMMQTopicDiscoveryService(ILogger<IBMMQTopicDiscoveryService> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Discover topics using PCF MQCMD_INQUIRE_TOPIC with topic name wildcard '*'.
    /// Encapsulates server I/O, PCF execution, filtering (exclude, system, SYSTEM.*) and DTO mapping.
    /// </summary>
    /// <param name="config">Queue manager configuration</param>
    /// <param name="qm">Connected queue manager (caller manages connection lifecycle)</param>
    /// <param name="ct">Cancellation token</param>
    /// <returns>List of discovered topics</returns>
    public async Task<List<TopicInfo>> GetTopicsAsync(
        Models.Settings.QueueManager config,
        MQQueueManager qm,
        CancellationToken ct)
    {
        _logger.LogInformation("[{Manager}] ═══ TOPIC DISCOVERY - Starting ═══", config.Manager);

        // The PCF exchange blocks, so it runs on a pool thread; the token only stops a run not yet
        // started, and inside the loop it is checked per response.
        var topics = await Task.Run(() =>
        {
            var discoveredTopics = new List<TopicInfo>();
            var startTime = DateTime.UtcNow;
            var totalChecked = 0;
            var totalMonitored = 0;

            // Compile exclusion patterns using unified filter helper
            var excludePatterns = MQFilterHelper.CompileExcludeFilters(
                config.ExcludeFilters ?? new List<Models.Settings.ExcludeFilter>(),
                _logger);

            // Declared outside the try so the finally block can disconnect the agent even when
            // construction or Send throws.
            PCFMessageAgent? pcfAgent = null;
            try
            {
                // Initialize PCF agent for topic inquiry
                pcfAgent = new PCFMessageAgent(qm);
                // A PollTimeout of zero or less falls back to 110 seconds for the PCF wait
                // interval.
                MQPcfHelper.SetWaitIntervalSeconds(pcfAgent, config.PollTimeout > 0 ? config.PollTimeout : 110);

                // MQCMD_INQUIRE_TOPIC - discovers topic definitions
                var request = new PCFMessage(CMQCFC.MQCMD_INQUIRE_TOPIC);
                // The wildcard returns every topic definition in one request; each response
                // message is one topic.
                request.AddParameter(CMQC.MQCA_TOPIC_NAME, "*");

                var responses = pcfAgent.Send(request);

                foreach (var response in responses)
                {
                    try
                    {
                        // Cancellation ends the loop early but still returns the topics gathered
                        // so far rather than throwing.
                        if (ct.IsCancellationRequested)
                            break;

                        totalChecked++;

                        var topicName = response.GetStringParameterValue(CMQC.MQCA_TOPIC_NAME)?.Trim();
                        if (string.IsNullOrEmpty(topicName))
                            continue;

                        // Unified filtering via MQFilterHelper
                        if (MQFilterHelper.IsSystemName(topicName, config.FilterSystemEnabled))
                        {
                            // Skipped system and excluded topics still count as monitored, so
                            // totalMonitored is not the number of topics returned.
                            totalMonitored++;
                            continue;
                        }

                        if (MQFilterHelper.IsExcluded(topicName, excludePatterns))
                        {
                            totalMonitored++;
                            continue;
                        }

                        // Extract topic properties (may not be available in all queue manager versions)
                        int subscriptionCount = 0;
                        // A missing attribute throws; swallowing it keeps the topic with a count
                        // of zero instead of dropping it.
                        try
                        {
                            subscriptionCount = response.GetIntParameterValue(CMQC.MQIA_SUB_COUNT);
                        }
                        catch
                        {
                            // Attribute not available - use default
                        }

                        int publishEnabled = 0;
                        try
                        {
                            // MQIA_INHIBIT_PUB is 1 when publishing is inhibited (0 as parent,
                            // 2 allowed), hence AllowPutMessages is false only for 1; a missing
                            // attribute leaves it allowed.
                            publishEnabled = response.GetIntParameterValue(CMQC.MQIA_INHIBIT_PUB);
                        }
                        catch
                        {
                            // Attribute not available - use default
                        }

                        // Map PCF response to TopicInfo DTO
                        discoveredTopics.Add(new TopicInfo
                        {
                            Name = topicName,
                            TopicString = response.GetStringParameterValue(CMQC.MQCA_TOPIC_STRING)?.Trim(),
                            Description = response.GetStringParameterValue(CMQC.MQCA_TOPIC_DESC)?.Trim(),
                            AllowPutMessages = publishEnabled != MQC.MQTA_PUB_INHIBITED,
                            SubscriptionCount = subscriptionCount
                        });
                    }
                    catch (Exception itemEx)
                    {
                        // One malformed response is logged and skipped so the rest of the list is
                        // still returned.
                        _logger.LogWarning(itemEx, "Failed to process topic definition - continuing");
                    }
                }

                var duration = DateTime.UtcNow - startTime;
                _logger.LogInformation("[{Manager}] ═══ TOPIC DISCOVERY COMPLETE - {Count} topics in {Sec:F2}s ═══",
                    config.Manager, discoveredTopics.Count, duration.TotalSeconds);
            }
            catch (MQException ex)
            {
                _logger.LogError("╔═══ ERROR: Topic Discovery Failed ({Reason}) ═══", ex.ReasonCode);
                _logger.LogError("║ Manager: {Manager}", config.Manager);
                _logger.LogError("║ WHY: {Details}", MQErrorHelper.GetErrorDetails(ex.ReasonCode));
                _logger.LogError("╚═════════════════════════════════════════════════════");
                // Failures return an empty list rather than throwing, so callers cannot tell a
                // failed inquiry from a queue manager with no topics.
                return new List<TopicInfo>();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Topic discovery failed for {Manager}", config.Manager);
                return new List<TopicInfo>();
            }
            finally
            {
                // Cleanup PCF agent
                try { pcfAgent?.Disconnect(); }
                catch { /* Ignore cleanup errors */ }
            }

            return discoveredTopics;
        }, ct);

        return topics;
    }
}
