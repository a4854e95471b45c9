/*
 * Turns Anypoint MQ messages into LogUnionType records and writes them to a channel. The
 * constructor keeps the enabled configurations from current settings, sorted by ConfigurationId,
 * and Reload later replaces that list. Each GetDataAsync call first passes the list through
 * GetHealthyConfigurationAsync and then polls every queue in one request. It matches the returned
 * messages to configurations by ConfigurationId and writes them concurrently, numbering each with
 * the shared sequence generator. The boolean result tells the caller whether any configuration had
 * messages to process.
 */
using Gallerel.Agent.PickupService.Abstractions;
using Gallerel.Agent.PickupService.DataPipelines.AnypointMq.Logging.Interfaces;
using Gallerel.Agent.PickupService.DataPipelines.AnypointMq.Logging.Models;
using Gallerel.Agent.PickupService.Extensions;
using Gallerel.Agent.PickupService.Settings;
using Gallerel.Libraries.Agent.Abstractions;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Collections.Immutable;
using System.Threading.Channels;

namespace Gallerel.Agent.PickupService.DataPipelines.AnypointMq.Logging
{
    public class AnypointMqDataCollector : IDataCollector<LogUnionType, AgentSettingsModel>, IDisposable
    {
        /// <summary>
        /// Passed as the source label to GetHealthyConfigurationAsync in both GetDataAsync and
        /// Reload.
        /// </summary>
        public string SourceName => "AnypointMQ";

        private readonly IAnypointMqHttpClient _mqClient;
        private readonly ILogger<AnypointMqDataCollector> _logger;
        private readonly ISequenceNumberGeneratorService _seq;
        /// <summary>
        /// Reload replaces the whole list instead of editing it, so GetDataAsync works on the list
        /// it read at the start of the call.
        /// </summary>
        private ImmutableList<AnypointMqConfiguration> _configs;
        private ILogApiService _logApiService;

        public AnypointMqDataCollector(
            IAnypointMqHttpClient mqClient,
            ILogger<AnypointMqDataCollector> logger,
            ISequenceNumberGeneratorService seq,
            IOptionsMonitor<AgentSettingsModel> settings,
            ILogApiService logApiService)
        {
            _mqClient = mqClient;
            _logger = logger;
            _seq = seq;
            _logApiService = logApiService;
            // Read once from CurrentValue, so later settings changes take effect only through
            // Reload. Sorting by ConfigurationId fixes the order in which configurations are
            // processed.
            _configs = settings.CurrentValue.Logging.AnypointMQs
                       .Where(c => c.Enabled)
                       .OrderBy(c => c.ConfigurationId)
                       .ToImmutableList();

            _logger.LogDebug("AnypointMqDataCollector initialized with {ConfigCount} configurations", _configs.Count);
        }

        public async Task<bool> GetDataAsync(
            ChannelWriter<LogUnionType> writer,
            CancellationToken stoppingToken)
        {
            _logger.LogDebug("GetDataAsync called for AnypointMQ with {ConfigCount} configurations", _configs.Count);

            // Returns false before polling when no configuration is left, so an empty list costs
            // no HTTP call.
            var configs = await _configs.GetHealthyConfigurationAsync(_logApiService, _logger, SourceName, stoppingToken);
            if (configs.Count == 0)
            {
                _logger.LogDebug("No AnypointMQ sources configured or Enabled. Skipping.");
                return false;
            }

            _logger.LogDebug("Found {HealthyCount} healthy AnypointMQ configurations", configs.Count);

            IReadOnlyDictionary<Guid, IReadOnlyList<AnypointMqMessage>> allMessages;
            try
            {
                // One call fetches messages for all queues, keyed by configuration Guid. Any
                // exception abandons the whole cycle with false, and nothing is written.
                allMessages = await _mqClient.PollAllAsync(stoppingToken);
                _logger.LogDebug("Polled AnypointMQ, received messages for {QueueCount} queues",
                    allMessages.Count);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error polling Anypoint MQ");
                return false;
            }

            var wroteAny = false;
            foreach (var cfg in configs)
            {
                // A configuration with no entry in the poll result, or with an empty list, is
                // skipped and does not set wroteAny.
                if (!allMessages.TryGetValue(cfg.ConfigurationId, out var msgs) || msgs.Count == 0)
                {
                    _logger.LogDebug("No messages for config {ConfigId}", cfg.ConfigurationId);
                    continue;
                }

                _logger.LogDebug("Processing {MessageCount} messages for config {ConfigId} with {ConsumerCount} consumers",
                    msgs.Count, cfg.ConfigurationId, cfg.ActiveConsumers);

                // ActiveConsumers caps concurrent writes: with 3 consumers and 10 messages, at
                // most 3 lambdas run at once. ParallelOptions accepts -1 for no limit and rejects
                // 0. Because items run concurrently, channel order and EventNumber order need not
                // match list order.
                await Parallel.ForEachAsync(
                    msgs,
                    new ParallelOptions { MaxDegreeOfParallelism = cfg.ActiveConsumers },
                    async (m, token) =>
                    {
                        try
                        {
                            // The lock id, dead-letter queue, organization and region travel with
                            // the body, so later stages can act on the message without its
                            // configuration.
                            var o = new LogUnionType
                            {
                                Type = SourceType.AnypointMq,
                                SourceConfigId = cfg.ConfigurationId,
                                EventNumber = _seq.GetNext(),
                                AnypointMqMessageType = new AnypointMqMessageType
                                {
                                    MessageId = m.MessageId,
                                    LockId = m.LockId,
                                    Body = m.Body,
                                    Dlq = cfg.DeadLetterQueue,
                                    OrganizationId = cfg.OrganizationId,
                                    RegionID = cfg.RegionId,
                                    IsEuPanel = cfg.IsEuPanel
                                }
                            };
                            // Size is the body's Length, counted in the body's own units.
                            o.Size = o.AnypointMqMessageType.Body.Length;
                            await writer.WriteAsync(o, token);
                            _logger.LogDebug("Written AnypointMQ message {MessageId} to channel for config {ConfigId}", m.MessageId, cfg.ConfigurationId);
                        }
                        catch (Exception ex)
                        {
                            // Errors are caught per message, so one failed build or write is
                            // logged and the remaining messages still go through.
                            _logger.LogError(ex, "Error processing MQ message {Id}", m.MessageId);
                        }
                    });

                // Set after a configuration's messages have been through the loop.
                wroteAny = true;
            }

            _logger.LogDebug("GetDataAsync completed, wroteAny: {WroteAny}", wroteAny);
            return wroteAny;
        }

        public void Reload(AgentSettingsModel settings, CancellationToken stoppingToken)
        {
            _logger.LogDebug("Reload called for AnypointMQ configurations");

            var configs = settings.Logging.AnypointMQs
                .Where(c => c.Enabled)
                .OrderBy(c => c.ConfigurationId);

            // Waits synchronously for the async check and stores its result, so _configs holds
            // only the entries that passed. GetDataAsync still repeats the check on every call.
            _configs = configs.GetHealthyConfigurationAsync(_logApiService, _logger, SourceName, stoppingToken).GetAwaiter().GetResult();

            _logger.LogDebug("Reloaded {ConfigCount} healthy AnypointMQ configurations", _configs.Count);
        }

        public void ResetLastProcessedTimeForConfiguration(Guid Id)
        {
        }


        public void Dispose()
        {
            _logger.LogDebug("Disposing AnypointMqDataCollector");
        }
    }
}
