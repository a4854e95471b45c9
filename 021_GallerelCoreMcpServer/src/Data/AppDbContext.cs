/*
 * Maps the application's entity types for Entity Framework Core, each DbSet property exposing one
 * entity type for LINQ queries and change tracking. The model is built in one fixed order:
 * OnModelCreating runs the base hook, then the shared static ScaffoldedModelConfiguration, then
 * OnModelCreatingPartial. OnModelCreatingPartial applies MessageViewConfiguration last, so its
 * settings replace any the scaffolded step made for the same properties. All options, including
 * the database provider and connection string, come from outside: from dependency injection at run
 * time, or from AppDbContextFactory at design time.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Gallerel.Core.McpServer.Data.Entities.Scaffolded;
using Gallerel.Core.McpServer.Data.Configurations;

namespace Gallerel.Core.McpServer.Data;

/// <summary>
/// Holds no state of its own beyond what DbContext provides. Like any DbContext, an instance tracks
/// the entities loaded through it, so it is meant to be short-lived and not shared across threads.
/// </summary>
public class AppDbContext : DbContext
{
    /// <summary>
    /// Takes options typed to AppDbContext so a dependency injection container can tell this
    /// registration apart from other contexts. The options must already name a provider, as the
    /// factory does with UseSqlServer, or the context fails when it first needs the database.
    /// </summary>
    public AppDbContext(DbContextOptions<AppDbContext> options)
:
        base(options)
    {
    }

    /// <summary>
    /// Every set is virtual, so a subclass or a mocking library can replace it, and DbContext fills
    /// each setter on construction. By EF Core convention a set's property name is the default
    /// table name unless the configuration applied in OnModelCreating names the table explicitly.
    /// </summary>
    public virtual DbSet<ActiveDirectoryGroup> ActiveDirectoryGroups { get; set; }

    public virtual DbSet<ActiveDirectoryGroupsInRole> ActiveDirectoryGroupsInRoles { get; set; }

    public virtual DbSet<Alarm> Alarms { get; set; }

    public virtual DbSet<AlarmsInMessageView> AlarmsInMessageViews { get; set; }

    public virtual DbSet<Application> Applications { get; set; }

    public virtual DbSet<ApplicationsInArticle> ApplicationsInArticles { get; set; }

    public virtual DbSet<ApplicationsInMessageView> ApplicationsInMessageViews { get; set; }

    public virtual DbSet<ApplicationsInResourceDynamicValue> ApplicationsInResourceDynamicValues { get; set; }

    public virtual DbSet<Article> Articles { get; set; }

    public virtual DbSet<ArticleTag> ArticleTags { get; set; }

    public virtual DbSet<ArticleTagsInArticle> ArticleTagsInArticles { get; set; }

    public virtual DbSet<ArticleMetaData> ArticleMetaData { get; set; }

    public virtual DbSet<AutoHealing> AutoHealings { get; set; }

    public virtual DbSet<BPM> BPMs { get; set; }

    public virtual DbSet<BizTalkLogAgent> BizTalkLogAgents { get; set; }

    public virtual DbSet<CategoriesInArticle> CategoriesInArticles { get; set; }

    public virtual DbSet<CategoriesInMessageView> CategoriesInMessageViews { get; set; }

    public virtual DbSet<CategoriesInResourceDynamicValue> CategoriesInResourceDynamicValues { get; set; }

    public virtual DbSet<Category> Categories { get; set; }

    public virtual DbSet<Contract> Contracts { get; set; }

    public virtual DbSet<ContractsInIntegration> ContractsInIntegrations { get; set; }

    public virtual DbSet<CustomField> CustomFields { get; set; }

    public virtual DbSet<CustomFieldType> CustomFieldTypes { get; set; }

    public virtual DbSet<CustomFieldsInArticle> CustomFieldsInArticles { get; set; }

    public virtual DbSet<CustomFieldsInContract> CustomFieldsInContracts { get; set; }

    public virtual DbSet<CustomFieldsInEndPoint> CustomFieldsInEndPoints { get; set; }

    public virtual DbSet<CustomFieldsInIntegration> CustomFieldsInIntegrations { get; set; }

    public virtual DbSet<CustomFieldsInMessageType> CustomFieldsInMessageTypes { get; set; }

    public virtual DbSet<CustomFieldsInResource> CustomFieldsInResources { get; set; }

    public virtual DbSet<CustomFieldsInService> CustomFieldsInServices { get; set; }

    public virtual DbSet<CustomFieldsInSystem> CustomFieldsInSystems { get; set; }

    public virtual DbSet<CustomMetaData> CustomMetaDatas { get; set; }

    public virtual DbSet<CustomValue> CustomValues { get; set; }

    public virtual DbSet<CustomizedColumnsInMessageView> CustomizedColumnsInMessageViews { get; set; }

    public virtual DbSet<DisplayField> DisplayFields { get; set; }

    public virtual DbSet<DisplayFieldConfiguration> DisplayFieldConfigurations { get; set; }

    public virtual DbSet<DisplayFieldsInDisplayFieldConfiguration> DisplayFieldsInDisplayFieldConfigurations { get; set; }

    public virtual DbSet<DisplayFieldsInLogView> DisplayFieldsInLogViews { get; set; }

    public virtual DbSet<Domain> Domains { get; set; }

    public virtual DbSet<EndPoint> EndPoints { get; set; }

    public virtual DbSet<EndPointType> EndPointTypes { get; set; }

    public virtual DbSet<EndPointsInMessageView> EndPointsInMessageViews { get; set; }

    public virtual DbSet<EndPointsInTransportContract> EndPointsInTransportContracts { get; set; }

    public virtual DbSet<EventComment> EventComments { get; set; }

    public virtual DbSet<EventDetail> EventDetails { get; set; }

    public virtual DbSet<ExternalInstance> ExternalInstances { get; set; }

    public virtual DbSet<Filter> Filters { get; set; }

    public virtual DbSet<FilterGroup> FilterGroups { get; set; }

    public virtual DbSet<Integration> Integrations { get; set; }

    public virtual DbSet<IntegrationField> IntegrationFields { get; set; }

    public virtual DbSet<IntegrationFieldValue> IntegrationFieldValues { get; set; }

    public virtual DbSet<IntegrationFlow> IntegrationFlows { get; set; }

    public virtual DbSet<IntegrationLandscape> IntegrationLandscapes { get; set; }

    public virtual DbSet<IntegrationsInMessageView> IntegrationsInMessageViews { get; set; }

    public virtual DbSet<LogAgentCategory> LogAgentCategories { get; set; }

    public virtual DbSet<LogAgentSource> LogAgentSources { get; set; }

    public virtual DbSet<LogAgentSourcesInMessageView> LogAgentSourcesInMessageViews { get; set; }

    public virtual DbSet<LogPoint> LogPoints { get; set; }

    public virtual DbSet<LogStatusCode> LogStatusCodes { get; set; }

    public virtual DbSet<LogTable> LogTables { get; set; }

    public virtual DbSet<LogViewsGroupByDisplayField> LogViewsGroupByDisplayFields { get; set; }

    public virtual DbSet<Log_viewCurrentLogServerNameAndDatabaseName> Log_viewCurrentLogServerNameAndDatabaseNames { get; set; }

    public virtual DbSet<LogicalOperator> LogicalOperators { get; set; }

    public virtual DbSet<MathematicalOperator> MathematicalOperators { get; set; }

    public virtual DbSet<MessageType> MessageTypes { get; set; }

    /// <summary>
    /// The property is spelled MessageTypesInLogDatabasesToReindices, unlike its entity type, so
    /// code must use the property as written. Renaming it can change the default table name where
    /// no explicit mapping exists.
    /// </summary>
    public virtual DbSet<MessageTypesInLogDatabasesToReindex> MessageTypesInLogDatabasesToReindices { get; set; }

    public virtual DbSet<MessageTypesInMessageView> MessageTypesInMessageViews { get; set; }

    public virtual DbSet<MessageTypesInSearchFieldExpression> MessageTypesInSearchFieldExpressions { get; set; }

    public virtual DbSet<MessageTypesInTransportContract> MessageTypesInTransportContracts { get; set; }

    public virtual DbSet<MessageView> MessageViews { get; set; }

    public virtual DbSet<MessageViewsInUserNotification> MessageViewsInUserNotifications { get; set; }

    public virtual DbSet<Metric> Metrics { get; set; }

    public virtual DbSet<MetricValue> MetricValues { get; set; }

    public virtual DbSet<MetricsInLogPoint> MetricsInLogPoints { get; set; }

    public virtual DbSet<MonitorViewStatusHistory> MonitorViewStatusHistories { get; set; }

    public virtual DbSet<Permission> Permissions { get; set; }

    public virtual DbSet<Port> Ports { get; set; }

    public virtual DbSet<Repository> Repositories { get; set; }

    public virtual DbSet<RepositoryParameter> RepositoryParameters { get; set; }

    public virtual DbSet<Resource> Resources { get; set; }

    public virtual DbSet<RepositoryEntitiesInArticle> RepositoryEntitiesInArticles { get; set; }

    public virtual DbSet<ResourceDetail> ResourceDetails { get; set; }

    public virtual DbSet<ResourceDynamicValue> ResourceDynamicValues { get; set; }

    public virtual DbSet<ResourcesExcludedFromMessageView> ResourcesExcludedFromMessageViews { get; set; }

    public virtual DbSet<ResourcesInArticle> ResourcesInArticles { get; set; }

    public virtual DbSet<ResourcesInContract> ResourcesInContracts { get; set; }

    public virtual DbSet<ResourcesInMessageView> ResourcesInMessageViews { get; set; }

    public virtual DbSet<ResourcesInResourceDynamicValue> ResourcesInResourceDynamicValues { get; set; }

    public virtual DbSet<ResourcesInService> ResourcesInServices { get; set; }

    public virtual DbSet<Role> Roles { get; set; }

    public virtual DbSet<RolesInMessageView> RolesInMessageViews { get; set; }

    public virtual DbSet<SearchField> SearchFields { get; set; }

    public virtual DbSet<SearchFieldDataType> SearchFieldDataTypes { get; set; }

    public virtual DbSet<SearchFieldExpression> SearchFieldExpressions { get; set; }

    public virtual DbSet<SearchFieldExpressionType> SearchFieldExpressionTypes { get; set; }

    public virtual DbSet<SearchFieldLink> SearchFieldLinks { get; set; }

    public virtual DbSet<Service> Services { get; set; }

    public virtual DbSet<ServicesInIntegration> ServicesInIntegrations { get; set; }

    public virtual DbSet<ServicesInMessageView> ServicesInMessageViews { get; set; }

    public virtual DbSet<ServicesRelation> ServicesRelations { get; set; }

    public virtual DbSet<Source> Sources { get; set; }

    public virtual DbSet<SourceConfigurationBackup> SourceConfigurationBackups { get; set; }

    public virtual DbSet<SourcesInMessageView> SourcesInMessageViews { get; set; }

    public virtual DbSet<StyleSheetsInMessageType> StyleSheetsInMessageTypes { get; set; }

    public virtual DbSet<Stylesheet> Stylesheets { get; set; }

    /// <summary>
    /// Written as Entities.Scaffolded.System because a bare System resolves to the root System
    /// namespace before any imported type, not to this entity.
    /// </summary>
    public virtual DbSet<Entities.Scaffolded.System> Systems { get; set; }

    public virtual DbSet<SystemParameter> SystemParameters { get; set; }

    public virtual DbSet<SystemsInMessageView> SystemsInMessageViews { get; set; }

    public virtual DbSet<TagsInMessageView> TagsInMessageViews { get; set; }

    public virtual DbSet<TimeInterval> TimeIntervals { get; set; }

    public virtual DbSet<TimeIntervalConfig> TimeIntervalConfigs { get; set; }

    public virtual DbSet<TimeIntervalsInTimeIntervalConfig> TimeIntervalsInTimeIntervalConfigs { get; set; }

    /// <summary>
    /// Qualified because, with using System in effect, a bare TimeZone would be ambiguous between
    /// this entity and System.TimeZone.
    /// </summary>
    public virtual DbSet<Entities.Scaffolded.TimeZone> TimeZones { get; set; }

    public virtual DbSet<TransportContract> TransportContracts { get; set; }

    public virtual DbSet<User> Users { get; set; }

    public virtual DbSet<UserNotification> UserNotifications { get; set; }

    public virtual DbSet<UserNotificationsInRole> UserNotificationsInRoles { get; set; }

    public virtual DbSet<UsersInRole> UsersInRoles { get; set; }

    /// <summary>
    /// From here on, property names no longer follow entity type names. MessageViewSet is typed
    /// MonitorView, IntegrationSet is MonitorIntegration and ResourceSet is MonitorResource, so a
    /// query on MessageViewSet reads MonitorView entities, not the MessageView entities exposed by
    /// MessageViews.
    /// </summary>
    public virtual DbSet<MonitorViewInIntegration> MonitorViewInIntegrationSet { get; set; }

    /// <summary>
    /// Entities added here are saved according to MonitorView's mapping, independent of whatever
    /// mapping MessageView has.
    /// </summary>
    public virtual DbSet<MonitorView> MessageViewSet { get; set; }

    public virtual DbSet<MonitorIntegration> IntegrationSet { get; set; }

    public virtual DbSet<IntegrationInformation> IntegrationInformationSet { get; set; }

    public virtual DbSet<MetadataTypeInformation> MetadataTypeInformationSet { get; set; }

    public virtual DbSet<Information> InformationSet { get; set; }

    public virtual DbSet<ClientInformation> ClientInformationSet { get; set; }

    public virtual DbSet<CategoryRegistration> CategoryRegistrationSet { get; set; }

    public virtual DbSet<MessageViewType> MessageViewTypeSet { get; set; }

    public virtual DbSet<CollectionGrouping> CollectionGroupingSet { get; set; }

    public virtual DbSet<ActionContainer> ActionContainerSet { get; set; }

    public virtual DbSet<AlarmDestination> AlarmDestinationSet { get; set; }

    public virtual DbSet<AlarmMessage> AlarmMessageSet { get; set; }

    public virtual DbSet<AlarmType> AlarmTypeSet { get; set; }

    public virtual DbSet<AlarmRuleMatch> AlarmRuleMatchSet { get; set; }

    public virtual DbSet<MonitorResource> ResourceSet { get; set; }

    public virtual DbSet<MetadataValuesOnIntegration> MetadataValuesOnIntegrations { get; set; }

    public virtual DbSet<EndPointsOnTransport> EndPointsOnTransports { get; set; }

    public virtual DbSet<MessageTypesOnTransport> MessageTypesOnTransports { get; set; }

    public virtual DbSet<MonitorViewFilter> MonitorViewFilters { get; set; }

    public virtual DbSet<Message> Messages { get; set; }

    /// <summary>
    /// ServiceRelations (ServiceRelation) sits alongside ServicesRelations (ServicesRelation)
    /// above; the names differ by one letter and are separate entity types, so pick the set by its
    /// type.
    /// </summary>
    public virtual DbSet<ServiceRelation> ServiceRelations { get; set; }

    public virtual DbSet<SystemServiceMessage> SystemServices { get; set; }

    /// <summary>
    /// The property shares its type's name; C# resolves each use by context, so member access
    /// reaches the set while type positions still mean the entity.
    /// </summary>
    public virtual DbSet<SystemMetadata> SystemMetadata { get; set; }

    public virtual DbSet<ServiceMetadata> ServiceMetadatas { get; set; }

    /// <summary>
    /// EF Core calls this when it first builds the model for this context type and caches the
    /// result, so it does not run again for each new instance.
    /// </summary>
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // Runs DbContext's own hook before any mapping here, so nothing it does can overwrite the
        // configuration applied in the next two steps.
        base.OnModelCreating(modelBuilder);
        // Applies the bulk scaffolded mapping through a static helper on the same builder. It must
        // come before OnModelCreatingPartial because, for the same entity property, the later
        // fluent setting wins.
        ScaffoldedModelConfiguration.Configure(modelBuilder);
        // Called last so hand-written configurations replace scaffolded ones; swapping these two
        // calls would let scaffolded settings undo them.
        OnModelCreatingPartial(modelBuilder);
    }

    /// <summary>
    /// Private and reached only from OnModelCreating. New hand-written IEntityTypeConfiguration
    /// classes belong here so they are applied after the scaffolded mapping.
    /// </summary>
    private void OnModelCreatingPartial(ModelBuilder modelBuilder)
    {
        // Apply hand-written configurations that override scaffolded ones
        modelBuilder.ApplyConfiguration(new MessageViewConfiguration());
    }
}
