/*
 * Row relating a monitor view to a monitor agent, category and application, with denormalized
 * application and resource names and an exclude flag. Every id is nullable, so a row may fill only
 * some of them. It reports ResourcesInMonitorViewsId and the ResourcesInMonitorView item type to
 * the config-item base.
 */
namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// Relation between Resource and a Category, Application and MonitorView.
/// </summary>
public class ResourcesInMonitorViews : Interfaces.ConfigCreatedChangedItem
{
    /// <summary>
    /// ResourcesInMonitorViewsId
    /// </summary>
    public int? ResourcesInMonitorViewsId { get; set; }

    /// <summary>
    /// MonitorViewId
    /// </summary>
    public int? MonitorViewId { get; set; }

    /// <summary>
    /// MonitorAgentId
    /// </summary>
    public int? MonitorAgentId { get; set; }

    /// <summary>
    /// CategoryId
    /// </summary>
    public int? CategoryId { get; set; }

    /// <summary>
    /// ApplicationId
    /// </summary>
    public int? ApplicationId { get; set; }

    /// <summary>
    /// Denormalized ApplicationName
    /// </summary>
    public string ApplicationName { get; set; }

    /// <summary>
    /// Denormalized ResourceName
    /// </summary>
    public string ResourceName { get; set; }

    /// <summary>
    /// Denormalized Exclude 
    /// </summary>
    public bool Exclude { get; set; }

    /// <summary>
    /// GetConfigItemType
    /// </summary>
    /// <returns></returns>
    public override Types.ConfigItemTypes GetConfigItemType()
    {
        return Types.ConfigItemTypes.ResourcesInMonitorView;
    }

    /// <summary>
    /// GetItemId
    /// </summary>
    /// <returns></returns>
    public override int? GetItemId()
    {
        // Null until the row has an id, so callers of GetItemId must handle null.
        return ResourcesInMonitorViewsId;
    }
}
