/*
 * Serves the log-file monitoring part of an agent's API. It builds the Source of monitored
 * resources from the settings file, publishes a fixed list of UI actions, and handles those
 * actions: editing and saving thresholds, error reports, file lists, clearing errors, and deleting
 * or downloading files. It also reads, saves, imports and exports the remote configuration. Each
 * handler reads the settings JSON afresh through ReadFromSettingsFileJson. Most handlers then
 * choose the LogFiles list for category "Content File" and the LogFileEvents list otherwise, and
 * wrap their result in a Collection with embedded HTML templates. Source and configuration results
 * are cached per instance under two random keys, and writers remove those entries so the next read
 * rebuilds them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using LazyCache;
using Gallerel.Libraries.Api;
using Gallerel.Libraries.Common.Assemblies;
using Gallerel.Libraries.Common.Cache;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.AutoFields;
using Gallerel.Libraries.Models.Generic.File;
using Gallerel.Libraries.Models.Generic.Mustache.Actions;
using Gallerel.Libraries.Models.Generic.Mustache.Fields;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.Models;
using Gallerel.MonitoringAgent.LogFileParser.Contracts;
using Gallerel.MonitoringAgent.LogFileParser.Helpers;
using Gallerel.MonitoringAgent.LogFileParser.Models.Data;
using Gallerel.MonitoringAgent.LogFileParser.Models.Settings;
using Gallerel.MonitoringAgent.LogFileParser.Models.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Flurl;
using log4net;
using Gallerel.Libraries.Contracts.ServiceContracts;
using Gallerel.Libraries.Models.Generic.Diagnostics;
using Action = Gallerel.Libraries.Models.Generic.Mustache.Actions.Action;

namespace Gallerel.MonitoringAgent.LogFileParser
{
    /// <summary>
    ///     Datasource implementation
    /// </summary>
    public class ServiceApi : MonitoringAgentServiceApiBase, ILogFileParserContract
    {
        /// <summary>
        /// Per-instance LazyCache store created in the constructor; it holds at most the Source and
        /// the remote configuration, each under its own key with an absolute expiry.
        /// </summary>
        internal readonly IAppCache _cache;
        /// <summary>
        /// Random key for the cached RemoteConfiguration; Save and SaveConfiguration remove it so
        /// Configuration rebuilds from the file.
        /// </summary>
        private readonly string _configurationCacheKey;
        /// <summary>
        /// Random key for the cached Source; only SaveConfigToFile removes it, otherwise it lives
        /// until its expiry.
        /// </summary>
        private readonly string _sourceCacheKey;
        /// <summary>
        /// The same settings object passed to the base constructor; debug output, environment and
        /// cache lifetime are read from it and updated on it.
        /// </summary>
        private readonly IServiceSettings _settings;
        /// <summary>
        /// Static logger shared by every instance; ShowErrorReport writes its failures here rather
        /// than through the base LogError.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger("ServiceApi");



        /// <summary>
        /// Builds the four actions from scratch on each call; filter is accepted but does not
        /// change the result.
        /// </summary>
        public static List<Action> GetActions(string filter = "")
        {
            var actions = new List<Action>();

            // The Field objects below are shared by reference among several actions rather than
            // copied per action.
            var resourceNameField = new Field
            {
                Name = "resourceName",
                FieldType = FieldType.String,
                Description = "Name of the resource"
            };
            var categoryNameField = new Field
            {
                Name = "categoryName",
                FieldType = FieldType.String,
                Description = "Name of the category"
            };
            var applicationNameField = new Field
            {
                Name = "applicationName",
                FieldType = FieldType.String,
                Description = "Name of the application"
            };

            var pageField = new Field
            {
                Name = "page",
                FieldType = FieldType.Int,
                Description = "Page to show"
            };

            // The ActionId values are constants, so each action keeps the same identifier across
            // calls and instances. Each Name equals a public method of this class, and
            // resourceName, categoryName and applicationName equal that method's parameter names.
            actions.Add(new Action
            {
                ActionId = Guid.Parse("C14358F8-1445-4E9F-99D3-AAFEE0D0C7BE"),
                Name = "ShowErrorReport",
                DisplayName = "Error report",
                Description = "Show a detailed error report",
                Method = "GET",
                Fields = new List<Field>
                {
                    resourceNameField,
                    categoryNameField,
                    applicationNameField,
                    pageField
                }
            });

            // Unlike the GET actions, ClearErrors is a POST and carries no page field, because the
            // ClearErrors method pages nothing.
            actions.Add(new Action
            {
                ActionId = Guid.Parse("32F39612-EEC8-44C5-A0C9-6C766C9531A1"),
                Name = "ClearErrors",
                DisplayName = "Clear error(s)",
                Description = "Clear errors (ignore entries according to the current Monitoring configuration)",
                Method = "POST",
                Fields = new List<Field>
                {
                    resourceNameField,
                    categoryNameField,
                    applicationNameField
                }
            });

            actions.Add(new Action
            {
                ActionId = Guid.Parse("E549D086-10EF-45E3-A4C6-694084AF09DB"),
                Name = "ShowLogFiles",
                DisplayName = "Show log file(s)",
                Description = "Show a list of log files included in the Monitoring",
                Method = "GET",
                Fields = new List<Field>
                {
                    resourceNameField,
                    categoryNameField,
                    applicationNameField,
                    pageField
                }
            });

            // Edit lists a page field, although the Edit method below takes only resource,
            // category and application names.
            actions.Add(new Action
            {
                ActionId = Guid.Parse("F9074895-33A4-4664-B373-4AFF82E6084F"),
                Name = "Edit",
                DisplayName = "Edit",
                Description = "Edit the time based thresholds",
                Method = "GET",
                Fields = new List<Field>
                {
                    resourceNameField,
                    categoryNameField,
                    applicationNameField,
                    pageField
                }
            });

            return actions;
        }

        /// <summary>
        /// Accepts only the two categories that have thresholds. Both route to the same builder,
        /// which tells them apart again by name.
        /// </summary>
        public ApiCollection Edit(string resourceName, string categoryName, string applicationName)
        {
            //Fix characters for Url Encoded
            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            try
            {
                // Any category other than these two gets an error response naming the category;
                // nothing is read from the settings file in that case.
                if (Strings.Compare(categoryName, "Log File Events", true) || Strings.Compare(categoryName, "Content File", true))
                {
                    return EditLogFileEventsThresholds(resourceName, applicationName, categoryName);
                }
                else
                {
                    return Response_InternalServerError("400", "Bad Category",
                        "The Category '" + categoryName +
                        "' does not match any of the Categories implementing the Edit action", null);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from reading settings or building the view end up here, with the
                // exception message appended after a line break.
                return Response_InternalServerError("500", "Exception",
                    "There is a problem to Edit the '" + resourceName + "' configuration.\r\n" + ex.Message, null);
            }
        }

        /// <summary>
        /// Edit Log File Events - Thresholds
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="applicationName"></param>
        /// <param name="categoryName"></param>
        /// <returns></returns>
        private ApiCollection EditLogFileEventsThresholds(string resourceName, string applicationName, string categoryName)
        {
            // The view holds one item with two groups: configuration (where files are found) and
            // definition (the editable description, clear time and thresholds).
            var collection = new Collection
            {
                Items = new List<Item>()
            };
            // Settings are read from the file on each call, not from the cached configuration, so
            // edits made through Save show up at once.
            var settingsModel = ReadFromSettingsFileJson<SettingsModel>();
            LogFileBase fileConfiguration = null;
            var isDateMatch = false;

            // "Content File" resources come from LogFiles and take their date-match flag from the
            // entry. Any other category uses LogFileEvents with the flag forced to true. Names are
            // matched through Strings.Compare, and the first match wins when two entries share a
            // name.
            if (Strings.Compare("Content File", categoryName, true))
            {
                fileConfiguration = settingsModel.LogFiles.Where(fs => Strings.Compare(fs.Name, resourceName, true))
                    .FirstOrDefault();
                // The cast cannot fail here because fileConfiguration came from the LogFiles list;
                // a null entry leaves isDateMatch false.
                isDateMatch = fileConfiguration != null && ((LogFile)fileConfiguration).IsDateMatch;
            }
            else
            {
                isDateMatch = true;
                fileConfiguration = settingsModel.LogFileEvents.Where(fs => Strings.Compare(fs.Name, resourceName, true))
                    .FirstOrDefault();
            }

            // No entry with that name in the chosen list gives a 400 response instead of an
            // exception.
            if (fileConfiguration == null)
                return
                    Response_BadRequest("400", "Exception",
                        "Failed to Edit settings for '" + resourceName + "'." + "\r\n The Log File Events configuration should not be empty");

            // Label shown when IncludeFileByTime is null, or when no time option has a Key equal
            // to the enum's integer value.
            var includeFileByTimeType = "not set";
            if (fileConfiguration.IncludeFileByTime != null)
            {
                // The enum value is compared as an int against each option's Key, and that
                // option's Value becomes the label shown in the form.
                var item = TimeOptions.GetTimeOptions.FirstOrDefault(t =>
                    t.Key == (int) fileConfiguration.IncludeFileByTime.Value);

                if (item.Value != null) includeFileByTimeType = item.Value;
            }

            // Field names in these anonymous objects are the names the EditConfigurationThresholds
            // template binds to, so renaming one changes what the page receives.
            collection.Items.Add(new Item
            {
                Data = new
                {
                    configuration = new {
                        folder = fileConfiguration.Folder,
                        filter = fileConfiguration.Filter,
                        applicationName,
                        includeFileByTimeType = includeFileByTimeType,
                        includeChildFolder = fileConfiguration.IncludeChildFolder,
                        includeChildFolderText = fileConfiguration.IncludeChildFolder ? "Yes" : "No",
                        default_Folder = fileConfiguration.Folder,
                        isDateMatched = isDateMatch
                    },
                    definition = new {
                        categoryName = categoryName,
                        resourceName,
                        description = fileConfiguration.Description,
                        clearDateTime = fileConfiguration.ClearDateTime,
                        readonlyResourceName = Strings.Compare("Content File", categoryName, true) ? "readonly" : string.Empty,
                        isDisabled = Strings.Compare("Content File", categoryName, true),
                        warningTimeSpan = fileConfiguration.WarningTimeSpan,
                        errorTimeSpan = fileConfiguration.ErrorTimeSpan
                    }
                }
            });

            // _CommonScripts is loaded together with the edit template, in that order.
            collection.Template = GetTemplates(new List<string> { "_CommonScripts", "EditConfigurationThresholds" });
            return Response_Ok_WithEtag(collection);
        }

        /// <summary>
        /// Deletes one file belonging to a configured resource. data carries the file path in
        /// URL-encoded form, and the file must lie under that resource's configured folder.
        /// </summary>
        public ApiCollection Delete(string resourceName, string categoryName, string applicationName, string data)
        {
            //Fix characters for Url Encoded
            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            try
            {
                var collection = new Collection
                {
                    Items = new List<Item>()
                };

                ExecutedActionMessage created = null;

                var settingsModel = ReadFromSettingsFileJson<SettingsModel>();
                LogFileBase logFileSetting = null;

                // Category picks the list as in Edit; any other category returns at once without
                // touching the disk.
                if (Strings.Compare("Content File", categoryName, true))
                {
                    logFileSetting = settingsModel.LogFiles.Where(fs => Strings.Compare(fs.Name, resourceName, true))
                        .FirstOrDefault();
                }
                else if (Strings.Compare("Log File Events", categoryName, true))
                {
                    logFileSetting = settingsModel.LogFileEvents.Where(fs => Strings.Compare(fs.Name, resourceName, true))
                        .FirstOrDefault();
                }
                else
                {
                    created = new ExecutedActionMessage
                    {
                        Message = "There is a problem matching a monitoring configuration with the following name: '" +
                                  resourceName + "'.",
                        StatusOk = false
                    };
                    return Response_InternalServerError("400", "Bad Category", created.Message);
                }

                if (logFileSetting != null)
                {
                    // Flurl decoding with true, so a '+' in data becomes a space as well as
                    // %-sequences being decoded.
                    var filePath = Url.Decode(data, true);
                    // Trailing separators are trimmed and exactly one is added, so "C:\Logs" and
                    // "C:\Logs\" both become "C:\Logs\". A file in "C:\Logs2\" then fails the
                    // prefix test below, which a bare "C:\Logs" prefix would pass.
                    var folderPath = Path.GetFullPath(logFileSetting.Folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;

                    // The file must exist and its full path must start with the folder prefix,
                    // ignoring case. A relative data path is resolved against the process's
                    // current directory by GetFullPath.
                    if (File.Exists(filePath) && Path.GetFullPath(filePath).StartsWith(folderPath, StringComparison.OrdinalIgnoreCase))
                    {
                        File.Delete(filePath);

                        created = new ExecutedActionMessage
                        {
                            StatusOk = true
                        };

                        collection.Items.Add(new Item
                        {
                            Data = created
                        });

                        // A successful delete returns an item whose ExecutedActionMessage has
                        // StatusOk true and no message text.
                        return Response_Ok(collection);
                    }
                    else
                    {
                        created = new ExecutedActionMessage
                        {
                            Message = "There is a problem to delete the file: '" + filePath + "'.",
                            StatusOk = false
                        };
                        // A missing file and a file outside the folder produce the same "File not
                        // found" response.
                        return Response_InternalServerError("400", "File not found", created.Message);
                    }
                }
                else
                {
                    created = new ExecutedActionMessage
                    {
                        Message = "There is a problem matching a monitoring configuration with the following name: '" +
                                  resourceName + "'.",
                        StatusOk = false
                    };
                    return Response_InternalServerError("400", "Bad Configuration", created.Message);
                }
            }
            catch (Exception ex)
            {
                // IO failures from File.Delete, such as a locked file or denied access, are turned
                // into this 500 response with the raw data value in the text.
                return Response_InternalServerError("500", "Exception",
                    "There is a problem to delete the file '" + data + "' for category '" + categoryName + "'.\r\n" +
                    ex.Message);
            }
        }

        /// <summary>
        /// Stores the threshold edits from the form. data is JSON for FileThresholds; the matching
        /// entry is changed in memory, the whole settings model is written back, and both caches
        /// are dropped.
        /// </summary>
        public ApiCollection Save(string resourceName, string categoryName, string applicationName, string data)
        {
            //Fix characters for Url Encoded
            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            try
            {
                var collection = new Collection
                {
                    Items = new List<Item>()
                };

                ExecutedActionMessage created = null;

                var settingsModel = ReadFromSettingsFileJson<SettingsModel>();
                LogFileBase logFileSetting = null;

                // Resources are matched by name within the category's list only; applicationName
                // is not used to narrow the match here.
                if (Strings.Compare("Content File", categoryName, true))
                {
                    logFileSetting = settingsModel.LogFiles.Where(fs => Strings.Compare(fs.Name, resourceName, true))
                        .FirstOrDefault();
                }
                else if (Strings.Compare("Log File Events", categoryName, true))
                {
                    logFileSetting = settingsModel.LogFileEvents.Where(fs => Strings.Compare(fs.Name, resourceName, true))
                        .FirstOrDefault();
                }
                else
                {
                    created = new ExecutedActionMessage
                    {
                        Message = "There is a problem to match the Monitoring configuration with the name: '" +
                                  resourceName + "'. This issue may be the result of a recent change in the configuration. Please wait a minute, then refresh the page and retry the operation.",
                        StatusOk = false
                    };
                    return Response_InternalServerError("400", "Bad Category", created.Message);
                }

                if (logFileSetting != null)
                {
                    // Malformed JSON or a missing field throws, and the catch below turns that
                    // into a 500 response before anything is written.
                    var fileThresholds = JsonConvert.DeserializeObject<FileThresholds>(data);
                    logFileSetting.Description = fileThresholds.Description;

                    // Parsing then formatting normalises the text, for example "1:30" becomes
                    // "01:30:00". Text that TimeSpan.Parse rejects throws before any change
                    // reaches the file.
                    logFileSetting.WarningTimeSpan = TimeSpan.Parse(fileThresholds.WarningTimeSpan).ToString();
                    logFileSetting.ErrorTimeSpan = TimeSpan.Parse(fileThresholds.ErrorTimeSpan).ToString();

                    // Blank or whitespace clear time removes the stored value by setting it to
                    // null.
                    if (!string.IsNullOrWhiteSpace(fileThresholds.ClearDateTime))
                    {
                        DateTime parsedDateTime;
                        if (DateTime.TryParse(fileThresholds.ClearDateTime, out parsedDateTime))
                        {
                            // TryParse only validates; the text is stored exactly as sent, not
                            // reformatted into the UTC format ClearErrors uses.
                            logFileSetting.ClearDateTime = fileThresholds.ClearDateTime;
                        }
                        else
                        {
                            throw new Exception("The date time (" + fileThresholds.ClearDateTime + "), is not in a valid date time format."); 
                        }
                    }
                    else
                    {
                        logFileSetting.ClearDateTime = null;
                    }

                    // The write happens only after every field has been validated, so a failure
                    // above leaves the file unchanged.
                    SaveConfigToFile(settingsModel);

                    created = new ExecutedActionMessage
                    {
                        StatusOk = true
                    };

                    collection.Items.Add(new Item
                    {
                        Data = created
                    });

                    return Response_Ok(collection);
                }
                else
                {
                    created = new ExecutedActionMessage
                    {
                        Message = "There is a problem matching a monitoring configuration with the following name: '" +
                                  resourceName + "'.",
                        StatusOk = false
                    };
                    // A known category whose list has no entry with that name gets this response;
                    // the in-memory model is discarded unsaved.
                    return Response_InternalServerError("400", "Bad Configuration", created.Message);
                }
            }
            catch (Exception ex)
            {
                return Response_InternalServerError("500", "Exception",
                    "There is a problem to save the '" + resourceName + "' configuration for category '" + categoryName + "'.\r\n" +
                    ex.Message);
            }
        }

        /// <summary>
        /// Save config to file.
        /// </summary>
        /// <param name="settingsModel">The settings model.</param>
        private void SaveConfigToFile(SettingsModel settingsModel)
        {
            // IServiceSettings is an interface, so the local variable refers to the same object as
            // _settings and the update below changes the instance's live settings, including a
            // DefaultCacheTime of 60.
            var settings = _settings;
            UpdateServiceSettingsFromModel(ref settings, settingsModel);
            // Writing must come before the cache removals so that a rebuild triggered right after
            // reads the new file.
            WriteToSettingsFileJson(settingsModel);

            // Remove cache entries.
            _cache.Remove(_configurationCacheKey);
            // Both entries are dropped, so the next Source and Configuration calls rebuild from
            // the saved file instead of waiting for expiry.
            _cache.Remove(_sourceCacheKey);
        }

        /// <summary>
        /// Shows one page of error details for a resource, 25 entries per page. The category
        /// selects both the helper that gathers the entries and the template that renders them.
        /// </summary>
        public ApiCollection ShowErrorReport(string resourceName, string categoryName, string applicationName,
            int page)
        {
            try
            {
                // Zero or negative page numbers are treated as the first page.
                if (page <= 0)
                    page = 1;

                var collection = new Collection
                {
                    Items = new List<Item>()
                };

                var settingsModel = ReadFromSettingsFileJson<SettingsModel>();

                // Throws when applicationName matches no configured application; the catch reports
                // it.
                var applicationId = GetApplicationIdFromName(settingsModel, applicationName);

                CheckLogFileHelper.GetLogFileEventFromSettingsModel(settingsModel, resourceName, applicationId);

                // "Content File" gets the content-file report; every other category, including
                // unrecognised ones, gets the correlated log event report.
                if (Strings.Compare("Content File", categoryName, true))
                {
                    collection.Items.Add(new Item
                    {
                        Data = CheckLogFileHelper.GetDetails_ContentLogFile(settingsModel, resourceName, categoryName,
                            applicationName, applicationId, 25, page)
                    });
                    collection.Template = GetTemplates(new List<string>
                    {
                        "_CommonScripts",
                        "ShowErrorReportContentFile"
                    });
                }
                else
                {
                    collection.Items.Add(new Item
                    {
                        Data = CheckLogFileHelper.GetDetails_LogFileEvent(settingsModel, resourceName, applicationName,
                            categoryName, applicationId, 25, page)
                    });
                    collection.Template = GetTemplates(new List<string>
                    {
                        "_CommonScripts",
                        "ShowErrorReportCorrelatedEvents"
                    });
                }


                return Response_Ok_WithEtag(collection);
            }
            catch (Exception ex)
            {
                // The message is both logged with the exception and returned, so the log and the
                // response show the same text.
                var msg = "There is a problem showing the details for configuration: '" + resourceName +
                          "'. Category='" + categoryName + "'.\r\n" + ex.Message;
                _log.Error(msg, ex);
                return Response_InternalServerError("500", "Error", msg);
            }
        }

        /// <summary>
        /// Moves a resource's ClearDateTime forward so earlier errors are ignored. With no data the
        /// clear time is now; otherwise data holds the time to use.
        /// </summary>
        public ApiCollection ClearErrors(string resourceName, string categoryName, string applicationName,
            string data = null)
        {
            try
            {
                var collection = new Collection
                {
                    Items = new List<Item>()
                };

                var settingsModel = ReadFromSettingsFileJson<SettingsModel>();

                var applicationId = GetApplicationIdFromName(settingsModel, applicationName);

                // Default when data is null or whitespace; TryParse below overwrites it only when
                // data is present.
                var dateTime = DateTimeOffset.UtcNow;

                // The first two characters of data are skipped before parsing. Data shorter than
                // two characters makes Substring throw, and unparsable text throws the message
                // below; both reach the catch.
                if (!string.IsNullOrWhiteSpace(data) && !DateTimeOffset.TryParse(data.Substring(2), out dateTime))
                {
                    throw new Exception("The date time is invalid: " + data);
                }

                if (Strings.Compare("Content File", categoryName, true))
                {
                    var configurationEntry =
                        CheckLogFileHelper.GetLogFileFromSettingsModel(settingsModel, resourceName, applicationId);
                    // Stored in UTC with seven fractional-second digits and a literal trailing Z,
                    // whatever offset the parsed input had.
                    configurationEntry.ClearDateTime = dateTime.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffffffZ");
                }
                else
                {
                    var configurationEntry =
                        CheckLogFileHelper.GetLogFileEventFromSettingsModel(settingsModel, resourceName, applicationId);
                    configurationEntry.ClearDateTime = dateTime.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffffffZ");
                }

                // The file is written directly and no cache entry is removed, so a Source cached
                // earlier is served until its expiry passes.
                WriteToSettingsFileJson(settingsModel);

                collection.Items.Add(new Item
                {
                    Data = new
                    {
                        message = "The monitoring agent now ignores errors before '" +
                                  SourceHelper.GetFormattedFileTime(settingsModel, dateTime) + "'."
                    }
                });

                // Only the ClearErrors template is used here, without _CommonScripts.
                collection.Template = GetTemplate("ClearErrors");

                return Response_Ok_WithEtag(collection);
            }
            catch (Exception ex)
            {
                // Failures are not returned as an error status; they come back as a normal OK
                // response with one message item and no template.
                var collection = new Collection
                {
                    Items = new List<Item>()
                };

                collection.Items.Add(new Item
                {
                    Data =
                        new
                        {
                            message =
                                "There is a problem to Clear the Errors for '" + resourceName + "'. Category='" +
                                categoryName + "'.\r\n" + ex.Message
                        }
                });

                return Response_Ok_WithEtag(collection);
            }
        }

        /// <summary>
        /// Lists one page of files for a resource, 25 per page. The helper receives the resource's
        /// entry and a date-match flag.
        /// </summary>
        public ApiCollection ShowLogFiles(string resourceName, string categoryName, string applicationName, int page)
        {
            try
            {
                if (page <= 0)
                    page = 1;

                var collection = new Collection
                {
                    Items = new List<Item>()
                };

                ShowLogFilesViewModel data = null;

                var settingsModel = ReadFromSettingsFileJson<SettingsModel>();

                var applicationId = GetApplicationIdFromName(settingsModel, applicationName);

                // Content files pass their own IsDateMatch; log file events always pass true, the
                // same rule EditLogFileEventsThresholds uses for isDateMatched.
                if (Strings.Compare("Content File", categoryName, true))
                {
                    var logFileSetting = CheckLogFileHelper.GetLogFileFromSettingsModel(settingsModel, resourceName, applicationId);
               
                    data = CheckLogFileHelper.GetLogFiles(logFileSetting, settingsModel, applicationName,
                        categoryName, resourceName, 25, page, logFileSetting.IsDateMatch);
                }
                else
                {
                    var logFileEventSetting = CheckLogFileHelper.GetLogFileEventFromSettingsModel(settingsModel, resourceName, applicationId);
                    
                    data = CheckLogFileHelper.GetLogFiles(logFileEventSetting, settingsModel, applicationName,
                        categoryName, resourceName, 25, page, true);
                }

                // A null view model from the helper is reported as a 400 rather than being
                // rendered.
                if (data == null)
                {
                    var mesg = "Failed to perform action 'Show log file(s)' for Resource '" + resourceName + "'." +
                               "\r\nShowLogFilesViewModel is null" + "\r\n";
                    return Response_BadRequest("400", "Exception", mesg);
                }

                // Set after the helper returns, so these two values always come from the request
                // and not from the helper.
                data.ApplicationName = applicationName;
                data.CategoryType = categoryName;

                collection.Items.Add(new Item
                {
                    Data = data
                });

                collection.Template = GetTemplates(new List<string>
                {
                    "_CommonScripts",
                    "ShowLogFiles"
                });

                return Response_Ok_WithEtag(collection);
            }
            catch (Exception ex)
            {
                var mesg = "Failed to perform action 'Show log file(s)' for Resource '" + resourceName + "'." + "\r\n" +
                           ex.Message + "\r\n";
                return Response_InternalServerError("500", "Exception", mesg);
            }
        }

        /// <summary>
        /// Returns one file of a resource as a Transfer, chosen by identifier. The settings read,
        /// the application lookup and the helper call all run before the try block, so an exception
        /// from them leaves this method instead of becoming a response.
        /// </summary>
        public ApiCollection DownloadLogFile(string resourceName, string categoryName, string applicationName,
            string identifier)
        {
            var settingsModel = ReadFromSettingsFileJson<SettingsModel>();

            var applicationId = GetApplicationIdFromName(settingsModel, applicationName);

            Transfer transfer;
            // Same category split as elsewhere: "Content File" uses the LogFiles entry, anything
            // else the LogFileEvents entry.
            if (Strings.Compare("Content File", categoryName, true))
                transfer = CheckLogFileHelper.GetFile(
                    CheckLogFileHelper.GetLogFileFromSettingsModel(settingsModel, resourceName, applicationId),
                    identifier);
            else
                transfer = CheckLogFileHelper.GetFile(
                    CheckLogFileHelper.GetLogFileEventFromSettingsModel(settingsModel, resourceName, applicationId),
                    identifier);

            var collection = new Collection
            {
                Items = new List<Item>()
            };

            // The try covers only building the response around the already fetched transfer.
            try
            {
                collection.Items.Add(new Item
                {
                    Data = transfer
                });

                return Response_Ok(collection);
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "There is a problem to download the file", "500");
            }
        }

        /// <summary>
        /// Like DownloadLogFile but packs all the resource's files into one zip Transfer.
        /// identifier is accepted and not used, and the lookups again run before the try block.
        /// </summary>
        public ApiCollection DownloadAllLogFiles(string resourceName, string categoryName, string applicationName,
            string identifier)
        {
            var settingsModel = ReadFromSettingsFileJson<SettingsModel>();

            var applicationId = GetApplicationIdFromName(settingsModel, applicationName);

            Transfer transfer;
            if (Strings.Compare("Content File", categoryName, true))
                transfer = CheckLogFileHelper.GetAllFilesAsZip(
                    CheckLogFileHelper.GetLogFileFromSettingsModel(settingsModel, resourceName, applicationId));
            else
                transfer = CheckLogFileHelper.GetAllFilesAsZip(
                    CheckLogFileHelper.GetLogFileEventFromSettingsModel(settingsModel, resourceName, applicationId));

            var collection = new Collection
            {
                Items = new List<Item>()
            };

            try
            {
                collection.Items.Add(new Item
                {
                    Data = transfer
                });

                return Response_Ok(collection);
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "There is a problem to download all the files", "500");
            }
        }

        /// <summary>
        /// Resource names are built from the template name, so "ClearErrors" loads
        /// "Gallerel.MonitoringAgent.LogFileParser.Templates.ClearErrors.html" from this assembly;
        /// renaming or moving a template file changes that name.
        /// </summary>
        private static Template GetTemplate(string name)
        {
            return EmbeddedResources.GetTemplate("Gallerel.MonitoringAgent.LogFileParser.Templates." + name + ".html",
                Assembly.GetAssembly(typeof(ServiceApi)));
        }

        /// <summary>
        /// Same naming rule for each entry, kept in the given order; callers list _CommonScripts
        /// first.
        /// </summary>
        private static Template GetTemplates(List<string> names)
        {
            return EmbeddedResources.GetTemplates(
                names.Select(n => "Gallerel.MonitoringAgent.LogFileParser.Templates." + n + ".html").ToList(),
                Assembly.GetAssembly(typeof(ServiceApi)));
        }

        /// <summary>
        /// Matches with string.Compare, which is case- and culture-sensitive, unlike the
        /// Strings.Compare calls used for resource and category names. The first match wins.
        /// </summary>
        private static int GetApplicationIdFromName(SettingsModel settingsModel, string applicationName)
        {
            var application = settingsModel.Applications
                .Where(a => string.Compare(a.Name, applicationName) == 0)
                .FirstOrDefault<Application>();

            var applicationId = 0;
            if (application != null)
            {
                applicationId = application.ApplicationId;
            }
            else
            {
                // No match throws instead of returning 0, so no handler proceeds with an unbound
                // application.
                throw new InvalidOperationException("There is a problem matching the ApplicationId for Application: '" + applicationName + "'. Ensure the configuration for the Resource binds to an existing Application entry using Remote Configuration for this Monitoring Agent");
            }

            return applicationId;
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="ServiceApi" /> class.
        /// </summary>
        /// <param name="version">Current version of plugin</param>
        /// <param name="apiConnection">The API connection.</param>
        /// <param name="currentUser">Current user running the instance</param>
        /// <param name="settings">
        ///     The settings - This class owns the settings and will dispose af in the
        ///     <see cref="Gallerel.Libraries.Service.ServiceApiBase.Dispose()" />
        ///     method
        /// </param>
        public ServiceApi(string version, ref ApiConnection apiConnection, string currentUser, ref IServiceSettings settings) : base(version,
            ref apiConnection, currentUser, ref settings, typeof(ServiceApi))
        {
            // Kept so debug, environment and cache-time changes made through this class reach the
            // same object the base class holds.
            _settings = settings;
            // Each instance has its own cache, so cached data is never shared between instances.
            _cache = new CachingService();
            // Random keys only need to differ from each other within this instance's cache.
            _configurationCacheKey = Guid.NewGuid().ToString();
            _sourceCacheKey = Guid.NewGuid().ToString();
        }


        /// <summary>
        ///     Logs the debug.
        /// </summary>
        /// <param name="msg">The message.</param>
        protected void LogDebug(string msg)
        {
            // Messages are written only while debug output is on; SaveConfiguration and
            // SaveConfigToFile can switch this at runtime.
            if (_settings.EnableDebugOutput)
                Log($"{msg}");
        }

        /// <summary>
        ///     Source of Logs and State
        /// </summary>
        /// <returns>Source</returns>
        public override Source Source()
        {
            // Authentication is checked before the cache is touched, so an unauthorised call never
            // triggers a rebuild.
            LogDebug("Request for /Source");
            if (!IsAuthenticated())
            {
                LogDebug("Request for /Source return Unauthorized");
                return Source_Unauthorized();
            }

            LogDebug($"Cache key '{_sourceCacheKey}'");
            // GetOrAdd runs GetSource only when the key is absent or expired. With
            // DefaultCacheTime 60, a Source built now is reused for up to one minute unless Save
            // removes it first.
            var source = _cache.GetOrAdd(_sourceCacheKey, () =>
            {
                return GetSource();
            }, DateTimeOffset.Now.AddSeconds(_settings.DefaultCacheTime));
            LogDebug("Return Source");
            return Source_Ok_WithEtag(source);
        }

        /// <summary>
        /// Reads the settings and checks every enabled resource. Disabled entries are left out of
        /// the Source entirely, and log file events are added before content files.
        /// </summary>
        private Source GetSource()
        {
            var settingsModel = ReadFromSettingsFileJson<SettingsModel>();

            var source = new Source
            {
                Extensions = SourceExtensions.None,
                Resources = new List<Resource>(),
                Categories = CategoriesHelper.CreateCategories(),
                Applications = settingsModel.Applications
            };

            foreach (var logFileEvent in settingsModel.LogFileEvents.Where(lfe => lfe.Enabled))
            {
                source.Resources.Add(CheckLogFileHelper.CheckLogFileEvent(logFileEvent, settingsModel));
            }

            foreach (var logFile in settingsModel.LogFiles.Where(lf => lf.Enabled))
            {
                source.Resources.Add(CheckLogFileHelper.CheckLogFile(logFile, settingsModel));
            }

            return source;
        }

        /// <summary>
        ///     Returns a list of actions.
        /// </summary>
        /// <param name="filter">Optional filter</param>
        /// <returns>List of actions</returns>
        public override ApiCollection Actions(string filter = "")
        {
            if (!IsAuthenticated())
            {
                return Response_Unauthorized();
            }

            // _version comes from the base class and is the version string passed to the
            // constructor.
            var collection = new Collection
            {
                Version = _version,
                Items = new List<Item>()
            };

            // Each action becomes one item in the order GetActions builds them.
            foreach (var action in GetActions(filter))
            {
                var item = new Item
                {
                    Data = action
                };

                collection.Items.Add(item);
            }

            return Response_Ok_WithEtag(collection);
        }

        public override ApiCollection Configuration()
        {
            // The authentication check is inside the try, so a failure there is logged and
            // returned as a 500 like any other.
            try
            {
                if (!IsAuthenticated())
                {
                    return Response_Unauthorized();
                }

                // Serves the cached configuration when present; otherwise
                // GetCollectionConfiguration reads and serialises the file and the result is
                // cached for DefaultCacheTime seconds.
                var collectionConfig = _cache.GetOrAdd(_configurationCacheKey, () => GetCollectionConfiguration(),
                    DateTimeOffset.Now.AddSeconds(_settings.DefaultCacheTime));

                return Response_Ok_WithEtag(CreateCollection_SingleOk(collectionConfig));
            }
            catch (Exception ex)
            {
                var msg = "There is a problem to fetch the Configuration. Error: " + ex.Message;
                LogError(msg, ex);
                return Response_InternalServerError("500", "Error", msg + " Please review the diagnostics files for additional information");
            }
        }

        /// <summary>
        /// Replaces the whole settings file with the submitted JSON after validation. Only the
        /// configuration cache entry is refreshed, and the Source entry keeps its value until it
        /// expires.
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

                List<Error> errorMessages;
                // Validation errors are returned to the caller as a 400 list and nothing is
                // written.
                var isValidConfiguration = settingsModel.IsValidConfiguration(out errorMessages);

                if (!isValidConfiguration)
                {
                    return Response_BadRequest("400", "Error in configuration", "Correct the errors and save again", errorMessages);
                }

                // The live settings object is updated before the write, so debug output and
                // environment change even if the write then fails.
                _settings.EnableDebugOutput = settingsModel.Debug;
                _settings.Environment = settingsModel.Environment;

                WriteToSettingsFileJson(settingsModel);

                // Removal then GetOrAdd forces a rebuild from the file just written, so the
                // response carries the stored configuration rather than a stale one.
                _cache.Remove(_configurationCacheKey);

                var collectionConfig = _cache.GetOrAdd(_configurationCacheKey, () => GetCollectionConfiguration(),
                    DateTimeOffset.Now.AddSeconds(_settings.DefaultCacheTime));

                return Response_Ok(CreateCollection_SingleOk(collectionConfig));
            }
            catch (Exception ex)
            {
                var msg = "There is a problem to save the configuration. ";
                LogError(msg, ex);
                return Response_InternalServerError("500", "Error", msg + ". Please review the diagnostics files for additional information.");
            }
        }

        /// <summary>
        /// Only Applications is defaulted to an empty list here; LogFileEvents and LogFiles stay as
        /// deserialised and may be null.
        /// </summary>
        public static SettingsModel LoadSettings(string jsonSettings)
        {
            var settingsModel = JsonConvert.DeserializeObject<SettingsModel>(jsonSettings);

            if (settingsModel.Applications == null)
            {
                settingsModel.Applications = new List<Application>();
            }

            return settingsModel;
        }

        /// <summary>
        /// Refresh to latest version.
        /// </summary>
        /// <param name="settingsModel">The settings model.</param>
        /// <returns></returns>
        public static SettingsModel RefreshToLatestVersion(SettingsModel settingsModel)
        {
            // The three lists are filled in first so the upgrade loops below never enumerate null.
            if (settingsModel.Applications == null)
            {
                settingsModel.Applications = new List<Application>();
            }

            if (settingsModel.LogFileEvents == null)
            {
                settingsModel.LogFileEvents = new List<LogFileEvent>();
            }

            if (settingsModel.LogFiles == null)
            {
                settingsModel.LogFiles = new List<LogFile>();
            }

            // The blocks are chained on purpose: each one sets the next version, which the
            // following check then matches. A "1.0" model therefore passes through all four blocks
            // and ends at "1.4", while a "1.2" model runs only the last two. Any other version
            // text is left unchanged.
            if (Strings.Compare(settingsModel.Version, "1.0", true))
            {
                settingsModel.Version = "1.1";

                // Log entries
                foreach (var item in settingsModel.LogFileEvents)
                {
                    // Entries upgraded from 1.0 include files by modification time within a
                    // one-day span, written as "1.00:00:00" (one day, zero hours).
                    item.IncludeFileByTime = IncludeFileByTime.Modified;
                    item.IncludeFileTimeSpan = "1.00:00:00";
                }
            }

            if (Strings.Compare(settingsModel.Version, "1.1", true))
            {
                settingsModel.Version = "1.2";

                // Log entries
                foreach (var item in settingsModel.LogFileEvents)
                {
                    // Upgrading to 1.2 enables every log file event, whatever it was before.
                    item.Enabled = true;
                }
            }

            if (Strings.Compare(settingsModel.Version, "1.2", true))
            {
                settingsModel.Version = "1.3";

                // Upgrading to 1.3 enables every content file, gives it the same one-day
                // modified-time window, and turns date matching off.
                foreach (var item in settingsModel.LogFiles)
                {
                    item.Enabled = true;

                    item.IncludeFileByTime = IncludeFileByTime.Modified;
                    item.IncludeFileTimeSpan = "1.00:00:00";

                    item.IsDateMatch = false;
                }
            }

            if (Strings.Compare(settingsModel.Version, "1.3", true))
            {
                settingsModel.Version = "1.4";

                // Upgrading to 1.4 turns off child-folder scanning with an empty folder filter for
                // both lists.
                foreach (var item in settingsModel.LogFiles)
                {
                    item.IncludeChildFolder = false;
                    item.ChildFolderRegexFilter = string.Empty;
                }

                // Log entries
                foreach (var item in settingsModel.LogFileEvents)
                {
                    item.IncludeChildFolder = false;
                    item.ChildFolderRegexFilter = string.Empty;
                }
            }

            return settingsModel;
        }

        public static void UpdateServiceSettingsFromModel(ref IServiceSettings settings, SettingsModel settingsModel)
        {
            settings.EnableDebugOutput = settingsModel.Debug;
            settings.Environment = settingsModel.Environment;
            // The cache lifetime is fixed at 60 seconds here regardless of the model's contents.
            settings.DefaultCacheTime = 60; //Seconds
        }

        /// <summary>
        /// Gets the collection configuration.
        /// </summary>
        /// <returns></returns>
        private RemoteConfiguration GetCollectionConfiguration()
        {
            var config = new RemoteConfiguration();

            // Read from the file on each rebuild; the sorting below changes only this copy and not
            // the stored file.
            var settingsModel = ReadFromSettingsFileJson<SettingsModel>();

            if (settingsModel.Applications != null &&
                settingsModel.Applications.Count > 1)
            {
                // Applications are ordered by ApplicationId, and both resource lists by Name using
                // culture-sensitive string comparison, so the configuration comes out in a stable
                // order.
                settingsModel.Applications.Sort(
                    (a, b) => a.ApplicationId.CompareTo(b.ApplicationId));
            }

            if (settingsModel.LogFileEvents != null &&
                settingsModel.LogFileEvents.Count > 1)
            {
                settingsModel.LogFileEvents.Sort(
                    (a, b) =>
                        a.Name.CompareTo(b.Name));
            }

            if (settingsModel.LogFiles != null &&
                settingsModel.LogFiles.Count > 1)
            {
                settingsModel.LogFiles.Sort(
                    (a, b) =>
                        a.Name.CompareTo(b.Name));
            }

            // Serialised compactly with no indentation and paired with the JSON schema from
            // RemoteConfigJsonHelper.
            var settings = JObject.FromObject(settingsModel);
        
            config.Settings = settings.ToString(Formatting.None);
            config.Schema = RemoteConfigJsonHelper.GetSchema();

            return config;
        }

        public override ApiCollection ExportConfiguration()
        {
            // Export and import are handled by the base class's generic methods, typed to
            // SettingsModel.
            return ExportConfiguration<SettingsModel>();
        }

        public override ApiCollection ImportConfiguration(string settings)
        {
            return ImportConfiguration<SettingsModel>(settings);
        }
    }
}
