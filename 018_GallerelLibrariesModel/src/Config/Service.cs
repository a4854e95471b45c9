/*
 * Models a service inside a system and checks that its service relations follow direction rules.
 * IsInboundWithinSystem and IsOutboundWithinSystem map Direction to which side of the service
 * stays inside its system. For each inbound and outbound relation, TestServiceRelations uses those
 * flags to choose a rule. CanConnectToOutsideSystem matches send and receive across the boundary.
 * CanConnectToWithinSystem requires the same system, with a receive side feeding a send side. The
 * first relation that fails makes it throw, and CanConnectTo accepts a pair if either rule holds.
 */
using Gallerel.Libraries.Model.Config.Comparers;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config {
	[Serializable]
	public class Service : RepositoryItem {
      /// <summary>
      /// New services start active; IsActive comes from the RepositoryItem base.
      /// </summary>
      public Service() {
         IsActive = true;
      }
		
		public int? ServiceId { get; set; }
      public Direction Direction { get; set; }
      /// <summary>
      /// Write-only bridge from a stored number. Enum.Parse on the digits also accepts numbers with
      /// no named Direction member, so 99 is stored as it is instead of failing.
      /// </summary>
      public int DirectionValue {
         set {
            Direction = (Direction)Enum.Parse(typeof(Direction), value.ToString());
         }
      }
      public ICollection<Integration> Integrations { get; set; }
      public List<Resource> Resources { get; set; }
      public System System { get; set; }
      public ICollection<Service> ServiceRelationsInbound { get; set; }
      public ICollection<Service> ServiceRelationsOutbound { get; set; }
      /// <summary>
      /// Receive and TwoWayReceive give false, and Send and TwoWaySend give true. Any other
      /// Direction gives null, and then TestServiceRelations runs neither inbound check.
      /// </summary>
      public bool? IsInboundWithinSystem {
         get {
            // From Outside to System
            if (Direction == Direction.Receive || Direction == Direction.TwoWayReceive) {
               return false;
            }

            // From System to Outside
            if (Direction == Direction.Send || Direction == Direction.TwoWaySend) {
               return true;
            }

            return null;
         }
      }
      /// <summary>
      /// Mirror of IsInboundWithinSystem: the receive directions give true, the send directions
      /// false, and anything else null, which runs no outbound check.
      /// </summary>
      public bool? IsOutboundWithinSystem {
         get {
            // From Outside to System
            if (Direction == Direction.Receive || Direction == Direction.TwoWayReceive) {
               return true; // Outbound From Service is within System.
            }

            // From System to Outside
            if (Direction == Direction.Send || Direction == Direction.TwoWaySend) {
               return false; //Outbound From Service is Outside of System.
            }

            return null;
         }
      }
      public List<TransportContract> TransportContracts { get; set; }
      public List<Contract> Contracts { get; set; }

      // The end points of the service's transport contracts, once each: those that send, and the others (receiving,
      // bidirectional or of no known direction); the integration page's overview lists them.
      [Newtonsoft.Json.JsonIgnore, global::System.Text.Json.Serialization.JsonIgnore]
      public List<EndPoint> SendingEndpoints => EndPointsOf(true);
      [Newtonsoft.Json.JsonIgnore, global::System.Text.Json.Serialization.JsonIgnore]
      public List<EndPoint> ReceivingEndpoints => EndPointsOf(false);

      private List<EndPoint> EndPointsOf(bool sending) =>
         (TransportContracts ?? new()).SelectMany(t => t.EndPoints ?? new()).GroupBy(e => e.EndPointId).Select(g => g.First())
            .Where(e => new[] { Direction.Send, Direction.SendFirst, Direction.SendLast, Direction.TwoWaySend, Direction.SendEqSendRaised, Direction.SendSystem }.Contains(e.DirectionId) == sending).ToList();
      public int C4ContainerType {
         get; set;
      }
      public string C4Technology {
         get; set;
      }
      public int? ComponentTypeId {
         get; set;
      }
      public string ComponentTypeName {
         get; set;
      }
      public int? ComponentTypeIconSource {
         get; set;
      }
      public string ComponentTypeIconReference {
         get; set;
      }
      public string ComponentTypeDescription {
         get; set;
      }
      public string ComponentTypeCategory {
         get; set;
      }

      public override ConfigItemTypes GetConfigItemType() {
			return ConfigItemTypes.Service;
		}

      /// <summary>
      /// Checks every relation in both collections and throws a plain Exception at the first one
      /// that breaks the rule; null collections are skipped. For a Send service, outbound targets
      /// must pass the outside rule and inbound sources the within rule; for a Receive service it
      /// is the reverse. Example: a Send service with an outbound TwoWayReceive target fails, since
      /// Send pairs only with Receive.
      /// </summary>
      public void TestServiceRelations() {
         var system_Id_Comparer = new System_Id_Comparer();

         if (this.IsOutboundWithinSystem == false) {
            
            // Outside System can connect only if
            var source = this;

            if (this.ServiceRelationsOutbound != null) {
               foreach (var item in this.ServiceRelationsOutbound) {
                  if (source.CanConnectToOutsideSystem(item)== false) {
                     throw new Exception($"Service relation can not be setup in this way. Should have direction (Send -> Receive || Two Way Send -> Two Way Receive). Source Service {source.Name} has direction {source.Direction} and target Service {item.Name} has direction {item.Direction}");
                  }
               }
            }            
         }

         // Here this service is the target, so the check is called on the inbound item as the
         // source.
         if (this.IsInboundWithinSystem == false) {            
            // Outside System can connect only if
            var source = this;

            if (this.ServiceRelationsInbound != null) {
               foreach (var item in this.ServiceRelationsInbound) {
                  if (item.CanConnectToOutsideSystem(source) == false) {
                     throw new Exception($"Service relation can not be setup in this way. Should have direction (Send -> Receive || Two Way Send -> Two Way Receive). Source Service {item.Name} has direction {item.Direction} and target Service {source.Name} has direction {source.Direction}");
                  }
               }
            }

         }

         if (this.IsOutboundWithinSystem == true) {

            // Within system. Same System and directions are checked.
            var source = this;

            if (this.ServiceRelationsOutbound != null) {
               foreach (var item in this.ServiceRelationsOutbound) {
                  if (source.CanConnectToWithinSystem(item) == false) {

                     // The within rule fails on either a system mismatch or a direction mismatch.
                     // Systems are tested first so that the message names both systems when they
                     // differ; otherwise the direction-only message is thrown.
                     if (system_Id_Comparer.Equals(source.System, item.System) == false) {
                        throw new Exception($"Service relation can not be setup in this way. Services should have the same System and directions (Receive or Two Way Receive -> Send or Two Way Send). Source Service {source.Name} has System {GetSystemNameSafe(source.System)} and direction {source.Direction} and target Service {item.Name} has System {GetSystemNameSafe(item.System)} and direction {item.Direction}");
                     }

                     throw new Exception($"Service relation can not be setup in this way. Should have direction (Receive or Two Way Receive -> Send or Two Way Send). Source Service {source.Name} has direction {source.Direction} and target Service {item.Name} has direction {item.Direction}");
                  }
               }
            }
         }

         if (this.IsInboundWithinSystem == true) {           
            
            // Within system. Same System and directions are checked.
            var source = this;

            if (this.ServiceRelationsInbound != null) {
               foreach (var item in this.ServiceRelationsInbound) {
                  // Reversed roles: the inbound item must be a receive-side service in the same
                  // system that feeds this send-side service.
                  if (item.CanConnectToWithinSystem(source)== false) {

                     if (system_Id_Comparer.Equals(item.System, source.System) == false) {
                        throw new Exception($"Service relation can not be setup in this way. Services should have the same System and directions (Receive or Two Way Receive -> Send or Two Way Send). Source Service {item.Name} has System {GetSystemNameSafe(item.System)} and direction {item.Direction} and target Service {source.Name} has System {GetSystemNameSafe(source.System)} and direction {source.Direction}");
                     }

                     throw new Exception($"Service relation can not be setup in this way. Should have direction (Receive or Two Way Receive -> Send or Two Way Send). Source Service {item.Name} has direction {item.Direction} and target Service {source.Name} has direction {source.Direction}");
                  }
               }
            }
         }

      }

      /// <summary>
      /// Used only in error messages, so a relation to a service without a System still gives
      /// readable text.
      /// </summary>
      static string GetSystemNameSafe(System system) {
         if (system == null) {
            return "[NULL]";
         }

         return system.Name;
      }

      /// <summary>
      /// Tries the outside rule and then the within rule; the order does not change the result.
      /// Example: Receive to Send in the same system passes only the within rule, while Send to
      /// Receive passes the outside rule whatever the systems are.
      /// </summary>
      public bool CanConnectTo(Service target) {
         // Ok to Connect if Outside System.
         if (this.CanConnectToOutsideSystem(target)) {
            return true;
         }

         // Ok to Connect if Within System.
         if (this.CanConnectToWithinSystem(target)) {
            return true;
         }

         return false;

      }

      /// <summary>
      /// Looks only at Direction and never at System, and target must not be null. TwoWaySend pairs
      /// only with TwoWayReceive, so TwoWaySend to Receive is false.
      /// </summary>
      internal bool CanConnectToOutsideSystem(Service target) {
         // "Sender" Send -> "Receiver" Receive 
         if (this.Direction == Direction.Send && target.Direction == Direction.Receive) {
            return true;
         }

         // "Sender" TwoWaySend -> "Receiver" TwoWayReceive 
         if (this.Direction == Direction.TwoWaySend && target.Direction == Direction.TwoWayReceive) {
            return true;
         }

         return false;
      }

      /// <summary>
      /// Requires equal systems by System_Id_Comparer, then this service receiving (Receive or
      /// TwoWayReceive) and the target sending (Send or TwoWaySend). Every other pair is false,
      /// including send side to send side.
      /// </summary>
      internal bool CanConnectToWithinSystem(Service target) {
         if (new System_Id_Comparer().Equals(this.System, target.System)) {

            // System: "X" Service 1 Receive -> "X" Service 2 Send 
            if (this.Direction == Direction.Receive) {
               if (target.Direction == Direction.Send || target.Direction == Direction.TwoWaySend) {
                  return true;
               }
            }

            // System: "X" Service 1 TwoWayReceive -> "X" Service 2 Send || TwoWaySend
            if (this.Direction == Direction.TwoWayReceive) {
               if (target.Direction == Direction.Send || target.Direction == Direction.TwoWaySend) {
                  return true;
               }
            }
         }

         return false;
      }
   }
}
