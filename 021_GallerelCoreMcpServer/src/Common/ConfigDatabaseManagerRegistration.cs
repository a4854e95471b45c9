/*
 * Registers the configuration-database services: first the connection and the HTTP context
 * accessor, then one singleton acting-user accessor, then a scoped factory for every manager. Each
 * factory builds its manager from the shared connection string and the acting user read at the
 * moment the manager is resolved. The two composite services, IArticleComposerSource and
 * DocumentEntityLookup, take their managers from the same scope, so within one request they share
 * the very same manager instances. AddConfigDatabaseConnection must run as part of this call,
 * because every factory resolves ConfigDatabaseConnection and GetRequiredService throws if it is
 * absent.
 */
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.ContentSearch;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Core.McpServer.Common;

public static class ConfigDatabaseManagerRegistration
{
    /// <summary>
    /// Returns the same collection so the call can be chained with other registrations.
    /// </summary>
    public static IServiceCollection AddConfigDatabaseManagers(this IServiceCollection services)
    {
        // Supplies the ConfigDatabaseConnection that every factory below resolves; without it the
        // first manager resolution throws instead of failing at startup.
        services.AddConfigDatabaseConnection();
        services.AddHttpContextAccessor();

        // Acting-user accessor; every manager below is created on behalf of its ActingUser.
        services.AddSingleton<IActingUserAccessor, ActingUserAccessor>();

        // Register all manager classes with connection string from ConfigDatabaseConnection
        services.AddScoped<ArticleManager>(sp =>
        {
            // The connection string and acting user are fetched inside the factory, so they are
            // evaluated once per scope when the manager is first requested, not at registration
            // time.
            var connectionString = sp.GetRequiredService<ConfigDatabaseConnection>().GetConnectionString();
            // The user is captured into the manager at construction, and the scoped lifetime keeps
            // that instance for the rest of the scope, so a user change later in the same scope is
            // not seen by an already-built manager.
            var actingUser = sp.GetRequiredService<IActingUserAccessor>().ActingUser;
            return new ArticleManager(connectionString, actingUser);
        });

        services.AddScoped<DocumentProfileCompositeManager>(sp =>
        {
            var connectionString = sp.GetRequiredService<ConfigDatabaseConnection>().GetConnectionString();
            var actingUser = sp.GetRequiredService<IActingUserAccessor>().ActingUser;
            return new DocumentProfileCompositeManager(connectionString, actingUser);
        });

        services.AddScoped<DocumentProfilePartManager>(sp =>
        {
            var connectionString = sp.GetRequiredService<ConfigDatabaseConnection>().GetConnectionString();
            var actingUser = sp.GetRequiredService<IActingUserAccessor>().ActingUser;
            return new DocumentProfilePartManager(connectionString, actingUser);
        });

        services.AddScoped<ResourceManager>(sp =>
        {
            var connectionString = sp.GetRequiredService<ConfigDatabaseConnection>().GetConnectionString();
            var actingUser = sp.GetRequiredService<IActingUserAccessor>().ActingUser;
            return new ResourceManager(connectionString, actingUser);
        });

        services.AddScoped<MonitorViewManager>(sp =>
        {
            var connectionString = sp.GetRequiredService<ConfigDatabaseConnection>().GetConnectionString();
            var actingUser = sp.GetRequiredService<IActingUserAccessor>().ActingUser;
            return new MonitorViewManager(connectionString, actingUser);
        });

        services.AddScoped<SystemParameterManager>(sp =>
        {
            var connectionString = sp.GetRequiredService<ConfigDatabaseConnection>().GetConnectionString();
            var actingUser = sp.GetRequiredService<IActingUserAccessor>().ActingUser;
            return new SystemParameterManager(connectionString, actingUser);
        });

        services.AddScoped<ContentSearchManager>(sp =>
        {
            var connectionString = sp.GetRequiredService<ConfigDatabaseConnection>().GetConnectionString();
            var actingUser = sp.GetRequiredService<IActingUserAccessor>().ActingUser;
            return new ContentSearchManager(connectionString, actingUser);
        });

        // Built from the scoped ArticleManager and DocumentProfileCompositeManager rather than new
        // ones, so it reads through the same acting user and instances as tools that resolve those
        // managers directly.
        services.AddScoped<IArticleComposerSource>(sp =>
        {
            var articleManager = sp.GetRequiredService<ArticleManager>();
            var documentProfileCompositeManager = sp.GetRequiredService<DocumentProfileCompositeManager>();
            return new ManagerArticleComposerSource(
                articleManager,
                documentProfileCompositeManager,
                // No visibility override: every link renders.
                (ArticleLinkVisibility)null);
        });

        services.AddScoped<SystemManager>(sp =>
        {
            var connectionString = sp.GetRequiredService<ConfigDatabaseConnection>().GetConnectionString();
            var actingUser = sp.GetRequiredService<IActingUserAccessor>().ActingUser;
            return new SystemManager(connectionString, actingUser);
        });

        services.AddScoped<ServiceManager>(sp =>
        {
            var connectionString = sp.GetRequiredService<ConfigDatabaseConnection>().GetConnectionString();
            var actingUser = sp.GetRequiredService<IActingUserAccessor>().ActingUser;
            return new ServiceManager(connectionString, actingUser);
        });

        services.AddScoped<IntegrationManager>(sp =>
        {
            var connectionString = sp.GetRequiredService<ConfigDatabaseConnection>().GetConnectionString();
            var actingUser = sp.GetRequiredService<IActingUserAccessor>().ActingUser;
            return new IntegrationManager(connectionString, actingUser);
        });

        services.AddScoped<ContractManager>(sp =>
        {
            var connectionString = sp.GetRequiredService<ConfigDatabaseConnection>().GetConnectionString();
            var actingUser = sp.GetRequiredService<IActingUserAccessor>().ActingUser;
            return new ContractManager(connectionString, actingUser);
        });

        services.AddScoped<MessageTypeManager>(sp =>
        {
            var connectionString = sp.GetRequiredService<ConfigDatabaseConnection>().GetConnectionString();
            var actingUser = sp.GetRequiredService<IActingUserAccessor>().ActingUser;
            return new MessageTypeManager(connectionString, actingUser);
        });

        services.AddScoped<EndPointManager>(sp =>
        {
            var connectionString = sp.GetRequiredService<ConfigDatabaseConnection>().GetConnectionString();
            var actingUser = sp.GetRequiredService<IActingUserAccessor>().ActingUser;
            return new EndPointManager(connectionString, actingUser);
        });

        services.AddScoped<DomainManager>(sp =>
        {
            var connectionString = sp.GetRequiredService<ConfigDatabaseConnection>().GetConnectionString();
            var actingUser = sp.GetRequiredService<IActingUserAccessor>().ActingUser;
            return new DomainManager(connectionString, actingUser);
        });

        services.AddScoped<ArticleLinkManager>(sp =>
        {
            var connectionString = sp.GetRequiredService<ConfigDatabaseConnection>().GetConnectionString();
            var actingUser = sp.GetRequiredService<IActingUserAccessor>().ActingUser;
            return new ArticleLinkManager(connectionString, actingUser);
        });

        // Aggregates seven entity managers resolved from the current scope; resolving it builds
        // all seven managers, each with the current connection string and acting user.
        services.AddScoped<DocumentEntityLookup>(sp => new DocumentEntityLookup(
            sp.GetRequiredService<SystemManager>(),
            sp.GetRequiredService<ServiceManager>(),
            sp.GetRequiredService<IntegrationManager>(),
            sp.GetRequiredService<ContractManager>(),
            sp.GetRequiredService<MessageTypeManager>(),
            sp.GetRequiredService<EndPointManager>(),
            sp.GetRequiredService<DomainManager>()));

        // Registrations are only descriptors here; no manager is constructed until a scope asks
        // for one.
        return services;
    }
}
