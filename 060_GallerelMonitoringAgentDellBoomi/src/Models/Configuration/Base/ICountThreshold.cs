using Gallerel.MonitoringAgent.DellBoomi.App.Models.Configuration.Interfaces;

namespace Gallerel.MonitoringAgent.DellBoomi.App.Models.Configuration.Base
{
    /// <summary>
    /// Interface ICountThreshold
    /// </summary>
    public interface ICountThreshold : IWarningCountThreshold
    {
        /// <summary>
        /// Gets or sets the error threshold.
        /// </summary>
        /// <value>The error threshold.</value>
        int ErrorThreshold { get; set; }
    }
}
