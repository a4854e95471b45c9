/*
 * Wraps one page of namespace results and maps each entry to a Namespace through
 * ConvertToNamespace. A null value gives an empty list, and entries without properties become null
 * elements.
 */
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Libraries.Azure.Models.ServiceBus.Namespaces.ApiResult
{
    internal class Namespaces_ApiResult
    {
        public List<Namespace_ApiResult> value { get; set; }
        /// <summary>
        /// Kept from the response but not followed by ConvertToList.
        /// </summary>
        public string nextLink { get; set; }

        public List<Namespace> ConvertToList(string subscriptionId, string subscriptionName, string resourceGroup)
        {
            var returnValue = new List<Namespace>();

            if (value != null)
            {
                returnValue = (from v in value select v.ConvertToNamespace(subscriptionId, subscriptionName, resourceGroup)).ToList();
            }

            return returnValue;
        }
    }
}
