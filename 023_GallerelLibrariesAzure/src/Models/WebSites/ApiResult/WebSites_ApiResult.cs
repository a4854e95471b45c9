/*
 * Wraps one page of web site results and converts every entry through ConvertToWebSite. A null
 * value yields an empty list, and because that converter never returns null, no element is null.
 */
using Gallerel.Libraries.Azure.Models.WebSites;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Libraries.Azure.Models.WebSites.ApiResult
{
    internal class WebSites_ApiResult
    {
        public List<WebSite_ApiResult> value { get; set; }
        public string nextLink { get; set; }

        public List<WebSite> ConvertToList(string subscriptionId, string subscriptionName, string resourceGroup)
        {
            var returnValue = new List<WebSite>();

            if (value != null)
            {
                returnValue = (from v in value select v.ConvertToWebSite(subscriptionId, subscriptionName, resourceGroup)).ToList();
            }

            return returnValue;
        }
    }
}
