namespace Gallerel.Agent.AzureLogicApps.Models.Settings
{
    /// <summary>
    /// Class MonitorSettings
    /// </summary>
    public class MonitorSettings
    {
        /// <summary>
        /// Gets or sets a value indicating whether [use azure subscription in application name].
        /// </summary>
        /// <value><c>true</c> if [use azure subscription in application name]; otherwise, <c>false</c>.</value>
        public bool UseAzureSubscriptionInApplicationName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [short application name].
        /// </summary>
        /// <value><c>true</c> if [short application name]; otherwise, <c>false</c>.</value>
        public bool ShortApplicationName { get; set; }

    }
}
