/*
 * Serves the SQL monitoring agent's API, and every public method first checks authentication.
 * Source, Configuration, SaveConfiguration and ImportConfiguration read settings through
 * LoadSettings, which deserializes the JSON and runs RefreshToLatestVersion. That step upgrades
 * older version strings one step at a time and fills in missing lists before use. Configuration
 * results are built once and cached under a per-instance key. Saving validates the model, updates
 * the shared service settings, writes the file and then drops that cache entry so the next read
 * rebuilds it. Source queries enabled SQL Server connections, Azure SQL databases and PostgreSQL
 * databases through helper classes, and it turns any exception into an error resource instead of a
 * failed response.
 */
using Gallerel.Libraries.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Api;
using Gallerel.Libraries.Api.Extensions;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Models.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.AutoFields;
using Gallerel.Libraries.Models.Generic.Mustache.Actions;
using Gallerel.Libraries.Contracts;
using Gallerel.Libraries.Contracts.DataContracts;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Gallerel.MonitoringAgent.SQL.Contracts;
using Gallerel.MonitoringAgent.SQL.Models;
using Gallerel.MonitoringAgent.SQL.Models.Settings;

namespace Gallerel.MonitoringAgent.SQL
{
    public partial class ServiceApi : ServiceApiBase, ISQLContract
    {
        /// <summary>
        /// Per-instance GUID key for the cached RemoteConfiguration; no other code knows it, so
        /// only this instance reads or removes the entry, and each new ServiceApi starts with an
        /// empty slot.
        /// </summary>
        string _configurationCacheKey;
        string _sourceCacheKey;
        /// <summary>
        /// Same settings object handed to the base class; the helpers receive it by ref and
        /// UpdateServiceSettingsFromModel changes its properties in place.
        /// </summary>
        IServiceSettings _settings;

        /// <summary>
        /// Creates a new instance of ServiceApi
        /// </summary>
        /// <param name="version">The configured version from web.config</param>
        /// <param name="apiConnection">The ApiConnection instance to use</param>
        public ServiceApi(string version, ref ApiConnection apiConnection, string currentUser, ref IServiceSettings settings)
            : base(version, ref apiConnection, currentUser, ref settings, typeof(ServiceApi))
        {
            _settings = settings;

            _configurationCacheKey = Guid.NewGuid().ToString();
            _sourceCacheKey = Guid.NewGuid().ToString();
        }

