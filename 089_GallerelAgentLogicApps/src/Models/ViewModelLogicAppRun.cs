/*
 * Display row for one Logic App run. The constructor formats start and end in local time with the
 * configured culture and computes a readable duration for finished runs. It also prepares two
 * links: a portal link to the run details, and a log-view query over a window around the start.
 * The run, the app and the settings are kept so that LinkToRunDetails can build its link when it
 * is read.
 */
using Flurl;

using Gallerel.Libraries.Common.Generic;

using Gallerel.Libraries.Azure.Models.LogicApps;

namespace Gallerel.Agent.LogicApps.Models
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

        /// <summary>
        /// With no access modifier, these two properties are private and used only inside this
        /// class.
        /// </summary>
        SettingsModel Settings { get; set; }
        LogicAppRun Run { get; set; }

        public string LogViewIdHrefQuery { get; set; }
        public string LogViewIdHref { get; set; }
        public LogicApp LogicApp { get; set; }

        public string LinkToRunDetails
        {
            get
            {
                string x = string.Format("/subscriptions/{0}/resourceGroups/{1}/providers/Microsoft.Logic/workflows/{2}/runs/{3}", this.LogicApp.subscriptionId, this.LogicApp.resourceGroupName, this.LogicApp.name, this.Run.name);
                // Url.Encode escapes the whole resource path, slashes included, so it travels as
                // one value after runid/.
                string url = "https://portal.azure.com/#blade/Microsoft_Azure_EMA/LogicAppsMonitorBlade/runid/" + Url.Encode(x, false);
                return url;
            }
        }
        public ViewModelLogicAppRun(LogicAppRun run, SettingsModel settings, LogicApp logicApp)
        {
            this.Settings = settings;

            this.Run = run;
            this.LogicApp = logicApp;

            this.Name = run.name;
            this.StartTime = Helpers.LogHelper.GetCultureDateTimeFormat(settings.CultureInfo, run.startTime.ToLocalTime());
            // A run without an end time gets an empty EndTime and leaves Duration null.
            this.EndTime = run.endTime.HasValue ? Helpers.LogHelper.GetCultureDateTimeFormat(settings.CultureInfo, run.endTime.Value.ToLocalTime()) : string.Empty;
            this.CorrelationId = run.correlationId;
            this.Status = run.status;
            this.ErrorCode = run.errorCode;
            this.ErrorMessage = run.errorMessage;

            if (run.endTime.HasValue)
            {
                // Duration is end minus start, passed through the TimeSpans helpers before
                // display.
                this.Duration = Gallerel.Libraries.Common.Generic.TimeSpans.Floor(run.endTime.Value.Subtract(run.startTime), 1).ToReadableString(1, TimeSpans.DisplayFormat.Full);
            }

            // Log View
            string startTime = Helpers.LogHelper.GetCultureDateTimeFormat(this.Settings.CultureInfo, Run.startTime.ToLocalTime().AddMinutes(-1));
            // The log-view window runs from one minute before the start to thirty minutes after
            // it, in local time: a run starting at 10:00 gives 09:59 to 10:30.
            string endTime = Helpers.LogHelper.GetCultureDateTimeFormat(this.Settings.CultureInfo, Run.startTime.ToLocalTime().AddMinutes(30));

            // The three placeholders receive the correlation id and the two window bounds
            // formatted above.
            this.LogViewIdHrefQuery = string.Format(@"?searchJson=%7b%22FilterGroups%22%3a%5b%7b%22Order%22%3a0%2c%22Operator%22%3a%22AND%22%2c%22Filters%22%3a%5b%7b%22Order%22%3a0%2c%22Id%22%3a12%2c%22Type%22%3a1%2c%22Operator%22%3a%22AND%22%2c%22MathematicalOperatorId%22%3a1%2c%22Value%22%3a%22{0}%22%7d%5d%7d%5d%2c%22NumberOfItems%22%3a100%2c%22Page%22%3a1%2c%22From%22%3a%22{1}%22%2c%22To%22%3a%22{2}%22%2c%22GroupBy%22%3a%5b%7b%22Id%22%3a12%2c%22Type%22%3a1%7d%5d%2c%22DataSource%22%3a%7b%22LoadMessageTypeIds%22%3atrue%2c%22LoadIntegrationIds%22%3atrue%2c%22LoadEndPointIds%22%3atrue%2c%22LoadServiceIds%22%3atrue%2c%22LoadSystemIds%22%3atrue%2c%22LoadContractIds%22%3atrue%2c%22LoadLogAgentIds%22%3atrue%7d%7d", this.CorrelationId, startTime, endTime);
            // Each doubled brace in a format string emits one brace, so the result is
            // {{actionApi.href.logView(0)}}.
            this.LogViewIdHref = string.Format(@"{{{{actionApi.href.logView({0})}}}}", 0);
        }

    }
}
