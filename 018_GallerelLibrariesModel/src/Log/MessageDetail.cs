using System;
using System.ComponentModel.DataAnnotations.Schema;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Log.Interfaces;
using Type = System.Type;

namespace Gallerel.Libraries.Model.Log
{
    /// <summary>
    /// Captures all data send in with a KeyValuePair format within the API. Promoted for searches and detailed metadata.
    /// </summary>
    public class MessageDetail
    {
        /// <summary>
        /// Unique ID
        /// </summary>
        public System.Guid MessageDetailId { get; internal set; }
        /// <summary>
        /// Unique Poiner to Event in a 1:1 relation.
        /// </summary>
        public System.Guid EventId { get; internal set; }

        /// <summary>
        /// Audit fields and ids have internal setters, so outside this assembly they are read-only.
        /// Newtonsoft.Json does not fill them by default.
        /// </summary>
        public string CreatedBy { get; internal set; }
        public System.DateTime Created { get; internal set; }
        public string ChangedBy { get; internal set; }
        public System.DateTime Changed { get; internal set; }
        public byte[] TimeStamp { get; internal set; }
    }
}
