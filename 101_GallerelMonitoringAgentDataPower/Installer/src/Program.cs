/*
 * The DataPower agent's database installer. The agent's Core starts it from the host's folder with
 * /autoupdate=true, logs what it writes and its exit code. It reads the settings file that the
 * host's .exe.config beside it names, creates the database of MonitorAgentConnectionString when
 * it is missing, and the agent's tables (Sql/DataPower.sql) in it when they are missing. It exits
 * with 0 when the database is ready (or the update was declined) and 1 when it failed.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using Gallerel.Libraries.Service;
using Gallerel.MonitoringAgent.DataPower.Models.Settings;

namespace Gallerel.Installer.MonitoringAgent.DataPowerDatabase
{
    public class Program
    {
        private static int Main(string[] args)
        {
            Console.WriteLine(" DataPower Monitor Agent - Agent Database Installer");
            Console.WriteLine();

            // As the Dynamics CRM installer reads it: "/autoupdate=" in any case, quotes dropped; a
            // value that is not a bool leaves auto mode off.
            var isAutoInstall = false;
            foreach (var parameter in args)
            {
                if (parameter.ToLower().Contains("/autoupdate=") && bool.TryParse(parameter.Substring("/autoupdate=".Length).Replace("\"", ""), out var result))
                    isAutoInstall = result;
            }

            try
            {
                var builder = new SqlConnectionStringBuilder(ReadHostSettings().MonitorAgentConnectionString);
                var database = builder.InitialCatalog;
                Console.WriteLine(" Database {0} on SQL Server {1}", database, builder.DataSource);

                if (!isAutoInstall)
                {
                    Console.Write(" Create or update the database ? (Y / N): ");
                    if (Console.ReadLine()?.ToLower() != "y")
                    {
                        Console.WriteLine(" Database update skipped");
                        return 0;
                    }
                }

                builder.InitialCatalog = "master";
                using (var connection = new SqlConnection(builder.ConnectionString))
                {
                    connection.Open();
                    if (IsNull(Scalar(connection, "SELECT DB_ID(@database)", database)))
                    {
                        Console.WriteLine(" Create the database");
                        Scalar(connection, "DECLARE @sql nvarchar(max) = N'CREATE DATABASE ' + QUOTENAME(@database); EXEC (@sql);", database);
                    }
                }

                builder.InitialCatalog = database;
                using (var connection = new SqlConnection(builder.ConnectionString))
                {
                    connection.Open();
                    if (IsNull(Scalar(connection, "SELECT OBJECT_ID(N'dbo.DataPower', N'U')", null)))
                    {
                        Console.WriteLine(" Create the tables");
                        using (var reader = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("DataPower.sql")))
                            Scalar(connection, reader.ReadToEnd(), null);
                    }
                    else
                    {
                        Console.WriteLine(" The database is already in the latest version");
                    }
                }

                Console.WriteLine(" OK");
                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(" Failed! ({0})", ex.Message);
                return 1;
            }
        }

        /// <summary>
        /// The host's settings: the file that SettingsFile names in the host's .exe.config beside
        /// this installer (relative to the working directory, as the host reads it).
        /// </summary>
        private static SettingsModel ReadHostSettings()
        {
            var folder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var hostConfig = ConfigurationManager.OpenExeConfiguration(Path.Combine(folder, "Gallerel.MonitoringAgent.DataPowerHost.exe"));
            var settingsFile = hostConfig.AppSettings.Settings["SettingsFile"]?.Value ?? "Settings.json";

            using (var reader = new StreamReader(settingsFile))
                return ServiceApiBase.ReadSettings<SettingsModel>(reader);
        }

        private static object Scalar(SqlConnection connection, string sql, string database)
        {
            using (var command = new SqlCommand(sql, connection))
            {
                if (database != null)
                    command.Parameters.AddWithValue("@database", database);
                return command.ExecuteScalar();
            }
        }

        private static bool IsNull(object value) => value == null || value is DBNull;
    }
}
