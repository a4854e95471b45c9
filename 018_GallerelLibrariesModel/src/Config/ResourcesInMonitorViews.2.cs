using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Represents a Resource in a MonitorView on a target machine (where the Monitor Agent is installed).
    /// </summary>
    /// <seealso cref="Gallerel.Libraries.Model.Config.Interfaces.ConfigCreatedChangedItem" />
    public class ResourcesInMonitorViews : ConfigCreatedChangedItem
	{
        /// <summary>
        /// Gets or sets the resources in monitor views identifier.
        /// </summary>
        /// <value>
        /// The resources in monitor views identifier.
        /// </value>
        public int? ResourcesInMonitorViewsId { get; set; }
        /// <summary>
        /// Gets or sets the monitor view identifier.
        /// </summary>
        public int? MonitorViewId { get; set; }

        /// <summary>
        /// Gets or sets the monitor agent identifier.
        /// </summary>
        /// <value>
        /// The monitor agent identifier.
        /// </value>
        public int? MonitorAgentId { get; set; }

        /// <summary>
        /// Category to group with within the MonitorAgent (Config)
        /// </summary>
        public int? CategoryId { get; set; }

        /// <summary>
        /// Application to group with within a Category in the MonitorAgent (Config)
        /// </summary>
        public int? ApplicationId { get; set; }

		/// <summary>
		/// Gets or sets the name of the application.
		/// </summary>
		/// <value>
		/// The name of the application.
		/// </value>
		public string ApplicationName { get; set; }

		/// <summary>
		/// Gets or sets the name of the resource.
		/// </summary>
		/// <value>
		/// The name of the resource.
		/// </value>
		public string ResourceName { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [exclude].
		/// </summary>
		/// <value>
		///   <c>true</c> if [exclude]; otherwise, <c>false</c>.
		/// </value>
		public bool Exclude { get; set; }
		
		/// <summary>
		/// Gets the configuration item type.
		/// </summary>
		/// <returns></returns>
		public override ConfigItemTypes GetConfigItemType()
		{
			return ConfigItemTypes.ResourcesInMonitorView;
		}

		/// <summary>
		/// Gets the resources in monitor views identifier.
		/// </summary>
		/// <returns></returns>
		public override int? GetItemId()
		{
			return ResourcesInMonitorViewsId;
		}
	}
}
