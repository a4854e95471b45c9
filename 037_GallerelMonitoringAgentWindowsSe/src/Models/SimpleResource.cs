namespace Gallerel.MonitoringAgent.WindowsServer.Models
{
    /// <summary>
    /// Represents a simple resource with basic properties.
    /// </summary>
    public class SimpleResource
    {
        /// <summary>
        /// Gets or sets the name of the resource.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the category name of the resource.
        /// </summary>
        public string CategoryName { get; set; }

        /// <summary>
        /// Gets or sets the application name of the resource.
        /// </summary>
        public string ApplicationName { get; set; }
    }
}
