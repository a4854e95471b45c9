/*
 * LogView is the log view configuration built on MessageView. It holds display switches, search
 * and grouping options, the items the view is limited to, filter groups, time interval settings
 * and artifact renamings. LogViewId is not a field of its own but an alias over the inherited
 * MessageViewId, so GetItemId, IsSystemProperty and MessageViewComparer all rely on that one
 * value. GroupCountFilterFrom and GroupCountFilterTo are write-only shortcuts that write into the
 * GroupCountFilter object. MessageViewComparer lets collections and set operations treat log views
 * with the same id as equal.
 */
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Only IsActive, GroupSortByDescending and GroupCountFilter get values when a view is created;
    /// other switches start false and list properties such as MessageTypes or EndPoints start null,
    /// so readers must allow for null.
    /// </summary>
    [Serializable]
    public class LogView : MessageView
    {
        /// <summary>
        /// Name of the default (system) Log View.
        /// </summary>
        public const string DefaultName = "Default";

        /// <summary>
        /// Creates a new instance of the LogView class.
        /// </summary>
        public LogView()
        {
            // New views start active; IsActive is inherited.
            this.IsActive = true;
        }

        /// <summary>
        /// Get or set Id for object.
        /// </summary>
        public int? LogViewId
        {
            // Reads and writes go straight to MessageViewId, so setting LogViewId to 7 makes
            // MessageViewId 7 and the reverse, with null passing through both ways.
            get { return this.MessageViewId; }
            set { this.MessageViewId = value; }
        }

        /// <summary>
        /// Show Log Text after Message Body.
        /// </summary>
        public bool ShowLogText { get; set; }

        /// <summary>
        /// Should the Views display the Column SeqNo in the GridControl or not.
        /// </summary>
        public bool ShowSeqNo { get; set; }

        /// <summary>
        /// Should ProcessingState search filter be allowed in this View?
        /// </summary>
        public bool SearchByProcessingStateAllowed { get; set; }

        /// <summary>
        /// Should Log Status code based Search Filter be allowed in this View?
        /// </summary>
        public bool SearchByLogStatusAllowed { get; set; }

        /// <summary>
        /// Should Local Interchange Id based Search Filter be allowed in this View?
        /// </summary>
        public bool SearchByLocalInterchangeIdAllowed { get; set; }

        /// <summary>
        /// Available Columns For Display...
        /// </summary>
        public List<DisplayField> AvailableDisplayFields { get; set; }

        /// <summary>
        /// Should the Log and Audit views show Integrations?
        /// </summary>
        public bool ShowIntegrations { get; set; }

        /// <summary>
        /// Should the Log and Audit views show Systems?
        /// </summary>
        public bool ShowSystems { get; set; }

        /// <summary>
        /// Should the Log and Audit views show Services?
        /// </summary>
        public bool ShowServices { get; set; }

        /// <summary>
        /// Should the Log and Audit views show Contracts?
        /// </summary>
        public bool ShowContracts { get; set; }

        /// <summary>
        /// Should the Log and Audit views show Transport Contracts?
        /// </summary>
        public bool ShowTransportContracts { get; set; }
        
        /// <summary>
        /// Should the Log and Audit views show Message Types?
        /// </summary>
        public bool ShowMessageTypes { get; set; }

        /// <summary>
        /// Should the Log and Audit views show Endpoints?
        /// </summary>
        public bool ShowEndPoints { get; set; }
        
        /// <summary>
        /// Should the Log and Audit views show LogAgents?
        /// </summary>
        public bool ShowLogAgents { get; set; }

        /// <summary>
        /// If restriced search fields, such as Processing State, Log Status and Local Interchange Fields should be shown.
        /// </summary>
        public bool ShowRestrictedSearchFields { get; set; }

        /// <summary>
        /// If Showing the general search fields.
        /// </summary>
        public bool ShowSearchFields { get; set; }

        /// <summary>
        /// Display the search field collapsed.
        /// </summary>
        public bool DisplaySearchFieldsCollapsed { get; set; }

        /// <summary>
        /// If search Should start automatically when View is opened.
        /// </summary>
        public bool AutoStartSearch { get; set; }

        /// <summary>
        /// Selected fields to group by.
        /// </summary>
        public List<DisplayField> GroupByFields { get; set; }

        /// <summary>
        /// When Group By State is set, lock to selection and disallow change.
        /// </summary>
        public bool LockGroupByFields { get; set; }

        /// <summary>
        /// Load the events of each group only when the group is opened.
        /// </summary>
        public bool GroupByLazyLoading { get; set; }
        
        /// <summary>
        /// Display the group header with summaries.
        /// </summary>
        public bool GroupDisplaySummary { get; set; }

        /// <summary>
        /// Should the groups be sorted descending by group criterias. Default true.
        /// </summary>
        public bool GroupSortByDescending { get; set; } = true;

        /// <summary>
        /// Group Count Filter.
        /// </summary>
        public GroupCountFilter GroupCountFilter { get; set; } = new GroupCountFilter() { From = 0, To = 0 };

        /// <summary>
        /// Set From Group Count Filter.
        /// </summary>
        public int GroupCountFilterFrom
        {
            // Setter only, so Newtonsoft.Json does not write it when serializing; the value
            // appears in JSON only inside GroupCountFilter.
            set
            {
                // Writes into the current GroupCountFilter object: after GroupCountFilterFrom = 5,
                // GroupCountFilter.From reads 5. If GroupCountFilter is null the assignment throws
                // NullReferenceException, and assigning a new GroupCountFilter afterwards drops
                // the value.
                this.GroupCountFilter.From = value;
            }
        }

        /// <summary>
        /// Set To Group Count Filter.
        /// </summary>
        public int GroupCountFilterTo
        {
            set
            {
                // Works like GroupCountFilterFrom for the To bound; with neither set, the filter
                // stays at From 0 and To 0.
                this.GroupCountFilter.To = value;
            }
        }

        /// <summary>
        /// Group Header Filter by Last Event.
        /// Show only latest events for Group Header, using backgroundfilters: R1.FromDate &lt; R.FromDate
        /// </summary>
        public bool GroupHeaderLastEvent { get; set; }

        /// <summary>
        /// Message Types. Can result in null if the View Id is 0 only.
        /// </summary>
        public List<MessageType> MessageTypes { get; set; }

        /// <summary>
        /// EndPoints.
        /// </summary>
        public List<EndPoint> EndPoints { get; set; }

        /// <summary>
        /// Services.
        /// </summary>
        public List<Service> Services { get; set; }

        /// <summary>
        /// Systems.
        /// </summary>
        public List<System> Systems { get; set; }
        
        /// <summary>
        /// LogAgents.
        /// </summary>
        public List<LogAgent> LogAgents { get; set; }

        /// <summary>
        /// Search Criteria GridSetting.
        /// </summary>
        public TimeIntervalConfig TimeIntervalConfig { get; set; }

        /// <summary>
        /// Permission Filters to not display all data, but limited set.
        /// </summary>
        public List<FilterGroup> Restrictions { get; set; }

        /// <summary>
        /// Search Fields Permission Filters - Control actions for users.
        /// </summary>
        public List<FilterGroup> SearchFields { get; set; }

        /// <summary>
        /// Post Group PermissionFilterGroups.
        /// </summary>
        public List<FilterGroup> PostGroupFilterGroups { get; set; }
        
        /// <summary>
        /// Available Search Fields in the View.
        /// </summary>
        public List<DisplayField> AvailableSearchFields { get; set; }

        /// <summary>
        /// ArtifactRenaming items for this view; null unless assigned.
        /// </summary>
        public List<ArtifactRenaming> ArtifactRenamings { get; set; }

        /// <summary>
        /// True if this is a System Property for standard views.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool IsSystemProperty => this.MessageViewId == 0;

        /// <summary>
        /// Gets item Id.
        /// </summary>
        /// <returns></returns>
        public override int? GetItemId()
        {
            // Returns MessageViewId. IsSystemProperty is true only when this id is 0; a null id
            // makes it false, because lifted comparison of null with 0 is false. IsSystemProperty
            // is marked JsonIgnore, so it is worked out from the id again after deserialization
            // rather than read from JSON.
            return this.LogViewId;
        }

        /// <summary>
        /// Gets type of ConfigItem.
        /// </summary>
        /// <returns></returns>
        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.LogView;
        }
    }

    /// <summary>
    /// A custom comparer for the LogView class
    /// that compares the MessageViewId properties of two instances.
    /// </summary>
    public class MessageViewComparer : IEqualityComparer<LogView>
    {
        /// <summary>
        /// Verifies if LogView objects are the same.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public bool Equals(LogView x, LogView y)
        {
            // The same reference, including two nulls, is equal without reading ids.
            if (object.ReferenceEquals(x, y)) return true;
            if (x is null || y is null)
                return false;

            // Only MessageViewId is compared, so two views with different settings but the same id
            // are equal, and so are two views with null ids.
            return x.MessageViewId == y.MessageViewId;
        }

        /// <summary>
        /// Gets the hascode for LogView.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int GetHashCode(LogView obj)
        {
            // Hashes the nullable id, 0 for null, matching Equals; obj must be non-null.
            return obj.MessageViewId.GetHashCode();
        }
    }
}
