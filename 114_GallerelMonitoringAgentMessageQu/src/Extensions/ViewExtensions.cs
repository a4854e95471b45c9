/*
 * Maps resource status codes and enabled/disabled text to Font Awesome icon class strings, and
 * fills a ListMessagesViewModel with a message suffix, a timed-out flag and, for subscriptions, an
 * active-tab marker. The two view-data methods compute TimedOut the same way for active,
 * dead-letter and scheduled listings: the listing counts as cut short when fewer messages were
 * fetched than the total and also fewer than a full page. The subscription variant differs only in
 * its message texts and in setting the tab field for the chosen message type.
 */
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.MonitoringAgent.MessageQueue.Base.Models.ViewModels;
using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models;
using ServiceBusResourceMessageType = Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.ServiceBusResourceMessageType;

namespace Gallerel.MonitoringAgent.MessageQueue.Extensions
{
    // Will provide view/display assistance
    public static class ViewExtensions
    {
        // Return the Object Icons.
        public static string Icon(this ResourceStatusCode statusCode)
        {
            // Only Warning, Error and NotActivated get their own icons; every other status code
            // falls through to the green check returned at the end.
            if (statusCode == ResourceStatusCode.Warning)
                return "far fa-exclamation-triangle text-warning";

            if (statusCode == ResourceStatusCode.Error)
                return "far fa-times-circle text-danger";

            if (statusCode == ResourceStatusCode.NotActivated)
                return "far fa-times-circle";

            return "far fa-check-circle text-success";
        }

        public static string GetEnabledDisabledIcon(this string status)
        {
            // Any status text matching neither "Disabled" nor "Enabled" gets the warning-coloured
            // question icon at the end.
            if (Strings.Compare(status, "Disabled"))
                return "far fa-fw fa-times-circle text-danger";

            if (Strings.Compare(status, "Enabled"))
                return "far fa-fw fa-check-circle text-success";


            return "far fa-check-question text-warning";
        }

        /// <summary>
        /// TimedOut is true only when the fetched count differs from the total and is below the
        /// page size. With page size 20: ActiveCount 7 and AllActiveMessagesCount 30 gives true;
        /// ActiveCount 20 and total 30 gives false because a full page came back; ActiveCount 30
        /// and total 30 gives false.
        /// </summary>
        public static void SetViewDataMessageAndTimedOutFlag(this ListMessagesViewModel viewData, ServiceBusResourceMessageType queueType, int numberOfItemsPerPage)
        {
            // A queue type outside these three cases leaves Message and TimedOut as they were.
            switch (queueType)
            {
                case ServiceBusResourceMessageType.Active:
                    viewData.Message = "active messages found";
                    viewData.TimedOut = viewData.ActiveCount != viewData.AllActiveMessagesCount &&
                                        viewData.ActiveCount < numberOfItemsPerPage;
                    break;
                case ServiceBusResourceMessageType.DeadLetter:
                    viewData.Message = "messages found on dead letter sub queue";
                    viewData.TimedOut = viewData.DLCount != viewData.AllDLCountMessagesCount &&
                                        viewData.DLCount < numberOfItemsPerPage;
                    break;
                case ServiceBusResourceMessageType.Scheduled:
                    viewData.Message = "scheduled messages found";
                    viewData.TimedOut = viewData.ScheduledCount != viewData.AllScheduledMessagesCount &&
                                        viewData.ScheduledCount < numberOfItemsPerPage;
                    break;
            }
        }

        /// <summary>
        /// The tab field for the chosen type is set to "active", and the other two tab fields are
        /// left untouched; TimedOut uses the same rule as the queue variant.
        /// </summary>
        public static void SetSubscriptionViewDataMessageAndTimedOutFlag(this ListMessagesViewModel viewData, ServiceBusResourceMessageType topicSubscriptionType, int numberOfItemsPerPage)
        {
            switch(topicSubscriptionType)
            {
                case ServiceBusResourceMessageType.Active:
                    viewData.Message = "found on Service Bus Subscription";
                    viewData.MessageTabActive = "active";
                    viewData.TimedOut = viewData.ActiveCount != viewData.AllActiveMessagesCount &&
                                        viewData.ActiveCount < numberOfItemsPerPage;
                    break;
                case ServiceBusResourceMessageType.DeadLetter:
                    viewData.Message = "found on Service Bus dead letter Subscription";
                    viewData.DLTabActive = "active";
                    viewData.TimedOut = viewData.DLCount != viewData.AllDLCountMessagesCount &&
                                        viewData.DLCount < numberOfItemsPerPage;
                    break;
                case ServiceBusResourceMessageType.Scheduled:
                    viewData.Message = "scheduled on Service Bus Subscription";
                    viewData.ScheduledTabActive = "active";
                    viewData.TimedOut = viewData.ScheduledCount != viewData.AllScheduledMessagesCount &&
                                        viewData.ScheduledCount < numberOfItemsPerPage;
                    break;
            }
        }
    }
}
