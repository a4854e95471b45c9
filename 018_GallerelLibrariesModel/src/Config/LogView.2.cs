/*
 * Describes a log view: a MessageView with flags for which columns, search fields and entity
 * pickers are shown, plus grouping settings, filter groups and the entities the view covers.
 * LogViewId is just another name for MessageViewId, so the id, GetItemId, IsSystemProperty and
 * MessageViewComparer all rest on the same value. Group count bounds live in the GroupCountFilter
 * object and can also be written through two flat, write-only setters.
 */
using Newtonsoft.Json;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config;

[Serializable]
public class LogView : MessageView
{
    /// <summary>
    /// Groups sort descending unless this is switched off.
    /// </summary>
    public bool GroupSortByDescending { get; set; } = true;

    /// <summary>
    /// Both bounds start at 0. The flat setters below write into this object, so it must not be
    /// null when they run.
    /// </summary>
    public GroupCountFilter GroupCountFilter { get; set; } = new() {From = 0, To = 0};

    #region Constructors & Destructors

    public LogView()
    {
        IsActive = true;
    }

    #endregion Constructors & Destructors

    /// <summary>
    /// Reads and writes MessageViewId directly; there is no separate storage.
    /// </summary>
    public int? LogViewId
    {
        get => MessageViewId;
        set => MessageViewId = value;
    }

    #region Shared Entity Filter fields

    public bool ShowLogText { get; set; }

    public bool ShowSeqNo { get; set; }

    public bool SearchByProcessingStateAllowed { get; set; }

    public bool SearchByLogStatusAllowed { get; set; }

    public bool SearchByLocalInterchangeIdAllowed { get; set; }

    #endregion Shared Entity Filter fields

    public List<DisplayField> AvailableDisplayFields { get; set; }

    public bool ShowIntegrations { get; set; }

    public bool ShowSystems { get; set; }

    public bool ShowServices { get; set; }

    public bool ShowContracts { get; set; }

    public bool ShowTransportContracts { get; set; }

    public bool ShowMessageTypes { get; set; }

    public bool ShowEndPoints { get; set; }

    public bool ShowLogAgents { get; set; }

    public bool ShowRestrictedSearchFields { get; set; }

    public bool ShowSearchFields { get; set; }

    public bool DisplaySearchFieldsCollapsed { get; set; }

    public bool AutoStartSearch { get; set; }

    public List<DisplayField> GroupByFields { get; set; }

    public bool LockGroupByFields { get; set; }

    public bool GroupDisplaySummary { get; set; }

    /// <summary>
    /// Write-only: it sets From on the current GroupCountFilter, so if GroupCountFilter is replaced
    /// afterwards, the value set here is lost.
    /// </summary>
    public int GroupCountFilterFrom
    {
        set => GroupCountFilter.From = value;
    }

    public int GroupCountFilterTo
    {
        set => GroupCountFilter.To = value;
    }

    public bool GroupHeaderLastEvent { get; set; }

    public List<MessageType> MessageTypes { get; set; }

    public List<EndPoint> EndPoints { get; set; }

    public List<Service> Services { get; set; }

    public List<System> Systems { get; set; }

    public List<LogAgent> LogAgents { get; set; }

    public TimeIntervalConfig TimeIntervalConfig { get; set; }

    #region Generic Fitltering

    public List<FilterGroup> Restrictions { get; set; }

    public List<FilterGroup> SearchFields { get; set; }

    /// <summary>
    /// For post groping, like where count > 100
    /// </summary>
    public List<FilterGroup> PostGroupFilterGroups { get; set; }

    public List<DisplayField> AvailableSearchFields { get; set; }

    #endregion Generic Fitltering

    public List<ArtifactRenaming> ArtifactRenamings { get; set; }

    /// <summary>
    /// True only for id 0; a null id gives false. Newtonsoft skips this property when writing JSON.
    /// </summary>
    [JsonIgnore]
    public bool IsSystemProperty => MessageViewId == 0;

    #region Method implementations

    public override int? GetItemId()
    {
        return LogViewId;
    }

    public override ConfigItemTypes GetConfigItemType()
    {
        return ConfigItemTypes.LogView;
    }

    #endregion Method implementations
}

public class MessageViewComparer : IEqualityComparer<LogView>
{
    #region IEqualityComparer Members

    /// <summary>
    /// Two views are equal when they are the same reference or share a MessageViewId; a null view
    /// and a non-null view never are.
    /// </summary>
    public bool Equals(LogView x, LogView y)
    {
        if (x == y)
        {
            return true;
        }

        if (x == null || y == null)
        {
            return false;
        }
        else
        {
            return (x.MessageViewId == y.MessageViewId);
        }
    }

    public int GetHashCode(LogView obj)
    {
        return obj.MessageViewId.GetHashCode();
    }

    #endregion IEqualityComparer Members
}
