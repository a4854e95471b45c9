/*
 * Defines a context key: a node value with a name, a description, active and deleted flags, audit
 * fields, and links to message types and key values. Validation requires at least one character on
 * each side of a '#', so "ns#size" passes while "#size" and "ns#" fail. KeyComparer lets
 * collections and LINQ set operations treat two Key objects with the same KeyId as one key,
 * whatever their other fields hold.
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
    /// Represents a Context Wrapper Key configuration item in Gallerel.
    /// </summary>
    [Serializable]
    public class Key
    {
        /// <summary>
        /// Creates a new instance of the Key class.
        /// </summary>
        public Key()
        {
            // New keys start active; Key has no base class, so this flag is declared on Key
            // itself.
            this.IsActive = true;
        }

        /// <summary>
        /// Nullable id and the only field KeyComparer compares.
        /// </summary>
        public int? KeyId { get; set; }

        /// <summary>
        /// Node Value for the Key. Required and must be unique. Example: http://acme.com/shoes/shoe#shoeSize
        /// </summary>
        [Required]
        [RegularExpression(".+\\#.+", ErrorMessage = "A context value needs be in the format of '<context-namespace>#<node-name>. Example: 'http://acme.com/shoes/shoe#shoeSize''")]
        public string KeyValue { get; set; }

        /// <summary>
        /// Sets or gets Name for the Key.
        /// </summary>
        [Required]
        public string Name { get; set; }

        /// <summary>
        /// Sets or gets Description for the Key.
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// Sets or gets Active status for the Key.
        /// </summary>
        public bool IsActive { get; set; }

        /// <summary>
        /// Sets or gets a value indicating whether the Key is marked as deleted.
        /// </summary>
        public bool IsDeleted { get; set; }

        /// <summary>
        /// Get who has created the Object.
        /// </summary>
        public string CreatedBy { get; internal set; }

        /// <summary>
        /// Get created (UTC).
        /// </summary>
        public DateTime Created { get; internal set; }

        /// <summary>
        /// Get who has changed the Object.
        /// </summary>
        public string ChangedBy { get; internal set; }

        /// <summary>
        /// Get time for last change made (UTC).
        /// </summary>
        public DateTime Changed { get; internal set; }

        /// <summary>
        /// Get or Set Message Types Where this Context Key is being used.
        /// </summary>
        public IList<MessageType> MessageTypes { get; set; }

        /// <summary>
        /// Get or Set Key-Values for the selected Key.
        /// </summary> 
        public IList<KeyValue> KeyValues { get; set; }
    }

    /// <summary>
    /// A custom comparer for the <see cref="Key"/> class
    /// that compares the KeyId properties of two instances.
    /// 
    /// To be used in methods that require a comparer to compare all properties.
    /// </summary>
    public class KeyComparer : IEqualityComparer<Key>
    {
        /// <summary>
        /// Checks Equals for two <see cref="Key"/> instance.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public bool Equals(Key x, Key y)
        {
            // The same reference, including two nulls, is equal before any field is read.
            if (object.ReferenceEquals(x, y)) return true;
            // One null and one non-null instance are never equal; this also keeps the KeyId reads
            // below from touching null.
            if (x is null || y is null)
                return false;

            // Lifted nullable equality: two keys whose KeyId is null compare equal, so keys with
            // no id collapse to one in Distinct or a HashSet using this comparer, while null and 5
            // differ.
            return x.KeyId == y.KeyId;
        }

        /// <summary>
        /// Generate the hash code based on the KeyId property.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int GetHashCode(Key obj)
        {
            // Consistent with Equals: a null KeyId hashes to 0 through Nullable<int>.GetHashCode.
            // The obj argument itself must be non-null, because its KeyId is read directly.
            return obj.KeyId.GetHashCode();
        }
    }
}
