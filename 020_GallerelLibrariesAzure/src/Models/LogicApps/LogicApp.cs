using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Azure.Models.LogicApps
{
    /// <summary>
    /// Flat workflow record, as LogicAppsManager.GetLogicApps fills it, with its failed runs and
    /// last run once the caller adds them.
    /// </summary>
    [Serializable]
    public class LogicApp
    {
        public string id { get; set; }
        public string name { get; set; }
        public string type { get; set; }
        public string location { get; set; }
        public string state { get; set; }
        /// <summary>
        /// The resource group the workflows were listed in.
        /// </summary>
        public string resourceGroup { get; set; }
        /// <summary>
        /// The resource group as the workflow's id names it.
        /// </summary>
        public string resourceGroupName
        {
            get
            {
                return !string.IsNullOrWhiteSpace(id) && id.Split('/').Length > 4 ? id.Split('/')[4] : null;
            }
        }
        public string subscriptionName { get; set; }
        public string subscriptionId { get; set; }
        public string tenantId { get; set; }
        public string accessEndpoint { get; set; }
        public DateTime createdTime { get; set; }
        public DateTime changedTime { get; set; }
        public LogicAppRun lastRun { get; set; }
        public List<LogicAppRun> runs { get; set; }
    }
}
