using System.Collections.Generic;
using System.Threading.Tasks;

namespace Gallerel.Libraries.DAL.Config
{
    /// <summary>
    /// Defines repository operations for the secret_management_certificates table.
    /// </summary>
    public interface ISecretManagementCertificatesRepository
    {
        /// <summary>
        /// Retrieves all certificates for a given agent unique ID.
        /// </summary>
        /// <param name="uniqueId">Agent unique identifier.</param>
        /// <returns>All stored certificates.</returns>
        Task<IReadOnlyList<SecretManagementCertificate>> SelectByUniqueIdAsync(System.Guid uniqueId);

        /// <summary>
        /// Retrieves a certificate by agent unique ID and thumbprint.
        /// </summary>
        /// <param name="uniqueId">Agent unique identifier.</param>
        /// <param name="thumbprint">Certificate thumbprint.</param>
        /// <returns>The certificate, or null when not found.</returns>
        Task<SecretManagementCertificate> SelectByUniqueIdAndThumbprintAsync(System.Guid uniqueId, string thumbprint);

        /// <summary>
        /// Inserts a new certificate or updates all fields except SecretsEncryptedPrivateKey when the row already exists.
        /// </summary>
        /// <param name="certificate">Certificate model to upsert.</param>
        /// <param name="correlationId">Correlation identifier for tracing.</param>
        /// <returns>True when successful.</returns>
        Task<bool> UpsertAsync(SecretManagementCertificate certificate, System.Guid correlationId);
    }
}
