/*
 * Exposes a DataPower monitoring agent over an authenticated API: action discovery, a notification
 * listing action, a cached Source of resources built from the settings file and a database, and
 * reading, saving, importing and exporting of the JSON settings. Every public endpoint except
 * Metrics and DynamicValues first calls IsAuthenticated and returns an unauthorized response when
 * it fails. Source and GetCollectionConfiguration keep their results in Cache under two keys made
 * per instance, and SaveSettingsAndClearCache removes both keys so the next call rebuilds them
 * from the newly written file. RuleHelper turns settings and stored data into resources and
 * notification lists, sharing the in-memory _settings.
 */
using Gallerel.Libraries.Api;
using Gallerel.Libraries.Api.Extensions;
using Gallerel.Libraries.Common.Assemblies;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Contracts.ServiceContracts;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.AutoFields;
using Gallerel.Libraries.Models.Generic.Mustache.Actions;
using Gallerel.Libraries.Models.Generic.Mustache.Fields;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.Models;
using Gallerel.MonitoringAgent.DataPower.DAL.Data;
using Gallerel.MonitoringAgent.DataPower.Helpers;
using Gallerel.MonitoringAgent.DataPower.Models;
using Gallerel.MonitoringAgent.DataPower.Models.Data;
using Gallerel.MonitoringAgent.DataPower.Models.Settings;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Reflection;
using Action = Gallerel.Libraries.Models.Generic.Mustache.Actions.Action;
using Gallerel.MonitoringAgent.DataPower.Contracts;
using Formatting = Newtonsoft.Json.Formatting;

namespace Gallerel.MonitoringAgent.DataPower
{
    public class ServiceApi : ServiceApiBase, IDataPowerContract
    {
        /// <summary>
        /// Cache key for the RemoteConfiguration built by GetCollectionConfiguration; a fresh GUID
        /// per instance, so entries stored here are not found by another instance's key.
        /// </summary>
        private readonly string _configurationCacheKey;
        /// <summary>
        /// Cache key for the Source built by Source, made and cleared the same way as
        /// _configurationCacheKey.
        /// </summary>
        private readonly string _sourceCacheKey;

        //Custom settings model with type of ExtendedServiceSettings
        private ExtendedServiceSettings _settings;

        /// <summary>
        /// Wraps each Action from GetActions in its own Item, so the collection holds exactly as
        /// many items as GetActions returned, and returns it tagged with _version and an ETag.
        /// </summary>
        public override ApiCollection Actions(string filter = "")
        {
            if (!IsAuthenticated())
            {
                return Response_Unauthorized();
            }

            Collection collection = new Collection()
            {
                Version = _version,
                Items = new List<Item>()
            };

            List<Action> actions = GetActions(filter);

            foreach (Action action in actions)
            {
                Item item = new Item()
                {
                    Data = action
                };

                collection.Items.Add(item);
            }

            return Response_Ok_WithEtag(collection);
        }

        /// <summary>
        /// Builds the field definitions first and adds the ListNotifications action only when
        /// Strings.Compare matches the filter against "Notification Rule"; any other filter gives
        /// an empty list.
        /// </summary>
        public static List<Action> GetActions(string filter = "")
        {
            List<Action> actions = new List<Action>();
            /**********************/
            /* List notifications */
            /**********************/
            var queueNameField = new Field()
            {
                Name = "resourceName",
                FieldType = FieldType.String,
                Description = "Name of the resource",
            };
            var queueCategoryField = new Field()
            {
                Name = "categoryName",
                FieldType = FieldType.String,
                Description = "Name of the category",
            };
            var applicationNameField = new Field()
            {
                Name = "applicationName",
                FieldType = FieldType.String,
                Description = "Name of the application",
            };
            var pageField = new Field()
            {
                Name = "page",
                FieldType = FieldType.Int,
                Description = "Page to show",
            };
            // The field list here matches the parameters of ListNotifications by name and order,
            // and the GUID is a fixed identifier for the action rather than one made per call.
            if (Strings.Compare(filter, "Notification Rule", true))
                actions.Add(new Action()
                {
                    ActionId = Guid.Parse("38DF2086-EA4C-4F6B-975C-68256900D6EE"),
                    Name = "ListNotifications",
                    DisplayName = "List Notifications",
                    Description = "Shows a list of the notifications for the rule",
                    Method = "GET",
                    Fields = new List<Field>() { queueNameField, queueCategoryField, applicationNameField, pageField }
                });
            return actions;
        }

