/*
 * Exposes the deserialized list of triggered job runs. ConvertToList returns that same list
 * instance, which is null if runs was absent.
 */
using System.Collections.Generic;

namespace Gallerel.Libraries.Azure.Models.WebSites.WebJobs.ApiResult
{
    internal class WebJobsHistory_ApiResult
    {
        public List<WebJobTriggeredJobRun> runs { get; set; }

        public List<WebJobTriggeredJobRun> ConvertToList()
        {
            return runs;
        }
    }
}
