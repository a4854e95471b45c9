/*
 * Mirrors the properties of a Service Bus authorization rule as deserialized. Keys and times stay
 * as strings, and rights holds the list of right names.
 */
using System.Collections.Generic;

namespace Gallerel.Libraries.Azure.Models.ServiceBus.ServiceBusPolicies.ApiResult
{
    public class ServiceBusPolicyProperties_ApiResult
    {
        public string claimType { get; set; }
        public string claimValue { get; set; }
        public string createdTime { get; set; }
        public string keyName { get; set; }
        public string modifiedTime { get; set; }
        public string primaryKey { get; set; }
        public string secondaryKey { get; set; }
        public List<string> rights { get; set; }
    }
}