        public Gallerel.Libraries.Contracts.DataContracts.Source Source()
        {
            // Unauthenticated callers get the unauthorized Source without the settings file ever
            // being read.
            if (!IsAuthenticated())
            {
                return Source_Unauthorized();
            }

            var result = new Gallerel.Libraries.Contracts.DataContracts.Source();
            var resources = new List<Resource>();

            try
            {
                // Reads and upgrades the settings file on every call; Source does not use the
                // configuration cache.
                var settingsModel = LoadSettings(ReadFromSettingsFile());

                result.Applications = settingsModel.Applications;
                result.Categories = Helpers.CategoriesHelper.CreateCategories();

                // The SQL Server helper writes its findings straight into result, while the Azure
                // and PostgreSQL helpers below return lists that are gathered in resources.
                var sqlDatabaseHelper = new Helpers.SqlSourceHelper(ref _settings);
                // Only enabled connections are queried; for each one the statements run first and
                // the instance check last, while jobs, backups, size checks and SSIS run only when
                // their own Enabled flag is set.
                foreach (var connection in settingsModel.Connections.Where(c => c.Enabled))
                {
                    sqlDatabaseHelper.SQLStatements(result, connection);

                    if (connection.Job.Enabled)
                    {
                        sqlDatabaseHelper.Jobs(result, connection);
                    }

                    if (connection.Backup.Enabled)
                    {
                        sqlDatabaseHelper.Backups(result, connection);
                    }

                    if (connection.SizeCheck.Enabled)
                    {
                        sqlDatabaseHelper.SizeChecks(result, connection);
                    }

                    if (connection.SSIS.Enabled)
                    {
                        sqlDatabaseHelper.SSIS(result, connection);
                    }

                    sqlDatabaseHelper.Instance(result, connection);
                }

                var azureSqlDatabaseHelper = new Helpers.AzureSqlDatabaseHelper(ref _settings);
                // AzureSqlDatabases cannot be null here because RefreshToLatestVersion replaces
                // null with an empty list.
                foreach (var azureSqlDatabase in settingsModel.AzureSqlDatabases.Where(ac => ac.Enabled))
                {
                    resources.AddRange(azureSqlDatabaseHelper.SQLStatements(azureSqlDatabase));

                    if (azureSqlDatabase.SizeCheck.Enabled)
                    {
                        resources.AddRange(azureSqlDatabaseHelper.SizeChecks(azureSqlDatabase));
                    }
                }

                var postgreSqlDatabaseHelper = new Helpers.PostgreSqlDatabaseHelper(ref _settings);
                foreach (var psqlDatabase in settingsModel.PostgreSqlDatabases.Where(ac => ac.Enabled))
                {
                    resources.AddRange(postgreSqlDatabaseHelper.SQLStatements(psqlDatabase));
                }

                // The final order is Azure resources first, then PostgreSQL, then whatever the SQL
                // Server helper placed in result.Resources; two Azure items, one PostgreSQL item
                // and three SQL Server items end as A, A, P, S, S, S.
                resources.AddRange(result.Resources);
                result.Resources = resources;

                return Source_Ok_WithEtag(result);
            }
            catch (Exception e)
            {
                // Failures still return an OK response with an etag, and the error is reported as
                // one extra resource. If the throw came before the merge above, the Azure and
                // PostgreSQL results collected so far stay in the local list and are not part of
                // the response.
                result.Resources.Add(
                    new Resource
                    {
                        Name = "Error occurred querying SQL Database Monitoring Agent",
                        LogText = e.Message + "\r\n" + result,
                        Description = e.ToString(),
                        StatusCode = ResourceStatusCode.Error
                    }
                );
                return Source_Ok_WithEtag(result);
            }
        }

        public override ApiCollection Actions(string filter = "")
        {
            // The filter arrives URL-encoded and is decoded before the authentication check; a
            // null or empty filter is passed on unchanged.
            if (!string.IsNullOrEmpty(filter))
                filter = Flurl.Url.Decode(filter, false);

            if (!IsAuthenticated())
            {
                return Response_Unauthorized();
            }

            var col = new Collection();
            col.Version = _version;
            col.Items = new List<Item>();

            // Each action becomes the Data of its own Item, in the order GetActions yields them.
            foreach (Gallerel.Libraries.Models.Generic.Mustache.Actions.Action action in GetActions(filter))
            {
                var item = new Item();
                item.Data = action;
                col.Items.Add(item);
            }

            return Response_Ok_WithEtag(col);
        }

        /// <summary>
        /// Implements Get_Configuration
        /// </summary>
        /// <returns></returns>
        public override ApiCollection Configuration()
        {
            try
            {
                if (!IsAuthenticated())
                {
                    return Response_Unauthorized();
                }

                // A save made through another ServiceApi instance clears only that instance's key,
                // so this instance keeps serving its cached copy until the entry expires.
                return Response_Ok_WithEtag(GetCollectionConfiguration());

            }
            catch (Exception ex)
            {
                // Any exception, including a settings file that fails to parse, is answered with a
                // 500 collection instead of propagating.
                return Response_Exception(ex, "Error during configuration", "500");
            }
        }

