namespace Gallerel.Libraries.Model.Config.Permissions;

/// <summary>
/// Values are spaced so that derived codes never collide. An object type X has children at X*10 to
/// X*10+9 and a global entry at X*1000. For example, LogView 110 gives 1100 to 1104 and 110000.
/// </summary>
public enum PermissionObjectTypes
{
    /// <summary>
    /// Permission 1 sits far below the first group (100), so its derived ranges stay clear of every
    /// group's codes.
    /// </summary>
    Permission = 1,

    /// <summary>
    /// Group markers step by 100. Per-object codes inside a group step by 10, so each X*10 child
    /// block stays separate from its neighbours' blocks.
    /// </summary>
    LogViews = 100,
    
    /// <summary>
    /// Written as a literal rather than LogView * 1000, so it has to be updated by hand if
    /// LogView's value ever changes.
    /// </summary>
    [PermissionGlobal([PermissionObjectTypes.LogView])]
    [PermissionChildrenAttribute([PermissionObjectTypes.LogView_ViewBody, PermissionObjectTypes.LogView_ViewContext,
        PermissionObjectTypes.LogView_Resend, PermissionObjectTypes.LogView_ViewTransformedBody])]
    LogView_Permissions_Global = 110000,
    
    /// <summary>
    /// Its child list names the same four children as the global entry, so per-object grants and
    /// global grants cover the same rights.
    /// </summary>
    [PermissionCanHaveGlobal([PermissionObjectTypes.LogView_Permissions_Global])]
    [PermissionHasObjectId]
    [PermissionChildren([PermissionObjectTypes.LogView_ViewBody, PermissionObjectTypes.LogView_ViewContext,
        PermissionObjectTypes.LogView_Resend, PermissionObjectTypes.LogView_ViewTransformedBody])]
    LogView = 110,

    /// <summary>
    /// Children of LogView take their master access from the LogViews group (100), not from LogView
    /// itself.
    /// </summary>
    [PermissionMasterAccess([PermissionObjectTypes.LogViews])]
    LogView_ViewBody = LogView * 10,

    [PermissionMasterAccess([PermissionObjectTypes.LogViews])]
    LogView_ViewContext = LogView * 10 + 1,

    /// <summary>
    /// Resend has its own child, Repair, giving a third level below LogView. Repair must keep a
    /// code distinct from LogView's other children (1103).
    /// </summary>
    [PermissionMasterAccess([PermissionObjectTypes.LogViews])]
    [PermissionChildren(new[] { PermissionObjectTypes.LogView_Repair })] LogView_Resend = LogView * 10 + 2,

    [PermissionMasterAccess([PermissionObjectTypes.LogViews])]
    LogView_Repair = LogView * 10 + 3,

    [PermissionMasterAccess([PermissionObjectTypes.LogViews])]
    LogView_ViewTransformedBody = LogView * 10 + 4,


    /// <summary>
    /// The MonitorViews group comes next at 200, so its blocks (2100 to 2104, 210000) start above
    /// every LogView code.
    /// </summary>
    MonitorViews = 200,

    /// <summary>
    /// Written as a literal equal to MonitorView * 1000; it is not derived, so it must be kept in
    /// step with MonitorView.
    /// </summary>
    [PermissionGlobal([PermissionObjectTypes.MonitorView])]
    [PermissionChildrenAttribute([PermissionObjectTypes.MonitorView_ExecuteActions, PermissionObjectTypes.MonitorView_ViewHistoricalEvents,
        PermissionObjectTypes.MonitorView_ViewRepository, PermissionObjectTypes.MonitorView_ViewArticles,
        PermissionObjectTypes.MonitorView_ViewMetrics])]
    MonitorView_Permissions_Global = 210000,
    
    /// <summary>
    /// Its child list matches the global entry's five children.
    /// </summary>
    [PermissionCanHaveGlobal([PermissionObjectTypes.MonitorView_Permissions_Global])]
    [PermissionHasObjectId]
    [PermissionChildren([PermissionObjectTypes.MonitorView_ExecuteActions, PermissionObjectTypes.MonitorView_ViewHistoricalEvents,
        PermissionObjectTypes.MonitorView_ViewRepository, PermissionObjectTypes.MonitorView_ViewArticles,
        PermissionObjectTypes.MonitorView_ViewMetrics])]
    MonitorView = 210,
    
