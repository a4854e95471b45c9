/*
 * Wraps a LogicApp for display. The constructor copies the base fields from a given logic app and
 * keeps the subscription settings and SettingsModel, which the extra properties read on demand.
 * ClientId comes from the subscription. LinkToLogicApp builds a portal address from the copied
 * subscription id, resource group and name. The Formatted properties render the copied times in
 * the SettingsModel culture through LogHelper.
 */
using Gallerel.Libraries.Azure.Models.LogicApps;
using System;
using Gallerel.MonitoringAgent.LogicApps.Models.Settings;
using Gallerel.MonitoringAgent.LogicApps.Helpers;

namespace Gallerel.MonitoringAgent.LogicApps.Models
{
    [Serializable]
    public class ViewModelDetails : LogicApp
    {
        /// <summary>
        /// Both references are read on each property access, so later changes to these objects show
        /// up in ClientId and the formatted times.
        /// </summary>
        private SubscriptionSettings subscription = null;
        private SettingsModel settingsModel = null;
        public ViewModelDetails(LogicApp logicApp, SubscriptionSettings subscription, SettingsModel settings)
        {
            this.subscription = subscription;
            this.settingsModel = settings;

            // From base.
            this.name = logicApp.name;
            this.id = logicApp.id;
            this.state = logicApp.state;
            this.location = logicApp.location;
            this.type = logicApp.type;
            this.resourceGroup = logicApp.resourceGroup;
            this.subscriptionId = logicApp.subscriptionId;
            this.tenantId = logicApp.tenantId;
            this.createdTime = logicApp.createdTime;
            this.changedTime = logicApp.changedTime;
            this.lastRun = logicApp.lastRun;
            this.runs = logicApp.runs;

            this.subscriptionName = logicApp.subscriptionName;
        }

        public string ClientId
        {
            get
            {
                return subscription.ClientId;
            }
        }

        public string LinkToLogicApp
        {
            get
            {
                return $"https://portal.azure.com/#resource/subscriptions/{this.subscriptionId}/resourceGroups/{this.resourceGroup}/providers/Microsoft.Logic/workflows/{this.name}";
            }
        }


        #region ## Formatted ###
        /// <summary>
        /// Times are formatted as stored, without the ToLocalTime conversion that
        /// ViewModelLogicAppRun applies to run times.
        /// </summary>
        public string createdTimeFormatted
        {
            get
            {
                return LogHelper.GetCultureDateTimeFormat(settingsModel.CultureInfo, this.createdTime);
            }
        }

        public string changedTimeFormatted
        {
            get
            {
                return LogHelper.GetCultureDateTimeFormat(settingsModel.CultureInfo, this.changedTime);
            }
        }

        public string lastRunStartTimeFormatted
        {
            get
            {
                // Empty when there is no last run; the end time below is also empty while the last
                // run has no end time.
                return lastRun != null ?  LogHelper.GetCultureDateTimeFormat(settingsModel.CultureInfo, this.lastRun.startTime) : "";
            }
        }

        public string lastRunEndTimeFormatted
        {
            get
            {
                return lastRun?.endTime != null ? LogHelper.GetCultureDateTimeFormat(settingsModel.CultureInfo, this.lastRun.endTime.Value) : "";
            }
        }

        #endregion ###
    }
}