        public override ApiCollection SaveConfiguration(String settings)
        {
            try
            {
                if (!IsAuthenticated())
                {
                    return Response_Unauthorized();
                }

                // The posted JSON goes through the same upgrade path as the file, so a client may
                // send an older version string and have it lifted before validation.
                var settingsModel = LoadSettings(settings);

                // Validation here returns the errors to the caller as a 400;
                // SaveSettingsAndClearCache repeats the check and throws, which this method would
                // report as a 500.
                if (!settingsModel.IsValidConfiguration(out List<Error> errors))
                {
                    return this.Response_BadRequest("400", "Error in configuration detected", "The configuration contains errors and was not saved update configuration and save again", errors);
                }

                SaveSettingsAndClearCache(settingsModel);

                // The configuration is rebuilt from the file because the cache entry was just
                // removed; unlike Configuration, no etag is attached.
                return Response_Ok(GetCollectionConfiguration());

            }
            catch (Exception e)
            {
                return this.Response_InternalServerError("500", "Error while saving settings", e.ToString());
            }
        }

        /// <summary>
        /// Order matters: the service settings are updated first, then the model is validated and
        /// written to the file, and the cache key is removed only after the write succeeds, so a
        /// failed write leaves the old cached configuration in place.
        /// </summary>
        void SaveSettingsAndClearCache(SettingsModel settingsModel)
        {

            // Copies the reference into a local so it can be passed by ref; the properties set
            // through it still land on the object _settings points to.
            IServiceSettings settings = _settings;
            UpdateServiceSettingsFromModel(ref settings, settingsModel);
            string errors = "";
            if (!settingsModel.IsValidConfiguration(out List<Error> errorList))
            {
                // The join puts a separator before every entry, so errors A and B give ", A, B",
                // and the fixed explanation is appended after that.
                errors = errorList.Aggregate("", (current, next) => current + (", " + next));
                throw new Exception(errors + ". One or more problems was detected. The proposed configuration contains errors and was not saved. Update your configuration and retry the save operation again");
            }


            // Save settingsModel to file
            WriteToSettingsFileJson(settingsModel);

            var cache = new Cache();
            cache.Remove(_configurationCacheKey);
        }

        /// <summary>
        /// settings must be an ExtendedServiceSettings, otherwise the cast for CultureInfo throws
        /// InvalidCastException after Debug and Environment have already been copied.
        /// </summary>
        public static void UpdateServiceSettingsFromModel(ref IServiceSettings settings, SettingsModel settingsModel)
        {
            settings.EnableDebugOutput = settingsModel.Debug;
            settings.Environment = settingsModel.Environment;
            ((ExtendedServiceSettings)settings).CultureInfo = settingsModel.CultureInfo;
        }

        SettingsModel LoadSettings(string jsonSettings)
        {
            SettingsModel settingsModel = JsonConvert.DeserializeObject<SettingsModel>(jsonSettings);

            // Upgrading runs on every load, so models stored as 1.0 through 1.5 reach 1.6 before
            // any caller sees them.
            settingsModel = RefreshToLatestVersion(settingsModel);

            return settingsModel;
        }

