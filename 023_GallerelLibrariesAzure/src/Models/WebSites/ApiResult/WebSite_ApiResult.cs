/*
 * Maps one deserialized web site entry to a WebSite model. Identity, kind and location come from
 * the entry, and resource group and subscription come from the caller.
 */
using System.Collections.Generic;

namespace Gallerel.Libraries.Azure.Models.WebSites.ApiResult
{
    public class WebSite_ApiResult
    {
        public string id { get; set; }
        public string name { get; set; }
        public string type { get; set; }
        public string kind { get; set; }
        public string location { get; set; }
        public WebSiteProperties_ApiResult properties { get; set; }
        public Dictionary<string, string> tags { get; set; }

        /// <summary>
        /// Unlike the Service Bus converters, this one always returns an object, even when
        /// properties is absent.
        /// </summary>
        internal WebSite ConvertToWebSite(string subscriptionId, string subscriptionName, string resourceGroup)
        {
            var returnValue = new WebSite()
            {
                id = id,
                name = name,
                type = type,
                kind = kind,
                location = location,
                resourceGroup = resourceGroup,
                subscriptionId = subscriptionId,
                subscriptionName = subscriptionName,
            };

            // With no properties block, hostNames and state keep their defaults while the rest of
            // the site is still filled.
            if (properties != null)
            {
                returnValue.hostNames = properties.hostNames;
                returnValue.state = properties.state;
            }

            return returnValue;
        }
    }
}
