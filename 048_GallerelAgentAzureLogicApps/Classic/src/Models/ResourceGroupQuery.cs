using Gallerel.Libraries.Azure.Models.Subscriptions;

using Gallerel.Agent.AzureLogicApps.Models.Database;
using Gallerel.Agent.AzureLogicApps.Models.Settings;

namespace Gallerel.Agent.AzureLogicApps.Models
{
    /// <summary>
    /// A configured resource group the request work item found in Azure, with its database row:
    /// the Logic Apps (Consumption and Standard) of it are synchronized next.
    /// </summary>
    public class ResourceGroupQuery
    {
        public ResourceGroupQuery(ResourceGroup azureResourceGroup, ResourceGroupSettings resourceGroupSettings)
        {
            AzureResourceGroup = azureResourceGroup;
            ResourceGroupSettings = resourceGroupSettings;
        }

        public ResourceGroup AzureResourceGroup { get; }

        public ResourceGroupSettings ResourceGroupSettings { get; }

        public DbResourceGroup DbResourceGroup { get; set; }
    }
}
