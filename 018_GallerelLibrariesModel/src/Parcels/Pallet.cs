using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Libraries.Model.Parcels
{
    /// <summary>
    /// A class to be utilized as a packing list with distribute parcels.
    /// </summary>
    public class Pallet
    {
        /// <summary>
        /// Data starts empty so parcels can be added without a null check. Created stays at
        /// default(DateTime) until it is set.
        /// </summary>
        public Pallet()
        {
            Data = new List<Parcel>();
        }
        /// <summary>
        /// The parcel(s) to be labled with destination and distributed.
        /// </summary>
        public List<Parcel> Data { get; set; }

        /// <summary>
        /// From where does the Parcel come from - version.
        /// </summary>
        public string SourceVersion { get; set; }
        /// <summary>
        /// From where does the Parcel come from - environment.
        /// </summary>
        public string SourceEnvironment { get; set; }
        /// <summary>
        /// From where does the Parcel come from - customer.
        /// </summary>
        public string SourceCustomer { get; set; }

        /// <summary>
        /// Description of the parcel. 
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// When was the parcel created (DateTime).
        /// </summary>
        public DateTime Created { get; set; }
        /// <summary>
        /// Who created the parcel.
        /// </summary>
        public string CreatedBy { get; set; }
    }
}
