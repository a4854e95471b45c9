/*
 * Defines permission object types as int values in two layouts. The first forms trees through
 * attributes: a group value such as LogViews, MonitorViews, Repository or one of Repository's
 * plural subgroups; an object-scoped member marked PermissionHasObjectId; a *_Permissions_Global
 * member linked to that member in both directions; and action members numbered from the
 * object-scoped member and tied to a group by PermissionMasterAccess. From 570 upward the members
 * are plain sequential numbers with no attributes. The tail mixes new numbers with aliases of
 * existing values. Attributes on enum members can only be read by reflection over the enum's
 * fields, so these relations exist only in the declarations here.
 */
namespace Gallerel.Libraries.Model.Config.Permissions;

/// <summary>
/// The underlying type is int, and C# accepts two members with the same value without complaint,
/// making the later one an alias. For a value with several names, Enum.GetName and ToString return
/// one of them with no guaranteed choice, and Enum.GetNames lists them all. Several names differ
/// only in letter case, such as Repository_EndPoint (420) and Repository_Endpoint (875), EndPoint
/// (1067) and Endpoint (949), or CustomMetaData (972) and CustomMetadata (973). A case-insensitive
/// Enum.Parse therefore matches more than one member for these names.
/// </summary>
public enum PermissionObjectTypes
{
    /// <summary>
    /// Lowest value in the enum; it carries no attributes, and no attribute list below names it.
    /// </summary>
    Permission = 1,

    /// <summary>
    /// Group value of the LogViews block with no attributes of its own. It is the target of
    /// PermissionMasterAccess on the five LogView actions, 1100 to 1104.
    /// </summary>
    LogViews = 100,
    
    /// <summary>
    /// 110000 equals LogView * 1000 but is written as a literal, whereas the repository globals
    /// compute theirs from their member, so changing LogView (110) leaves this value where it is.
    /// PermissionGlobal names LogView, and LogView's PermissionCanHaveGlobal names this member
    /// back, so the pair is edited together. Its PermissionChildren list holds four actions;
    /// LogView_Repair is not among them and hangs only under LogView_Resend.
    /// </summary>
    [PermissionGlobal([PermissionObjectTypes.LogView])]
    [PermissionChildren([PermissionObjectTypes.LogView_ViewBody, PermissionObjectTypes.LogView_ViewContext,
        PermissionObjectTypes.LogView_Resend, PermissionObjectTypes.LogView_ViewTransformedBody])]
    LogView_Permissions_Global = 110000,
    
    /// <summary>
    /// Object-scoped member at 110. Each LogView action derives from it as LogView * 10 + k, giving
    /// 1100 for ViewBody up to 1104 for ViewTransformedBody. Its PermissionChildren list is
    /// identical to the global member's, so an action added to only one of the two lists appears
    /// under only that parent.
    /// </summary>
    [PermissionCanHaveGlobal([PermissionObjectTypes.LogView_Permissions_Global])]
    [PermissionHasObjectId]
    [PermissionChildren([PermissionObjectTypes.LogView_ViewBody, PermissionObjectTypes.LogView_ViewContext,
        PermissionObjectTypes.LogView_Resend, PermissionObjectTypes.LogView_ViewTransformedBody])]
    LogView = 110,

    /// <summary>
    /// 1100 = 110 * 10 + 0. PermissionMasterAccess here names the group LogViews (100), while the
    /// value itself is derived from LogView (110).
    /// </summary>
    [PermissionMasterAccess([PermissionObjectTypes.LogViews])]
    LogView_ViewBody = LogView * 10,

    /// <summary>
    /// 1101. The offset k is all that separates sibling actions, so two actions given the same k
    /// become aliases of each other rather than a compile error.
    /// </summary>
    [PermissionMasterAccess([PermissionObjectTypes.LogViews])]
    LogView_ViewContext = LogView * 10 + 1,

    /// <summary>
    /// 1102. The attribute list and the member share one line, and PermissionChildren here uses
    /// new[] { } instead of a collection expression; both pass the same kind of array. Its one
    /// child, LogView_Repair, makes a third level: LogView, then LogView_Resend, then
    /// LogView_Repair.
    /// </summary>
    [PermissionMasterAccess([PermissionObjectTypes.LogViews])]
    [PermissionChildren(new[] { PermissionObjectTypes.LogView_Repair })] LogView_Resend = LogView * 10 + 2,

    /// <summary>
    /// 1103. It is reachable as a child only through LogView_Resend, since neither LogView nor
    /// LogView_Permissions_Global lists it.
    /// </summary>
    [PermissionMasterAccess([PermissionObjectTypes.LogViews])]
    LogView_Repair = LogView * 10 + 3,

    /// <summary>
    /// 1104 is the highest LogView action. Offsets 5 to 9 remain free; an offset of 10 would give
    /// 1110, which is also what 111 * 10 produces.
    /// </summary>
    [PermissionMasterAccess([PermissionObjectTypes.LogViews])]
    LogView_ViewTransformedBody = LogView * 10 + 4,


    /// <summary>
    /// Group value of the MonitorViews block, whose members take 210, 2100 to 2104 and 210000.
    /// </summary>
    MonitorViews = 200,

