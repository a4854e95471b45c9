/*
 * Lists configuration item kinds as int values. Members carrying ImplementsIsDeleted are marked
 * only through that attribute, which can be read solely by reflection on each member's field.
 * Values 0 to 71 are declared in order, and after that run the enum mixes new numbers from 72 to
 * 125 with aliases that reuse earlier values.
 */
namespace Gallerel.Libraries.Model.Config.Types;

public enum ConfigItemTypes
{
    /// <summary>
    /// Zero, so default(ConfigItemTypes) and any unassigned field of this type read as Unknown.
    /// </summary>
    Unknown = 0,
    
    [ImplementsIsDeleted]
    ActiveDirectoryGroup = 1,
    
    [ImplementsIsDeleted]
    Alarm = 2,
    
    [ImplementsIsDeleted]
    Application = 3,
    
    [ImplementsIsDeleted]
    Article = 4,
    
    [ImplementsIsDeleted]
    ArticleTag = 5,
    
    [ImplementsIsDeleted]
    Category = 6,

    [ImplementsIsDeleted]
    Contract = 7,
    
    [ImplementsIsDeleted]
    CustomField = 8,
    
    [ImplementsIsDeleted]
    CustomFieldType = 9,

    [ImplementsIsDeleted]
    CustomMetaData = 10,

    [ImplementsIsDeleted]
    CustomValue = 11,

    [ImplementsIsDeleted]
    DisplayFieldConfiguration = 12,

    [ImplementsIsDeleted]
    DisplayField = 13,

    [ImplementsIsDeleted]
    EndPoint = 14,
    
    /// <summary>
    /// EndPointType, unlike its neighbours, has no ImplementsIsDeleted. Each member is marked on
    /// its own, so a new member gets the attribute only if it is written on that member.
    /// </summary>
    EndPointType = 15,
    
    [ImplementsIsDeleted]
    EventDetail = 16,
    
    [ImplementsIsDeleted]
    EventComment = 17,
    
    [ImplementsIsDeleted]
    ExternalInstance = 18,

    [ImplementsIsDeleted]
    Integration = 19,
    
    [ImplementsIsDeleted]
    LogAgent = 20,

    LogDatabase = 21,

    [ImplementsIsDeleted]
    LogStatusCode = 22,
    
    [ImplementsIsDeleted]
    LogView = 23,
    
    [ImplementsIsDeleted]
    MessageType = 24,
    
    [ImplementsIsDeleted]
    MonitorView = 25,
    
    [ImplementsIsDeleted]
    Port = 26,

    RepositoryParameter = 27,

    [ImplementsIsDeleted]
    Resource = 28,

    [ImplementsIsDeleted]
    Role = 29,

    SearchFieldDataType = 30,
    
    [ImplementsIsDeleted]
    SearchFieldExpressionType = 31,

    [ImplementsIsDeleted]
    SearchFieldLink = 32,

    [ImplementsIsDeleted]
    SearchField = 33,

    [ImplementsIsDeleted]
    Service = 34,

    MonitorAgentConfigurationBackup = 35,

    [ImplementsIsDeleted]
    MonitorAgent = 36,
    
    [ImplementsIsDeleted]
    Stylesheet = 37,

    SystemParameter = 38,
    
    [ImplementsIsDeleted]
    System = 39,

    [ImplementsIsDeleted]
    TimeIntervalConfiguration = 40,
    
    [ImplementsIsDeleted]
    TimeInterval = 41,

    [ImplementsIsDeleted]
    User = 42,
    
    [ImplementsIsDeleted]
    ResourceDetail = 43,
    
    [ImplementsIsDeleted]
    ResourceDynamicValue = 44,

    /// <summary>
    /// Obsolete without the error flag, so using MessageEncoding compiles with a warning. The value
    /// 45 stays taken, and giving 45 to another member would make that member an alias of this one.
    /// </summary>
    [Obsolete("Message encodings are the MessageEncodingType enum, not config items.")]
    MessageEncoding = 45,
    
    Metric = 46,
    
    MathematicalOperator = 47,

    LogicalOperator = 48,
    
    LogPoint = 49,
    
    Permission = 50,

    [ImplementsIsDeleted]
    AutoHealing = 51,
    
    TransportContract = 52,

    [ImplementsIsDeleted]
    IntegrationLandscape = 53,

    Filter = 54,

    FilterGroup = 55,

