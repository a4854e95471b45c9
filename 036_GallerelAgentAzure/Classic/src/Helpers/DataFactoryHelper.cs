using log4net;

using Gallerel.Agent.Azure.Extensions;
using Gallerel.Agent.Azure.Models;
using Gallerel.Agent.Azure.Models.Settings;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.Libraries.Azure.Models.DataFactory;
using Gallerel.Libraries.Azure.Models.DataFactory.DataFactoryPipeline;
using Gallerel.Libraries.Azure.Models.DataFactory.DataFactoryPipeline.PipelineRuns;
using Gallerel.Libraries.Azure.Models.DataFactory.DataFactoryPipeline.PipelineRuns.Filters;
using Gallerel.Libraries.Azure.Models.DataFactory.DataFactoryPipeline.PipelineRuns.OrderBy;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.DataContracts;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Gallerel.Agent.Azure.Models.DataFactory;
using Gallerel.Agent.Azure.Models.Settings.Abstracts;
using Gallerel.Agent.Azure.Models.ViewModels.DataFactory.Pipeline;
using DataFactoryPipeline = Gallerel.Libraries.Azure.Models.DataFactory.DataFactoryPipeline.Pipeline;

namespace Gallerel.Agent.Azure.Helpers
{
    /// <summary>
    /// Class DataFactoryHelper.
    /// Provides helper methods for Azure Data Factory operations
    /// These helpers encapsulate the complexity of evaluating pipeline health and status
    /// </summary>
    public class DataFactoryHelper
    {
        private static readonly ILog _log = LogManager.GetLogger("DataFactory-Helper");

        /// <summary>
        /// Creats the data factory resource.
        /// </summary>
        /// <param name="df">The df.</param>
        /// <param name="applicationId">The application identifier.</param>
        /// <param name="pipelines">The pipelines.</param>
        /// <returns>Resource.</returns>
        internal static Resource CreatDataFactoryResource(Factory df, int applicationId, List<DataFactoryPipeline> pipelines)
        {
            ResourceStatusCode status = ResourceStatusCode.OK;
            var logText = string.Empty;

            // Evaluate the status of the data factory itself
            
            // Check if provisioning failed
            if (df.Properties != null && Strings.Compare(df.Properties.ProvisioningState, "Failed", true))
            {
                status = ResourceStatusCode.Error;
                logText = $"Data Factory Failed. Provisioning state is '{df.Properties.ProvisioningState}'";
            }

            // Check if not yet provisioned
            else if (df.Properties != null && !Strings.Compare(df.Properties.ProvisioningState, "Succeeded", true))
            {
                status = ResourceStatusCode.Warning;
                logText = $"Data Factory provisioning state is '{df.Properties.ProvisioningState}'";
            }

            // Check if properties are missing (indicates an update might be needed)
            else if (df.Properties == null || df.Properties.ProvisioningState == null)
            {
                status = ResourceStatusCode.Warning;
                logText = "Invalid Data Factory properties or Provisioning State. For more details please investigate the Diagnostics files";
                _log.Warn($"Invalid Data Factory properties or Provisioning State. DataFactory properties is: {df.Properties}, ProvisioningState is: {df.Properties?.ProvisioningState}");
            }

            // If provisioned OK - check for pipelines
            if (status == ResourceStatusCode.OK && GetDfPipelines(pipelines, df).Count == 0)
            {
                status = ResourceStatusCode.Warning;
                logText = "Bad Configuration - Not operational. There are no Pipelines configured for this Data Factory";
            }

            // Category 23 is the factory-level resource. Pipelines use 24 and pipeline-run
            // monitoring uses 25.
            return new Resource
            {
                ApplicationId = applicationId,
                Name = df.Name,
                Description = string.Empty,
                CategoryId = 23,
                StatusCode = status,
                LogText = logText
            };
        }

