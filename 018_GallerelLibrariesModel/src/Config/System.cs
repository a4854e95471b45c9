/*
 * System item that owns services and contracts and carries C4 and component type fields. New
 * systems start active and report ConfigItemTypes.System to the RepositoryItem base.
 */
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config {
	[Serializable]
	public class System : RepositoryItem {
      public System() {
         IsActive = true;
      }

      public int? SystemId { get; set; }
      public int C4Type { get; set; }
      public string C4PersonRole { get; set; }
      public int C4PositionHint { get; set; }
      public int? ComponentTypeId { get; set; }
      public string ComponentTypeName { get; set; }
      public int? ComponentTypeIconSource { get; set; }
      public string ComponentTypeIconReference { get; set; }
      public string ComponentTypeDescription { get; set; }
      public string ComponentTypeCategory { get; set; }
      /// <summary>
      /// Each Service also holds a System reference, which Service uses to compare systems by id.
      /// </summary>
      public ICollection<Service> Services { get; set; }
      public List<Contract> Contracts { get; set; }

      public override ConfigItemTypes GetConfigItemType() {
			return ConfigItemTypes.System;
		}
	} // class
}
