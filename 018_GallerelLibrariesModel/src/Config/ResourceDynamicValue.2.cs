/*
 * A serializable configuration item derived from ConfigActiveDeletedItem. It holds a required
 * name, an optional description, and lists that link it to resources, categories and applications.
 * Two overrides report its id and its config item type.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Gallerel.Libraries.Model.Config.ControlDynamicValues;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config
{
    [global::System.Serializable]
	public class ResourceDynamicValue : ConfigActiveDeletedItem
	{
		public int? ResourceDynamicValueId { get; set; }

		[Required]
		public string Name { get; set; }

		public string Description { get; set; }

        public List<ControlDynamicValueResource> Resources { get; set; }

        public List<ControlDynamicValueCategory> Categories { get; set; }

        public List<ControlDynamicValueApplication> Applications { get; set; }

        /// <summary>
        /// Returns ResourceDynamicValueId as is, so the result is null while the id is unset.
        /// </summary>
        public override int? GetItemId()
		{
			return ResourceDynamicValueId;
		}

		/// <summary>
		/// Get a configuration item type
		/// </summary>
		/// <returns></returns>
		public override ConfigItemTypes GetConfigItemType()
		{
			return ConfigItemTypes.ResourceDynamicValue;
		}
    }
}
