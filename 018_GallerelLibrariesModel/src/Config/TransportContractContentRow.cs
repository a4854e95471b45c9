/*
 * Flat row describing one transport contract, with its name and the ids of its service, contract,
 * their systems, a message type and an endpoint. Its nullable fields may be empty in a row.
 */
using Gallerel.Libraries.Model.Config.Types;
using System;

namespace Gallerel.Libraries.Model.Config {
   [Serializable]
   public class TransportContractContentRow {
      public int TransportContractId { get; set; }
      public string TransportContractName { get; set; }
      public int? ServiceId { get; set; }
      public int? ServiceSystemId { get; set; }
      public int? ContractId { get; set; }
      public string ContractName { get; set; }
      public int? ContractSystemId { get; set; }
      public int? MessageTypeId { get; set; }
      public int? EndPointId { get; set; }
      public string EndPointName { get; set; }
      public int? EndPointDirection { get; set; }
   }
}
