using System.Collections.Generic;

namespace Gallerel.Agent.Azure.Models.Base
{
    /// <summary>
    /// The fields every Azure resource model shares: what and where the resource is, and whether
    /// Azure finished provisioning it.
    /// </summary>
    public abstract class AzureResourceModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string Location { get; set; }
        public string ResourceGroupName { get; set; }
        public string SubscriptionId { get; set; }
        public string ProvisioningState { get; set; }
        public Dictionary<string, string> Tags { get; set; } = new Dictionary<string, string>();
    }
}
