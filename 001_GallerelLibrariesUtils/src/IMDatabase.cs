/*
 * Static helpers for SQL Server: building Windows-authentication connection strings, reading the
 * product version, server name and database size, dropping a database, locating SqlPackage.exe,
 * and reading the DACPAC version recorded in msdb. Information combines them: it fetches the
 * availability group once, reads the DACPAC version from every replica and records disagreements
 * in an errors dictionary, then collects server, host, instance, size and replica properties.
 * GetHost and GetInstance split names of the form host\instance. The instance only stores a
 * connection string; every operation is static and takes its own connection details.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Win32;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.Sql;
using Gallerel.Libraries.Models.Generic.Artifacts;
using Gallerel.Libraries.Models.Generic.Base.SQL.AvailabilityGroups;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Gallerel.Libraries.Utils
{
    public class IMDatabase
    {
        /// <summary>
        /// Sums each file's size from sys.master_files per database; size counts 8 KB pages, so
        /// *8/1024 gives MB, e.g. 12800 pages give 100 MB. GetSize reads only the fourth column,
        /// total_size_mb.
        /// </summary>
        private const string SQLPROCGETDATABASESIZE = @"SELECT 
          database_name = DB_NAME(database_id)
        , log_size_mb = CAST(SUM(CASE WHEN type_desc = 'LOG' THEN size END) * 8 / 1024 AS INT)
        , row_size_mb = CAST(SUM(CASE WHEN type_desc = 'ROWS' THEN size END) * 8 / 1024 AS INT)
        , total_size_mb = CAST(SUM(size) * 8 / 1024 AS INT)
    FROM [master].[sys].[master_files] WITH(NOWAIT)
    WHERE DB_NAME(database_id) = @database
    GROUP BY database_id";

        /// <summary>
        /// Separator between host and named instance in a server name such as SRV1\INST; GetHost
        /// and GetInstance split on its first character.
        /// </summary>
        private const string INSTANCE_SPLIT = "\\";
        private string ConnectionString { get; set; }

        public IMDatabase(string paramConnectionString)
        {
            ConnectionString = paramConnectionString;
        }

        /// <summary>
        /// Builds a Windows-authentication connection string; the catalog is left out when database
        /// is null or empty, so the login's default database applies. Example: ("msdb", "SRV1",
        /// false) gives "Initial Catalog=msdb;Data Source=SRV1;Integrated
        /// Security=SSPI;TrustServerCertificate=False".
        /// </summary>
        public static string CreateConnectionString(string database, string server, bool trustServerCertificate = false)
        {
            StringBuilder sb = new StringBuilder();
            if (!string.IsNullOrEmpty(database))
            {
                sb.Append($"Initial Catalog={database};");
            }

            sb.Append($"Data Source={server}");
            sb.Append(";Integrated Security=SSPI");
            sb.Append($";TrustServerCertificate={trustServerCertificate.ToString()}");

            return sb.ToString();
        }

        /// <summary>
        /// The server's product version (SERVERPROPERTY('ProductVersion')).
        /// </summary>
        public static string GetSqlServerVersion(string connectionString)
        {
            using (var connection = new SqlConnection(connectionString))
            using (var command = new SqlCommand("SELECT CAST(SERVERPROPERTY('ProductVersion') AS nvarchar(128))", connection))
            {
                connection.Open();
                // The as-cast yields null instead of throwing when the scalar is not a string,
                // such as DBNull.
                return command.ExecuteScalar() as string;
            }
        }

        /// <summary>
        /// Drops the database on the server (Windows authentication); with closeConnections, open sessions are
        /// rolled back first.
        /// </summary>
        public static void Delete(string database, string server, bool closeConnections)
        {
            // Connects to master because SQL Server will not drop the database a session is
            // currently using; the server certificate is trusted here whatever the caller uses
            // elsewhere.
            using (var connection = new SqlConnection(CreateConnectionString("master", server, true)))
            using (var command = new SqlCommand("DECLARE @sql nvarchar(max) = CASE WHEN @close = 1 THEN N'ALTER DATABASE ' + QUOTENAME(@name) + N' SET SINGLE_USER WITH ROLLBACK IMMEDIATE; ' ELSE N'' END + N'DROP DATABASE ' + QUOTENAME(@name); EXEC (@sql)", connection))
            {
                command.Parameters.AddWithValue("@name", database);
                command.Parameters.AddWithValue("@close", closeConnections);
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Searches in three stages and returns the first hit: the DacFx InstallLocation registry
        /// key when machine is local, then installDir values of versioned SQL Server registry keys,
        /// then fixed Program Files folders on local drives or remote admin shares. Versions step
        /// down by 10 while above zero, so 200 tries 200, 190 … 10 and 205 tries 205, 195 … 5.
        /// Returns an empty string when nothing is found.
        /// </summary>
        public static string FindSqlPackage(string machine, int version = 200)
        {
            int sqlPackageVersion = version;

            bool foundPath = false;
            string path = string.Empty;

            try
            {
                // OpenBaseKey reads the 64-bit registry view of the machine running this code,
                // whatever machine names.
                RegistryKey localMachine32View = Microsoft.Win32.RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                if (Strings.Compare(machine, "localhost", true) || machine.ToLower().StartsWith(System.Environment.MachineName.ToLower()) ||
                    Strings.Compare(machine, @".") || Strings.Compare(machine, @"127.0.0.1", true))
                {
                    RegistryKey localKey = localMachine32View.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server\Data-Tier Application Framework\InstallLocation");

                    if (localKey != null)
                    {
                        // The key's default value holds the folder; this path is returned without
                        // a File.Exists check, unlike the later stages.
                        path = $"{localKey.GetValue(string.Empty)}";
                        return Path.Combine(path, @"SqlPackage.exe");
                    }
                }

                // If this key is absent, localKey2 is null and the first OpenSubKey below throws;
                // the catch logs it and the file search runs.
                RegistryKey localKey2 = localMachine32View.OpenSubKey(@"Software\Wow6432Node\Microsoft\Microsoft SQL Server");
                while (!foundPath)
                {
                    if (sqlPackageVersion <= 0)
                    {
                        break;
                    }

                    RegistryKey key = localKey2.OpenSubKey(sqlPackageVersion.ToString());
                    if (key != null)
                    {
                        // A version key without installDir, or whose SqlPackage.exe is missing,
                        // moves the search to the next lower version.
                        string value = (string)key.GetValue("installDir");
                        if (value != null)
                        {
                            string fullPath = Path.Combine(value, "DAC", "bin", "SqlPackage.exe");
                            if (File.Exists(fullPath))
                            {
                                path = fullPath;
                                foundPath = true;
                                break;
                            }
                        }
                    }

                    sqlPackageVersion -= 10;
                }
            }
            catch (Exception regEx)
            {
                // Registry failures are only traced so the file-system fallback still runs.
                Trace.WriteLine("Failed to get SQL package path from the Registry. Exception: " + regEx.ToString());
            }

            if (!foundPath)
            {
                string[] sqlLocation;
                if (string.Compare(machine, ".", true) == 0 || string.Compare(machine, "localhost", true) == 0 || string.Compare(machine, "127.0.0.1", true) == 0)
                {
                    sqlLocation = new string[] { @"C:\Program Files\Microsoft SQL Server", @"D:\Program Files\Microsoft SQL Server", @"C:\Program Files (x86)\Microsoft SQL Server", @"D:\Program Files (x86)\Microsoft SQL Server" };
                }
                else
                {
                    sqlLocation = new string[] { @"\\" + machine + @"\C$\Program Files\Microsoft SQL Server", @"\\" + machine + @"\D$\Program Files\Microsoft SQL Server", @"\\" + machine + @"\C$\Program Files (x86)\Microsoft SQL Server", @"\\" + machine + @"\D$\Program Files (x86)\Microsoft SQL Server" };
                }

                // Try to find the file starting with latest version, stepping down by 10 until the file is found.
                sqlPackageVersion = version;
                // For each version the four roots are tried in order, e.g. version 150 first
                // checks C:\Program Files\Microsoft SQL Server\150\DAC\bin\SqlPackage.exe.
                while (!foundPath && sqlPackageVersion > 0)
                {
                    foreach (var local in sqlLocation)
                    {
                        string fullPath = Path.Combine(local, sqlPackageVersion.ToString(), "DAC", "bin", "SqlPackage.exe");
                        if (File.Exists(fullPath))
                        {
                            path = fullPath;
                            foundPath = true;
                            break;
                        }
                    }

                    sqlPackageVersion -= 10;

                    if (foundPath)
                    {
                        break;
                    }
                }
            }

            return path;
        }

        public static Version GetVersionOfDeployedDacPac(string connectionString, string server, string database)
        {
            string sql = "SELECT [type_version] FROM [msdb].[dbo].[sysdac_instances] WHERE [database_name]=@database";
            Version currentVersion = new Version(0, 0, 0, 0);

            try
            {
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand(sql, conn))
                    {
                        cmd.Parameters.AddWithValue("@database", database ?? string.Empty);
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                currentVersion = Version.Parse(reader.GetString(0));
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                throw new Exception($"Get DACPAC version of database {database} on server {server} Check that the user have db_datareader on MSDB",
                    exc);
            }

            return currentVersion;
        }

        public static string GetServerName(string connectionString)
        {
            string result = string.Empty;

            string sql = "SELECT @@SERVERNAME AS 'Server Name'";

            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand(sql, conn))
                {
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            result = reader.GetValue(0).ToString();
                            break;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns text rather than a number: "N MB", or a message when no row matches or any step
        /// fails, so callers can store it as a property without handling exceptions. A NULL total
        /// makes int.Parse throw, which lands in the catch.
        /// </summary>
        private static string GetSize(string connectionString, string database)
        {
            int dataSize = -1;

            try
            {
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    conn.Open();
                    SqlCommand command = new SqlCommand(SQLPROCGETDATABASESIZE, conn);
                    command.Parameters.AddWithValue("@database", database ?? string.Empty);
                    SqlDataReader reader = command.ExecuteReader();

                    if (reader.Read())
                    {
                        dataSize = int.Parse(reader[3].ToString());
                    }
                    else
                    {
                        return $"Size: No Database found. Database: '{database}'";
                    }
                }
            }
            catch (Exception exc)
            {
                return $"Size: {exc.Message}. Database: '{database}'";
            }

            return $"{dataSize} MB";
        }

        /// <summary>
        /// Fetches the availability group once and hands it to both helpers; a null group sends
        /// both down their single-server path. Version problems end up in errors, while exceptions
        /// from the property queries, such as GetServerName, reach the caller.
        /// </summary>
        public static Information Information(string connectionString, string server, string database)
        {
            Dictionary<string, string> errors = new Dictionary<string, string>();
            AvailabilityGroup alwaysOnHighAvailabilityGroup = new MicrosoftSqlServerManager(connectionString).GetAvailabilityGroup();
            string version = GetInformationVersion(connectionString, server, database, ref errors, alwaysOnHighAvailabilityGroup);

            var properties = GetInformationProperties(connectionString, server, database, alwaysOnHighAvailabilityGroup);

            Information info = new Information
            {
                Type = ArtifactType.MicrosoftSqlServerDatabase,
                Errors = errors,
                Properties = properties,
                Version = version
            };

            return info;
        }

        private static Dictionary<string, string> GetInformationProperties(string connectionString, string server, string database, AvailabilityGroup alwaysOnHighAvailabilityGroup)
        {
            Dictionary<string, string> properties = new Dictionary<string, string>();

            // @@SERVERNAME may include an instance, e.g. SRV1\INST gives MachineName SRV1 and
            // SqlInstance INST.
            string serverName = IMDatabase.GetServerName(connectionString);

            properties.Add("@@ServerName", serverName);
            properties.Add("MachineName", IMDatabase.GetHost(serverName));
            properties.Add("SqlInstance", IMDatabase.GetInstance(serverName));

            properties.Add("Size", IMDatabase.GetSize(connectionString, database));

            if (alwaysOnHighAvailabilityGroup != null)
            {
                properties.Add("Primary Replica", IMDatabase.GetHost(alwaysOnHighAvailabilityGroup.GetPrimaryReplica().ServerName));

                var secondaryReplicas = alwaysOnHighAvailabilityGroup.GetSecondaryReplicas();
                // A single secondary is stored as "Secondary Replica"; several are numbered from
                // 1, e.g. "Secondary Replica #1" and "Secondary Replica #2".
                for (int i = 1; i <= secondaryReplicas.Count; i++)
                {
                    if (secondaryReplicas.Count > 1)
                    {
                        properties.Add($"Secondary Replica #{i}", IMDatabase.GetHost(secondaryReplicas[i - 1].ServerName));
                    }
                    else
                    {
                        properties.Add($"Secondary Replica", IMDatabase.GetHost(secondaryReplicas[i - 1].ServerName));
                    }
                }

                properties.Add($"Always On High Availability", "true");
            }

            return properties;
        }

        private static string GetInformationVersion(string connectionString, string server, string database, ref Dictionary<string, string> errors, AvailabilityGroup alwaysOnHighAvailabilityGroup)
        {
            Version version = null;

            // For SQL Server Always On Availability Groups
            if (alwaysOnHighAvailabilityGroup != null && alwaysOnHighAvailabilityGroup.Replicas != null)
            {
                string lastServer = null;
                // Each replica gets its own integrated-security msdb connection; only
                // TrustServerCertificate is carried over from the caller's connection string.
                bool trustServerCertificate = new SqlConnectionStringBuilder(connectionString).TrustServerCertificate;

                foreach (Replica alwaysOnServer in alwaysOnHighAvailabilityGroup.Replicas)
                {
                    try
                    {
                        // Check version for current DACPAC in DB on all Replicas.
                        // Failover ensures chech on DNS, not instance
                        Version versionAlwaysOn = GetVersionOfDeployedDacPac(
                            CreateConnectionString("msdb", alwaysOnServer.ServerName, trustServerCertificate), alwaysOnServer.ServerName, database);

                        // The first replica that answers sets the reference version; later
                        // replicas are compared with it.
                        if (version == null)
                        {
                            version = versionAlwaysOn;
                        }
                        else
                        {
                            // Check if version is the same on all Replicas
                            if (version != versionAlwaysOn)
                            {
                                if (!errors.ContainsKey("DACPAC Mismatch"))
                                {
                                    errors.Add("DACPAC Mismatch", $"Found version {version.ToString()} on replica {lastServer} and version {versionAlwaysOn.ToString()} on replica {alwaysOnServer.ToString()}");
                                }
                                else
                                {
                                    errors["DACPAC Mismatch"] = $"{errors["DACPAC Mismatch"]} and version {versionAlwaysOn.ToString()} on replica {alwaysOnServer.ToString()}";
                                }
                            }
                        }

                        // Updated only after a successful read, so messages name the last replica
                        // that answered.
                        lastServer = alwaysOnServer.ServerName;
                    }
                    catch (Exception exc)
                    {
                        // A failing replica leaves version unchanged, makes sure the entry exists
                        // and appends its error text, so one unreachable replica does not stop the
                        // loop.
                        if (!errors.ContainsKey("DACPAC Mismatch"))
                        {
                            errors.Add("DACPAC Mismatch", $"Found version {version} on replica {lastServer} and version {"0.0.0.0"} on replica {alwaysOnServer.ToString()}");
                        }

                        errors["DACPAC Mismatch"] = $"{errors["DACPAC Mismatch"]} , Failed to get version from replica {alwaysOnServer.ToString()}. Error: {exc.Message}";
                    }
                }
            }
            else
            {
                // Outside an availability group the caller's own connection string is used, and
                // the wrapped exception from a failed read reaches the caller.
                version = IMDatabase.GetVersionOfDeployedDacPac(connectionString, server, database);
            }

            // Check result
            if (version != null)
            {
                return $"{version.ToString()}";
            }
            else
            {
                // Reached only when no replica returned a version.
                return "0.0.0.0";
            }
        }

        /// <summary>
        /// Host part of a server name: SRV1\INST gives SRV1, and a name without a backslash is
        /// returned unchanged.
        /// </summary>
        private static string GetHost(string value)
        {
            string result;

            if (value.IndexOf(INSTANCE_SPLIT) != -1)
            {
                result = value.Split(INSTANCE_SPLIT[0])[0];
            }
            else
            {
                result = value;
            }

            return result;
        }

        /// <summary>
        /// Instance part: SRV1\INST gives INST, while a name without a backslash gives an empty
        /// string.
        /// </summary>
        private static string GetInstance(string value)
        {
            string result = string.Empty;

            if (value.IndexOf(INSTANCE_SPLIT) != -1)
            {
                result = value.Split(INSTANCE_SPLIT[0])[1];
            }

            return result;
        }
    }
}
