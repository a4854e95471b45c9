/*
 * Fills the dependency injection container with the data managers, repositories and composed
 * services that the web API resolves. Most types go through RegisterManager with a factory that
 * takes a connection string and a domain user, plus one shared encryption flag. Interface
 * registrations then forward to those concrete registrations, so each interface is answered by the
 * same factory rather than by a second, separately built object. Services that need several
 * managers are built by factory lambdas that pull their dependencies from the provider when they
 * are resolved, so the only objects created while this method runs are the two instances passed
 * directly to AddSingleton. The method has to run at startup, before the service provider is
 * built, or nothing it adds is visible.
 */
using Gallerel.Libraries.AspNetCore.DependencyInjection;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.ContentSearch;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Gallerel.WebAPICore.Services;
using Gallerel.WebAPICore.Services.BizTalkArticles;
using Gallerel.WebAPICore.Services.Monitoring;
using AgentRegistrationsRepo = Gallerel.Libraries.DAL.Config.AgentRegistrations;
using IAgentRegistrationsRepository = Gallerel.Libraries.DAL.Config.IAgentRegistrationsRepository;

namespace Gallerel.WebAPICore.DependencyInjection
{
	public static class RegisterManagerExtensions
	{
		/// <summary>
		/// Extension method on IServiceCollection meant to be called once during startup. The
		/// AddScoped and AddSingleton calls here append descriptors rather than replace them, so
		/// calling it twice leaves duplicate registrations, and a single-service resolve then takes
		/// the last one added.
		/// </summary>
		public static IServiceCollection RegisterManagers(this IServiceCollection services)
		{
			// One local flag passed to every RegisterManager call below, so changing it here
			// changes all of them at once. SharedAssetManager is built directly further down
			// without RegisterManager and never receives this flag.
			var useEncryption = true;

			// Each RegisterManager call takes a factory with the parameters (connectionString,
			// domainUser) and the encryption flag. The manager gets both values through its
			// constructor, so every manager built from these lambdas works with the connection and
			// user identity supplied at resolve time rather than with values fixed at startup.
			services.RegisterManager<TagManager>((string connectionString, string domainUser) => new TagManager(connectionString, domainUser), useEncryption);
			// Article Tags (authored content, DAL only)
			services.RegisterManager<ArticleTagManager>(
			    (connectionString, domainUser) => new ArticleTagManager(connectionString, domainUser),
			    useEncryption);
			services.RegisterManager<ArticleLinkManager>((string connectionString, string domainUser) => new ArticleLinkManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<ArticleBulkManager>((string connectionString, string domainUser) => new ArticleBulkManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<ActiveDirectoryGroupManager>((string connectionString, string domainUser) => new ActiveDirectoryGroupManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<SystemParameterManager>((string connectionString, string domainUser) => new SystemParameterManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<DocumentationHealthManager>((string connectionString, string domainUser) => new DocumentationHealthManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<ArticleImpactManager>((string connectionString, string domainUser) => new ArticleImpactManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<UserManager>((string connectionString, string domainUser) => new UserManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<AdminReportsManager>((string connectionString, string domainUser) => new AdminReportsManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<AlarmManager>((string connectionString, string domainUser) => new AlarmManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<ApplicationManager>((string connectionString, string domainUser) => new ApplicationManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<ArticleManager>((string connectionString, string domainUser) => new ArticleManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<ArticleRelationsManager>((string connectionString, string domainUser) => new ArticleRelationsManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<ArticleRevisionManager>((string connectionString, string domainUser) => new ArticleRevisionManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<ContentSearchManager>((string connectionString, string domainUser) => new ContentSearchManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<ContentReplaceManager>((string connectionString, string domainUser) => new ContentReplaceManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<GallerelSearchManager>((string connectionString, string domainUser) => new GallerelSearchManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<GeneratedDocumentManager>((string connectionString, string domainUser) => new GeneratedDocumentManager(connectionString, domainUser), useEncryption);
			// Forwards IGeneratedDocumentWriter to the concrete GeneratedDocumentManager
			// registration. Code that asks for the interface therefore gets the object that the
			// RegisterManager factory produced, with the same connection string and domain user,
			// instead of an unconfigured instance. The forwarding lambda runs only on resolve, so
			// its position relative to the concrete registration does not matter.
			services.AddScoped<IGeneratedDocumentWriter>(sp => sp.GetRequiredService<GeneratedDocumentManager>());
			services.RegisterManager<ArticleRecommendationManager>((string connectionString, string domainUser) => new ArticleRecommendationManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<DocumentProfilePartManager>((string connectionString, string domainUser) => new DocumentProfilePartManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<DocumentProfileCompositeManager>((string connectionString, string domainUser) => new DocumentProfileCompositeManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<CategoryManager>((string connectionString, string domainUser) => new CategoryManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<MonitorViewManager>((string connectionString, string domainUser) => new MonitorViewManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<LogViewManager>((string connectionString, string domainUser) => new LogViewManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<ResourceManager>((string connectionString, string domainUser) => new ResourceManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<PermissionManager>((string connectionString, string domainUser) => new PermissionManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<CustomMetaDataManager>((string connectionString, string domainUser) => new CustomMetaDataManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<CustomFieldManager>((string connectionString, string domainUser) => new CustomFieldManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<CustomValueManager>((string connectionString, string domainUser) => new CustomValueManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<CustomFieldTypeManager>((string connectionString, string domainUser) => new CustomFieldTypeManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<ContractManager>((string connectionString, string domainUser) => new ContractManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<ServiceManager>((string connectionString, string domainUser) => new ServiceManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<SystemManager>((string connectionString, string domainUser) => new SystemManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<IntegrationManager>((string connectionString, string domainUser) => new IntegrationManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<BPMManager>((string connectionString, string domainUser) => new BPMManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<AuditManager>((string connectionString, string domainUser) => new AuditManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<DisplayFieldConfigurationManager>((string connectionString, string domainUser) => new DisplayFieldConfigurationManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<LogDatabasesManager>((string connectionString, string domainUser) => new LogDatabasesManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<AlarmManager>((string connectionString, string domainUser) => new AlarmManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<DistributedNotificationManager>((string connectionString, string domainUser) => new DistributedNotificationManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<DisplayFieldManager>((string connectionString, string domainUser) => new DisplayFieldManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<EndPointTypeManager>((string connectionString, string domainUser) => new EndPointTypeManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<EndPointManager>((string connectionString, string domainUser) => new EndPointManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<RepositoryHardDeleteManager>((string connectionString, string domainUser) => new RepositoryHardDeleteManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<LogAgentManager>((string connectionString, string domainUser) => new LogAgentManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<LogPointManager>((string connectionString, string domainUser) => new LogPointManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<MetricManager>((string connectionString, string domainUser) => new MetricManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<TransportContractManager>((string connectionString, string domainUser) => new TransportContractManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<EventDetailManager>((string connectionString, string domainUser) => new EventDetailManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<ExternalInstanceManager>((string connectionString, string domainUser) => new ExternalInstanceManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<LogStatusCodeManager>((string connectionString, string domainUser) => new LogStatusCodeManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<LogicalOperatorsManager>((string connectionString, string domainUser) => new LogicalOperatorsManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<MathematicalOperatorsManager>((string connectionString, string domainUser) => new MathematicalOperatorsManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<DomainManager>((string connectionString, string domainUser) => new DomainManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<MessageManager>((string connectionString, string domainUser) => new MessageManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<SearchFieldLinkManager>((string connectionString, string domainUser) => new SearchFieldLinkManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<FilterGroupManager>((string connectionString, string domainUser) => new FilterGroupManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<MessageTypeManager>((string connectionString, string domainUser) => new MessageTypeManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<RoleManager>((string connectionString, string domainUser) => new RoleManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<LogSearchManager>((string connectionString, string domainUser) => new LogSearchManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<EventManager>((string connectionString, string domainUser) => new EventManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<CommentManager>((string connectionString, string domainUser) => new CommentManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<MonitorAgentConfigurationBackupManager>((string connectionString, string domainUser) => new MonitorAgentConfigurationBackupManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<SearchFieldManager>((string connectionString, string domainUser) => new SearchFieldManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<StylesheetManager>((string connectionString, string domainUser) => new StylesheetManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<AutoHealingManager>((string connectionString, string domainUser) => new AutoHealingManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<MonitorEventManager>((string connectionString, string domainUser) => new MonitorEventManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<MonitorAgentManager>((string connectionString, string domainUser) => new MonitorAgentManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<PortManager>((string connectionString, string domainUser) => new PortManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<UserNotificationManager>((string connectionString, string domainUser) => new UserNotificationManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<RepositoryParameterManager>((string connectionString, string domainUser) => new RepositoryParameterManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<ResourceDynamicValueManager>((string connectionString, string domainUser) => new ResourceDynamicValueManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<TimeIntervalConfigManager>((string connectionString, string domainUser) => new TimeIntervalConfigManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<TimeIntervalManager>((string connectionString, string domainUser) => new TimeIntervalManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<EventCommentManager>((string connectionString, string domainUser) => new EventCommentManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<RepositoryManager>((string connectionString, string domainUser) => new RepositoryManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<MapManager>((string connectionString, string domainUser) => new MapManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<AuthPolicyManager>((string connectionString, string domainUser) => new AuthPolicyManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<AutoHealingManager>((string connectionString, string domainUser) => new AutoHealingManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<MapifyFieldManager>((string connectionString, string domainUser) => new MapifyFieldManager(connectionString, domainUser), useEncryption);

			services.RegisterManager<AgentConfigurations>((string connectionString, string domainUser) => new AgentConfigurations(connectionString, domainUser), useEncryption);
			// Same concrete-then-interface pairing as above: the repository interface resolves
			// through the AgentConfigurations registration, so both names reach the manager built
			// with the request's connection context. SecretManagementCertificates below uses the
			// same pattern.
			services.AddScoped<IAgentConfigurationsRepository>(sp => sp.GetRequiredService<AgentConfigurations>());

			services.RegisterManager<SecretManagementCertificates>((string connectionString, string domainUser) => new SecretManagementCertificates(connectionString, domainUser), useEncryption);
			services.AddScoped<ISecretManagementCertificatesRepository>(sp => sp.GetRequiredService<SecretManagementCertificates>());
			services.RegisterManager<AgentRegistrationManager>((string connectionString, string domainUser) => new AgentRegistrationManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<AgentRegistrationsRepo>(
			    (connectionString, domainUser) => new AgentRegistrationsRepo(connectionString, domainUser),
			    true);
			// Same forwarding as above, so interface and concrete type yield one object per scope.
			services.AddScoped<IAgentRegistrationsRepository>(sp =>
			    sp.GetRequiredService<AgentRegistrationsRepo>());

			// Plain type mapping. The container picks a public constructor of
			// MonitorAgentSyncNotifier, fills its parameters from existing registrations, and
			// creates one instance per scope. A constructor parameter with no registration makes
			// the resolve throw.
			services.AddScoped<IMonitorAgentSyncNotifier, MonitorAgentSyncNotifier>();

			services.RegisterManager<C4DiagramRepository>((string connectionString, string domainUser) => new C4DiagramRepository(connectionString, domainUser), useEncryption);
			// C4DiagramRepository is exposed as IC4DiagramService here and as IC4NavigationSource
			// a few lines down. All three names go through the same RegisterManager factory and
			// user context, so diagram reads and navigation lookups see the same data source.
			services.AddScoped<IC4DiagramService>(sp => sp.GetRequiredService<C4DiagramRepository>());
			services.RegisterManager<IconAssetRepository>((string connectionString, string domainUser) => new IconAssetRepository(connectionString, domainUser), useEncryption);
			services.RegisterManager<C4ComponentTypeRepository>((string connectionString, string domainUser) => new C4ComponentTypeRepository(connectionString, domainUser), useEncryption);
			services.RegisterManager<C4DiagramSetRepository>((string connectionString, string domainUser) => new C4DiagramSetRepository(connectionString, domainUser), useEncryption);
			services.RegisterManager<C4DiagramBoundaryRepository>((string connectionString, string domainUser) => new C4DiagramBoundaryRepository(connectionString, domainUser), useEncryption);
			services.RegisterManager<C4DiagramNodeRepository>((string connectionString, string domainUser) => new C4DiagramNodeRepository(connectionString, domainUser), useEncryption);
			services.RegisterManager<C4BoundaryLineageManager>((string connectionString, string domainUser) => new C4BoundaryLineageManager(connectionString, domainUser), useEncryption);
			services.RegisterManager<C4DiagramNodeArticlesRepository>((string connectionString, string domainUser) => new C4DiagramNodeArticlesRepository(connectionString, domainUser), useEncryption);
			services.AddScoped<IC4DiagramNodeArticlesRepository>(sp => sp.GetRequiredService<C4DiagramNodeArticlesRepository>());
			services.RegisterManager<C4DiagramLinkRepository>(
			    (connectionString, domainUser) => new C4DiagramLinkRepository(connectionString, domainUser),
			    useEncryption);
			// IC4DiagramService forwards to C4DiagramRepository, so the resolver works on the same
			// repository object as everything else in the request that asks for either name.
			services.AddScoped<IC4DiagramResolver>(sp =>
			    new C4DiagramResolver(sp.GetRequiredService<IC4DiagramService>()));
			// The resolver passed in is itself built on IC4DiagramService. The sync service and the
			// resolver therefore see one diagram repository within a request.
			services.AddScoped<IC4DiagramLinkSyncService>(sp =>
			    new C4DiagramLinkSyncService(
			        sp.GetRequiredService<IC4DiagramService>(),
			        sp.GetRequiredService<C4DiagramNodeRepository>(),
			        sp.GetRequiredService<IC4DiagramResolver>()));
			services.AddScoped<IC4NavigationSource>(sp => sp.GetRequiredService<C4DiagramRepository>());
			// The link candidate service needs both the diagram service and the navigation source.
			// Both resolve through C4DiagramRepository, so the two constructor arguments carry the
			// same connection string and domain user.
			services.AddScoped<IC4LinkCandidateService>(sp => new C4LinkCandidateService(
				sp.GetRequiredService<IC4DiagramService>(),
				sp.GetRequiredService<IC4NavigationSource>()));
			// Gathers seven entity managers into one lookup object. It is registered only under
			// its concrete type, so consumers must ask for DocumentEntityLookup itself, and every
			// manager it holds comes from the same scope as the consumer.
			services.AddScoped<DocumentEntityLookup>(sp => new DocumentEntityLookup(
				sp.GetRequiredService<SystemManager>(),
				sp.GetRequiredService<ServiceManager>(),
				sp.GetRequiredService<IntegrationManager>(),
				sp.GetRequiredService<ContractManager>(),
				sp.GetRequiredService<MessageTypeManager>(),
				sp.GetRequiredService<EndPointManager>(),
				sp.GetRequiredService<DomainManager>()));
			services.RegisterManager<C4DiagramAssistanceSuppressionStore>((string connectionString, string domainUser) => new C4DiagramAssistanceSuppressionStore(connectionString, domainUser), useEncryption);
			// The assistance service below receives the suppression store through this interface.
			// The store is built by its RegisterManager factory and is therefore tied to the
			// current user's connection context.
			services.AddScoped<IC4DiagramAssistanceSuppressionStore>(sp => sp.GetRequiredService<C4DiagramAssistanceSuppressionStore>());
			services.AddScoped<IC4DiagramAssistanceService>(sp => new C4DiagramAssistanceService(
				sp.GetRequiredService<IC4DiagramService>(),
				sp.GetRequiredService<IC4DiagramAssistanceSuppressionStore>()));

			// Impact store is process-scoped (shared across scoped controller lifetimes).
			services.AddSingleton<IC4DiagramAssistanceImpactStore>(new InMemoryC4DiagramAssistanceImpactStore());
			// The impact service is created anew for each scope but always gets the one
			// process-wide impact store. Impacts recorded during one request can therefore be read
			// in later requests, and concurrent requests work on the same store object at the same
			// time.
			services.AddScoped<IC4DiagramAssistanceImpactService>(sp => new C4DiagramAssistanceImpactService(
				sp.GetRequiredService<IC4DiagramService>(),
				sp.GetRequiredService<IC4DiagramAssistanceImpactStore>()));

			// Constructed once while this method runs and shared by every request. The scoped IL
			// generator and BizTalk persistence service below both receive this same instance.
			services.AddSingleton<IC4LayoutService>(new C4LayoutService());

			// The policy resolver reads its settings through the SystemParameterManager resolved
			// in the same scope, so the policy follows that manager's connection context.
			services.AddScoped<SharedFilePolicyResolver>(sp => new SharedFilePolicyResolver(
				sp.GetRequiredService<SystemParameterManager>()));
			// Built by hand instead of through RegisterManager. The connection string comes from
			// IOptionsSnapshot, which is re-read for each scope, so new requests pick up
			// configuration changes. The user is the authenticated identity name. If there is no
			// HTTP context, no user, or a null name, the process account from Environment.UserName
			// is used instead. For example, a scope created outside any HTTP request has a null
			// HttpContext and falls back to the account the service runs under. GetRequiredService
			// throws if IHttpContextAccessor has no registration.
			services.AddScoped<SharedAssetManager>(sp => new SharedAssetManager(
				sp.GetRequiredService<Microsoft.Extensions.Options.IOptionsSnapshot<Gallerel.Libraries.AspNetCore.SettingModels.ConnectionStringsSettingsModel>>().Value.GallerelConfigDatabaseConnectionString,
				sp.GetRequiredService<IHttpContextAccessor>()?.HttpContext?.User?.Identity?.Name
					?? System.Environment.UserName,
				sp.GetRequiredService<SharedFilePolicyResolver>()));
			// Interface alias for the hand-built SharedAssetManager above. Both are scoped, so
			// within one request both names give the same instance.
			services.AddScoped<ISharedAssetManager>(sp => sp.GetRequiredService<SharedAssetManager>());
			// The IL generator composes the three C4 repositories, the system, service,
			// integration, repository, transport contract, BPM and message type managers, and the
			// layout service. Every manager argument is resolved from the caller's scope, while
			// the layout service is the shared singleton.
			services.AddScoped<IC4ILGeneratorService>(sp => new C4ILGeneratorService(
				sp.GetRequiredService<C4DiagramRepository>(),
				sp.GetRequiredService<C4DiagramNodeRepository>(),
				sp.GetRequiredService<C4DiagramBoundaryRepository>(),
				sp.GetRequiredService<SystemManager>(),
				sp.GetRequiredService<ServiceManager>(),
				sp.GetRequiredService<IntegrationManager>(),
				sp.GetRequiredService<RepositoryManager>(),
				sp.GetRequiredService<IC4LayoutService>(),
				sp.GetRequiredService<TransportContractManager>(),
				sp.GetRequiredService<BPMManager>(),
				sp.GetRequiredService<MessageTypeManager>()));

			// The persistence service takes seventeen dependencies, all resolved when the service
			// is first requested in a scope. The logger comes from the logging infrastructure. If
			// any argument has no registration, GetRequiredService throws
			// InvalidOperationException at that moment rather than at startup.
			services.AddScoped<BizTalkC4PersistenceService>(sp => new BizTalkC4PersistenceService(
				sp.GetRequiredService<IC4DiagramService>(),
				sp.GetRequiredService<C4DiagramSetRepository>(),
				sp.GetRequiredService<C4DiagramNodeRepository>(),
				sp.GetRequiredService<C4DiagramBoundaryRepository>(),
				sp.GetRequiredService<TagManager>(),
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
			// The concrete persistence service is scoped, so this interface and
			// IBizTalkArticleBindingSupport on the next line return the very same instance within
			// one request. State that the service keeps during that request is therefore shared
			// between the two views.
			services.AddScoped<IBizTalkC4PersistenceService>(sp => sp.GetRequiredService<BizTalkC4PersistenceService>());
			services.AddScoped<IBizTalkArticleBindingSupport>(sp => sp.GetRequiredService<BizTalkC4PersistenceService>());

			// The remaining BizTalk services are plain type mappings. The container builds each
			// one through its constructor, injecting whatever interfaces it declares. Because
			// resolution is lazy, the order of these lines does not affect which dependencies each
			// service receives.
			services.AddScoped<IBizTalkDiscoveryService, BizTalkDiscoveryService>();
			services.AddScoped<IBizTalkExternalPartyService, BizTalkExternalPartyService>();
			// The singleton factory runs on the first resolve and its result is then shared by all
			// requests. The reader is registered only under its concrete type.
			services.AddSingleton(_ => new Libraries.Core.BizTalk.Articles.Subscriptions.BizTalkOrchestrationSubscriptionReader(null));
			services.AddScoped<IBizTalkArticleExtractionService, BizTalkArticleExtractionService>();
			services.AddScoped<IBizTalkRouteSearchService, BizTalkRouteSearchService>();
			services.AddScoped<IBizTalkArticleGenerationSettingsService, BizTalkArticleGenerationSettingsService>();
			services.AddScoped<IBizTalkArticleBindingService, BizTalkArticleBindingService>();
			// A scoped mapping like its neighbours: each request gets its own RemoteActionInvoker,
			// constructed with dependencies from that request's scope.
			services.AddScoped<IRemoteActionInvoker, RemoteActionInvoker>();
			services.AddScoped<IBizTalkOrchestrationDesignService, BizTalkOrchestrationDesignService>();
			services.AddScoped<IBizTalkArticleGenerationService, BizTalkArticleGenerationService>();
			services.AddScoped<IBizTalkArticleRefreshService, BizTalkArticleRefreshService>();
			services.AddScoped<IBizTalkEndPointArticleService, BizTalkEndPointArticleService>();
			services.AddScoped<IBizTalkSystemArticleService, BizTalkSystemArticleService>();

			// Returns the same collection it was given, so startup code can chain further
			// registrations onto this call.
			return services;
		}
	}
}
