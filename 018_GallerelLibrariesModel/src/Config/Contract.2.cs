using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Gallerel.Libraries.Common.Validation;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Models.Generic.Validation;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Class Contract.
    /// </summary>
    /// <seealso cref="RepositoryItem" />
    [Serializable]
    public class Contract : RepositoryItem
    {
        /// <summary>
        /// New contracts start active, and C4ContainerType is set to 0 explicitly rather than left
        /// to the int default, so the starting container type is visible here.
        /// </summary>
        public Contract()
        {
            IsActive = true;
            C4ContainerType = 0;
        }

        /// <summary>
        /// Gets or sets the contract identifier.
        /// </summary>
        /// <value>The contract identifier.</value>
        public int? ContractId { get; set; }
        /// <summary>
        /// Gets or sets the service.
        /// </summary>
        /// <value>The service.</value>
        public Service Service { get; set; }
        /// <summary>
        /// Gets or sets the system.
        /// </summary>
        /// <value>The system.</value>
        public System System { get; set; }

        /// <summary>
        /// Gets or sets the transport contract.
        /// </summary>
        /// <value>The transport contract.</value>
        [Required]
        [TransportContractRequired]
        [global::System.ComponentModel.DisplayName("Transport Contract")]
        public TransportContract TransportContract { get; set; }

        /// <summary>
        /// Gets or sets the integrations.
        /// </summary>
        /// <value>The integrations.</value>
        public List<Integration> Integrations { get; set; }

        /// <summary>
        /// Gets or sets the resources.
        /// </summary>
        /// <value>The resources.</value>
        public List<Resource> Resources { get; set; }

        /// <summary>
        /// Gets or sets the C4 container type.
        /// </summary>
        /// <value>The C4 container type.</value>
        public int C4ContainerType { get; set; }

        /// <summary>
        /// Gets or sets the C4 technology.
        /// </summary>
        /// <value>The C4 technology.</value>
        public string C4Technology { get; set; }

        /// <summary>
        /// Gets or sets the component type identifier.
        /// </summary>
        /// <value>The component type identifier.</value>
        public int? ComponentTypeId { get; set; }

        /// <summary>
        /// Gets or sets the component type name.
        /// </summary>
        /// <value>The component type name.</value>
        public string ComponentTypeName { get; set; }

        /// <summary>
        /// Gets or sets the component type icon source.
        /// </summary>
        /// <value>The component type icon source.</value>
        public int? ComponentTypeIconSource { get; set; }

        /// <summary>
        /// Gets or sets the component type icon reference.
        /// </summary>
        /// <value>The component type icon reference.</value>
        public string ComponentTypeIconReference { get; set; }

        /// <summary>
        /// Gets or sets the component type description.
        /// </summary>
        /// <value>The component type description.</value>
        public string ComponentTypeDescription { get; set; }

        /// <summary>
        /// Gets or sets the component type category.
        /// </summary>
        /// <value>The component type category.</value>
        public string ComponentTypeCategory { get; set; }

        /// <summary>
        /// Gets the config item type.
        /// </summary>
        /// <returns>ConfigItemTypes.</returns>
        public override ConfigItemTypes GetConfigItemType()
        {
            // Tells shared repository code that this item is a Contract, so anything that branches
            // on ConfigItemTypes treats it as a contract.
            return ConfigItemTypes.Contract;
        }
    }
}
