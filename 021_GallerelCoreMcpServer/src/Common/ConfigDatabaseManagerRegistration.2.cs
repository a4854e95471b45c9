using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.Interfaces;

namespace Gallerel.Core.McpServer.Common;

public static class ConfigDatabaseManagerRegistration
{
    /// <summary>
    /// Registers the Gallerel manager objects bound at construction time to the Gallerel configuration database (and so through
    /// <c>Gallerel.Libraries.Core</c> / <c>Gallerel.Libraries.DAL</c>).
    /// </summary>
    /// <param name="services">The service collection.</param>
    /// <param name="configuration">The MCP host configuration that holds the <c>GallerelConfig</c> connection string.</param>
    /// <returns>The same service collection, for chaining.</returns>
    public static IServiceCollection AddConfigDatabaseManagers(this IServiceCollection services, IConfiguration configuration)
    {
        var connectionString = configuration.GetConnectionString("GallerelConfig");
        if (string.IsNullOrWhiteSpace(connectionString))
        {
            throw new InvalidOperationException(
                "Connection string for 'GallerelConfig' is not configured. The Article and C4 write tools require access to the Gallerel configuration database.");
        }

        // The acting user is read off the per-request HTTP context, so the acting-user accessor comes
        // from the HTTP context accessor.
        services.AddHttpContextAccessor();
        services.AddSingleton<IActingUserAccessor, ActingUserAccessor>();

        // The managers bind to the configuration database at construction, so they are created per scope from the
        // connection string and resolved for the HTTP-context acting user.
        services.AddScoped(sp => new ArticleManager(connectionString, sp.GetRequiredService<IActingUserAccessor>().ActingUser));
        services.AddScoped(sp => new DocumentProfileCompositeManager(connectionString, sp.GetRequiredService<IActingUserAccessor>().ActingUser));
        services.AddScoped(sp => new DocumentProfilePartManager(connectionString, sp.GetRequiredService<IActingUserAccessor>().ActingUser));
        services.AddScoped(sp => new ResourceManager(connectionString, sp.GetRequiredService<IActingUserAccessor>().ActingUser));

        services.AddScoped(sp => new MonitorViewManager(connectionString, sp.GetRequiredService<IActingUserAccessor>().ActingUser));
        services.AddScoped(sp => new SystemParameterManager(connectionString, sp.GetRequiredService<IActingUserAccessor>().ActingUser));

        // The Article composer source plus the managers the C4 inventory lookups use
        // (NodeEntityLookup reads System/Service/Integration/Contract/MessageType).
        services.AddScoped<IArticleComposerSource>(sp => new ManagerArticleComposerSource(
            sp.GetRequiredService<ArticleManager>(),
            sp.GetRequiredService<DocumentProfileCompositeManager>()));
        services.AddScoped(sp => new SystemManager(connectionString, sp.GetRequiredService<IActingUserAccessor>().ActingUser));
        services.AddScoped(sp => new ServiceManager(connectionString, sp.GetRequiredService<IActingUserAccessor>().ActingUser));
        services.AddScoped(sp => new IntegrationManager(connectionString, sp.GetRequiredService<IActingUserAccessor>().ActingUser));
        services.AddScoped(sp => new ContractManager(connectionString, sp.GetRequiredService<IActingUserAccessor>().ActingUser));
        services.AddScoped(sp => new MessageTypeManager(connectionString, sp.GetRequiredService<IActingUserAccessor>().ActingUser));
        services.AddScoped(sp => new NodeEntityLookup(
            sp.GetRequiredService<SystemManager>(),
            sp.GetRequiredService<ServiceManager>(),
            sp.GetRequiredService<IntegrationManager>(),
            sp.GetRequiredService<ContractManager>(),
            sp.GetRequiredService<MessageTypeManager>()));

        return services;
    }
}
