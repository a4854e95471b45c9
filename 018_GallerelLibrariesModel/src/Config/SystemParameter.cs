/*
 * Parameter bound to a system. GetItemId returns SystemParameterId, null until assigned, and
 * GetConfigItemType reports SystemParameter.
 */
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config {
   public class SystemParameter : Parameter {
      public int? SystemParameterId {
         get;
         set;
      }

      public override int? GetItemId() {
			return SystemParameterId;
      }

      public override ConfigItemTypes GetConfigItemType() {
			return ConfigItemTypes.SystemParameter;
      }
   }
}
