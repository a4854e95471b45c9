/*
 * Pairs a Service Bus NamespaceManager with authorization-rule access keys so both travel as one
 * value; the constructor stores each argument as given, and both setters allow later replacement.
 */
using Microsoft.ServiceBus;
using AuthorizationRules = Gallerel.Libraries.Azure.Models.ServiceBus.AuthorizationRules;

namespace Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models
{
    public class NameSpaceManagerWithAccessKeys
    {
        public NameSpaceManagerWithAccessKeys(NamespaceManager namespaceManager,
            AuthorizationRules.AccessKeys accessKeys)
        {
            NamespaceManager = namespaceManager;
            AccessKeys = accessKeys;
        }

        public NamespaceManager NamespaceManager { get; set; }
        public AuthorizationRules.AccessKeys AccessKeys { get; set; }
    }
}
