/*
 * Turns an Event Hub consumer group description into display strings for a view: the name becomes
 * the display name, and both timestamps are parsed and reformatted in the culture from the
 * settings, with unparseable text shown as received.
 */
using Gallerel.Agent.Azure.Models.Settings;
using Gallerel.Agent.Azure.Models.ViewModels;
using Gallerel.Libraries.Azure.Models.EventHubs;
using Gallerel.Libraries.Common.Generic;
using System;
using System.Web;

namespace Gallerel.Agent.Azure
{
    internal class EventHubConsumerGroupViewModel : BaseViewModel
    {
        public string CreatedAt { get; set; }
        public string UpdatedAt { get; set; }

        public EventHubConsumerGroupViewModel(SettingsModel settingsModel, ConsumerGroupDescription consumerGroupDescription)
        {
            // Assigned before the timestamp formatting below, which reads Settings.CultureInfo.
            Settings = settingsModel;

            DisplayName = consumerGroupDescription.Name;
            CreatedAt = GetFormattedCreatedAt(consumerGroupDescription.CreatedAt);
            UpdatedAt = GetFormattedUpdatedAt(consumerGroupDescription.UpdatedAt);
        }

        private string GetFormattedUpdatedAt(string CreatedAt)
        {
            var result = CreatedAt;

            // If TryParse fails, for example on a null or empty string, the input is returned
            // unchanged instead of throwing.
            if (DateTime.TryParse(CreatedAt, out DateTime timestamp))
            {
                result = DateTimes.ToFormattedDateTime(timestamp, Settings.CultureInfo);
            }

            return result;
        }

        private string GetFormattedCreatedAt(string UpdatedAt)
        {
            var result = UpdatedAt;

            // Same parse-or-pass-through rule as the method above.
            if (DateTime.TryParse(UpdatedAt, out DateTime timestamp))
            {
                result = DateTimes.ToFormattedDateTime(timestamp, Settings.CultureInfo);
            }

            return result;
        }
    }
}
