/*
 * Installs or upgrades an agent monitoring database from a dacpac that sits beside the executable,
 * as an interactive or unattended console step. Main first copies the SettingsFile key from the
 * host executable's config into this process, then loads the JSON settings, parses an optional
 * /autoupdate switch and takes server and database from the monitor connection string. It then
 * tests the server connection, checks whether the database exists and compares the deployed
 * version with the file's version. Depending on the result it updates, installs or reports the
 * database as current, and it asks the user first unless auto-update is on. InstallDatabase and
 * UpdateDatabase locate SqlPackage and deploy the same dacpac with the same variables, differing
 * only in their messages.
 */
using Gallerel.Libraries.Common.Gallerel;
using Gallerel.Libraries.Common.Sql;
using Gallerel.Libraries.Service;
using System;
using System.Configuration;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Reflection;
using Gallerel.DatabaseInstaller.AzureLogicApps.Helpers;
using Gallerel.Agent.AzureLogicApps.Models;

namespace Gallerel.DatabaseInstaller.AzureLogicApps
{
    public class Program
    {
        /// <summary>
        /// The host config is read before ReadFromSettingsFileJson runs, so the copied SettingsFile
        /// key is already in this process's app settings when the settings are loaded. Auto-update
        /// mode prints the prompts but reads no input, skips the final key wait, and throws instead
        /// of installing a missing database.
        /// </summary>
        private static void Main(string[] args)
        {
            ConsoleApp.WriteLogo();
            ConsoleApp.WriteLine(" Gallerel Agent - Azure Logic Apps", ConsoleColor.Green);

            // Read Config from Gallerel.Agent.AzureLogicAppsHost.exe.config
            ReadConfigFromAzureLogicAppsHost();

            // Read settings from program settings file
            var appSettings = ServiceApiBase.ReadFromSettingsFileJson<SettingsModel>();

            // Both stay null unless the connection string holds both a server and a database key;
            // they are then passed to the checks as they are.
            string server = null;
            string database = null;

            // Prompts are answered by the user unless an argument sets this to true.
            var autoUpdate = false;

            if (args != null && args.Count() > 0)
            {
                // The match is case-insensitive because each argument is lowered before the
                // search, but the value is cut from the original argument. Example:
                // /AutoUpdate="true" contains the token, Substring(12) yields "true" in quotes,
                // the quotes are stripped and TryParse gives true.
                var token = "/autoupdate=";
                var length = token.Length;

                foreach (var arg in args)
                {
                    bool autoupdateSwitch;
                    // Values that do not parse as a bool leave autoUpdate unchanged, and when
                    // several switches parse the last one wins.
                    if (arg.ToLower().Contains(token) && bool.TryParse(arg.Substring(length).Replace("\"", ""), out autoupdateSwitch))
                        autoUpdate = autoupdateSwitch;
                }
            }

            Console.WriteLine(" This Agent requires a Gallerel Agent monitoring database to be fully operational.");
            Console.WriteLine();


            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine("\tConnection String: {0}", appSettings.MonitorAgentConnectionString);
            Console.WriteLine();
            Console.ForegroundColor = ConsoleColor.Gray;

            Console.WriteLine(" You must use SqlPackage.exe version 161 or later and the following parameters will be used to install or update the database. If these does not match your user preference, abort session and change the values accordingly in the Settings.json file. Then, restart this application.");
            Console.WriteLine();
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine("\tSourceEncryptConnection: {0}", appSettings.SourceEncryptConnection);
            Console.WriteLine("\tSourceTrustServerCertificate: {0}", appSettings.SourceTrustServerCertificate);
            Console.WriteLine("\tTargetEncryptConnection: {0}", appSettings.TargetEncryptConnection);
            Console.WriteLine("\tTargetTrustServerCertificate: {0}", appSettings.TargetTrustServerCertificate);
            Console.ForegroundColor = ConsoleColor.Gray;
            Console.WriteLine();

            // The generic builder only splits the string into keys, looked up without regard to
            // case; synonyms such as Data Source are not mapped to server here.
            var connectionStringBuilder =
                new DbConnectionStringBuilder
                {
                    ConnectionString = appSettings.MonitorAgentConnectionString,
                };

            // The manager gets the full connection string and is used only to read the version of
            // the deployed dacpac.
            var manager = new MicrosoftSqlServerManager(connectionStringBuilder.ConnectionString);

            if (connectionStringBuilder.TryGetValue("server", out object serverFromConnectionString) && connectionStringBuilder.TryGetValue("database", out object databaseFromConnectionString))
            {
                server = (string)serverFromConnectionString;
                database = (string)databaseFromConnectionString;
            }

            // Get executing path
            var path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            // The dacpac must be next to the executable; its version is read and printed before
            // any server is contacted.
            path = Path.Combine(path, "Gallerel_Agent_AzureLogicApps.dacpac");

            var dacpacVersion = DatabaseHelper.GetVersionOfDacPac(path);

            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine(string.Format("\tDACPAC: '{0}'", dacpacVersion));
            Console.ForegroundColor = ConsoleColor.Gray;

            // Check connection to SQL Server
            if (CheckServerConnection(server, appSettings.TargetTrustServerCertificate))
            {
                // Check if database exists
                if (CheckIfDatabaseExists(server, database, appSettings.TargetTrustServerCertificate))
                {
                    var serverVersion = manager.GetVersionOfDeployedDacPac(database);

                    if (serverVersion == null)
                    {
                        Console.WriteLine(" Unknown version of the current database. (Database: 0.0.0.0, File: {0})",
                            dacpacVersion);
                        Console.Write(" Update database on server ? (Y / N): ");

                        // With auto-update on, the prompt text is still written but the update
                        // starts without reading an answer.
                        if (autoUpdate)
                        {
                            UpdateDatabase(server, database, path, appSettings.SourceEncryptConnection, appSettings.SourceTrustServerCertificate, appSettings.TargetEncryptConnection, appSettings.TargetTrustServerCertificate);
                        }
                        else
                        {
                            // Any answer other than y, in either case, aborts without touching the
                            // database.
                            if (Console.ReadLine().ToLower() == "y")
                            {
                                UpdateDatabase(server, database, path, appSettings.SourceEncryptConnection, appSettings.SourceTrustServerCertificate, appSettings.TargetEncryptConnection, appSettings.TargetTrustServerCertificate);
                            }
                            else
                            {
                                Console.ForegroundColor = ConsoleColor.Red;
                                Console.WriteLine(" User aborted operation. No database was updated.");
                                Console.ForegroundColor = ConsoleColor.Gray;
                            }
                        }
                    }
                    else
                    {
                        if (serverVersion < dacpacVersion)
                        {
                            Console.ForegroundColor = ConsoleColor.Yellow;
                            Console.WriteLine("\tDatabase: '{0}', File: '{1}')", serverVersion, dacpacVersion);
                            Console.ForegroundColor = ConsoleColor.Gray;
                            Console.Write(" Update database on server ? (Y / N): ");

                            if (autoUpdate)
                            {
                                UpdateDatabase(server, database, path, appSettings.SourceEncryptConnection, appSettings.SourceTrustServerCertificate, appSettings.TargetEncryptConnection, appSettings.TargetTrustServerCertificate);
                            }
                            else
                            {
                                if (Console.ReadLine().ToLower() == "y")
                                {
                                    UpdateDatabase(server, database, path, appSettings.SourceEncryptConnection, appSettings.SourceTrustServerCertificate, appSettings.TargetEncryptConnection, appSettings.TargetTrustServerCertificate);
                                }
                                else
                                {
                                    Console.ForegroundColor = ConsoleColor.Red;
                                    Console.WriteLine(" User aborted operation. No database was updated.");
                                    Console.ForegroundColor = ConsoleColor.Gray;
                                }
                            }
                        }
                        else
                        {
                            Console.Write(string.Format(" The database is already in the latest version: '{0}'",
                                serverVersion));
                            ConsoleApp.WriteOK(ConsoleColor.Green);
                        }
                    }
                }
                else
                {
                    // Installing a new database needs an answer from a user, so an unattended run
                    // stops here with an exception and never reaches the closing message.
                    if (autoUpdate == true)
                        throw new Exception("Can not install database on server, this must be done manually");

                    Console.Write(" Install database: '" + database + "' on server: '" + server + "' ? (Y / N): ");
                    if (Console.ReadLine().ToLower() == "y")
                    {
                        InstallDatabase(server, database, path, appSettings.SourceEncryptConnection, appSettings.SourceTrustServerCertificate, appSettings.TargetEncryptConnection, appSettings.TargetTrustServerCertificate);
                    }
                    else
                    {
                        Console.ForegroundColor = ConsoleColor.Red;
                        Console.WriteLine(" User aborted operation. No database was installed.");
                        Console.ForegroundColor = ConsoleColor.Gray;
                    }
                }
            }

            // Reached after every branch, including a failed connection check, whose failure
            // message was already printed.
            Console.WriteLine();
            Console.WriteLine(" All done, press any key to quit");

            // Only interactive runs wait for a key, so unattended runs exit on their own.
            if (autoUpdate == false)
                Console.ReadKey(true);

            Console.ForegroundColor = ConsoleColor.Gray;
        }

