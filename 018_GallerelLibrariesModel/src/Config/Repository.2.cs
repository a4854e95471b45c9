using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// The Repository Object
    /// </summary>
    [Serializable]
    public class Repository
    {
        /// <summary>
        /// The Constructor
        /// </summary>
        public Repository()
        {

        }

        /// <summary>
        /// GetField or Set the Unique Repository ID
        /// </summary>
        public int RepositoryId { get; set; }

        /// <summary>
        /// GetField the Unique Key name of the Repository Object
        /// </summary>
        /// <value>
        /// The Name
        /// </value>
        [Required]
        public String Name { get; set; }


        /// <summary>
        /// GetField the Display Name.
        /// </summary>
        /// <value>
        /// The Display Name.
        /// </value>
        [Required]
        public String DisplayName { get; set; }


        /// <summary>
        /// GetField the Description.
        /// </summary>
        /// <value>
        /// The Description.
        /// </value>
        public String Description { get; set; }
        /// <summary>
        /// GetField or set if the item are active or not.
        /// </summary>
        /// <value>
        /// If the item are active in the Config System.
        /// </value>
        public bool IsActive { get; set; }
        /// <summary>
        /// GetField or set if the item are deleted or not.
        /// </summary>
        /// <value>
        /// If the item are deleted in the Config System.
        /// </value>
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
