/*
 * Describes a log status code: a numeric status, a description, an optional URL, and links to its
 * status code type and owning log agent, keyed by LogStatusCodeId. LogStatusCodeComparer treats
 * two codes as equal when their ids match and ignores status value and description. It can serve
 * Distinct, Union or a HashSet over codes gathered from several lists.
 */
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Model.Log;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Represents a Log Status Code.
    /// </summary>
    [Serializable]
    public class LogStatusCode : ConfigActiveDeletedItem
    {
        /// <summary>
        /// Gets or Sets Id.
        /// </summary>
        public int? LogStatusCodeId { get; set; }

        /// <summary>
        /// Gets or Sets Status Code.
        /// </summary>
        [Required]
        public long LogStatus { get; set; }

        /// <summary>
        /// Gets or Sets Description.
        /// </summary>
        [Required]
        public string Description { get; set; }

        /// <summary>
        /// Gets or Sets URl.
        /// </summary>
        public string URL { get; set; }

        /// <summary>
        /// Gets or sets reference to the parent Log Status Code Type object.
        /// </summary>
        public LogStatusCodeType LogStatusCodeType { get; set; }

        /// <summary>
        /// Gets or sets reference to the parent LogAgent.
        /// </summary>
        public LogAgent LogAgent { get; set; }

        /// <summary>
        /// Gets item Id.
        /// </summary>
        /// <returns></returns>
        public override int? GetItemId()
        {
            // Null until LogStatusCodeId is set.
            return this.LogStatusCodeId;
        }

        /// <summary>
        /// Gets type of ConfigItem.
        /// </summary>
        /// <returns></returns>
        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.LogStatusCode;
        }
    }

    /// <summary>
    /// A custom comparer for the LogStatusCode class
    /// that compares the LogStatusCodeId properties of two instances.
    /// 
    /// To be used in methods that require a comparer to compare all properties.
    /// </summary>
    public class LogStatusCodeComparer : IEqualityComparer<LogStatusCode>
    {
        /// <summary>
        /// Checks Equals for two LogStatusCode instance.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public bool Equals(LogStatusCode x, LogStatusCode y)
        {
            // The same reference, including two nulls, is equal before any id is read.
            if (object.ReferenceEquals(x, y)) return true;
            // One null and one non-null instance are never equal, which also keeps the id reads
            // below from touching null.
            if (x is null || y is null)
                return false;

            // Two codes with null ids are equal, and a code with id 3 differs from one with no id
            // even when their LogStatus values match.
            return x.LogStatusCodeId == y.LogStatusCodeId;
        }

        /// <summary>
        /// Generate the hash code based on the LogStatusCodeId property.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int GetHashCode(LogStatusCode obj)
        {
            // A null id hashes to 0, matching Equals; obj must be non-null.
            return obj.LogStatusCodeId.GetHashCode();
        }
    }
}
