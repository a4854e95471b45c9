/*
 * Carries the properties block of a Service Bus namespace result, with timestamps kept as raw
 * strings. Namespace_ApiResult copies only namespaceType, status, enabled and critical from it
 * into a Namespace.
 */
namespace Gallerel.Libraries.Azure.Models.ServiceBus.Namespaces.ApiResult
{
    public class NamespaceProperties_ApiResult
    {
        public string provisioningState { get; set; }
        public string status { get; set; }
        public string createdAt { get; set; }
        public string serviceBusEndpoint { get; set; }
        /// <summary>
        /// Plain bools, so a missing JSON field reads as false.
        /// </summary>
        public bool enabled { get; set; }
        public bool critical { get; set; }
        public string updatedAt { get; set; }

        public bool createACSNamespace { get; set; }
        public bool eventHubEnabled { get; set; }
        
        public string namespaceType { get; set; }
    }
}