        /// <summary>
        /// Each if tests the version the previous block just set, so the steps chain: a model at
        /// "1.2" passes 1.2→1.3, 1.3→1.4, 1.4→1.5 and 1.5→1.6 in one call. A version string that
        /// matches no step, including "1.6", skips every step and gets only the unconditional null
        /// fills.
        /// </summary>
        public static SettingsModel RefreshToLatestVersion(SettingsModel settingsModel)
        {
            // The 1.0 and 1.3 steps change nothing but the version string.
            if (string.Compare(settingsModel.Version, "1.0") == 0)
            {
                settingsModel.Version = "1.1";
                // 1.1
            }

            if (string.Compare(settingsModel.Version, "1.1") == 0)
            {
                settingsModel.Version = "1.2";
                // 1.2

                foreach (var sqlServerConnection in settingsModel.Connections ?? new List<Connection>())
                {
                    // Replaces whatever SSIS value a 1.1 connection had with the default.
                    sqlServerConnection.SSIS = Models.Settings.SSIS.Default;
                }
            }

            if (string.Compare(settingsModel.Version, "1.2") == 0)
            {
                settingsModel.Version = "1.3";
                // 1.3
                if (settingsModel.Connections != null && settingsModel.Connections.Count > 0)
                {
                    foreach (var connection in settingsModel.Connections)
                    {
                        // Every connection and Azure database from before 1.3 is switched on,
                        // whatever its stored Enabled value.
                        connection.Enabled = true;
                    }
                }

                if (settingsModel.AzureSqlDatabases != null && settingsModel.AzureSqlDatabases.Count > 0)
                {
                    foreach (var azureSqlDatabase in settingsModel.AzureSqlDatabases)
                    {
                        azureSqlDatabase.Enabled = true;
                    }
                }
            }

            if (string.Compare(settingsModel.Version, "1.3") == 0)
            {
                settingsModel.Version = "1.4";
                // 1.4
            }

            // These fills run for every version, and they sit before the 1.4 step because that
            // step reads connection.SSIS.SSISProjects without a null check on SSIS.
            if (settingsModel.Connections == null)
            {
                settingsModel.Connections = new List<Connection>();
            }

            // Init null values for 1.4
            foreach (Models.Settings.Connection connection in settingsModel.Connections)
            {
                if (connection.SSIS == null)
                {
                    connection.SSIS = Models.Settings.SSIS.Default;
                }
                if (connection.SSIS.SSISProjects == null)
                {
                    connection.SSIS.SSISProjects = new List<SSISProject>();
                }
            }

            if (string.Compare(settingsModel.Version, "1.4") == 0)
            {
                settingsModel.Version = "1.5";
                // 1.5
                foreach (Models.Settings.Connection connection in settingsModel.Connections)
                {
                    if (connection.SSIS.SSISProjects != null)
                    {
                        foreach (var ssisProject in connection.SSIS.SSISProjects)
                        {
                            ssisProject.Enabled = true;
                        }
                    }
                }
            }

            if (string.Compare(settingsModel.Version, "1.5") == 0)
            {
                settingsModel.Version = "1.6";
                // 1.6

                if (settingsModel.PostgreSqlDatabases == null)
                {
                    // A 1.5 model without PostgreSQL databases gets an empty list, while an
                    // existing list has all its statements enabled.
                    settingsModel.PostgreSqlDatabases = new List<PostgreSqlDatabase>();
                }
                else
                {
                    foreach (var psqlDatabase in settingsModel.PostgreSqlDatabases)
                    {
                        foreach (var item in psqlDatabase.SqlStatements)
                        {
                            item.Enabled = true;
                        }
                    }
                }

                // Make sure the SQL statements of AzureSqlDatabases are enabled.
                if (settingsModel.AzureSqlDatabases != null && settingsModel.AzureSqlDatabases.Count > 0)
                {
                    foreach (var azureSqlDatabase in settingsModel.AzureSqlDatabases)
                    {
                        if (azureSqlDatabase.SqlStatements != null && azureSqlDatabase.SqlStatements.Count > 0)
                        {
                            foreach (var item in azureSqlDatabase.SqlStatements)
                            {
                                item.Enabled = true;
                            }
                        }
                    }
                }

                // Add ApplicationId into SpecificBackups and SpecificSizeChecks and Jobs (to avoid errors in Settings with blank ApplicationId)
                foreach (Models.Settings.Connection connection in settingsModel.Connections)
                {
                    // The 1.6 step copies each connection's ApplicationId down into its Backup,
                    // SizeCheck, Job and SSIS projects. Backup, SizeCheck and Job are null-checked
                    // here, but SSIS is read directly and relies on the fill loop above.
                    if (connection.Backup != null)
                    {
                        connection.Backup.ApplicationId = connection.ApplicationId;
                    }

                    if (connection.SizeCheck != null)
                    {
                        connection.SizeCheck.ApplicationId = connection.ApplicationId;
                    }

                    if (connection.Job != null)
                    {
                        connection.Job.ApplicationId = connection.ApplicationId;
                    }

                    if (connection.SSIS.SSISProjects != null)
                    {
                        foreach (var ssisProject in connection.SSIS.SSISProjects)
                        {
                            ssisProject.ApplicationId = connection.ApplicationId;
                        }
                    }

                    if (connection.SqlStatements != null && connection.SqlStatements.Count() > 0)
                    {
                        foreach (var sqlStatement in connection.SqlStatements)
                        {
                            sqlStatement.Enabled = true;
                        }
                    }

                }
            }

            // These lists are filled for every version because Source and
            // GetCollectionConfiguration use Applications and AzureSqlDatabases without null
            // checks.
            if (settingsModel.Applications == null)
            {
                settingsModel.Applications = new List<Gallerel.Libraries.Contracts.DataContracts.Application>();
            }

            if (settingsModel.AzureSqlDatabases == null)
            {
                settingsModel.AzureSqlDatabases = new List<AzureSqlDatabase>();
            }

            return settingsModel;
        }

