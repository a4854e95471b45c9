/*
 * Boots the database monitoring service and migrates its saved settings. The constructor registers
 * partial managers for SQL Server, Azure SQL and PostgreSQL with one SourceManager. It then starts
 * a coordinator work item on a five-minute interval and hosts ServiceApi, stopping everything if
 * that host cannot start. RefreshToLatestVersion fills missing settings sections with defaults,
 * then steps the settings Version forward one release at a time, each step changing only what that
 * release introduced. Stop closes the web host and all work items, and ReadFromSettingsFile
 * returns the raw settings text from the path configured under SettingsFile.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;

using Gallerel.MonitoringAgent.Database.DAL;
using Gallerel.MonitoringAgent.Database.Helpers;
using Gallerel.MonitoringAgent.Database.Managers;
using Gallerel.MonitoringAgent.Database.Models;
using Gallerel.MonitoringAgent.Database.Models.Settings;
using Gallerel.MonitoringAgent.Database.Models.Settings.Comparers;
using Gallerel.MonitoringAgent.Database.Models.Settings.PostgreSql;
using Gallerel.MonitoringAgent.Database.Models.Settings.SqlServer;
using Gallerel.MonitoringAgent.Database.WorkerItems;

using Gallerel.Libraries.Agents;
using Gallerel.Libraries.Common.Gallerel;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.Time;
using Gallerel.Libraries.Service.Contracts;
using Npgsql;
using Microsoft.Data.SqlClient;

namespace Gallerel.MonitoringAgent.Database
{
    public class Core : MonitorAgentWorkItemControllerServiceCore
    {
        private readonly SourceManager _sourceManager;

        public Core(ref IServiceSettings settings, bool openWebServiceHost = true) : base(typeof(Core), ref settings)
        {
            LogInformation("Init");

            VerifyEnvironment();
            VerifyIfSettingsFileExists("SettingsFile");

            // The cast throws InvalidCastException unless _settings holds an
            // ExtendedServiceSettings.
            var workSettings = (ExtendedServiceSettings)_settings;


            var partialManagers = new List<IPartialManager>();

            // SourceManager is built before any manager exists because each manager's constructor
            // takes it; the managers are then appended to the list it was given.
            _sourceManager = new SourceManager(ref workSettings, partialManagers);

            // SQL Servers
            var sqlServerPartialManager = new SqlServerPartialManager(workSettings, _sourceManager);
            // The SQL Server manager is registered but not initialised here. CoordinatorWorkerItem
            // looks it up through SourceManager and calls Init with its own worker factory, so it
            // must be added before that work item is created.
            partialManagers.Add(sqlServerPartialManager);

            // Azure SQL
            var sqlDatabasePartialManager = new AzureSqlDatabasePartialManager(workSettings, _sourceManager);
            partialManagers.Add(sqlDatabasePartialManager);
            // Azure SQL and PostgreSQL managers are initialised straight from the settings lists,
            // with no worker factory.
            sqlDatabasePartialManager.Init(workSettings.AzureSqlDatabases);

            // PostgreSQL
            var postgreSqlPartialManager = new PostgreSqlPartialManager(workSettings, _sourceManager);
            partialManagers.Add(postgreSqlPartialManager);
            postgreSqlPartialManager.Init(workSettings.PostgreSqls);

            // Make sure we support all Windows versions.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            // The five-minute value becomes the coordinator's run interval, so SQL Server settings
            // are reloaded every 300000 ms.
            var fiveMinutesInMilliseconds = TimeHelper.SecondsToMilliseconds(300);
            var oneHourInMilliseconds = TimeHelper.SecondsToMilliseconds(3600);

            // Created only after all partial managers are registered, because its constructor
            // looks up the SQL Server manager.
            var coordinatorWorkItem = new CoordinatorWorkerItem(ref _sourceManager, fiveMinutesInMilliseconds, _currentUser, ref _settings);
            workItemController.AddWorkItem(coordinatorWorkItem);
            coordinatorWorkItem.Start(false);

            // A failure to build or host the API is logged and shuts down the coordinator and
            // other work items through Stop, instead of escaping the constructor.
            try
            {
                var serviceApi = new ServiceApi(ref _sourceManager, _version, ref _apiConnection, _currentUser, ref _settings);
                StartWebServiceHost(typeof(ServiceApi), serviceApi, openWebServiceHost);
            }
            catch (Exception e)
            {
                LogError("Could not start the service api", e);
                Stop();
            }
        }

        /// <summary>
        /// Mutates and returns the same instance, and a null settingsModel throws
        /// NullReferenceException at the first access. The null pass runs first so that later
        /// version steps can dereference Job, Lock, Agent, SSIS and SqlStatements without checks.
        /// </summary>
        public static SettingsModel RefreshToLatestVersion(SettingsModel settingsModel)
        {
            // ################################## NULL Check for, must haves. #####################
            if (settingsModel.Connections == null)
            {
                settingsModel.Connections = new List<SqlServerSettings>();
            }

            foreach (var currentConnection in settingsModel.Connections)
            {
                if (currentConnection.Job == null)
                {
                    currentConnection.Job = SqlServerJob.DefaultSettings();
                }

                if (currentConnection.Job.SpecificJobs == null)
                {
                    currentConnection.Job.SpecificJobs = new List<SqlServerSpecificJob>();
                }

                if (currentConnection.Lock == null)
                {
                    currentConnection.Lock = SqlServerLock.DefaultSettings();
                }

                if (currentConnection.Agent == null)
                {
                    currentConnection.Agent = SqlServerAgent.DefaultSettings();
                }

                if (currentConnection.Backup == null)
                {
                    currentConnection.Backup = SqlServerBackup.DefaultSettings();
                }

                if (currentConnection.SizeCheck == null)
                {
                    currentConnection.SizeCheck = SqlServerSizeCheck.DefaultSettings();
                }

                if (currentConnection.SSIS == null)
                {
                    currentConnection.SSIS = SSIS.DefaultSettings();
                }
                // Checked after the SSIS default so that a section loaded without its project list
                // still gets one.
                if (currentConnection.SSIS.SSISProjects == null)
                {
                    currentConnection.SSIS.SSISProjects = new List<SSISProject>();
                }

                if (currentConnection.SqlStatements == null)
                {
                    currentConnection.SqlStatements = new List<SqlStatement>();
                }
            }

            if (settingsModel.AzureSqlDatabases == null)
            {
                settingsModel.AzureSqlDatabases = new List<Models.Settings.AzureSqlDatabase.AzureSqlDatabaseSettings>();
            }

            foreach (var currentAzureSqlDatabase in settingsModel.AzureSqlDatabases)
            {
                if (currentAzureSqlDatabase.SqlStatements == null)
                {
                    currentAzureSqlDatabase.SqlStatements = new List<SqlStatement>();
                }
            }

            if (settingsModel.PostgreSqlDatabases == null)
            {
                settingsModel.PostgreSqlDatabases = new List<PostgreSqlSettings>();
            }

            foreach (var currentPostgreSqlDatabase in settingsModel.PostgreSqlDatabases)
            {
                if (currentPostgreSqlDatabase.SqlStatements == null)
                {
                    currentPostgreSqlDatabase.SqlStatements = new List<SqlStatement>();
                }
            }


            // ################################## Version moves #####################

            // Version 1.0 to 1.1
            if (string.Compare(settingsModel.Version, "1.0") == 0)
            {
                // Each step tests the value the previous step just wrote, so the chain cascades. A
                // model at 1.0 passes every step below and ends at 2.1, while a model at 1.6
                // starts with the 1.6 step. A Version that is none of these strings, such as 3.0,
                // matches no step.
                settingsModel.Version = "1.1";
            }

            // Version 1.1 to 1.2
            if (string.Compare(settingsModel.Version, "1.1") == 0)
            {
                settingsModel.Version = "1.2";

                foreach (var currentConnection in settingsModel.Connections)
                {
                    // Replaces any SSIS section read from file with defaults, including one the
                    // null pass filled in.
                    currentConnection.SSIS = SSIS.DefaultSettings();
                }
            }

            // Version 1.2 to 1.3
            if (string.Compare(settingsModel.Version, "1.2") == 0)
            {
                settingsModel.Version = "1.3";

                foreach (var currentConnection in settingsModel.Connections)
                {
                    // Enabled is switched on for every SQL Server and Azure SQL entry that
                    // predates the flag; PostgreSQL entries are not touched in this step.
                    currentConnection.Enabled = true;
                }

                foreach (var currentConnection in settingsModel.AzureSqlDatabases)
                {
                    currentConnection.Enabled = true;
                }
            }

            // Version 1.3 to 1.4
            if (string.Compare(settingsModel.Version, "1.3") == 0)
            {
                settingsModel.Version = "1.4";
            }

            // Version 1.4 to 1.5
            if (string.Compare(settingsModel.Version, "1.4") == 0)
            {
                settingsModel.Version = "1.5";

                foreach (var currentConnection in settingsModel.Connections)
                {
                    foreach (var currentSSIS in currentConnection.SSIS.SSISProjects)
                    {
                        currentSSIS.Enabled = true;
                    }
                }
            }

            // Version 1.5 to 1.6
            if (string.Compare(settingsModel.Version, "1.5") == 0)
            {
                settingsModel.Version = "1.6";

                foreach (var currentConnection in settingsModel.AzureSqlDatabases)
                {
                    foreach (var currentSqlStatement in currentConnection.SqlStatements)
                    {
                        currentSqlStatement.Enabled = true;
                    }
                }

                foreach (var currentConnection in settingsModel.PostgreSqlDatabases)
                {
                    foreach (var currentSqlStatement in currentConnection.SqlStatements)
                    {
                        currentSqlStatement.Enabled = true;
                    }
                }

                foreach (var currentConnection in settingsModel.Connections)
                {
                    foreach (var currentSqlStatement in currentConnection.SqlStatements)
                    {
                        currentSqlStatement.Enabled = true;
                    }
                }
            }

            // Version 1.6 to 1.7
            if (string.Compare(settingsModel.Version, "1.6") == 0)
            {
                settingsModel.Version = "1.7";
            }

            // Version 1.7 to 1.8
            if (string.Compare(settingsModel.Version, "1.7") == 0)
            {
                settingsModel.Version = "1.8";

                foreach (var currentConnection in settingsModel.Connections)
                {
                    // Lock and Agent are non-null here because the null pass above filled them
                    // with defaults.
                    currentConnection.Lock.Enabled = true;
                    currentConnection.Agent.Enabled = true;
                }

                foreach (var currentConnection in settingsModel.PostgreSqlDatabases)
                {
                    try
                    {
                        // Parses the existing PostgreSQL string and forces pooling, a minimum pool
                        // of 0 and required SSL. A string that Npgsql cannot parse is left
                        // unchanged because the exception is swallowed.
                        var builder = new NpgsqlConnectionStringBuilder((string)currentConnection.ConnectionString)
                        {
                            Pooling = true,
                            MinPoolSize = 0,
                            SslMode = SslMode.Require
                        };
                        currentConnection.ConnectionString = builder.ToString();
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            if (settingsModel.AzureSqlDatabases == null)
            {
                settingsModel.AzureSqlDatabases = new List<Models.Settings.AzureSqlDatabase.AzureSqlDatabaseSettings>();
            }



            // Version 1.8 to 1.9
            if (string.Compare(settingsModel.Version, "1.8") == 0)
            {
                settingsModel.Version = "1.9";

            }



            // Version 1.9 to 2.0
            if (Strings.Compare(settingsModel.Version, "1.9"))
            {
                // Only non-empty SQL Server connection strings are rewritten, and the option
                // checks look at the lowercased original text, so an explicit setting is kept.
                // Example: 'Server=db;Encrypt=False' contains 'encrypt=' and keeps its Encrypt
                // value, but it lacks 'trustservercertificate' and gains
                // TrustServerCertificate=True.
                foreach (var currentConnection in settingsModel.Connections)
                {
                    if (!string.IsNullOrEmpty((string)currentConnection.ConnectionString))
                    {
                        try
                        {
                            string currentConnectionString = currentConnection.ConnectionString.Value;

                            var builder = new SqlConnectionStringBuilder(currentConnectionString);
                            if (builder != null)
                            {
                                if (!currentConnectionString.ToLower().Contains("trustservercertificate"))
                                {
                                    // Trust the server certificate
                                    builder.TrustServerCertificate = true;
                                }

                                // Encrypt communication
                                if (!currentConnectionString.ToLower().Contains("encrypt =") && !currentConnectionString.ToLower().Contains("encrypt="))
                                {
                                    builder.Encrypt = true;
                                }

                                currentConnection.ConnectionString = builder.ConnectionString;
                            }
                        }
                        catch (Exception ex)
                        {
                            // A string that SqlConnectionStringBuilder rejects stays as it was.
                            // The error is printed only when running interactively, and the
                            // version still advances to 2.0.
                            if (Environment.UserInteractive)
                            {
                                ConsoleApp.WriteLine("Unhandled exception thrown: " + ex.Message, ConsoleColor.Red);
                            }
                        }
                    }
                }

                settingsModel.Version = "2.0";

            }

            // Blanks the per-statement user name, password and connection string for SQL Server
            // statements only; Azure SQL and PostgreSQL statements keep theirs.
            if (settingsModel.Version == "2.0")
            {
                // Remove unsecure user credentials & Connection string.
                foreach (var connectionSetting in settingsModel.Connections)
                {
                    foreach (var sqlStatement in connectionSetting.SqlStatements)
                    {
                        sqlStatement.UserName = string.Empty;
                        sqlStatement.Password = string.Empty;
                        sqlStatement.ConnectionString = string.Empty;
                    }
                }

                settingsModel.Version = "2.1";
            }

            return settingsModel;
        }

        public void Stop()
        {
            // Setting the host to null makes a second Stop skip Close and go straight to stopping
            // the work items.
            if (_webServiceHost != null)
            {
                _webServiceHost.Close();
                _webServiceHost = null;
            }

            workItemController.StopAll();
        }

        /// <summary>
        /// Reads the whole file named by the SettingsFile app setting. If the key is absent, the
        /// indexer returns null and ToString throws NullReferenceException.
        /// </summary>
        protected static string ReadFromSettingsFile()
        {
            string settingsJson;
            using (StreamReader sr = new StreamReader(ConfigurationManager.AppSettings["SettingsFile"].ToString()))
            {
                settingsJson = sr.ReadToEnd();
                sr.Close();
            }

            return settingsJson;
        }
    }
}