        /// <summary>
        /// Gets the global or pipeline specific thresholds/settings.
        /// </summary>
        /// <param name="dataFactoryConfiguration">The data factory configuration.</param>
        /// <param name="resourceGroupName">Name of the resource group.</param>
        /// <param name="dataFactoryName">Name of the data factory.</param>
        /// <param name="pipelineName">Name of the pipeline.</param>
        /// <returns>ValueTuple&lt;ExecutionAndDurationSettingsWithTolerance, SpecificDataFactoryConfiguration&gt;.</returns>
        internal static (ExecutionAndDurationSettingsWithTolerance, SpecificDataFactoryConfiguration) GetGlobalOrSpecificThresholdSetting(
            DataFactoryConfiguration dataFactoryConfiguration,
            string resourceGroupName,
            string dataFactoryName,
            string pipelineName)
        {

            // Matching is case-insensitive on all three of data factory, pipeline and resource
            // group. The first match wins, so duplicate entries after it are ignored.
            var specificDataFactoryConfiguration = dataFactoryConfiguration.SpecificPipelines
                .FirstOrDefault(sp => Strings.Compare(sp.DataFactoryName, dataFactoryName, true) &&
                                    Strings.Compare(sp.Name, pipelineName, true) &&
                                    Strings.Compare(sp.ResourceGroupName, resourceGroupName, true));
            // Specific settings by default
            ExecutionAndDurationSettingsWithTolerance thresholdSettings = specificDataFactoryConfiguration;

            // Check if pipeline has specific threshold configuration that should override global
            if (specificDataFactoryConfiguration == null || specificDataFactoryConfiguration != null && specificDataFactoryConfiguration.UseGlobalThresholds)
            {
                // Use global settings from configuration
                thresholdSettings = dataFactoryConfiguration;
            }

            // ✅ Calculate lookback window
            if (specificDataFactoryConfiguration != null)
            {
                // If ClearDateTimeUTC is set either set by the user or cleared due to resolution - use that as the start time for lookback instead
                if (specificDataFactoryConfiguration.ClearDateTimeUTC.HasValue)
                {
                    // The lookback enum's numeric value is read as minutes. For example, a value
                    // of 15 puts lookbackStart 15 minutes before now.
                    var lookbackStart = DateTime.UtcNow.AddMinutes(-(int)thresholdSettings.LookbackTimeSpan);


                    if (specificDataFactoryConfiguration.ClearDateTimeUTC.Value > lookbackStart)
                    {
                        // If the clear time falls inside the normal window, the window shrinks to
                        // start at the clear time. Runs from before a clear are then never
                        // counted. For example, a clear 5 minutes ago with a 15-minute lookback
                        // gives about 5 minutes.
                        thresholdSettings.LookbackTimeInMinutes = (DateTime.UtcNow - specificDataFactoryConfiguration.ClearDateTimeUTC.Value).TotalMinutes;
                    }
                    else
                    {
                        // Otherwise, use the original lookback time span (e.g. 15 minutes)
                        thresholdSettings.LookbackTimeInMinutes = (DateTime.UtcNow - lookbackStart).TotalMinutes;
                    }
                }
                else
                {
                    // Otherwise, use the original lookback time span (e.g. 15 minutes)
                    thresholdSettings.LookbackTimeInMinutes = (DateTime.UtcNow - DateTime.UtcNow.AddMinutes(-(int)thresholdSettings.LookbackTimeSpan)).TotalMinutes;
                }
            }
            else
            {
                // No specific configuration - use the original lookback time span
                thresholdSettings.LookbackTimeInMinutes = (DateTime.UtcNow - DateTime.UtcNow.AddMinutes(-(int)thresholdSettings.LookbackTimeSpan)).TotalMinutes;
            }



            // The specific entry is returned even when global thresholds were chosen, so callers
            // can still read its ClearDateTimeUTC. It is null when no entry matched.
            return (thresholdSettings, specificDataFactoryConfiguration);
        }

        /// <summary>
        /// Creates resources for Data Factory pipelines with comprehensive monitoring thresholds.
        /// This method evaluates each pipeline within the Data Factory and creates resource monitoring
        /// objects that track pipeline health, execution counts, and runtime performance.
        /// </summary>
        /// <param name="subscription">Azure subscription settings containing Data Factory configuration and thresholds.</param>
        /// <param name="pipelines">List of pipelines to process within the Data Factory.</param>
        /// <param name="df">The Data Factory instance containing the pipelines.</param>
        /// <param name="applicationId">Application identifier for resource tracking.</param>
        /// <returns>List of Resource objects representing pipeline and pipeline run monitoring data.</returns>
        internal static List<Resource> CreateDataFactoryPipelineResources(SubscriptionSettings subscription, List<DataFactoryPipeline> pipelines, Factory df, int applicationId)
        {
            var azureResources = new List<Resource>();
            var azureResourcesForPipelineRunsMonitoring = new List<Resource>();
            DataFactoryManager dfMgr = CreateDataFactoryMgr(subscription);

            // Process each pipeline configured in this Data Factory
            foreach (var pipeline in GetDfPipelines(pipelines, df).OrEmptyIfNull())
            {
                // A failure for one pipeline is logged and that pipeline gets no resources. The
                // remaining pipelines are still processed.
                try
                {
                    string description = string.Empty;

                    if (pipeline.Properties is not null)
                    {
                        description = pipeline.Properties.Description;
                    }

                    // ✅ Get threshold configuration for this pipeline (specific or global)
                    (ExecutionAndDurationSettingsWithTolerance thresholdSettings, SpecificDataFactoryConfiguration dataFactoryConfiguration) =
                        GetGlobalOrSpecificThresholdSetting(subscription.DataFactories, df.ResourceGroupName, df.Name, pipeline.Name);

                    // Calculate lookback window for pipeline run analysis
                    var adjustedLookbackTime = DateTime.UtcNow;
                    // The lookback is subtracted as a double, so fractional minutes left by a
                    // recent clear are kept.
                    adjustedLookbackTime = adjustedLookbackTime.AddMinutes(-thresholdSettings.LookbackTimeInMinutes); // Default: look back X minutes
                    // The "s" format carries no zone designator. Both bounds are taken from UtcNow
                    // so the query stays in UTC.
                    var lastUpdatedAfter = adjustedLookbackTime.ToString("s", CultureInfo.InvariantCulture);
                    var lastUpdatedBefore = DateTime.UtcNow.ToString("s", CultureInfo.InvariantCulture);

                    // Query pipeline runs for this specific pipeline within the lookback period
                    var queryRuns = StructPipelineRunsQuery(pipeline.Name, lastUpdatedAfter, lastUpdatedBefore);
                    // The same runs response feeds both the pipeline evaluation and the failed-run
                    // evaluation, so only one API query is made per pipeline.
                    PipelineRunsResponse runs = GetPipelineRuns(dfMgr, df.Name, df.ResourceGroupName, queryRuns);

                    // Evaluate pipeline health and create pipeline monitoring resource
                    EvaluatePipeline(subscription, df.Name, df.ResourceGroupName, pipeline, runs, thresholdSettings.LookbackTimeSpan, dataFactoryConfiguration?.ClearDateTimeUTC, out ResourceStatusCode status, out string logText);

                    azureResources.Add(new Resource
                    {
                        ApplicationId = applicationId,
                        Name = pipeline.Name,
                        Description = description,
                        CategoryId = 24, // Pipeline-level monitoring
                        StatusCode = status,
                        LogText = logText
                    });

                    // Create separate resource for pipeline run monitoring (individual run health)
                    if (subscription.DataFactories.PipelineRunsMonitoringIsEnabled)
                    {
                        EvaluateFailedPipelineRuns(runs, out ResourceStatusCode statusPipelineRuns, out string logTextPipelineRuns);

                        azureResourcesForPipelineRunsMonitoring.Add(new Resource
                        {
                            ApplicationId = applicationId,
                            Name = pipeline.Name,
                            Description = string.Empty,
                            CategoryId = 25, // Pipeline-run-level monitoring
                            StatusCode = statusPipelineRuns,
                            LogText = logTextPipelineRuns
                        });
                    }
                }
                catch (Exception ex)
                {
                    _log.Error("Error encountered while trying to CreatDataFactoryPipelineResources. DataFactory: " + df.Name + ", Pipeline: " + pipeline.Name, ex);
                }
            }

            // Combine both pipeline-level and pipeline-run-level resources
            azureResources.AddRange(azureResourcesForPipelineRunsMonitoring);
            return azureResources;
        }


