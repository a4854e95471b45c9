/*
 * Registers the SQL Server source pipeline in the DI container: the row-reading service, the log
 * processor, the handler for errors and acknowledgements, one shared bounded delete channel, and
 * the hosted service that drains that channel.
 */
using System.Threading.Channels;
using Microsoft.AspNetCore.Builder;
using Gallerel.Agent.PickupService.Core.Interfaces;
using Gallerel.Agent.PickupService.Sources.SqlServerSource.LogProcessor;
using Gallerel.Agent.PickupService.Sources.SqlServerSource.Services;

namespace Gallerel.Agent.PickupService.Sources.SqlServerSource.Extensions
{
    public static class SqlServerExtensions
    {
        public static void ConfigureSqlServerSourceServices(
            this WebApplicationBuilder builder)
        {
            builder.Services.AddSingleton<SqlServerSourceService>();
            builder.Services.AddSingleton<ILogProcessor, SqlServerLogProcessor>();
            builder.Services.AddSingleton<IErrorHandler, SqlHandler>();
            builder.Services.AddSingleton<ILogAcknowledgementHandler, SqlHandler>();
            builder.Services.AddSingleton(_ =>
            {
                // With FullMode Wait, a writer to a channel already holding 5000 items awaits
                // until the delete service reads. Producers are slowed rather than items dropped.
                var deleteChannelOptions = new BoundedChannelOptions(5000)
                {
                    SingleWriter = false, // multiple producers ACK
                    SingleReader = true, // we have one background ACK task
                    FullMode = BoundedChannelFullMode.Wait
                };

                return Channel.CreateBounded<DeleteSqlServerRow>(deleteChannelOptions);
            });

            builder.Services.AddHostedService<SqlServerDeleteBackgroundService>();
        }

        /// <summary>
        /// An item queued for deletion. The delete service groups these by the connection string
        /// inside SqlServerType and deletes by its Id.
        /// </summary>
        public record DeleteSqlServerRow(Guid SourceConfigId, Core.Models.SqlServerType SqlServerType);
    }
}
