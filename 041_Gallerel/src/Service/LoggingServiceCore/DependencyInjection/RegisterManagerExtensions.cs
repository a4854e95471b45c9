/*
 * Registers twenty-one data-access types with the service collection through the shared
 * RegisterManager extension. Each registration supplies a factory lambda, and RegisterManager
 * passes it a connection string and a domain user. All registrations share one cachable setting
 * held in a local. The same collection is returned so startup code can keep chaining calls on it.
 */
using Gallerel.Libraries.AspNetCore.DependencyInjection;
using Gallerel.Libraries.Common.Sql;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.Helpers;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.DAL.Log;
using Gallerel.Service.LoggingServiceCore.Helpers;

namespace Gallerel.Service.LoggingServiceCore.DependencyInjection;

/// <summary>
/// Register Manager Extensions
/// </summary>
public static class RegisterManagerExtensions {
    /// <summary>
    /// Register Managers
    /// </summary>
    public static IServiceCollection RegisterManagers(this IServiceCollection services) {
        // This one switch is passed as cachable to every registration below. With it false, none
        // of these types is registered as cachable, and changing it here changes all twenty-one at
        // once.
        var isCachable = false;

        // RunApplication resolves SystemParameterManager from a scope before the host runs, so
        // removing this registration would make startup throw.
        services.RegisterManager<SystemParameterManager>(
            (connectionString, domainUser) => new SystemParameterManager(connectionString, domainUser),
            cachable: isCachable
        );

        services.RegisterManager<LogDatabasesManager>(
           (connectionString, domainUser) => new LogDatabasesManager(connectionString, domainUser),
            cachable: isCachable
           );

        // Unlike the other factories, this one ignores the domainUser argument and builds the
        // manager from the connection string alone.
        services.RegisterManager<MicrosoftSqlServerManager>(
            (connectionString, domainUser) => new MicrosoftSqlServerManager(connectionString),
            cachable: isCachable
        );

        services.RegisterManager<AuditManager>(
           (connectionString, domainUser) => new AuditManager(connectionString, domainUser),
            cachable: isCachable
           );

        services.RegisterManager<CommentManager>(
          (connectionString, domainUser) => new CommentManager(connectionString, domainUser),
           cachable: isCachable
          );

        // LogDatabases and MessageData lack the Manager suffix, as do several later types, but
        // they go through the same RegisterManager path and receive the same two constructor
        // arguments.
        services.RegisterManager<LogDatabases>(
          (connectionString, domainUser) => new LogDatabases(connectionString, domainUser),
           cachable: isCachable
        );

        services.RegisterManager<MessageData>(
          (connectionString, domainUser) => new MessageData(connectionString, domainUser),
           cachable: isCachable
        );

        services.RegisterManager<LogPointManager>(
          (connectionString, domainUser) => new LogPointManager(connectionString, domainUser),
           cachable: isCachable
        );

        // Helper types such as this one and RepositoryBindingHelper further down are registered
        // exactly like the managers, with the same factory shape and cachable flag.
        services.RegisterManager<LogPointMetricHelper>(
         (connectionString, domainUser) => new LogPointMetricHelper(connectionString, domainUser),
          cachable: isCachable
        );

        services.RegisterManager<SearchFieldManager>(
         (connectionString, domainUser) => new SearchFieldManager(connectionString, domainUser),
          cachable: isCachable
        );

        services.RegisterManager<LogAgentManager>(
         (connectionString, domainUser) => new LogAgentManager(connectionString, domainUser),
          cachable: isCachable
        );

        services.RegisterManager<EndPointManager>(
         (connectionString, domainUser) => new EndPointManager(connectionString, domainUser),
          cachable: isCachable
        );

        services.RegisterManager<EventManager>(
         (connectionString, domainUser) => new EventManager(connectionString, domainUser),
          cachable: isCachable
        );

        services.RegisterManager<SearchFieldValues>(
         (connectionString, domainUser) => new SearchFieldValues(connectionString, domainUser),
          cachable: isCachable
        );

        services.RegisterManager<MessageContexts>(
         (connectionString, domainUser) => new MessageContexts(connectionString, domainUser),
          cachable: isCachable
        );

        services.RegisterManager<MessageDataManager>(
         (connectionString, domainUser) => new MessageDataManager(connectionString, domainUser),
          cachable: isCachable
        );

        services.RegisterManager<MessageManager>(
         (connectionString, domainUser) => new MessageManager(connectionString, domainUser),
          cachable: isCachable
        );

        services.RegisterManager<MessageTypeManager>(
         (connectionString, domainUser) => new MessageTypeManager(connectionString, domainUser),
          cachable: isCachable
        );

        services.RegisterManager<RepositoryBindingHelper>(
          (connectionString, domainUser) => new RepositoryBindingHelper(connectionString, domainUser),
            cachable: isCachable
        );

        services.RegisterManager<MessageTypes>(
          (connectionString, domainUser) => new MessageTypes(connectionString, domainUser),
            cachable: isCachable
        );

        services.RegisterManager<LogStatusCodeManager>(
          (connectionString, domainUser) => new LogStatusCodeManager(connectionString, domainUser),
            cachable: isCachable
        );

        // Returning the collection lets callers chain further registrations after this one.
        return services;
    }
}