    /// <summary>
    /// 210000 is MonitorView * 1000, again written as a literal. This member and MonitorView each
    /// list the same five actions in PermissionChildren, and they point at each other through
    /// PermissionGlobal and PermissionCanHaveGlobal.
    /// </summary>
    [PermissionGlobal([PermissionObjectTypes.MonitorView])]
    [PermissionChildren([PermissionObjectTypes.MonitorView_ExecuteActions, PermissionObjectTypes.MonitorView_ViewHistoricalEvents,
        PermissionObjectTypes.MonitorView_ViewRepository, PermissionObjectTypes.MonitorView_ViewArticles,
        PermissionObjectTypes.MonitorView_ViewMetrics])]
    MonitorView_Permissions_Global = 210000,
    
    /// <summary>
    /// Object-scoped member at 210, marked PermissionHasObjectId; its five actions are 2100 to
    /// 2104.
    /// </summary>
    [PermissionCanHaveGlobal([PermissionObjectTypes.MonitorView_Permissions_Global])]
    [PermissionHasObjectId]
    [PermissionChildren([PermissionObjectTypes.MonitorView_ExecuteActions, PermissionObjectTypes.MonitorView_ViewHistoricalEvents,
        PermissionObjectTypes.MonitorView_ViewRepository, PermissionObjectTypes.MonitorView_ViewArticles,
        PermissionObjectTypes.MonitorView_ViewMetrics])]
    MonitorView = 210,
    
    /// <summary>
    /// 2100 = 210 * 10. In this block PermissionMasterAccess names MonitorView (210), the same
    /// member the value is derived from.
    /// </summary>
    [PermissionMasterAccess([PermissionObjectTypes.MonitorView])]
    MonitorView_ExecuteActions = MonitorView * 10,
    
    /// <summary>
    /// 2101 = 210 * 10 + 1; the block's offsets run from 0 to 4.
    /// </summary>
    [PermissionMasterAccess([PermissionObjectTypes.MonitorView])]
    MonitorView_ViewHistoricalEvents = MonitorView * 10 + 1,

    [PermissionMasterAccess([PermissionObjectTypes.MonitorView])]
    MonitorView_ViewRepository = MonitorView * 10 + 2,
    
    [PermissionMasterAccess([PermissionObjectTypes.MonitorView])]
    MonitorView_ViewArticles = MonitorView * 10 + 3,
    
    /// <summary>
    /// 2104 is the last monitor action. This block has no action at a third level, unlike
    /// LogView_Resend.
    /// </summary>
    [PermissionMasterAccess([PermissionObjectTypes.MonitorView])]
    MonitorView_ViewMetrics = MonitorView * 10 + 4,


    /// <summary>
    /// Root of the repository block. Thirteen plural group members, from Repository_Integrations
    /// (310) to Repository_C4DiagramSets (550), name it in PermissionMasterAccess. Each
    /// object-scoped member sits 10 above its group, so groups take odd tens and object-scoped
    /// members even tens across 310 to 560.
    /// </summary>
    Repository = 300,
    
    // Repository Integrations
    [PermissionMasterAccess([PermissionObjectTypes.Repository])]
    Repository_Integrations = 310,
    
    /// <summary>
    /// Refers to Repository_Integration, which is declared below it; C# resolves enum member
    /// references regardless of declaration order as long as no definition loops back on itself.
    /// 320 * 1000 = 320000. This global lists both Create and Modify as children.
    /// </summary>
    [PermissionGlobal([PermissionObjectTypes.Repository_Integration])]
    [PermissionChildren([PermissionObjectTypes.Repository_Integration_Create, PermissionObjectTypes.Repository_Integration_Modify])]
    Repository_Integration_Permissions_Global = Repository_Integration * 1000,
    
    /// <summary>
    /// Object-scoped member at 320. Its PermissionChildren holds only Modify, while the global
    /// member above also holds Create, so Create hangs under the global member alone.
    /// </summary>
    [PermissionCanHaveGlobal([PermissionObjectTypes.Repository_Integration_Permissions_Global])]
    [PermissionHasObjectId]
    [PermissionChildren([PermissionObjectTypes.Repository_Integration_Modify])]
    Repository_Integration = 320,
    
    /// <summary>
    /// 320 * 10 = 3200. PermissionMasterAccess names the plural group Repository_Integrations
    /// (310), not Repository_Integration.
    /// </summary>
    [PermissionMasterAccess([PermissionObjectTypes.Repository_Integrations])]
    Repository_Integration_Create = Repository_Integration * 10,
    
    /// <summary>
    /// 3201 = 320 * 10 + 1. Every repository item has exactly two actions, Create at offset 0 and
    /// Modify at offset 1.
    /// </summary>
    [PermissionMasterAccess([PermissionObjectTypes.Repository_Integrations])]
    Repository_Integration_Modify = Repository_Integration * 10 + 1,

    // Repository Systems
    [PermissionMasterAccess([PermissionObjectTypes.Repository])]
    Repository_Systems = 330,

    /// <summary>
    /// 340 * 1000 = 340000, with the same two-way link to Repository_System and the same Create
    /// plus Modify children.
    /// </summary>
    [PermissionGlobal([PermissionObjectTypes.Repository_System])]
    [PermissionChildren([PermissionObjectTypes.Repository_System_Create, PermissionObjectTypes.Repository_System_Modify])]
    Repository_System_Permissions_Global = Repository_System * 1000,
    