        /// <summary>
        /// List notifications
        /// </summary>
        /// <param name="resourceName">Name of resource</param>
        /// <param name="categoryName">Category</param>
        /// <param name="applicationName">Name of Application</param>
        /// <param name="page">Page to show</param>
        /// <returns>ApiCollection</returns>
        public ApiCollection ListNotifications(string resourceName, string categoryName, string applicationName, int page)
        {
            // Decodes the three names, clamps the page and serves only the "Notification Rule"
            // category, returning a bad request for any other category.
            if (!IsAuthenticated())
            {
                return Response_Unauthorized();
            }

            // Decoding happens in place through ref, so the names used below and in error messages
            // are the decoded ones; a null name becomes an empty string.
            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            try
            {
                // Pages are counted from 1; a page of 0 or -3 becomes 1, while larger values pass
                // through unchanged.
                if (page <= 0)
                {
                    page = 1;
                }

                Collection collection = new Collection()
                {
                    Items = new List<Item>()
                };

                if (Strings.Compare(categoryName, "Notification Rule", true))
                {
                    // Settings are read fresh from the settings file for the listing, while
                    // RuleHelper also receives the in-memory _settings by reference.
                    var settings = LoadSettings(ReadFromSettingsFile());
                    RuleHelper ruleHelper = new RuleHelper(ref _settings);
                    // Asks RuleHelper for one page of notifications with a page size of 25, so
                    // page 2 covers the 26th to 50th entries if RuleHelper pages that way.
                    collection.Items.Add(new Item()
                    {
                        Data = ruleHelper.ActionListNotifications(settings, resourceName, applicationName, 25, page)
                    });
                    collection.Template = GetTemplate("ListNotifications");
                    return Response_Ok_WithEtag(collection);
                }
                var message = new ExecutedActionMessage()
                {
                    Message = $"The Category '{categoryName}'. Did not match any of the Categories that have implemented ListNotifications",
                    StatusOk = false
                };

                // The ExecutedActionMessage is built only to carry the text that goes into the 400
                // response.
                return Response_BadRequest("400", "Bad Category", message.Message, null);
            }
            catch (Exception ex)
            {
                // Failures are logged and then sent back as a normal OK response rendered with the
                // Exception template, not as an error status.
                var error = new Error()
                {
                    Message =
                        $"Failed to list messages in queue '{resourceName}'. Error: {Environment.NewLine}\"{ex.Message}\"{Environment.NewLine} For full info see diagnostics",
                    Title = "Action failed"
                };

                LogError(error.Message, ex);

                Collection collection = new Collection()
                {
                    Items = new List<Item>() { new Item() { Data = error } },
                    Template = GetTemplate("Exception")
                };

                return Response_Ok(collection);
            }
        }

        /// <summary>
        /// Applies UrlEncodedToString to all three arguments through ref so the caller's variables
        /// hold the decoded values.
        /// </summary>
        private void StandardUrlEncoded(ref string resourceName, ref string categoryName, ref string applicationName)
        {
            resourceName = UrlEncodedToString(resourceName);
            categoryName = UrlEncodedToString(categoryName);
            applicationName = UrlEncodedToString(applicationName);
        }

        internal static string UrlEncodedToString(string encodedString)
        {
            // Null becomes an empty string; passing false to Flurl's Url.Decode keeps a plus sign
            // as a plus instead of turning it into a space.
            return encodedString == null ? string.Empty : Flurl.Url.Decode(encodedString, false);
        }

        internal static string UrlEncodedToTimeSpan(string encodedString)
        {
            // Null, empty or whitespace input gives "0.00:00:00", the zero duration in
            // days.hours:minutes:seconds form; the result is still a string, not a TimeSpan.
            return string.IsNullOrWhiteSpace(encodedString) ? "0.00:00:00" : Flurl.Url.Decode(encodedString, false);
        }

