/*
 * Turns one deserialized WebJob entry into either a continuous or a triggered job, depending on
 * the exact type string in properties. Each branch copies the fields specific to that kind, and
 * the triggered branch also pulls the schedule out of the settings dictionary.
 */
using Gallerel.Libraries.Azure.Models.WebSites.WebJobs.Interfaces;

namespace Gallerel.Libraries.Azure.Models.WebSites.WebJobs.ApiResult
{
    public class WebJob_ApiResult
    {
        public string id { get; set; }
        public string name { get; set; }
        public string type { get; set; }
        public string location { get; set; }
        public WebJobProperties_ApiResult properties { get; set; }

        /// <summary>
        /// properties is read without a null check, so it must be set before this is called.
        /// </summary>
        internal IWebJob ConvertToWebJob(string subscriptionId, string subscriptionName, string resourceGroup, string siteName)
        {
            // The comparison is exact and case-sensitive, so a value such as "Continuous" falls
            // through both branches and gives null.
            if(properties.type != null && properties.type == "continuous")
            {
                return new WebJobContinuous()
                {
                    id = id,
                    location = location,
                    resourceGroup = resourceGroup,
                    subscriptionId = subscriptionId,
                    subscriptionName = subscriptionName,
                    webSiteName = siteName,
                    name = properties.name,
                    status = properties.status,
                    detailed_status = properties.detailed_status,
                    log_url = properties.log_url,
                    run_command = properties.run_command,
                    type = properties.type
                };
            }
            else if (properties.type != null && properties.type == "triggered")
            {
                var wj = new WebJobTriggered()
                {
                    id = id,
                    location = location,
                    resourceGroup = resourceGroup,
                    subscriptionId = subscriptionId,
                    subscriptionName = subscriptionName,
                    webSiteName = siteName,
                    name = properties.name,
                    history_url = properties.history_url,
                    scheduler_logs_url = properties.scheduler_logs_url,
                    latest_run = properties.latest_run,
                    run_command = properties.run_command,
                    type = properties.type
                };

                // The schedule is copied only when settings holds a "schedule" key, and otherwise
                // it stays null.
                if(properties.settings != null && properties.settings.ContainsKey("schedule"))
                {
                    wj.schedule = properties.settings["schedule"];
                }

                return wj;
            }

            // Any other type value, or a null one, yields null, which ends up as a list element.
            return null;
        }
    }
}
