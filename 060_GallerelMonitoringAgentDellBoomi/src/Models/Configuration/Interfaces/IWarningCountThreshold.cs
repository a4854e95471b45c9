namespace Gallerel.MonitoringAgent.DellBoomi.App.Models.Configuration.Interfaces
{
    /// <summary>
    /// Interface IWarningCountThreshold
    /// </summary>
    public interface IWarningCountThreshold
    {
        /// <summary>
        /// Gets or sets the warning threshold.
        /// </summary>
        /// <value>The warning threshold.</value>
        int WarningThreshold { get; set; }
    }
}