        private static Template GetTemplate(string name)
        {
            // Resolves an embedded resource in this assembly, so "ListNotifications" loads
            // "Gallerel.MonitoringAgent.DataPower.Templates.ListNotifications.html".
            return EmbeddedResources.GetTemplate($"Gallerel.MonitoringAgent.DataPower.Templates.{name}.html", Assembly.GetAssembly(typeof(ServiceApi)));
        }

        public ApiCollection Metrics(string filter = "")
        {
            throw new NotImplementedException();
        }

        public ServiceApi(string version, ref ApiConnection apiConnection, string currentUser,
            ref IServiceSettings settings) : base(version, ref apiConnection, currentUser, ref settings, typeof(Core))
        {
            // The settings must be an ExtendedServiceSettings; any other implementation makes this
            // cast throw and the constructor fail.
            _settings = (ExtendedServiceSettings)settings;
            _configurationCacheKey = Guid.NewGuid().ToString();
            _sourceCacheKey = Guid.NewGuid().ToString();
        }

        public Source Source()
        {
            if (!IsAuthenticated())
            {
                return Source_Unauthorized();
            }

            try
            {
                // Returns the cached Source when present; otherwise builds it from the settings
                // file and the database and caches it for DefaultCacheTime.
                Cache cache = new Cache();
                Source source = (Source)cache.Get(_sourceCacheKey);

                if (source == null)
                {
                    source = new Source()
                    {
                        Extensions = SourceExtensions.RemoteConfiguration,
                        Categories = new List<Category>()
                        {
                            CategoriesHelper.CreateCategoryDataPower(),
                            CategoriesHelper.CreateCategoryService(),
                            CategoriesHelper.CreateCategoryNotificationRule()
                        }
                    };

                    // Health check categories come as a list and are appended after the three
                    // fixed categories.
                    source.Categories.AddRange(CategoriesHelper.CreateCategoryHealthCheck());

                    // Each DataPowerSnmps entry in the settings file becomes one application with
                    // its own DataPower resource plus the resources from GetDataFromSQL.
                    var dataPowerSettings = ReadFromSettingsFileJson<SettingsModel>();

                    DataPowerDataAccess dataPowerDataAccess = new DataPowerDataAccess(_settings.MonitorAgentConnectionString);

                    List<Resource> targets = new List<Resource>();

                    // Application ids count from 1 in settings order, so the first entry gets 1
                    // and the third gets 3; the same id ties the application to all of its
                    // resources.
                    int applicationId = 1;
                    foreach (var datapowerSnmpLogger in dataPowerSettings.DataPowerSnmps)
                    {
                        DbDataPower dbDataPower = dataPowerDataAccess.SelectByName(datapowerSnmpLogger.Name);

                        // Copies the database id onto the settings entry; GetDataFromSQL reads
                        // DataPowerId.Value, so this must happen before that call.
                        datapowerSnmpLogger.DataPowerId = dbDataPower.DataPowerId;
                        var description = $"Serial: {dbDataPower.Serial}" +
                                          $"\r\nVersion: {dbDataPower.Version}" +
                                          $"\r\nBuild: {dbDataPower.Build}" +
                                          $"\r\nBuildDate: {dbDataPower.BuildDate?.ToFormattedDateTime(_settings.CultureInfo)}";
                        Resource targetDataPower = new Resource()
                        {
                            Name = datapowerSnmpLogger.Name,
                            Description = description,
                            ApplicationId = applicationId,
                            CategoryId = DataPowerCategories.DataPower
                        };

                        targets.Add(targetDataPower);

                        //It is ok to be offline for 10 minutes
                        bool connectionError = false;
                        // Healthy only if the last connection is within the last 10 minutes: with
                        // now at 12:12 UTC, a LastConnected of 12:05 is Ok, while 12:01 is Error.
                        if (dbDataPower.LastConnected > DateTimeOffset.UtcNow.Subtract(new TimeSpan(0, 10, 0)))
                        {
                            targetDataPower.StatusCode = ResourceStatusCode.Ok;
                        }
                        else
                        {
                            // The flag is passed to every conversion in GetDataFromSQL so the
                            // dependent resources can reflect the lost connection.
                            connectionError = true;
                            targetDataPower.StatusCode = ResourceStatusCode.Error;
                            targetDataPower.LogText = $"No SNMP connection to DataPower in 10 minutes, last connected {dbDataPower.LastConnected.ToLocalTime().ToFormattedDateTime(_settings.CultureInfo)}";
                        }

                        Application application = new Application()
                        {
                            ApplicationId = applicationId,
                            Name = datapowerSnmpLogger.Name,
                        };
                        source.Applications.Add(application);

                        targets.AddRange(GetDataFromSQL(datapowerSnmpLogger, connectionError, applicationId));

                        applicationId++;
                    }

                    // Replaces any resources on the new Source with the collected list, DataPower
                    // resources followed by their dependent ones per application.
                    source.Resources = targets;

                    cache.Add(_sourceCacheKey, source, CachePriority.Default, _settings.DefaultCacheTime);
                }

                return Source_Ok_WithEtag(source);
            }
            catch (Exception ex)
            {
                LogError("Problem to get Source", ex);
                // Unlike the other endpoints, errors here are logged and rethrown instead of being
                // turned into a response.
                throw;
            }
        }

