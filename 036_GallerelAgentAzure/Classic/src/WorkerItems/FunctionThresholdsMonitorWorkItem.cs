/*
 * Each run takes the function apps, functions, app settings and Application Insights components
 * from the source manager, then, for each function app of an enabled subscription with monitoring
 * turned on, finds the app ID of the component whose instrumentation key matches the app's
 * settings. GetPeriods groups that app's functions by lookback period, WebSitesManager queries
 * them all in one call, and each returned row becomes a FunctionHistoryMetric. Metrics of all apps
 * go into one list that is handed to the source manager at the end, even when it is empty; an app
 * that fails is logged and skipped.
 */
namespace Gallerel.Agent.Azure.WorkerItems
{
    using Gallerel.Agent.Azure.Models;
    using Gallerel.Agent.Azure.Models.Functions;
    using Gallerel.Agent.Azure.Models.Settings;
    using Gallerel.Libraries.Azure.Managers;
    using Gallerel.Libraries.Azure.Models.AppServices.Functions;
    using Gallerel.Libraries.Common.Generic;
    using Gallerel.Libraries.Models.Generic.Diagnostics;
    using Gallerel.Libraries.Service.Contracts;
    using Gallerel.Libraries.Service.WorkItems.Base;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    /// <summary>
    /// Reads each monitored function's executions, failures and longest duration over its lookback
    /// period from the Application Insights resource its function app reports to, and hands them to
    /// the source manager, which rates the functions against their thresholds.
    /// </summary>
    public class FunctionThresholdsMonitorWorkItem : WorkItem
    {
        private readonly ExtendedServiceSettings _settings;
        private readonly SourceManager _sourceManager;

        /// <summary>
        /// The cast to ExtendedServiceSettings throws InvalidCastException when the settings object
        /// is of another type.
        /// </summary>
        public FunctionThresholdsMonitorWorkItem(ref SourceManager sourceManager, double interval, string currentUser, ref IServiceSettings settings)
            : base(interval, currentUser, ref settings, nameof(FunctionThresholdsMonitorWorkItem))
        {
            WorkItemName = nameof(FunctionThresholdsMonitorWorkItem);
            _settings = (ExtendedServiceSettings)settings;
            _sourceManager = sourceManager;
        }

        protected override void Run()
        {
            var metrics = new List<FunctionHistoryMetric>();
            // Read once per run and shared by every subscription and app in the loops below.
            var (functionApps, functions, appSettings, components) = _sourceManager.GetFunctionApps();

            foreach (var subscription in _settings.Subscriptions.Where(s => s.Enabled && s.Functions.Enabled && s.Functions.AzureMonitoringIsEnabled))
            {
                // An app belongs to the subscription when its resource ID contains the
                // subscription ID.
                foreach (var functionApp in functionApps.Where(w => w.Id.Contains(subscription.SubscriptionId)))
                {
                    try
                    {
                        var instrumentationKey = appSettings.FirstOrDefault(a => a.Id.Contains(functionApp.Id))?.APPINSIGHTS_INSTRUMENTATIONKEY;
                        // The empty-key check makes an app without an instrumentation key match no
                        // component, so appId stays empty and the app is skipped below.
                        var appId = components.FirstOrDefault(c => !string.IsNullOrEmpty(instrumentationKey) && Strings.Compare(c.Properties?.InstrumentationKey, instrumentationKey, true))?.Properties.AppId;

                        if (string.IsNullOrEmpty(appId))
                            continue;

                        // Only functions whose site name matches this app are grouped; an app with
                        // no functions gives no periods and is skipped.
                        var periods = GetPeriods(subscription, functionApp.ResourceGroupName, functions.Where(f => Strings.Compare(f.SiteName, functionApp.Name, true)));
                        if (periods.Count == 0)
                            continue;

                        var manager = new WebSitesManager(subscription.AzureAPIConnection, subscription.SubscriptionId, functionApp.ResourceGroupName);
                        var result = manager.GetFunctionsExecutionMetrics(appId, functionApp.Name, periods);
                        var table = result?.Tables?.FirstOrDefault();
                        if (table?.Rows == null)
                            continue;

                        // A column missing from the table gives -1, and indexing a row with it
                        // throws, which the catch below logs for this app.
                        int Column(string name) => table.Columns.FindIndex(c => c.Name == name);
                        var name = Column("operation_Name");
                        var count = Column("sum_itemCount");
                        var duration = Column("max_duration");
                        var failed = Column("failedCount");

                        foreach (var row in table.Rows)
                            metrics.Add(new FunctionHistoryMetric
                            {
                                SubscriptionId = subscription.SubscriptionId,
                                ResourceGroupName = functionApp.ResourceGroupName,
                                WebSiteName = functionApp.Name,
                                FunctionName = row[name],
                                ExecutionCount = (int)ParseNumber(row[count]),
                                FailedCount = (int)ParseNumber(row[failed]),
                                MaxDuration = ParseNumber(row[duration])
                            });
                    }
                    catch (Exception ex)
                    {
                        // Metrics already added for earlier apps are kept and the loop goes on
                        // with the next app.
                        LogError($"Could not get the function executions of {functionApp.Name} in subscription {subscription.DisplayName}({subscription.SubscriptionId})", ex);
                    }
                }
            }

            _sourceManager.UpdateFunctionHistoryMetrics(metrics);
            Log($"{WorkItemName} read the executions of {metrics.Count} functions", LogLevel.Debug);
        }

        /// <summary>
        /// The functions of one app grouped by their lookback period: their own when they do not use
        /// the global thresholds, else the subscription's; failed runs before a clear time are left out.
        /// </summary>
        private static List<FunctionsHistoryByPeriod> GetPeriods(SubscriptionSettings subscription, string resourceGroupName, IEnumerable<Function> functions)
        {
            var periods = new List<FunctionsHistoryByPeriod>();

            foreach (var function in functions)
            {
                var specific = subscription.Functions.SpecificFunctions.FirstOrDefault(f =>
                    Strings.Compare(f.Name, function.Properties.Name, true) && Strings.Compare(f.ResourceGroupName, resourceGroupName, true) && Strings.Compare(f.WebSite, function.SiteName, true));

                // A function's own lookback applies only when it has specific settings that do not
                // use the global thresholds; for example, with a subscription lookback of 60 and
                // one function set to 15, that function gets 15 and all others 60.
                var minutes = (int)(specific != null && !specific.UseGlobalThresholds ? specific.LookbackTimeSpan : subscription.Functions.LookbackTimeSpan);
                var clear = specific?.ClearDateTimeUTC;

                // Functions with the same minutes and clear time share one period, so each
                // distinct pair makes one query group.
                var period = periods.FirstOrDefault(p => p.LookBehindPeriodInMinutes == minutes && p.LastClearDateTimeUTC == clear);
                if (period == null)
                    periods.Add(period = new FunctionsHistoryByPeriod { LookBehindPeriodInMinutes = clear.HasValue ? 0 : minutes, LastClearDateTimeUTC = clear, FunctionNames = new List<string>() });

                period.FunctionNames.Add(function.Properties.Name);
            }

            return periods;
        }

        /// <summary>
        /// Parsed with the invariant culture and without thousands separators: "12.5" gives 12.5,
        /// while "1,5", null or text give 0; the int casts above then cut 3.9 down to 3.
        /// </summary>
        private static double ParseNumber(string value) =>
            double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var number) ? number : 0;
    }
}
