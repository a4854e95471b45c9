/*
 * Serves the update client's status endpoints and returns every result in a Collection, with data
 * in Items on success or an Error carrying title, code and message on failure. The three version
 * endpoints share one cached "HighestVersion" value built from the inherited UpdatesFolder.
 * GetNewestVersions reads component versions from the DACPAC and zip files inside that version's
 * folder. The customer endpoints read and change installations through the inherited
 * _appJsonHelper, and Remove persists its change with Save. ValidateJson checks a request body
 * against the shape chosen by the key and reports failures through the caught exception's message.
 */
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Utils;
using Gallerel.UpdateClient.Helpers;
using Gallerel.UpdateClient.Models.Modals;
using LazyCache;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;

namespace Gallerel.UpdateClient.ApiControllers
{
    /// <summary>
    /// Interface for get status information about Gallerel installations.
    /// </summary>
    public class InstancesController : BaseApiController
    {
        /// <summary>
        /// Get newest version.
        /// </summary>
        /// <returns></returns>
        private Version GetHighestVersion()
        {
            // Factory for the cached "HighestVersion" entry, so the update folder is scanned only
            // when that entry is missing or has expired.
            return VersionsHelper.GetHighest(UpdatesFolder);
        }

        /// <summary>
        ///  Gets the installed version.
        /// </summary>
        /// <returns></returns>
        [Route("api/Instances/GetInstalledVersion"), HttpGet]
        public Collection GetInstalledVersion()
        {
            var collection = new Collection();
            // The key is shared with GetNewestVersions and GetAvailableVersions, so within 15
            // seconds of the entry being added all three see the same version, and a newly
            // uploaded package may not appear until it expires.
            var version = _cache.GetOrAdd("HighestVersion", () => GetHighestVersion(), DateTimeOffset.Now.AddSeconds(15));

            // A null version means no package was found, and the code "500" travels inside the
            // response body as a string.
            if (version == null)
            {
                collection.Error = new Error
                {
                    Title = "Internal Server Error",
                    Code = "500",
                    Message = "There are currently no Gallerel installation packages in store. To upload, use the Package Management feature."
                };
                return collection;
            }

            collection.Items = new List<Item> { new Item { Data = version.ToString() } };
            return collection;
        }

        /// <summary>
        /// Gets the newest versions.
        /// </summary>
        /// <returns></returns>
        [Route("api/Instances/GetNewestVersions"), HttpGet]
        public Collection GetNewestVersions()
        {
            var collection = new Collection();

            // This may return the value already cached by GetInstalledVersion, since the key and
            // factory are the same.
            var version = _cache.GetOrAdd("HighestVersion", () => GetHighestVersion(), DateTimeOffset.Now.AddSeconds(15));

            if (version == null)
            {
                collection.Error = new Error
                {
                    Title = "Internal Server Error",
                    Code = "500",
                    Message = "There are currently no Gallerel installation packages in store. To upload, use the Package Management feature."
                };
                return collection;
            }

            var path = System.IO.Path.Combine(UpdatesFolder, version.ToString());
            // Seven entries are read: two DACPAC files whose names UpdateHelper derives from the
            // version, and five zips with fixed names. There is no try block here, so an exception
            // from any helper leaves the action without a Collection error.
            var versions = new List<Models.ViewModels.TypeVersion>
            {
                new Models.ViewModels.TypeVersion { Name = "Config Database", Version = VersionsHelper.GetVersionFromDacPac(System.IO.Path.Combine(path, UpdateHelper.ConfigDacPacFileNameFromVersion(version))).ToString() },
                new Models.ViewModels.TypeVersion { Name = "Log Database", Version = VersionsHelper.GetVersionFromDacPac(System.IO.Path.Combine(path, UpdateHelper.LogDacPacFileNameFromVersion(version))).ToString() },
                new Models.ViewModels.TypeVersion { Name = "LogAPI", Version = VersionsHelper.GetVersionFromZip(System.IO.Path.Combine(path, "logapi.zip")).ToString() },
                new Models.ViewModels.TypeVersion { Name = "LoggingService", Version = VersionsHelper.GetVersionFromZip(System.IO.Path.Combine(path, "loggingservice.zip")).ToString() },
                new Models.ViewModels.TypeVersion { Name = "MonitoringService", Version = VersionsHelper.GetVersionFromZip(System.IO.Path.Combine(path, "monitoringservice.zip")).ToString() },
                new Models.ViewModels.TypeVersion { Name = "WebAPI", Version = VersionsHelper.GetVersionFromZip(System.IO.Path.Combine(path, "webapi.zip")).ToString() },
                new Models.ViewModels.TypeVersion { Name = "WebClient", Version = VersionsHelper.GetVersionFromZip(System.IO.Path.Combine(path, "webclient.zip")).ToString() },
            };
            // Each Item's Data is the TypeVersion object itself, so it is serialized with its Name
            // and Version rather than as a plain string.
            collection.Items = versions.Select(tv => new Item { Data = tv }).ToList();

            return collection;
        }

