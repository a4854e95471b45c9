/*
 * Shape of the settings file as it is read: environment, debug flag, version, date culture and the
 * monitored subscriptions. Subscriptions stays null when the file has none.
 */
using System.Collections.Generic;

namespace Gallerel.Agent.Azure.Models
{
    public class SettingsModel
    {
        public SettingsModel()
        {
            // Storages starts as an empty list, so it is never null before the file is read.
            this.Storages = new List<StorageAccountConfiguration>();
        }

        public string Environment { get; set; }
        public bool Debug { get; set; }
        public string Version { get; set; }
        public string CultureInfo { get; set; }
        public List<Settings.SubscriptionSettings> Subscriptions { get; set; }

        public List<StorageAccountConfiguration> Storages { get; set; }
    }
}
