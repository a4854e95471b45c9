/*
 * Wraps one page of queue results and converts every entry through ConvertToQueue. A null value
 * yields an empty list, and entries lacking properties become null elements.
 */
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Libraries.Azure.Models.ServiceBus.Queues.ApiResult
{
    internal class Queues_ApiResult
    {
        public List<Queue_ApiResult> value { get; set; }
        public string nextLink { get; set; }

        public List<Queue> ConvertToList(string subscriptionId, string subscriptionName, string resourceGroup)
        {
            var returnValue = new List<Queue>();

            if (value != null)
            {
                returnValue = (from v in value select v.ConvertToQueue(subscriptionId, subscriptionName, resourceGroup)).ToList();
            }

            return returnValue;
        }
    }
}
