/*
 * Defines the event record posted to LogAPI as a data contract in a fixed XML namespace. Six
 * members are marked required, so deserializing a message that lacks any of them fails. The other
 * members may be absent and then keep their type defaults. Implementing IExtensibleDataObject lets
 * unknown elements survive a read-and-write round trip.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Gallerel.Libraries.Contracts.LogApi.Data
{
    /*
     * A generic class for sending information to Gallerel LogAPI
     */

    [DataContract(Namespace = "http://schemas.vendor.example/LogApi/2012/1")]
    public class Event : IExtensibleDataObject
    {
        [DataMember(IsRequired = true)]
        public DateTime LogDateTime { get; set; }

        [DataMember(IsRequired = true)]
        public string EndPointName { get; set; }

        [DataMember(IsRequired = true)]
        public string EndPointUri { get; set; }

        /// <summary>
        /// Zero is Receive, so a new Event whose direction is never set is sent as Receive, not as
        /// Unknown (-1) or None (-2).
        /// </summary>
        [DataMember(IsRequired = true)]
        public EndPointDirection EndPointDirection { get; set; }

        /// <summary>
        /// When absent, this stays 0, which is EndPointType.Unknown.
        /// </summary>
        [DataMember(IsRequired = false)]
        public EndPointType EndPointType { get; set; }

        [DataMember(IsRequired = true)]
        public string ProcessingUser { get; set; }

        [DataMember(IsRequired = true)]
        public int LogAgentId { get; set; }

        [DataMember(IsRequired = false)]
        public long SequenceNo { get; set; }

        [DataMember(IsRequired = false)]
        public long EventNumber { get; set; }

        [DataMember(IsRequired = false)]
        public string LogText { get; set; }

        [DataMember(IsRequired = false)]
        public string ApplicationInterchangeId { get; set; }

        /// <summary>
        /// If not supplied, this stays Guid.Empty.
        /// </summary>
        [DataMember(IsRequired = false)]
        public Guid LocalInterchangeId { get; set; }

        [DataMember(IsRequired = false)]
        public int LogStatusId { get; set; }

        [DataMember(IsRequired = false)]
        public string ProcessName { get; set; }

        [DataMember(IsRequired = false)]
        public string ProcessingMachineName { get; set; }

        [DataMember(IsRequired = false)]
        public string ProcessingModuleName { get; set; }

        [DataMember(IsRequired = false)]
        public string ProcessingModuleType { get; set; }

        [DataMember(IsRequired = false)]
        public Guid ServiceInstanceActivityId { get; set; }

        [DataMember(IsRequired = false)]
        public byte[] Message { get; set; }

        [DataMember(IsRequired = false)]
        public IDictionary<string, string> KeyValues { get; set; }

        [DataMember(IsRequired = false)]
        public string OriginalMessageTypeName { get; set; }

        /// <summary>
        /// Nullable, so a missing value stays null instead of becoming 0.
        /// </summary>
        [DataMember(IsRequired = false)]
        public int? ProcessingTime { get; set; }

        /// <summary>
        /// The serializer fills this with elements the contract does not know and writes them back
        /// out on serialization.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }
    }
}
