/*
 * Serves the file-folder monitoring agent's API on top of a JSON settings file. It lists the
 * actions for each kind of location, edits and saves the alert settings of one monitored location,
 * lists and downloads its files, and returns, validates and saves the whole configuration. The
 * per-location actions each reload the file through LoadSettings, which runs
 * RefreshToLatestVersion to upgrade older files and replace null lists. Each action then picks a
 * branch by category name (NFS, FTP/FTPS, SFTP (SSH), otherwise SMB/Windows) and passes the model
 * and the application id resolved from its name to the matching helper, wrapping the result with
 * embedded HTML templates. Saves are validated before the file is written, after which the cached
 * configuration entry is removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.MonitoringAgent.FileFolder.Contracts;
using Gallerel.MonitoringAgent.FileFolder.Helpers;
using Gallerel.MonitoringAgent.FileFolder.Models;
using Gallerel.MonitoringAgent.FileFolder.Models.Settings;
using Gallerel.MonitoringAgent.FileFolder.Models.ViewModels;
using Gallerel.Libraries.Api;
using Gallerel.Libraries.Api.Extensions;
using Gallerel.Libraries.Common;
using Gallerel.Libraries.Common.Assemblies;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.AutoFields;
using Gallerel.Libraries.Models.Generic.Converters;
using Gallerel.Libraries.Models.Generic.File;
using Gallerel.Libraries.Models.Generic.Mustache.Actions;
using Gallerel.Libraries.Models.Generic.Mustache.Fields;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Models;
using LazyCache;

namespace Gallerel.MonitoringAgent.FileFolder
{
    /// <summary>
    /// API Service Class
    /// </summary>
    public class ServiceApi : Gallerel.Libraries.Service.MonitoringAgentServiceApiBase, IFileFolderContract
    {
        #region Cache

        /// <summary>
        /// Key for the cached RemoteConfiguration built by GetCollectionConfiguration. It is a
        /// fresh GUID per instance, so only this instance finds the entries written under it, and
        /// the save paths remove this key to force a rebuild.
        /// </summary>
        private readonly string _configurationCacheKey;
        /// <summary>
        /// Key for the cached Source result in _cache. It is also a fresh GUID per instance, and no
        /// method here removes it, so a cached scan lives until its expiry.
        /// </summary>
        private readonly string _sourceCacheKey;
        /// <summary>
        /// The service settings passed to the constructor, cast to the extended type. Besides
        /// DefaultCacheTime and the debug flag, it supplies the NfsLocationsHelper instance used by
        /// the NFS branches.
        /// </summary>
        private readonly ExtendedServiceSettings _settings;
        /// <summary>
        /// LazyCache service that holds the Source scan. Its GetOrAdd call runs the factory on a
        /// cache miss and stores the result with an absolute expiry.
        /// </summary>
        internal readonly LazyCache.IAppCache _cache;

        #endregion Cache

        #region Static Methods

        /// <summary>
        /// Returns the two actions (ListFiles and Edit) for one location kind, chosen by the filter
        /// string. The SFTP, FTP and NFS filters get their own fixed action GUIDs, and any other
        /// filter, including the default empty string, gets the SMB/Windows pair. The returned list
        /// is new on each call, but the four Field objects are shared by the actions within it.
        /// </summary>
        public static List<Gallerel.Libraries.Models.Generic.Mustache.Actions.Action> GetActions(string filter = "")
        {
            // Filled by exactly one of the four branches below, so the result always holds two
            // entries.
            List<Gallerel.Libraries.Models.Generic.Mustache.Actions.Action> actions =
                new List<Libraries.Models.Generic.Mustache.Actions.Action>();

            // Template field names that the caller fills from the route. They match the parameter
            // names of Edit and ListFiles.
            var resourceName = new Field()
            {
                Name = "resourceName", FieldType = FieldType.String, Description = "Name of the resource"
            };
            var categoryName = new Field()
            {
                Name = "categoryName", FieldType = FieldType.String, Description = "Name of the category"
            };
            var applicationName = new Field()
            {
                Name = "applicationName", FieldType = FieldType.String, Description = "Name of the application"
            };
            // Only the SFTP, FTP and NFS ListFiles actions take this page field; the SMB ListFiles
            // action is built without it.
            var pageField = new Field()
            {
                Name = "page", FieldType = FieldType.Int, Description = "Page to show"
            };

            // Checked before FTP/FTPS and NFS, but the three category strings are distinct, so the
            // order does not change which branch a known filter takes.
            if (Strings.Compare(filter, "SFTP (SSH)", true))
            {
                // ListFiles carries the page field so the template can request later pages;
                // ListFiles clamps any page of zero or less to 1.
                actions.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action
                {
                    ActionId = new Guid("4350F148-203C-4858-95D8-79BFF2A3CFBD"),
                    Name = "ListFiles",
                    DisplayName = "List files",
                    Description = "View files in a paged list",
                    Method = "GET",
                    Fields = [resourceName, categoryName, applicationName, pageField]
                });
                actions.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action
                {
                    ActionId = new Guid("D88F4B73-1EE0-41DE-9278-CFBE6D916C20"),
                    Name = "Edit",
                    DisplayName = "Edit",
                    Description = "Edit the SFTP (SSH) configuration",
                    Method = "GET",
                    Fields = [resourceName, categoryName, applicationName]
                });
            }
            else if (Strings.Compare(filter, "FTP/FTPS", true))
            {
                // The FTP/FTPS pair has the same shape as the SFTP pair and differs only in its
                // GUIDs and the Edit description.
                actions.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action
                {
                    ActionId = new Guid("E7CFB02B-230A-498B-8EDB-4A91DD0EC9D8"),
                    Name = "ListFiles",
                    DisplayName = "List files",
                    Description = "View files in a paged list",
                    Method = "GET",
                    Fields = [resourceName, categoryName, applicationName, pageField]
                });
                actions.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action
                {
                    ActionId = new Guid("F59A3970-2EC4-4D5C-9591-CD6B1F87FD3F"),
                    Name = "Edit",
                    DisplayName = "Edit",
                    Description = "Edit the FTP configuration",
                    Method = "GET",
                    Fields = [resourceName, categoryName, applicationName]
                });
            }
            else if (Strings.Compare(filter, "NFS", true))
            {
                // The NFS pair has the same shape and differs only in its GUIDs and the Edit
                // description.
                actions.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action
                {
                    ActionId = new Guid("F830F5BE-66FF-49E5-A05A-E384E8FC5BC0"),
                    Name = "ListFiles",
                    DisplayName = "List files",
                    Description = "View files in a paged list",
                    Method = "GET",
                    Fields = [resourceName, categoryName, applicationName, pageField]
                });
                actions.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action
                {
                    ActionId = new Guid("EE6519D1-E1D4-481D-96A8-D6702A8D1C87"),
                    Name = "Edit",
                    DisplayName = "Edit",
                    Description = "Edit the NFS configuration",
                    Method = "GET",
                    Fields = [resourceName, categoryName, applicationName]
                });
            }
            else
            {
                // The SMB ListFiles action gets a list without pageField. A page-less request
                // therefore binds page to its default, and ListFiles turns any value of zero or
                // less into page 1.
                var fields = new List<Field> { resourceName, categoryName, applicationName };

                // Default to SMB/Windows
                actions.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action
                {
                    ActionId = new Guid("12000093-716f-4545-ab09-0fca87d61eb9"),
                    Name = "ListFiles",
                    DisplayName = "List files",
                    Description = "View files in a paged list",
                    Method = "GET",
                    Fields = fields
                });
                // The SMB Edit action is returned for "SMB/Windows", for an empty filter, and for
                // any unrecognised filter.
                actions.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action
                {
                    ActionId = new Guid("E99548AC-98B9-4BE3-8C2D-2A4354215102"),
                    Name = "Edit",
                    DisplayName = "Edit",
                    Description = "Edit the SMB/Windows configuration",
                    Method = "GET",
                    Fields = [resourceName, categoryName, applicationName]
                });
            }

            // The list always has two actions, a ListFiles followed by an Edit.
            return actions;
        }

        #endregion Static Methods

        #region Actions

        /// <summary>
        /// Routes an edit request by category name to the matching per-protocol Edit. SMB/Windows
        /// also covers user-defined categories and an empty or null category. Any other name is
        /// logged and answered with a 500 rather than falling back to SMB, unlike ListFiles and
        /// FileDownload.
        /// </summary>
        public ApiCollection Edit(string resourceName, string categoryName, string applicationName)
        {
            // Load settings
            var settingsModel = LoadSettings();

            // NFS
            if (Strings.Compare(categoryName, "NFS", true))
            {
                // NFS is checked first, but the category strings are distinct, so the order only
                // matters for a user-defined category that reuses a built-in name; such a name is
                // routed to the built-in handler.
                return NFSEdit(resourceName, categoryName, applicationName);
            }

            // FTP/FTPS
            else if (Strings.Compare(categoryName, "FTP/FTPS", true))
            {
                return FTPEdit(resourceName, categoryName, applicationName);
            }

            // SSH/SFTP
            else if (Strings.Compare(categoryName, "SFTP (SSH)", true))
            {
                return SSHEdit(resourceName, categoryName, applicationName);
            }

            // FileFolder/Default = SMB/Windows
            else if (Strings.Compare(categoryName, "SMB/Windows", true) ||
                     IsUserDefinedCategoryOrNoCategory(settingsModel, categoryName))
            {
                // The model loaded above is used only for the user-defined category test here;
                // SMBWindowsEdit loads its own copy.
                return SMBWindowsEdit(resourceName, categoryName, applicationName);
            }

            // Reached only when the name is neither a built-in category nor a configured one, for
            // example "Other" with no category of that name in the settings.
            var msg = "Failed to Edit configuration for category: " + categoryName;
            LogError(msg);

            // The message is both logged and returned in the 500 body, so the caller sees the
            // rejected category name.
            return Response_InternalServerError(HttpErrorCodeAsString.INTERNAL_SERVER_ERROR, "Exception", msg, null);
        }

        /// <summary>
        /// True when the name matches one of the configured categories or is null or empty, so both
        /// cases fall through to SMB/Windows handling.
        /// </summary>
        private static bool IsUserDefinedCategoryOrNoCategory(SettingsModel settingsModel, string categoryName)
        {
            // Categories is never null here because LoadSettings runs RefreshToLatestVersion,
            // which replaces a null list with an empty one.
            bool isUserDefinedCategory = settingsModel.Categories.Any(cat => Strings.Compare(cat.Name, categoryName, true));

            // With no configured categories, this is true only for a null or empty name.
            return isUserDefinedCategory || String.IsNullOrEmpty(categoryName);
        }

        /// <summary>
        /// Builds the NFS edit view from the model row that matches the resource and application.
        /// Any exception becomes a 500 that carries the exception message.
        /// </summary>
        private ApiCollection NFSEdit(string resourceName, string categoryName, string applicationName)
        {
            try
            {
                // Load settings
                var settingsModel = LoadSettings();

                // An application name that is not configured resolves to 0. The helper is then
                // asked for a location with application id 0 rather than failing here.
                var applicationId = GetApplicationIdFromName(settingsModel, applicationName);

                // Build a collection of items to output
                var collection = new Collection
                {
                    Items = new()
                    {
                        new Item()
                        {
                            // Page size 0, page 0 and ascending order are passed for the edit
                            // view. ListFiles instead passes 25 per page in descending order. This
                            // branch uses the NFS helper instance held by the settings, while the
                            // other kinds use static helpers.
                            Data = _settings.NfsLocationsHelper.ListFiles_Edit(settingsModel, resourceName, applicationId, 0, 0, FileOrder.ASC, categoryName, applicationName, "Edit")
                        }
                    },
                    Template = GetTemplates(["_CommonScripts", "NFS_Scripts", "NFS_Header", "NFS_Edit"])
                };

                // The response carries an ETag, unlike the Save responses, which use Response_Ok.
                return Response_Ok_WithEtag(collection);
            }
            catch (Exception exception)
            {
                // The exception message is appended after a CRLF so the caller sees the cause
                // inline.
                return Response_InternalServerError(HttpErrorCodeAsString.INTERNAL_SERVER_ERROR, "Exception", "Failed to get monitoring configuration for SMB/Windows '" + resourceName + "'.\r\n" + exception.Message);
            }
        }

        /// <summary>
        /// Builds the SMB/Windows edit view. Unlike the other kinds, it also resolves a category
        /// id, because SMB locations can belong to user-defined categories.
        /// </summary>
        private ApiCollection SMBWindowsEdit(string resourceName, string categoryName, string applicationName)
        {
            try
            {
                // Load settings
                var settingsModel = LoadSettings();
                
                var applicationId = GetApplicationIdFromName(settingsModel, applicationName);
                // Uses an exact, case-sensitive name match and falls back to 0, so an empty
                // category name or an unknown user-defined name reaches the helper as category 0.
                var categoryId = GetCategoryIdFromName(settingsModel, categoryName);

                // Build a collection of items to output
                var collection = new Collection
                {
                    Items = new()
                    {
                        new Item()
                        {
                            // The helper receives both ids plus the names. With 0 and 0 as size
                            // and page, the paging arguments are the same as in the other edit
                            // views.
                            Data = Helpers.SMBWindowsLocationsHelper.ListFiles_Edit(settingsModel, resourceName, categoryId, applicationId, 0, 0, FileOrder.ASC, categoryName, applicationName, "Edit")
                        }
                    },
                    Template = GetTemplates(["_CommonScripts", "SMB_Scripts", "SMB_Header", "SMB_Edit"])
                };

                return Response_Ok_WithEtag(collection);
            }
            catch (Exception exception)
            {
                // The full context and exception are written to the log, while the caller gets a
                // generic retry message without exception details.
                var msg = "There is a problem to match the monitoring configuration";
                LogError(msg + ". Resource: '" + resourceName + "', Application: '" + applicationName + "'", exception);

                return Response_InternalServerError(HttpErrorCodeAsString.INTERNAL_SERVER_ERROR, "Exception", msg+ ". The configuration may recently changed. Please retry the operation shortly, or contact the System Administrator for further troubleshooting.");
            }
        }

        /// <summary>
        /// Routes a save request to the per-protocol save by category name. SMB/Windows is tested
        /// first here (in Edit it comes last), and a user-defined or empty category also saves as
        /// SMB. An unknown name returns a 500 without being logged.
        /// </summary>
        public ApiCollection Save(string resourceName, string categoryName, string applicationName, string data)
        {
            // Load settings
            var settingsModel = LoadSettings();

            // SMB/Windows
            if (Strings.Compare(categoryName, "SMB/Windows", true))
            {
                // An explicit "SMB/Windows" skips the user-defined category check entirely.
                return SMBWindowsSave(resourceName, categoryName, applicationName, data);
            }

            // NFS
            if (Strings.Compare(categoryName, "NFS", true))
            {
                // NFS, FTP/FTPS and SFTP (SSH) are checked before the user-defined test, so a
                // configured category with one of these names is saved by the built-in handler.
                return NFSSave(resourceName, categoryName, applicationName, data);
            }

            // FTP/FTPS
            if (Strings.Compare(categoryName, "FTP/FTPS", true))
            {
                return FTPSave(resourceName, categoryName, applicationName, data);
            }

            // SFTP (SSH)
            if (Strings.Compare(categoryName, "SFTP (SSH)", true))
            {
                return SSHSave(resourceName, categoryName, applicationName, data);
            }

            // FileFolder = SMB/Windows
            if (IsUserDefinedCategoryOrNoCategory(settingsModel, categoryName))
            {
                // Covers names found in the settings' Categories list and null or empty names; the
                // SMB save does not look up the category id.
                return SMBWindowsSave(resourceName, categoryName, applicationName, data);
            }

            // No LogError call precedes this response, unlike the equivalent branch in Edit.
            return Response_InternalServerError(HttpErrorCodeAsString.INTERNAL_SERVER_ERROR, "Exception", "Failed to Save configuration for category: " + categoryName);
        }

        /// <summary>
        /// Applies the posted alert settings to one SMB/Windows folder and writes the whole
        /// settings file. Only the nine fields copied below change; paths, credentials and filters
        /// are kept as loaded. A validation failure or any exception becomes a 500 with a retry
        /// message.
        /// </summary>
        private ApiCollection SMBWindowsSave(string resourceName, string categoryName, string applicationName, string data)
        {
            try
            {
                // Make sure the decoding of special words is properly done
                StandardUrlEncoded(ref resourceName, ref categoryName ,ref applicationName);

                // Build a collection of items to output
                var collection = new Collection
                {
                    Items = new()
                };

                // The body must be JSON of the SaveConfiguration shape. If it deserializes to
                // null, the first property read below throws and the catch returns the 500.
                var saveData = Newtonsoft.Json.JsonConvert.DeserializeObject<Models.Settings.Data.SaveConfiguration>(data);

                // The file is reloaded here, after the parameters have been rewritten by
                // StandardUrlEncoded, so the lookups below use the rewritten names.
                var settingsModel = LoadSettings();

                var applicationId = GetApplicationIdFromName(settingsModel, applicationName);

                // The edits below reach disk only through settingsModel, so they persist only if
                // the returned object is an element of that model.
                var folderConfiguration = Helpers.SMBWindowsLocationsHelper.GetFolderConfiguration(settingsModel, resourceName, applicationId);

                // Counts and the count-evaluation flag are copied as-is; their ranges are checked
                // only by IsValidConfiguration inside SaveSettingsAndClearCache.
                folderConfiguration.Description = saveData.Description;
                folderConfiguration.CountEvaluationEnabled = saveData.CountEvaluationEnabled;
                folderConfiguration.ErrorCount = saveData.ErrorCount;
                folderConfiguration.WarningCount = saveData.WarningCount;

                // Both time spans are copied without conversion.
                folderConfiguration.ErrorTimeSpan = saveData.ErrorTimeSpan;
                folderConfiguration.WarningTimeSpan = saveData.WarningTimeSpan;

                // The three status messages are replaced as well, so an omitted property in the
                // JSON overwrites the stored message with its default.
                folderConfiguration.SuccessMessage = saveData.SuccessMessage;
                folderConfiguration.WarningMessage = saveData.WarningMessage;
                folderConfiguration.ErrorMessage = saveData.ErrorMessage;

                // On validation errors nothing is written and the running settings and caches stay
                // unchanged; the errors list comes back for the check below.
                SaveSettingsAndClearCache(settingsModel, out var errors);

                var result = new ExecutedActionMessage { StatusOk = true };

                // Any validation error turns the save into a 500. The individual errors are not
                // returned to the caller.
                if (errors.Count > 0)
                {
                    result.StatusOk = false;

                    result.Message = $"Save failed. Please review and adjust the monitoring configuration for resource '{resourceName}'. Then, retry the operation.";

                    return Response_InternalServerError(HttpErrorCodeAsString.INTERNAL_SERVER_ERROR, "Exception", result.Message);
                }
                
                // On success the collection holds one item, the ExecutedActionMessage with
                // StatusOk true and no message.
                collection.Items.Add(
                    new Item
                    {
                        Data = result
                    });
                    
                return Response_Ok(collection);
            }
            catch (Exception exception)
            {
                // The result object exists only to build the message; the exception itself is
                // logged but not returned.
                var result = new ExecutedActionMessage { StatusOk = false };

                result.Message = $"Save failed. Please review and adjust the monitoring configuration for resource '{resourceName}'. Then, retry the operation.";

                LogError(
                    "Save failed. Please review and adjust the monitoring configuration for resource '" + resourceName + "'. Then, retry the operation.",
                    exception);

                return Response_InternalServerError(HttpErrorCodeAsString.INTERNAL_SERVER_ERROR, "Exception", result.Message);
            }
        }

        /// <summary>
        /// Builds the SFTP (SSH) edit view from the model row that matches the resource and
        /// application; any exception becomes a 500 with its message.
        /// </summary>
        private ApiCollection SSHEdit(string resourceName, string categoryName, string applicationName)
        {
            try
            {
                // Load settings
                var settingsModel = LoadSettings();
                
                var applicationId = GetApplicationIdFromName(settingsModel, applicationName);

                Helpers.SshLocationsHelper.GetSshLocation(settingsModel, resourceName, applicationId);

                // Build a collection of items to output
                var collection = new Collection
                {
                    Items = new()
                    {
                        new Item()
                        {
                            // Unlike the other edit views, this one asks for the first page of 25
                            // files, newest order first, so the edit page also shows a file list.
                            Data = SshLocationsHelper.ListFiles_Edit(settingsModel, resourceName, applicationId, 25, 1, FileOrder.DESC, categoryName, applicationName, "Edit")
                        }
                    },
                    Template = GetTemplates(["_CommonScripts", "SSH_Scripts", "SSH_Header", "SSH_Edit"])
                };

                return Response_Ok_WithEtag(collection);
            }
            catch (Exception exception)
            {
                // The exception message is included after a CRLF so the cause reaches the caller.
                return Response_InternalServerError(HttpErrorCodeAsString.INTERNAL_SERVER_ERROR, "Exception", "Failed to get monitoring configuration for SFTP (SSH) '" + resourceName + "'.\r\n" + exception.Message);
            }
        }

        /// <summary>
        /// Copies the same nine alert fields onto the matching SSH location and saves through the
        /// shared validation and write path. The key and proxy settings stay as loaded.
        /// </summary>
        private ApiCollection SSHSave(string resourceName, string categoryName, string applicationName, string data)
        {
            try
            {
                // Make sure the decoding of special words is properly done
                StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

                // Build a collection of items to output
                var collection = new Collection
                {
                    Items = new()
                };

                var saveData = Newtonsoft.Json.JsonConvert.DeserializeObject<Models.Settings.Data.SaveConfiguration>(data);

                var settingsModel = LoadSettings();

                var applicationId = GetApplicationIdFromName(settingsModel, applicationName);

                // The changes persist only because they are made on an object reached through
                // settingsModel, which SaveSettingsAndClearCache then validates and writes.
                var sshLocation = SshLocationsHelper.GetSshLocation(settingsModel, resourceName, applicationId);

                sshLocation.Description = saveData.Description;
                sshLocation.CountEvaluationEnabled = saveData.CountEvaluationEnabled;
                sshLocation.ErrorCount = saveData.ErrorCount;
                sshLocation.WarningCount = saveData.WarningCount;

                sshLocation.ErrorTimeSpan = saveData.ErrorTimeSpan;
                sshLocation.WarningTimeSpan = saveData.WarningTimeSpan;

                sshLocation.SuccessMessage = saveData.SuccessMessage;
                sshLocation.WarningMessage = saveData.WarningMessage;
                sshLocation.ErrorMessage = saveData.ErrorMessage;

                // Validation covers the whole model, so an invalid value on another location also
                // blocks this save.
                SaveSettingsAndClearCache(settingsModel, out var errors);

                var result = new ExecutedActionMessage { StatusOk = true };

                if (errors.Count > 0)
                {
                    result.StatusOk = false;

                    result.Message = $"Save failed. Please review and adjust the monitoring configuration for resource '{resourceName}'. Then, retry the operation.";

                    return Response_InternalServerError(HttpErrorCodeAsString.INTERNAL_SERVER_ERROR, "Exception", result.Message);
                }
                else
                {
                    collection.Items.Add(
                        new Item
                        {
                            Data = result
                        });

                    return Response_Ok(collection);
                }
            }
            catch (Exception exception)
            {
                // Unlike the SMB save, the returned message here also includes the exception text
                // after a CRLF, while the log entry uses the plain message.
                var result = new ExecutedActionMessage { StatusOk = false };

                result.Message = $"Save failed. Please review and adjust the monitoring configuration for resource '{resourceName}'. Then, retry the operation.\r\n" + exception.Message;

                LogError(
                    $"Save failed. Please review and adjust the monitoring configuration for resource '{resourceName}'. Then, retry the operation.",
                    exception);

                return Response_InternalServerError(HttpErrorCodeAsString.INTERNAL_SERVER_ERROR, "Exception", result.Message);
            }
        }

        /// <summary>
        /// Builds the FTP/FTPS edit view, with the same paging arguments as the NFS and SMB views
        /// (size 0, page 0, ascending).
        /// </summary>
        private ApiCollection FTPEdit(string resourceName, string categoryName, string applicationName)
        {
            try
            {
                // Load settings
                var settingsModel = LoadSettings();

                var applicationId = GetApplicationIdFromName(settingsModel, applicationName);

                // Build a collection of items to output
                var collection = new Collection()
                {
                    Items = new()
                    {
                        new Item()
                        {
                            // The static FTP helper returns the data model that the FTP_Edit
                            // template renders.
                            Data = Helpers.FtpLocationsHelper.ListFiles_Edit(settingsModel, resourceName, applicationId, 0, 0, FileOrder.ASC, categoryName, applicationName, "Edit")
                        }
                    },
                    Template = GetTemplates(["_CommonScripts", "FTP_Scripts", "FTP_Header", "FTP_Edit"])
                };

                return Response_Ok_WithEtag(collection);
            }
            catch (Exception exception)
            {
                return Response_InternalServerError(HttpErrorCodeAsString.INTERNAL_SERVER_ERROR, "Exception", "Failed to get monitoring configuration for FTP resource: '" + resourceName + "'.\r\n" + exception.Message);
            }
        }

        /// <summary>
        /// Same nine-field update as the other saves, applied to the FTP location found by resource
        /// and application id, then validated and written.
        /// </summary>
        private ApiCollection FTPSave(string resourceName, string categoryName, string applicationName, string data)
        {
            try
            {
                // Make sure the decoding of special words is properly done
                StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

                // Build a collection of items to output
                var collection = new Collection
                {
                    Items = new()
                };

                var saveData = Newtonsoft.Json.JsonConvert.DeserializeObject<Models.Settings.Data.SaveConfiguration>(data);

                var settingsModel = LoadSettings();

                var applicationId = GetApplicationIdFromName(settingsModel, applicationName);

                // An application name that is not configured resolves to 0, so the lookup is made
                // with application id 0.
                var ftpLocation = FtpLocationsHelper.GetFtpLocation(settingsModel, resourceName, applicationId);

                ftpLocation.Description = saveData.Description;
                ftpLocation.CountEvaluationEnabled = saveData.CountEvaluationEnabled;
                ftpLocation.ErrorCount = saveData.ErrorCount;
                ftpLocation.WarningCount = saveData.WarningCount;

                ftpLocation.ErrorTimeSpan = saveData.ErrorTimeSpan;
                ftpLocation.WarningTimeSpan = saveData.WarningTimeSpan;

                ftpLocation.SuccessMessage = saveData.SuccessMessage;
                ftpLocation.WarningMessage = saveData.WarningMessage;
                ftpLocation.ErrorMessage = saveData.ErrorMessage;

                SaveSettingsAndClearCache(settingsModel, out var errors);

                var result = new ExecutedActionMessage { StatusOk = true };

                if (errors.Count > 0)
                {
                    result.StatusOk = false;

                    result.Message = $"Save failed. Please review and adjust the monitoring configuration for resource '{resourceName}'. Then, retry the operation.";

                    return Response_InternalServerError(HttpErrorCodeAsString.INTERNAL_SERVER_ERROR, "Exception", result.Message);
                }

                collection.Items.Add(
                    new Item
                    {
                        Data = result
                    });

                return Response_Ok(collection);
            }
            catch (Exception exception)
            {
                var result = new ExecutedActionMessage { StatusOk = false };

                // This catch returns the exception text to the caller but writes no log entry.
                result.Message = $"Save failed. Please review and adjust the monitoring configuration for resource '{resourceName}'. Then, retry the operation.\r\n" + exception.Message;

                return Response_InternalServerError(HttpErrorCodeAsString.INTERNAL_SERVER_ERROR, "Exception", result.Message);
            }
        }

        /// <summary>
        /// Same nine-field update for an NFS location. The location is found through the static
        /// NfsLocationsHelper, while the NFS list and download paths use the instance helper on
        /// _settings.
        /// </summary>
        private ApiCollection NFSSave(string resourceName, string categoryName, string applicationName, string data)
        {
            try
            {
                // Make sure the decoding of special words is properly done
                StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

                // Build a collection of items to output
                var collection = new Collection
                {
                    Items = new()
                };

                var saveData = Newtonsoft.Json.JsonConvert.DeserializeObject<Models.Settings.Data.SaveConfiguration>(data);

                var settingsModel = LoadSettings();

                var applicationId = GetApplicationIdFromName(settingsModel, applicationName);

                // An unknown application name becomes id 0 here, exactly as in the other saves.
                var nfsLocation = NfsLocationsHelper.GetNfsLocation(settingsModel, resourceName, applicationId);

                nfsLocation.Description = saveData.Description;
                nfsLocation.CountEvaluationEnabled = saveData.CountEvaluationEnabled;
                nfsLocation.ErrorCount = saveData.ErrorCount;
                nfsLocation.WarningCount = saveData.WarningCount;

                nfsLocation.ErrorTimeSpan = saveData.ErrorTimeSpan;
                nfsLocation.WarningTimeSpan = saveData.WarningTimeSpan;

                nfsLocation.SuccessMessage = saveData.SuccessMessage;
                nfsLocation.WarningMessage = saveData.WarningMessage;
                nfsLocation.ErrorMessage = saveData.ErrorMessage;

                SaveSettingsAndClearCache(settingsModel, out var errors);

                var result = new ExecutedActionMessage { StatusOk = true };

                if (errors.Count > 0)
                {
                    result.StatusOk = false;

                    result.Message = $"Save failed. Please review and adjust the monitoring configuration for resource '{resourceName}'. Then, retry the operation.";

                    return Response_InternalServerError(HttpErrorCodeAsString.INTERNAL_SERVER_ERROR, "Exception", result.Message);
                }

                collection.Items.Add(
                    new Item
                    {
                        Data = result
                    });

                return Response_Ok(collection);
            }
            catch (Exception exception)
            {
                var result = new ExecutedActionMessage { StatusOk = false };

                // As in the FTP save, the exception text is returned and no log entry is written.
                result.Message = $"Save failed. Please review and adjust the monitoring configuration for resource '{resourceName}'. Then, retry the operation.\r\n" + exception.Message;

                return Response_InternalServerError(HttpErrorCodeAsString.INTERNAL_SERVER_ERROR, "Exception", result.Message);
            }
        }

        /// <summary>
        /// Returns one page of files for a location, 25 per page in descending order, with
        /// templates chosen by category. Any category that is not SFTP, FTP or NFS is listed as
        /// SMB/Windows, including unknown names.
        /// </summary>
        public ApiCollection ListFiles(string resourceName, string categoryName, string applicationName, int page)
        {
            try
            {
                // Pages are 1-based, so 0 or a negative page becomes 1. For example, page -3
                // requests files 1 to 25.
                if (page <= 0)
                {
                    page = 1;
                }

                // Build a collection of items to output
                var collection = new Collection
                {
                    Items = new()
                };

                var settingsModel = LoadSettings();

                // Resolved once before branching, because every branch needs it. An unknown name
                // gives 0.
                var applicationId = GetApplicationIdFromName(settingsModel, applicationName);

                // SSH/SFTP
                if (Strings.Compare(categoryName, "SFTP (SSH)", true))
                {
                    // The last argument tells the helper which view is being built, "ListFiles"
                    // here versus "Edit" in the edit paths.
                    collection.Items.Add(
                        new Item()
                        {
                            Data = SshLocationsHelper.ListFiles_Edit(settingsModel, resourceName, applicationId, 25, page, FileOrder.DESC, categoryName, applicationName, "ListFiles")
                        });

                    collection.Template = GetTemplates(["_CommonScripts", "SSH_Scripts", "SSH_Header", "SSH_ListFiles"]);
                }

                // FTP/FTPS
                else if (Strings.Compare(categoryName, "FTP/FTPS", true))
                {
                    collection.Items.Add(
                        new Item()
                        {
                            Data = Helpers.FtpLocationsHelper.ListFiles_Edit(
                                settingsModel,
                                resourceName,
                                applicationId,
                                25,
                                page,
                                FileOrder.DESC,
                                categoryName,
                                applicationName,
                                "ListFiles")
                        });

                    collection.Template = GetTemplates(["_CommonScripts", "FTP_Scripts", "FTP_Header", "FTP_ListFiles"]);
                }

                // NFS
                else if (Strings.Compare(categoryName, "NFS", true))
                {
                    collection.Items.Add(
                        new Item()
                        {
                            Data = _settings.NfsLocationsHelper.ListFiles_Edit(
                                settingsModel,
                                resourceName,
                                applicationId,
                                25,
                                page,
                                FileOrder.DESC,
                                categoryName,
                                applicationName,
                                "ListFiles")
                        });

                    collection.Template = GetTemplates(["_CommonScripts", "NFS_Scripts", "NFS_Header", "NFS_ListFiles"]);
                }

                // FileFolder = SMB/Windows
                else
                {
                    // Only the SMB branch needs a category id, resolved with the same exact match
                    // as in SMBWindowsEdit.
                    var categoryId = GetCategoryIdFromName(settingsModel, categoryName);

                    collection.Items.Add(
                        new Item()
                        {
                            Data = SMBWindowsLocationsHelper.ListFiles_Edit(
                                settingsModel,
                                resourceName,
                                categoryId,
                                applicationId,
                                25,
                                page,
                                FileOrder.DESC,
                                categoryName,
                                applicationName,
                                "ListFiles")
                        });

                    collection.Template = GetTemplates(["_CommonScripts", "SMB_Scripts", "SMB_Header", "SMB_ListFiles"]);
                }

                // All four branches leave exactly one item and a template set, and the response is
                // sent with an ETag.
                return Response_Ok_WithEtag(collection);
            }
            catch (Exception exception)
            {
                var msg = "There is a problem listing the files";
                LogError(msg + ". Resource: '" + resourceName + "', Application: '" + applicationName + "'", exception);

                // Both the log entry and the response carry the exception, the response after a
                // pointer to the diagnostics log.
                return Response_InternalServerError(HttpErrorCodeAsString.INTERNAL_SERVER_ERROR, "Exception", msg + ". Please check the diagnostics log files for more information." + "\r\n" + exception.Message);
            }
        }

        /// <summary>
        /// Fetches one file of a location as a Transfer, choosing the helper by category and
        /// treating any other name as SMB/Windows. The identifier is passed through to the helper
        /// unchanged.
        /// </summary>
        public ApiCollection FileDownload(string resourceName, string categoryName, string applicationName, string identifier)
        {
            try
            {
                var settingsModel = LoadSettings();
                
                var applicationId = GetApplicationIdFromName(settingsModel, applicationName);

                // Every branch below assigns this, so the null initial value never reaches the
                // response.
                Transfer readHTTPDataTransfer = null;

                // SSH/SFTP (SSH)
                if (Strings.Compare(categoryName, "SFTP (SSH)", true))
                {
                    readHTTPDataTransfer = SshLocationsHelper.GetFile(settingsModel, resourceName, applicationId, identifier);
                }

                // FTP/FTPS
                else if (Strings.Compare(categoryName, "FTP/FTPS", true))
                {
                    readHTTPDataTransfer = FtpLocationsHelper.GetFile(settingsModel, resourceName, applicationId, identifier);
                }

                // NFS
                else if (Strings.Compare(categoryName, "NFS", true))
                {
                    readHTTPDataTransfer = _settings.NfsLocationsHelper.GetFile(settingsModel, resourceName, applicationId, identifier);
                }

                // FileFolder = SMB/Windows
                else
                {
                    // SMB downloads need the category id too; a name with no exact match gives 0.
                    var categoryId = GetCategoryIdFromName(settingsModel, categoryName);

                    readHTTPDataTransfer = SMBWindowsLocationsHelper.GetFile(settingsModel, resourceName, categoryId, applicationId, identifier);
                }

                // The transfer is wrapped as a single OK item without an ETag.
                return Response_Ok(CreateCollection_SingleOk(readHTTPDataTransfer));
            }
            catch (Exception exception)
            {
                // Errors go through the base class's exception response with the identifier in the
                // message.
                return Response_Exception(exception, "Failed to download file: '" + identifier + "'");
            }
        }

        #endregion Actions

        #region Private Methods

        /// <summary>
        /// Finds a category id by exact name. Returns 0 when nothing matches, when the name is null
        /// or empty, or when the case differs.
        /// </summary>
        private static int GetCategoryIdFromName(SettingsModel settingsModel, string categoryName)
        {
            // String.Compare with two arguments is culture-aware and case-sensitive, so "Logs"
            // matches only "Logs", not "logs". The first match wins if several categories share a
            // name.
            var category =
                settingsModel.Categories.Where(c => String.Compare(c.Name, categoryName) == 0).
                    FirstOrDefault();
            
            // 0 is the "no category" value, and the helpers receive it unchanged.
            var categoryId = 0;
            
            if (category != null)
            {
                categoryId = category.CategoryId;
            }

            return categoryId;
        }

        /// <summary>
        /// Finds an application id by exact, case-sensitive name, returning 0 when absent, for
        /// example when the request has no application.
        /// </summary>
        private static int GetApplicationIdFromName(SettingsModel settingsModel, string applicationName)
        {
            // Applications is non-null after RefreshToLatestVersion, so an empty list simply
            // yields 0.
            var application =
                settingsModel.Applications.Where(a => String.Compare(a.Name, applicationName) == 0).
                    FirstOrDefault();

            var applicationId = 0;

            if (application != null)
            {
                applicationId = application.ApplicationId;
            }

            return applicationId;
        }

        /// <summary>
        /// Loads the named HTML templates from this assembly's embedded resources, in the order
        /// given.
        /// </summary>
        private static Template GetTemplates(List<string> names)
        {
            // Each short name becomes a full manifest resource name. For example, "SMB_Edit"
            // becomes "Gallerel.MonitoringAgent.FileFolder.Templates.SMB_Edit.html".
            return EmbeddedResources.GetTemplates(
                names.Select(n => "Gallerel.MonitoringAgent.FileFolder.Templates." + n + ".html").ToList(),
                System.Reflection.Assembly.GetAssembly(typeof(ServiceApi)));
        }

        /// <summary>
        /// Builds the options for an application drop-down, marking the option whose id equals
        /// applicationId with the "selected" attribute.
        /// </summary>
        private List<FormSelectValue> CreateViewModelApplicationsList(SettingsModel settingsModel, int applicationId, bool allowNoApplication)
        {
            var viewModelApplications = new List<FormSelectValue>();

            // No Application
            if (allowNoApplication)
            {
                // The optional "- No Application -" entry uses value "0", matching the id that
                // GetApplicationIdFromName returns for an unknown or empty name. It is selected
                // when applicationId is 0.
                viewModelApplications.Add(
                    new FormSelectValue()
                    {
                        DisplayValue = "- No Application -",
                        Value = "0",
                        Title = string.Empty,
                        Attributes = applicationId == 0 ? "selected" : string.Empty
                    });
            }

            // Applications are listed by name, independent of their id order. For example, with
            // {2:"B"} and {1:"A"} and applicationId 2 the result is No Application, A, then B
            // (selected).
            viewModelApplications.AddRange(
                settingsModel.Applications.OrderBy(a => a.Name).Select(a => new FormSelectValue()
                {
                    DisplayValue = a.Name,
                    Value = a.ApplicationId.ToString(),
                    Title = a.Description,
                    Attributes = a.ApplicationId == applicationId ? "selected" : string.Empty
                }));

            return viewModelApplications;
        }

        /// <summary>
        /// Shared write path for the per-location saves: validate, apply the running settings,
        /// write the file and drop the cached configuration. On invalid input it returns early with
        /// the errors and changes nothing.
        /// </summary>
        private void SaveSettingsAndClearCache(SettingsModel settingsModel, out List<Error> errors)
        {
            // Update the file, only with a valid configuration (as SaveConfiguration does).
            if (!settingsModel.IsValidConfiguration(out errors))
            {
                return;
            }

            // Update running settings
            _settings.EnableDebugOutput = settingsModel.Debug;
            // Debug and Environment take effect at once on the shared settings object, before the
            // file is written.
            _settings.Environment = settingsModel.Environment;

            // Write to file
            WriteToSettingsFileJson(settingsModel);

            // Clear Cache
            var cache = new System.Web.Caching.Cache();

            // Only the configuration key is removed here; the Source cache in _cache is not
            // cleared, so a cached scan stays until it expires.
            cache.Remove(_configurationCacheKey);
        }

        #endregion Private Methods

        #region Required Methods from base class

        /// <summary>
        /// Constructors
        /// </summary>
        public ServiceApi(string version, ref ApiConnection apiConnection, string currentUser,
            ref Gallerel.Libraries.Service.Contracts.IServiceSettings settings)
            : base(version, ref apiConnection, currentUser, ref settings, typeof(ServiceApi))
        {
            // The settings must be an ExtendedServiceSettings; any other implementation makes this
            // cast throw InvalidCastException during construction.
            _settings = (ExtendedServiceSettings)settings;

            // Both keys are new GUIDs on every construction, so cache entries never collide with
            // those of other instances.
            _configurationCacheKey = Guid.NewGuid().ToString();
            _sourceCacheKey = Guid.NewGuid().ToString();

            // The LazyCache service is created per instance and is used only by Source.
            _cache = new LazyCache.CachingService();
        }

        /// <summary>
        /// Writes debug entries only while EnableDebugOutput is true; SaveConfiguration and the
        /// per-location saves can change that flag at runtime.
        /// </summary>
        protected void LogDebug(string msg)
        {
            if (_settings.EnableDebugOutput)
            {
                Log(msg, Gallerel.Libraries.Models.Generic.Diagnostics.LogLevel.DEBUG);
            }
        }

        /// <summary>
        /// Returns the discovered categories, applications and resources to an authenticated
        /// caller, scanning the locations at most once per cache period.
        /// </summary>
        public override Gallerel.Libraries.Contracts.DataContracts.Source Source()
        {
            try
            {
                LogDebug("Request for /Source");

                // Authentication is checked before the cache, so unauthenticated calls never
                // trigger a scan.
                if (!IsAuthenticated())
                {
                    LogInformation("Request for '/Source' is Unauthorized");

                    return Source_Unauthorized();
                }

                // FileFolders configuration is cached only for the time it is configured in settings (evaluationTimeSeconds).
                var source = _cache.GetOrAdd(_sourceCacheKey,
                    () => GetSourceInternal(),
                    DateTimeOffset.Now.AddSeconds(_settings.DefaultCacheTime));

                LogDebug("Return Source");

                // A cached result is returned with an ETag, so repeated calls within the period
                // return the same object.
                return Source_Ok_WithEtag(source);
            }
            catch (Exception exception)
            {
                LogError("Failed to return source", exception);

                // After logging, the exception is rethrown instead of being turned into an error
                // response.
                throw;
            }
        }

        /// <summary>
        /// Internal method to cache the result from expensive scanning of file folder paths
        /// </summary>
        private Gallerel.Libraries.Contracts.DataContracts.Source GetSourceInternal()
        {
            // Load settings from Config files
            var settings = LoadSettings();

            // Categories come from the CategoriesHelper, and Applications is the settings list
            // itself, not a copy.
            Gallerel.Libraries.Contracts.DataContracts.Source source =
                new Gallerel.Libraries.Contracts.DataContracts.Source
                {
                    Extensions = SourceExtensions.None,
                    Categories = Helpers.CategoriesHelper.CreateCategories(settings),
                    Applications = settings.Applications
                };

            // The helper is given the extended settings, in which the NFS helper instance also
            // lives.
            var srcHelper = new SourceHelper(_settings);

            // Blocks on the asynchronous scan. GetAwaiter().GetResult() rethrows the original
            // exception rather than an AggregateException, and Source logs and rethrows it.
            source.Resources = srcHelper.Get(settings).GetAwaiter().GetResult();

            return source;
        }

        /// <summary>
        /// Get all Action this API supports displayed in as a web page
        /// </summary>
        /// <param name="filter">Filter</param>
        /// <returns></returns>
        public override ApiCollection Actions(string filter = "")
        {
            // Unauthenticated callers get a 401 before any action list is built.
            if (!IsAuthenticated())
            {
                return Response_Unauthorized();
            }

            // Build a collection of items to output
            var collection = new Collection
            {
                Version = _version,
                Items = new()
            };

            // Each action becomes one item, in the order GetActions returns, ListFiles before
            // Edit.
            foreach (var action in GetActions(filter))
            {
                var item = new Item()
                {
                    Data = action
                };

                collection.Items.Add(item);
            }

            // The collection carries the API version from the base class along with the actions.
            return Response_Ok_WithEtag(collection);
        }

        /// <summary>
        /// Returns the remote configuration (settings JSON and schema) to an authenticated caller,
        /// from cache when present.
        /// </summary>
        public override ApiCollection Configuration()
        {
            try
            {
                if (!IsAuthenticated())
                {
                    return Response_Unauthorized();
                }

                return Response_Ok_WithEtag(GetCollectionConfiguration());
            }
            catch
            {
                // The bare catch drops the exception, so the 500 has an empty code string and an
                // empty message.
                return Response_InternalServerError(HttpErrorCodeAsString.INTERNAL_SERVER_ERROR, string.Empty, string.Empty);
            }
        }

        /// <summary>
        /// Replaces the whole settings file from posted JSON. The JSON is upgraded and validated
        /// first, and the call returns the rebuilt configuration, or 400 with the validation
        /// errors.
        /// </summary>
        public override ApiCollection SaveConfiguration(string settings)
        {
            try
            {
                if (!IsAuthenticated())
                {
                    return Response_Unauthorized();
                }

                // The converter option None is passed while parsing. The parsed model then goes
                // through the same version upgrade as a file read, so older configuration JSON is
                // accepted.
                var settingsModel = RefreshToLatestVersion(JsonToSettings<RemoteConfigurationSettingsModel>(settings, Libraries.Models.Generic.Converters.ProtectedStringConverterSettings.None));

                // Invalid settings are rejected before any state changes, and the errors list is
                // returned in the 400 body.
                if (!settingsModel.IsValidConfiguration(out var errors))
                {
                    return Response_BadRequest("400", "Error in configuration", "Correct the configuration to be able to save", errors);
                }

                // Update running settings
                _settings.EnableDebugOutput = settingsModel.Debug;
                // The running debug flag and environment are updated before the write; if the
                // write then throws, they stay changed while the 500 is returned.
                _settings.Environment = settingsModel.Environment;

                // Write to file
                WriteToSettingsFileJson(settingsModel);

                // Clear Cache
                var cache = new Gallerel.Libraries.Api.Extensions.Cache();
                // This uses the same Cache type as GetCollectionConfiguration, so the next read
                // rebuilds from the new file.
                cache.Remove(_configurationCacheKey);

                // The cache key was removed just above, so this rebuilds from the file just
                // written and re-caches the result.
                return Response_Ok(GetCollectionConfiguration());
            }
            catch (Exception ex)
            {
                return Response_InternalServerError("500", "Error while saving settings", ex.ToString());
            }
        }

        /// <summary>
        /// Reads the settings file and upgrades it in memory; the upgraded model is written back
        /// only when a save succeeds.
        /// </summary>
        public static Gallerel.MonitoringAgent.FileFolder.Models.Settings.SettingsModel LoadSettings()
        {
            // Load settings
            return RefreshToLatestVersion(ReadFromSettingsFileJson<Gallerel.MonitoringAgent.FileFolder.Models.Settings.SettingsModel>());
        }

        /// <summary>
        /// Upgrades a settings model step by step from its Version string to "2.3", replaces null
        /// lists with empty ones, and null-checks every location. It changes and returns the same
        /// object it was given, so callers can cast the result back to a derived model.
        /// </summary>
        public static Gallerel.MonitoringAgent.FileFolder.Models.Settings.SettingsModel RefreshToLatestVersion(
            Gallerel.MonitoringAgent.FileFolder.Models.Settings.SettingsModel settingsModel)
        {
            // These null replacements come first, so every upgrade step and every caller can
            // iterate the lists without null checks.
            if (settingsModel.Applications == null)
            {
                settingsModel.Applications = new List<Gallerel.Libraries.Contracts.DataContracts.Application>();
            }

            if (settingsModel.Categories == null)
            {
                settingsModel.Categories = new List<Gallerel.Libraries.Contracts.DataContracts.Category>();
            }

            if (settingsModel.Folders == null)
            {
                settingsModel.Folders = new();
            }

            if (settingsModel.FTPLocations == null)
            {
                settingsModel.FTPLocations = new();
            }

            if (settingsModel.SSHLocations == null)
            {
                settingsModel.SSHLocations = new();
            }

            if (settingsModel.NFSLocations == null)
            {
                settingsModel.NFSLocations = new();
            }

            // Added CultureInfo
            // Changes in 6.1.2
            if (string.Compare(settingsModel.Version, "1.0") == 0)
            {
                // The steps run in sequence and each sets the next version, so a "1.0" file passes
                // through every block. For example, "1.4" goes to "1.5" (locations enabled), then
                // "1.6", and so on to "2.3".
                settingsModel.CultureInfo = System.Globalization.CultureInfo.CurrentCulture.Name;
                settingsModel.Version = "1.1";
            }

            // Added FTP locations
            // Changes in 6.1.2
            if (string.Compare(settingsModel.Version, "1.1") == 0)
            {
                // Some steps only raise the version number; no field changes are needed for them.
                settingsModel.Version = "1.2";
            }

            // Added Impersonation to folders
            // Changes in 5.1.3 (?)
            if (string.Compare(settingsModel.Version, "1.2") == 0)
            {
                settingsModel.Version = "1.3";

                // Only SMB folders without impersonation get a disabled entry with empty user and
                // password; existing entries are kept.
                foreach (var fileFolder in settingsModel.Folders)
                {
                    if (fileFolder.Impersonation == null)
                    {
                        fileFolder.Impersonation = new Impersonation
                        {
                            Enabled = false,
                            DomainUser = String.Empty,
                            Password = String.Empty
                        };
                    }
                }
            }

            // Added Messages to special folders
            // Changes in 5.1.5
            if (string.Compare(settingsModel.Version, "1.3") == 0)
            {
                settingsModel.Version = "1.4";
            }

            // Added Enabled and FilterSizeEnabled to special files and folders
            // Changes in 5.2
            if (string.Compare(settingsModel.Version, "1.4") == 0)
            {
                // At this step every location of all four kinds is enabled and has size filtering
                // turned off.
                foreach (var fileFolder in settingsModel.Folders)
                {
                    fileFolder.Enabled = true;
                    fileFolder.FilterSizeEnabled = false;
                }

                foreach (var ftpFolder in settingsModel.FTPLocations)
                {
                    ftpFolder.Enabled = true;
                    ftpFolder.FilterSizeEnabled = false;
                }

                foreach (var sshFolder in settingsModel.SSHLocations)
                {
                    sshFolder.Enabled = true;
                    sshFolder.FilterSizeEnabled = false;
                }

                foreach (var nfsFolder in settingsModel.NFSLocations)
                {
                    nfsFolder.Enabled = true;
                    nfsFolder.FilterSizeEnabled = false;
                }

                settingsModel.Version = "1.5";
            }

            // Later steps only touch NFS or SSH entries. A version string that matches no step,
            // such as "2.3", skips them all.
            if (string.Compare(settingsModel.Version, "1.5") == 0)
            {
                foreach (var nfsFolder in settingsModel.NFSLocations)
                {
                    nfsFolder.UseIdEnabled = true;
                }

                settingsModel.Version = "1.6";
            }

            // Turns UsePrivilegedPorts on for every NFS location.
            if (string.Compare(settingsModel.Version, "1.6") == 0)
            {
                foreach (var nfsFolder in settingsModel.NFSLocations)
                {
                    nfsFolder.UsePrivilegedPorts = true;
                }

                settingsModel.Version = "1.7";
            }

            if (string.Compare(settingsModel.Version, "1.7") == 0)
            {
                settingsModel.Version = "1.8";
            }

            if (string.Compare(settingsModel.Version, "1.8") == 0)
            {
                settingsModel.Version = "1.9";
            }

            // Another installer version
            if (Strings.Compare(settingsModel.Version, "1.9", true))
            {
                // Every SSH passphrase is cleared at this step, and the "2.0" step below may then
                // fill it from the password.
                foreach (var sshFolder in settingsModel.SSHLocations)
                {
                    sshFolder.PassPhrase = string.Empty;
                }

                settingsModel.Version = "2.0";
            }

            // Refine SSH Authentication
            if (Strings.Compare(settingsModel.Version, "2.0", true))
            {
                // With key authentication, the stored password is moved into the passphrase;
                // otherwise username and password authentication is enabled explicitly.
                foreach (var sshFolder in settingsModel.SSHLocations)
                {
                    if (sshFolder.UsePrivateKeyEnabled)
                    {
                        // The Password value is copied, not moved, so Password stays set as well.
                        sshFolder.PassPhrase = sshFolder.Password;
                    }
                    else
                    {
                        // PassPhrase stays empty in this case, as cleared by the 1.9 step.
                        sshFolder.UseUsernamePasswordEnabled = true;
                    }
                }

                settingsModel.Version = "2.1";
            }

            if (Strings.Compare(settingsModel.Version, "2.1", true))
            {
                foreach (var fileFolder in settingsModel.Folders)
                {
                    fileFolder.IsDFSShare = false;
                }

                settingsModel.Version = "2.2";
            }

            if (Strings.Compare(settingsModel.Version, "2.2", true))
            {
                foreach (var sshFolder in settingsModel.SSHLocations)
                {
                    // Every SSH location is set to no proxy with port 8080 as the stored default.
                    sshFolder.ProxyType = ProxyTypesEnum.None;
                    sshFolder.ProxyPort = 8080;
                }

                settingsModel.Version = "2.3";
            }
           
            // These null checks run on every load, whatever the version, so entries added later
            // with missing fields are also normalised.
            foreach (var settingsModelFolder in settingsModel.Folders)
            {
                settingsModelFolder.NullCheck();
            }

            foreach (var ftpSource in settingsModel.FTPLocations)
            {
                ftpSource.NullCheck();
            }

            foreach (var sshSource in settingsModel.SSHLocations)
            {
                sshSource.NullCheck();
            }

            foreach (var nfsSource in settingsModel.NFSLocations)
            {
                nfsSource.NullCheck();
            }

            // The same instance is returned, and GetCollectionConfiguration depends on that for
            // its cast.
            return settingsModel;
        }

        /// <summary>
        /// Builds the remote configuration (compact settings JSON plus schema) from the settings
        /// file and caches it under _configurationCacheKey. Lists are sorted first, so the JSON has
        /// a stable order.
        /// </summary>
        private Collection GetCollectionConfiguration()
        {
            Gallerel.Libraries.Api.Extensions.Cache cache = new Gallerel.Libraries.Api.Extensions.Cache();

            // Account for occasions that the Remote Configuration are changed from outside the monitor agent, but still use a cached (original) value.
            var remoteConfiguration = (RemoteConfiguration)cache.Get(_configurationCacheKey);

            // On a cache hit, the cached object is returned even if the file has changed since;
            // only the save paths remove the entry.
            if (remoteConfiguration == null)
            {
                remoteConfiguration = new RemoteConfiguration();

                // The file is read as the remote model and upgraded; the cast succeeds because
                // RefreshToLatestVersion returns its argument.
                var origSettingsModel = (RemoteConfigurationSettingsModel)RefreshToLatestVersion(ReadFromSettingsFileJson<Gallerel.MonitoringAgent.FileFolder.Models.Settings.RemoteConfigurationSettingsModel>());

                // Must be sorted
                if (origSettingsModel.Applications is { Count: > 1 })
                {
                    // Applications and categories are ordered by id. For example, ids 3, 1, 2
                    // become 1, 2, 3.
                    origSettingsModel.Applications.Sort((a, b) => a.ApplicationId.CompareTo(b.ApplicationId));
                }

                // Must be sorted
                if (origSettingsModel.Categories is { Count: > 1 })
                {
                    origSettingsModel.Categories.Sort((a, b) => a.CategoryId.CompareTo(b.CategoryId));
                }

                if (origSettingsModel.Folders != null)
                {
                    // Must be sorted
                    if (origSettingsModel.Folders.Count > 1)
                    {
                        // Folders are ordered by name with a culture-aware compare. For example,
                        // "Reports" and "Archive" become "Archive", "Reports".
                        origSettingsModel.Folders.Sort((a, b) => a.Name.CompareTo(b.Name));
                    }

                    // Must be sorted
                    foreach (var fileFolder in origSettingsModel.Folders)
                    {
                        if (fileFolder.ExcludeChildFolders is { Count: > 1 })
                        {
                            // The child-folder exclusions inside each location are sorted by name
                            // too, so nested lists are stable as well.
                            fileFolder.ExcludeChildFolders.Sort((a, b) => a.Name.CompareTo(b.Name));
                        }
                    }
                }

                if (origSettingsModel.NFSLocations != null)
                {
                    // Must be sorted
                    if (origSettingsModel.NFSLocations.Count > 1)
                    {
                        origSettingsModel.NFSLocations.Sort((a, b) => a.Name.CompareTo(b.Name));
                    }

                    // Must be sorted
                    foreach (var nfsFolder in origSettingsModel.NFSLocations)
                    {
                        if (nfsFolder.ExcludeChildFolders is { Count: > 1 })
                        {
                            nfsFolder.ExcludeChildFolders.Sort((a, b) => a.Name.CompareTo(b.Name));
                        }
                    }
                }

                if (origSettingsModel.SSHLocations != null)
                {
                    // Must be sorted
                    if (origSettingsModel.SSHLocations.Count > 1)
                    {
                        origSettingsModel.SSHLocations.Sort((a, b) => a.Name.CompareTo(b.Name));
                    }

                    // Must be sorted
                    foreach (var sshFolder in origSettingsModel.SSHLocations)
                    {
                        if (sshFolder.ExcludeChildFolders is { Count: > 1 })
                        {
                            sshFolder.ExcludeChildFolders.Sort((a, b) => a.Name.CompareTo(b.Name));
                        }
                    }

                }

                if (origSettingsModel.FTPLocations != null)
                {
                    // Must be sorted
                    if (origSettingsModel.FTPLocations.Count > 1)
                    {
                        origSettingsModel.FTPLocations.Sort((a, b) => a.Name.CompareTo(b.Name));
                    }

                    // Must be sorted
                    foreach (var ftpFolder in origSettingsModel.FTPLocations)
                    {
                        if (ftpFolder.ExcludeChildFolders is { Count: > 1 })
                        {
                            ftpFolder.ExcludeChildFolders.Sort((a, b) => a.Name.CompareTo(b.Name));
                        }
                    }

                }
                
                // The JSON is compact, and the converter option is None, the same value used when
                // parsing in SaveConfiguration.
                remoteConfiguration.Settings =
                    SettingsToJson(origSettingsModel, Newtonsoft.Json.Formatting.None, ProtectedStringConverterSettings.None);
                // The schema is attached to each rebuilt configuration so the caller can validate
                // its edits.
                remoteConfiguration.Schema = RemoteConfigJsonHelper.GetSchema();

                // The DefaultCacheTime value is also used for the Source cache, so both expire on
                // the same setting.
                cache.Add(_configurationCacheKey, remoteConfiguration, Gallerel.Libraries.Api.Extensions.CachePriority.Default, _settings.DefaultCacheTime);
            }

            // Both cached and fresh results are returned as a single OK item.
            return CreateCollection_SingleOk(remoteConfiguration);
        }

        /// <summary>
        /// Export is handled by the base class's generic helper, with the agent's settings model as
        /// the type.
        /// </summary>
        public override ApiCollection ExportConfiguration()
        {
            return ExportConfiguration<Gallerel.MonitoringAgent.FileFolder.Models.Settings.SettingsModel>();
        }

        /// <summary>
        /// Import is delegated the same way, and the posted settings string is passed through
        /// unchanged.
        /// </summary>
        public override ApiCollection ImportConfiguration(string settings)
        {
            return ImportConfiguration<Gallerel.MonitoringAgent.FileFolder.Models.Settings.SettingsModel>(settings);
        }

        #endregion Required Methods from base class
    }
}