        /// <summary>
        /// Gets a Collection in Collection+Json format containing all configurations
        /// </summary>
        /// <returns></returns>
        Collection GetCollectionConfiguration()
        {
            // On a hit the cached RemoteConfiguration is returned as it is, and the settings file
            // is read only on a miss.
            var cache = new Cache();
            var configuration =
                    (RemoteConfiguration)cache.Get(this._configurationCacheKey);

            if (configuration == null)
            {
                configuration = new RemoteConfiguration();

                var settingsModel = LoadSettings(ReadFromSettingsFile());

                // The sorting only orders the output: the sorted model is serialized into the
                // cache, not written back to the file.
                settingsModel.Applications.Sort((a, b) => a.ApplicationId.CompareTo(b.ApplicationId));

                if (settingsModel.Connections != null)
                {
                    // Lists are sorted only when they hold more than one item, and
                    // string.CompareTo compares by the current culture rather than ordinally.
                    if (settingsModel.Connections.Count > 1)
                    {
                        settingsModel.Connections.Sort((a, b) => a.Name.CompareTo(b.Name));
                    }

                    // Sort SpecificBackups, SpecificSizeChecks and Jobs
                    foreach (Models.Settings.Connection connection in settingsModel.Connections)
                    {
                        if (connection.Backup != null && connection.Backup.SpecificBackups != null && connection.Backup.SpecificBackups.Count > 1)
                        {
                            connection.Backup.SpecificBackups.Sort((a, b) => a.DatabaseName.CompareTo(b.DatabaseName));
                        }

                        if (connection.SizeCheck != null && connection.SizeCheck.SpecificSizeChecks != null && connection.SizeCheck.SpecificSizeChecks.Count > 1)
                        {
                            connection.SizeCheck.SpecificSizeChecks.Sort((a, b) => a.DatabaseName.CompareTo(b.DatabaseName));
                        }

                        if (connection.Job != null && connection.Job.SpecificJobs != null && connection.Job.SpecificJobs.Count > 1)
                        {
                            connection.Job.SpecificJobs.Sort((a, b) => a.JobName.CompareTo(b.JobName));
                        }

                        if (connection.SSIS != null && connection.SSIS.SSISProjects != null && connection.SSIS.SSISProjects.Count > 1)
                        {
                            connection.SSIS.SSISProjects.Sort((a, b) => a.ProjectName.CompareTo(b.ProjectName));
                        }


                        if (connection.SqlStatements != null && connection.SqlStatements.Count > 1)
                        {
                            connection.SqlStatements.Sort((a, b) => a.DisplayName.CompareTo(b.DisplayName));
                        }
                    }
                }

                if (settingsModel.AzureSqlDatabases != null && settingsModel.AzureSqlDatabases.Count > 0)
                {
                    if (settingsModel.AzureSqlDatabases.Count > 1)
                    {
                        settingsModel.AzureSqlDatabases.Sort((a, b) => a.Name.CompareTo(b.Name));
                    }
                    foreach (var asd in settingsModel.AzureSqlDatabases)
                    {
                        if (asd.SqlStatements != null && asd.SqlStatements.Count > 1)
                        {
                            asd.SqlStatements.Sort((a, b) => a.DisplayName.CompareTo(b.DisplayName));
                        }
                    }
                }

                if (settingsModel.PostgreSqlDatabases != null && settingsModel.PostgreSqlDatabases.Count > 0)
                {
                    if (settingsModel.PostgreSqlDatabases.Count > 1)
                    {
                        settingsModel.PostgreSqlDatabases.Sort((a, b) => a.Name.CompareTo(b.Name));
                    }

                    foreach (var psqlDatabase in settingsModel.PostgreSqlDatabases)
                    {
                        if (psqlDatabase.SqlStatements != null && psqlDatabase.SqlStatements.Count > 1)
                        {
                            psqlDatabase.SqlStatements.Sort((a, b) => a.DisplayName.CompareTo(b.DisplayName));
                        }
                    }
                }

                // The settings are stored as compact JSON text next to the schema, so the client
                // receives both in one RemoteConfiguration.
                var settingsModelJsonString = JObject.FromObject(settingsModel);
                configuration.Settings = settingsModelJsonString.ToString(Formatting.None);

                //
                // Add Schema according to json format
                // 
                configuration.Schema = Helpers.RemoteConfigJsonHelper.GetSchema();

                // Stored with DefaultCacheTime as its lifetime; SaveSettingsAndClearCache removes
                // it earlier.
                cache.Add(this._configurationCacheKey, configuration, CachePriority.Default, this._settings.DefaultCacheTime);
            }

            // The wrapper collection is rebuilt on every call, and only the RemoteConfiguration
            // inside it is cached.
            var col = new Collection();
            col.Version = _version;
            col.Items = new List<Item>();

            var item = new Item();
            item.Data = configuration;

            col.Items.Add(item);
            return col;
        }
        /// <summary>
        /// Export reads the file straight into the model without LoadSettings, so no version
        /// upgrade or null filling runs, and it returns indented JSON rather than the compact
        /// cached form.
        /// </summary>
        public ApiCollection ExportConfiguration()
        {
            try
            {
                if (!IsAuthenticated())
                {
                    return Response_Unauthorized();
                }

                var settingsModel = ReadFromSettingsFileJson<SettingsModel>();

                var settingsModelJsonString = JObject.FromObject(settingsModel);
                return Response_Ok_WithEtag(CreateCollection_SingleOk(settingsModelJsonString.ToString(Formatting.Indented)));
            }
            catch (Exception ex)
            {
                // The full exception goes to the log, while the caller receives only its message.
                LogError("Failed to get export configuration", ex);
                return Response_InternalServerError("500", "Error", ex.Message);
            }
        }

        public ApiCollection ImportConfiguration(string settings)
        {
            try
            {
                if (!IsAuthenticated())
                {
                    return Response_Unauthorized();
                }

                // An invalid model is rejected with 400 and a failed save ends in the catch below.
                // The response is the file as it stands after the save, indented.
                var importModel = LoadSettings(settings);

                if (!importModel.IsValidConfiguration(out List<Error> errors))
                {
                    return this.Response_BadRequest("400", "Error in configuration detected", "The configuration contains errors and was not saved update configuration and save again", errors);
                }

                SaveSettingsAndClearCache(importModel);

                // This read also skips LoadSettings, so the response shows the stored JSON without
                // upgrades or sorting.
                var settingsModel = ReadFromSettingsFileJson<SettingsModel>();

                var settingsModelJsonString = JObject.FromObject(settingsModel);
                return Response_Ok_WithEtag(CreateCollection_SingleOk(settingsModelJsonString.ToString(Formatting.Indented)));
            }
            catch (Exception ex)
            {
                // Only the exception message reaches the caller, unlike SaveConfiguration, which
                // returns the whole exception text.
                LogError("Failed to get import configuration", ex);
                return Response_InternalServerError("500", "Error", ex.Message);
            }
        }
    }
}
