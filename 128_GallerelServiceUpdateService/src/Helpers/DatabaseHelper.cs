/*
 * Queries and changes the SQL Server that holds a Database: connection tests, the instance's
 * default paths, folder and drive listings through extended stored procedures, the check for the
 * GallerelCore linked server and its creation, and dacpac deployment. Most methods open a fresh
 * SqlConnection from database.GetConnectionString(false) and dispose it when they finish.
 * Single-value queries go through Scalar, which turns a database NULL into null so callers can
 * test with != null or as string. SetLinkedServerForGallerelCore calls IsRequirementsFulfilled
 * first, so it adds the linked server only when the lookup finds none.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Gallerel.Libraries.Common.Sql;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Generic.Artifacts;
using Gallerel.Libraries.Models.Generic.Base.SQL.AvailabilityGroups;
using Gallerel.Libraries.Models.Update;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Utils;
using Microsoft.Data.SqlClient;
using Microsoft.SqlServer.Dac;
using Database = Gallerel.Libraries.Models.Update.Types.Database;

namespace Gallerel.Service.UpdateService.Helpers
{
    /// <summary>
    /// The configuration database's SQL Server: paths, existence, requirements and the dacpac deploy.
    /// </summary>
    public static class DatabaseHelper
    {
        /// <summary>
        /// The linked server the configuration database's procedures reach Gallerel Core through.
        /// </summary>
        public const string GallerelCoreLinkedServer = "GallerelCore";

        /// <summary>
        /// Only a SqlException counts as failure; any other exception, such as an ArgumentException
        /// from a malformed connection string, reaches the caller.
        /// </summary>
        public static bool TestConnection(Database database)
        {
            try
            {
                using (var connection = new SqlConnection(database.GetConnectionString(false)))
                {
                    // Opening the connection is the whole test; returning inside using still
                    // disposes the connection.
                    connection.Open();
                    return true;
                }
            }
            catch (SqlException)
            {
                return false;
            }
        }

        public static bool Exists(Database database, ref IServiceSettings settings)
        {
            // DB_ID returns NULL for an unknown name, which Scalar maps to null, so false means
            // there is no such database on the server; the name travels as a parameter, not in the
            // SQL text.
            return Scalar(database, "SELECT DB_ID(@name)", ("@name", database.Name)) != null;
        }

        /// <summary>
        /// SERVERPROPERTY answers sql_variant, and the cast to nvarchar makes ExecuteScalar return
        /// a string; an instance that reports no value gives NULL, which ends as null.
        /// </summary>
        public static string DefaultDataPath(Database database) => Scalar(database, "SELECT CAST(SERVERPROPERTY('InstanceDefaultDataPath') AS nvarchar(4000))") as string;

        public static string DefaultLogPath(Database database) => Scalar(database, "SELECT CAST(SERVERPROPERTY('InstanceDefaultLogPath') AS nvarchar(4000))") as string;

        public static string GetDefaultBackup(Database database) => Scalar(database, "SELECT CAST(SERVERPROPERTY('InstanceDefaultBackupPath') AS nvarchar(4000))") as string;

        /// <summary>
        /// True when the folder in DefaultPath exists on the SQL Server machine.
        /// </summary>
        public static bool PathExists(Database database, ref IServiceSettings settings)
        {
            // xp_fileexist answers one row whose second column is 1 when the path is an existing
            // directory; the check runs on the SQL Server's machine, not on the update service's.
            using (var connection = new SqlConnection(database.GetConnectionString(false)))
            using (var command = new SqlCommand("EXEC master.dbo.xp_fileexist @path", connection))
            {
                command.Parameters.AddWithValue("@path", database.DefaultPath);
                connection.Open();
                // An empty result gives false rather than an exception.
                using (var reader = command.ExecuteReader())
                    return reader.Read() && reader.GetInt32(1) == 1;
            }
        }

        /// <summary>
        /// The sub folders of DefaultPath as the SQL Server machine sees them.
        /// </summary>
        public static List<AutocompleteInformation> GetDirectories(Database database, ref IServiceSettings settings)
        {
            var result = new List<AutocompleteInformation>();
            // xp_dirtree with depth 1 and file flag 0 lists only the immediate sub folders, one
            // name per row; each name is joined back to DefaultPath, so D:\Data with a row Logs
            // gives D:\Data\Logs.
            using (var connection = new SqlConnection(database.GetConnectionString(false)))
            using (var command = new SqlCommand("EXEC master.sys.xp_dirtree @path, 1, 0", connection))
            {
                command.Parameters.AddWithValue("@path", database.DefaultPath);
                connection.Open();
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                        result.Add(new AutocompleteInformation { Value = System.IO.Path.Combine(database.DefaultPath, reader.GetString(0)), Description = "Folder" });
                }
            }

            return result;
        }

        public static List<AutocompleteInformation> GetFixedDrives(Database database, ref IServiceSettings settings)
        {
            var result = new List<AutocompleteInformation>();
            // xp_fixeddrives answers one row per fixed drive with the letter and the free space in
            // MB, so a row C, 2048 becomes C:\ with "Available space: 2048 MB".
            using (var connection = new SqlConnection(database.GetConnectionString(false)))
            using (var command = new SqlCommand("EXEC master.dbo.xp_fixeddrives", connection))
            {
                connection.Open();
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                        result.Add(new AutocompleteInformation { Value = reader.GetString(0) + @":\", Description = $"Available space: {reader.GetInt32(1)} MB" });
                }
            }

            return result;
        }

        public static AvailabilityGroup GetAlwaysOnAvailabilityGroup(Database database)
        {
            return new MicrosoftSqlServerManager(database.GetConnectionString(false)).GetAvailabilityGroup();
        }

        public static List<ArtifactInformation> GetAllInformation(Database database)
        {
            // This uses the parameterless overload, unlike the false used elsewhere; IsAlive comes
            // from TestConnection, which opens its own separate connection, and the list always
            // holds exactly one entry.
            var connectionString = database.GetConnectionString();
            return new List<ArtifactInformation>
            {
                new ArtifactInformation { IsAlive = TestConnection(database), Information = IMDatabase.Information(connectionString, database.Server, database.Name) }
            };
        }

        public static bool IsRequirementsFulfilled(Database database, out string missingLinkedServer)
        {
            // The lookup in sys.servers is by name only.
            var exists = Scalar(database, "SELECT 1 FROM sys.servers WHERE name = @name", ("@name", GallerelCoreLinkedServer)) != null;
            // missingLinkedServer names the linked server only when it is absent and is null
            // otherwise.
            missingLinkedServer = exists ? null : GallerelCoreLinkedServer;
            return exists;
        }

        /// <summary>
        /// Adds the linked server to the database's own server when it is missing.
        /// </summary>
        public static void SetLinkedServerForGallerelCore(Database database)
        {
            // The early return keeps a repeated call from asking sp_addlinkedserver to add a name
            // that already exists.
            if (IsRequirementsFulfilled(database, out _))
                return;
            using (var connection = new SqlConnection(database.GetConnectionString(false)))
            using (var command = new SqlCommand("master.dbo.sp_addlinkedserver", connection) { CommandType = CommandType.StoredProcedure })
            {
                command.Parameters.AddWithValue("@server", GallerelCoreLinkedServer);
                command.Parameters.AddWithValue("@srvproduct", string.Empty);
                // The linked server points at database.Server itself through the MSOLEDBSQL
                // provider.
                command.Parameters.AddWithValue("@provider", "MSOLEDBSQL");
                command.Parameters.AddWithValue("@datasrc", database.Server);
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The configuration database's active log database must answer before the configuration database is updated.
        /// </summary>
        public static bool IsActiveLogDatabasesAvailable(Database database, out LogDatabase missingLogDatabase)
        {
            // The manager is built from the parameterless connection string and the Windows
            // account the process runs as.
            var manager = new LogDatabasesManager(database.GetConnectionString(), Environment.UserName);
            var active = manager.SelectActiveLogDatabase();
            // No active log database counts as available, so missingLogDatabase stays null and the
            // method answers true; only an active one that IsAvailable rejects is reported.
            missingLogDatabase = active == null || manager.IsAvailable(active) ? null : active;
            return missingLogDatabase == null;
        }

        /// <summary>
        /// Connection strings the update writes are encrypted and trust the server's certificate.
        /// </summary>
        public static string SetSqlConnectionSecurityProperties(string connectionString, bool encrypt, bool trustServerCertificate)
        {
            // Both flags are overwritten as given and the other keys are kept; the string is
            // rebuilt by the builder, so key order and spelling can differ from the input.
            var builder = new SqlConnectionStringBuilder(connectionString) { Encrypt = encrypt, TrustServerCertificate = trustServerCertificate };
            return builder.ConnectionString;
        }

        /// <summary>
        /// Deploys (creates or upgrades) the database from the dacpac; in an availability group the new database
        /// is added to the group. The deploy messages come back in result.
        /// </summary>
        public static bool DeployDatabase(AvailabilityGroup availabilityGroup, Database database, string dacFilePath, bool databaseExists, out string result)
        {
            var messages = new List<string>();
            // The Message handler collects every deploy message while Deploy runs.
            var services = new DacServices(database.GetConnectionString(false));
            services.Message += (sender, e) => messages.Add(e.Message.ToString());
            using (var package = DacPackage.Load(dacFilePath))
            {
                // The third argument true lets Deploy upgrade an existing database;
                // BlockOnPossibleDataLoss false lets schema changes that lose data go through, and
                // CreateNewDatabase false keeps an existing database instead of recreating it.
                services.Deploy(package, database.Name, true, new DacDeployOptions { BlockOnPossibleDataLoss = false, CreateNewDatabase = false });
            }

            // A database that existed before is not added to the group again; with no availability
            // group the step is skipped.
            if (availabilityGroup != null && !databaseExists)
                new MicrosoftSqlServerManager(database.GetConnectionString(false)).AvailabilityGroupAddDatabaseOnPrimary(availabilityGroup, database.Name);

            result = string.Join(Environment.NewLine, messages);
            // A failing deploy throws out of Deploy instead of answering false, and result is then
            // never assigned.
            return true;
        }

        private static object Scalar(Database database, string sql, params (string Name, object Value)[] parameters)
        {
            // Each parameter goes through AddWithValue, with null sent as DBNull.Value;
            // ExecuteScalar gives null for no row and DBNull for a NULL column, and both come back
            // as null.
            using (var connection = new SqlConnection(database.GetConnectionString(false)))
            using (var command = new SqlCommand(sql, connection))
            {
                foreach (var parameter in parameters)
                    command.Parameters.AddWithValue(parameter.Name, parameter.Value ?? DBNull.Value);
                connection.Open();
                var value = command.ExecuteScalar();
                return value == DBNull.Value ? null : value;
            }
        }
    }
}
