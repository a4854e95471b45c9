using Gallerel.Agent.Azure.Helpers;
using Gallerel.Agent.Azure.Models.DataFactory;
using Gallerel.Agent.Azure.Models.Settings;
using Gallerel.Agent.Azure.Models.ViewModels.DataFactory.Pipeline;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Gallerel.Agent.Azure
{
    /// <summary>
    /// The routes of a data factory's pipelines: their runs, a rerun, ignoring the failed runs
    /// so far, and the pipeline's thresholds. A pipeline's application name is
    /// "subscription/resource group/data factory".
    /// </summary>
    public partial class ServiceApi
    {
        /// <summary>
        /// The pipeline's runs in its lookback (its own or the subscription's, from the time its
        /// failed runs were last ignored); a failed run's category shows the failed ones only.
        /// The filter, when given, picks the lookback in minutes, the status (-1 all, 0 succeeded,
        /// 1 failed), a text in the run's message and a run group.
        /// </summary>
        private FailedRunsViewModel GetPipelineHistory(SubscriptionSettings subscription, string resourceGroup, string factory, string pipeline, string categoryName, JObject filter)
        {
            var (thresholds, _) = DataFactoryHelper.GetGlobalOrSpecificThresholdSetting(subscription.DataFactories, resourceGroup, factory, pipeline);
            var minutes = (double?)filter?["lookbackTimeSpan"] ?? thresholds.LookbackTimeInMinutes;
            var status = (int?)filter?["runStatus"] ?? (categoryName == "Data Factory Pipeline - Failed Run" ? 1 : -1);

            return new FailedRunsViewModel
            {
                Name = pipeline,
                DisplayName = $"{factory}/{pipeline}",
                CategoryName = categoryName,
                SubscriptionName = subscription.DisplayName,
                SubscriptionId = subscription.SubscriptionId,
                ResourceGroupName = resourceGroup,
                LookBackInTimeNote = $"Runs of the last {Math.Round(minutes)} minutes",
                Runs = DataFactoryHelper.GetPipelineRunsForView(_settings, pipeline, resourceGroup, factory, subscription, minutes, status, (string)filter?["logText"], (string)filter?["groupId"])
            };
        }

        public ApiCollection DataFactory_Pipeline_HistoryOnSync(string resourceName, string categoryName, string applicationName, string data = null)
        {
            var response = ActionArguments(ref resourceName, ref categoryName, ref applicationName, out var subscription, out var resourceGroup, out var factory);
            if (response != null)
                return response;

            try
            {
                var filter = string.IsNullOrWhiteSpace(data) ? null : JObject.Parse(data);
                return View(GetPipelineHistory(subscription, resourceGroup, factory, resourceName, categoryName, filter), "PipelineHistory");
            }
            catch (JsonException ex)
            {
                return Response_BadRequest("400", "Bad filter", ex.Message);
            }
            catch (Exception ex)
            {
                return Failed($"present the runs of the pipeline '{resourceName}'", ex);
            }
        }

        /// <summary>
        /// Runs the pipeline again: the run the data names ({"runId", "isRecovery",
        /// "startFromFailure", "startActivityName"}) in recovery, or a new run without one.
        /// </summary>
        public ApiCollection DataFactory_Pipeline_Rerun(string resourceName, string categoryName, string applicationName, string data)
        {
            var response = ActionArguments(ref resourceName, ref categoryName, ref applicationName, out var subscription, out var resourceGroup, out var factory);
            if (response != null)
                return response;

            try
            {
                var run = string.IsNullOrWhiteSpace(data) ? new JObject() : JObject.Parse(data);
                var runId = (string)run["runId"];
                var newRunId = DataFactoryHelper.Rerun(subscription, resourceGroup, factory, resourceName, (bool?)run["isRecovery"] ?? !string.IsNullOrWhiteSpace(runId),
                    (bool?)run["startFromFailure"] ?? true, runId, (string)run["startActivityName"]);

                return Executed("Success", $"The pipeline '{resourceName}' of '{factory}' runs again as '{newRunId}'");
            }
            catch (JsonException ex)
            {
                return Response_BadRequest("400", "Bad run", ex.Message);
            }
            catch (Exception ex)
            {
                return Failed($"rerun the pipeline '{resourceName}' of '{factory}'", ex);
            }
        }

        /// <summary>
        /// Failed runs before now no longer count for the pipeline.
        /// </summary>
        public ApiCollection DataFactory_Pipeline_IgnorePreviousFailedRuns(string resourceName, string categoryName, string applicationName, string data) =>
            SaveSpecificPipeline(resourceName, categoryName, applicationName, null, true);

        /// <summary>
        /// Saves the pipeline's own thresholds (a SpecificDataFactoryConfiguration). Its route,
        /// AzureDataFactory/{eventName}, also matches the Rerun and IgnorePreviousFailedRuns
        /// routes declared after it, which Mono's WCF hands here: the event name picks them.
        /// </summary>
        public ApiCollection SaveSpecificDataFactoryPipeline(string resourceName, string categoryName, string applicationName, string data)
        {
            switch (EventName())
            {
                case "Rerun":
                    return DataFactory_Pipeline_Rerun(resourceName, categoryName, applicationName, data);
                case "IgnorePreviousFailedRuns":
                    return DataFactory_Pipeline_IgnorePreviousFailedRuns(resourceName, categoryName, applicationName, data);
                default:
                    return SaveSpecificPipeline(resourceName, categoryName, applicationName, data, false);
            }
        }

        private ApiCollection SaveSpecificPipeline(string resourceName, string categoryName, string applicationName, string data, bool clear)
        {
            var response = ActionArguments(ref resourceName, ref categoryName, ref applicationName, out var subscription, out var resourceGroup, out var factory);
            if (response != null)
                return response;

            try
            {
                var now = DateTime.UtcNow;
                var given = clear ? null : JsonConvert.DeserializeObject<SpecificDataFactoryConfiguration>(string.IsNullOrWhiteSpace(data) ? "{}" : data);

                SaveSubscription(subscription, saved =>
                {
                    var (_, specific) = DataFactoryHelper.GetGlobalOrSpecificThresholdSetting(saved.DataFactories, resourceGroup, factory, resourceName);
                    if (specific == null)
                        saved.DataFactories.SpecificPipelines.Add(specific = new SpecificDataFactoryConfiguration());

                    var clearTime = clear ? now : specific.ClearDateTimeUTC;
                    if (given != null)
                        JsonConvert.PopulateObject(JsonConvert.SerializeObject(given), specific);

                    specific.Name = resourceName;
                    specific.DataFactoryName = factory;
                    specific.ResourceGroupName = resourceGroup;
                    specific.ClearDateTimeUTC = clearTime;
                });

                return clear
                    ? Executed("Ignoring previous runs", $"The pipeline '{resourceName}' no longer counts runs before {DateTimes.ToFormattedDateTime(now.ToLocalTime(), _settings.CultureInfo)}")
                    : Executed("Success", $"The thresholds of the pipeline '{resourceName}' were saved");
            }
            catch (JsonException ex)
            {
                return Response_BadRequest("400", "Bad Settings", ex.Message);
            }
            catch (Exception ex)
            {
                return Failed($"save the pipeline '{resourceName}' of '{factory}'", ex);
            }
        }
    }
}