        /// <summary>
        /// Collects resources in a fixed order: one per notification rule, the services, one CPU,
        /// one memory, then the disk resources, all under the same application id.
        /// </summary>
        private List<Resource> GetDataFromSQL(DataPowerSnmp datapowerSnmpLogger, bool connectionError, int applicationId)
        {
            var data = new List<Resource>();

            RuleHelper ruleHelper = new RuleHelper(ref _settings);

            foreach (var notificationRule in datapowerSnmpLogger.NotificationRules)
            {
                // DataPowerId.Value throws InvalidOperationException when the id has not been set,
                // which is why Source assigns it first.
                data.Add(ruleHelper.ConvertNotificationRuleToResource(datapowerSnmpLogger.DataPowerId.Value, connectionError, notificationRule, applicationId));
            }

            data.AddRange(ruleHelper.ConvertServicesToResources(datapowerSnmpLogger, connectionError, applicationId));

            data.Add(ruleHelper.ConvertCpuToResource(datapowerSnmpLogger, connectionError, applicationId));

            data.Add(ruleHelper.ConvertMemoryToResource(datapowerSnmpLogger, connectionError, applicationId));

            data.AddRange(ruleHelper.ConvertDiskToResource(datapowerSnmpLogger, connectionError, applicationId));

            return data;
        }

        public override ApiCollection Configuration()
        {
            try
            {
                // The authentication check sits inside the try, and any exception, including one
                // from reading settings, becomes a 500 with empty code details.
                if (!IsAuthenticated())
                {
                    return Response_Unauthorized();
                }
                return Response_Ok_WithEtag(GetCollectionConfiguration());
            }
            catch
            {
                return Response_InternalServerError("500", "", "", null);
            }
        }

        /// <summary>
        /// Deserializes the posted JSON, validates it, stores it and clears both caches, then
        /// returns the configuration rebuilt from the file just written.
        /// </summary>
        public override ApiCollection SaveConfiguration(string settings)
        {
            try
            {
                if (!IsAuthenticated())
                {
                    return Response_Unauthorized();
                }

                var settingsModel = LoadSettings(settings);

                if (!IsValideConfiguration(settingsModel, out List<Error> errors))
                {
                    return Response_BadRequest("", "Configuration error", "The configuration contains errors and was not saved update configuration and save again", errors);
                }

                SaveSettingsAndClearCache(settingsModel);

                return Response_Ok(GetCollectionConfiguration());
            }
            catch (Exception ex)
            {
                // The full exception text, stack trace included, goes into the 500 response.
                return Response_InternalServerError("500", "Error while saving settings", ex.ToString(), null);
            }
        }

        private bool IsValideConfiguration(SettingsModel settingsModel, out List<Error> errors)
        {
            errors = new List<Error>();
            var result = true;

            return result;
        }

        /// <summary>
        /// Updates the in-memory settings before writing the file, then drops both cache entries so
        /// the next Source or Configuration call rebuilds from the new settings.
        /// </summary>
        private void SaveSettingsAndClearCache(SettingsModel settingsModel)
        {
            IServiceSettings settings = _settings;
            UpdateServiceSettingsFromModel(ref settings, settingsModel);
            WriteToSettingsFileJson(settingsModel);

            //Clear cache
            Cache cache = new Cache();
            cache.Remove(_configurationCacheKey);
            cache.Remove(_sourceCacheKey);
        }

