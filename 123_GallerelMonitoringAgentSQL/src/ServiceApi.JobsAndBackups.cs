/*
 * Serves the edit and save actions for monitored SQL jobs and database backups. Each public method
 * first runs ValidateArgsAndConnection, reads the settings model from the settings JSON, turns the
 * application name into an id with GetApplicationIdFromName, and then scans the configured
 * connections for a specific job or backup that matches both the resource name and that id. The
 * edit methods return a view model holding either the matching entry or a new one filled from
 * connection-level defaults, plus a server/database pair and an application drop-down, rendered
 * with an embedded HTML template. SaveSqlBackup changes the settings model in place and writes it
 * back. Three private helpers look up a named SQL statement in plain, Azure or PostgreSQL
 * connections.
 */
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Models;
using Gallerel.MonitoringAgent.SQL.Contracts;
using Gallerel.MonitoringAgent.SQL.Helpers;
using Gallerel.MonitoringAgent.SQL.Models;
using Gallerel.MonitoringAgent.SQL.Models.Settings;
using Gallerel.MonitoringAgent.SQL.Models.ViewModels;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;

namespace Gallerel.MonitoringAgent.SQL
{
    public partial class ServiceApi : Gallerel.Libraries.Service.ServiceApiBase, ISQLContract
    {
        #region jobs

        /// <summary>
        /// Returns the edit form for one SQL job. An existing job is matched by exact job name and
        /// application id. Otherwise a new SpecificJob is built from the job defaults of the first
        /// connection whose Job.ApplicationId equals that id. resourceName is compared as passed
        /// in; only the copy inside ValidateArgsAndConnection is URL-decoded.
        /// </summary>
        public ApiCollection EditSqlJob(string resourceName, string categoryName, string applicationName)
        {
            // A non-null result is a finished bad-request or unauthorized response and is returned
            // unchanged.
            var potentialErrorCollection = ValidateArgsAndConnection(resourceName, categoryName, applicationName);
            if (potentialErrorCollection != null)
                return potentialErrorCollection;

            // The view model item is added before it is filled. Later steps set its fields through
            // the same reference, and the missing-application path clears the list to replace it.
            var collection = new Collection { Items = new List<Item>() };
            var executedAction = new ExecutedActionMessage { StatusOk = true };
            var vm = new SqlJobEditViewModel();
            collection.Items.Add(new Item { Data = vm });

            try
            {
                // Settings are read from the file on every call, so each request sees the current
                // saved configuration.
                var settingsModel = ReadFromSettingsFileJson<SettingsModel>();

                SpecificJob job = null;
                // An empty or unknown name gives -1; see GetApplicationIdFromName.
                var applicationId = GetApplicationIdFromName(applicationName, settingsModel);

                foreach (var connection in settingsModel.Connections)
                {
                    // GetApplicationIdFromName returns -1 for an unmatched name, so that is stopped
                    // here as well as 0. The check sits inside the
                    // loop, so it runs only if at least one connection exists.
                    if (applicationId == 0 || applicationId == -1)
                    {
                        executedAction.Message = "The SQL job must have an Application associated otherwise Control Center (Actions) cannot be used. Set an Application using 'Remote Configuration'";
                        executedAction.StatusOk = false;

                        collection.Items.Clear();
                        collection.Items.Add(new Item { Data = executedAction });
                        // The Exception template goes back with an Ok status, so the caller gets
                        // the message inside a normal response rather than as an error code.
                        collection.Template = GetTemplate("Exception");

                        return Response_Ok(collection);
                    }

                    // Connections without specific jobs are skipped, and the first connection
                    // holding a match wins.
                    if (connection.Job.SpecificJobs != null && connection.Job.SpecificJobs.Count > 0)
                    {
                        job = connection.Job.SpecificJobs.FirstOrDefault(sj => sj.JobName == resourceName && sj.ApplicationId == applicationId);

                        if (job != null)
                        {
                            // IsNew false marks the job as already configured for the form.
                            job.IsNew = false;
                            // DataSource and InitialCatalog supply the server and database shown
                            // in the form, e.g. 'Data Source=db1;Initial Catalog=Sales' gives
                            // Server db1 and Database Sales.
                            var connectionStringBuilder = new SqlConnectionStringBuilder(connection.ConnectionString);
                            vm.DatabaseConnection = new DatabaseConnection { Server = connectionStringBuilder.DataSource, Database = connectionStringBuilder.InitialCatalog };

                            break;
                        }
                    }
                }

                // allowNoApplication is false, so the list holds only configured applications,
                // with the current id marked selected.
                vm.Applications = CreateViewModelApplicationsList(settingsModel, applicationId, false);

                if (job != null)
                {
                    var helper = new SqlSourceHelper(ref _settings);
                    // The lookup matches the connection whose specific job list holds the job
                    // found by the loop.
                    var connection = settingsModel.Connections.FirstOrDefault(c => c.Job.SpecificJobs != null && c.Job.SpecificJobs.Contains(job));
                    // Any exception from the helper ends in the 500 response below.
                    job.SQLDescription = helper.JobDescription(connection, job.JobName);
                    vm.Job = job;
                }
                else
                {
                    // First throws when no connection has Job.ApplicationId equal to the id; the
                    // catch turns that into a 500.
                    var connection = settingsModel.Connections.Where(c => c.Job.ApplicationId == applicationId).First();
                    var connectionStringBuilder = new SqlConnectionStringBuilder(connection.ConnectionString);
                    vm.DatabaseConnection = new DatabaseConnection { Server = connectionStringBuilder.DataSource, Database = connectionStringBuilder.InitialCatalog };

                    // temp is the Job section of the same first matching connection, so the new
                    // job inherits its warning, error and duration limits, while ExpectedState
                    // starts as true.
                    var temp = settingsModel.Connections.Where(c => c.Job.ApplicationId == applicationId).Select(c => c.Job).FirstOrDefault();

                    vm.Job = new SpecificJob
                    {
                        ApplicationId = temp.ApplicationId,
                        JobName = resourceName,
                        Description = "",
                        ExpectedState = true,
                        WarningTimeSpan = temp.WarningTimeSpan,
                        ErrorTimeSpan = temp.ErrorTimeSpan,

                        DurationWarning = temp.DurationWarning,
                        DurationError = temp.DurationError
                    };
                }
            }
            catch (Exception ex)
            {
                // The exception text is appended to the message so the caller sees the cause.
                var message = $"Action failed for resource '{resourceName}'.\r\n{ex.Message}";
                return Response_InternalServerError("500", "Exception", message, null);
            }

            // Reached only when the try block completes, so the SqlJobEdit template is used only
            // for a filled view model.
            collection.Template = GetTemplate("SqlJobEdit");
            return Response_Ok(collection);
        }