    /// <summary>
    /// Unlike the LogView children, these name MonitorView (210) as master access rather than the
    /// MonitorViews group (200).
    /// </summary>
    [PermissionMasterAccess([PermissionObjectTypes.MonitorView])]
    MonitorView_ExecuteActions = MonitorView * 10,
    
    [PermissionMasterAccess([PermissionObjectTypes.MonitorView])]
    MonitorView_ViewHistoricalEvents = MonitorView * 10 + 1,

    [PermissionMasterAccess([PermissionObjectTypes.MonitorView])]
    MonitorView_ViewRepository = MonitorView * 10 + 2,
    
    [PermissionMasterAccess([PermissionObjectTypes.MonitorView])]
    MonitorView_ViewArticles = MonitorView * 10 + 3,
    
    [PermissionMasterAccess([PermissionObjectTypes.MonitorView])]
    MonitorView_ViewMetrics = MonitorView * 10 + 4,


    /// <summary>
    /// Each repository section below repeats one pattern. A collection entry masters to Repository,
    /// a *_Permissions_Global entry equals the object times 1000, and the object's Create and
    /// Modify children equal the object times 10 and times 10 plus 1.
    /// </summary>
    Repository = 300,
    
    // Repository Integrations
    [PermissionMasterAccess([PermissionObjectTypes.Repository])]
    Repository_Integrations = 310,
    
    /// <summary>
    /// This refers forward to Repository_Integration. C# permits the reference because enum members
    /// are constants. The result is 320 * 1000 = 320000.
    /// </summary>
    [PermissionGlobal([PermissionObjectTypes.Repository_Integration])]
    [PermissionChildrenAttribute([PermissionObjectTypes.Repository_Integration_Create, PermissionObjectTypes.Repository_Integration_Modify])]
    Repository_Integration_Permissions_Global = Repository_Integration * 1000,
    
    /// <summary>
    /// The per-object child list names only Modify, while the global entry lists both Create and
    /// Modify.
    /// </summary>
    [PermissionCanHaveGlobal([PermissionObjectTypes.Repository_Integration_Permissions_Global])]
    [PermissionHasObjectId]
    [PermissionChildren([PermissionObjectTypes.Repository_Integration_Modify])]
    Repository_Integration = 320,
    
    /// <summary>
    /// 320 * 10 = 3200. Create and Modify master to the Repository_Integrations collection (310).
    /// </summary>
    [PermissionMasterAccess([PermissionObjectTypes.Repository_Integrations])]
    Repository_Integration_Create = Repository_Integration * 10,
    
    [PermissionMasterAccess([PermissionObjectTypes.Repository_Integrations])]
    Repository_Integration_Modify = Repository_Integration * 10 + 1,

    // Repository Systems
    [PermissionMasterAccess([PermissionObjectTypes.Repository])]
    Repository_Systems = 330,

    /// <summary>
    /// 340 * 1000 = 340000.
    /// </summary>
    [PermissionGlobal([PermissionObjectTypes.Repository_System])]
    [PermissionChildrenAttribute([PermissionObjectTypes.Repository_System_Create, PermissionObjectTypes.Repository_System_Modify])]
    Repository_System_Permissions_Global = Repository_System * 1000,
    
    [PermissionCanHaveGlobal([PermissionObjectTypes.Repository_System_Permissions_Global])]
    [PermissionHasObjectId]
    [PermissionChildren([PermissionObjectTypes.Repository_System_Modify])]
    Repository_System = 340,

    /// <summary>
    /// 340 * 10 = 3400, and Modify is 3401.
    /// </summary>
    [PermissionMasterAccess([PermissionObjectTypes.Repository_Systems])]
    Repository_System_Create = Repository_System * 10,

    [PermissionMasterAccess([PermissionObjectTypes.Repository_Systems])]
    Repository_System_Modify = Repository_System * 10 + 1,

    // Repository Services
    [PermissionMasterAccess([PermissionObjectTypes.Repository])]
    Repository_Services = 350,
    
