namespace Gallerel.Service.MonitoringServiceCore.Models.Settings
{
    /// <summary>
    /// Setter is internal, so only this assembly can assign the connection string.
    /// </summary>
    public class SettingsModel
    {
        /// <summary>
        /// Database connection string for Gallerel.
        /// </summary>
        public string GallerelConfigDatabase { get; internal set; }
    }
}
