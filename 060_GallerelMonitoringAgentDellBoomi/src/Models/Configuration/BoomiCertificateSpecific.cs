namespace Gallerel.MonitoringAgent.DellBoomi.App.Models.Configuration
{
    /// <summary>
    /// Per-certificate override; null WarningDays or ErrorDays leaves that threshold unset here.
    /// </summary>
    public class BoomiCertificateSpecific
    {
        /// <summary>
        /// The certificate name.
        /// </summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// The environment name.
        /// </summary>
        public string? EnvironmentName { get; set; } = string.Empty;

        /// <summary>
        /// The warning days.
        /// </summary>
        public int? WarningDays { get; set; }

        /// <summary>
        /// The error days.
        /// </summary>
        public int? ErrorDays { get; set; }

        /// <summary>
        /// The description.
        /// </summary>
        public string? Description { get; set; } = string.Empty;
    }
}