        /// <summary>
        /// Gets the pipelines configured within this specific Data Factory by matching pipeline resource IDs
        /// with the Data Factory's subscription, resource group, and name. This ensures we only process
        /// pipelines that actually belong to the current Data Factory context.
        /// </summary>
        /// <param name="pipelines">All pipelines available in the subscription/resource group context.</param>
        /// <param name="df">The specific Data Factory to filter pipelines for.</param>
        /// <returns>List of pipelines that belong to the specified Data Factory.</returns>
        internal static List<DataFactoryPipeline> GetDfPipelines(List<DataFactoryPipeline> pipelines, Factory df)
        {
            // Match pipelines to Data Factory by examining full Azure resource ID
            // Pipeline ID format: /subscriptions/{sub}/resourceGroups/{rg}/providers/Microsoft.DataFactory/factories/{df}/pipelines/{pipeline}
            return pipelines.Where(p => IfDataFactoryMatches(p.Id, df)).ToList();
        }

        /// <summary>
        /// Determines if a pipeline resource ID belongs to the specified Data Factory by parsing
        /// the Azure resource ID structure and comparing the Data Factory name component.
        /// </summary>
        /// <param name="id">The full Azure resource ID of the pipeline.</param>
        /// <param name="df">The Data Factory to match against.</param>
        /// <returns>True if the pipeline belongs to the specified Data Factory; otherwise, false.</returns>
        private static bool IfDataFactoryMatches(string id, Factory df)
        {
            // Verify ID contains all required components: subscription, resource group, and Data Factory name
            if (!string.IsNullOrEmpty(id) && id.Contains(df.SubscriptionId) && id.Contains(df.ResourceGroupName) && id.Contains(df.Name))
            {
                // Parse Azure resource ID structure:
                // Example: /subscriptions/abc/resourceGroups/rg1/providers/Microsoft.DataFactory/factories/df1/pipelines/pipeline1
                // Split by '/' gives: ["", "subscriptions", "abc", "resourceGroups", "rg1", "providers", "Microsoft.DataFactory", "factories", "df1", "pipelines", "pipeline1"]
                // Index:               0                1              2              3             4              5              6                  7            8           9          10
                var parts = id.Split('/');
                // If the ID has fewer than nine segments, the index fails and the exception is
                // logged. The name stays empty for the comparison.
                var dataFactory = string.Empty;

                try
                {
                    // Extract Data Factory name from index 8 - this should match the Data Factory name
                    dataFactory = parts[8];
                }
                catch (Exception ex)
                {
                    _log.Error("Error encountered while trying to get the DataFactory name from the resource Ids parts.", ex);
                }

                // Case-insensitive comparison to find exact Data Factory match
                return Strings.Compare(df.Name, dataFactory, true);
            }

            return false;
        }

        /// <summary>
        /// Creates a new DataFactoryManager instance for Azure Data Factory API operations.
        /// The manager handles authentication, API calls, and response parsing for Data Factory operations.
        /// </summary>
        /// <param name="subscription">Azure subscription settings containing API connection and subscription ID.</param>
        /// <returns>Configured DataFactoryManager instance ready for Data Factory operations.</returns>
        internal static DataFactoryManager CreateDataFactoryMgr(SubscriptionSettings subscription)
        {
            return new DataFactoryManager(subscription.AzureAPIConnection, subscription.SubscriptionId);
        }