        /// <summary>
        /// Copies only debug, environment, culture, SkipObjectStatus, DaysToKeepNotifications and
        /// the connection string; the casts require the settings to be an ExtendedServiceSettings.
        /// </summary>
        public static void UpdateServiceSettingsFromModel(ref IServiceSettings settings, SettingsModel settingsModel)
        {
            settings.EnableDebugOutput = settingsModel.Debug;
            settings.Environment = settingsModel.Environment;
            ((ExtendedServiceSettings)settings).CultureInfo = settingsModel.CultureInfo;
            ((ExtendedServiceSettings)settings).SkipObjectStatus = settingsModel.SkipObjectStatus;
            ((ExtendedServiceSettings)settings).DaysToKeepNotifications = settingsModel.DaysToKeepNotifications;
            ((ExtendedServiceSettings)settings).MonitorAgentConnectionString = settingsModel.MonitorAgentConnectionString;
        }

        private SettingsModel LoadSettings(string jsonSettings)
        {
            // Uses Newtonsoft JSON deserialization; malformed JSON throws, which the callers turn
            // into a 500.
            return JsonConvert.DeserializeObject<SettingsModel>(jsonSettings);
        }

        private Collection GetCollectionConfiguration()
        {
            Cache cache = new Cache();
            // Builds a RemoteConfiguration on a cache miss: the settings file as compact JSON
            // together with the schema from RemoteConfigJsonHelper.
            var remoteConfiguration = (RemoteConfiguration)cache.Get(_configurationCacheKey);

            if (remoteConfiguration == null)
            {
                remoteConfiguration = new RemoteConfiguration();
                var settings = ReadFromSettingsFileJson<SettingsModel>();
                JObject json = JObject.FromObject(settings);
                remoteConfiguration.Settings = json.ToString(Formatting.None);
                remoteConfiguration.Schema = RemoteConfigJsonHelper.GetSchema();
                cache.Add(_configurationCacheKey, remoteConfiguration, CachePriority.Default, _settings.DefaultCacheTime);
            }

            return CreateCollection_SingleOk(remoteConfiguration);
        }

        /// <summary>
        /// Returns the settings file as indented JSON for export, logging any failure and returning
        /// it as a 500.
        /// </summary>
        public ApiCollection ExportConfiguration()
        {
            try
            {
                if (!IsAuthenticated())
                {
                    return Response_Unauthorized();
                }

                var settingsJson = ReadFromSettingsFileJson<SettingsModel>();

                JObject json = JObject.FromObject(settingsJson);
                return Response_Ok_WithEtag(CreateCollection_SingleOk(json.ToString(Formatting.Indented)));
            }
            catch (Exception ex)
            {
                LogError("Failed to get export configuration", ex);
                return Response_InternalServerError("500", "Error", ex.Message, null);
            }
        }

        /// <summary>
        /// Same flow as SaveConfiguration, but answers with the settings re-read from the file as
        /// indented JSON, so the caller sees exactly what was stored.
        /// </summary>
        public ApiCollection ImportConfiguration(string settings)
        {
            try
            {
                if (!IsAuthenticated())
                {
                    return Response_Unauthorized();
                }

                var settingsModel = LoadSettings(settings);

                if (!IsValideConfiguration(settingsModel, out List<Error> errors))
                {
                    return Response_BadRequest("", "Configuration error", "The configuration contains errors and was not saved update configuration and save again", errors);
                }

                SaveSettingsAndClearCache(settingsModel);

                var settingsJson = ReadFromSettingsFileJson<SettingsModel>();

                JObject json = JObject.FromObject(settingsJson);
                return Response_Ok_WithEtag(CreateCollection_SingleOk(json.ToString(Formatting.Indented)));
            }
            catch (Exception ex)
            {
                // Errors are logged and returned as a 500 carrying only the exception message.
                LogError("Failed to get import configuration", ex);
                return Response_InternalServerError("500", "Error", ex.Message, null);
            }
        }

        public ApiCollection DynamicValues(string resourceName, string categoryName, string applicationName)
        {
            throw new NotImplementedException();
        }
    }
}
