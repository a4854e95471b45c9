/*
 * Links a resource name to a monitor view by MonitorViewId, reporting ResourceNameId as item id
 * and the same ResourcesInMonitorView item type that ResourcesInMonitorViews uses.
 */
namespace Gallerel.Libraries.Model.Config
{
    public class ResourceName : Interfaces.ConfigCreatedChangedItem
    {
        public int? ResourceNameId { get; set; }

        public int MonitorViewId { get; set; }

        public string Name { get; set; }

        public override Types.ConfigItemTypes GetConfigItemType()
        {
            return Types.ConfigItemTypes.ResourcesInMonitorView;
        }

        public override int? GetItemId()
        {
            return this.ResourceNameId;
        }
    }
}
