/*
 * Deployment helpers: one fills in missing encryption settings on a SQL connection string, and the
 * other reads the version stored in a DAC package file.
 */
using System;

using Microsoft.SqlServer.Dac;

using Newtonsoft.Json;

using Gallerel;
using Gallerel.Service.LoggingServiceCore.Models;

using Microsoft.Data.SqlClient;

namespace Gallerel.Service.LoggingServiceCore.Helpers
{
    public static class DatabaseHelper
    {
        public static string SetSqlDeployParams(this string connectionString, bool trustServerCertificate, bool encrypt)
        {
            // https://learn.microsoft.com/en-us/sql/connect/ado-net/securing-microsoft-sql-server-connections?view=sql-server-ver16#encrypt

            if (string.IsNullOrEmpty(connectionString))
            {
                throw new ArgumentNullException(nameof(connectionString));
            }

            // Presence is checked on the raw text in either spelling, so a value already in the
            // string always wins over the argument. For example, "Server=x;Encrypt=false" with
            // encrypt true keeps Encrypt false and only adds TrustServerCertificate.
            bool trustServerCertificateFound = connectionString.IndexOf("trust server certificate=", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                               connectionString.IndexOf("trustservercertificate=", StringComparison.OrdinalIgnoreCase) >= 0;
            bool encryptFound = connectionString.IndexOf("encrypt=", StringComparison.OrdinalIgnoreCase) >= 0;

            var builder = new SqlConnectionStringBuilder(connectionString);

            if (!trustServerCertificateFound)
            {
                builder.TrustServerCertificate = trustServerCertificate;
            }

            if (!encryptFound)
            {
                builder.Encrypt = encrypt;
            }

            // The builder rewrites the whole string in its own keyword form, so the text can
            // change even when no setting was added.
            connectionString = builder.ConnectionString;

            return connectionString;
        }

        public static Version GetVersionOfDacPac(string dacPacPath)
        {
            // The package is loaded fully into memory and disposed right after its version is
            // read.
            using (DacPackage dacpac = DacPackage.Load(dacPacPath, DacSchemaModelStorageType.Memory))
            {
                return dacpac.Version;
            }
        }
    }
}
