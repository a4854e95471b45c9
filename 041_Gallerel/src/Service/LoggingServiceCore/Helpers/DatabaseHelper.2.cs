using Microsoft.Extensions.Primitives;
using Microsoft.SqlServer.Dac;

using Gallerel.Service.LoggingServiceCore.Models;


using static Gallerel.Libraries.Core.Constants;
using SqlConnectionStringBuilder = Microsoft.Data.SqlClient.SqlConnectionStringBuilder;

namespace Gallerel.Service.LoggingServiceCore.Helpers
{
    /// <summary>
    /// Provides helper methods for SQL Server database deployment, such as adjusting connection string
    /// security parameters and reading DACPAC versions.
    /// </summary>
    /// <remarks>The connection string helper only adds the TrustServerCertificate and Encrypt options when
    /// they are not already present in the connection string.</remarks>
    public static class DatabaseHelper
    {
        /// <summary>
        /// Sets the TrustServerCertificate parameter in the specified SQL Server connection string.
        /// SqlPackage has default values for some parameters that might not match our on-premise SQL Server configuration.
        /// So we need to set some parameters in the connection string to ensure compatibility with our on-premise SQL Server configuration.
        /// Remember, this is used for the 'sqlpackage' command and not for our normal database operations.
        /// </summary>
        public static string SetSqlDeployParams(this string connectionString, bool trustServerCertificate, bool encrypt)
        {
            if (string.IsNullOrEmpty(connectionString))
            {
                throw new ArgumentNullException(nameof(connectionString));
            }

            // Check if TrustServerCertificate is already set in the connection string
            var trustServerCertificateExists = connectionString.IndexOf("trust server certificate=", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                               connectionString.IndexOf("trustservercertificate=", StringComparison.OrdinalIgnoreCase) >= 0;

            // Check if Encrypt is already set in the connection string
            bool encryptExists = connectionString.IndexOf("encrypt=", StringComparison.OrdinalIgnoreCase) >= 0;

            // An unknown key or malformed connection string makes the builder throw here, before
            // any value is changed.
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(connectionString);

            // Update the connection string with the TrustServerCertificate parameter value if it doesn't already exist
            if (!trustServerCertificateExists)
            {
                // Only applied when the caller gave no value, so an explicit setting in the string
                // always wins over the parameter.
                builder.TrustServerCertificate = trustServerCertificate;
            }

            // Update the connection string with the Encrypt parameter value if it doesn't already exist
            if (!encryptExists)
            {
                builder.Encrypt = encrypt; // Set the encryption parameter
            }

            // The builder rebuilds the string in its own key order and formatting, so the result
            // can differ from the input text even when nothing was added.
            connectionString = builder.ConnectionString;

            return connectionString;
        }

        /// <summary>
        /// Returns the version number of the specified DACPAC file.
        /// </summary>
        /// <remarks>The method inspects the DACPAC file to retrieve its declared version. The returned
        /// version corresponds to the version specified within the DACPAC package itself.</remarks>
        /// <param name="dacPacPath">The full path to the DACPAC file whose version information is to be retrieved. Cannot be null or empty.</param>
        /// <returns>A <see cref="Version"/> object representing the version of the specified DACPAC file.</returns>
        public static Version GetVersionOfDacPac(string dacPacPath)
        {
            // The schema model is held in memory rather than in a temporary file; the package is
            // disposed as soon as the version has been read.
            using var dacpac = DacPackage.Load(dacPacPath, DacSchemaModelStorageType.Memory);
            return dacpac.Version;
        }
    }
}
