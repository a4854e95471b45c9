/*
 * Links a Service to a Contract and carries the endpoints and message types used for that link.
 * The overrides report TransportContractId and ConfigItemTypes.TransportContract to the
 * StandardNoneIsDeletedItem base.
 */
using Gallerel.Libraries.Model.Config.Comparers;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config {
   [Serializable]
   public class TransportContract : StandardNoneIsDeletedItem {
      public int? TransportContractId { get; set; }
      public Service Service { get; set; }
      public Contract Contract { get; set; }
      public List<EndPoint> EndPoints { get; set; }
      public List<MessageType> MessageTypes { get; set; }

      public override int? GetItemId() {
         return TransportContractId;
      }

      public override ConfigItemTypes GetConfigItemType() {
			return ConfigItemTypes.TransportContract;
		}
   }
}
