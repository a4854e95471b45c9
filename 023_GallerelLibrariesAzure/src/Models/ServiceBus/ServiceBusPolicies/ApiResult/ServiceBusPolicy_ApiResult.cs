/*
 * Converts one deserialized authorization rule into a ServiceBusPolicy. It takes the name from the
 * entry, takes the claim type, key name, both keys and rights from properties, and takes the
 * namespace from the caller.
 */
namespace Gallerel.Libraries.Azure.Models.ServiceBus.ServiceBusPolicies.ApiResult
{
    public class ServiceBusPolicy_ApiResult
    {
        public string id { get; set; }
        public string name { get; set; }
        public string type { get; set; }
        public string location { get; set; }
        public ServiceBusPolicyProperties_ApiResult properties { get; set; }

        internal ServiceBusPolicy ConvertToServiceBusPolicy(string @namespace, string subscriptionId, string subscriptionName, string resourceGroup)
        {
            // Entries without properties yield null instead of a policy.
            if (properties != null)
            {
                // rights is assigned by reference, so the policy and this result share one list
                // instance.
                return new ServiceBusPolicy()
                {
                    Name = name,
                    claimType = properties.claimType,
                    keyName = properties.keyName,
                    primaryKey = properties.primaryKey,
                    secondaryKey = properties.secondaryKey,
                    rights = properties.rights,
                    @namespace = @namespace
                };
            }

            return null;
        }
    }
}