        /// <summary>
        /// Constructs a pipeline runs query for Azure Data Factory API with filtering, sorting, and time range.
        /// This query structure is specifically formatted for the QueryPipelineRunsByDataFactory endpoint.
        /// </summary>
        /// <param name="pipelineName">The name of the pipeline to query runs for (required).</param>
        /// <param name="lastUpdatedAfter">Start timestamp filter in ISO 8601 format (optional - defaults to 4 weeks ago).</param>
        /// <param name="lastUpdatedBefore">End timestamp filter in ISO 8601 format (optional - defaults to current time).</param>
        /// <param name="runStatus">Filter by run status: -1 for all statuses, 0 for Succeeded, 1 for Failed.</param>
        /// <param name="groupId">Filter by run group ID for grouped pipeline executions (optional - null for all).</param>
        /// <returns>PipelineRunsQuery object ready for Azure Data Factory API call.</returns>
        internal static PipelineRunsQuery StructPipelineRunsQuery(string pipelineName, string lastUpdatedAfter = null, string lastUpdatedBefore = null, int runStatus = -1, string groupId = null)
        {
            try
            {
                // Default time range: from 4 weeks ago to now (in UTC) - only applies if not already passed
                if (string.IsNullOrEmpty(lastUpdatedAfter))
                {
                    // 4 × 7 × 24 × 60 = 40,320 minutes, which is four weeks.
                    lastUpdatedAfter = DateTime.UtcNow.AddMinutes(-4 * 7 * 24 * 60)
                        .ToString("s", CultureInfo.InvariantCulture);
                }
                if (string.IsNullOrEmpty(lastUpdatedBefore))
                {
                    lastUpdatedBefore = DateTime.UtcNow.ToString("s", CultureInfo.InvariantCulture);
                }

                // Pipeline names must be provided as Values array in pipeline name filter
                var pipelineNameValues = new List<string> { pipelineName ?? string.Empty };

                // Build filters array - always includes pipeline name filter
                var filters = new List<RunQueryFilter>
                {
                    new RunQueryFilter
                    {
                        // Operand field must be "PipelineName" to filter by pipeline name
                        Operand = RunQueryOrderByField.PIPELINENAME,

                        // Operator must be "Equals" for exact pipeline name match
                        Operator = RunQueryFilterOperatorType.EQUALS,

                        // Values field (required by Azure API) contains array of pipeline names
                        Values = pipelineNameValues
                    }
                };

                // Add status filter only if runStatus is not -1 (all statuses)
                // Valid status values: "Succeeded" (0) or "Failed" (1)
                if (runStatus > -1)
                {
                    // Every runStatus above -1 other than 0 is treated as Failed.
                    string statusString = runStatus == 0 ? "Succeeded" : "Failed";
                    filters.Add(new RunQueryFilter
                    {
                        // Operand field must be "Status" to filter by run status
                        Operand = RunQueryOrderByField.STATUS,

                        // Operator must be "Equals" for exact status match
                        Operator = RunQueryFilterOperatorType.EQUALS,

                        // Values contains single status value
                        Values = [statusString ?? string.Empty]
                    });
                }

                // Add run group ID filter only if provided
                // GroupId is used for grouped pipeline executions to identify runs that belong together
                if (!string.IsNullOrWhiteSpace(groupId))
                {
                    filters.Add(new RunQueryFilter
                    {
                        // Operand field must be "RunGroupId" to filter by run group ID
                        Operand = RunQueryFilterOperandType.RUNGROUPID,

                        // Operator must be "Equals" for exact group ID match
                        Operator = RunQueryFilterOperatorType.EQUALS,

                        // Values contains the run group ID to match
                        Values = [groupId ?? string.Empty]
                    });
                }

                // Build order by array - sorts results by run start time in descending order (newest first)
                var orderBy = new List<RunQueryOrderBy>
                {
                    new RunQueryOrderBy
                    {
                        // Order must be "DESC" for descending order (newest first)
                        Order = RunQueryOrder.DESC,

                        // OrderBy field must be "RunStart" to sort by pipeline run start time
                        OrderBy = RunQueryOrderByField.RUNSTART,
                    }
                };

                // RETURN PROPERLY STRUCTURED QUERY FOR AZURE DATA FACTORY API
                return new PipelineRunsQuery
                {
                    LastUpdatedAfter = lastUpdatedAfter,
                    LastUpdatedBefore = lastUpdatedBefore,
                    Filters = filters, // Note: property name is "Filters", not "filters"
                    OrderBy = orderBy  // Note: property name is "OrderBy", not "orderBy"
                };
            }
            catch (Exception ex)
            {
                _log.Error("Error encountered while trying to build/struct the Pipeline Runs Query", ex);
                // Rethrowing with a bare throw keeps the original stack trace.
                throw;
            }
        }

       