        #endregion jobs

        #region  Backup

        /// <summary>
        /// Returns the edit form for a database backup. An existing SpecificBackup is matched by
        /// database name and application id. Otherwise the first connection whose
        /// Backup.ApplicationId equals that id supplies defaults. Unlike EditSqlJob, the last
        /// backup time is read in both cases and IsNew is set on the view model.
        /// </summary>
        public ApiCollection EditSqlBackup(string resourceName, string categoryName, string applicationName)
        {
            var potentialErrorCollection = ValidateArgsAndConnection(resourceName, categoryName, applicationName);
            if (potentialErrorCollection != null)
                return potentialErrorCollection;

            var collection = new Collection { Items = new List<Item>() };
            var executedAction = new ExecutedActionMessage { StatusOk = true };
            var vm = new SqlBackupEditViewmodel();
            collection.Items.Add(new Item { Data = vm });

            try
            {
                var settingsModel = ReadFromSettingsFileJson<SettingsModel>();
                // The helper is made up front because BackUp is called on both the existing and
                // the new path.
                var helper = new SqlSourceHelper(ref _settings);

                SpecificBackup backup = null;
                var applicationId = GetApplicationIdFromName(applicationName, settingsModel);
                // Holds the connection the backup was found in, so the server, database and backup
                // time come from that same connection.
                Connection connection = null;

                foreach (var conn in settingsModel.Connections)
                {
                    // As in EditSqlJob, an id of 0 or -1 from an unmatched name stops here.
                    // With no connections the check never runs.
                    if (applicationId == 0 || applicationId == -1)
                    {
                        executedAction.Message = "The SQL Backup must have an Application defined and used in order for control center configuration. Set an Application using the Remote Configuration.";
                        executedAction.StatusOk = false;

                        collection.Items.Clear();
                        collection.Items.Add(new Item { Data = executedAction });
                        collection.Template = GetTemplate("Exception");

                        return Response_Ok(collection);
                    }

                    if (conn.Backup.SpecificBackups != null && conn.Backup.SpecificBackups.Count > 0)
                    {
                        backup = conn.Backup.SpecificBackups.FirstOrDefault(sb => sb.DatabaseName == resourceName && sb.ApplicationId == applicationId);

                        if (backup != null)
                        {
                            connection = conn;
                            break;
                        }
                    }
                }

                vm.Applications = CreateViewModelApplicationsList(settingsModel, applicationId, false);

                if (backup == null)
                {
                    // FirstOrDefault gives null when no connection's Backup.ApplicationId matches;
                    // reading its connection string below then throws, which ends in the 500
                    // response.
                    connection = settingsModel.Connections.FirstOrDefault(c => c.Backup.ApplicationId == applicationId);
                }

                var connectionStringBuilder = new SqlConnectionStringBuilder(connection.ConnectionString);
                vm.DatabaseConnection = new DatabaseConnection { Server = connectionStringBuilder.DataSource, Database = connectionStringBuilder.InitialCatalog };
                // DateTime.MinValue is the value treated as no backup found.
                var lastBackup = helper.BackUp(resourceName, connection);

                if (lastBackup == DateTime.MinValue)
                {
                    vm.LastBackupTaken = "Missing backup";
                }
                else
                {
                    // The time is formatted with the culture stored in the settings.
                    vm.LastBackupTaken = Gallerel.Libraries.Common.Generic.DateTimes.ToFormattedDateTime(lastBackup, settingsModel.CultureInfo);
                }

                if (backup != null)
                {
                    vm.Backup = backup;
                    vm.IsNew = false;
                }
                else
                {
                    // Uses the same predicate as the connection lookup above, so the new backup
                    // inherits the error and warning spans of that connection's Backup section.
                    var temp = settingsModel.Connections.Where(c => c.Backup.ApplicationId == applicationId).Select(c => c.Backup).FirstOrDefault();

                    vm.Backup = new SpecificBackup
                    {
                        ApplicationId = temp.ApplicationId,
                        DatabaseName = resourceName,
                        Description = "",
                        ErrorTimeSpan = temp.ErrorTimeSpan,
                        WarningTimeSpan = temp.WarningTimeSpan
                    };

                    // IsNew true tells the form the backup is not yet in the settings.
                    vm.IsNew = true;
                }
            }
            catch (Exception ex)
            {
                // The message is stored on executedAction, but only the string itself goes into
                // the error response.
                executedAction.Message = $"Action failed for resource '{resourceName}'.\r\n{ex.Message}";
                executedAction.StatusOk = false;
                return Response_InternalServerError("500", "Exception", executedAction.Message, null);
            }

            collection.Template = GetTemplate("SqlBackupEdit");
            return Response_Ok(collection);
        }