    /// <summary>
    /// 360 * 1000 = 360000.
    /// </summary>
    [PermissionGlobal([PermissionObjectTypes.Repository_Service])]
    [PermissionChildrenAttribute([PermissionObjectTypes.Repository_Service_Create, PermissionObjectTypes.Repository_Service_Modify])]
    Repository_Service_Permissions_Global = Repository_Service * 1000,
    
    [PermissionCanHaveGlobal([PermissionObjectTypes.Repository_Service_Permissions_Global])]
    [PermissionHasObjectId]
    [PermissionChildren([PermissionObjectTypes.Repository_Service_Modify])]
    Repository_Service = 360,

    [PermissionMasterAccess([PermissionObjectTypes.Repository_Services])]
    Repository_Service_Create = Repository_Service * 10,
    
    [PermissionMasterAccess([PermissionObjectTypes.Repository_Services])]
    Repository_Service_Modify = Repository_Service * 10 + 1,

    // Repository Contracts
    [PermissionMasterAccess([PermissionObjectTypes.Repository])]
    Repository_Contracts = 370,
    
    /// <summary>
    /// 380 * 1000 = 380000.
    /// </summary>
    [PermissionGlobal([PermissionObjectTypes.Repository_Contract])]
    [PermissionChildrenAttribute([PermissionObjectTypes.Repository_Contract_Create, PermissionObjectTypes.Repository_Contract_Modify])]
    Repository_Contract_Permissions_Global = Repository_Contract * 1000,
    
    [PermissionCanHaveGlobal([PermissionObjectTypes.Repository_Contract_Permissions_Global])]
    [PermissionHasObjectId]
    [PermissionChildren([PermissionObjectTypes.Repository_Contract_Modify])]
    Repository_Contract = 380,

    [PermissionMasterAccess([PermissionObjectTypes.Repository_Contracts])]
    Repository_Contract_Create = Repository_Contract * 10,
    
    [PermissionMasterAccess([PermissionObjectTypes.Repository_Contracts])]
    Repository_Contract_Modify = Repository_Contract * 10 + 1,


    // Repository Message Types
    [PermissionMasterAccess([PermissionObjectTypes.Repository])]
    Repository_MessageTypes = 390,
    
    /// <summary>
    /// 400 * 1000 = 400000. From here the object codes continue past 400, still in steps of 10.
    /// </summary>
    [PermissionGlobal([PermissionObjectTypes.Repository_MessageType])]
    [PermissionChildrenAttribute([PermissionObjectTypes.Repository_MessageType_Create, PermissionObjectTypes.Repository_MessageType_Modify])]
    Repository_MessageType_Permissions_Global = Repository_MessageType * 1000,
    
    [PermissionCanHaveGlobal([PermissionObjectTypes.Repository_MessageType_Permissions_Global])]
    [PermissionHasObjectId]
    [PermissionChildren([PermissionObjectTypes.Repository_MessageType_Modify])]
    Repository_MessageType = 400,

    /// <summary>
    /// 400 * 10 = 4000, which stays below the 4100 block of Repository_EndPoint (410 is a
    /// collection code; the object is 420, giving 4200).
    /// </summary>
    [PermissionMasterAccess([PermissionObjectTypes.Repository_MessageTypes])]
    Repository_MessageType_Create = Repository_MessageType * 10,
    
    [PermissionMasterAccess([PermissionObjectTypes.Repository_MessageTypes])]
    Repository_MessageType_Modify = Repository_MessageType * 10 + 1,

    // Repository EndPoints
    [PermissionMasterAccess([PermissionObjectTypes.Repository])]
    Repository_EndPoints = 410,
    
    [PermissionGlobal([PermissionObjectTypes.Repository_EndPoint])]
    [PermissionChildrenAttribute([PermissionObjectTypes.Repository_EndPoint_Create, PermissionObjectTypes.Repository_EndPoint_Modify])]
    Repository_EndPoint_Permissions_Global = Repository_EndPoint * 1000,
    
    [PermissionCanHaveGlobal([PermissionObjectTypes.Repository_EndPoint_Permissions_Global])]
    [PermissionHasObjectId]
    [PermissionChildren([PermissionObjectTypes.Repository_EndPoint_Modify])]
    Repository_EndPoint = 420,

    [PermissionMasterAccess([PermissionObjectTypes.Repository_EndPoints])]
    Repository_EndPoint_Create = Repository_EndPoint * 10,

