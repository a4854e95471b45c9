/*
 * Detail view of one Logic App. It copies the app's fields into the LogicApp base it extends and
 * adds display values. It keeps the subscription settings and the settings model given at
 * construction, and the getters read them on every access. Formatting therefore follows whatever
 * CultureInfo the settings model holds when a property is read.
 */
using System;

using Gallerel.Libraries.Azure.Models.LogicApps;

using Gallerel.Agent.LogicApps.Models.Settings;

namespace Gallerel.Agent.LogicApps.Models
{
    [Serializable]
    public class ViewModelDetails : LogicApp
    {
        private SubscriptionSettings subscription = null;

        private SettingsModel settingsModel = null;

        public ViewModelDetails(LogicApp logicApp, SubscriptionSettings subscription, SettingsModel settings)
        {
            this.subscription = subscription;
            this.settingsModel = settings;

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

        /// <summary>
        /// Reads ClientId from the subscription passed to the constructor on every call.
        /// </summary>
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
                // Built from subscriptionId, resourceGroup and name as they stand, with no URL
                // encoding.
                return $"https://portal.azure.com/#resource/subscriptions/{this.subscriptionId}/resourceGroups/{this.resourceGroup}/providers/Microsoft.Logic/workflows/{this.name}";
            }
        }

        public string createdTimeFormatted
        {
            get
            {
                return Helpers.LogHelper.GetCultureDateTimeFormat(settingsModel.CultureInfo, this.createdTime);
            }
        }

        public string changedTimeFormatted
        {
            get
            {
                return Helpers.LogHelper.GetCultureDateTimeFormat(settingsModel.CultureInfo, this.changedTime);
            }
        }

        public string lastRunStartTimeFormatted
        {
            get
            {
                // Empty when there is no last run. The ?. operator yields a nullable DateTime and
                // the cast unwraps it, which cannot fail because lastRun was checked just before.
                return (this.lastRun != null) ? Helpers.LogHelper.GetCultureDateTimeFormat(settingsModel.CultureInfo, (DateTime)this.lastRun?.startTime) : "";
            }
        }

        public string lastRunEndTimeFormatted
        {
            get
            {
                // Empty when there is no last run and when the last run has no end time yet.
                // Otherwise the end time is formatted as stored.
                return (this.lastRun != null && this.lastRun.endTime.HasValue) ? Helpers.LogHelper.GetCultureDateTimeFormat(settingsModel.CultureInfo, this.lastRun.endTime.Value) : "";
            }
        }
    }
}
