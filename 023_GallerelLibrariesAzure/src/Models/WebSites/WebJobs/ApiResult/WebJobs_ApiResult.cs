/*
 * Converts the WebJob entries of a site into IWebJob objects through ConvertToWebJob, passing the
 * site name along. A null value gives an empty list, and entries of an unknown type become null
 * elements.
 */
using Gallerel.Libraries.Azure.Models.WebSites.WebJobs.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Libraries.Azure.Models.WebSites.WebJobs.ApiResult
{
    internal class WebJobs_ApiResult
    {
        public List<WebJob_ApiResult> value { get; set; }

        public List<IWebJob> ConvertToList(string subscriptionId, string subscriptionName, string resourceGroup, string siteName)
        {
            var returnValue = new List<IWebJob>();

            if (value != null)
            {
                returnValue = (from v in value select v.ConvertToWebJob(subscriptionId, subscriptionName, resourceGroup, siteName)).ToList();
            }

            return returnValue;
        }
    }
}
