/*
 * Model of a triggered WebJob, holding its latest run, history and scheduler log URLs, and its
 * schedule. It carries the same caller-supplied context fields as the continuous kind, and
 * schedule is set only when the settings provide one.
 */
using Gallerel.Libraries.Azure.Models.WebSites.WebJobs.Interfaces;

namespace Gallerel.Libraries.Azure.Models.WebSites.WebJobs
{

    public class WebJobTriggered : IWebJob
    {
       public string id { get; set; }
        public string name { get; set; }
        public string type { get; set; }
        public string location { get; set; }
        public WebJobTriggeredJobRun latest_run { get; set; }
        public string history_url { get; set; }
        public string scheduler_logs_url { get; set; }
        public string run_command { get; set; }
        public string schedule { get; set; }

        public string resourceGroup{ get; set; }
        public string subscriptionId{ get; set; }
        public string subscriptionName{ get; set; }
        public string webSiteName{ get; set; }
        public string tenantId{ get; set; }
    }
}
