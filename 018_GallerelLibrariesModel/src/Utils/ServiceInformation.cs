namespace Gallerel.Libraries.Model.Utils
{

    /// <summary>
    /// Windows Service Information
    /// </summary>
    public class ServiceInformation
    {
        /// <summary>
        /// Name of service.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Description of service.
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// Startup type.
        /// </summary>
        public string StartMode { get; set; }
        /// <summary>
        /// Security Context.
        /// </summary>
        public string StartName { get; set; }
    }
}
