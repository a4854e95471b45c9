using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Gallerel.Libraries.Model.Product
{
    /// <summary>
    /// Contains information about a product or extended property
    /// </summary>
    public class Information
    {
        /// <summary>
        /// The Id of the product, server, machine or node.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// The description of the product, server, machine or node.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The name of the product, server, machine or node.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The name if the server. This should correspond to source used by integration events.
        /// </summary>
        public string Server { get; set; }


        /// <summary>
        /// The type of information within Gallerel, could be local machine, server, interface etc.
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// Version if applicable.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Extended property List with all important values
        /// </summary>
        public IList<CustomProperty> CustomProperties { get; set; }
    }
}
