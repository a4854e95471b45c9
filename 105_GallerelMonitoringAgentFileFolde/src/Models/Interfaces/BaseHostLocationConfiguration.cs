using Gallerel.Libraries.Models.Generic.Base.Data;

namespace Gallerel.MonitoringAgent.FileFolder.Models.Interfaces
{
    /// <summary>
    /// A location reached through a network host. The port has no default here, and subclasses set
    /// it.
    /// </summary>
    public abstract class BaseHostLocationConfiguration : BaseLocationConfiguration
    {
        /// <summary>
        /// Stores SSH host
        /// </summary>
        public string Host { get; set; }

        /// <summary>
        /// Stores SSH port
        /// </summary>
        public int Port { get; set; }
    }
}
