/*
 * Wraps one page of authorization policy results and turns each entry into a ServiceBusPolicy. The
 * namespace name is passed down so each policy records which namespace it belongs to.
 */
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Libraries.Azure.Models.ServiceBus.ServiceBusPolicies.ApiResult
{
    internal class ServiceBusPolicies_ApiResult
    {
        public List<ServiceBusPolicy_ApiResult> value { get; set; }
        public string nextLink { get; set; }

        /// <summary>
        /// A null value gives an empty list, and entries without properties become null elements.
        /// </summary>
        public List<ServiceBusPolicy> ConvertToList(string @namespace, string subscriptionId, string subscriptionName, string resourceGroup)
        {
            var returnValue = new List<ServiceBusPolicy>();

            if (value != null)
            {
                returnValue = (from v in value select v.ConvertToServiceBusPolicy(@namespace, subscriptionId, subscriptionName, resourceGroup)).ToList();
            }

            return returnValue;
        }
    }
}