        /// <summary>
        /// Triggers a rerun of an Azure Data Factory pipeline with configurable execution options.
        /// This method provides comprehensive control over how the pipeline is restarted,
        /// supporting scenarios from complete restarts to granular recovery operations.
        /// </summary>
        /// <param name="subscription">Azure subscription settings containing API connection and subscription ID.</param>
        /// <param name="resourceGroupName">Name of the Azure resource group containing the Data Factory.</param>
        /// <param name="dataFactoryName">Name of the Data Factory housing the pipeline.</param>
        /// <param name="pipelineName">Name of the pipeline to rerun.</param>
        /// <param name="isRecovery">If true, triggers pipeline recovery mode; if false, initiates a standard launch.</param>
        /// <param name="startFromFailure">If true, resumes execution from the last failed activity; otherwise, starts from beginning.</param>
        /// <param name="referencePipelineRunId">Run ID of a previous pipeline execution to reference for recovery; null for new execution.</param>
        /// <param name="startActivityName">Name of the specific activity to restart the pipeline from; null to begin from the first activity.</param>
        /// <returns>The new pipeline run ID generated by Azure for the rerun operation.</returns>
        /// <exception cref="Exception">Throws if the pipeline rerun operation fails, with detailed logging for troubleshooting.</exception>

        internal static string Rerun(SubscriptionSettings subscription, string resourceGroupName, string dataFactoryName, string pipelineName, bool isRecovery, bool startFromFailure, string referencePipelineRunId, string startActivityName)
        {
            try
            {
                // Rerun a pipeline using Azure Data Factory Pipeline Runs API
                var mgr = new DataFactoryManager(subscription.AzureAPIConnection, subscription.SubscriptionId);
                // The new run's ID is returned to the caller. The parameters are passed through
                // unchanged.
                var result = mgr.CreateRun(resourceGroupName, dataFactoryName, pipelineName, isRecovery, startFromFailure, referencePipelineRunId, startActivityName);
                return result.RunId;
            }
            catch (Exception ex)
            {
                var message = $"Error encountered while trying to Rerun pipeline: '{pipelineName}' in Data Factory: '{dataFactoryName}', ResourceGroup: '{resourceGroupName}', Subscription: '{subscription.SubscriptionId}', RunID: '{referencePipelineRunId}', StartActivityName: '{startActivityName}', StartFromFailure: '{startFromFailure}', IsRecovery: '{isRecovery}'";
                _log.Error(message, ex);
                // The exception is wrapped so the rethrown message carries the full rerun context.
                // The original is kept as InnerException.
                throw new Exception(message, ex);
            }
        }

         
        /// <summary>
        /// Retrieves pipeline runs formatted specifically for Azure Data Factory UI view components.
        /// This method queries pipeline runs from Azure Data Factory API and wraps them in ViewModel objects
        /// that include additional UI-specific properties like duration evaluation icons and grouping logic.
        /// The ViewModels contain both the raw Azure pipeline run data and computed properties for better presentation.
        /// </summary>
        /// <param name="settings">Extended service settings containing monitoring configuration, thresholds, and UI preferences.</param>
        /// <param name="resourceName">Name of the pipeline to get runs for (filters runs to specific pipeline).</param>
        /// <param name="resourceGroupName">Azure resource group name containing the Data Factory.</param>
        /// <param name="dataFactoryName">Data Factory name containing the target pipeline.</param>
        /// <param name="subscription">Azure subscription containing the Data Factory (includes API connection details).</param>
        /// <param name="lookBackInTimeInMinute">Time window in minutes to retrieve runs from current time (e.g. 30 = last 30 minutes).</param>
        /// <param name="runStatus">Filter by run status: -1 for all statuses, 0 for Succeeded, 1 for Failed.</param>
        /// <param name="logText">Text filter to search within pipeline run messages (empty string for no filter).</param>
        /// <param name="groupId">Filter by run group ID to group related pipeline runs together (null for all/ungrouped runs).</param>
        /// <returns>List of RunViewModel objects containing formatted pipeline run data with UI-specific properties for web display.</returns>

        internal static List<RunViewModel> GetPipelineRunsForView(ExtendedServiceSettings settings, string resourceName, string resourceGroupName, string dataFactoryName, SubscriptionSettings subscription, double lookBackInTimeInMinute, int runStatus, string logText, string groupId)
        {
            var listOfRuns = new List<RunViewModel>();

            try
            {
                // Calculate time range for querying pipeline runs
                // Use UTC time to ensure consistency across different timezones
                var adjustedLookbackTime = DateTime.UtcNow;
                adjustedLookbackTime = adjustedLookbackTime.AddMinutes(-lookBackInTimeInMinute); // Subtract lookback period from current time
                var lastUpdatedAfter = adjustedLookbackTime.ToString("s", CultureInfo.InvariantCulture); // Start time (ISO 8601 format)
                var lastUpdatedBefore = DateTime.UtcNow.ToString("s", CultureInfo.InvariantCulture); // End time (current time)

                // Build the pipeline runs query with all filtering options
                var query = StructPipelineRunsQuery(resourceName, lastUpdatedAfter, lastUpdatedBefore, runStatus, groupId);
                // A new manager is created for every call to this method.
                var runs = GetPipelineRuns(new DataFactoryManager(subscription.AzureAPIConnection, subscription.SubscriptionId), dataFactoryName, resourceGroupName, query);
                
                // Apply text filtering if specified (search within pipeline run messages)
                if (!string.IsNullOrWhiteSpace(logText))
                {
                    // Filter runs to only those containing the specified text in their message
                    runs.PipelineRun = runs.PipelineRun.Where(pr => pr.Message.Contains(logText)).ToList();
                }

                // Transform raw Azure pipeline runs into ViewModels with UI-specific enhancements
                foreach (var run in runs.PipelineRun)
                {
                    var viewModel = new RunViewModel(run, settings, resourceGroupName, subscription.SubscriptionId, dataFactoryName);

                    // Add duration evaluation icon and tooltip to show performance health
                    // Green = fast execution, Yellow = acceptable, Red/Orange = concerning performance
                    (viewModel.RunDurationEvaluationStatusIcon, viewModel.RunDurationEvaluationStatusIconTitle) = GetRunDurationEvaluationStatusIcon(
                        viewModel.DurationInMs,
                        subscription,
                        dataFactoryName,
                        resourceGroupName,
                        resourceName);

                    listOfRuns.Add(viewModel);
                }

                // Identify and highlight grouped runs (runs that belong to the same logical execution group)
                // Groups help identify related pipeline runs that were part of the same process/trigger
                var grouped = listOfRuns.GroupBy(item => item.GroupId).Where(g => g.Count() > 1).SelectMany(g => g).ToList();

                // Mark all runs that belong to groups so the UI can display grouping indicators
                grouped.ForEach(item => item.IsPartOfGroup = true);
            }
            catch (Exception ex)
            {
                _log.Error($"There is a problem fetching Runs for pipeline: '{resourceName}' in Data Factory: '{dataFactoryName}', ResourceGroup: '{resourceGroupName}', Subscription: '{subscription.SubscriptionId}'", ex);
                // The error is logged with the pipeline context and rethrown, so callers never
                // receive a partial list.
                throw;
            }

            return listOfRuns;
        }

