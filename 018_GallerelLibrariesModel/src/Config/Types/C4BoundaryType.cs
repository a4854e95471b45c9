namespace Gallerel.Libraries.Model.Config.Types;

/// <summary>
/// Specifies the semantic type of a C4 diagram boundary.
/// </summary>
public enum C4BoundaryType
{
    /// <summary>No specific boundary type.</summary>
    None = 0,
    /// <summary>A generic boundary.</summary>
    Boundary = 1,
    /// <summary>A system boundary (encloses a list of containers).</summary>
    SystemBoundary = 2,
    /// <summary>An enterprise boundary.</summary>
    EnterpriseBoundary = 3,
    /// <summary>A container boundary (encloses a list of components).</summary>
    ContainerBoundary = 4,
    /// <summary>A deployment node boundary (used in deployment diagrams).</summary>
    DeploymentNode = 5,
    Unknown = 6,
    Deployment = DeploymentNode,
    Enterprise = EnterpriseBoundary,
    Namespace = 7,
    Service = 8,
    System = SystemBoundary,
    Subject = ContainerBoundary,
    Generic = Boundary,
    Unspecified = None,
    Project = 9,
    SystemInstall = 10,
    Domain = 11,
    Environment = 12
}

/// <summary>
/// Specifies the semantic type of a C4 component.
/// </summary>
public enum C4ComponentType
{
    /// <summary>No specific component type.</summary>
    None = 0,
    /// <summary>A controller component.</summary>
    Controller = 1,
    /// <summary>A service component.</summary>
    Service = 2,
    /// <summary>A repository component.</summary>
    Repository = 3,
    /// <summary>A consumer component.</summary>
    Consumer = 4,
    /// <summary>A mapper component.</summary>
    Mapper = 5,
    /// <summary>A validator component.</summary>
    Validator = 6,
    /// <summary>A gateway component.</summary>
    Gateway = 7,
    /// <summary>A factory component.</summary>
    Factory = 8,
    Contract = 9,
    Software = 10,
}

/// <summary>
/// Specifies the semantic type of a C4 container.
/// </summary>
public enum C4ContainerType
{
    /// <summary>No specific container type.</summary>
    None = 0,
    /// <summary>A web application container.</summary>
    WebApp = 1,
    /// <summary>A mobile application container.</summary>
    MobileApp = 2,
    /// <summary>An API or web service container.</summary>
    API = 3,
    /// <summary>A database container.</summary>
    Database = 4,
    /// <summary>A message bus or message broker container.</summary>
    MessageBus = 5,
    /// <summary>A microservice container.</summary>
    Microservice = 6,
    /// <summary>A serverless function container.</summary>
    Function = 7,
    /// <summary>An event stream container.</summary>
    EventStream = 8,
    /// <summary>A file storage container.</summary>
    FileStore = 9,
    /// <summary>A single-page web application container.</summary>
    SinglePageApp = 10,
    /// <summary>A message queue container.</summary>
    Queue = 11,
    /// <summary>A cache container.</summary>
    Cache = 12,
    Software = 13,
    MessageBroker = MessageBus,
    EventBroker = EventStream,
    ServerlessFunction = Function,
    SinglePageApplication = SinglePageApp,
    WebService = API,
    WebApplication = WebApp,
    MessageQueue = Queue,
    FileStorage = FileStore,
    ServiceBus = MessageBus,
    Service = 14,
    Api = API,
    MicroService = Microservice,
    MobileApplicaton = MobileApp,
    SingleApplication = SinglePageApp,
    StaticFile = 15,
    WebForm = 16,
    Logic = 17,
    File = FileStore
}
