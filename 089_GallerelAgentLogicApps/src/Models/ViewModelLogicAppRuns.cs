/*
 * Run-list view of one Logic App: the app's identity fields, its runs mapped to
 * ViewModelLogicAppRun rows, a last finished run and the configured clear date. The constructor
 * computes all of it once from the LogicApp and SettingsModel passed in.
 */
using System;

using Gallerel.Libraries.Azure.Models.LogicApps;

using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Agent.LogicApps.Models
{
    [Serializable]
    public class ViewModelLogicAppRuns
    {
        public string id { get; set; }
        public string name { get; set; }
        public string type { get; set; }
        public string location { get; set; }
        public string state { get; set; }
        public string resourceGroup { get; set; }
        /// <summary>
        /// Get-only, so only the constructor can set it.
        /// </summary>
        public string resourceGroupName { get; }
        public string subscriptionName { get; set; }
        public string subscriptionId { get; set; }
        public string tenantId { get; set; }
        public string accessEndpoint { get; set; }
        public DateTime createdTime { get; set; }
        public DateTime changedTime { get; set; }

        public LogicAppRun lastRun { get; set; }

        public List<ViewModelLogicAppRun> runs { get; set; }

        public string lastClearDate { get; set; }

        SettingsModel settingsModel = null;

        public ViewModelLogicAppRuns(LogicApp logicApp, SettingsModel settings)
        {
            this.settingsModel = settings;
            // Empty string when the settings hold no parsable clear date for this app; see
            // SettingsModel.GetLastClearDate.
            this.lastClearDate = settings.GetLastClearDate(logicApp.subscriptionId, logicApp.resourceGroupName, logicApp.name);

            this.name = logicApp.name;
            this.id = logicApp.id;
            this.state = logicApp.state;
            this.location = logicApp.location;
            this.type = logicApp.type;
            this.resourceGroup = logicApp.resourceGroup;
            this.resourceGroupName = logicApp.resourceGroupName;
            this.subscriptionId = logicApp.subscriptionId;
            this.tenantId = logicApp.tenantId;
            this.createdTime = logicApp.createdTime;
            this.changedTime = logicApp.changedTime;

            if (logicApp.runs != null)
            {
                this.runs = logicApp.runs.Select(la => new ViewModelLogicAppRun(la, settings, logicApp)).ToList();
                // Picks the first run in list order that has an end time, so unfinished runs are
                // skipped: for [running, finished A, finished B] it picks A. It stays null when no
                // run has finished.
                this.lastRun = logicApp.runs.FirstOrDefault(la => la.endTime.HasValue);
            }
            else
            {
                // Null runs become an empty list, so views can iterate without a null check, and
                // lastRun stays null.
                this.runs = new List<ViewModelLogicAppRun>();
            }

            this.subscriptionName = logicApp.subscriptionName;

        }

        public string LinkToLogicApp
        {
            get
            {
                return $"https://portal.azure.com/#resource/subscriptions/{this.subscriptionId}/resourceGroups/{this.resourceGroup}/providers/Microsoft.Logic/workflows/{this.name}";
            }
        }
        
    }
}