        /// <summary>
        /// Evaluates pipeline run duration against configured performance thresholds and returns
        /// the appropriate visual indicator (icon and tooltip) for UI display.
        /// Uses a three-tier evaluation system: InProgress → Success → Failed/Warning based on duration.
        /// </summary>
        /// <param name="durationInMs">Pipeline run duration in milliseconds, null if run is still in progress.</param>
        /// <param name="subscriptionSettings">Subscription settings containing threshold configuration.</param>
        /// <param name="dataFactoryName">Data Factory name for specific threshold lookup.</param>
        /// <param name="resourceGroupName">Resource group name for specific threshold lookup.</param>
        /// <param name="pipelineName">Pipeline name for specific threshold lookup.</param>
        /// <returns>Tuple containing icon URL and descriptive tooltip for the duration status.</returns>

        private static (string, string) GetRunDurationEvaluationStatusIcon(int? durationInMs, SubscriptionSettings subscriptionSettings, string dataFactoryName, string resourceGroupName, string pipelineName)
        {
            // TIER 1: Runs without duration (still in progress) - use the InProgress icon
            if (durationInMs is null)
            {
                // In-progress runs return before any threshold lookup is made.
                return (ActionHelper.GetIconByStatus("InProgress"), "Run In Progress");
            }

            // ✅ Get threshold configuration for this pipeline (specific or global)
            (ExecutionAndDurationSettingsWithTolerance thresholdSettings, SpecificDataFactoryConfiguration _) =
                           GetGlobalOrSpecificThresholdSetting(subscriptionSettings.DataFactories, resourceGroupName, dataFactoryName, pipelineName);

            // TIER 2: Error threshold exceeded - indicates severe performance degradation
            if (thresholdSettings.DurationError > -1)
            {
                if (durationInMs > thresholdSettings.DurationError)
                {
                    return (ActionHelper.GetIconByStatus("Failed"), "The duration of the run has exceeded the allowed Error threshold");
                }
            }

            // TIER 3: Warning threshold exceeded - indicates performance concerns but not critical
            if (thresholdSettings.DurationWarning > -1)
            {
                if (durationInMs > thresholdSettings.DurationWarning)
                {
                    return (ActionHelper.GetIconByStatus("Warning"), "The duration of the run has exceeded the allowed Warning threshold");
                }
            }

            // TIER 4: All thresholds passed - run completed within acceptable performance limits
            return (ActionHelper.GetIconByStatus("success"), "The run executed within the allowed Monitoring thresholds.");
        }


        /// <summary>
        /// Retrieves pipeline runs from Azure Data Factory API using the specified query filters and sorting.
        /// This method encapsulates the error handling and logging for Azure Data Factory pipeline run queries.
        /// </summary>
        /// <param name="dfMgr">Configured DataFactoryManager instance for Azure API communication.</param>
        /// <param name="dataFactoryName">Name of the Data Factory to query pipeline runs from.</param>
        /// <param name="resourceGroupName">Azure resource group name containing the Data Factory.</param>
        /// <param name="query">Pipeline runs query containing filters, sorting, and time range specifications.</param>
        /// <returns>PipelineRunsResponse containing array of pipeline runs matching the query criteria.</returns>
        private static PipelineRunsResponse GetPipelineRuns(DataFactoryManager dfMgr, string dataFactoryName, string resourceGroupName, PipelineRunsQuery query)
        {
            try
            {
                return dfMgr.QueryPipelineRunsByDataFactory(resourceGroupName, dataFactoryName, query);
            }
            catch (Exception ex)
            {
                _log.Error("Error encountered while trying to get PipelineRuns for Datafactory. ResourceGroup: " + resourceGroupName + ", DataFactory: " + dataFactoryName, ex);
                // The error is logged with the factory context and rethrown to the caller.
                throw;
            }
        }

       
        /// <summary>
        /// Evaluates a Data Factory pipeline's health status based on monitoring thresholds configured in the subscription settings.
        /// This method performs three-tier evaluation: global settings, specific pipeline settings, and runtime validation.
        /// </summary>
        /// <param name="subscription">Azure subscription settings containing global and specific threshold configurations.</param>
        /// <param name="dfName">Name of the Data Factory containing the pipeline being evaluated.</param>
        /// <param name="resourceGroupName">Azure resource group containing the Data Factory.</param>
        /// <param name="pipeline">The pipeline object to evaluate, including its activities and configuration.</param>
        /// <param name="runs">List of pipeline runs within the lookback time period for analysis.</param>
        /// <param name="status">Output parameter indicating the calculated health status (OK, Warning, Error).</param>
        /// <param name="logText">Output parameter containing detailed message about the evaluation result.</param>