        /// <summary>
        /// Gets all available versions.
        /// </summary>
        /// <returns></returns>
        [Route("api/Instances/GetAvailableVersions"), HttpGet]
        public Collection GetAvailableVersions()
        {
            var collection = new Collection();

            // The listing below runs only when a highest version exists in the update folder, even
            // though it reads its versions from GetPath("versions").
            var version = _cache.GetOrAdd("HighestVersion", () => GetHighestVersion(), DateTimeOffset.Now.AddSeconds(15));

            if (version == null)
            {
                collection.Error = new Error
                {
                    Title = "Internal Server Error",
                    Code = "500",
                    Message = "There are currently no Gallerel installation packages in store. To upload, use the Package Management feature."
                };
                return collection;
            }

            var path = System.IO.Path.Combine(UpdatesFolder, version.ToString());

            var kund = VersionsHelper.GetAllAvailable(GetPath("versions")).Where(v => v >= new Version(5, 0, 0, 0)).Select(v => new Item { Data = new { text = v.ToString() } }).ToList();
            collection.Items = kund;

            return collection;
        }

        /// <summary>
        /// Gets the recovery model for a given instance
        /// </summary>
        /// <param name="customerName"></param>
        /// <param name="environment"></param>
        /// <returns></returns>
        [Route("api/Instances/GetRecoveryMode"), HttpGet]
        public Collection GetRecoveryMode(string customerName, string environment)
        {
            var collection = new Collection();
            // This lookup sits outside the try block, so an exception from GetInstallation is not
            // turned into a Collection error, and whatever it returns goes unchanged to
            // DatabaseHelper.
            var installation = _appJsonHelper.GetInstallation(customerName, environment);

            string recoveryModel;

            try
            {
                // Any exception here, such as a failed database connection, is caught below, and
                // only its message is returned.
                recoveryModel = DatabaseHelper.GetRecoveryModel(installation);
                
            }
            catch (Exception ex)
            {
                collection.Error = new Error
                {
                    Title = "Internal Server Error",
                    Code = "500",
                    Message = ex.Message,
                };
                return collection;
            }

            collection.Items = new List<Item> { new Item {Data = recoveryModel } };
            return collection;
        }

        /// <summary>
        /// Returns Path to installed SqlPackage
        /// </summary>
        /// <returns></returns>
        [Route("api/Instances/GetSqlPackagePath"), HttpGet]
        public Collection GetSqlPackagePath()
        {
            var col = new Collection();
            // A null, empty or whitespace-only result is treated the same as not finding
            // SqlPackage.
            var sqlPackagePath = IMDatabase.FindSqlPackage("localhost", 200);

            if (string.IsNullOrWhiteSpace(sqlPackagePath))
            {
                col.Error = new Error
                {
                    Title = "Internal Server Error",
                    Code = "500",
                    Message = "Unable to find SQL package path",
                };

                return col;
            }
            else
            {
                col.Items = new List<Item> { new Item { Data = sqlPackagePath }};

                return col;
            }
        }

        /// <summary>
        /// Gets the customers.
        /// </summary>
        /// <returns></returns>
        [Route("api/Instances/GetCustomers"), HttpGet]
        public Collection GetCustomers()
        {
            var collection = new Collection();
            // Each customer becomes an object with the name as text and its installations'
            // environments as value. That value is a deferred LINQ query, so it is enumerated only
            // when the response is serialized.
            collection.Items = _appJsonHelper.GetCustomers().Select(c => new Item { Data = new { text = c.Name, value = c.Installations.Select(i => i.Environment) } }).ToList();

            return collection;
        }

        /// <summary>
        /// Removes the specified installation.
        /// </summary>
        /// <param name="customerName">Name of the customer.</param>
        /// <param name="environment">The environment.</param>
        /// <returns></returns>
        [Route("api/Instances/Remove"), HttpPost]
        public Collection Remove(string customerName, string environment)
        {
            var collection = new Collection();

            try
            {
                // An unknown customer name yields a "404" error in the body instead of an
                // exception.
                var customer = _appJsonHelper.GetCustomer(customerName);

                if (customer == null)
                {
                    collection.Error = new Error
                    {
                        Title = "Not Found",
                        Code = "404",
                        Message = "Unable to find specified customer name",
                    };
                    return collection;
                }

                // Every installation whose Environment exactly matches is dropped, using a
                // case-sensitive ordinal comparison. If none match, the list is unchanged, yet
                // Save still runs and true is returned.
                customer.Installations = customer.Installations.Where(i => i.Environment != environment).ToList();
                // The filtered list must be assigned before Save, which persists the customer data
                // including this change.
                _appJsonHelper.Save();

                collection.Items = new List<Item> { new Item { Data = true } };
                return collection;
            }
            catch (Exception ex)
            {
                collection.Error = new Error
                {
                    Title = "Internal Server Error",
                    Code = "500",
                    Message = ex.Message,
                };
                return collection;
            }
        }

