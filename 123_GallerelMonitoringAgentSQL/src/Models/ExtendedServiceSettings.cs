using Gallerel.Libraries.Service.Models;

namespace Gallerel.MonitoringAgent.SQL.Models
{
    /// <summary>
    /// Extended service settings model
    /// </summary>
    public class ExtendedServiceSettings : ServiceSettings
    {
        /// <summary>
        /// Cultureinfo (optional, default is en-US)
        /// </summary>
        public string CultureInfo { get; set; }
    }
}
