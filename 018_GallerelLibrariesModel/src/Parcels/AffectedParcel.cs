using Gallerel.Libraries.Model.Parcels.Types;
using System;
using System.Linq;

namespace Gallerel.Libraries.Model.Parcels
{
    /// <summary>
    /// Represents a Distribution Change in the change administration.
    /// </summary>
    public class AffectedParcel
    {
        /// <summary>
        /// Represent the name of the C# type defining this distribution change.
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// The Parcel Type.
        /// </summary>
        public ParcelType ParcelTypeId { get; set; }
        /// <summary>
        /// Enum.GetName returns null when ParcelTypeId is not a defined ParcelType member.
        /// </summary>
        public string ParcelTypeName { get { return Enum.GetName(typeof(ParcelType), ParcelTypeId); } }

        /// <summary>
        /// Icon class to be used.
        /// </summary>
        public string Icon { get; set; }

        /// <summary>
        /// The display name of this parcel, if available. Otherwise it can be the name or an url.
        /// </summary>
        public string DisplayName { get; set; }
        /// <summary>
        /// The new configuration data to apply if available.
        /// </summary>
        public object NewData { get; set; }
        /// <summary>
        /// The old configuration data before the change if available.
        /// </summary>
        public object OldData { get; set; }

        /// <summary>
        /// A copy of the new configuration data.
        /// </summary>
        public object NewDataCopy { get; set; }


        /// <summary>
        /// HTML Text to compile what is changed and what datat is changed.
        /// </summary>
        public string Html { get { return string.Empty; } }

        /// <summary>
        /// True if the Old Data (if any) is different from the New Data to be applied.
        /// </summary>
        public bool Changed { get { return false; } }
    }
}
