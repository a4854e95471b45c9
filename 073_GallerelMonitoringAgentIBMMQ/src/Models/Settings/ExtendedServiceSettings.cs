using Gallerel.Libraries.Service.Models;

namespace Gallerel.MonitoringAgent.IBMMQ.Models.Settings
{
    /// <summary>
    /// Extended Service Settings inherits ServiceSettings
    /// </summary>
    public class ExtendedServiceSettings : ServiceSettings
    {
        /// <summary>
        /// App Settings as Culture Info (language and culture)
        /// </summary>
        public string CultureInfo { get; internal set; }
    }
}
