/*
 * Registers the PostgreSQL source in the service container: the source service, a log processor,
 * the handler for error and acknowledgement roles, a shared delete-request channel and a hosted
 * background service. Each handler registration creates its own singleton instance, but both
 * receive the same channel.
 */
using System.Threading.Channels;

using Gallerel.Agent.PickupService.Core.Interfaces;
using Gallerel.Agent.PickupService.Sources.PostgreSQLSource.Handlers;
using Gallerel.Agent.PickupService.Sources.PostgreSQLSource.LogProcessor;
using Gallerel.Agent.PickupService.Sources.PostgreSQLSource.Services;

namespace Gallerel.Agent.PickupService.Sources.PostgreSQLSource.Extensions;

public static class PostgreSQLExtensions {
    public static void ConfigurePostgreSQLSourceServices(this WebApplicationBuilder builder) {
        builder.Services.AddSingleton<PostgreSQLSourceService>();

        builder.Services.AddSingleton<ILogProcessor, PostgreSqlLogProcessor>();

        builder.Services.AddSingleton<IErrorHandler, PostgreSQLHandler>();
        builder.Services.AddSingleton<ILogAcknowledgementHandler, PostgreSQLHandler>();

        // The queue holds up to 5000 delete requests. Many handlers may write, only one reader is
        // expected, and writers wait while it is full instead of dropping requests.
        builder.Services.AddSingleton(_ =>
            Channel.CreateBounded<DeletePostgreSqlRow>(new BoundedChannelOptions(5000) {
                SingleWriter = false,
                SingleReader = true,
                FullMode = BoundedChannelFullMode.Wait
            }));

        builder.Services.AddHostedService<PostgreSqlDeleteBackgroundService>();
    }
}
