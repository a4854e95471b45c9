/*
 * Turns a LogicApp and its runs into display models. ViewModelLogicAppRuns copies the logic app's
 * fields, finds its clear date in the SettingsModel by subscription, resource group and name, and
 * wraps each run in a ViewModelLogicAppRun. Each run model formats its times in local time with
 * the settings culture and computes a duration. It also builds a portal link and a query string
 * that searches by correlation id around the run's start.
 */
using Gallerel.Libraries.Common.Generic;
using Flurl;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.Libraries.Azure.Models.LogicApps;
using Gallerel.MonitoringAgent.LogicApps.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.MonitoringAgent.LogicApps.Models
{
    public class ViewModelLogicAppRun
    {
        public string Name { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public string CorrelationId { get; set; }
        public string Status { get; set; }
        public string ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        public string Duration { get; set; }

        private SettingsModel Settings { get; set; }

        private LogicAppRun Run { get; set; }
        public string LogViewIdHrefQuery { get; set; }
        public string LogViewIdHref { get; set; }
        public LogicApp LogicApp { get; set; }

        public string LinkToRunDetails
        {
            get
            {
                // The resource path is built from the logic app's subscription id, resource group
                // name and name plus the run name. Url.Encode then escapes the whole path, slashes
                // included, so it fits after runid/ as one segment.
                string linkToRun = string.Format(
                    "/subscriptions/{0}/resourceGroups/{1}/providers/Microsoft.Logic/workflows/{2}/runs/{3}",
                    LogicApp.subscriptionId,
                     LogicApp.resourceGroupName,
                     LogicApp.name,
                     Run.name);

                string linkToRunEncoded = string.Format(
                    "https://portal.azure.com/#blade/Microsoft_Azure_EMA/LogicAppsMonitorBlade/runid/{0}",
                    Url.Encode(linkToRun, false));

                return linkToRunEncoded;
            }
        }


        public ViewModelLogicAppRun(LogicAppRun run, SettingsModel settings, LogicApp logicApp)
        {
            this.Settings = settings;
            this.Run = run;
            this.LogicApp = logicApp;

            Name = run.name;
            // Start and end are converted to local time before formatting; EndTime stays empty for
            // a run that has not ended.
            StartTime = LogHelper.GetCultureDateTimeFormat(settings.CultureInfo, run.startTime.ToLocalTime());
            EndTime = run.endTime.HasValue ? LogHelper.GetCultureDateTimeFormat(settings.CultureInfo, run.endTime.Value.ToLocalTime()) : string.Empty;
            CorrelationId = run.correlationId;
            Status = run.status;
            ErrorCode = run.errorCode;
            ErrorMessage = run.errorMessage;

            // Duration is end minus start, passed through the Floor and ToReadableString
            // extensions, and stays null while the run has no end time; a run from 10:00:00 to
            // 10:12:40 gives a 12:40 span before flooring.
            if (run.endTime.HasValue)
            {
                Duration = run.endTime.Value.Subtract(run.startTime).Floor(TimeSpans.TimeSpanParts.Minutes).ToReadableString();
            }

            // Log View search parameters.
            // So we need to add time.
            var dateFormatFrom = LogHelper.GetCultureDateTimeFormat(this.Settings.CultureInfo, this.Run.startTime.ToLocalTime().AddMinutes(-1));
            // The search window runs from one minute before the local start to 30 minutes after
            // it; a run starting at 10:00 searches 09:59 to 10:30, each bound in the settings
            // culture format.
            var dateFormatTo = LogHelper.GetCultureDateTimeFormat(this.Settings.CultureInfo, this.Run.startTime.ToLocalTime().AddMinutes(30));

            // A fixed URL-encoded search object; CorrelationId and the two bounds are inserted
            // into it as plain text.
            this.LogViewIdHrefQuery = $"?searchJson=%7b%22FilterGroups%22%3a%5b%7b%22Order%22%3a0%2c%22Operator%22%3a%22AND%22%2c%22Filters%22%3a%5b%7b%22Order%22%3a0%2c%22Id%22%3a12%2c%22Type%22%3a1%2c%22Operator%22%3a%22AND%22%2c%22MathematicalOperatorId%22%3a1%2c%22Value%22%3a%22{CorrelationId}%22%7d%5d%7d%5d%2c%22NumberOfItems%22%3a100%2c%22Page%22%3a1%2c%22From%22%3a%22{dateFormatFrom}%22%2c%22To%22%3a%22{dateFormatTo}%22%2c%22GroupBy%22%3a%5b%7b%22Id%22%3a12%2c%22Type%22%3a1%7d%5d%2c%22DataSource%22%3a%7b%22LoadMessageTypeIds%22%3atrue%2c%22LoadIntegrationIds%22%3atrue%2c%22LoadEndPointIds%22%3atrue%2c%22LoadServiceIds%22%3atrue%2c%22LoadSystemIds%22%3atrue%2c%22LoadContractIds%22%3atrue%2c%22LoadLogAgentIds%22%3atrue%7d%7d";
            // Doubled braces are literal in an interpolated string and {0} inserts the number 0,
            // so the value is the text {{actionApi.href.logView(0)}}.
            this.LogViewIdHref = $"{{{{actionApi.href.logView({0})}}}}";
        }
    }

    /// <summary>
    /// Does not derive from LogicApp; it redeclares the logic app fields below, with runs holding
    /// ViewModelLogicAppRun items instead of LogicAppRun.
    /// </summary>
    [Serializable]
    public class ViewModelLogicAppRuns
    {
        private SettingsModel settingsModel = null;
        public ViewModelLogicAppRuns(LogicApp logicApp, SettingsModel settings)
        {
            this.settingsModel = settings;

            // The chain dereferences the subscription and resource group results, so both must be
            // present in settings; only a missing logic-app entry is handled, and it leaves
            // lastClearDate empty.
            var logicAppSettings = settings.Subscriptions.FirstOrDefault(s => s.SubscriptionId == logicApp.subscriptionId).ResourceGroups.FirstOrDefault(rg => rg.Name == logicApp.resourceGroupName).LogicAppsSettings.FirstOrDefault(la => la.Name == logicApp.name);
            if (logicAppSettings == null)
            {
                this.lastClearDate = string.Empty;
            }
            else
            {
                if (string.IsNullOrWhiteSpace(logicAppSettings.ClearDateTime))
                    this.lastClearDate = string.Empty;
                else
                    this.lastClearDate = LogHelper.GetCultureDateTimeFormat(settings.CultureInfo, DateTime.Parse(logicAppSettings.ClearDateTime));
            }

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

            // Need to convert Runs.
            this.runs = logicApp.runs.Select(la => new ViewModelLogicAppRun(la, settings, logicApp)).ToList();
            // lastRun is the first run in list order that has an end time, so any unfinished run
            // ahead of it is skipped; it stays a LogicAppRun, not a view model.
            this.lastRun = logicApp.runs.FirstOrDefault(la => la.endTime.HasValue);

            this.subscriptionName = logicApp.subscriptionName;
        }

        public string LinkToLogicApp
        {
            get
            {
                return $"https://portal.azure.com/#resource/subscriptions/{this.subscriptionId}/resourceGroups/{this.resourceGroup}/providers/Microsoft.Logic/workflows/{this.name}";
            }
        }

        #region ### From base ###

        public string id { get; set; }
        public string name { get; set; }
        public string type { get; set; }
        public string location { get; set; }
        public string state { get; set; }
        public string resourceGroup { get; set; }
        public string resourceGroupName { get; }
        public string subscriptionName { get; set; }
        public string subscriptionId { get; set; }
        public string tenantId { get; set; }
        public string accessEndpoint { get; set; }
        public DateTime createdTime { get; set; }
        public DateTime changedTime { get; set; }
        public LogicAppRun lastRun { get; set; }
        public List<ViewModelLogicAppRun> runs { get; set; }

        #endregion ###

        public string lastClearDate { get; set; }
    }
}
