using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config
{
	public class ResourceName : ConfigCreatedChangedItem
	{
        /// <summary>
        /// ResourceName.Id.
        /// </summary>
        public int? ResourceNameId { get; set; }
        
        /// <summary>
        /// MonitorView.Id
        /// </summary>
        public int MonitorViewId { get; set; }

        /// <summary>
        /// ResourceName.Name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Get config item type
        /// </summary>
        /// <returns></returns>
        public override ConfigItemTypes GetConfigItemType()
		{
			return ConfigItemTypes.ResourcesInMonitorView;
		}
		
		public override int? GetItemId()
		{
			return ResourceNameId;
		}
	}
}
