/*
 * Holds one subscription's JSON settings: identity values, credentials, resource groups and the
 * two web job settings. It also carries runtime state that JSON never touches: a connection
 * manager, a name, a web job list and an exception.
 */
using IM.Libraries.Azure.Utils;
using IM.Libraries.Azure.Utils.Managers;
using IM.Libraries.Azure.Utils.Models.WebSites.WebJobs.Interfaces;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Gallerel.Agent.Azure.Models
{
    using Gallerel.Agent.Azure.Models.Settings;
    using System;

    public class Subscription
    {
        /// <summary>
        /// These are public fields rather than properties, and JsonIgnore means they hold nothing
        /// after loading until code sets them.
        /// </summary>
        [JsonIgnore]
        public IAzureConnectionManager AzureConnectionManager;

        [JsonIgnore]
        public string SubscriptionName;

        public Subscription()
        {
            // Only InternalWebJobs is created here. ResourceGroups and both web job settings stay
            // null unless JSON or code supplies them.
            InternalWebJobs = new List<IWebJob>();
        }

        public string DisplayName { get; set; }

        public bool Enabled { get; set; }

        public string Description { get; set; }

        public string SubscriptionId { get; set; }

        public List<ResourceGroupSettings> ResourceGroups { get; set; }

        public string TenantId { get; set; }

        public string ClientId { get; set; }

        public string ClientSecret { get; set; }

        public WebJobTriggeredSettings WebJobsTriggered { get; set; }

        public WebJobsContinuosSettings WebJobsContinuous { get; set; }

        [JsonIgnore]
        public List<IWebJob> InternalWebJobs { get; set; }

        [JsonIgnore]
        public Exception Exception { get; set; }
    }
}
