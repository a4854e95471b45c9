/*
 * Model of a continuous WebJob. The first group of properties is filled from the entry's
 * properties, and the second group holds the resource group, subscription and site supplied by the
 * caller. tenantId is not set by the shown conversion.
 */
using Gallerel.Libraries.Azure.Models.WebSites.WebJobs.Interfaces;

namespace Gallerel.Libraries.Azure.Models.WebSites.WebJobs
{
    public class WebJobContinuous : IWebJob
    {
        public string id { get; set; }
        public string name { get; set; }
        public string type { get; set; }
        public string location { get; set; }
        public string status { get; set; }
        public string detailed_status { get; set; }
        public string log_url { get; set; }
        public string run_command { get; set; }

        public string resourceGroup { get; set; }
        public string subscriptionId { get; set; }
        public string subscriptionName { get; set; }
        public string webSiteName { get; set; }
        public string tenantId { get; set; }
    }
}
