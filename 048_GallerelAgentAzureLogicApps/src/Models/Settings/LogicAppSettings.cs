namespace Gallerel.Agent.AzureLogicApps.Models.Settings
{
    /// <summary>
    /// Class LogicAppSettings
    /// </summary>
    public class LogicAppSettings : LogSettingsBase
    {
        /// <summary>
        /// Gets or sets a value indicating whether [enable].
        /// </summary>
        /// <value><c>true</c> if [enable]; otherwise, <c>false</c>.</value>
        public bool Enable { get; set; }

        /// <summary>
        /// Gets or sets the name of the logic application.
        /// </summary>
        /// <value>The name of the logic application.</value>
        public string LogicAppName { get; set; }
    }
}
