namespace Gallerel.WebClientCore.Models
{
    /// <summary>
    /// Settings for the monitor agent remote configuration modal.
    /// </summary>
    public class MonitorAgentRemoteConfigurationModal
    {
        /// <summary>
        /// Modal id.
        /// </summary>
        public string SourceRemoteConfigurationModalId { get; set; }

        /// <summary>
        /// Used with AreaLabelledById, the associated label element provides a name for the modal dialog when it opens.
        /// </summary>
        public string AriaLabelledBy { get; set; }

        public string Title { get; set; }
        /// <summary>
        /// Client-side script object that drives the modal.
        /// </summary>
        public string JSManager { get; set; }
    }
}
