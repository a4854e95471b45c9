/*
 * Reads and writes certificate rows through three stored procedures with Dapper, and each call
 * opens its own connection from the base class and disposes it before returning. The lookup by
 * unique id returns every matching row, while the lookup by id and thumbprint expects at most one.
 * The upsert sends the current user and a caller-supplied correlation id along with the
 * certificate.
 */
using Dapper;

using Gallerel.Libraries.DAL.Base;

using System.Data;

namespace Gallerel.Libraries.DAL.Config
{
    public class SecretManagementCertificates : DataAccess, ISecretManagementCertificatesRepository
    {
        public SecretManagementCertificates(string connectionString, string currentUser)
            : base(connectionString, currentUser)
        {
        }

        public virtual async Task<IReadOnlyList<SecretManagementCertificate>> SelectByUniqueIdAsync(Guid uniqueId)
        {
            DynamicParameters parameters = new();
            parameters.Add("@uniqueId", uniqueId);

            using var connection = CreateConnection();
            // ToList copies the rows into a list so the result fits IReadOnlyList; an id with no
            // rows yields an empty list, not null.
            return (await connection.QueryAsync<SecretManagementCertificate>(
                "cnfg_SecretManagementCertificates_SelectByUniqueId",
                parameters,
                commandType: CommandType.StoredProcedure)).ToList();
        }

        public virtual async Task<SecretManagementCertificate?> SelectByUniqueIdAndThumbprintAsync(Guid uniqueId, string thumbprint)
        {
            DynamicParameters parameters = new();
            parameters.Add("@uniqueId", uniqueId);
            parameters.Add("@thumbprint", thumbprint);

            using var connection = CreateConnection();
            // Returns null when no row matches; Dapper throws if the procedure returns more than
            // one row.
            return await connection.QuerySingleOrDefaultAsync<SecretManagementCertificate>(
                "cnfg_SecretManagementCertificates_SelectByUniqueIdAndThumbprint",
                parameters,
                commandType: CommandType.StoredProcedure);
        }

        public virtual async Task<bool> UpsertAsync(SecretManagementCertificate certificate, Guid correlationId)
        {
            if (certificate == null)
                throw new ArgumentNullException(nameof(certificate));

            DynamicParameters parameters = new();
            parameters.Add("@uniqueId", certificate.UniqueId);
            parameters.Add("@thumbprint", certificate.Thumbprint);
            parameters.Add("@subject", certificate.Subject);
            // Pfx is explicitly typed as binary; Created and Changed are not sent to the procedure
            // at all.
            parameters.Add("@pfx", certificate.Pfx, DbType.Binary);
            parameters.Add("@notBefore", certificate.NotBefore);
            parameters.Add("@notAfter", certificate.NotAfter);
            parameters.Add("@domainUser", currentUser);
            parameters.Add("@correlationId", correlationId);

            using var connection = CreateConnection();
            // The procedure must return exactly one value convertible to bool; Dapper throws on
            // zero rows or several.
            return await connection.QuerySingleAsync<bool>(
                "cnfg_SecretManagementCertificates_Upsert",
                parameters,
                commandType: CommandType.StoredProcedure);
        }
    }
}
