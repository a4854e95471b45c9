namespace Gallerel.Service.LoggingServiceCore.Models
{
    /// <summary>
    /// Represents configuration parameters and security options used for SQL Server package operations,
    /// including encryption and certificate validation settings for both source and target connections.
    /// </summary>
    /// <remarks>Use this class to specify connection security preferences when working with SQL Server
    /// packages, such as
    /// BACPAC import/export or DACPAC operations. Security settings such as SourceEncryptConnection,
    /// TargetEncryptConnection, SourceTrustServerCertificate, and TargetTrustServerCertificate can be adjusted
    /// to meet environment requirements. Always ensure that connection security settings align with organizational
    /// policies and compliance requirements.</remarks>
    public class SqlPackageParams
    {
        /// <summary>
        /// For communicating with SQL Server databases, determines whether the target server should trust the server certificate without validating it against a trusted CA.
        /// </summary>
        public bool TargetTrustServerCertificate
        { get; set; }

        /// <summary>
        /// For communicating with SQL Server databases, determines whether the connection to the target server should be encrypted. Default is true.
        /// </summary>
        public bool TargetEncryptConnection { get; set; } = true;

        /// <summary>
        /// For communicating with SQL Server databases, determines whether the connection to the source server should be encrypted. Default is true.
        /// </summary>
        public bool SourceEncryptConnection { get; set; } = true;

        /// <summary>
        /// For communicating with SQL Server databases, determines whether the source server should trust the server certificate without validating it against a trusted CA. Default is true.
        /// </summary>
        public bool SourceTrustServerCertificate { get; set; } = true;
    }
}
