/*
 * BaseType gathers what every installable part carries: its server, package file, version, account
 * and backup name. Database, WebApplication and WindowsService derive from it, and UpdateHelper
 * posts them as the bodies of the update operations. Database also builds its own SqlClient
 * connection string from its fields. ApplicationPool, WebSite and ServerPath are plain holders
 * that do not derive from BaseType.
 */
using System;
using Gallerel.Libraries.Models.Update.AppSettings;
using Gallerel.Libraries.Models.Update.Types.Abstract;
using Microsoft.Data.SqlClient;

namespace Gallerel.Libraries.Models.Update.Types.Abstract
{
    /// <summary>
    /// What every installable part names: the target server, the uploaded package (upload/{Version}/{Filename})
    /// and the account the work runs under.
    /// </summary>
    public abstract class BaseType
    {
        public string Server { get; set; }

        public string Path { get; set; }

        public string Folder { get; set; }

        public string Filename { get; set; }

        public Version Version { get; set; }

        public Account Account { get; set; }

        public Database Database { get; set; }

        /// <summary>
        /// UpdateHelper sets it to the customer and environment names joined by a hyphen, for
        /// example C1-Prod.
        /// </summary>
        public string BackupFileUniqueName { get; set; }
    }
}

namespace Gallerel.Libraries.Models.Update.Types
{
    public class Database : BaseType
    {
        public string Name { get; set; }

        /// <summary>
        /// A null value, or one with a blank Name, makes GetConnectionString use integrated
        /// security.
        /// </summary>
        public Account SqlAuthentication { get; set; }

        public bool UseAzureSqlManagedInstance { get; set; }

        public bool Encryption { get; set; }

        public bool TrustServerCertificate { get; set; }

        public string BackupPath { get; set; }

        public string DefaultPath { get; set; }

        public string DefaultPathLog { get; set; }

        /// <summary>
        /// Integrated security unless SQL authentication is given; without the database name the connection
        /// goes to the server's default database.
        /// </summary>
        public string GetConnectionString(bool withDatabase = true)
        {
            // Server and both encryption flags always go in; the catalog and the credentials are
            // added below.
            var builder = new SqlConnectionStringBuilder { DataSource = Server, Encrypt = Encryption, TrustServerCertificate = TrustServerCertificate };
            // With withDatabase false or an empty Name, InitialCatalog stays unset and the login
            // lands in its default database; DatabaseHelper relies on this to read sys.databases.
            if (withDatabase && !string.IsNullOrWhiteSpace(Name))
                builder.InitialCatalog = Name;
            // A SqlAuthentication with a blank Name falls through to integrated security, and its
            // Password is not used.
            if (SqlAuthentication != null && !string.IsNullOrWhiteSpace(SqlAuthentication.Name))
            {
                builder.UserID = SqlAuthentication.Name;
                builder.Password = SqlAuthentication.Password;
            }
            else
            {
                // Integrated security logs in as the Windows identity of the running process.
                builder.IntegratedSecurity = true;
            }
            // For example, Server SRV1 with Name Cfg and no SQL account gives a string with data
            // source SRV1, initial catalog Cfg and integrated security.
            return builder.ConnectionString;
        }
    }

    public class ApplicationPool
    {
        public string Name { get; set; }

        public Account Account { get; set; }
    }

    public class WebSite
    {
        public string Name { get; set; }
    }

    public class WebApplication : BaseType
    {
        public WebSite WebSite { get; set; }

        public string VirtualPath { get; set; }

        public ApplicationPool ApplicationPool { get; set; }

        /// <summary>
        /// UpdateHelper fills the passwords of Account, ServiceAccount and the pool's Account, but
        /// not of this one.
        /// </summary>
        public Account ImpersonationAccount { get; set; }

        public AppConfig WebConfig { get; set; }
    }

    public class WindowsService : BaseType
    {
        public string ServiceName { get; set; }

        public string Executable { get; set; }

        public Account ServiceAccount { get; set; }

        public AppConfig AppConfig { get; set; }
    }

    public class ServerPath
    {
        public string Server { get; set; }

        public string Path { get; set; }

        public Account Account { get; set; }
    }
}
