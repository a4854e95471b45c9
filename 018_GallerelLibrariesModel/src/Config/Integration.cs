using System;
using System.Collections.Generic;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Represents an integration, an application/component instance in the repository.
    /// </summary>
    [Serializable()]
    public class Integration : RepositoryItem
    {
        /// <summary>
        /// New integrations start active. The flag lives on the base class and would otherwise
        /// default to false.
        /// </summary>
        public Integration()
        {
            this.IsActive = true;
        }

        /// <summary>
        /// Gets or sets the integration identifier.
        /// </summary>
        /// <value>The integration id.</value>
        public int? IntegrationId { get; set; }

        /// <summary>
        /// Gets or sets the component type id.
        /// </summary>
        /// <value>The component type id.</value>
        public int? ComponentTypeId { get; set; }

        /// <summary>
        /// Gets or sets the component type name.
        /// </summary>
        /// <value>The component type name.</value>
        public string ComponentTypeName { get; set; }

        /// <summary>
        /// Gets or sets the icon source.
        /// </summary>
        /// <value>The icon source.</value>
        public int? ComponentTypeIconSource { get; set; }

        /// <summary>
        /// Gets or sets the icon reference.
        /// </summary>
        /// <value>The icon reference.</value>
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
        /// C4 element kind this Integration represents (System /
        /// Container / Component).
        /// </summary>
        public int? C4ComponentKind { get; set; }

        /// <summary>
        /// Optional free-text C4 technology stereotype, e.g. "[BizTalk Server 2020]",
        /// "[C# .NET 8]", "[Service Bus Topic]", "[SAP NCo 3.0]".
        /// </summary>
        public string C4Technology { get; set; }

        /// <summary>
        /// Gets or sets the services.
        /// </summary>
        /// <value>The services.</value>
        public List<Service> Services { get; set; }

        /// <summary>
        /// Gets or sets the message contracts.
        /// </summary>
        public List<Contract> Contracts { get; set; }

        /// <summary>
        /// Gets or sets the integration landscape diagrams.
        /// </summary>
        /// <value>The integration landscape diagrams.</value>
        public List<IntegrationLandscape> IntegrationLandscapes { get; set; }

        /// <summary>
        /// Gets or sets the monitor views.
        /// </summary>
        public List<MonitorView> MonitorViews { get; set; }

        /// <summary>
        /// Gets or sets the log views.
        /// </summary>
        public List<LogView> LogViews { get; set; }

        /// <summary>
        /// Tells generic config handling that this item is an Integration.
        /// </summary>
        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.Integration;
        }
    }

    /// <summary>
    /// Equality uses IntegrationId only. Unsaved integrations with a null id are all equal to each
    /// other.
    /// </summary>
    public class IntegrationComparer : global::System.Collections.Generic.IEqualityComparer<Integration>
    {
        /// <summary>
        /// Implements the IEqualityComparer Equals method. We simply check if the items are equal </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public bool Equals(Integration x, Integration y)
        {
            //Check whether the compared objects reference the same data.
            if (ReferenceEquals(x, y)) return true;

            //Check whether any of the compared objects is null.
            if (x == null || y == null)
                return false;

            //Check whether Ids are equal 
            return x.IntegrationId == y.IntegrationId;
        }


        /// <summary>
        /// Implements the IEqualityComparer GetHashCode method. We need to use the id since we want to solve same item references saved in different collections
        /// </summary>
        /// <param name="obj">The object to hash</param>
        /// <returns></returns>
        public int GetHashCode(Integration obj)
        {
            // A null id hashes to 0, the same as id 0.
            return obj.IntegrationId.GetHashCode();
        }

    }
}