        private static void EvaluatePipeline(SubscriptionSettings subscription, string dfName, string resourceGroupName, DataFactoryPipeline pipeline, PipelineRunsResponse runs,
            LookbackTimeSpanEnum lookbackTimeSpan, DateTime? clearDateTimeUTC, out ResourceStatusCode status, out string logText)
        {
            status = ResourceStatusCode.OK;
            logText = string.Empty;

            // ✅ Get threshold configuration for this pipeline (specific or global)
            (ExecutionAndDurationSettingsWithTolerance thresholdSettings, SpecificDataFactoryConfiguration dataFactoryConfiguration) =
               GetGlobalOrSpecificThresholdSetting(subscription.DataFactories, resourceGroupName, dfName, pipeline.Name);

            // VALIDATION: Ensure pipeline has activities - pipelines without activities are non-operational
            if (pipeline.Properties?.Activities is null || pipeline.Properties.Activities.Length == 0)
            {
                status = ResourceStatusCode.Error;
                logText = "Incomplete/not operational; The " + pipeline.Name + " pipeline should have at least one Activity";
            }

            // ✅ INTELLIGENCE LAYER 2: Apply threshold rules to status
            // Evaluate run-based metrics: execution counts, failure thresholds, tolerance settings

            if (subscription.DataFactories.PipelineRunsMonitoringIsEnabled && status < ResourceStatusCode.Error)
            {
                // THRESHOLD EVALUATION - Check if runs meet execution count criteria
                // Too many runs within timespan might indicate loop/retry issues
                if (thresholdSettings.MaxExecutionCountError > -1 && runs.PipelineRun.Count() > thresholdSettings.MaxExecutionCountError)
                {
                    // Too many runs detected - possible performance/configuration issue
                    status = ResourceStatusCode.Error;
                    logText = "There are too many runs within the monitoring lookback period";
                }
                else if (thresholdSettings.MaxExecutionCountWarning > -1 && runs.PipelineRun.Count() > thresholdSettings.MaxExecutionCountWarning)
                {
                    // Higher than expected runs - monitoring attention needed
                    status = ResourceStatusCode.Warning;
                    logText = "There are too many runs within the monitoring lookback period";
                }
                else if (thresholdSettings.MinExecutionCountError > -1 && runs.PipelineRun.Count() < thresholdSettings.MinExecutionCountError)
                {
                    // Too few runs - pipeline might be stalled or not triggering correctly
                    if (!clearDateTimeUTC.HasValue ||
                        (DateTime.UtcNow.AddMinutes(-(int)lookbackTimeSpan) > clearDateTimeUTC.GetValueOrDefault()))
                    {
                        status = ResourceStatusCode.Error;
                        logText = "There are too few runs within the monitoring lookback period";
                    }
                }
                else if (thresholdSettings.MinExecutionCountWarning > -1 && runs.PipelineRun.Count() < thresholdSettings.MinExecutionCountWarning)
                {
                    // Lower than expected runs - warn about possible monitoring gaps
                    if (!clearDateTimeUTC.HasValue ||
                        (DateTime.UtcNow.AddMinutes(-(int)lookbackTimeSpan) > clearDateTimeUTC.GetValueOrDefault()))
                    {
                        status = ResourceStatusCode.Warning;
                        logText = "There are too few runs within the monitoring lookback period";
                    }
                }


                // ✅ INTELLIGENCE LAYER 3: Advanced tolerance evaluation
                // If status is still OK and tolerance is enabled, check for transient issues and returned InterimStatusCode if the threshold has not been exceeded
                else if (thresholdSettings.EnableRunDurationTolerance && thresholdSettings.AllowedThresholdExceedCount > 0)
                {
                    // Runs still in progress have no duration, and a null int? never compares
                    // greater, so they are not counted here.
                    var errorThresholdExceedCount = runs.PipelineRun.Count(r => r.DurationInMs > thresholdSettings.DurationError);

                    // TOLERANCE LOGIC: If no errors found, check warning thresholds
                    if (errorThresholdExceedCount == 0)
                    {
                        errorThresholdExceedCount = runs.PipelineRun.Count(r => r.DurationInMs > thresholdSettings.DurationWarning);
                    }

                    // TOLERANCE ACCEPTANCE: If exceed count is within allowed tolerance, mark as InterimStatusCode for watch
                    if (errorThresholdExceedCount > 0 && errorThresholdExceedCount <= thresholdSettings.AllowedThresholdExceedCount)
                    {
                        // Zero exceedances does not return here. It falls through to the normal
                        // duration checks, which then find nothing.
                        status = thresholdSettings.InterimStatusCode;
                        return; // Exit early - run is acceptable within configured tolerance
                    }
                }
                

                // ERROR THRESHOLD EVALUATION - Critical performance violations
                // Set DurationError to -1 to indicate to not use, e.g. in long running integration scenarios
                if (thresholdSettings.DurationError > -1)
                {
                    // Check if any pipeline run exceeded the critical error threshold
                    if (runs.PipelineRun.Any(r => r.DurationInMs > thresholdSettings.DurationError))
                    {
                        status = ResourceStatusCode.Error;
                        logText = "One or more runs took longer than expected to complete within the monitoring lookback period\r\n";
                    }

                    // Additional check: Evaluate any runs that are still in progress (haven't completed)
                    EvaluateOfAnyInProgress(runs, ref status, ref logText, thresholdSettings.DurationError);
                }


                // WARNING THRESHOLD EVALUATION - Performance concern violations (only if not already in error)
                if (thresholdSettings.DurationWarning > -1 && status < ResourceStatusCode.Error)
                {
                    // Check if any pipeline run exceeded the warning threshold
                    if (runs.PipelineRun.Any(r => r.DurationInMs > thresholdSettings.DurationWarning))
                    {
                        status = ResourceStatusCode.Warning;
                        logText = "One or more runs took longer than expected to complete within the monitoring lookback period";
                    }

                    // Additional check: Evaluate any runs that are still in progress against warning threshold
                    EvaluateOfAnyInProgress(runs, ref status, ref logText, thresholdSettings.DurationWarning, false);
                }
            }


        }