        /// <summary>
        /// In-editor validation of JSON
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        [Route("api/Instances/SystemParameter/ValidateJson"), HttpPost]
        public async Task<Collection> ValidateJson(string key)
        {
            Collection col = new Collection();
            
            try
            {
                // The JSON comes from the raw request body, while key, being a simple type, binds
                // from the URI by default in Web API.
                var json = await this.Request.Content.ReadAsStringAsync();
                var result = "Ok";

                // Keys are compared exactly and case-sensitively, so "databasemaintenance" falls
                // through to "not implemented".
                if (string.Equals(key, "ContextPropertiesFilter"))
                {
                    // Deserializing is the whole check: malformed JSON or a type mismatch throws,
                    // and the message is returned by the catch below. The object itself is
                    // discarded.
                    var temp = Newtonsoft.Json.JsonConvert.DeserializeObject<Gallerel.Libraries.Model.Config.SystemParameters.ContextPropertiesFilter>(json);
                }
                else if (string.Equals(key, "DatabaseMaintenance"))
                {
                    var temp = Newtonsoft.Json.JsonConvert.DeserializeObject<Gallerel.Libraries.Model.Config.SystemParameters.DatabaseMaintenance>(json);
                }
                else if (string.Equals(key, "HideAdditionalFieldValuesInLogViews"))
                {
                    var temp = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string,string>>(json);

                    // Verify that only valid settings are being used 'hide', 'show', 'mask'
                    foreach (var setting in temp)
                    {
                        // Values must match exactly, so "Hide" is rejected, and the first bad
                        // entry stops the check with its key named in the message.
                        if (!string.Equals(setting.Value, "show") && !string.Equals(setting.Value, "hide") && !string.Equals(setting.Value, "mask"))
                        {
                            throw new Exception("Value at key '" + setting.Key + "' must be either 'show', 'hide', or 'mask'");
                        }
                    }

                }
                else if (string.Equals(key, "ResendWebhookSettings"))
                {
                    var temp = Newtonsoft.Json.JsonConvert.DeserializeObject<Gallerel.Libraries.Model.Config.SystemParameters.ResendWebhookSettings>(json);

                    // Verify that all Webhooks have 
                    // - unique DisplayName
                    // - unique URI
                    Dictionary<string,bool> nameLookup = new Dictionary<string, bool>();
                    // Both dictionaries act only as sets of seen values, and the stored bool is
                    // never read. Their default comparer is case-sensitive, so "Hook" and "hook"
                    // count as different names.
                    Dictionary<string, bool> uriLookup = new Dictionary<string, bool>();

                    // Webhooks are checked in order, name before URI, and the first repeat throws.
                    // For example, two webhooks both named "A" fail with "Duplicate DisplayName
                    // 'A' found in webhooks", whatever their URIs.
                    foreach (var webhook in temp.Webhooks)
                    {
                        if (!nameLookup.ContainsKey(webhook.DisplayName))
                        {
                            nameLookup[webhook.DisplayName] = true;
                        }
                        else
                        {
                            throw new Exception("Duplicate DisplayName '" + webhook.DisplayName + "' found in webhooks");
                        }

                        if (!uriLookup.ContainsKey(webhook.URI))
                        {
                            uriLookup[webhook.URI] = true;
                        }
                        else
                        {
                            throw new Exception("Duplicate URI '" + webhook.URI + "' found in webhooks");
                        }
                    }

                }
                else if (string.Equals(key, "ResubmitContextValuesForActiveMQ"))
                {
                    // This key expects a JSON array, so a single object fails to deserialize and
                    // is reported as an error.
                    var temp = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Gallerel.Libraries.Model.Config.SystemParameters.ResubmitContextValuesForActiveMQ>>(json);
                }
                else if (string.Equals(key, "SqlPackageParams"))
                {
                    var temp = Newtonsoft.Json.JsonConvert.DeserializeObject<SqlPackageParamsDTO>(json);
                }
                else
                {
                    // An unrecognized key is not an error: the response carries "not implemented"
                    // as data instead of an Error.
                    result = "not implemented";

                }

                // The result is "Ok" when the chosen check passed, or "not implemented" for an
                // unknown key.
                col.Items = new List<Item> { new Item { Data = result } };
                return col;

            }
            catch (Exception ex)
            {
                // This catches both deserialization failures and the validation exceptions thrown
                // above, so the editor receives their message text.
                col.Error = new Error
                {
                    Title = "Internal Server Error",
                    Code = "500",
                    Message = ex.Message,
                };

                return col;
            }
        }
    }
}
