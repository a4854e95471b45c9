/*
 * Reads the queues of a named Anypoint MQ configuration and turns them into monitored resources
 * with a status. EnumerateQueues builds a connection manager into the shared static apm, lists the
 * queues, drops excluded names, then gathers depth and, for non-empty queues, the creation time of
 * a fetched message. ConvertQueuesToResources sorts that detail list by name, rates each queue
 * against either its specific-queue limit or the configuration-wide limit, and renames clashing
 * names. The conversion works only on the detail list that EnumerateQueues returns.
 */
using Gallerel.Libraries.CloudHub.Managers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.CloudHub.Model;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.MonitoringAgent.AnypointMQ.Models;
using Gallerel.MonitoringAgent.AnypointMQ.Models.Settings;
using Gallerel.MonitoringAgent.MessageQueue.Base.Models;
using Gallerel.MonitoringAgent.MessageQueue.Base.Models.Settings;
using Gallerel.MonitoringAgent.MessageQueue.Base.Helper;
using Gallerel.MonitoringAgent.MessageQueue.Models;
using Polly;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace Gallerel.MonitoringAgent.AnypointMQ.Helpers
{
    public class AnypointMQHelper : QueueEvaluationHelper
    {
        /// <summary>
        /// Replaced on each CreateManagers call, so it holds the connection for whichever
        /// configuration was enumerated last.
        /// </summary>
        public static AnypointMqConnectionManager apm;

        private static void CreateManagers(AnypointMQConfiguration configuration)
        {
            apm = new AnypointMqConnectionManager(configuration.Username, (string)configuration.Password, configuration.OrganizationId, configuration.Environment, configuration.EnvironmentId, configuration.RegionId, configuration.UseConnectedAppsAuth, configuration.IsEuPanel);
        }

        /// <summary>
        /// Get a Message Queue configuration for a Named Message Queue
        /// </summary>
        /// <param name="settingsModel"></param>
        /// <param name="applicationName"></param>
        /// <returns></returns>
        public static AnypointMQConfiguration GetAnypointMQConfiguration(SettingsModel settingsModel, string applicationName)
        {
            // Uses ordinal, case-sensitive equality, returns null when no configuration has that
            // name, and takes the first entry when names repeat.
            return settingsModel.AnypointMQs.FirstOrDefault(l => l.Name == applicationName);
        }

        /// <summary>
        /// Get all queues in a Named Anypoint MQ
        /// </summary>
        /// <param name="configuration"></param>
        public static List<AnypointMQQueueDetail> EnumerateQueues(AnypointMQConfiguration configuration)
        {
            List<AnypointMQQueueDetail> result = new List<AnypointMQQueueDetail>();

            CreateManagers(configuration);

            // The static field itself is passed by ref, so the manager refers to the apm set just
            // above.
            var anypointMqManager = new AnypointMqManager(ref apm);

            var queues = anypointMqManager.GetAllQueues(out _);
            if (queues != null && queues.Count > 0)
            {
                // A queue is dropped if its name matches any exclude pattern as a regular
                // expression; with no filters every queue is kept. For example, the filter ^test
                // excludes test-orders but not orders-test.
                var filteredQueues = queues.Where(x => !configuration.ExcludeFilters.Any(e => Regex.IsMatch(x.Name, e.Filter))).ToList();

                var queuesNames = filteredQueues.Select(q => q.Name).ToList();
                // One depth request covers all remaining queues; each entry is later matched to
                // its queue by Destination.
                var queueDepth = anypointMqManager.GetQueueDepth(queuesNames, out _);
                DateTime? minTimestamp = null;
                foreach (var queue in filteredQueues)
                {
                    long queueLength = 0;
                    // Reset for each queue so that a queue without messages does not inherit the
                    // previous queue's timestamp.
                    minTimestamp = null;
                    // A queue absent from the depth results is reported with depth 0 and no
                    // timestamp.
                    var value = queueDepth.FirstOrDefault(q => q.Destination == queue.Name);
                    if (value != null)
                    {
                        queueLength = value.Messages;
                        if (queueLength > 0)
                        {
                            // Only queues with messages are read; the Created header of the first
                            // returned message becomes MinTimestamp, which stays null if nothing
                            // comes back.
                            var messages = anypointMqManager.GetMessagesWithLock(queue.Name, 1, 0, out var anypointMqApiResponse);
                            var anypointMqMessage = messages?.FirstOrDefault();
                            if (anypointMqMessage != null)
                                minTimestamp = anypointMqMessage.Headers.Created;
                        }
                    }

                    result.Add(
                        new AnypointMQQueueDetail()
                        {
                            Name = queue.Name,
                            QueueDepth = queueLength,
                            MinTimestamp = minTimestamp
                        });
                }
            }

            return result;
        }

        public static IEnumerable<Resource> ConvertQueuesToResources(AnypointMQConfiguration anypointMQConfiguration, List<AnypointMQQueueDetail> queues, int applicationId)
        {
            List<Resource> result = new List<Resource>();

            // Sorting by name fixes the output order, which is also the order in which each name
            // is checked against those already added.
            foreach (AnypointMQQueueDetail queueDetail in queues.OrderBy(q => q.Name))
            {
                var resource = new Resource()
                {
                    CategoryId = MessageQueueCategories.AnypointMQQueue,
                    ApplicationId = applicationId,
                    Name = queueDetail.Name
                };

                resource.StatusCode = EvaluateQueue(queueDetail, anypointMQConfiguration, out string logText);

                resource.LogText = logText;


                // Checks the new name against the names already in result; a non-null return
                // replaces the name, and count is the suffix number written into the description.
                var randomName = GetUniqueNameAndCount(result.Select(r => r.Name), resource.Name, out int count);

                if (randomName != null)
                {
                    resource.Description = string.Format("Original name is: {0}. The suffix [{1}] provide uniqueness. Resources must be unique, regardless of the casing.", resource.Name, count);
                    resource.Name = randomName;
                }

                result.Add(resource);
            }

            return result;
        }

        private static ResourceStatusCode EvaluateQueue(AnypointMQQueueDetail queue, AnypointMQConfiguration configuration, out string logText)
        {
            // Compare with ignoreCase false, so a specific-queue entry applies only when the name
            // matches exactly, including case.
            var specificQueue = configuration.SpecificQueues.FirstOrDefault(q => string.Compare(q.Name, queue.Name, false) == 0);

            // The configuration itself serves as the default limit; a matching specific queue
            // overrides it.
            QuotaTimeLimit timeLimit = configuration;
            if (specificQueue != null)
                timeLimit = specificQueue;

            // The first format string builds the log text for a message older than the threshold,
            // the second for a depth above the threshold.
            return EvaluateMessages(timeLimit, queue.MinTimestamp, queue.QueueDepth, out logText, "Threshold {0}; the 1st message on the queue is older than the threshold of {1}", "{0} the queue depth is above the threshold value for  {1} message(s)", EvaluationType.MessagesInQueue);
        }
    }
}
