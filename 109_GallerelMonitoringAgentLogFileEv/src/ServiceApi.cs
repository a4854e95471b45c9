/*
 * Serves a log-file monitoring agent through a service API. It publishes a Source of resources
 * built from the configured log file events and a fixed list of actions. It has handlers to show
 * details, clear errors, and list or download log files, plus handlers to read, validate, save,
 * export and import the configuration. Each action handler reads the JSON settings file, parses it
 * with LoadSettings and resolves the caller's application name to an ApplicationId before handing
 * the work to CheckLogFileHelper. The Source and the configuration are cached under per-instance
 * GUID keys, and SaveConfiguration evicts the configuration entry after writing the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Gallerel.Libraries.Api;
using Gallerel.Libraries.Api.Extensions;
using Gallerel.Libraries.Common.RegEx;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.Common;
using Gallerel.Libraries.Models.Generic.Mustache.Actions;
using Gallerel.Libraries.Models.Generic.Mustache.Fields;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Contracts.ServiceContracts;
using Gallerel.Libraries.Service;
using Gallerel.MonitoringAgent.LogFileEvents.Contracts;
using Gallerel.MonitoringAgent.LogFileEvents.Helpers;
using Gallerel.MonitoringAgent.LogFileEvents.Models.Settings;
using File = System.IO.File;
using Action = Gallerel.Libraries.Models.Generic.Mustache.Actions.Action;

namespace Gallerel.MonitoringAgent.LogFileEvents
{
    /// <summary>
    /// The service endpoint for log file events: the base class supplies authentication, logging,
    /// settings-file access and response builders, and this class adds the Source, Actions and
    /// Configuration contracts plus the action handlers named in GetActions.
    /// </summary>
    public class ServiceApi : ServiceApiBase, ILogFileEventsContract
    {
        /// <summary>
        /// Cache key for the RemoteConfiguration built in GetCollectionConfiguration;
        /// SaveConfiguration removes this entry so the next read rebuilds it from the file.
        /// </summary>
        private string _configurationCacheKey;
        /// <summary>
        /// Cache key for the Source built in Source(); nothing in this class evicts it, so a cached
        /// Source lives until its cache time runs out.
        /// </summary>
        private readonly string _sourceCacheKey;
        /// <summary>
        /// The same settings object passed to the base constructor; SaveConfiguration changes its
        /// debug and environment values in place.
        /// </summary>
        private IServiceSettings _settings;

        #region Actions

        /// <summary>
        /// Builds the action catalogue that Actions returns, with three entries whose names match
        /// the public handler methods ShowDetails, ClearErrors and ShowLogFiles. The ActionIds are
        /// parsed from fixed literals, so every call yields the same identifiers.
        /// </summary>
        public static List<Action> GetActions(string filter = "")
        {
            var actions = new List<Action>();

            // The three name fields are shared by every action, and the client sends them back as
            // the resourceName, categoryName and applicationName arguments of the handlers.
            var fieldResourceName = new Field
            {
                Name = "resourceName",
                FieldType = FieldType.String,
                Description = "Name of the resource"
            };

            var fieldCategoryName = new Field
            {
                Name = "categoryName",
                FieldType = FieldType.String,
                Description = "Name of the category"
            };

            var fieldApplicationName = new Field
            {
                Name = "applicationName",
                FieldType = FieldType.String,
                Description = "Name of the application"
            };

            // Only the two list-style GET actions take a page; ClearErrors has no paging.
            var fieldPage = new Field()
            {
                Name = "page",
                FieldType = FieldType.Int,
                Description = "Page to show"
            };

            actions.Add(new Action
            {
                ActionId = Guid.Parse("C14358F8-1445-4E9F-99D3-AAFEE0D0C7BE"),
                Name = "ShowDetails",
                DisplayName = "Show details",
                Description = "Show details",
                Method = "GET",
                Fields = new List<Field>()
                {
                    fieldResourceName,
                    fieldCategoryName,
                    fieldApplicationName,
                    fieldPage
                }
            });

            // ClearErrors is a POST because it changes state: it stamps a clear time into the
            // settings file.
            actions.Add(new Action
            {
                ActionId = Guid.Parse("32F39612-EEC8-44C5-A0C9-6C766C9531A1"),
                Name = "ClearErrors",
                DisplayName = "Clear error(s)",
                Description = "Clear this and all previous errors.",
                Method = "POST",
                Fields = new List<Field>()
                {
                    fieldResourceName,
                    fieldCategoryName,
                    fieldApplicationName
                }
            });

            actions.Add(new Action
            {
                ActionId = Guid.Parse("E549D086-10EF-45E3-A4C6-694084AF09DB"),
                Name = "ShowLogFiles",
                DisplayName = "Show log file(s)",
                Description = "Shows a list of all log files.",
                Method = "GET",
                Fields = new List<Field>()
                {
                    fieldResourceName,
                    fieldCategoryName,
                    fieldApplicationName,
                    fieldPage
                }
            });

            return actions;
        }

        #endregion

        #region Members

        #endregion

        #region Actions

        /// <summary>
        /// Returns one page of details for a log file event, choosing one of two templates by
        /// whether the event's end match is disabled. Any exception is turned into an Ok response
        /// that uses the Exception template rather than an error status, so the client always gets
        /// a renderable collection.
        /// </summary>
        public ApiCollection ShowDetails(string resourceName, string categoryName, string applicationName, int page)
        {
            try
            {
                // Normalizes the page number, so 0 or -3 becomes 1 before it is passed on.
                if (page <= 0)
                    page = 1;

                Collection collection = new Collection()
                {
                    Items = new List<Item>()
                };

                // Settings are read from disk on every call, so details reflect the current file
                // rather than the cached Source.
                SettingsModel settingsModel = LoadSettings(ReadFromSettingsFile());

                // Throws InvalidOperationException when the name matches no application; the catch
                // below reports it to the client as a message.
                var applicationId = GetApplicationIdFromName(settingsModel, applicationName);

                var logFileEvent = CheckLogFileHelper.GetLogFileEvent(settingsModel, resourceName, applicationId);

                // With the end match disabled, events have no end line to pair with, so a separate
                // helper and template are used for the details.
                if (logFileEvent.EndMatch.IsDisabled)
                {
                    // 25 is the page size, so page 2 asks the helper for entries 26 to 50.
                    var details = CheckLogFileHelper.GetDetailsEndMatchDisabled(settingsModel, resourceName, applicationId, 25, page);

                    collection.Items.Add(new Item()
                    {
                        Data = details
                    });

                    collection.Template = GetTemplate("ShowDetailsEndMatchDisabled");
                }
                else
                {
                    var details = CheckLogFileHelper.GetDetails(settingsModel, resourceName, applicationId, 25, page);

                    collection.Items.Add(new Item()
                    {
                        Data = details
                    });

                    collection.Template = GetTemplate("ShowDetails");
                }

                return Response_Ok_WithEtag(collection);
            }
            catch (Exception ex)
            {
                // The error message includes the resource name and the exception text, separated
                // by a CRLF.
                Collection collection = new Collection()
                {
                    Items = new List<Item>()
                };

                collection.Items.Add(new Item()
                {
                    Data = new BaseModel<string>(string.Format("Failed to Show Details '{0}'.\r\n{1}",
                        resourceName, ex.Message))
                });

                collection.Template = GetTemplate("Exception");

                return Response_Ok_WithEtag(collection);
            }
        }

        /// <summary>
        /// Marks every error up to now as cleared by storing the current time on the matching log
        /// file event and writing the whole settings model back to the file.
        /// </summary>
        public ApiCollection ClearErrors(string resourceName, string categoryName, string applicationName)
        {
            try
            {
                Collection collection = new Collection()
                {
                    Items = new List<Item>()
                };

                SettingsModel settingsModel = LoadSettings(ReadFromSettingsFile());

                var applicationId = GetApplicationIdFromName(settingsModel, applicationName);


                // The event returned here is part of settingsModel, so setting ClearDateTime on it
                // changes the model that is saved below.
                var logFileEvent = CheckLogFileHelper.GetLogFileEvent(settingsModel, resourceName, applicationId);

                // One DateTime value is used both for the stored clear time and for the message,
                // so the two show the same instant.
                var now = DateTime.Now;

                // The "O" round-trip format writes an ISO 8601 string that keeps the DateTime
                // kind, for example 2000-01-02T03:04:05.0000000+01:00 for local time.
                logFileEvent.ClearDateTime = string.Format("{0:O}", now);

                // Saving rewrites the full settings file from the model, including every other log
                // file event and application.
                WriteToSettingsFileJson(settingsModel);

                collection.Items.Add(new Item()
                {
                    Data = new BaseModel<string>(string.Format("Errors before '{0}' are now cleared and will not be shown again.",
                        SourceHelper.GetFormattedFileTime(settingsModel, now, true)))
                });

                collection.Template = GetTemplate("ClearErrors");

                return Response_Ok_WithEtag(collection);
            }
            catch (Exception ex)
            {
                // Failures are reported with the Exception template and an Ok status, as in
                // ShowDetails.
                Collection collection = new Collection()
                {
                    Items = new List<Item>()
                };

                collection.Items.Add(new Item()
                {
                    Data = new BaseModel<string>(string.Format("Failed to Clear Errors '{0}'.\r\n{1}",
                        resourceName, ex.Message))
                });

                collection.Template = GetTemplate("Exception");

                return Response_Ok_WithEtag(collection);
            }
        }

        /// <summary>
        /// Lists one page of the log files behind a resource, 25 per page.
        /// </summary>
        public ApiCollection ShowLogFiles(string resourceName, string categoryName, string applicationName, int page)
        {
            try
            {
                if (page <= 0)
                    page = 1;

                Collection collection = new Collection()
                {
                    Items = new List<Item>()
                };

                SettingsModel settingsModel = LoadSettings(ReadFromSettingsFile());

                var applicationId = GetApplicationIdFromName(settingsModel, applicationName);

                var logFiles = CheckLogFileHelper.GetLogFiles(settingsModel, resourceName,
                    applicationId, 25, page);

                collection.Items.Add(new Item()
                {
                    Data = logFiles
                });

                collection.Template = GetTemplate("ShowLogFiles");

                return Response_Ok_WithEtag(collection);
            }
            catch (Exception ex)
            {
                var message = string.Format("Failed to perform action 'Show log file(s)' for Resource '{0}'.\r\n{1}\r\n",
                    resourceName, ex.Message);

                return Response_InternalServerError("500", "Exception", message);
            }
        }

        /// <summary>
        /// Returns a single log file chosen by identifier as a Transfer object inside a collection.
        /// </summary>
        public ApiCollection DownloadLogFile(string resourceName, string categoryName, string applicationName,
            string identifier)
        {
            // Loading the settings, resolving the application and fetching the file all run before
            // the try block, so exceptions from these steps propagate to the caller rather than
            // becoming a Response_Exception.
            SettingsModel settingsModel = LoadSettings(ReadFromSettingsFile());

            var applicationId = GetApplicationIdFromName(settingsModel, applicationName);

            Gallerel.Libraries.Models.Generic.File.Transfer fileTransfer = null;
            fileTransfer = CheckLogFileHelper.GetFile(settingsModel, resourceName, applicationId, identifier);

            Collection collection = new Collection()
            {
                Items = new List<Item>()
            };

            try
            {
                collection.Items.Add(new Item()
                {
                    Data = fileTransfer
                });

                return Response_Ok(collection);
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Failed to download the file", "500");
            }
        }

        /// <summary>
        /// Returns the resource's log files packed into one zip Transfer, passing the identifier
        /// through to the helper.
        /// </summary>
        public ApiCollection DownloadAllLogFiles(string resourceName, string categoryName, string applicationName,
            string identifier)
        {
            // As in DownloadLogFile, failures while reading settings or building the zip happen
            // outside the try and propagate to the caller.
            SettingsModel settingsModel = LoadSettings(ReadFromSettingsFile());
            var applicationId = GetApplicationIdFromName(settingsModel, applicationName);

            Gallerel.Libraries.Models.Generic.File.Transfer fileTransfer = null;
            fileTransfer = CheckLogFileHelper.GetAllFilesAsZip(settingsModel, resourceName, applicationId,
                identifier);

            Collection collection = new Collection()
            {
                Items = new List<Item>()
            };

            try
            {
                collection.Items.Add(new Item()
                {
                    Data = fileTransfer
                });

                return Response_Ok(collection);

            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Failed to download the template file", "500");
            }
        }

        #endregion

        /// <summary>
        /// Get JSON Template from embedded file
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private static Template GetTemplate(string name)
        {
            // Builds the manifest resource name from the template name, so "ShowDetails" loads
            // Gallerel.MonitoringAgent.LogFileEvents.Templates.ShowDetails.html from the assembly
            // that holds ServiceApi.
            return Gallerel.Libraries.Common.Assemblies.EmbeddedResources.GetTemplate($"Gallerel.MonitoringAgent.LogFileEvents.Templates.{name}.html",
                Assembly.GetAssembly(typeof(ServiceApi)));
        }

        /// <summary>
        /// Maps an application name to its ApplicationId or throws InvalidOperationException when
        /// nothing matches.
        /// </summary>
        private static int GetApplicationIdFromName(SettingsModel settingsModel, string applicationName)
        {
            // string.Compare with two arguments is case-sensitive and culture-aware, so "Web" does
            // not match an application named "web". If names were duplicated, FirstOrDefault would
            // take the first in list order.
            var matchedApplication = settingsModel.Applications
                .Where(a => string.Compare(a.Name, applicationName) == 0).FirstOrDefault();

            var applicationId = 0;

            if (matchedApplication != null)
            {
                applicationId = matchedApplication.ApplicationId;
            }
            else
            {
                // The message tells the operator to bind the resource to a registered application
                // through Remote Configuration, which is what makes GetLogFileEvent and the other
                // helpers find a matching ApplicationId.
                throw new InvalidOperationException(string.Format("Failed to match ApplicationId for provided name '{0}'. Make sure configuration for Resource is bound to a registered Application using Remote Configuration for this Monitoring Agent", applicationName));
            }

            return applicationId;
        }

        #region Constructor

        /// <summary>
        /// Passes the connection and settings by ref to the base class and keeps its own reference
        /// to the same settings.
        /// </summary>
        public ServiceApi(string version, ref ApiConnection apiConnection, string currentUser,
            ref IServiceSettings settings)
            : base(version, ref apiConnection, currentUser, ref settings, typeof(ServiceApi))
        {
            _settings = settings;

            // A fresh GUID per instance gives each ServiceApi its own cache keys, so its cached
            // Source and configuration are keyed separately from any other instance.
            _configurationCacheKey = Guid.NewGuid().ToString();
            _sourceCacheKey = Guid.NewGuid().ToString();
        }

        #endregion

        /// <summary>
        /// Writes through the base Log only while EnableDebugOutput is on; SaveConfiguration can
        /// switch this at runtime.
        /// </summary>
        protected void LogDebug(string msg)
        {
            if (_settings.EnableDebugOutput)
                Log(msg);
        }

        #region Source Contract

        /// <summary>
        /// Answers the Source contract: an unauthenticated caller gets Source_Unauthorized.
        /// Otherwise it returns a cached Source or builds one from the settings file.
        /// </summary>
        public Source Source()
        {
            LogDebug("Request for /Source");

            if (!IsAuthenticated())
            {
                LogDebug("Request for /Source return Unauthorized");

                return Source_Unauthorized();
            }

            LogDebug(string.Format("Cache key '{0}'", _sourceCacheKey));

            // The cache is looked up by key, and a null result is treated as a cache miss.
            Cache cache = new Cache();

            var source = (Source)cache.Get(_sourceCacheKey);

            if (source == null)
            {
                string jsonSettings = ReadFromSettingsFile();

                SettingsModel settingsModel = LoadSettings(jsonSettings);

                // The Source carries the fixed categories from CategoriesHelper and the
                // application list straight from the settings model.
                source = new Source
                {
                    Extensions = SourceExtensions.None,
                    Resources = new List<Resource>(),
                    Categories = CategoriesHelper.CreateCategories(),
                    Applications = settingsModel.Applications,
                };

                // Each configured log file event becomes exactly one resource, in configuration
                // order, and its state comes from CheckLogFileHelper.CheckLogFileEvent.
                foreach (LogFileEvent logFileMon in settingsModel.LogFileEvents)
                {
                    source.Resources.Add(CheckLogFileHelper.CheckLogFileEvent(logFileMon, settingsModel));
                }


                // Caches the built Source for DefaultCacheTime, so later calls skip re-reading the
                // file and re-checking the logs until the entry expires.
                cache.Add(_sourceCacheKey, source, CachePriority.Default, _settings.DefaultCacheTime);

            }

            LogDebug("Return Source");

            return Source_Ok_WithEtag(source);
        }

        #endregion

        #region Actions Contract

        /// <summary>
        /// Returns the action catalogue from GetActions, with each Action in its own Item and the
        /// collection stamped with the service version.
        /// </summary>
        public override ApiCollection Actions(string filter = "")
        {
            if (!IsAuthenticated())
                return Response_Unauthorized();

            Collection collection = new Collection()
            {
                Version = _version,
                Items = new List<Item>()
            };


            // The filter is forwarded to GetActions unchanged.
            var moduleActions = GetActions(filter);

            // Build response
            foreach (var action in moduleActions)
            {
                Item item = new Item()
                {
                    Data = action
                };

                collection.Items.Add(item);
            }

            return Response_Ok_WithEtag(collection);
        }

        #endregion

        #region Configuration Contract

        /// <summary>
        /// Gets current configuration
        /// </summary>
        /// <returns></returns>
        public override ApiCollection Configuration()
        {
            try
            {
                // Authentication is checked inside the try, so a failure there also ends up as the
                // bare 500 response below.
                if (!IsAuthenticated()) return Response_Unauthorized();

                return Response_Ok_WithEtag(GetCollectionConfiguration());
            }
            catch
            {
                // Any exception is replaced by a 500 with empty title and message, so no exception
                // detail reaches the caller.
                return Response_InternalServerError("500", "", "");
            }
        }

        /// <summary>
        /// Save configuration
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        public override ApiCollection SaveConfiguration(string settings)
        {
            // Saves a configuration only when it is valid. The steps are: deserialize, validate,
            // update the live settings, write the file, then evict the cached configuration. The
            // evict comes after the write so that the closing GetCollectionConfiguration call
            // rebuilds from the new file.
            try
            {
                if (!IsAuthenticated()) return Response_Unauthorized();

                SettingsModel settingsModel = LoadSettings(settings);

                List<Error> listErrors;

                // On any validation error nothing is written and the full error list goes back in
                // a bad request, so the caller sees every problem at once.
                if (!IsValidConfiguration(settingsModel, out listErrors))
                {
                    return Response_BadRequest("", "Configuration error",
                        "The configuration contains errors and was not saved update configuration and save again",
                        listErrors);
                }

                // The live settings are updated before the file is written, so debug logging
                // follows the new value at once.
                _settings.EnableDebugOutput = settingsModel.Debug;
                _settings.Environment = settingsModel.Environment;

                WriteToSettingsFileJson(settingsModel);

                Cache cache = new Cache();

                // Only the configuration entry is removed; a cached Source stays until its own
                // cache time runs out.
                cache.Remove(_configurationCacheKey);

                return Response_Ok(GetCollectionConfiguration());
            }
            catch (Exception ex)
            {
                // The exception's full ToString text, stack trace included, is returned as the
                // message.
                return Response_InternalServerError("500", "Error while saving settings", ex.ToString());
            }
        }

        /// <summary>
        /// Saves settingsModel config and clears cache.
        /// </summary>
        /// <param name="settingsModel"></param>
        /// <returns></returns>
        private void SaveSettingsAndClearCache(SettingsModel settingsModel)
        {
            // A local copy of the field is needed because a field cannot be passed by ref from
            // here with the intended meaning; the method changes the shared object that both refer
            // to.
            var settings = _settings;
            UpdateServiceSettingsFromModel(ref settings, settingsModel);

            WriteToSettingsFileJson(settingsModel);

            Cache cache = new Cache();

            cache.Remove(_configurationCacheKey);
        }

        /// <summary>
        /// Copies debug and environment from the model onto the service settings and sets
        /// DefaultCacheTime to 10, the value passed to the cache in Source and
        /// GetCollectionConfiguration.
        /// </summary>
        public static void UpdateServiceSettingsFromModel(ref IServiceSettings settings, SettingsModel settingsModel)
        {
            settings.EnableDebugOutput = settingsModel.Debug;
            settings.Environment = settingsModel.Environment;
            settings.DefaultCacheTime = 10;
        }

        /// <summary>
        /// Runs every check and gathers all failures instead of stopping at the first one; the
        /// result is true only when no error was added.
        /// </summary>
        private bool IsValidConfiguration(SettingsModel settingsModel, out List<Error> errors)
        {
            errors = new List<Error>();
            var duplicates = false;

            errors = new List<Error>();

            // A missing or empty application list gives APP-001. With no applications, the
            // per-event check below then reports every log file event as a mismatch.
            if (settingsModel.Applications == null || settingsModel.Applications.Count == 0)
            {
                errors.Add(new Error
                {
                    Code = "APP-001",
                    Title = "Configuration error",
                    Message = "No Applications are defined. You must associate all configurations with an Application. Add one or more Applications and retry the operation."
                });
            }

            else
            {
                // Names are grouped with default string equality, which is case-sensitive, so
                // "App" and "app" are not duplicates; null or empty names are left out of the
                // check.
                duplicates = settingsModel.Applications
                    .Where(t => !string.IsNullOrEmpty(t.Name))
                    .GroupBy(x => (x.Name))
                    .Any(g => g.Count() > 1);

                if (duplicates)
                {
                    errors.Add(new Error
                    {
                        Code = "APP-002",
                        Title = "Duplicate error",
                        Message = "Duplicates of Applications (Name) are not allowed. Make sure to set unique names"
                    });
                }

                // Ids are grouped by their formatted text, so two applications both with id 3 form
                // a group of two and produce APP-003.
                duplicates = settingsModel.Applications
                    .Where(t => !string.IsNullOrEmpty(string.Format("{0}", t.ApplicationId)))
                    .GroupBy(x => string.Format("{0}", x.ApplicationId))
                    .Any(g => g.Count() > 1);

                if (duplicates)
                {
                    errors.Add(new Error
                    {
                        Code = "APP-003",
                        Title = "Duplicate error",
                        Message = "Duplicates of Applications (ApplicationId) are not allowed. Make sure to set unique Ids"
                    });
                }
            }


            // Each log file event is checked on its own, so one bad event can add several errors.
            foreach (var logFileEvents in settingsModel.LogFileEvents)
            {
                // Every event must point at an ApplicationId present in Applications;
                // GetApplicationIdFromName later depends on this binding.
                if (!settingsModel.Applications.Any(cus => cus.ApplicationId == logFileEvents.ApplicationId))
                {
                    errors.Add(new Error
                    {
                        Code = "SMB-001",
                        Title = "Mismatch",
                        Message = string.Format("SMB Folder configuration {0} is configured to use ApplicationId '{1}' which does not exists in the Applications collection", logFileEvents.Name, logFileEvents.ApplicationId)
                    });
                }

                // The file filter is optional: a blank filter is skipped, and only a non-blank one
                // must be a valid regular expression.
                if (!string.IsNullOrWhiteSpace(logFileEvents.Filter) &&
                    !RegExValidator.IsRegExValid(logFileEvents.Filter))
                {
                    errors.Add(new Error
                    {
                        Code = "-1",
                        Title = "Filter expression",
                        Message = string.Format("Log File Event: {0}, filter '{1}' is not a valid regular expression", logFileEvents.Name, logFileEvents.Filter)
                    });
                }

                // LineContains, MatchDate and MatchValue on the start match are always checked,
                // whatever their content, while ErrorIfOnLine is checked only when it is not
                // blank.
                if (!RegExValidator.IsRegExValid(logFileEvents.StartMatch.LineContains))
                {
                    errors.Add(new Error
                    {
                        Code = "-1",
                        Title = "Start line expression",
                        Message = string.Format("Log File Event: {0}, start line contains '{1}' is not a valid regular expression", logFileEvents.Name, logFileEvents.StartMatch.LineContains)
                    });
                }

                if (!RegExValidator.IsRegExValid(logFileEvents.StartMatch.MatchDate))
                {
                    errors.Add(new Error
                    {
                        Code = "-1",
                        Title = "Start match date expression",
                        Message = string.Format("Log File Event: {0}, start match date '{1}' is not a valid regular expression", logFileEvents.Name, logFileEvents.StartMatch.MatchDate)
                    });
                }

                if (!RegExValidator.IsRegExValid(logFileEvents.StartMatch.MatchValue))
                {
                    errors.Add(new Error
                    {
                        Code = "-1",
                        Title = "Start match value expression",
                        Message = string.Format("Log File Event: {0}, start match value '{1}' is not a valid regular expression", logFileEvents.Name, logFileEvents.StartMatch.MatchValue)
                    });
                }

                if (!string.IsNullOrWhiteSpace(logFileEvents.StartMatch.ErrorIfOnLine) &&
                    !RegExValidator.IsRegExValid(logFileEvents.StartMatch.ErrorIfOnLine))
                {
                    errors.Add(new Error
                    {
                        Code = "-1",
                        Title = "Start error if found on line expression",
                        Message = string.Format("Log File Event: {0}, start error if found on line '{1}' is not a valid regular expression", logFileEvents.Name, logFileEvents.StartMatch.ErrorIfOnLine)
                    });
                }

                // The end match gets the same checks as the start match: three expressions always,
                // ErrorIfOnLine only when non-blank.
                if (!RegExValidator.IsRegExValid(logFileEvents.EndMatch.LineContains))
                {
                    errors.Add(new Error
                    {
                        Code = "-1",
                        Title = "End line expression",
                        Message = string.Format("Log File Event: {0}, end line contains '{1}' is not a valid regular expression", logFileEvents.Name, logFileEvents.EndMatch.LineContains)
                    });
                }

                if (!RegExValidator.IsRegExValid(logFileEvents.EndMatch.MatchDate))
                {
                    errors.Add(new Error
                    {
                        Code = "-1",
                        Title = "End match date expression",
                        Message = string.Format("Log File Event: {0}, end match date '{1}' is not a valid regular expression", logFileEvents.Name, logFileEvents.EndMatch.MatchDate)
                    });
                }

                if (!RegExValidator.IsRegExValid(logFileEvents.EndMatch.MatchValue))
                {
                    errors.Add(new Error
                    {
                        Code = "-1",
                        Title = "End match value expression",
                        Message = string.Format("Log File Event: {0}, end match value '{1}' is not a valid regular expression", logFileEvents.Name, logFileEvents.EndMatch.MatchValue)
                    });
                }

                if (!string.IsNullOrWhiteSpace(logFileEvents.EndMatch.ErrorIfOnLine) &&
                    !RegExValidator.IsRegExValid(logFileEvents.EndMatch.ErrorIfOnLine))
                {
                    errors.Add(new Error
                    {
                        Code = "-1",
                        Title = "End error if found on line expression",
                        Message = string.Format("Log File Event: {0}, end error if found on line '{1}' is not a valid regular expression", logFileEvents.Name, logFileEvents.EndMatch.ErrorIfOnLine)
                    });
                }

                // IncludeFileByTime must be set. A null value adds an error, and the time span
                // check below is skipped because null matches none of its three cases.
                if (logFileEvents.IncludeFileByTime == null)
                {
                    errors.Add(new Error
                    {
                        Code = "-1",
                        Title = "Include files by time",
                        Message = string.Format("Log File Event: {0}, Include files by time is not set", logFileEvents.Name)
                    });
                }


                 // Only the three time-span based modes need IncludeFileTimeSpan. TimeSpan.Parse
                 // accepts "01:30:00" as ninety minutes and "1.02:00:00" as one day and two hours.
                 // A value like "abc" throws, and the exception message is put into the error.
                 if (logFileEvents.IncludeFileByTime == IncludeFileByTime.CreatedClearTimeSpan || logFileEvents.IncludeFileByTime == IncludeFileByTime.CreatedTimeSpan || logFileEvents.IncludeFileByTime == IncludeFileByTime.ModifiedTimeSpan)
                 {
                     try
                     {
                         TimeSpan.Parse(logFileEvents.IncludeFileTimeSpan);
                     }
                     catch (Exception ex)
                     {
                         errors.Add(new Error
                         {
                             Code = "-1",
                             Title = "File time span",
                             Message = string.Format("Log File Event: {0}, file time span '{1}' is not a valid time span, error: {2}", logFileEvents.Name, logFileEvents.IncludeFileTimeSpan, ex.Message)
                         });
                     }
                 }

            }

            return errors.Count == 0;
        }

        /// <summary>
        /// Loads settings model from json file
        /// </summary>
        /// <param name="jsonSettings"></param>
        /// <returns></returns>
        public static SettingsModel LoadSettings(string jsonSettings)
        {
            // Newtonsoft.Json maps the JSON onto SettingsModel; properties missing from the JSON
            // keep their default values.
            var settingsModel = Newtonsoft.Json.JsonConvert
                .DeserializeObject<SettingsModel>(jsonSettings);

            // An absent Applications list becomes empty, so lookups and validation can enumerate
            // it without null checks.
            if (settingsModel.Applications == null)
                settingsModel.Applications = new List<Application>();

            return settingsModel;
        }

        /// <summary>
        /// Gets the collection configuration.
        /// </summary>
        /// <returns></returns>
        private Collection GetCollectionConfiguration()
        {
            Cache cache = new Cache();

            var remoteConfiguration = (Gallerel.Libraries.Models.Generic.AutoFields.RemoteConfiguration)cache.Get(_configurationCacheKey);

            if (remoteConfiguration == null)
            {
                remoteConfiguration = new Gallerel.Libraries.Models.Generic.AutoFields.RemoteConfiguration();

                // Reads the typed model straight from the settings file and reserializes it, so
                // the client gets compact JSON in the model's shape.
                var settingsModel = ReadFromSettingsFileJson<SettingsModel>();
                var jobject = Newtonsoft.Json.Linq.JObject.FromObject(settingsModel);
                remoteConfiguration.Settings = jobject.ToString(Newtonsoft.Json.Formatting.None);

                // The schema comes from RemoteConfigJsonHelper and is sent with the settings so
                // the client can build its form.
                remoteConfiguration.Schema = RemoteConfigJsonHelper.GetSchema();

                // The combined settings and schema are cached for DefaultCacheTime under this
                // instance's configuration key.
                cache.Add(_configurationCacheKey, remoteConfiguration, CachePriority.Default, _settings.DefaultCacheTime);
            }

            return CreateCollection_SingleOk(remoteConfiguration);
        }

        #endregion

        /// <summary>
        /// Get configuration
        /// </summary>
        /// <returns></returns>
        public ApiCollection ExportConfiguration()
        {
            try
            {
                if (!IsAuthenticated()) return Response_Unauthorized();

                SettingsModel settingsModel = ReadFromSettingsFileJson<SettingsModel>();
                var jobject = Newtonsoft.Json.Linq.JObject.FromObject(settingsModel);
                return Response_Ok_WithEtag(CreateCollection_SingleOk(jobject.ToString(Newtonsoft.Json.Formatting.Indented)));
            }
            catch (Exception ex)
            {
                // Failures are logged with the exception and reported as a 500 carrying only the
                // exception message.
                LogError("Failed to get export configuration", ex);

                return Response_InternalServerError("500", "Error", ex.Message);
            }
        }

        /// <summary>
        /// Import configuration
        /// </summary>
        /// <returns></returns>
        public ApiCollection ImportConfiguration(string settings)
        {
            try
            {
                if (!IsAuthenticated()) return Response_Unauthorized();

                // SaveConfiguration runs its own authentication check and catches its own
                // exceptions, so errors inside it are not raised into this method's catch.
                SaveConfiguration(settings);

                SettingsModel settingsModel = ReadFromSettingsFileJson<SettingsModel>();
                var jobject = Newtonsoft.Json.Linq.JObject.FromObject(settingsModel);
                return Response_Ok_WithEtag(CreateCollection_SingleOk(jobject.ToString(Newtonsoft.Json.Formatting.Indented)));
            }
            catch (Exception ex)
            {
                LogError("Failed to get import configuration", ex);

                return Response_InternalServerError("500", "Error", ex.Message);
            }
        }
    }
}
