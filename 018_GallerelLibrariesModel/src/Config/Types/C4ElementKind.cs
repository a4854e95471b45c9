namespace Gallerel.Libraries.Model.Config.Types;

/// <summary>
/// Represents the semantic type of a C4Card element.
/// This enum defines all possible C4 element types including persons, systems, containers, components, and deployment elements.
/// </summary>
public enum C4ElementKind
{
    // Persons
    /// <summary>A person (actor, user, role, persona).</summary>
    Person = 1,
    /// <summary>An external person (actor, user, role, persona) outside the organization.</summary>
    PersonExt = 2,

    // Systems
    /// <summary>A software system inside the organization.</summary>
    System = 3,
    /// <summary>An external software system outside the organization.</summary>
    SystemExt = 4,
    /// <summary>A software system represented as a database.</summary>
    SystemDb = 5,
    /// <summary>An external database system outside the organization.</summary>
    SystemDbExt = 6,
    /// <summary>A software system represented as a queue or message broker.</summary>
    SystemQueue = 7,
    /// <summary>An external queue system outside the organization.</summary>
    SystemQueueExt = 8,

    // Containers
    /// <summary>An application or data store container.</summary>
    Container = 10,
    /// <summary>A container represented as a database.</summary>
    ContainerDb = 11,
    /// <summary>A container represented as a queue or message broker.</summary>
    ContainerQueue = 12,
    /// <summary>An external container.</summary>
    ContainerExt = 13,
    /// <summary>An external database container.</summary>
    ContainerDbExt = 14,
    /// <summary>An external queue container.</summary>
    ContainerQueueExt = 15,

    // Components
    /// <summary>A component within a container.</summary>
    Component = 20,
    /// <summary>A component represented as a database.</summary>
    ComponentDb = 21,
    /// <summary>A component represented as a queue or message broker.</summary>
    ComponentQueue = 22,
    /// <summary>An external component.</summary>
    ComponentExt = 23,
    /// <summary>An external database component.</summary>
    ComponentDbExt = 24,
    /// <summary>An external queue component.</summary>
    ComponentQueueExt = 25,

    // Deployment
    /// <summary>A container instance in a deployment diagram.</summary>
    ContainerInstance = 30,
    /// <summary>An infrastructure node in a deployment diagram.</summary>
    InfrastructureNode = 31,
    /// <summary>An external container instance in a deployment diagram.</summary>
    ContainerInstanceExt = 32,
    ExternalSystem = 33,
    External = 34,
    ExternalSoftwareSystem = 35,
    SystemDbContext = 36,
    SoftwareSystem = 37,
    ContainerDatabase = 38,
    ComponentDatabase = 39,
    Node = 40,
    ExternalPerson = 41,
    ExternalSystemDb = 42,
    ExternalSystemQueue = 43,
    ExternalContainer = 44,
    DiagramExternalSystem = 45,
    DiagramSoftwareSystem = 46,
    DiagramContainer = 47,
    DiagramComponent = 48,
    DiagramDeploymentNode = 49,
    DiagramInfrastructureNode = 50,
    DiagramContainerInstance = 51,
    ApiEndpoint = 52,
    ExternalDb = 53,
    ExternalQueue = 54,
    Person_Ext = 55,
    Container_Ext = 56,
    ContainerDb_Ext = 57,
    ContainerQueue_Ext = 58,
    Component_Ext = 59,
    ComponentDb_Ext = 60,
    ComponentQueue_Ext = 61,
    PersonExternal = 62,
    SystemExternal = 63,
    SystemDbExternal = 64,
    SystemQueueExternal = 65,
    DeploymentNode = 66,
    ExternalComponent = 67,
    ExternalComponentDb = 68,
    ExternalComponentQueue = 69,
    ExternalContainerDb = 70,
    ExternalContainerQueue = 71,
    ContainerExternal = 72,
    ComponentExternal = 73,
    ContainerDbExternal = 74,
    ComponentDbExternal = 75,
    ContainerQueueExternal = 76,
    ComponentQueueExternal = 77,
    IntegrationService = 78,
    EndPointIconOnly = 79,
    DataStore = 80,
    Queue = 81,
    DeploymentNodeInstance = 82,
    DeploymentNodeInstanceExt = 83,
    Node_Ext = 84,
    Database = 85,
    DatabaseExt = 86,
    QueueExt = 87,
    WebApplication = 88,
    ExternalContainerInstance = 89,
    SaaS = 90,
    Other = 91,
    WebApp = 92,
    FileContainer = 93,
    Unspecified = 94,
    SystemLandscape = 95,
    TechnicalSystem = 96,
    ExternalTechnicalSystem = 97,
    InternalTechnicalSystem = 98,
    ActorPerson = 99,
    ActorExternal = 100,
    ContainerApp = 101,
    ApiCollection = 102,
    DeploymentNodeExternal = 103,
    DeploymentNodeExt = 104,
    SoftwareSystemExt = 105,
    SoftwareSystemDb = 106,
    SoftwareSystemDbExt = 107,
    SoftwareSystemQueue = 108,
    SoftwareSystemQueueExt = 109,
    ContainerInstanceExternal = 110,
    InternalSystem = 111,
    DataProcessingSystem = 112,
    DataProcessingSystemExternal = 113,
    Message = 114,
    Service = 115,
    ConnectionPoint = 116,
    DataProcessingContainer = 117,
    ProcessingContainer = 118,
    PluginComponent = 119,
    OrchestratorComponent = 120,
    PublishSubscribeComponent = 121,
    ContractComponent = 122,
    InternalContainer = 123,
    InternalService = 124,
    ExternalService = 125,
    InternalServiceContainer = 126,
    InternalIntegration = 127,
    ExternalIntegration = 128,
    InternalIntegrationContainer = 129,
    ExternalServiceContainer = 130,
    ExternalIntegrationContainer = 131,
    InternalComponent = 132,
    InternalServiceComponent = 133,
    InternalIntegrationComponent = 134,
    ExternalServiceComponent = 135,
    ExternalIntegrationComponent = 136,
    EmployeePerson = 137,
    EndPoint = 138,
    Actor_Internal = 139,
    Actor_External = 140,
    SoftwareSystem_Internal = 141,
    Container_Internal = 142,
    SoftwareSystem_External = 143,
    SystemDatabase_Internal = 144,
    ContainerDatabase_Internal = 145,
    SystemDatabase_External = 146,
    SystemQueue_Internal = 147,
    ContainerQueue_Internal = 148,
    SystemQueue_External = 149,
    Container_External = 150,
    ContainerDatabase_External = 151,
    ContainerQueue_External = 152,
    Component_Internal = 153,
    ComponentDatabase_Internal = 154,
    ComponentQueue_Internal = 155,
    Component_External = 156,
    ComponentDatabase_External = 157,
    ComponentQueue_External = 158,
    Context3 = 159,
    Context = 160,
    BizTalkMessageBox = 161,
    BizTalkEGateway = 162,
    ServiceNode = 163,
    BizTalkApplication = 164,
    ExternalEndpoint = 165,
    InboundResource = 166,
    GroupResource = 167,
    ExternalParticipant = 168,
    ApplicationResource = 169,
    ExternalProcessor = 170,
    ComponentInstance = 171,
    EventStream = 172,
    CatalogService = 173,
    Artifact = 174,
    Process = 175
}
