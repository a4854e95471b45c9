/*
 * Turns one deserialized Service Bus namespace entry into a Namespace model. Identity fields come
 * from the entry, state fields from its properties block, and subscription and resource group come
 * from the caller.
 */
namespace Gallerel.Libraries.Azure.Models.ServiceBus.Namespaces.ApiResult
{
    public class Namespace_ApiResult
    {
        public string id { get; set; }
        public string name { get; set; }
        public string type { get; set; }
        public string location { get; set; }
        public NamespaceProperties_ApiResult properties { get; set; }

        /// <summary>
        /// The caller supplies the subscription and resource group because the entry itself does
        /// not carry them here.
        /// </summary>
        internal Namespace ConvertToNamespace(string subscriptionId, string subscriptionName, string resourceGroup)
        {
            // The result depends on the properties block, so without it there is no Namespace to
            // build.
            if (properties != null)
            {
                return new Namespace()
                {
                    id = id,
                    location = location,
                    resourceGroup = resourceGroup,
                    subscriptionId = subscriptionId,
                    subscriptionName = subscriptionName,
                    name = name,
                    namespaceType = properties.namespaceType,
                    status = properties.status,
                    enabled = properties.enabled,
                    critical = properties.critical
                };
            }

            // Callers building lists receive this null as a list element.
            return null;
        }
    }
}
