/*
 * Discovers the channels defined on one queue manager over PCF and returns them as ChannelInfo
 * records. It sends a definitions query and then a status query through the same agent, and builds
 * a name-to-status map from the status replies. It filters each definition by name, reads its
 * type, connection name and description, and joins in the status by channel name. A failed status
 * query only leaves statuses empty, while a failure of the main query logs a banner and returns an
 * empty list. The agent is disconnected on every path, and cp groups the settings, a service
 * reference and a cancellation token as public fields.
 */
using IBM.WMQ;
using Microsoft.Extensions.Caching.Hybrid;
using Gallerel.Agent.IBM.Models;
using Gallerel.Agent.IBM.Models.Settings;
using Gallerel.Models;
using System.Collections.Concurrent;
using System.Text.RegularExpressions;

namespace Gallerel.Agent.IBM.Services;

public partial class IBMMQConnectionService : IDisposable
{
    private sealed partial class cd
    {
        /// <summary>
        /// Never throws for MQ or other failures: it returns the collected channels on success, the
        /// partial list on cancellation, and a new empty list when the definitions query or agent
        /// setup fails.
        /// </summary>
        internal System.Collections.Generic.List<Gallerel.Agent.IBM.Models.ChannelInfo> we()
        {
            var channels = new System.Collections.Generic.List<Gallerel.Agent.IBM.Models.ChannelInfo>();
            var startTime = System.DateTime.UtcNow;
            int totalChannelsRetrieved = 0;
            int filteredByExclude = 0;
            System.Collections.Generic.List<System.Text.RegularExpressions.Regex> excludeFilters;
            global::IBM.WMQ.PCF.PCFMessageAgent pcfAgent;
            // A null ExcludeFilters setting becomes an empty list, so the patterns are compiled
            // once here and reused for every channel.
            excludeFilters = wd.CompileExcludeFilters(config.ExcludeFilters ?? new System.Collections.Generic.List<Gallerel.Agent.IBM.Models.Settings.ExcludeFilter>());
            // Starts null so the finally block's null-conditional Disconnect is skipped if the
            // constructor below throws.
            pcfAgent = null;
            try
            {
                pcfAgent = new global::IBM.WMQ.PCF.PCFMessageAgent(qm);
                // Uses PollTimeout only when it is positive; for example PollTimeout 30 gives 30,
                // while 0 or -5 falls back to 110.
                IBMMQConnectionService.SetWaitIntervalSeconds(pcfAgent, config.PollTimeout > 0 ? config.PollTimeout : 110);
                global::IBM.WMQ.PCF.PCFMessage pcfCommand = new global::IBM.WMQ.PCF.PCFMessage(25);
                pcfCommand.AddParameter(3501, "*");
                global::IBM.WMQ.PCF.PCFMessage[] channelDefinitions = pcfAgent.Send(pcfCommand);
                // Stays empty if the status query fails, and then every channel gets a null
                // ChannelStatus rather than the discovery being aborted.
                var statusMap = new System.Collections.Generic.Dictionary<string, int>();
                // This nested try keeps a status failure from reaching the outer catches, which
                // would discard the whole result.
                try
                {
                    global::IBM.WMQ.PCF.PCFMessage statusCommand = new global::IBM.WMQ.PCF.PCFMessage(42);
                    statusCommand.AddParameter(3501, "*");
                    global::IBM.WMQ.PCF.PCFMessage[] statuses = pcfAgent.Send(statusCommand);
                    foreach (global::IBM.WMQ.PCF.PCFMessage statusMsg in statuses)
                    {
                        // A status reply whose fields cannot be read is dropped on its own, and
                        // the remaining replies are still mapped.
                        try
                        {
                            string chlName = statusMsg.GetStringParameterValue(3501)?.Trim();
                            int chStatus = statusMsg.GetIntParameterValue(1527);
                            if (!(string.IsNullOrEmpty(chlName)))
                            {
                                // The indexer overwrites, so if two replies carry the same name,
                                // the last one wins instead of throwing as Add would.
                                statusMap[chlName] = chStatus;
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                catch (global::IBM.WMQ.MQException statusMqEx) when (statusMqEx.ReasonCode == 3065)
                {
                    // Reason 3065 is logged at debug level only, as the expected
                    // no-running-channels case; any other failure is a warning.
                    Microsoft.Extensions.Logging.LoggerExtensions.LogDebug(wd._logger, @"No running channels on {Manager}", new object[] { config.Manager });
                }
                catch (System.Exception statusEx)
                {
                    Microsoft.Extensions.Logging.LoggerExtensions.LogWarning(wd._logger, statusEx, @"Channel status retrieval failed for {Manager}", new object[] { config.Manager });
                }

                foreach (global::IBM.WMQ.PCF.PCFMessage response in channelDefinitions)
                {
                    try
                    {
                        // Checked once per definition; the break still falls through to the
                        // summary log and returns the channels gathered so far.
                        if (ct.IsCancellationRequested)
                        {
                            Microsoft.Extensions.Logging.LoggerExtensions.LogWarning(wd._logger, @"Channel retrieval cancelled for {Manager}", new object[] { config.Manager });
                            break;
                        }

                        // Counts every definition examined, including those later skipped for a
                        // missing name, a filter match or an unreadable type.
                        totalChannelsRetrieved++;
                        string channelName = null;
                        try { channelName = response.GetStringParameterValue(3501)?.Trim(); } catch { }
                        // A nameless definition is skipped without being counted as filtered.
                        if (string.IsNullOrEmpty(channelName)) continue;

                        // System channel filter
                        if (config.FilterSystemEnabled && channelName.StartsWith(@"SYSTEM.", System.StringComparison.Ordinal))
                        {
                            // One counter covers the SYSTEM., AMQ. and pattern filters, so the log
                            // cannot tell them apart.
                            filteredByExclude++;
                            continue;
                        }

                        // AMQ filter (hardcoded, no config)
                        if (channelName.StartsWith(@"AMQ.", System.StringComparison.Ordinal))
                        {
                            filteredByExclude++;
                            continue;
                        }

                        // Channel exclude pattern filter (config-based)
                        if (wd.IsExcluded(channelName, excludeFilters))
                        {
                            filteredByExclude++;
                            continue;
                        }

                        int channelType;
                        // A definition whose type cannot be read is dropped silently and not
                        // counted as filtered.
                        try { channelType = response.GetIntParameterValue(1511); } catch { continue; }

                        string connectionName = null;
                        try
                        {
                            // Channel types that carry a connection name
                            bool hasConnectionName;
                            // Only types 1, 3, 4, 8 and 9 have their connection name read; other
                            // types keep a null ConnectionName.
                            switch (channelType)
                            {
                                case 1:
                                case 3:
                                case 4:
                                case 8:
                                case 9:
                                    hasConnectionName = true;
                                    break;
                                default:
                                    hasConnectionName = false;
                                    break;
                            }

                            if (hasConnectionName)
                            {
                                connectionName = response.GetStringParameterValue(3506)?.Trim();
                            }
                        }
                        catch { }

                        string description = null;
                        try { description = response.GetStringParameterValue(3502)?.Trim(); } catch { }

                        // TryGetValue yields 0 when the name is absent, and the initializer maps 0
                        // to null, so an absent status and a status of 0 both end as null.
                        statusMap.TryGetValue(channelName, out int channelStatus);
                        channels.Add(new Gallerel.Agent.IBM.Models.ChannelInfo
                        {
                            Name = channelName,
                            ChannelType = channelType,
                            ConnectionName = connectionName,
                            Description = description,
                            ChannelStatus = channelStatus != 0 ? channelStatus : (int?)null
                        });
                    }
                    catch (System.Exception channelEx)
                    {
                        // Any other per-channel failure is logged without the channel name, and
                        // the loop moves on to the next definition.
                        Microsoft.Extensions.Logging.LoggerExtensions.LogWarning(wd._logger, channelEx, @"Failed to process one channel definition - continuing with others");
                        continue;
                    }
                }

                // Elapsed time covers setup, both queries and the loop, measured from the start of
                // the method.
                var elapsed = System.DateTime.UtcNow - startTime;
                // For example, 40 definitions with 12 filtered and 2 lacking a name or type log
                // Count=26, Total=40, Filtered=12.
                Microsoft.Extensions.Logging.LoggerExtensions.LogInformation(wd._logger, @"[{Manager}] ═══ CHANNEL DISCOVERY COMPLETE - SUCCESS - {Count} channels in {Sec:F2}s (Total={Total}, Filtered={Filtered}) ═══", new object[] { config.Manager, channels.Count, elapsed.TotalSeconds, totalChannelsRetrieved, filteredByExclude });
                return channels;
            }
            catch (global::IBM.WMQ.MQException mqEx)
            {
                // MQ failures from setup or the definitions query land here; status-query MQ
                // errors never do, because the inner catches absorb them.
                Microsoft.Extensions.Logging.LoggerExtensions.LogError(wd._logger, @"╔═══ ERROR: Channel Discovery Failed ({Reason}) ═══", new object[] { mqEx.ReasonCode });
                Microsoft.Extensions.Logging.LoggerExtensions.LogError(wd._logger, @"║ Manager: {Manager}", new object[] { config.Manager });
                Microsoft.Extensions.Logging.LoggerExtensions.LogError(wd._logger, @"║ MQ Error: {Message}", new object[] { mqEx.Message });
                Microsoft.Extensions.Logging.LoggerExtensions.LogError(wd._logger, @"║ Reason Code: {Reason}", new object[] { mqEx.ReasonCode });
                Microsoft.Extensions.Logging.LoggerExtensions.LogError(wd._logger, @"║ Completion Code: {Comp}", new object[] { mqEx.CompCode });
                Microsoft.Extensions.Logging.LoggerExtensions.LogError(wd._logger, @"║");
                Microsoft.Extensions.Logging.LoggerExtensions.LogError(wd._logger, @"║ WHY: {Details}", new object[] { IBMMQConnectionService.GetMqErrorDetails(mqEx.ReasonCode) });
                Microsoft.Extensions.Logging.LoggerExtensions.LogError(wd._logger, @"║");
                Microsoft.Extensions.Logging.LoggerExtensions.LogError(wd._logger, @"║ IMPACT: Returning empty channel list - monitoring continues");
                Microsoft.Extensions.Logging.LoggerExtensions.LogError(wd._logger, @"╚═════════════════════════════════════════════════════");
                Microsoft.Extensions.Logging.LoggerExtensions.LogError(wd._logger, mqEx, @"Exception details");
                // Only MQException failures reach this call; unexpected exceptions below return
                // the empty list without it.
                wd.InvalidatePooledConnectionIfNeeded(config, mqEx);
                return new System.Collections.Generic.List<Gallerel.Agent.IBM.Models.ChannelInfo>();
            }
            catch (System.Exception ex)
            {
                // Catches non-MQ failures such as errors from compiling filters or building the
                // agent, and logs a shorter banner without reason codes.
                Microsoft.Extensions.Logging.LoggerExtensions.LogError(wd._logger, @"╔═══ ERROR: Channel Discovery Failed (Unexpected) ═══");
                Microsoft.Extensions.Logging.LoggerExtensions.LogError(wd._logger, @"║ Manager: {Manager}", new object[] { config.Manager });
                Microsoft.Extensions.Logging.LoggerExtensions.LogError(wd._logger, @"║ Error: {Message}", new object[] { ex.Message });
                Microsoft.Extensions.Logging.LoggerExtensions.LogError(wd._logger, @"║");
                Microsoft.Extensions.Logging.LoggerExtensions.LogError(wd._logger, @"║ IMPACT: Returning empty channel list - monitoring continues");
                Microsoft.Extensions.Logging.LoggerExtensions.LogError(wd._logger, @"╚═════════════════════════════════════════════════════");
                Microsoft.Extensions.Logging.LoggerExtensions.LogError(wd._logger, ex, @"Exception details");
                return new System.Collections.Generic.List<Gallerel.Agent.IBM.Models.ChannelInfo>();
            }
            finally
            {
                // Runs after both success and error paths; its own exceptions are swallowed so
                // they cannot replace the list already being returned.
                try { pcfAgent?.Disconnect(); } catch { }
            }

        }
    }

    private sealed partial class cp
    {
        /// <summary>
        /// Queue manager settings supplied to the discovery code; holds null until assigned.
        /// </summary>
        public Gallerel.Agent.IBM.Models.Settings.QueueManager config;

        public IBMMQConnectionService xb;

        /// <summary>
        /// Defaults to a token that never cancels if left unassigned.
        /// </summary>
        public System.Threading.CancellationToken ct;

        /// <summary>
        /// Does no initialization, so all three public fields keep their defaults until a caller
        /// assigns them.
        /// </summary>
        public cp()
        {
        }
    }
}
