using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Log.Interfaces;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq.Expressions;

namespace Gallerel.Libraries.Model.Log
{
    /// <summary>
    /// Contains a Key and Value.
    /// </summary>
    public class KeyValue
    {
        /// <summary>
        /// Unique ID
        /// </summary>
        public System.Guid KeyValueId { get; set; }

        /// <summary>
        /// Unique Poiner to MessageDetails in a 1:1 relation.
        /// </summary>
        public System.Guid MessageDetailId { get; set; }
        /// <summary>
        /// The Key
        /// </summary>
        public Key Key { get; set; }

        /// <summary>
        /// The Value
        /// </summary>
        public string Value { get; set; }
        /// <summary>
        /// Audit fields have internal setters, so outside this assembly they are read-only.
        /// Newtonsoft.Json does not fill non-public setters by default.
        /// </summary>
        public string CreatedBy { get; internal set; }
        public System.DateTime Created { get; internal set; }
        public string ChangedBy { get; internal set; }
        public System.DateTime Changed { get; internal set; }
        public byte[] TimeStamp { get; set; }

        /// <summary>
        /// Optional description/name.
        /// </summary>
        public string Name { get; set; }
    }
}
