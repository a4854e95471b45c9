namespace Gallerel.Agent.Azure.DataPipelines.ContainerApp.Monitoring.Models
{
    /// <summary>
    /// Represents data for a custom domain configured on a Container App.
    /// </summary>
    public class CustomDomainData
    {
        /// <summary>
        /// Gets or sets the custom domain name.
        /// </summary>
        /// <value>The custom domain name.</value>
        public required string Name { get; set; }

        /// <summary>
        /// Gets or sets the binding type (Disabled, SniEnabled, Managed).
        /// </summary>
        /// <value>The binding type.</value>
        public string? BindingType { get; set; }

        /// <summary>
        /// Gets or sets the certificate ID.
        /// </summary>
        /// <value>The certificate identifier.</value>
        public string? CertificateId { get; set; }
    }
}