        /// <summary>
        /// Looks for SqlPackage with FindSqlPackage and returns without deploying if no path comes
        /// back. Otherwise it prints whatever DeployWithSqlPackage returns, passing the three
        /// CustomPath variables as the literal text null.
        /// </summary>
        private static void InstallDatabase(string server, string database, string path, bool sourceEncryptConnection, bool sourceTrustServerCertificate, bool targetEncryptConnection, bool targetTrustServerCertificate)
        {
            var sqlPackageFile = DatabaseHelper.FindSqlPackage("localhost", 200);

            if (string.IsNullOrWhiteSpace(sqlPackageFile))
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine(@" Can not find sqlpackage.exe on this server, please download and install. https://aka.ms/dacfx-msi");
                Console.ForegroundColor = ConsoleColor.Gray;

                return;
            }

            Console.WriteLine(" Installing the database...");
            Console.WriteLine(DatabaseHelper.DeployWithSqlPackage(sqlPackageFile, database, server, path, sourceEncryptConnection, sourceTrustServerCertificate, targetEncryptConnection, targetTrustServerCertificate, "/v:CustomPathData=\"null\" /v:CustomPathImagedata=\"null\" /v:CustomPathIndex=\"null\""));
        }

        /// <summary>
        /// Opens the host executable's config by its path next to this assembly and copies its
        /// SettingsFile value into this process's app settings. Any failure prints the path that
        /// was tried and is rethrown, which ends Main before the settings are read.
        /// </summary>
        private static void ReadConfigFromAzureLogicAppsHost()
        {
            var exeName = "Gallerel.Agent.AzureLogicAppsHost.exe";
            var path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            path = Path.Combine(path, exeName);
            try
            {
                // Read the path to the Settings.json file from the host's config
                var configuration = ConfigurationManager.OpenExeConfiguration(path);

                // Then copy the SettingsFile key into the current config.
                foreach (KeyValueConfigurationElement setting in configuration.AppSettings.Settings)
                {
                    // The value is set only when it differs from the current one, and the loop
                    // stops at the first such match.
                    if (setting.Key == "SettingsFile" && ConfigurationManager.AppSettings["SettingsFile"] != setting.Value)
                    {
                        ConfigurationManager.AppSettings.Set("SettingsFile", setting.Value);
                        break;
                    }
                }
            }
            catch (Exception)
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine(" Failed to find file '" + exeName + "' in path '" + path + "'");
                Console.ForegroundColor = ConsoleColor.Gray;
                throw;
            }
        }

        /// <summary>
        /// Same steps as InstallDatabase; only the printed message differs, and the same deploy
        /// call brings an existing database to the dacpac's schema.
        /// </summary>
        private static void UpdateDatabase(string server, string database, string path, bool sourceEncryptConnection, bool sourceTrustServerCertificate, bool targetEncryptConnection, bool targetTrustServerCertificate)
        {
            var sqlPackageFile = DatabaseHelper.FindSqlPackage("localhost", 200);

            if (string.IsNullOrWhiteSpace(sqlPackageFile))
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine(@" Can not find SqlPackage.exe on this server, please download and install. https://aka.ms/dacfx-msi");
                Console.ForegroundColor = ConsoleColor.Gray;

                return;
            }

            Console.WriteLine(" Upgrading the database ...");

            Console.WriteLine(DatabaseHelper.DeployWithSqlPackage(sqlPackageFile, database, server, path, sourceEncryptConnection, sourceTrustServerCertificate, targetEncryptConnection, targetTrustServerCertificate, "/v:CustomPathData=\"null\" /v:CustomPathImagedata=\"null\" /v:CustomPathIndex=\"null\""));
        }

        /// <summary>
        /// Writes the progress text on one line and returns DatabaseHelper.Exists, printing Yes or
        /// No. An exception is reported and treated as not existing, which sends Main into the
        /// install prompt, or into the exception in auto-update mode.
        /// </summary>
        private static bool CheckIfDatabaseExists(string server, string database, bool trustServerCertificate)
        {
            Console.Write(" Checking if database ");
            Console.ForegroundColor = ConsoleColor.White;
            Console.Write("{0}", database);
            Console.ForegroundColor = ConsoleColor.Gray;
            Console.Write(" exists ...");

            try
            {
                var success = DatabaseHelper.Exists(server, database, trustServerCertificate);

                if (success)
                {
                    Console.ForegroundColor = ConsoleColor.Green;
                    Console.WriteLine(" Yes");
                }
                else
                {
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine(" No");
                }
                Console.ForegroundColor = ConsoleColor.Gray;

                return success;
            }
            catch (Exception exception)
            {
                ConsoleApp.WriteFailed(exception.Message);
            }

            return false;
        }

        /// <summary>
        /// Success means DatabaseTestConnection returned without throwing. On any exception the
        /// message is printed and false is returned, so Main skips all database work and goes
        /// straight to the closing message.
        /// </summary>
        private static bool CheckServerConnection(string server, bool trustServerCertificate)
        {
            Console.Write(" Checking the connection with SQL Server: ");
            Console.ForegroundColor = ConsoleColor.White;
            Console.Write("{0}", server);
            Console.ForegroundColor = ConsoleColor.Gray;
            Console.Write(" ...");

            try
            {
                DatabaseHelper.DatabaseTestConnection(server, trustServerCertificate);
                ConsoleApp.WriteOK(ConsoleColor.Green);
                Console.WriteLine();

                return true;
            }
            catch (Exception exception)
            {
                ConsoleApp.WriteFailed(exception.Message);
            }

            return false;
        }
    }
}
