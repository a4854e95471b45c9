using Microsoft.Extensions.Options;
using Gallerel.Agent.PickupService.Core.Interfaces;
using Gallerel.Agent.PickupService.Core.Models;
using Gallerel.Agent.PickupService.Infrastructure.Services;
using Gallerel.Agent.PickupService.Sources.Base;

namespace Gallerel.Agent.PickupService.Sources.SqlServerSource.LogProcessor
{
    /// <summary>
    /// Processes log events sourced from SQL Server tables.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Handles UnionType items with Type=Sql, using the configurations in
    /// <see cref="SettingsModel.SqlServers"/>. Extends
    /// <see cref="LogProcessorBase{T}"/>.
    /// </para>
    /// </remarks>
    public class SqlServerLogProcessor : LogProcessorBase<SqlServerSourceConfiguration>
    {
        /// <summary>
        /// Only messages with Type = Sql are routed here.
        /// </summary>
        public override SourceType HandledType => SourceType.Sql;

        public SqlServerLogProcessor(
            ILogger<SqlServerLogProcessor> logger,
            IOptionsMonitor<SettingsModel> settings,
            LogEventValidationService validator)
            : base(
                logger,
                settings,
                m => m.SqlServers,
                validator)
        {
        }

        // SQL server has inline payload. Access the LogEventJson property.
        protected override Task<string> ExtractPayloadAsync(
            UnionType message,
            CancellationToken token)
        {
            // Payload is carried in the message itself, so no I/O is needed.
            var valueAsStream = message.SqlServerType.LogEventJson;

            return Task.FromResult(valueAsStream);
        }
    }
}