    [PermissionMasterAccess([PermissionObjectTypes.Repository_EndPoints])]
    Repository_EndPoint_Modify = Repository_EndPoint * 10 + 1,

    // Repository CustomFields
    [PermissionMasterAccess([PermissionObjectTypes.Repository])]
    Repository_CustomFields = 430,
    
    [PermissionGlobal([PermissionObjectTypes.Repository_CustomField])]
    [PermissionChildrenAttribute([PermissionObjectTypes.Repository_CustomField_Create, PermissionObjectTypes.Repository_CustomField_Modify])]
    Repository_CustomField_Permissions_Global = Repository_CustomField * 1000,
    
    [PermissionCanHaveGlobal([PermissionObjectTypes.Repository_CustomField_Permissions_Global])]
    [PermissionHasObjectId]
    [PermissionChildren([PermissionObjectTypes.Repository_CustomField_Modify])]
    Repository_CustomField = 440,

    [PermissionMasterAccess([PermissionObjectTypes.Repository_CustomFields])]
    Repository_CustomField_Create = Repository_CustomField * 10,
    
    [PermissionMasterAccess([PermissionObjectTypes.Repository_CustomFields])]
    Repository_CustomField_Modify = Repository_CustomField * 10 + 1,

    // Repository CustomMetaDatas
    [PermissionMasterAccess([PermissionObjectTypes.Repository])]
    Repository_CustomMetaDatas = 450,
    
    [PermissionGlobal([PermissionObjectTypes.Repository_CustomMetaData])]
    [PermissionChildrenAttribute([PermissionObjectTypes.Repository_CustomMetaData_Create, PermissionObjectTypes.Repository_CustomMetaData_Modify])]
    Repository_CustomMetaData_Permissions_Global = Repository_CustomMetaData * 1000,
    
    [PermissionCanHaveGlobal([PermissionObjectTypes.Repository_CustomMetaData_Permissions_Global])]
    [PermissionHasObjectId]
    [PermissionChildren([PermissionObjectTypes.Repository_CustomMetaData_Modify])]
    Repository_CustomMetaData = 460,

    [PermissionMasterAccess([PermissionObjectTypes.Repository_CustomMetaDatas])]
    Repository_CustomMetaData_Create = Repository_CustomMetaData * 10,
    
    [PermissionMasterAccess([PermissionObjectTypes.Repository_CustomMetaDatas])]
    Repository_CustomMetaData_Modify = Repository_CustomMetaData * 10 + 1,

    // Repository Articles
    [PermissionMasterAccess([PermissionObjectTypes.Repository])]
    Repository_Articles = 470,
    
    [PermissionGlobal([PermissionObjectTypes.Repository_Article])]
    [PermissionChildrenAttribute([PermissionObjectTypes.Repository_Article_Create, PermissionObjectTypes.Repository_Article_Modify])]
    Repository_Article_Permissions_Global = Repository_Article * 1000,
    
    [PermissionCanHaveGlobal([PermissionObjectTypes.Repository_Article_Permissions_Global])]
    [PermissionHasObjectId]
    [PermissionChildren([PermissionObjectTypes.Repository_Article_Modify])]
    Repository_Article = 480,

    [PermissionMasterAccess([PermissionObjectTypes.Repository_Articles])]
    Repository_Article_Create = Repository_Article * 10,
    
    [PermissionMasterAccess([PermissionObjectTypes.Repository_Articles])]
    Repository_Article_Modify = Repository_Article * 10 + 1,

    // Repository BPMs
    [PermissionMasterAccess([PermissionObjectTypes.Repository])]
    Repository_BPMs = 490,
    
    [PermissionGlobal([PermissionObjectTypes.Repository_BPM])]
    [PermissionChildrenAttribute([PermissionObjectTypes.Repository_BPM_Create, PermissionObjectTypes.Repository_BPM_Modify])]
    Repository_BPM_Permissions_Global = Repository_BPM * 1000,
    
    [PermissionCanHaveGlobal([PermissionObjectTypes.Repository_BPM_Permissions_Global])]
    [PermissionHasObjectId]
    [PermissionChildren([PermissionObjectTypes.Repository_BPM_Modify])]
    Repository_BPM = 500,