        /// <summary>
        /// Evaluates pipeline runs that are still in progress (no end time) against performance thresholds.
        /// This prevents long-running pipelines from remaining undetected by the duration-based threshold checks.
        /// </summary>
        /// <param name="runs">The pipeline runs response containing all runs within the lookback period.</param>
        /// <param name="status">Reference parameter that may be updated if in-progress runs exceed thresholds.</param>
        /// <param name="logText">Reference parameter that will be updated with detailed monitoring information.</param>
        /// <param name="thresholdSettings">The threshold in milliseconds to compare elapsed runtime against.</param>
        /// <param name="errorEvaluation">Whether to evaluate threshold for Error or Warning level.</param>
        private static void EvaluateOfAnyInProgress(PipelineRunsResponse runs, ref ResourceStatusCode status, ref string logText, int thresholdSettings, bool errorEvaluation = true)
        {
            // Only the earliest-started in-progress run is checked. If it is still under the
            // threshold, every later-started in-progress run is as well.
            var lastUpdatedAfter = runs.PipelineRun
                                                    .Where(r => !r.DurationInMs.HasValue && !r.RunEnd.HasValue) // No duration and no end time means the pipeline is in progress
                                                    .OrderBy(r => r.RunStart) // Asc - get the first started
                                                    .FirstOrDefault();

            // Check if we found any runs that are still in progress
            if (lastUpdatedAfter is not null)
            {
                // Calculate how long this pipeline has been running using RunStart from the run
                var runStart = lastUpdatedAfter.RunStart.ToUniversalTime();
                // For example, a run started 90 minutes ago gives 5,400,000 ms, which is then
                // compared against a threshold given in milliseconds.
                var runningTimeMs = (DateTime.UtcNow - runStart).TotalMilliseconds;

                // Check if this specific in-progress run has exceeded the threshold

                if (runningTimeMs > thresholdSettings)
                {
                    // The caller invokes the warning pass only while status is below Error, so
                    // this never replaces an Error with a Warning.
                    status = errorEvaluation ? ResourceStatusCode.Error : ResourceStatusCode.Warning;
                    logText = errorEvaluation ? "Error: The allowed runtime threshold has been surpassed for one or more pipeline runs" : "Warning: The allowed runtime threshold has been surpassed for one or more pipeline runs";
                }
            }
        }

        /// <summary>
        /// Evaluates pipeline runs for failure status and returns an error status if any Failed runs are found within the monitoring period.
        /// </summary>
        /// <param name="runs">List of pipeline runs within the lookback time period and filtered by pipeline name for analysis.</param>
        /// <param name="status">Output parameter indicating the calculated health status (OK or Error).</param>
        /// <param name="logText">Output parameter containing detailed message about any failed runs found.</param>

        private static void EvaluateFailedPipelineRuns(PipelineRunsResponse runs, out ResourceStatusCode status, out string logText)
        {
            status = ResourceStatusCode.OK;
            logText = string.Empty;

            // ✅ SIMPLIFIED: Direct evaluation without complex tolerance logic for pipeline runs monitoring

            // Check for any failed runs within the monitoring period
            if (runs.PipelineRun.Where(run => Strings.Compare(run.Status, "Failed", true)).ToList().Count > 0)
            {
                status = ResourceStatusCode.Error;
                logText = "There is one or more failed pipeline runs within the monitoring lookback period";
            }
        }
    }
}
