using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Represents a Gallerel Port.
    /// </summary>
    [Serializable]
    public class Port
    {

        /// <summary>
        /// The Unique Id for the Port
        /// </summary>
        public Int32? PortId { get; set; }

        /// <summary>
        /// GetField or set the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        [Required]
        public String Name { get; set; }


        /// <summary>
        /// GetField or set the Description.
        /// </summary>
        /// <value>
        /// The Description.
        /// </value>
        public String Description { get; set; }

        /// <summary>
        /// The Data
        /// </summary>
        public byte[] Data { get; set; }

        /// <summary>
        /// The Version
        /// </summary>
        public String Version { get; set; }

        /// <summary>
        /// The source customer name
        /// </summary>
        public String SourceCustomer { get; set; }


        /// <summary>
        /// The source Environment name
        /// </summary>
        public String SourceEnvironment { get; set; }

        /// <summary>
        /// The size of the Data in bytes.
        /// </summary>
        [DefaultValue(null)]
        public int? Size { get; set; }

        /// <summary>
        /// GetField or set if a Port is processed or not (based on criteria set in the API).
        /// </summary>
        /// <value>
        /// If the item are active in the Config System.
        /// </value>
        [DefaultValue(false)]
        public bool IsProcessed { get; set; }

        /// <summary>
        /// GetField or set if the item are deleted or not.
        /// </summary>
        /// <value>
        /// If the item are deleted in the Config System.
        /// </value>
        [DefaultValue(false)]
        public bool IsDeleted { get; set; }


        /// <summary>
        /// GetField the user name for the user who created this item
        /// </summary>
        /// <value>
        /// The user name for the user who created this item
        /// </value>
        public String CreatedBy { get; set; }

        /// <summary>
        /// GetField the Created DateTime for this item
        /// </summary>
        /// <value>
        /// The Created DateTime
        /// </value>
        public DateTime Created { get; set; }

        /// <summary>
        /// GetField the user name for the user who changed this item
        /// </summary>
        /// <value>
        /// The user name for the user who changed this item
        /// </value>
        public String ChangedBy { get; set; }

        /// <summary>
        /// GetField the Changed DateTime
        /// </summary>
        /// <value>
        /// The Changed DateTime
        /// </value>
        public DateTime Changed { get; set; }
    }

}