    [PermissionMasterAccess([PermissionObjectTypes.Repository_BPMs])]
    Repository_BPM_Create = Repository_BPM * 10,
    
    [PermissionMasterAccess([PermissionObjectTypes.Repository_BPMs])]
    Repository_BPM_Modify = Repository_BPM * 10 + 1,

    // Repository Domains
    [PermissionMasterAccess([PermissionObjectTypes.Repository])]
    Repository_Domains = 510,
    
    [PermissionGlobal([PermissionObjectTypes.Repository_Domain])]
    [PermissionChildrenAttribute([PermissionObjectTypes.Repository_Domain_Create, PermissionObjectTypes.Repository_Domain_Modify])]
    Repository_Domain_Permissions_Global = Repository_Domain * 1000,
    
    [PermissionCanHaveGlobal([PermissionObjectTypes.Repository_Domain_Permissions_Global])]
    [PermissionHasObjectId]
    [PermissionChildren([PermissionObjectTypes.Repository_Domain_Modify])]
    Repository_Domain = 520,

    [PermissionMasterAccess([PermissionObjectTypes.Repository_Domains])]
    Repository_Domain_Create = Repository_Domain * 10,
    
    [PermissionMasterAccess([PermissionObjectTypes.Repository_Domains])]
    Repository_Domain_Modify = Repository_Domain * 10 + 1,

    // Repository Maps
    [PermissionMasterAccess([PermissionObjectTypes.Repository])]
    Repository_Maps = 530,
    
    [PermissionGlobal([PermissionObjectTypes.Repository_Map])]
    [PermissionChildrenAttribute([PermissionObjectTypes.Repository_Map_Create, PermissionObjectTypes.Repository_Map_Modify])]
    Repository_Map_Permissions_Global = Repository_Map * 1000,
    
    [PermissionCanHaveGlobal([PermissionObjectTypes.Repository_Map_Permissions_Global])]
    [PermissionHasObjectId]
    [PermissionChildren([PermissionObjectTypes.Repository_Map_Modify])]
    Repository_Map = 540,

    [PermissionMasterAccess([PermissionObjectTypes.Repository_Maps])]
    Repository_Map_Create = Repository_Map * 10,
    
    [PermissionMasterAccess([PermissionObjectTypes.Repository_Maps])]
    Repository_Map_Modify = Repository_Map * 10 + 1,

    // Repository C4 Diagram Sets and Diagrams
    [PermissionMasterAccess([PermissionObjectTypes.Repository])]
    Repository_C4DiagramSets = 550,

    /// <summary>
    /// Defined as the collection code plus one, giving 551. It lies in the gap before
    /// Repository_C4DiagramSet (560), so it does not overlap another code.
    /// </summary>
    [PermissionMasterAccess([PermissionObjectTypes.Repository_C4DiagramSets])]
    Repository_C4DiagramSets_Logging = Repository_C4DiagramSets + 1,

    /// <summary>
    /// 560 * 1000 = 560000.
    /// </summary>
    [PermissionGlobal([PermissionObjectTypes.Repository_C4DiagramSet])]
    [PermissionChildrenAttribute([PermissionObjectTypes.Repository_C4DiagramSet_Create, PermissionObjectTypes.Repository_C4DiagramSet_Modify])]
    Repository_C4DiagramSet_Permissions_Global = Repository_C4DiagramSet * 1000,

    [PermissionCanHaveGlobal([PermissionObjectTypes.Repository_C4DiagramSet_Permissions_Global])]
    [PermissionHasObjectId]
    [PermissionChildren([PermissionObjectTypes.Repository_C4DiagramSet_Modify])]
    Repository_C4DiagramSet = 560,

    /// <summary>
    /// 560 * 10 = 5600, and Modify is 5601. This is the last entry, so new object types should
    /// continue at 570 or above.
    /// </summary>
    [PermissionMasterAccess([PermissionObjectTypes.Repository_C4DiagramSets])]
    Repository_C4DiagramSet_Create = Repository_C4DiagramSet * 10,

    [PermissionMasterAccess([PermissionObjectTypes.Repository_C4DiagramSets])]
    Repository_C4DiagramSet_Modify = Repository_C4DiagramSet * 10 + 1
}
