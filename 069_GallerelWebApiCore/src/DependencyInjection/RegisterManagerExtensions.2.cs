/*
 * Builds the application's dependency-injection wiring in one extension method, which adds domain
 * managers, repositories and C4 diagram services to an IServiceCollection and returns it for
 * chaining. Most entries go through RegisterManager with a lambda that takes a connection string
 * and a domain user and passes both unchanged to the type's constructor. Several interfaces are
 * then added as scoped forwards that resolve the concrete registration, so a caller asking for the
 * interface gets whatever the concrete entry yields. Composite services are built by factory
 * delegates that pull their dependencies from the same provider when they are resolved, not when
 * they are added. SharedAssetManager takes its connection string from options and its user from
 * the current request. Two C4 services are singletons created once, during registration.
 */
using Microsoft.Extensions.DependencyInjection;
using Gallerel.Libraries.AspNetCore.DependencyInjection.Extensions;
using Gallerel.Libraries.Core;

using AgentConfigurationsRepo = Gallerel.Libraries.DAL.Config.AgentConfigurations;
using IAgentConfigurationsRepository = Gallerel.Libraries.DAL.Config.IAgentConfigurationsRepository;
using ISecretManagementCertificatesRepository = Gallerel.Libraries.DAL.Config.ISecretManagementCertificatesRepository;
using SecretManagementCertificatesRepo = Gallerel.Libraries.DAL.Config.SecretManagementCertificates;
using Gallerel.WebAPICore.Services;
using Gallerel.Libraries.Core.Interfaces;
using C4DiagramNodeArticlesRepo = Gallerel.Libraries.DAL.Config.C4DiagramNodeArticlesRepository;
using IC4DiagramNodeArticlesRepository = Gallerel.Libraries.DAL.Config.IC4DiagramNodeArticlesRepository;

namespace Gallerel.WebAPICore.DependencyInjection;