    /// <summary>
    /// 340; its actions below are 3400 and 3401.
    /// </summary>
    [PermissionCanHaveGlobal([PermissionObjectTypes.Repository_System_Permissions_Global])]
    [PermissionHasObjectId]
    [PermissionChildren([PermissionObjectTypes.Repository_System_Modify])]
    Repository_System = 340,

    [PermissionMasterAccess([PermissionObjectTypes.Repository_Systems])]
    Repository_System_Create = Repository_System * 10,

    [PermissionMasterAccess([PermissionObjectTypes.Repository_Systems])]
    Repository_System_Modify = Repository_System * 10 + 1,

    // Repository Services
    [PermissionMasterAccess([PermissionObjectTypes.Repository])]
    Repository_Services = 350,
    
    /// <summary>
    /// 360 * 1000 = 360000. The service actions below are 3600 and 3601, and 3600 is also reached
    /// through the alias ServiceAdd near the end of the enum.
    /// </summary>
    [PermissionGlobal([PermissionObjectTypes.Repository_Service])]
    [PermissionChildren([PermissionObjectTypes.Repository_Service_Create, PermissionObjectTypes.Repository_Service_Modify])]
    Repository_Service_Permissions_Global = Repository_Service * 1000,
    
    [PermissionCanHaveGlobal([PermissionObjectTypes.Repository_Service_Permissions_Global])]
    [PermissionHasObjectId]
    [PermissionChildren([PermissionObjectTypes.Repository_Service_Modify])]
    Repository_Service = 360,

    /// <summary>
    /// 3600. ServiceAdd is declared later with this same value. The attributes here belong only to
    /// this declaration, so reflection on ServiceAdd's field finds none of them, and ToString on
    /// 3600 may return either name.
    /// </summary>
    [PermissionMasterAccess([PermissionObjectTypes.Repository_Services])]
    Repository_Service_Create = Repository_Service * 10,
    
    [PermissionMasterAccess([PermissionObjectTypes.Repository_Services])]
    Repository_Service_Modify = Repository_Service * 10 + 1,

    // Repository Contracts
    [PermissionMasterAccess([PermissionObjectTypes.Repository])]
    Repository_Contracts = 370,
    
    /// <summary>
    /// 380 * 1000 = 380000; the contract actions are 3800 and 3801.
    /// </summary>
    [PermissionGlobal([PermissionObjectTypes.Repository_Contract])]
    [PermissionChildren([PermissionObjectTypes.Repository_Contract_Create, PermissionObjectTypes.Repository_Contract_Modify])]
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
    /// Repository_MessageType is 400, a round hundred like the block roots, but it is an
    /// object-scoped member. Its global is 400000 and its actions are 4000 and 4001.
    /// </summary>
    [PermissionGlobal([PermissionObjectTypes.Repository_MessageType])]
    [PermissionChildren([PermissionObjectTypes.Repository_MessageType_Create, PermissionObjectTypes.Repository_MessageType_Modify])]
    Repository_MessageType_Permissions_Global = Repository_MessageType * 1000,
    
    [PermissionCanHaveGlobal([PermissionObjectTypes.Repository_MessageType_Permissions_Global])]
    [PermissionHasObjectId]
    [PermissionChildren([PermissionObjectTypes.Repository_MessageType_Modify])]
    Repository_MessageType = 400,

    [PermissionMasterAccess([PermissionObjectTypes.Repository_MessageTypes])]
    Repository_MessageType_Create = Repository_MessageType * 10,
    
    [PermissionMasterAccess([PermissionObjectTypes.Repository_MessageTypes])]
    Repository_MessageType_Modify = Repository_MessageType * 10 + 1,

    // Repository EndPoints
    [PermissionMasterAccess([PermissionObjectTypes.Repository])]
    Repository_EndPoints = 410,
    
    /// <summary>
    /// 420 * 1000 = 420000; the endpoint actions are 4200 and 4201.
    /// </summary>
    [PermissionGlobal([PermissionObjectTypes.Repository_EndPoint])]
    [PermissionChildren([PermissionObjectTypes.Repository_EndPoint_Create, PermissionObjectTypes.Repository_EndPoint_Modify])]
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
    
    /// <summary>
    /// 440 * 1000 = 440000; the custom field actions are 4400 and 4401.
    /// </summary>
    [PermissionGlobal([PermissionObjectTypes.Repository_CustomField])]
    [PermissionChildren([PermissionObjectTypes.Repository_CustomField_Create, PermissionObjectTypes.Repository_CustomField_Modify])]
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
    
    /// <summary>
    /// 460 * 1000 = 460000; the custom metadata actions are 4600 and 4601.
    /// </summary>
    [PermissionGlobal([PermissionObjectTypes.Repository_CustomMetaData])]
    [PermissionChildren([PermissionObjectTypes.Repository_CustomMetaData_Create, PermissionObjectTypes.Repository_CustomMetaData_Modify])]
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
    
    /// <summary>
    /// 480 * 1000 = 480000; the article actions are 4800 and 4801.
    /// </summary>
    [PermissionGlobal([PermissionObjectTypes.Repository_Article])]
    [PermissionChildren([PermissionObjectTypes.Repository_Article_Create, PermissionObjectTypes.Repository_Article_Modify])]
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
    
