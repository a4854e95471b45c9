using Microsoft.BizTalk.ExplorerOM;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.MonitoringAgent.BizTalk.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.MonitoringAgent.BizTalk.Helpers
{
    /// <summary>
    /// Helper methods for BizTalk Pipeline operations
    /// </summary>
    internal static class PipelineHelper
    {
        /// <summary>
        /// Converts a list of BizTalkPipelineTracking objects to a list of Resource objects
        /// </summary>
        public static List<Resource> ConvertToResource(List<BizTalkPipelineTracking> pipelines, ExtendedServiceSettings _settings)
        {
            var result = new List<Resource>();

            // Sorted by name then newest version first, so the newest version keeps the plain name
            // and older ones get the counters.
            foreach (var pipeline in pipelines.OrderBy(p => p.Name).ThenByDescending(p => p.Version))
            {
                var resource = CreatePipelineResource(pipeline, _settings);
                // Must run before Add so the resource is compared only with those already
                // accepted.
                EnsureUniqueResourceName(resource, result);
                result.Add(resource);
            }

            return result;
        }

        /// <summary>
        /// Creates a Resource from a BizTalkPipelineTracking object
        /// </summary>
        private static Resource CreatePipelineResource(BizTalkPipelineTracking pipeline, ExtendedServiceSettings settings)
        {
            // The first matching warning wins; missing tracking is reported ahead of body
            // tracking.
            var (statusText, resourceStatusCode) = DeterminePipelineStatus(pipeline, settings);

            // Any category other than Receive is labelled Send.
            var category = pipeline.Category == PipelineCategories.Receive ? "Receive" : "Send";

            return new Resource
            {
                Name = pipeline.Name,
                Description = $"Version: {pipeline.Version}\r\nCategory: {category}",
                ApplicationId = pipeline.ApplicationId,
                CategoryId = BizTalkCategories.Pipeline,
                LogText = statusText,
                StatusCode = resourceStatusCode
            };
        }

        /// <summary>
        /// Determines the status text and resource status code for a pipeline based on tracking settings
        /// </summary>
        private static (string statusText, ResourceStatusCode statusCode) DeterminePipelineStatus(BizTalkPipelineTracking pipeline, ExtendedServiceSettings settings)
        {
            if (settings.PipelineWarnForMissingTracking)
            {
                // Warns if either port start/end or message send/receive events are off; both are
                // needed.
                if (!pipeline.TrackEvents_PortStartAndEndEvents || !pipeline.TrackEvents_MessageSendAndReceiveEvents)
                {
                    return ("Tracking is not enabled", ResourceStatusCode.Warning);
                }
            }

            if (settings.PipelineWarnForFullTracking)
            {
                if (pipeline.TrackEvents_MessageBeforePipelineProcessing || pipeline.TrackEvents_MessageAfterPipelineProcessing)
                {
                    return ("Track Message Bodies is enabled. This setting overrules port setting and may cause extensive logging", ResourceStatusCode.Warning);
                }
            }

            return (string.Empty, ResourceStatusCode.OK);
        }

        /// <summary>
        /// Ensures the resource name is unique by appending a count if needed
        /// </summary>
        private static void EnsureUniqueResourceName(Resource resource, List<Libraries.Contracts.DataContracts.Resource> existingResources)
        {
            // Null result means the name is free; otherwise nameCount holds the suffix used.
            var uniqueNameAndCount = GetUniqueNameAndCount(existingResources.Select(r => r.Name), resource.Name, out var nameCount);

            if (uniqueNameAndCount != null)
            {
                // For some reason, many pipelines are in use with the same name ... we need to make it unique in namespace
                resource.Description = $"Original name is: '{resource.Name}'. The [{nameCount}] at the end is to handle the fact that Resources in Gallerel are unique by case ignored names\r\n{resource.Description}";

                // Correct name to be unique
                resource.Name = uniqueNameAndCount;
            }
        }

        /// <summary>
        /// Gets a unique name and count for a resource by checking against existing resources
        /// </summary>
        /// <param name="result">Names of the existing resources</param>
        /// <param name="resourceName">Name of resource to check</param>
        /// <param name="nameCount">Output: The count used for uniqueness</param>
        /// <returns>A unique name or null if the original name works</returns>
        private static string GetUniqueNameAndCount(IEnumerable<string> result, string resourceName, out int nameCount)
        {
            int cnt = 0;
            // Comparison ignores case, matching how resource names are unique; with "P" and "p
            // [1]" present, "p" yields "p [2]".
            while (result.Any(r => string.Compare(r, resourceName + AppendCount(cnt), true) == 0))
            {
                // Specified name exist, add cnt to end of name, and try again
                cnt++;
            }

            nameCount = cnt;
            if (cnt > 0)
            {
                return $"{resourceName} [{cnt}]";
            }

            return null;
        }

        /// <summary>
        /// Helper method to append count to the name
        /// </summary>
        private static string AppendCount(int cnt)
        {
            if (cnt > 0)
            {
                return $" [{cnt}]";
            }

            return string.Empty;
        }

        /// <summary>
        /// Enables tracking for a BizTalk Pipeline
        /// </summary>
        /// <param name="resourceName">Name of the BizTalk Pipeline resource</param>
        /// <param name="applicationName">Name of the BizTalk application</param>
        /// <returns>True if tracking was enabled, false otherwise</returns>
        internal static bool EnableTracking(string resourceName, string applicationName, Guid correlationId, ExtendedServiceSettings _settings, bool fullTracking,
            SourceManager sourceManager)
        {
            using (var btsCatalog = new BtsCatalogExplorer { ConnectionString = _settings.ConnectionString })
            {

                var btsPipeline = sourceManager.GetBtsPipelineFromResource(btsCatalog, resourceName, applicationName);
                // Nothing is saved when the pipeline is missing or already tracks before and
                // after, and false is returned.
                if (btsPipeline != null && btsPipeline.Tracking != PipelineTrackingTypes.BeforeAndAfter)
                {
                    btsPipeline.Tracking = PipelineTrackingTypes.BeforeAndAfter;
                    btsCatalog.SaveChanges();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Disable tracking for a BizTalk Pipeline
        /// </summary>
        /// <param name="resourceName">Name of the BizTalk Pipeline resource</param>
        /// <param name="applicationName">Name of the BizTalk application</param>
        /// <returns>True if tracking was changed, false otherwise</returns>
        internal static bool DisableTracking(string resourceName, string applicationName, Guid correlationId, ExtendedServiceSettings _settings, bool fullTracking,
            SourceManager sourceManager)
        {
            using (var btsCatalog = new BtsCatalogExplorer { ConnectionString = _settings.ConnectionString })
            {

                var btsPipeline = sourceManager.GetBtsPipelineFromResource(btsCatalog, resourceName, applicationName);

                if (btsPipeline != null)
                {
                    // Full tracking clears all four body tracking flags; otherwise only the before
                    // flags trigger a change.
                    if (fullTracking)
                    {
                        if (btsPipeline.Tracking.HasFlag(PipelineTrackingTypes.BeforePipelineExecution) ||
                            btsPipeline.Tracking.HasFlag(PipelineTrackingTypes.BeforeSendPortSend) ||
                            btsPipeline.Tracking.HasFlag(PipelineTrackingTypes.AfterPipelineExecution) ||
                            btsPipeline.Tracking.HasFlag(PipelineTrackingTypes.AfterReceivePortReceive))
                        {
                            btsPipeline.Tracking = btsPipeline.Tracking & ~(PipelineTrackingTypes.BeforePipelineExecution |
                                                                            PipelineTrackingTypes.BeforeSendPortSend |
                                                                            PipelineTrackingTypes.AfterPipelineExecution |
                                                                            PipelineTrackingTypes.AfterReceivePortReceive);

                            btsCatalog.SaveChanges();

                            return true;
                        }

                    }
                    else
                    {
                        if (btsPipeline.Tracking.HasFlag(PipelineTrackingTypes.BeforePipelineExecution)
                            || btsPipeline.Tracking.HasFlag(PipelineTrackingTypes.BeforeSendPortSend))
                        {
                            // Clears the before flags and keeps all other bits.
                            btsPipeline.Tracking = btsPipeline.Tracking & ~(PipelineTrackingTypes.BeforePipelineExecution |
                                                                            PipelineTrackingTypes.BeforeSendPortSend);

                            btsCatalog.SaveChanges();

                            return true;
                        }

                    }

                }
            }

            return false;
        }
    }
}
