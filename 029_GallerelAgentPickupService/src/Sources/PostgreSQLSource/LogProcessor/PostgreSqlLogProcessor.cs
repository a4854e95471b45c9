/*
 * Lets the shared log-processing base handle PostgreSQL messages, selecting the PostgreSQL
 * configurations from settings. The event JSON already travels inside the message, so no read is
 * needed.
 */
using Microsoft.Extensions.Options;

using Gallerel.Agent.PickupService.Core.Models;
using Gallerel.Agent.PickupService.Infrastructure.Services;
using Gallerel.Agent.PickupService.Sources.Base;

namespace Gallerel.Agent.PickupService.Sources.PostgreSQLSource.LogProcessor;

public class PostgreSqlLogProcessor : LogProcessorBase<PostgreSQLSourceConfiguration> {
    public PostgreSqlLogProcessor(ILogger<PostgreSqlLogProcessor> logger,
        IOptionsMonitor<SettingsModel> settings,
        LogEventValidationService validator) : base(logger, settings, m => m.PostgreSQLs, validator) {}

    public override SourceType HandledType => SourceType.PostgreSql;

    /// <summary>
    /// Returns the JSON carried on the message as-is, wrapped in a completed task.
    /// </summary>
    protected override Task<string> ExtractPayloadAsync(UnionType message, CancellationToken token) {
        return Task.FromResult(message.PostgreSQLMessageType.LogEventJson);
    }
}
