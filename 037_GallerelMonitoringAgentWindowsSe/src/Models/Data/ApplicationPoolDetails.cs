using Gallerel.MonitoringAgent.WindowsServer.IIS;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Data
{
    /// <summary>
    /// Represents the details of an application pool.
    /// </summary>
    public class ApplicationPoolDetails : BaseUsage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationPoolDetails"/> class.
        /// </summary>
        public ApplicationPoolDetails() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationPoolDetails"/> class.
        /// </summary>
        /// <param name="ap">The application pool object.</param>
        public ApplicationPoolDetails(Microsoft.Web.Administration.ApplicationPool ap)
        {
            // Only a constructor can set State, because it has a getter only; the parameterless
            // constructor leaves it at its default value.
            Name = ap.Name;
            // If reading the pool name throws, the exception propagates, and no partially filled
            // instance is returned.
            State = (IISResourceState)ap.State;
        }

        /// <summary>
        /// Gets or sets the name of the application pool.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets the state of the application pool.
        /// </summary>
        public IISResourceState State { get; }
    }
}