        /// <summary>
        /// Adds or updates a SpecificBackup in the settings. applicationName names the current
        /// owner and drives the lookup, while applicationId is the id to store, so an update can
        /// move a backup to another application. The response is Ok with StatusOk true whether or
        /// not anything was saved.
        /// </summary>
        public ApiCollection SaveSqlBackup(string resourceName, string categoryName, string applicationName,
            int applicationId, string description, string warningTimeSpan, string errorTimeSpan)
        {
            var potentialErrorCollection = ValidateArgsAndConnection(resourceName, categoryName, applicationName);
            if (potentialErrorCollection != null)
                return potentialErrorCollection;

            var collection = new Collection { Items = new List<Item>() };
            var executedAction = new ExecutedActionMessage { StatusOk = true };
            collection.Items.Add(new Item { Data = executedAction });

            // The decoded values are local. ValidateArgsAndConnection decodes its own copies, so
            // resourceName, categoryName and applicationName are decoded here for the lookups below.
            resourceName = UrlEncodedToString(resourceName);
            categoryName = UrlEncodedToString(categoryName);
            applicationName = UrlEncodedToString(applicationName);
            description = UrlEncodedToString(description);
            // The decoded time spans stay strings and are stored on the backup as such.
            warningTimeSpan = UrlEncodedToTimeSpan(warningTimeSpan);
            errorTimeSpan = UrlEncodedToTimeSpan(errorTimeSpan);

            try
            {
                var settingsModel = ReadFromSettingsFileJson<SettingsModel>();
                SpecificBackup backup = null;
                // tempApplicationId is the id of the current application name. Only -1 is refused
                // below, so 0 passes here, unlike in the edit methods.
                var tempApplicationId = GetApplicationIdFromName(applicationName, settingsModel);

                foreach (var connection in settingsModel.Connections)
                {
                    // The check sits inside the loop, so with no connections it never runs and the
                    // method falls through to the new-backup path.
                    if (tempApplicationId == -1)
                    {
                        return Response_InternalServerError("500", "Application Id not defined.", "The SQL Backup must have an Application defined and used in order for control center configuration. Set an Application using the Remote Configuration.", null);
                    }

                    if (connection.Backup.SpecificBackups != null && connection.Backup.SpecificBackups.Count > 0)
                    {
                        backup = connection.Backup.SpecificBackups.FirstOrDefault(sb => sb.DatabaseName == resourceName && sb.ApplicationId == tempApplicationId);

                        if (backup != null)
                        {
                            break;
                        }
                    }
                }

                // Built from the posted values; on the new-backup path its time spans are replaced
                // before it is stored.
                var specificBackup = new SpecificBackup
                {
                    ApplicationId = applicationId,
                    DatabaseName = resourceName,
                    Description = description,
                    ErrorTimeSpan = errorTimeSpan,
                    WarningTimeSpan = warningTimeSpan
                };

                if (backup == null) // New backup
                {
                    // Exact, case-sensitive match against the decoded category name.
                    if (categoryName == "SQL Backups")
                    {
                        // A new backup goes to the first connection whose Backup.ApplicationId
                        // equals the current id. With no such connection, or any other category,
                        // nothing is saved.
                        var connection = settingsModel.Connections.Where(c => c.Backup.ApplicationId == tempApplicationId).FirstOrDefault();

                        if (connection != null)
                        {
                            // The posted time spans are overwritten by the connection's backup
                            // defaults, so a new backup starts with those defaults.
                            specificBackup.ErrorTimeSpan = connection.Backup.ErrorTimeSpan;
                            specificBackup.WarningTimeSpan = connection.Backup.WarningTimeSpan;
                            // A null SpecificBackups list is created before the backup is added.
                            if (connection.Backup.SpecificBackups == null)
                                connection.Backup.SpecificBackups = new List<SpecificBackup>();
                            connection.Backup.SpecificBackups.Add(specificBackup);
                            // The whole settings model is written and the cache cleared so later
                            // reads see the change.
                            SaveSettingsAndClearCache(settingsModel);
                        }
                    }
                }
                else
                {
                    // Unlike the first scan, this loop does not break: every connection holding a
                    // backup with the same name and current id is updated, and the settings are
                    // saved once per match.
                    foreach (var connection in settingsModel.Connections)
                    {
                        if (connection.Backup.SpecificBackups != null && connection.Backup.SpecificBackups.Count > 0)
                        {
                            backup = connection.Backup.SpecificBackups.FirstOrDefault(sb => sb.DatabaseName == resourceName && sb.ApplicationId == tempApplicationId);

                            if (backup != null)
                            {
                                // ApplicationId becomes the posted id, while later connections are
                                // still matched on tempApplicationId.
                                backup.ApplicationId = applicationId;
                                backup.Description = description;
                                backup.ErrorTimeSpan = errorTimeSpan;
                                backup.WarningTimeSpan = warningTimeSpan;
                                SaveSettingsAndClearCache(settingsModel);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                executedAction.Message = $"Action failed for resource '{resourceName}'.\r\n{ex.Message}";
                executedAction.StatusOk = false;
                return Response_InternalServerError("500", "Exception", executedAction.Message, null);
            }

            // The collection holds executedAction with StatusOk still true.
            return Response_Ok(collection);
        }

        #endregion  Backup

        /// <summary>
        /// Decodes local copies of the three names and checks them in order: resource name,
        /// category name, then authentication, so a missing argument yields a bad request before
        /// authentication is checked. applicationName is decoded but never checked. Returns null
        /// when every check passes, which callers read as go ahead.
        /// </summary>
        private ApiCollection ValidateArgsAndConnection(string resourceName, string categoryName, string applicationName)
        {
            applicationName = UrlEncodedToString(applicationName);
            categoryName = UrlEncodedToString(categoryName);
            resourceName = UrlEncodedToString(resourceName);

            if (string.IsNullOrEmpty(resourceName))
            {
                return Response_BadRequest("-1", "Argument for 'resourceName' is missing.", "The name of the resource must be provided.", null);
            }
            else if (string.IsNullOrEmpty(categoryName))
            {
                return Response_BadRequest("-1", "Argument for 'categoryName' is missing.", "The name of the category must be provided.", null);
            }
            else if (!IsAuthenticated())
            {
                return Response_Unauthorized();
            }

            // Everything is OK - no Error collection.
            return null;
        }

        /// <summary>
        /// The name must match an embedded resource under Templates, e.g. "SqlJobEdit" loads
        /// "Gallerel.MonitoringAgent.SQL.Templates.SqlJobEdit.html".
        /// </summary>
        private static Template GetTemplate(string name)
        {
            return Gallerel.Libraries.Common.Assemblies.EmbeddedResources.GetTemplate(
                $"Gallerel.MonitoringAgent.SQL.Templates.{name}.html",
                Assembly.GetAssembly(typeof(ServiceApi)));
        }

        /// <summary>
        /// Builds the application drop-down sorted by name, marking the entry whose id equals
        /// applicationId as selected. Example: applicationId 3 with applications B (3) and A (1)
        /// gives A then B, with B selected. With allowNoApplication, a '- No Application -' entry
        /// with value '0' comes first and is selected when applicationId is 0. A null Applications
        /// list makes OrderBy throw.
        /// </summary>
        private List<FormSelectValue> CreateViewModelApplicationsList(SettingsModel settingsModel, int applicationId, bool allowNoApplication)
        {
            var applications = new List<FormSelectValue>();

            if (allowNoApplication)
            {
                applications.Add(new FormSelectValue
                {
                    DisplayValue = "- No Application -",
                    Value = "0",
                    Title = "",
                    Attributes = applicationId == 0 ? "selected" : ""
                });
            }

            applications.AddRange(settingsModel.Applications.OrderBy(a => a.Name).Select(a => new FormSelectValue
            {
                DisplayValue = a.Name,
                Value = a.ApplicationId.ToString(),
                Title = a.Description,
                Attributes = a.ApplicationId == applicationId ? "selected" : ""
            }));

            return applications;
        }

        /// <summary>
        /// Searches plain SQL connections in order for a statement whose DisplayName equals
        /// resourceName. With a known id, only statements of that application match; with -1, only
        /// statements with ApplicationId 0 match. The first connection holding a match supplies the
        /// server and database through databaseConnection. With no match, null is returned and
        /// databaseConnection stays an empty DatabaseConnection.
        /// </summary>
        private static SqlStatement GetstatementFromConnection(string resourceName, SettingsModel settingsModel, int applicationId, out DatabaseConnection databaseConnection)
        {
            SqlStatement statement = null;
            databaseConnection = new DatabaseConnection();

            foreach (var connection in settingsModel.Connections)
            {
                // statement is overwritten on each pass, so the break below is what keeps a match.
                if (applicationId != -1)
                {
                    statement =
                        connection.SqlStatements.FirstOrDefault(
                            ss => ss.DisplayName == resourceName && ss.ApplicationId == applicationId);
                }
                else
                {
                    statement =
                        connection.SqlStatements.FirstOrDefault(
                            ss => ss.DisplayName == resourceName && ss.ApplicationId == 0);
                }

                if (statement != null)
                {
                    var connectionStringBuilder = new SqlConnectionStringBuilder(connection.ConnectionString);
                    databaseConnection = new DatabaseConnection
                    {
                        Server = connectionStringBuilder.DataSource,
                        Database = connectionStringBuilder.InitialCatalog
                    };
                    break;
                }
            }

            return statement;
        }

        /// <summary>
        /// Same search as GetstatementFromConnection, run over AzureSqlDatabases and parsing the
        /// connection string with SqlConnectionStringBuilder.
        /// </summary>
        private static SqlStatement GetstatementFromAzure(string resourceName, SettingsModel settingsModel, int applicationId, out DatabaseConnection databaseConnection)
        {
            SqlStatement statement = null;
            databaseConnection = new DatabaseConnection();

            foreach (var connection in settingsModel.AzureSqlDatabases)
            {
                if (applicationId != -1)
                {
                    statement =
                        connection.SqlStatements.FirstOrDefault(
                            ss => ss.DisplayName == resourceName && ss.ApplicationId == applicationId);
                }
                else
                {
                    statement =
                        connection.SqlStatements.FirstOrDefault(
                            ss => ss.DisplayName == resourceName && ss.ApplicationId == 0);
                }

                if (statement != null)
                {
                    var connectionStringBuilder = new SqlConnectionStringBuilder(connection.ConnectionString);
                    databaseConnection = new DatabaseConnection
                    {
                        Server = connectionStringBuilder.DataSource,
                        Database = connectionStringBuilder.InitialCatalog
                    };
                    break;
                }
            }

            return statement;
        }

        /// <summary>
        /// Same search, run over PostgreSqlDatabases. Here the connection string is split by hand
        /// rather than parsed by SqlConnectionStringBuilder.
        /// </summary>
        private static SqlStatement GetstatementFromPostgreSQL(string resourceName, SettingsModel settingsModel, int applicationId, out DatabaseConnection databaseConnection)
        {
            SqlStatement statement = null;
            databaseConnection = new DatabaseConnection();

            foreach (var connection in settingsModel.PostgreSqlDatabases)
            {
                if (applicationId != -1)
                {
                    statement =
                        connection.SqlStatements.FirstOrDefault(
                            ss => ss.DisplayName == resourceName && ss.ApplicationId == applicationId);
                }
                else
                {
                    statement =
                        connection.SqlStatements.FirstOrDefault(
                            ss => ss.DisplayName == resourceName && ss.ApplicationId == 0);
                }

                if (statement != null)
                {
                    // PostgreSQL connection strings are split by hand into key/value pairs, with
                    // keys matched case-insensitively. Blank segments are skipped; a segment
                    // without '=' makes t[1] throw. Duplicate keys throw in
                    // ToDictionary, and a missing Server or Database key throws on lookup.
                    var connet = connection.ConnectionString.Split(';').Where(s => !string.IsNullOrWhiteSpace(s)).Select(t => t.Split(new char[] { '=' }, 2)).ToDictionary(t => t[0].Trim(), t => t[1].Trim(), StringComparer.InvariantCultureIgnoreCase);

                    // For 'Server=pg1;Port=5432;Database=app;' this gives Server pg1 and Database
                    // app; a key spelled 'server' matches as well.
                    databaseConnection = new DatabaseConnection
                    {
                        Server = connet["Server"],
                        Database = connet["Database"]
                    };
                    break;
                }
            }

            return statement;
        }

        /// <summary>
        /// Maps an application name to its id by exact, case-sensitive name match. Returns -1 for
        /// an empty name, when no applications are configured, or when nothing matches and the name
        /// does not contain 'missing application'.
        /// </summary>
        private static int GetApplicationIdFromName(string applicationName, SettingsModel settingsModel)
        {
            var applicationId = -1;

            if (!string.IsNullOrEmpty(applicationName))
            {
                if (settingsModel.Applications != null && settingsModel.Applications.Count > 0)
                {
                    var application = settingsModel.Applications.FirstOrDefault(a => a.Name == applicationName);

                    if (application != null)
                    {
                        applicationId = application.ApplicationId;
                    }
                    else
                    {
                        // A name containing 'missing application' in any case carries its id after
                        // a '#': 'Missing application #7' splits into 'Missing application ' and
                        // '7', giving 7. Text after a second '#' is ignored. Without any '#' the
                        // index [1] throws, and non-numeric text makes int.Parse throw; the
                        // methods above call this inside their try blocks, so either error becomes
                        // a 500.
                        if (applicationName.ToLower().Contains("missing application"))
                        {
                            applicationId = int.Parse(applicationName.Split('#')[1]);
                        }
                    }
                }
            }

            return applicationId;
        }
    }
}
