/*
 * Turns BizTalk pipeline tracking records into monitored resources and switches a pipeline's
 * tracking on or off. ConvertToResource sorts the pipelines and builds one Resource each, with a
 * warning chosen from the tracking flags and the settings. It then renames any clash with a name
 * already in the result, compared without regard to case, by adding a bracketed counter.
 * EnableTracking and DisableTracking each open a catalog on the configured connection string, find
 * the pipeline through SourceManager, change its Tracking flags and save. They return true only
 * when a change was made.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.BizTalk.ExplorerOM;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.MonitoringAgent.BizTalk.Models;

namespace Gallerel.MonitoringAgent.BizTalk.Helpers
{
    internal static class PipelineHelper
    {
        public static List<Resource> ConvertToResource(List<BizTalkPipelineTracking> pipelines, ExtendedServiceSettings _settings)
        {
            var result = new List<Resource>();

            // Sorting by name and then by descending version means the newest version of a
            // duplicated name keeps the plain name, and older ones get " [1]", " [2]" and so on.
            foreach (var pipeline in pipelines.OrderBy(p => p.Name).ThenByDescending(p => p.Version))
            {
                var resource = CreatePipelineResource(pipeline, _settings);

                EnsureUniqueResourceName(resource, result);

                result.Add(resource);
            }

            return result;
        }

        private static Resource CreatePipelineResource(BizTalkPipelineTracking pipeline, ExtendedServiceSettings settings)
        {
            var (logText, statusCode) = DeterminePipelineStatus(pipeline, settings);
            // Category 1 means Receive; every other value, including 0, is shown as Send.
            var category = pipeline.Category == 1 ? "Receive" : "Send";

            return new Resource
            {
                Name = pipeline.Name,
                Description = $"Version: {pipeline.Version}\r\nCategory: {category}",
                ApplicationId = pipeline.ApplicationId,
                CategoryId = BizTalkCategories.Pipeline,
                LogText = logText,
                StatusCode = statusCode
            };
        }

        private static (string LogText, ResourceStatusCode StatusCode) DeterminePipelineStatus(BizTalkPipelineTracking pipeline, ExtendedServiceSettings settings)
        {
            // The missing-tracking check runs first, so when both settings apply, a pipeline
            // lacking tracking reports only "Tracking is not enabled". Either of the two event
            // flags being off is enough to trigger it.
            if (settings.PipelineWarnForMissingTracking)
            {
                if (!pipeline.TrackEvents_PortStartAndEndEvents || !pipeline.TrackEvents_MessageSendAndReceiveEvents)
                {
                    return ("Tracking is not enabled", ResourceStatusCode.Warning);
                }
            }

            if (settings.PipelineWarnForFullTracking)
            {
                // Either body-tracking flag, before or after pipeline processing, triggers this
                // warning.
                if (pipeline.TrackEvents_MessageBeforePipelineProcessing || pipeline.TrackEvents_MessageAfterPipelineProcessing)
                {
                    return ("Track Message Bodies is enabled. This setting overrules port setting and may cause extensive logging", ResourceStatusCode.Warning);
                }
            }

            return (string.Empty, ResourceStatusCode.OK);
        }

        /// <summary>
        /// Changes the resource in place, putting a note with the original name in front of the
        /// existing description before the rename.
        /// </summary>
        private static void EnsureUniqueResourceName(Resource resource, List<Resource> existingResources)
        {
            var uniqueNameResult = GetUniqueNameAndCount(existingResources.Select(r => r.Name), resource.Name, out int nameCount);

            if (!string.IsNullOrEmpty(uniqueNameResult))
            {
                resource.Description = $"Original name is: '{resource.Name}'. The [{nameCount}] at the end is to handle the fact that Resources in Gallerel are unique by case ignored names\r\n{resource.Description}";
                resource.Name = uniqueNameResult;
            }
        }

        /// <summary>
        /// Example: with "Pipe" and "pipe [1]" already present, "PIPE" matches at counts 0 and 1
        /// and stops at 2, giving "PIPE [2]" and nameCount 2. With no clash it returns null and
        /// nameCount 0.
        /// </summary>
        private static string GetUniqueNameAndCount(IEnumerable<string> result, string resourceName, out int nameCount)
        {
            int cnt = 0;

            while (result.Any(r => string.Compare(r, resourceName + AppendCount(cnt), true) == 0))
            {
                cnt++;
            }

            nameCount = cnt;

            return cnt > 0 ? $"{resourceName} [{cnt}]" : null;
        }

        /// <summary>
        /// Count 0 adds nothing, so the first probe checks the bare name.
        /// </summary>
        private static string AppendCount(int cnt)
        {
            return cnt > 0 ? $" [{cnt}]" : string.Empty;
        }

        /// <summary>
        /// Sets Tracking to exactly ServiceStartEnd and MessageSendReceive, which also removes any
        /// body tracking flags. It returns false when the pipeline is not found or already has
        /// exactly that value.
        /// </summary>
        internal static bool EnableTracking(string resourceName, string applicationName, Guid correlationId, ExtendedServiceSettings _settings, bool fullTracking, SourceManager sourceManager)
        {
            // The using declaration disposes the catalog when the method returns, on every path.
            using var catalog = new BtsCatalogExplorer
            {
                ConnectionString = _settings.ConnectionString
            };

            var pipeline = sourceManager.GetBtsPipelineFromResource(catalog, resourceName, applicationName);
            if (pipeline != null && pipeline.Tracking != (PipelineTrackingTypes.ServiceStartEnd | PipelineTrackingTypes.MessageSendReceive))
            {
                pipeline.Tracking = PipelineTrackingTypes.ServiceStartEnd | PipelineTrackingTypes.MessageSendReceive;

                // The change is passed to SaveChangesOrDiscard before true is returned.
                catalog.SaveChangesOrDiscard();

                return true;
            }

            return false;
        }

        internal static bool DisableTracking(string resourceName, string applicationName, Guid correlationId, ExtendedServiceSettings _settings, bool fullTracking, SourceManager sourceManager)
        {
            using var catalog = new BtsCatalogExplorer
            {
                ConnectionString = _settings.ConnectionString
            };

            var pipeline = sourceManager.GetBtsPipelineFromResource(catalog, resourceName, applicationName);
            if (pipeline is not null)
            {
                // Full mode removes the four tracking flags but keeps any other flags that are
                // set. It returns true only if at least one of the four was set.
                if (fullTracking)
                {
                    if (pipeline.Tracking.HasFlag(PipelineTrackingTypes.ServiceStartEnd) ||
                        pipeline.Tracking.HasFlag(PipelineTrackingTypes.MessageSendReceive) ||
                        pipeline.Tracking.HasFlag(PipelineTrackingTypes.InboundMessageBody) ||
                        pipeline.Tracking.HasFlag(PipelineTrackingTypes.OutboundMessageBody))
                    {
                        // Clear all tracking
                        pipeline.Tracking = pipeline.Tracking & ~(PipelineTrackingTypes.ServiceStartEnd | PipelineTrackingTypes.MessageSendReceive | PipelineTrackingTypes.InboundMessageBody | PipelineTrackingTypes.OutboundMessageBody);

                        catalog.SaveChangesOrDiscard();

                        return true;
                    }
                }
                else
                {
                    // Masking with the two event flags keeps whichever of them are set and drops
                    // everything else. For example, ServiceStartEnd with InboundMessageBody
                    // becomes ServiceStartEnd alone.
                    if (pipeline.Tracking.HasFlag(PipelineTrackingTypes.InboundMessageBody) || pipeline.Tracking.HasFlag(PipelineTrackingTypes.OutboundMessageBody))
                    {
                        // Clear Message body tracking
                        pipeline.Tracking = pipeline.Tracking & (PipelineTrackingTypes.ServiceStartEnd | PipelineTrackingTypes.MessageSendReceive);

                        catalog.SaveChangesOrDiscard();

                        return true;
                    }
                }
            }

            return false;
        }
    }
}