/// <summary>
/// Extension methods for registering manager services, repositories and related services
/// </summary>
public static class RegisterManagerExtensions
{
    /// <summary>
    /// Register all domain managers, repositories and related services
    /// </summary>
    /// <param name="services">The IServiceCollection</param>
    /// <returns>The service collection for chaining</returns>
    public static IServiceCollection RegisterManagers(this IServiceCollection services)
    {
        // Passed as the third argument to nearly every RegisterManager call, so changing this one
        // value changes all of them at once. The agent configuration and secret management
        // certificate calls pass a literal true instead and would keep that value.
        const bool RegisterWithInterface = true;

        // ============================================================
        // AUTHORED FEATURES
        // ============================================================

        // Article Links (authored content, DAL only)
        services.RegisterManager<ArticleLinkManager>(
            (connectionString, domainUser) => new ArticleLinkManager(connectionString, domainUser),
            RegisterWithInterface);


        // Libraries.Core.ArticleBulkManager binds because this file's namespace lies under
        // Gallerel, so Libraries resolves to Gallerel.Libraries.
        services.RegisterManager<Gallerel.Libraries.Core.ArticleBulkManager>(
    (connectionString, domainUser) => new Libraries.Core.ArticleBulkManager(connectionString, domainUser),
    RegisterWithInterface);

        // Active Directory Group Manager (authored content, DAL only)
        services.RegisterManager<ActiveDirectoryGroupManager>(
            (connectionString, domainUser) => new ActiveDirectoryGroupManager(connectionString, domainUser),
            RegisterWithInterface);

        // System Parameters (authored content, DAL only)
        services.RegisterManager<SystemParameterManager>(
            (connectionString, domainUser) => new SystemParameterManager(connectionString, domainUser),
            RegisterWithInterface);

        // Documentation Health (authored content, DAL only)
        services.RegisterManager<DocumentationHealthManager>(
            (connectionString, domainUser) => new DocumentationHealthManager(connectionString, domainUser),
            RegisterWithInterface);

        // Article Impact (authored content, DAL only)
        services.RegisterManager<ArticleImpactManager>(
            (connectionString, domainUser) => new ArticleImpactManager(connectionString, domainUser),
            RegisterWithInterface);

        // Users, admin reports, alarms and applications
        services.RegisterManager<UserManager>(
            (connectionString, domainUser) => new UserManager(connectionString, domainUser),
            RegisterWithInterface);

        // No factory in this method asks for AdminReportsManager. Only consumers that resolve it
        // from the container directly reach this registration.
        services.RegisterManager<AdminReportsManager>(
            (connectionString, domainUser) => new AdminReportsManager(connectionString, domainUser),
            RegisterWithInterface);

        services.RegisterManager<AlarmManager>(
            (connectionString, domainUser) => new AlarmManager(connectionString, domainUser),
            RegisterWithInterface);

        // Every lambda in these groups has the same shape. The two values RegisterManager supplies
        // go straight into the constructor, with no validation or defaulting added here, so
        // whatever RegisterManager passes, null included, is what the manager receives.
        services.RegisterManager<ApplicationManager>(
            (connectionString, domainUser) => new ApplicationManager(connectionString, domainUser),
            RegisterWithInterface);

        // ============================================================
        // AUTHORED FEATURES - DOMAIN ENTITIES
        // ============================================================

        // Articles (Domain + revisions, shared content)
        services.RegisterManager<ArticleManager>(
            (connectionString, domainUser) => new ArticleManager(connectionString, domainUser),
            RegisterWithInterface);

        // ArticleRelations (Context + query methods, polymorphic linking)
        services.RegisterManager<ArticleRelationsManager>(
            (connectionString, domainUser) => new ArticleRelationsManager(connectionString, domainUser),
            RegisterWithInterface);

        // ArticleRevisions (Revision management, draft/published/archived states)
        services.RegisterManager<ArticleRevisionManager>(
            (connectionString, domainUser) => new ArticleRevisionManager(connectionString, domainUser),
            RegisterWithInterface);

        services.RegisterManager<ArticleRecommendationManager>(
            (connectionString, domainUser) => new ArticleRecommendationManager(connectionString, domainUser),
            RegisterWithInterface);

        // DocumentProfileParts (Per-entity document profile slots)
        services.RegisterManager<DocumentProfilePartManager>(
            (connectionString, domainUser) => new DocumentProfilePartManager(connectionString, domainUser),
            RegisterWithInterface);

        // DocumentProfileComposite (Complete document composition)
        services.RegisterManager<DocumentProfileCompositeManager>(
            (connectionString, domainUser) => new DocumentProfileCompositeManager(connectionString, domainUser),
            RegisterWithInterface);
        // The container looks services up by type, not by the order they were added. Moving a
        // registration within this method changes nothing unless the same service type is added
        // more than once, in which case the last registration is the one a single-service resolve
        // returns.
        services.RegisterManager<CategoryManager>(
            (connectionString, domainUser) => new CategoryManager(connectionString, domainUser),
            RegisterWithInterface);

        // MonitorViews (Monitor views configuration)
        services.RegisterManager<MonitorViewManager>(
            (connectionString, domainUser) => new MonitorViewManager(connectionString, domainUser),
            RegisterWithInterface);

        // LogViews, Resources and Permissions
        services.RegisterManager<LogViewManager>(
            (connectionString, domainUser) => new LogViewManager(connectionString, domainUser),
            RegisterWithInterface);

        // The BizTalk persistence factory further down resolves ResourceManager by its concrete
        // type. That factory therefore depends on RegisterManager adding the class itself, not
        // only an interface for it.
        services.RegisterManager<ResourceManager>(
            (connectionString, domainUser) => new ResourceManager(connectionString, domainUser),
            RegisterWithInterface);

        services.RegisterManager<PermissionManager>(
            (connectionString, domainUser) => new PermissionManager(connectionString, domainUser),
            RegisterWithInterface);

        // ============================================================
        // CONFIGURATION/MONITORING FEATURES
        // ============================================================

        // Custom Metadata and Fields (configuration feature)
        services.RegisterManager<CustomMetaDataManager>(
            (connectionString, domainUser) => new CustomMetaDataManager(connectionString, domainUser),
            RegisterWithInterface);

        services.RegisterManager<CustomFieldManager>(
            (connectionString, domainUser) => new CustomFieldManager(connectionString, domainUser),
            RegisterWithInterface);

        services.RegisterManager<CustomValueManager>(
            (connectionString, domainUser) => new CustomValueManager(connectionString, domainUser),
            RegisterWithInterface);

        services.RegisterManager<CustomFieldTypeManager>(
            (connectionString, domainUser) => new CustomFieldTypeManager(connectionString, domainUser),
            RegisterWithInterface);

        // Contracts and Services (configuration feature)
        services.RegisterManager<ContractManager>(
            (connectionString, domainUser) => new ContractManager(connectionString, domainUser),
            RegisterWithInterface);

        // NodeEntityLookup, C4ILGeneratorService and the BizTalk persistence service all take
        // ServiceManager by concrete type from the container. A change to its constructor
        // signature therefore touches only this lambda, because those factories receive the
        // finished instance.
        services.RegisterManager<ServiceManager>(
            (connectionString, domainUser) => new ServiceManager(connectionString, domainUser),
            RegisterWithInterface);

        // SystemManager has the same three consumers as ServiceManager: NodeEntityLookup,
        // C4ILGeneratorService and the BizTalk persistence service each request it by concrete
        // type.
        services.RegisterManager<SystemManager>(
            (connectionString, domainUser) => new SystemManager(connectionString, domainUser),
            RegisterWithInterface);

        // Integrations and BPM (configuration feature)
        services.RegisterManager<IntegrationManager>(
            (connectionString, domainUser) => new IntegrationManager(connectionString, domainUser),
            RegisterWithInterface);

        services.RegisterManager<BPMManager>(
            (connectionString, domainUser) => new BPMManager(connectionString, domainUser),
            RegisterWithInterface);

        // Audit Log
        services.RegisterManager<AuditManager>(
            (connectionString, domainUser) => new AuditManager(connectionString, domainUser),
            RegisterWithInterface);

        // Display Configuration and Alarms (monitoring feature)
        services.RegisterManager<DisplayFieldConfigurationManager>(
            (connectionString, domainUser) => new DisplayFieldConfigurationManager(connectionString, domainUser),
            RegisterWithInterface);

        services.RegisterManager<LogDatabasesManager>(
            (connectionString, domainUser) => new LogDatabasesManager(connectionString, domainUser),
            RegisterWithInterface);

        services.RegisterManager<AlarmManager>(
            (connectionString, domainUser) => new AlarmManager(connectionString, domainUser),
            RegisterWithInterface);

        services.RegisterManager<DistributedNotificationManager>(
            (connectionString, domainUser) => new DistributedNotificationManager(connectionString, domainUser),
            RegisterWithInterface);

        // Display Fields and EndPoints (monitoring feature)
        services.RegisterManager<DisplayFieldManager>(
            (connectionString, domainUser) => new DisplayFieldManager(connectionString, domainUser),
            RegisterWithInterface);

        services.RegisterManager<EndPointTypeManager>(
            (connectionString, domainUser) => new EndPointTypeManager(connectionString, domainUser),
            RegisterWithInterface);

        // EndPointManager is one of the managers the BizTalk persistence factory resolves by
        // concrete type, so that factory fails to resolve if this entry does not register the
        // class.
        services.RegisterManager<EndPointManager>(
            (connectionString, domainUser) => new EndPointManager(connectionString, domainUser),
            RegisterWithInterface);

        services.RegisterManager<LogAgentManager>(
            (connectionString, domainUser) => new LogAgentManager(connectionString, domainUser),
            RegisterWithInterface);

        services.RegisterManager<LogPointManager>(
            (connectionString, domainUser) => new LogPointManager(connectionString, domainUser),
            RegisterWithInterface);

        services.RegisterManager<MetricManager>(
            (connectionString, domainUser) => new MetricManager(connectionString, domainUser),
            RegisterWithInterface);

        // TransportContractManager, like EndPointManager, is requested by concrete type by the
        // BizTalk persistence factory.
        services.RegisterManager<TransportContractManager>(
            (connectionString, domainUser) => new TransportContractManager(connectionString, domainUser),
            RegisterWithInterface);

        services.RegisterManager<EventDetailManager>(
            (connectionString, domainUser) => new EventDetailManager(connectionString, domainUser),
            RegisterWithInterface);

        services.RegisterManager<ExternalInstanceManager>(
            (connectionString, domainUser) => new ExternalInstanceManager(connectionString, domainUser),
            RegisterWithInterface);

        services.RegisterManager<LogStatusCodeManager>(
            (connectionString, domainUser) => new LogStatusCodeManager(connectionString, domainUser),
            RegisterWithInterface);

        // LogicalOperators and MathematicalOperators (messaging feature)
        services.RegisterManager<LogicalOperatorsManager>(
            (connectionString, domainUser) => new LogicalOperatorsManager(connectionString, domainUser),
            RegisterWithInterface);

        services.RegisterManager<MathematicalOperatorsManager>(
            (connectionString, domainUser) => new MathematicalOperatorsManager(connectionString, domainUser),
            RegisterWithInterface);

        // Domains (messaging feature)
        services.RegisterManager<DomainManager>(
            (connectionString, domainUser) => new DomainManager(connectionString, domainUser),
            RegisterWithInterface);

        // Messages (messaging feature)
        services.RegisterManager<MessageManager>(
            (connectionString, domainUser) => new MessageManager(connectionString, domainUser),
            RegisterWithInterface);

        // SearchFieldLink and FilterGroups (search feature)
        services.RegisterManager<SearchFieldLinkManager>(
            (connectionString, domainUser) => new SearchFieldLinkManager(connectionString, domainUser),
            RegisterWithInterface);

        services.RegisterManager<FilterGroupManager>(
            (connectionString, domainUser) => new FilterGroupManager(connectionString, domainUser),
            RegisterWithInterface);

        // MessageType and Roles (metadata feature)
        services.RegisterManager<MessageTypeManager>(
            (connectionString, domainUser) => new MessageTypeManager(connectionString, domainUser),
            RegisterWithInterface);

        services.RegisterManager<RoleManager>(
            (connectionString, domainUser) => new RoleManager(connectionString, domainUser),
            RegisterWithInterface);

        // LogSearch and Event (search/event feature)
        services.RegisterManager<LogSearchManager>(
            (connectionString, domainUser) => new LogSearchManager(connectionString, domainUser),
            RegisterWithInterface);

        services.RegisterManager<EventManager>(
            (connectionString, domainUser) => new EventManager(connectionString, domainUser),
            RegisterWithInterface);

        // Comment and MonitorAgentConfigurationBackup (configuration feature)
        services.RegisterManager<CommentManager>(
            (connectionString, domainUser) => new CommentManager(connectionString, domainUser),
            RegisterWithInterface);

        services.RegisterManager<MonitorAgentConfigurationBackupManager>(
            (connectionString, domainUser) => new MonitorAgentConfigurationBackupManager(connectionString, domainUser),
            RegisterWithInterface);

        // SearchField, Stylesheet, and AutoHealingManager (search/dashboard feature)
        services.RegisterManager<SearchFieldManager>(
            (connectionString, domainUser) => new SearchFieldManager(connectionString, domainUser),
            RegisterWithInterface);

        services.RegisterManager<StylesheetManager>(
            (connectionString, domainUser) => new StylesheetManager(connectionString, domainUser),
            RegisterWithInterface);

        services.RegisterManager<AutoHealingManager>(
            (connectionString, domainUser) => new AutoHealingManager(connectionString, domainUser),
            RegisterWithInterface);

        // MonitorEvent, MonitorAgent, Port, and UserNotification (monitoring configuration feature)
        services.RegisterManager<MonitorEventManager>(
            (connectionString, domainUser) => new MonitorEventManager(connectionString, domainUser),
            RegisterWithInterface);

        services.RegisterManager<MonitorAgentManager>(
            (connectionString, domainUser) => new MonitorAgentManager(connectionString, domainUser),
            RegisterWithInterface);

        services.RegisterManager<PortManager>(
            (connectionString, domainUser) => new PortManager(connectionString, domainUser),
            RegisterWithInterface);

        services.RegisterManager<UserNotificationManager>(
            (connectionString, domainUser) => new UserNotificationManager(connectionString, domainUser),
            RegisterWithInterface);

        // RepositoryParameter, ResourceDynamicValue, TimeIntervalConfig, TimeInterval (configuration feature)
        services.RegisterManager<RepositoryParameterManager>(
            (connectionString, domainUser) => new RepositoryParameterManager(connectionString, domainUser),
            RegisterWithInterface);

        services.RegisterManager<ResourceDynamicValueManager>(
            (connectionString, domainUser) => new ResourceDynamicValueManager(connectionString, domainUser),
            RegisterWithInterface);

        services.RegisterManager<TimeIntervalConfigManager>(
            (connectionString, domainUser) => new TimeIntervalConfigManager(connectionString, domainUser),
            RegisterWithInterface);

        services.RegisterManager<TimeIntervalManager>(
            (connectionString, domainUser) => new TimeIntervalManager(connectionString, domainUser),
            RegisterWithInterface);

        // EventCommentManager (monitoring event comments)
        services.RegisterManager<EventCommentManager>(
            (connectionString, domainUser) => new EventCommentManager(connectionString, domainUser),
            RegisterWithInterface);

        // Repository Manager
        services.RegisterManager<RepositoryManager>(
            (connectionString, domainUser) => new RepositoryManager(connectionString, domainUser),
            RegisterWithInterface);

        // Map Manager
        services.RegisterManager<MapManager>(
            (connectionString, domainUser) => new MapManager(connectionString, domainUser),
            RegisterWithInterface);

        // AuthPolicy Manager (Policy-Based Authorization)
        services.RegisterManager<AuthPolicyManager>(
            (connectionString, domainUser) => new AuthPolicyManager(connectionString, domainUser),
            RegisterWithInterface);

        // Auto-Healing Manager
        services.RegisterManager<AutoHealingManager>(
            (connectionString, domainUser) => new AutoHealingManager(connectionString, domainUser),
            RegisterWithInterface);

        // Mapify Field Manager
        services.RegisterManager<MapifyFieldManager>(
            (connectionString, domainUser) => new MapifyFieldManager(connectionString, domainUser),
            RegisterWithInterface);

        // ============================================================
        // GALLEREL AGENT CONFIGURATION (DAL-only)
        // ============================================================
        // AgentConfigurations, SecretManagementCertificates and AgentRegistrations
        // are registered scoped, also by their repository interfaces.

        services.RegisterManager<AgentConfigurationsRepo>(
            (connectionString, domainUser) => new AgentConfigurationsRepo(connectionString, domainUser),
            true);
        // The interface is forwarded to the concrete registration rather than given a second
        // implementation, so both names lead to the same factory. Because the forward is scoped, a
        // scope caches the first object it returns. If the concrete type had no registration,
        // GetRequiredService would throw InvalidOperationException the first time the interface is
        // requested, not at startup.
        services.AddScoped<IAgentConfigurationsRepository>(sp =>
            sp.GetRequiredService<AgentConfigurationsRepo>());

        services.RegisterManager<SecretManagementCertificatesRepo>(
            (connectionString, domainUser) => new SecretManagementCertificatesRepo(connectionString, domainUser),
            true);
        // Uses the same forward pattern as the agent configuration repository. Consumers of the
        // interface and of SecretManagementCertificatesRepo both end up at the RegisterManager
        // factory above.
        services.AddScoped<ISecretManagementCertificatesRepository>(sp =>
            sp.GetRequiredService<SecretManagementCertificatesRepo>());


        // MonitorAgent update notifier
        services.AddScoped<IMonitorAgentSyncNotifier, MonitorAgentSyncNotifier>();

        // ============================================================
        // SHARED ASSETS / C4 DIAGRAMS (DAL-only)
        // ============================================================

        // C4 Diagram Repositories
        services.RegisterManager<C4DiagramRepository>(
            (connectionString, domainUser) => new C4DiagramRepository(connectionString, domainUser),
            RegisterWithInterface);

        // Interface registrations for resolver/service pattern (scoped to ensure single instance per request)
        services.AddScoped<IC4DiagramService>(sp => sp.GetRequiredService<C4DiagramRepository>());
        // No factory in this method consumes IconAssetRepository.
        services.RegisterManager<IconAssetRepository>(
            (connectionString, domainUser) => new IconAssetRepository(connectionString, domainUser),
            RegisterWithInterface);
        // Only the BizTalk persistence factory resolves C4ComponentTypeRepository by concrete
        // type.
        services.RegisterManager<C4ComponentTypeRepository>(
            (connectionString, domainUser) => new C4ComponentTypeRepository(connectionString, domainUser),
            RegisterWithInterface);
        // C4DiagramSetRepository is taken by concrete type only by the BizTalk persistence
        // factory.
        services.RegisterManager<C4DiagramSetRepository>(
            (connectionString, domainUser) => new C4DiagramSetRepository(connectionString, domainUser),
            RegisterWithInterface);
        // Both C4ILGeneratorService and the BizTalk persistence service need
        // C4DiagramBoundaryRepository by concrete type.
        services.RegisterManager<C4DiagramBoundaryRepository>(
            (connectionString, domainUser) => new C4DiagramBoundaryRepository(connectionString, domainUser),
            RegisterWithInterface);
        // C4DiagramNodeRepository is likewise a concrete-type dependency of both
        // C4ILGeneratorService and the BizTalk persistence service.
        services.RegisterManager<C4DiagramNodeRepository>(
            (connectionString, domainUser) => new C4DiagramNodeRepository(connectionString, domainUser),
            RegisterWithInterface);
        services.RegisterManager<C4DiagramNodeArticlesRepo>(
            (connectionString, domainUser) => new C4DiagramNodeArticlesRepo(connectionString, domainUser),
            RegisterWithInterface);
        // Forwards the node-articles interface to the concrete repository in the same way as the
        // agent configuration pair, so both names share one factory.
        services.AddScoped<IC4DiagramNodeArticlesRepository>(sp =>
            sp.GetRequiredService<C4DiagramNodeArticlesRepo>());

        // Receives the diagram service through the IC4DiagramService forward. That forward returns
        // whatever C4DiagramRepository resolves to, and because the forward is scoped, every
        // consumer in one request gets the same object.
        services.AddScoped<IC4LinkCandidateService>(sp =>
            new C4LinkCandidateService(sp.GetRequiredService<IC4DiagramService>()));
        // The generic argument is inferred from the lambda, so NodeEntityLookup is registered
        // under its own class and must be requested that way. Its five managers come from the
        // current scope by concrete type, which again relies on RegisterManager registering the
        // classes themselves.
        services.AddScoped(sp => new NodeEntityLookup(
            sp.GetRequiredService<SystemManager>(),
            sp.GetRequiredService<ServiceManager>(),
            sp.GetRequiredService<IntegrationManager>(),
            sp.GetRequiredService<ContractManager>(),
            sp.GetRequiredService<MessageTypeManager>()));
        services.RegisterManager<C4DiagramAssistanceSuppressionStore>(
            (connectionString, domainUser) => new C4DiagramAssistanceSuppressionStore(connectionString, domainUser),
            RegisterWithInterface);
        // Forwards the suppression-store interface to the concrete store so that the assistance
        // service below can depend on the interface alone.
        services.AddScoped<IC4DiagramAssistanceSuppressionStore>(sp =>
            sp.GetRequiredService<C4DiagramAssistanceSuppressionStore>());
        // IC4DiagramService and IC4DiagramAssistanceSuppressionStore are both scoped forwards.
        // Within one request this service therefore shares the same two instances with every other
        // consumer of those interfaces.
        services.AddScoped<IC4DiagramAssistanceService>(sp =>
            new C4DiagramAssistanceService(
                sp.GetRequiredService<IC4DiagramService>(),
                sp.GetRequiredService<IC4DiagramAssistanceSuppressionStore>()));
        // The instance is created once, here during registration, and every scope receives that
        // same object. Whatever it keeps outlives individual requests and is shared by concurrent
        // ones.
        services.AddSingleton<IC4DiagramAssistanceImpactStore>(new InMemoryC4DiagramAssistanceImpactStore());
        // A scoped service that depends on a singleton store is permitted. The reverse, a
        // singleton capturing a scoped service, is what the container's scope validation rejects.
        services.AddScoped<IC4DiagramAssistanceImpactService>(sp =>
            new C4DiagramAssistanceImpactService(
                sp.GetRequiredService<IC4DiagramService>(),
                sp.GetRequiredService<IC4DiagramAssistanceImpactStore>()));
        // Created eagerly and shared by every scope. C4ILGeneratorService and the BizTalk
        // persistence service both receive this one instance, so any state it holds is visible to
        // concurrent requests.
        services.AddSingleton<IC4LayoutService>(new C4LayoutService());

        // ============================================================
        // SHARED FILE / ICON TREE SERVICES
        // ============================================================

        services.AddScoped(sp =>
            new SharedFilePolicyResolver(
                sp.GetRequiredService<SystemParameterManager>()));

        // SharedAssetManager: constructed via factory so GallerelConfigDatabaseConnectionString
        // (read from appsettings by the host) and the current user can be injected.
        services.AddScoped(sp =>
        {
            // IOptionsSnapshot is computed once per scope, so a reloaded configuration value
            // reaches the next request without a restart. It can only be resolved from a scope,
            // which holds here because this factory is itself scoped.
            var connStrings = sp.GetRequiredService<Microsoft.Extensions.Options.IOptionsSnapshot<Libraries.AspNetCore.SettingModels.ConnectionStringsSettingsModel>>().Value;
            // GetRequiredService throws InvalidOperationException if the host has not registered
            // IHttpContextAccessor.
            var httpCtx = sp.GetRequiredService<Microsoft.AspNetCore.Http.IHttpContextAccessor>();
            // Each null-conditional step falls through to the process account. A scope created
            // outside any HTTP request has no HttpContext, and an identity can have a null Name.
            // An authenticated request therefore yields its identity name, while a background
            // scope yields System.Environment.UserName of the account running the host.
            var user = httpCtx?.HttpContext?.User?.Identity?.Name ?? System.Environment.UserName;
            // Comes from the same scope, so this is the SharedFilePolicyResolver that was built
            // above from SystemParameterManager for this request.
            var policyResolver = sp.GetRequiredService<SharedFilePolicyResolver>();
            // Unlike the RegisterManager entries, the connection string comes from the
            // GallerelConfigDatabaseConnectionString setting and the user from the request. Both
            // are fixed when this scoped instance is first created in a scope.
            return new SharedAssetManager(connStrings.GallerelConfigDatabaseConnectionString, user, policyResolver);
        });

        // Forwards the interface to the factory above, so ISharedAssetManager consumers get the
        // same per-scope instance as those asking for the class.
        services.AddScoped<ISharedAssetManager>(sp =>
            sp.GetRequiredService<SharedAssetManager>());

        // The container's build-time validation does not look inside factory delegates. A
        // dependency here that has no registration therefore surfaces only as an exception when
        // IC4ILGeneratorService is first resolved. The nine arguments come from the current scope,
        // and the layout service is the shared singleton.
        services.AddScoped<IC4ILGeneratorService>(sp =>
            new C4ILGeneratorService(
                sp.GetRequiredService<C4DiagramRepository>(),
                sp.GetRequiredService<C4DiagramNodeRepository>(),
                sp.GetRequiredService<C4DiagramLinkRepository>(),
                sp.GetRequiredService<C4DiagramBoundaryRepository>(),
                sp.GetRequiredService<SystemManager>(),
                sp.GetRequiredService<ServiceManager>(),
                sp.GetRequiredService<IntegrationManager>(),
                sp.GetRequiredService<RepositoryManager>(),
                sp.GetRequiredService<IC4LayoutService>()));

        // ============================================================
        // BIZTALK C4 PERSISTENCE SERVICE
        // ============================================================

        services.AddScoped<IBizTalkC4PersistenceService>(sp => new BizTalkC4PersistenceService(
            sp.GetRequiredService<IC4DiagramService>(),
            sp.GetRequiredService<C4DiagramSetRepository>(),
            sp.GetRequiredService<C4DiagramNodeRepository>(),
            sp.GetRequiredService<C4DiagramBoundaryRepository>(),
            sp.GetRequiredService<ArticleTagManager>(),
            sp.GetRequiredService<CustomMetaDataManager>(),
            sp.GetRequiredService<Microsoft.Extensions.Logging.ILogger<BizTalkC4PersistenceService>>(),
            sp.GetRequiredService<IC4DiagramSetSecurityService>(),
            sp.GetRequiredService<ServiceManager>(),
            sp.GetRequiredService<C4ComponentTypeRepository>(),
            sp.GetRequiredService<ResourceManager>(),
            sp.GetRequiredService<SystemManager>(),
            sp.GetRequiredService<IntegrationManager>(),
            sp.GetRequiredService<MessageTypeManager>(),
            sp.GetRequiredService<EndPointManager>(),
            sp.GetRequiredService<TransportContractManager>(),
            sp.GetRequiredService<IC4LayoutService>()));

        // BizTalk discovery orchestrator
        services.AddScoped<IBizTalkDiscoveryService, BizTalkDiscoveryService>();

        // Returning the same collection lets the host chain further registration calls after
        // RegisterManagers.
        return services;
    }
}