    /// <summary>
    /// Repository_BPM is 500, so its global is 500000 and its actions are 5000 and 5001.
    /// </summary>
    [PermissionGlobal([PermissionObjectTypes.Repository_BPM])]
    [PermissionChildren([PermissionObjectTypes.Repository_BPM_Create, PermissionObjectTypes.Repository_BPM_Modify])]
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
    
    /// <summary>
    /// 520 * 1000 = 520000; the domain actions are 5200 and 5201.
    /// </summary>
    [PermissionGlobal([PermissionObjectTypes.Repository_Domain])]
    [PermissionChildren([PermissionObjectTypes.Repository_Domain_Create, PermissionObjectTypes.Repository_Domain_Modify])]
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
    
    /// <summary>
    /// 540 * 1000 = 540000; the map actions are 5400 and 5401.
    /// </summary>
    [PermissionGlobal([PermissionObjectTypes.Repository_Map])]
    [PermissionChildren([PermissionObjectTypes.Repository_Map_Create, PermissionObjectTypes.Repository_Map_Modify])]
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
    /// 551 = 550 + 1, the only member derived by adding to a group value. It fills the gap between
    /// the group at 550 and Repository_C4DiagramSet at 560, and its PermissionMasterAccess names
    /// that group. It has no children and no global member.
    /// </summary>
    [PermissionMasterAccess([PermissionObjectTypes.Repository_C4DiagramSets])]
    Repository_C4DiagramSets_Logging = Repository_C4DiagramSets + 1,

    /// <summary>
    /// 560 * 1000 = 560000, the largest value in the enum and still far inside the int range.
    /// </summary>
    [PermissionGlobal([PermissionObjectTypes.Repository_C4DiagramSet])]
    [PermissionChildren([PermissionObjectTypes.Repository_C4DiagramSet_Create, PermissionObjectTypes.Repository_C4DiagramSet_Modify])]
    Repository_C4DiagramSet_Permissions_Global = Repository_C4DiagramSet * 1000,

    [PermissionCanHaveGlobal([PermissionObjectTypes.Repository_C4DiagramSet_Permissions_Global])]
    [PermissionHasObjectId]
    [PermissionChildren([PermissionObjectTypes.Repository_C4DiagramSet_Modify])]
    Repository_C4DiagramSet = 560,

    /// <summary>
    /// 5600 and 5601 are the last two actions. No attributed member follows, either among the
    /// values above 560000 or in the flat block.
    /// </summary>
    [PermissionMasterAccess([PermissionObjectTypes.Repository_C4DiagramSets])]
    Repository_C4DiagramSet_Create = Repository_C4DiagramSet * 10,