    UserNotification = 56,

    [ImplementsIsDeleted]
    BPM = 57,

    [ImplementsIsDeleted]
    Domain = 58,

    [ImplementsIsDeleted]
    ResourcesInMonitorView = 59,

    [ImplementsIsDeleted]
    StylesheetsInMessageTypes = 60,

    [ImplementsIsDeleted]
    Claim = 61,
    
    [ImplementsIsDeleted]
    Policy = 62,

    QueuedAlarm = 63,

    [ImplementsIsDeleted]
    MapifyField = 64,

    [ImplementsIsDeleted]
    Map = 65,

    C4Diagram = 66,

    ComponentType = 67,

    C4DiagramSet = 68,

    [ImplementsIsDeleted]
    ImageAsset = 69,

    [ImplementsIsDeleted]
    FileAsset = 70,
    /// <summary>
    /// 71 is the last value of the ordered run that starts at 0.
    /// </summary>
    Tag = 71,

    // Other names callers use.
    Bam = BPM,
    /// <summary>
    /// C4ComponentType aliases ComponentType (67), and C4DiagramComponentType later aliases
    /// C4ComponentType, so all three names share 67.
    /// </summary>
    C4ComponentType = ComponentType,
    /// <summary>
    /// New numbers resume at 72 after Tag. None of the members from here on carry
    /// ImplementsIsDeleted, including aliases of members that are marked.
    /// </summary>
    ItemType_MetricLine = 72,
    C4DiagramSets = C4DiagramSet,
    Scaffold_IntegrationId = 73,
    LogAgentSource = 74,
    MessageView = 75,
    RepositoryApplication = 76,
    RepositoryService = 77,
    TransportContractLink = 78,
    TransportContractFieldLink = 79,
    MapifyMap = 80,
    MapifyFunctoid = 81,
    MapifyTemplate = 82,
    EnvironmentConnection = 83,
    ResourceMetric = 84,
    Server = 85,
    MonitorDatabase = 86,
    ServicesAndApplication = 87,
    BpmView = 88,
    BpmTrack = 89,
    IntegrationConfiguration = 90,
    ApiKey = 91,
    Instance = 92,
    DisplayFields = DisplayField,
    ConfigItemC4DiagramType = 93,
    ConfigItemC4SetType = 94,
    ConfigItemLogicalArticleType = 95,
    CustomUser = 96,
    SendPort = 97,
    SendPortGroup = 98,
    ReceiveLocation = 99,
    Adapter = 100,
    API = 101,
    API_Operation = 102,
    API_Operation_Method = 103,
    Organization = 104,
    Mapping = 105,
    Transform = 106,
    TransformDesignTime = 107,
    EndpointsLogs = 108,
    AgentsLogs = 109,
    SystemLogs = 110,
    ConsumingApplications = 111,
    ConsumingApplicationsOnPremise = 112,
    Contacts = 113,
    Hosts = 114,
    Monitor_Views = MonitorView,
    UserTask = 115,
    Container = 116,
    AgentTracking = 117,
    LogMessagePruning = 118,
    ActiveDirectoryGroups = ActiveDirectoryGroup,
    ArticleLink = 119,
    LargeStorage = 120,
    ServiceConnection = 121,
    FolderItem = 122,
    CustomFieldsDefinition = 123,
    MapDefinition = 124,
    View = LogView,
    /// <summary>
    /// BamPrimary takes Resource's 28. Bam and Orchestration both take BPM's 57, so 57 has three
    /// names.
    /// </summary>
    BamPrimary = Resource,
    SearchProperty = SearchField,
    ConnectionBase = LogAgent,
    BamSetBase = MonitorAgent,
    BamCategory = Category,
    VirtualApplication = Integration,
    EndpointBase = EndPoint,
    Orchestration = BPM,
    C4DiagramComponentType = C4ComponentType,
    /// <summary>
    /// ImageRepository and FileRepository reuse 69 and 70. ImplementsIsDeleted stays on ImageAsset
    /// and FileAsset, so reading attributes through the alias names finds none, and ToString on 69
    /// may return either name.
    /// </summary>
    ImageRepository = ImageAsset,
    FileRepository = FileAsset,
    WindowsGroup = ActiveDirectoryGroup,
    StyleSheet = Stylesheet,
    /// <summary>
    /// 125 is the highest value; the next new member would take 126.
    /// </summary>
    Document = 125
}
