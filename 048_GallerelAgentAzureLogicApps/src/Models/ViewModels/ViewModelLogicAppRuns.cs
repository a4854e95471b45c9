/*
 * Holds one Logic App workflow's identity, Azure location, state, timestamps, last run and run
 * list as a serializable view model, next to an empty per-run model. Every property except
 * resourceGroupName can be set, and the portal link is rebuilt from subscriptionId, resourceGroup
 * and name on each read.
 */
using Gallerel.Libraries.Azure.Models.LogicApps.Workflows;
using System;
using System.Collections.Generic;
using Gallerel.Libraries.Azure.Models.LogicApps;

namespace Gallerel.Agent.AzureLogicApps.Models.ViewModels
{
    /// <summary>
    /// Logic App Run - Get individual instances for a workflow run
    /// https://docs.microsoft.com/en-us/rest/api/logic/workflowruns/list
    /// </summary>
    [Serializable]
    public class ViewModelLogicAppRuns
    {
        private SettingsModel settingsModel;



        public string id { get; set; }
        public string name { get; set; }
        public string type { get; set; }
        public string location { get; set; }
        public string state { get; set; }
        /// <summary>
        /// The portal link uses resourceGroup, not resourceGroupName, placing values verbatim;
        /// subscription s1, group rg and workflow wf give a path ending
        /// subscriptions/s1/resourceGroups/rg/providers/Microsoft.Logic/workflows/wf, while a null
        /// value leaves an empty segment.
        /// </summary>
        public string resourceGroup { get; set; }
        public string resourceGroupName { get; }
        public string subscriptionName { get; set; }
        public string subscriptionId { get; set; }
        public string tenantId { get; set; }

        public string accessEndpoint { get; set; }
        /// <summary>
        /// Unset DateTime values stay at DateTime.MinValue rather than null.
        /// </summary>
        public DateTime createdTime { get; set; }
        public DateTime changedTime { get; set; }

        public LogicAppRun lastRun { get; set; }

        /// <summary>
        /// Holds per-run view models, apart from the single lastRun.
        /// </summary>
        public List<ViewModelLogicAppRun> runs { get; set; }

        public string lastClearDate { get; set; }

        public ViewModelLogicAppRuns(Workflow logicApp, SettingsModel settings)
        {
          
        }


        /// <summary>
        /// $"https://portal.azure.com/#resource/subscriptions/{subscriptionId}/resourceGroups/{resourceGroup}/providers/Microsoft.Logic/workflows/{name}
        /// </summary>
        public string LinkToLogicApp { get { return $"https://portal.azure.com/#resource/subscriptions/{subscriptionId}/resourceGroups/{resourceGroup}/providers/Microsoft.Logic/workflows/{name}"; } }
    }


    /// <summary>
    /// Logic App Run - Get individual instances for a workflow run
    /// https://docs.microsoft.com/en-us/rest/api/logic/workflowruns/list
    /// </summary>
    [Serializable]
    public class ViewModelLogicAppRun
    {
    }
}