    [PermissionMasterAccess([PermissionObjectTypes.Repository_C4DiagramSets])]
    Repository_C4DiagramSet_Modify = Repository_C4DiagramSet * 10 + 1,
    /// <summary>
    /// The flat block starts at 570, just past the last group tens, and runs one value per member
    /// up to XMLEventView at 1069. None of these members take part in the children, global or
    /// master-access relations above.
    /// </summary>
    MessageViewFilteredOnApplication = 570,
    MessageViewFilteredOnIntegration = 571,
    C4DiagramSet = 572,
    Logs_View = 573,
    Logs_LogView_View = 574,
    Logs_LogView_View_Object = 575,
    Logs_Indexes_View = 576,
    Logs_Open_Alarms_View = 577,
    Logs_Message_View = 578,
    BAM_View = 579,
    BAM_Domain_View = 580,
    BAM_Domain_View_Object = 581,
    BAM_Webhook_View = 582,
    BAM_Webhook_Create = 583,
    BAM_Webhook_Update = 584,
    BAM_Webhook_Delete = 585,
    Repository_View = 586,
    Repository_Overview_View = 587,
    Repository_Integrations_View = 588,
    Repository_Integrations_View_Object = 589,
    Repository_Categories_View = 590,
    Repository_Systems_View = 591,
    Repository_Systems_View_Object = 592,
    Repository_CustomFields_View = 593,
    Repository_Services_View = 594,
    Repository_Services_View_Object = 595,
    Repository_CustomMetaData_View = 596,
    Repository_Contracts_View = 597,
    Repository_Contracts_View_Object = 598,
    Repository_Articles_View = 599,
    Repository_MessageTypes_View = 600,
    Repository_MessageTypes_View_Object = 601,
    Repository_ArticleTags_View = 602,
    Repository_EndPoints_View = 603,
    Repository_EndPoints_View_Object = 604,
    Repository_EndPointTypes_View = 605,
    Repository_Resources_View = 606,
    Repository_Resources_View_Object = 607,
    Repository_EndPointDirections_View = 608,
    Repository_Applications_View = 609,
    Repository_Applications_View_Object = 610,
    Repository_CustomFieldTypes_View = 611,
    Repository_Domains_View = 612,
    Repository_Domains_View_Object = 613,
    Repository_C4ComponentTypes_View = 614,
    Repository_C4Diagrams_View = 615,
    Repository_C4Diagrams_View_Object = 616,
    Repository_Stylesheets_View = 617,
    Repository_BPMs_View = 618,
    Repository_BPMs_View_Object = 619,
    Repository_ExternalInstances_View = 620,
    Repository_Processes_View = 621,
    Repository_Processes_View_Object = 622,
    AlarmPlugin = 623,
    MonitorViewView = 624,
    Site_ArticleRepository_Create = 625,
    Site_ArticleRepository_Update = 626,
    Site_ArticleRepository_Read = 627,
    IsManager = 628,
    BPMsEdit = 629,
    BPMsDelete = 630,
    ResourcesFiltersHighlightingEdit = 631,
    BPMServicesDesigner = 632,
    C4DiagramSetRepositoryCreate = 633,
    C4DiagramSetRepositoryModify = 634,
    Page_C4DiagramSets = 635,
    Page_C4Diagram_Edit = 636,
    Page_Repository_Edit = 637,
    GetSearchResult = 638,
    GetMessage = 639,
    ResendMessage = 640,
    Contract = 641,
    CustomFieldType = 642,
    CustomField = 643,
    Configuration_Repository = 644,
    Configuration_Repository_View = 645,
    DefinitionEditEndPoint = 646,
    LogEventView = 647,
    RepositoryView = 648,
    MESSAGETYPE_MANAGE = 649,
    ENDPOINT_MANAGE = 650,
    METADATA_MANAGE = 651,
    METADATACONTEXTVALUE_MANAGE = 652,
    ViewRawMessage = 653,
    RepairMessage = 654,
    MessageRepairManual = 655,
    Acknowledge = 656,
    AcknowledgeAll = 657,
    ModifyRepositorySystems = 658,
    ModifyRepositoryServices = 659,
    ModifyRepositoryContracts = 660,
    ModifyRepositoryMessageTypes = 661,
    ModifyRepositoryEndpoints = 662,
    ModifyMaps = 663,
    ModifyBAM = 664,
    ModifyDomains = 665,
    ModifyC4Diagrams = 666,
    ModifyGroups = 667,
    ViewArticles = 668,
    ModifyArticle = 669,
    ViewCustomFields = 670,
    ModifyCustomFields = 671,
    ViewCustomMetaDatas = 672,
    ModifyCustomMetaDatas = 673,
    RelationsIntegrationRelation = 674,
    AdministrationLogViews = 675,
    LibraryServices = 676,
    PickersIntegrationContractPicker = 677,
    LibraryCustomFields = 678,
    RelationsIntegrationArticleLinkModify = 679,
    Integration = 680,
    IntegrationMonitorView = 681,
    BatchProcess = 682,
    ArticleList = 683,
    IntegrationCreate = 684,
    ModifyOtherUsersItemsOfKinds = 685,
    Map_Deploy = 686,
    Map = 687,
    Map_Adopt = 688,
    Resend = 689,
    Repair = 690,
    SystemSettings = 691,
    System = 692,
    MessageViewRaw = 693,
    MessageViewFormatted = 694,
    ButtonResend = 695,
    ButtonResendRepair = 696,
    ArticleRepository = 697,
    Modeler_Diagrams_CreateDiagram = 698,
    Modeler_Diagrams_ModifyDiagram = 699,
    UpdateAllRows = 700,
    GetAllRowsFromView = 701,
    ViewMetricsContinuously = 702,
    GetAllIntegrationRowsFromView = 703,
    ViewIntegration = 704,
    C4MonitorView = 705,
    MonitorViewLog = 706,
    MonitorEditLog = 707,
    IntegrationView = 708,
    IntegrationEdit = 709,
    Article = 710,
    ArticleAdd = 711,
    ArticleEdit = 712,
    ViewArticle = 713,
    DupliceraArticle = 714,
    C4DesignerAccess = 715,
    ApiContracts = 716,
    WebApiUser = 717,
    WebApiContract = 718,
    WebApiContractFile = 719,
    ContractFull = 720,
    ContractPart = 721,
    ArticlePart = 722,
    ContractAdmin = 723,
    TransportContractFull = 724,
    ContractAdd = 725,
    WriteCustomMetaData = 726,
    WriteUsers = 727,
    WebAdminRepository = 728,
    WebMonitorExtended = 729,
    WebMonitorArticles = 730,
    WebAdminRepositoryCreate = 731,
    EnterpriseMessageTypeManage = 732,
    MessageTypeView = 733,
    MessageTypeManage = 734,
    ArticleView = 735,
    CanEditLockedObjects = 736,
    CanGenerateArticles = 737,
    CanViewArticles = 738,
    CanCreateLockedObjects = 739,
    RepositoryEventEntry = 740,
    RepositoryEventSource = 741,
    RepositoryEventSourceIntegration = 742,
    RepositoryEventSourceEndpoint = 743,
    RepositoryAction = 744,
    RepositoryMenu = 745,
    RepositoryMessageFlowView = 746,
    RepositoryMenus = 747,
    RepositorySchedules = 748,
    RepositoryContexts = 749,
    RepositoryC4DescriptionSets = 750,
    RepositoryArticle = 751,
    RepositoryArticleFieldV2 = 752,
    RepositoryArticleMetadataV2 = 753,
    Service = 754,
    Administration = 755,
    System_MenuItem_Feature_Toggle = 756,
    System_MenuItem_Repository_Services = 757,
    System_MenuItem_Repository_Systems = 758,
    EditBPM = 759,
    WebSettingBam = 760,
    EditBPMDiagram = 761,
    TeamAdmin = 762,
    ManageMessageFlow = 763,
    C4Diagram = 764,
    C4DiagramModify = 765,
    EditC4ReportingDiagram = 766,
    ModifyArticles = 767,
    GlobalAdmin = 768,
    GeneralLog_Read = 769,
    MonitoringView_Read = 770,
    BusinessProcessMonitoring_Read = 771,
    MapRepository_Read = 772,
    Repository_Read = 773,
    Documentation_Read = 774,
    CustomField_Read = 775,
    CustomMetaData_Read = 776,
    MonitorView_Resource_Show = 777,
    MonitorView_Resource_Change = 778,
    MonitorView_Resource_Repair = 779,
    LogView_Message_Show = 780,
    SearchThisLogView = 781,
    MonitorView_OpenView = 782,
    Alarm_Create_Update_Delete_Self_Permissions = 783,
    Alarm_Create_Update_Delete_Any_Permissions = 784,
    Alarm_SendPersonalTestNotification = 785,
    Alarm_Get_Pending_Remove_Permission = 786,
    SecurityContractsInIntegrations = 787,
    SecuritySystemsInIntegrations = 788,
    View_IntegrationLandscape = 789,
    View_SystemList_Option = 790,
    Contracts = 791,
    Systems = 792,
    Endpoints = 793,
    MessageTypes = 794,
    Services = 795,
    /// <summary>
    /// Differs from Endpoints (793) only by the capital P; EndPoint (1067) and Endpoint (949) form
    /// another such pair, so a comparison of names that ignores case cannot tell which one was
    /// meant.
    /// </summary>
    EndPoints = 796,
    Transports = 797,
    C4 = 798,
    Repository_A = 799,
    Process_C = 800,
    Process_M = 801,
    Repository_C4Diagrams = 802,
    SystemsManage = 803,
    ProcessesManage = 804,
    ContractsManage = 805,
    MessagesManage = 806,
    EndpointsManage = 807,
    DomainsManage = 808,
    BPMsManage = 809,
    ArticlesManage = 810,
    DisabledIntegrationsReader = 811,
    Entities = 812,
    Event_Viewer = 813,
    ViewRepositoryIntegrationsOverview = 814,
    ViewRepositorySystemsOverview = 815,
    ViewRepositoryServicesOverview = 816,
    ViewRepositoryContractsOverview = 817,
    ViewRepositoryMessageTypesOverview = 818,
    ViewRepositoryEndPointsOverview = 819,
    ViewRepositoryBusinessProcessOverview = 820,
    ViewRepositoryBusinessProcessMonitorsOverview = 821,
    ViewRepositoryMapsOverview = 822,
    ViewRepositoryC4DiagramsOverview = 823,
    ViewMonitoring = 824,
    ModifyRepositorySystemsOverview = 825,
    ModifyRepositoryServicesOverview = 826,
    ModifyRepositoryBusinessProcessMonitorsOverview = 827,
    ModifyRepositoryContractsOverview = 828,
    ExecuteMonitoringActions = 829,
    ModifyRepositoryIntegrationsOverview = 830,
    ModifyRepositoryMessageTypesOverview = 831,
    ModifyRepositoryEndPointsOverview = 832,
    ArchiveMessageViews = 833,
    DeleteMessageViews = 834,
    MessageViews = 835,
    ViewGlobalSettings = 836,
    Integration_View = 837,
    System_View = 838,
    Service_View = 839,
    Contract_View = 840,
    MessageType_View = 841,
    EndPoint_View = 842,
    Domain_View = 843,
    Monitor_View = 844,
    System_Modify = 845,
    Service_Modify = 846,
    Domain_Modify = 847,
    Contract_Modify = 848,
    Monitor_Action_Modify = 849,
    Integration_Modify = 850,
    MessageType_Modify = 851,
    EndPoint_Modify = 852,
    Log_View_Modify_One = 853,
    Log_View_Modify_All = 854,
    Log_Read = 855,
    MessageResend = 856,
    MessageRepair = 857,
    ViewMessagesArticleListForResource = 858,
    ViewKnowledgeBaseArticles = 859,
    ResourceApplicationCategoryMonitorView = 860,
    SubsystemArticle = 861,
    SourceSystemView = 862,
    FlowView = 863,
    RuntimeContractView = 864,
    MonitorActionExecute = 865,
    View = 866,
    LogSearch = 867,
    MonitorTab_Endpoints = 868,
    MonitorTab_ServiceInstances = 869,
    MonitorTab_Contracts = 870,
    Monitor = 871,
    Monitor_Action = 872,
    ConfigurationRepositoryContractsRead = 873,
    Repository_Artifact = 874,
    /// <summary>
    /// Repository_Endpoint is a flat member at 875, while Repository_EndPoint is the attributed
    /// member at 420; only the case of one letter tells them apart.
    /// </summary>
    Repository_Endpoint = 875,
    Repository_Files = 876,
    Repository_Log = 877,
    Repository_Mapping = 878,
    Repository_Resource = 879,
    Repository_BizTalk = 880,
    Repository_Monitor = 881,
    Repository_Ndx = 882,
    Repository_ProAct = 883,
    Repository_Variables = 884,
    Repository_Users = 885,
    EndPointEventSeen = 886,
    PERMISSIONS_EDIT_SERVICES = 887,
    PLUGIN = 888,
    MonitoringMonitorView = 889,
    RepositoryMonitorView = 890,
    ExecuteReadMessageExtendedContext = 891,
    ExecuteReadMessage = 892,
    ExecuteReadMessageExtendedContextValueConvertToStringPassStylesheet = 893,
    LogViewFreetextSearch = 894,
    LogViewWebMessageViewingAccess = 895,
    LogViewUseStylesheets = 896,
    MessageView_Repair_Resume = 897,
    MessageView_Repair_Edit = 898,
    EventLogManualActions_MessageBindings_ViewMessageContext = 899,
    EventLogManualActions_MessageBindings_Repair = 900,
    EventLogManualActions_MessageBindings_Resend = 901,
    MessageView = 902,
    MonitorModuleAccess = 903,
    KPI = 904,
    MessageflowExecuteAction = 905,
    MonitorViewRemoteAction = 906,
    ResourceExecuteAction = 907,
    MetricsRead = 908,
    MonitorViewItemActions = 909,
    GraphView = 910,
    UserInterfaceCanEditAction = 911,
    UserInterfaceViewMetrics = 912,
    UserInterfaceListHistoryEvents = 913,
    UserInterfaceListArticles = 914,
    UserInterfaceListRepository = 915,
    RepositoryApplicationsView = 916,
    RepositoryServicesView = 917,
    RepositoryIntegrationsView = 918,
    RepositoryContractsView = 919,
    RepositorySearchFieldsView = 920,
    RepositoryStylesheetsView = 921,
    RepositoryEndpointsView = 922,
    RepositoryMessageTypesView = 923,
    MapifyView = 924,
    LogViewsView = 925,
    MonitorViewsView = 926,
    BpmView = 927,
    BpmTrackView = 928,
    ServicesTab = 929,
    Repository_SystemView = 930,
    Application = 931,
    Rest = 932,
    Publisher = 933,
    MonitorViewAll = 934,
    LogViewAll = 935,
    AppSettings = 936,
    C4DiagramSetGlobal = 937,
    C4DiagramSets = 938,
    C4DiagramSetsAppSettings = 939,
    AppPermissionModify = 940,
    SendPort = 941,
    SendPortGroup = 942,
    ReceiveLocation = 943,
    Adapter = 944,
    Resource = 945,
    API = 946,
    Organization = 947,
    Mapping = 948,
    Endpoint = 949,
    UserTask = 950,
    Container = 951,
    ManageVirtualApplications = 952,
    ManageSystems = 953,
    ManageServices = 954,
    ManageContracts = 955,
    ManageMessageTypes = 956,
    ManageEndpoints = 957,
    ManageOrchestrations = 958,
    ManageDomains = 959,
    ManageMaps = 960,
    ManageDocuments = 961,
    ManageCustomFields = 962,
    ManageCustomMetaData = 963,
    PermissionObjectType_Repository_Read = 964,
    PermissionObjectType_MonitorResources_Read = 965,
    PermissionObjectType_MonitorC4Under_Read = 966,
    PermissionObjectType_ManageArticlesUnder_Update = 967,
    AnyC4DiagramSet = 968,
    C4DiagramSetRepository = 969,
    SetManagement = 970,
    C4DiagramSetConfiguration = 971,
    /// <summary>
    /// CustomMetaData (972) and CustomMetadata (973) differ only in the case of one letter but are
    /// separate values.
    /// </summary>
    CustomMetaData = 972,
    CustomMetadata = 973,
    ReadShareOfServiceLevel = 974,
    Integrations = 975,
    CustomFieldDefinitions = 976,
    CustomMetaDataDefinitions = 977,
    Articles = 978,
    BPMs = 979,
    Domains = 980,
    Maps = 981,
    RepositoryGetAll = 982,
    ManageLogViews = 983,
    ManageMonitorViews = 984,
    AccessAllMessageViews = 985,
    AccessAllMonitorViews = 986,
    AccessApplications = 987,
    AccessBizTalk = 988,
    AccessArtifacts = 989,
    AccessBusinessApplication = 990,
    AccessBusinessProcessArea = 991,
    AccessBusinessProcessStep = 992,
    AccessApplicationGroups = 993,
    AccessGrantedHolidays = 994,
    AccessLogin = 995,
    AccessOrganisations = 996,
    AccessRoles = 997,
    AccessSchedule = 998,
    AccessSystemParameters = 999,
    /// <summary>
    /// Value 1000 is also the multiplier used for the global members, but it clashes with none of
    /// them, since the globals start at 110000.
    /// </summary>
    AccessTags = 1000,
    AccessUsers = 1001,
    AccessAllBizTalk = 1002,
    AccessAllArtifacts = 1003,
    AccessAllBusinessApplications = 1004,
    AccessAllBusinessProcessAreas = 1005,
    AccessAllBusinessProcessSteps = 1006,
    AccessAllApplicationGroups = 1007,
    AccessAllGrantedHolidays = 1008,
    AccessAllLogins = 1009,
    AccessAllOrganisations = 1010,
    AccessAllRoles = 1011,
    AccessAllSchedules = 1012,
    AccessAllSystemParameters = 1013,
    AccessAllTags = 1014,
    AccessLog = 1015,
    AccessMonitor = 1016,
    AccessFavorite2 = 1017,
    DisplayMonitorStatistics = 1018,
    RunReports = 1019,
    AccessFavorite1 = 1020,
    DisplayMessageResendOptions = 1021,
    FlowSearchViewRawMessage = 1022,
    FlowSearchResendMessage = 1023,
    FlowSearchRenderMessage = 1024,
    UserC4Write = 1025,
    DocumentProfiles = 1026,
    ResourceViewExecute = 1027,
    BPM = 1028,
    GallerelRepositoryC4 = 1029,
    RepositoryIntegration = 1030,
    APIUtilisationAndStatistics = 1031,
    RepositoryEditService = 1032,
    RepositoryViewService = 1033,
    RepositoryTradingPartnerGlobal = 1034,
    RepositoryIntegrationTypeGlobal = 1035,
    RepositoryServiceGlobal = 1036,
    RepositoryDiagramSetGlobal = 1037,
    RepositoryEndpointGlobal = 1038,
    RepositoryMetadataGlobal = 1039,
    RepositoryTransportTypeGlobal = 1040,
    RepositoryCustomFieldGlobal = 1041,
    RepositoryFileGlobal = 1042,
    RepositoryConfidentialContentGlobal = 1043,
    RepositoryArticleGlobal = 1044,
    RepositoryConfidentialCustomFieldGlobal = 1045,
    RepositoryMetadataCustomFieldGlobal = 1046,
    /// <summary>
    /// Bpm (1047) and BPM (1028) are separate values whose names differ only in case.
    /// </summary>
    Bpm = 1047,
    EntityLogsRead = 1048,
    RepositoryModule_C4Diagram_Create = 1049,
    RepositoryModule_C4Diagram_Modify = 1050,
    TransportsList = 1051,
    AESATServicetypeList = 1052,
    C4AspNetCoreBuilder = 1053,
    GallerelEditor = 1054,
    Statistics = 1055,
    ViewMessageBody = 1056,
    ViewFormattedMessage = 1057,
    ResubmitMessage = 1058,
    RepositoryEditContract = 1059,
    RepositoryViewContract = 1060,
    RepositorySystem = 1061,
    MessageType = 1062,
    ImageManagement = 1063,
    ImageUpload = 1064,
    CUSTOM_METADATA_CREATE_OR_MODIFY = 1065,
    CUSTOM_METADATA_MODIFY_DEFINITION = 1066,
    EndPoint = 1067,
    Domain = 1068,
    XMLEventView = 1069,
    /// <summary>
    /// The first alias: AdministrationEndPoint takes DefinitionEditEndPoint's 646 rather than a new
    /// number. Aliases are constant expressions resolved at compile time, so changing the target's
    /// value moves the alias with it.
    /// </summary>
    AdministrationEndPoint = DefinitionEditEndPoint,
    AdministrationLogEvent = LogEventView,
    ActionsForRepository = RepositoryView,
    /// <summary>
    /// New numbers continue among the aliases, from 1070 here up to 1083 at CreateEdit. Fresh
    /// values have to stay below 1100, where LogView_ViewBody begins, which leaves 1084 to 1099.
    /// </summary>
    DocumentArticle = 1070,
    ArticleTemplateManager = ArticleRepository,
    ServiceBpmAdapter = 1071,
    /// <summary>
    /// ServiceModify takes the flat Service_Modify (846), not Repository_Service_Modify (3601).
    /// </summary>
    ServiceModify = Service_Modify,
    /// <summary>
    /// The only alias that points into the attributed block, at 3600.
    /// </summary>
    ServiceAdd = Repository_Service_Create,
    ServiceConfiguration_ServicesPage_AdminPage = 1072,
    Message = 1073,
    TransportContract = 1074,
    ServiceConfiguration_TransportContractsArea_Page = 1075,
    ServiceCopy = 1076,
    EndPoint_List = EndPoint_View,
    Objects = 1077,
    Administrator = 1078,
    /// <summary>
    /// Its name starts with LogViews, but it is a flat member at 1079 and is not among the members
    /// whose PermissionMasterAccess names LogViews.
    /// </summary>
    LogViews_ViewEncodedMessages = 1079,
    LogViews_ViewEncodedMessagesDownload = 1080,
    Configurator = 1081,
    Editor = 1082,
    /// <summary>
    /// These three aliases land on 636, 637 and 635. RepositoryC4DiagramSetModify has no value link
    /// to Repository_C4DiagramSet_Modify (5601).
    /// </summary>
    RepositoryC4DiagramModify = Page_C4Diagram_Edit,
    RepositoryC4ArticleModify = Page_Repository_Edit,
    RepositoryC4DiagramSetModify = Page_C4DiagramSets,
    LogViewAdmin = AdministrationLogViews,
    BPMAdmin = BPMsEdit,
    /// <summary>
    /// 1083 is the highest fresh value in the flat block.
    /// </summary>
    CreateEdit = 1083,
    BackendConfigViewBPM = BpmView,
    /// <summary>
    /// System_View (838) gets two extra names, BackendConfigViewSystem here and SystemGetOne below.
    /// That gives 838 three names, and its ToString result may be any of them.
    /// </summary>
    BackendConfigViewSystem = System_View,
    SystemUpdate = System_Modify,
    SystemGetOne = System_View
}
