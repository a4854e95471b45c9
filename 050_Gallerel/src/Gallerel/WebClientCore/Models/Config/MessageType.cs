/*
 * Describes a message type as a serializable repository item: retention periods in days, observed
 * storage sizes in bytes, cached event statistics, and the stylesheets, services, search fields
 * and log points tied to it. Two equality comparers let collections of these objects be matched
 * either by MessageTypeId or by Name ignoring case. The constructor starts every instance as
 * active. GetConfigItemType reports the MessageType kind to code that only sees the RepositoryItem
 * base.
 */
using System;
using System.Collections.Generic;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.WebClientCore.Models.Config
{
    [Serializable]
    public class MessageTypeDto : RepositoryItem
    {
        /// <summary>
        /// The message encoding type that this MessageType uses (UTF-8 or Unicode)
        /// </summary>
        public MessageEncodingType MessageEncodingType { get; set; } = MessageEncodingType.UTF8;


        /// <summary>
        /// IsActive is set here, so an instance built through this constructor stays active until a
        /// caller or deserializer assigns another value.
        /// </summary>
        public MessageTypeDto()
        {
            IsActive = true;
        }

        /// <summary>
        /// Nullable id: null never equals 0, so IsSystemProperty is false for an instance with no
        /// id yet. The id comparer counts two null ids as equal, because a lifted == returns true
        /// for null == null.
        /// </summary>
        public int? MessageTypeId { get; set; }

        public int? DaysToKeepEvents { get; set; }

        public int? DaysToKeepBodies { get; set; }

        public int? DaysToKeepContext { get; set; }

        /// <summary>
        /// Actual Maximum disk size usage of all events stored (bytes)
        /// </summary>
        public long MaxSeenSize { get; set; } // bytes

        /// <summary>
        /// Actual Maximum disk size usage of all events stored (bytes), last 24 hours
        /// </summary>
        public long MaxSeenRecentSize { get; set; } // bytes

        /// <summary>
        /// Date when MaxSeenRecentSize was calculated, and reset in next round
        /// </summary>
        public DateTime? MaxSeenRecentDate { get; set; }

    public bool ResetMaxSeenSize { get; set; }

    public bool ResetMaxSeenRecentSize { get; set; }

        public bool MaxSeenRecentSizeExceedsLimit { get; set; }
        public IList<Stylesheet> Stylesheets { get; set; }

        /// <summary>
        /// References to the Services that uses this message type
        /// </summary>
        public IList<Service> Services { get; set; }

        /// <summary>
        /// References to the SearchFields that uses this message type
        /// </summary>
        public IList<SearchField> SearchFields { get; set; }

        /// <summary>
        /// //read-only
        /// </summary>
        public bool IsSystemProperty => MessageTypeId == 0;

        // PersitedStatistics (set by BL)

        /// <summary>
        /// Cached count of Events with this Message Type
        /// </summary>
        public long? EventCount { get; set; }

        /// <summary>
        /// Cached date of first Event with this Message Type
        /// </summary>
        public DateTime? EventFirstSeen { get; set; }

        /// <summary>
        /// Cached date of last Event with this Message Type
        /// </summary>
        public DateTime? EventLastSeen { get; set; }

        /// <summary>
        /// LogPoints defines the log structure for Event messages
        /// </summary>
        public List<LogPoint> LogPoints { get; set; }
		/// <summary>
		/// function that returns the Config Item type
		/// </summary>
		/// <returns>The Configuration ItemType </returns>
		public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.MessageType;
        }

        }

    /// <summary>
    /// Matches by MessageTypeId alone, so two instances with the same id are equal even when their
    /// names, sizes or lists differ.
    /// </summary>
    public class MessageTypeDtoComparer : IEqualityComparer<MessageTypeDto>
    {
        public bool Equals(MessageTypeDto x, MessageTypeDto y)
        {
            //Check whether the compared objects reference the same data.
            if (ReferenceEquals(x, y)) { return true; }

            //Check whether any of the compared objects is null.
            if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
                return false;

            //Check whether the ids are equal.
            return x.MessageTypeId == y.MessageTypeId; 
        }

        // If Equals() returns true for a pair of objects
        // then GetHashCode() must return the same value for these objects.

        public int GetHashCode(MessageTypeDto obj)
        {
            //Get hash code for the MessageTypeId field.
            int hashProductId = obj.MessageTypeId.GetHashCode();

            // A null MessageTypeId hashes to 0, the same as id 0, which is allowed because Equals
            // still tells them apart. A null obj throws NullReferenceException when its id is
            // read.
            return hashProductId;
        }
    }

    public class MessageTypeDtoNameComparer : IEqualityComparer<MessageTypeDto>
    {
        /// <summary>
        /// String.Compare with ignoreCase true uses the current culture, so "Orders" and "ORDERS"
        /// match, and two null names compare equal.
        /// </summary>
        public bool Equals(MessageTypeDto x, MessageTypeDto y)
        {
            //Check whether the compared objects reference the same data.
            if (ReferenceEquals(x, y)) { return true; }

            //Check whether any of the compared objects is null.
            if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
                return false;

            //Check whether the names are equal, ignoring case.
            return String.Compare(x.Name, y.Name, true) == 0;
        }

        // If Equals() returns true for a pair of objects
        // then GetHashCode() must return the same value for these objects.

        public int GetHashCode(MessageTypeDto obj)
        {
            //Get hash code for the Name field, ignoring case.
            int hashProductId = StringComparer.CurrentCultureIgnoreCase.GetHashCode(obj.Name);

            // The hash follows the same current-culture, case-insensitive rules as Equals, so
            // matching names hash alike. StringComparer throws ArgumentNullException for a null
            // Name, so items hashed here need a Name.
            return hashProductId;
        }
    }
}
