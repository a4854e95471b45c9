/*
 * Collects Anypoint MQ queue depths and oldest-message timestamps and turns them into monitoring
 * resources with status codes. EnumerateQueues builds a connection manager into the static field
 * apm from the configuration, lists the queues, drops those matching an exclude filter, fetches
 * all depths in one call, and peeks at the first message of each non-empty queue to get its
 * creation time. ConvertQueuesToResources then sorts these details by name, evaluates each one
 * against queue-specific or configuration-wide thresholds, and renames any duplicate names. The
 * apm field is static and is replaced on every EnumerateQueues call.
 */
using Gallerel.Libraries.CloudHub.Managers;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.MonitoringAgent.AnypointMQ.Models;
using Gallerel.MonitoringAgent.AnypointMQ.Models.Settings;
using Gallerel.MonitoringAgent.MessageQueue.Base.Helper;
using Gallerel.MonitoringAgent.MessageQueue.Base.Models;
using Gallerel.MonitoringAgent.MessageQueue.Base.Models.Settings;
using Gallerel.MonitoringAgent.MessageQueue.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Api;

namespace Gallerel.MonitoringAgent.MessageQueue.Helpers.AnypointMQ
{
    public class AnypointMQHelper : QueueEvaluationHelper
    {
        /// <summary>
        /// Shared by every caller; CreateManagers overwrites it, and AnypointMqManager receives it
        /// by ref.
        /// </summary>
        public static AnypointMqConnectionManager apm;

        private static void CreateManagers(AnypointMQConfiguration configuration)
        {
            apm = new AnypointMqConnectionManager(
                authId: configuration.Username,
                authSecret: configuration.Password,
                organizationId: configuration.OrganizationId,
                environment: configuration.Environment,
                environmentId: configuration.EnvironmentId,
                regionId: configuration.RegionId,
                useConnectedApps: configuration.UseConnectedAppsAuth,
                isEuPanel: configuration.IsEuPanel);
        }

        /// <summary>
        /// Matches Name with ==, so the match is case-sensitive; returns null when no configuration
        /// has that name.
        /// </summary>
        public static AnypointMQConfiguration GetAnypointMQConfiguration(SettingsModel settingsModel, string applicationName)
        {
            return settingsModel.AnypointMQs.FirstOrDefault(l => l.Name == applicationName);
        }
        
        public static List<AnypointMQQueueDetail> EnumerateQueues(AnypointMQConfiguration configuration)
        {
            var result = new List<AnypointMQQueueDetail>();

            // Must run before the manager is built, because the manager is handed apm by ref.
            CreateManagers(configuration);

            var manager = new AnypointMqManager(ref apm);
            var queues = manager.GetAllQueues(out var response);

            // A null or empty queue list skips the depth call and returns an empty result.
            if (queues != null && queues.Count > 0)
            {
                // Each exclude filter is a regular expression, and a queue matching any one of
                // them is dropped; an empty filter list keeps every queue.
                var queuesFiltered = queues.Where(x => !configuration.ExcludeFilters.Any(e => System.Text.RegularExpressions.Regex.IsMatch(x.Name, e.Filter))).ToList();
                var ids = queuesFiltered.Select(q => q.Name).ToList();
                
                // All depths are fetched in one call for the filtered names, and the response out
                // value is overwritten.
                var queueDepths = manager.GetQueueDepth(ids, out response);

                foreach (var queue in queuesFiltered)
                {
                    long queueDepth = 0;
                    DateTime? minTimestamp = null;

                    // A queue that is missing from the depth result keeps depth 0 and no
                    // timestamp, and so is still reported.
                    var queueWithDepth = queueDepths.FirstOrDefault(q => q.Destination == queue.Name);

                    if (queueWithDepth != null)
                    {
                        queueDepth = (long)queueWithDepth.Messages;

                        if (queueDepth > 0)
                        {
                            // Peek the first message to find the age of the oldest message
                            var messages = manager.GetMessagesWithLock(queue.Name, 1, 0, out response);
                            // A null or empty peek result leaves minTimestamp null even when the
                            // depth is above zero.
                            var firstMessage = messages?.FirstOrDefault();

                            if (firstMessage != null)
                            {
                                // The Created header of this first message is the timestamp that
                                // EvaluateQueue uses for the age threshold.
                                minTimestamp = firstMessage.Headers.Created;
                            }
                        }
                    }

                    result.Add(new AnypointMQQueueDetail
                    {
                        Name = queue.Name,
                        QueueDepth = queueDepth,
                        MinTimestamp = minTimestamp
                    });
                }
            }

            return result;
        }

        public static IEnumerable<Resource> ConvertQueuesToResources(AnypointMQConfiguration anypointMQConfiguration, List<AnypointMQQueueDetail> queues, int applicationId)
        {
            var resources = new List<Resource>();

            // Sorting by name makes the output order stable and decides which of several equal
            // names is handled first.
            foreach (var queue in queues.OrderBy(q => q.Name))
            {
                // StatusCode and LogText both come from EvaluateQueue, which fills logText through
                // its out parameter.
                var resource = new Resource
                {
                    CategoryId = MessageQueueCategories.AnypointMQQueue,
                    ApplicationId = applicationId,
                    Name = queue.Name,
                    StatusCode = EvaluateQueue(queue, anypointMQConfiguration, out var logText),
                    LogText = logText
                };

                // Will create a unique name and add the instance count to the description text
                var uniqueName = GetUniqueNameAndCount(resources.Select(r => r.Name), resource.Name, out int count);
                if (uniqueName != null)
                {
                    // The returned value was not null, names are NOT unique
                    resource.Description = $"Original name is: {resource.Name}. The suffix [{count}] provide uniqueness. Resources must be unique, regardless of the casing.";
                    resource.Name = uniqueName;
                }

                // The resource is added after any renaming, so later queues are compared against
                // the new unique name.
                resources.Add(resource);
            }

            return resources;
        }

        private static ResourceStatusCode EvaluateQueue(AnypointMQQueueDetail queue, AnypointMQConfiguration configuration, out string logText)
        {
            // Specific?
            var specific = configuration.SpecificQueues.FirstOrDefault(q => string.Compare(q.Name, queue.Name, false) == 0);

            // The configuration-wide limits are the default and are replaced only when a
            // queue-specific entry matches by case-sensitive name.
            QuotaTimeLimit settings =  configuration;

            if(specific != null)
            {
                settings = specific;
            }

            // Both the age of the oldest message and the depth are evaluated as a fixed threshold,
            // and the two format strings become the log text for whichever limit is exceeded.
            return QueueEvaluationHelper.EvaluateMessages(settings, queue.MinTimestamp, queue.QueueDepth, out logText, "Threshold {0}; the 1st message on the queue is older than the threshold of {1}", "{0} the queue depth is above the threshold value for {1} messages", EvaluationType.FixedThreshold);
        }
    }
}
