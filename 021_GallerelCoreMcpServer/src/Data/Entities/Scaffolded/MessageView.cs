/*
 * Stores the settings of one message view: which columns and kinds of entity it shows, which
 * searches and actions it allows, how results are grouped, and ids of time interval and display
 * field configurations. Its collections join the view to alarms, applications, categories, end
 * points, integrations, log agent sources, systems, sources, resources, roles, message types and
 * user notifications, and also hold its filter groups, display fields and monitoring status
 * history.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public class MessageView
{
    public int MessageViewId { get; set; }

    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    public string? WebSite { get; set; }

    public bool ShowLogText { get; set; }

    public bool ShowIntegrations { get; set; }

    public bool ShowSystems { get; set; }

    public bool ShowServices { get; set; }

    public bool ShowContracts { get; set; }

    public bool ShowEndPoints { get; set; }

    public bool ShowLogAgentSources { get; set; }

    public bool ShowSearchFields { get; set; }

    public bool ShowRestrictedSearchFields { get; set; }

    public bool ShowMessageTypes { get; set; }

    /// <summary>
    /// Unlike most Show flags this one is a nullable bool, so it has three states: true, false, or
    /// null when unset.
    /// </summary>
    public bool? ShowMonitoringHistory { get; set; }

    public bool ShowSeqNo { get; set; }

    /// <summary>
    /// A byte, not a bool, so it can hold any value from 0 to 255 rather than just on or off.
    /// </summary>
    public byte ShowCustomizedColumns { get; set; }

    public bool DisplaySearchFieldsCollapsed { get; set; }

    public bool ActionsAllowed { get; set; }

    public bool SearchByProcessingStateAllowed { get; set; }

    public bool SearchByLogStatusAllowed { get; set; }

    public bool SearchByLocalInterchangeIdAllowed { get; set; }

    /// <summary>
    /// These four permission flags are nullable and have no initializer, so a new instance has null
    /// in each and readers must choose how to treat null.
    /// </summary>
    public bool? ResendAllowed { get; set; }

    public bool? RepairAllowed { get; set; }

    public bool? ViewMessageRawAllowed { get; set; }

    public bool? ViewMessageContextAllowed { get; set; }

    public bool AutoStartSearch { get; set; }

    /// <summary>
    /// A plain int, not an enum, so a new instance has 0.
    /// </summary>
    public int MessageViewType { get; set; }

    /// <summary>
    /// The class has no navigation property for this id, so only the number is available from the
    /// entity.
    /// </summary>
    public int? GroupOnDefaultSearchFieldId { get; set; }

    public bool LockGroupOnDefaultSearchField { get; set; }

    public bool GroupByLazyLoading { get; set; }

    /// <summary>
    /// GroupDisplayCollapsed and GroupDisplaySummary are nullable bools, while the other Group
    /// flags are plain bools defaulting to false.
    /// </summary>
    public bool? GroupDisplayCollapsed { get; set; }

    public bool GroupSortByDescending { get; set; }

    public bool GroupHeaderLastEvent { get; set; }

    public bool? GroupDisplaySummary { get; set; }

    /// <summary>
    /// GroupCountFilterFrom and GroupCountFilterTo are plain ints that both start at 0; the class
    /// does not enforce any relation between them.
    /// </summary>
    public int GroupCountFilterFrom { get; set; }

    public int GroupCountFilterTo { get; set; }

    /// <summary>
    /// Like GroupOnDefaultSearchFieldId, these two nullable ids have no navigation property here.
    /// </summary>
    public int? TimeIntervalConfigId { get; set; }

    public int? CustomizedColumnsOnDisplayFieldConfigurationId { get; set; }

    public bool IsActive { get; set; }

    public bool IsDeleted { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public string? ChangedBy { get; set; }

    public DateTime Changed { get; set; }

    public byte[]? Timestamp { get; set; }

    public virtual ICollection<AlarmsInMessageView> AlarmsInMessageViews { get; set; } = new List<AlarmsInMessageView>();

    public virtual ICollection<ApplicationsInMessageView> ApplicationsInMessageViews { get; set; } = new List<ApplicationsInMessageView>();

    public virtual ICollection<CategoriesInMessageView> CategoriesInMessageViews { get; set; } = new List<CategoriesInMessageView>();

    public virtual ICollection<CustomizedColumnsInMessageView> CustomizedColumnsInMessageViews { get; set; } = new List<CustomizedColumnsInMessageView>();

    public virtual ICollection<DisplayFieldsInLogView> DisplayFieldsInLogViews { get; set; } = new List<DisplayFieldsInLogView>();

    public virtual ICollection<EndPointsInMessageView> EndPointsInMessageViews { get; set; } = new List<EndPointsInMessageView>();

    /// <summary>
    /// FilterGroups hang directly off the view, not through a join entity like most of the other
    /// collections.
    /// </summary>
    public virtual ICollection<FilterGroup> FilterGroups { get; set; } = new List<FilterGroup>();

    public virtual ICollection<IntegrationsInMessageView> IntegrationsInMessageViews { get; set; } = new List<IntegrationsInMessageView>();

    public virtual ICollection<LogAgentSourcesInMessageView> LogAgentSourcesInMessageViews { get; set; } = new List<LogAgentSourcesInMessageView>();

    public virtual ICollection<LogViewsGroupByDisplayField> LogViewsGroupByDisplayFields { get; set; } = new List<LogViewsGroupByDisplayField>();

    public virtual ICollection<MessageTypesInMessageView> MessageTypesInMessageViews { get; set; } = new List<MessageTypesInMessageView>();

    public virtual ICollection<MessageViewsInUserNotification> MessageViewsInUserNotifications { get; set; } = new List<MessageViewsInUserNotification>();

    /// <summary>
    /// History rows refer back to this class through their MonitorView navigation, so a message
    /// view is also what those rows call a monitor view.
    /// </summary>
    public virtual ICollection<MonitorViewStatusHistory> MonitorViewStatusHistories { get; set; } = new List<MonitorViewStatusHistory>();

    /// <summary>
    /// A resource can be linked through ResourcesInMessageViews and also through
    /// ResourcesExcludedFromMessageViews, which carries a note and an optional end time for the
    /// exclusion.
    /// </summary>
    public virtual ICollection<ResourcesExcludedFromMessageView> ResourcesExcludedFromMessageViews { get; set; } = new List<ResourcesExcludedFromMessageView>();

    public virtual ICollection<ResourcesInMessageView> ResourcesInMessageViews { get; set; } = new List<ResourcesInMessageView>();

    public virtual ICollection<RolesInMessageView> RolesInMessageViews { get; set; } = new List<RolesInMessageView>();

    public virtual ICollection<SourcesInMessageView> SourcesInMessageViews { get; set; } = new List<SourcesInMessageView>();

    public virtual ICollection<SystemsInMessageView> SystemsInMessageViews { get; set; } = new List<SystemsInMessageView>();
}
