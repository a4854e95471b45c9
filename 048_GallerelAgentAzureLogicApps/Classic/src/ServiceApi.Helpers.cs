using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Gallerel.Libraries.Azure.Connections;
using Gallerel.Libraries.Azure.Connections.Interfaces;
using Gallerel.Libraries.Common.Generic;

using Gallerel.Agent.AzureLogicApps.Models.Database;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.Models.Settings.Enum;

namespace Gallerel.Agent.AzureLogicApps
{
    /// <summary>
    /// The lookups and conversions the action routes share.
    /// </summary>
    public partial class ServiceApi
    {
        /// <summary>
        /// A connection to the Azure management API with the subscription's service principal.
        /// </summary>
        private static IAzureApiConnection GetAzureApiConnection(SubscriptionSettings subscriptionSettings)
        {
            return new AzureApiConnection(subscriptionSettings.TenantId, subscriptionSettings.ClientId, subscriptionSettings.ClientSecret) { ManagementEndpoint = subscriptionSettings.ManagementEndpoint, AuthorityHost = subscriptionSettings.AuthorityHost };
        }

        /// <summary>
        /// A search bound given as UTC text; text that does not parse gives the default bound
        /// (three months back for the start, now for the end).
        /// </summary>
        private static DateTime TryParseUTCDateTimeToSearch(string value, bool isFrom)
        {
            if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var dateTime))
            {
                return dateTime;
            }

            _log.Warn($"Could not read the date and time '{value}' to search runs {(isFrom ? "from" : "to")}; the default is used");
            return isFrom ? DateTime.UtcNow.AddMonths(-3) : DateTime.UtcNow;
        }

        /// <summary>
        /// Comma-separated status code ids. A single bad entry discards the whole list.
        /// </summary>
        private static List<int> TryParseStatusCodeIds(string statusCodeIds)
        {
            if (string.IsNullOrEmpty(statusCodeIds))
            {
                return new List<int>();
            }

            try
            {
                return statusCodeIds.Split(',').Select(int.Parse).ToList();
            }
            catch (Exception ex)
            {
                _log.Error("Failed to parse the status code ids. As a fallback, default value is Empty list of Ids", ex);
            }

            return new List<int>();
        }

        /// <summary>
        /// The thresholds set for the workflow (by short name, resource group and web site), or the
        /// subscription's global ones when it has none of its own.
        /// </summary>
        private static SpecificWorkflowSetting GetWorkflowThresholdSetting(WorkflowConfiguration workflows, string shortName, string resourceGroupName, string webSiteName)
        {
            return workflows.SpecificWorkflowSettings.FirstOrDefault(wf => Strings.Compare(wf.ShortName, shortName, true)
                                                                          && Strings.Compare(wf.ResourceGroupName, resourceGroupName, true)
                                                                          && Strings.Compare(wf.WebSite ?? string.Empty, webSiteName ?? string.Empty, true))
                   ?? new SpecificWorkflowSetting
                   {
                       ShortName = shortName,
                       ResourceGroupName = resourceGroupName,
                       WebSite = webSiteName,
                       UseGlobalThresholds = true,
                       Description = workflows.Description,
                       LookbackTimeSpan = workflows.LookbackTimeSpan,
                       DurationWarning = workflows.DurationWarning,
                       DurationError = workflows.DurationError,
                       MinExecutionCountWarning = workflows.MinExecutionCountWarning,
                       MinExecutionCountError = workflows.MinExecutionCountError,
                       MaxExecutionCountWarning = workflows.MaxExecutionCountWarning,
                       MaxExecutionCountError = workflows.MaxExecutionCountError,
                       MaxInvocationCountWarning = workflows.MaxInvocationCountWarning,
                       MaxInvocationCountError = workflows.MaxInvocationCountError
                   };
        }

        /// <summary>
        /// One option per look-back span; the option of the given span is "selected".
        /// </summary>
        private static List<object> GetLookBackIntervals(LookbackTimeSpanEnum lookbackTimeSpan)
        {
            return Models.Settings.Workflow.LookBack.LookbackTimeSpans
                .Select(pair => (object)new
                {
                    text = pair.Value,
                    value = pair.Key,
                    link = "",
                    selected = (int)lookbackTimeSpan == pair.Key ? "selected" : ""
                })
                .ToList();
        }

        /// <summary>
        /// One row of a workflow's run list (history or failed runs); index is the row's place on
        /// the page.
        /// </summary>
        private object CreateRunRow(DbWorkflowRun run, int index, string webSiteName)
        {
            return new
            {
                Index = index,
                Id = run.AzureName,
                run.Status,
                StatusCode = (int)run.StatusCode,
                StartTime = run.StartTime.ToLocalTime().ToFormattedDateTime(_settings.CultureInfo),
                EndTime = run.EndTime.HasValue ? run.EndTime.Value.ToLocalTime().ToFormattedDateTime(_settings.CultureInfo) : string.Empty,
                Duration = run.Duration.HasValue ? TryToReadableString($"{(int)run.Duration.Value}") : "N/A",
                run.ClientTrackingId,
                run.TriggerName,
                run.ErrorCode,
                run.ErrorMessage,
                run.IsResubmitted,
                WebSiteName = webSiteName
            };
        }
    }
}
