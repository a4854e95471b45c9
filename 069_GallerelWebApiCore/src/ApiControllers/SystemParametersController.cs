/*
 * Serves system parameters over HTTP. Administrators list, read, check and edit them, and any
 * signed-in user can read a set of feature flags, retention days, the AI flags and the article
 * security policy. Every read goes through ForReader, which works on a Detach copy, blanks the
 * product key and masks secrets in the resend-webhook and AI values. Every write follows the same
 * order: fetch the current parameter, copy it with Detach, set the new value, validate and
 * normalise it (restoring masked secrets from the stored value and encrypting them), then pass it
 * to SystemParameterManager.Save with a new sequential GUID. ValidateJson runs the checks without
 * saving, and the AI and LogEventsPerDayThresholds endpoints create their parameter when none
 * exists yet.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.Artifacts;
using Gallerel.Libraries.SecretManagement;
using Gallerel.WebAPICore.Models.SystemParameters;
using SystemParameters = Gallerel.Libraries.Model.Config.SystemParameters;

namespace Gallerel.WebApiCore.ApiControllers
{
    /// <summary>
    /// Because of ApiController, a complex action parameter such as the SystemParameter in Edit
    /// binds from the request body. An invalid model state is answered with an automatic 400 before
    /// the action runs.
    /// </summary>
    [ApiController]
    [Route("api/SystemParameters")]
    public class SystemParametersController : ControllerBase
    {
        private readonly ILogger<SystemParametersController> _logger;
        private readonly LazyCache.IAppCache _appCache;
        /// <summary>
        /// All reads and saves go through this manager. Detach's summary treats the instances
        /// GetByKey returns as cached, so every write path copies them before it changes anything.
        /// </summary>
        private readonly SystemParameterManager _systemParameterManager;

        /// <summary>
        /// Supplies the EncryptAsync and DecryptAsync delegates used when webhook and AI secrets
        /// are saved, and the decrypt probe in CanDecryptAsync.
        /// </summary>
        private readonly SecretManager _secretManager;

        internal static string RoutePrefix = "SystemParameters";

        public SystemParametersController(ILogger<SystemParametersController> logger, LazyCache.IAppCache appCache, SystemParameterManager systemParameterManager, Gallerel.Libraries.SecretManagement.SecretManager secretManager)
        {
            _logger = logger;
            _appCache = appCache;
            _systemParameterManager = systemParameterManager;
            _secretManager = secretManager;
        }

        /// <summary>
        /// Gets all system parameters.
        /// </summary>
        /// <returns>
        /// A JSON array containing all system parameters.
        /// </returns>
        /// <response code="200">Returns the array of system parameters</response>
        /// <response code="401">If the user is not signed in to the Service Bus</response>
        /// <response code="426">Client upgrade required (invalid API version)</response>
        [Route("")]
        [HttpGet]
        [Authorize(Policy = "Administrator")]
        [ProducesResponseType(typeof(IEnumerable<SystemParameter>), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 426)]
        public ActionResult<ApiCollection> List()
        {
            try
            {
                // ForReader runs on each parameter, so the list never carries the product key's
                // value or unmasked webhook and AI secrets. A parameter whose value cannot be
                // masked comes back with an empty value instead of failing the whole list.
                var parameter = _systemParameterManager.GetAll().Select(ForReader).ToList();

                var collection = ApiCollectionHelper.GetOkApiCollection(HttpContext, parameter, new Pagination(parameter.Count(), -1, -1));

                return Ok(collection);
            }
            catch (Exception error)
            {
                // Any failure, including one thrown by the manager, becomes a 500 with a fixed
                // message. The exception and that message are logged together with the request
                // URI, but the exception is not returned to the caller.
                var returnError = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Failed to list System Parameters");

                _logger.LogError(error, "Uri: '{SystemParametersController_List_RequestUri}', {SystemParametersController_List__ErrorMessage}", HttpContext.GetRequestUriString(), returnError.GetErrorMessageForLog());

                return StatusCode(StatusCodes.Status500InternalServerError, returnError);
            }
        }

        /// <summary>
        /// Gets the System Parameter.
        /// </summary>
        /// <param name="key">The key of the System Parameter.</param>
        /// <returns>
        /// System Parameter.
        /// </returns>
        /// <response code="200">Returns the System Parameter</response>
        /// <response code="401">If the user is not signed in to the Service Bus</response>
        /// <response code="426">Client upgrade required (invalid API version)</response>
        [Route("GetByKey/{key}")]
        [HttpGet]
        [Authorize(Policy = "Administrator")]
        [ProducesResponseType(typeof(SystemParameter), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 426)]
        public ActionResult<ApiCollection> GetSystemParameter(string key)
        {
            try
            {
                // If GetByKey yields null for an unknown key, ForReader passes the null through,
                // and the caller gets a 200 collection built around null rather than a 404.
                var parameter = ForReader(_systemParameterManager.GetByKey(key));

                var collection = ApiCollectionHelper.GetOkApiCollection(HttpContext, parameter, new Pagination(1, -1, -1), null);

                return Ok(collection);
            }
            catch (Exception error)
            {
                // The key from the route is echoed into the error message, which is both logged
                // and returned.
                var returnError = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, $"Failed to get System Parameter by key '{key}'");

                _logger.LogError(error, "Uri: '{SystemParametersController_GetSystemParameter_RequestUri}', {SystemParametersController_GetSystemParameter__ErrorMessage}", HttpContext.GetRequestUriString(), returnError.GetErrorMessageForLog());

                return StatusCode(StatusCodes.Status500InternalServerError, returnError);
            }
        }

        /// <summary>
        /// Test the Json value for a System Parameter
        /// </summary>
        /// <returns>
        ///  ok 
        /// </returns>
        /// <response code="200">Returns the result of the operation</response>
        /// <response code="401">If the user is not signed in to the Service Bus</response>
        /// <response code="426">Client upgrade required (invalid API version)</response>
        [Route("{key}/ValidateJson")]
        [HttpPost]
        [Authorize(Policy = "Administrator")]
        [ProducesResponseType(typeof(string), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 426)]
        public async Task<ActionResult<ApiCollection>> ValidateJson(string key)
        {
            try
            {
                // A missing key is reported in the body with status "error" and HTTP 200, the same
                // way every other failure of this action is reported.
                SystemParameter existingSystemParameter = _systemParameterManager.GetByKey(key);

                if (existingSystemParameter == null)
                {
                    return Ok(ApiCollectionHelper.GetOkApiCollection(HttpContext, new { status = "error", message = $"Failed to get System Parameter by key '{key}'" }, new Pagination(1, -1, -1), null));
                }

                string? newValueJson;

                // The body is read as raw text, not bound to a model. Any content is accepted
                // here, and the branch chosen for the key decides whether the text is valid.
                newValueJson = await new StreamReader(Request.Body).ReadToEndAsync();

                // Stays "Ok" when the branch for the key throws nothing. Keys without a branch
                // change it to "not implemented".
                var result = "Ok";

                if (Gallerel.Libraries.Common.Generic.Strings.Compare(key, SystemParameterKeys.ContextPropertiesFilters, true))
                {
                    // For most keys the only check is that Newtonsoft can deserialise the body
                    // into the matching type. Newtonsoft ignores unknown members by default, so
                    // extra fields pass, while broken JSON or a type mismatch throws and is
                    // reported as an error status.
                    Gallerel.Libraries.Model.Config.SystemParameters.ContextPropertiesFilter verifiedObject = JsonConvert.DeserializeObject<Gallerel.Libraries.Model.Config.SystemParameters.ContextPropertiesFilter>(newValueJson);
                }
                else if (Gallerel.Libraries.Common.Generic.Strings.Compare(key, SystemParameterKeys.DatabaseMaintenance, true))
                {
                    Gallerel.Libraries.Model.Config.SystemParameters.DatabaseMaintenance verifiedObject = JsonConvert.DeserializeObject<Gallerel.Libraries.Model.Config.SystemParameters.DatabaseMaintenance>(newValueJson);
                }
                else if (Gallerel.Libraries.Common.Generic.Strings.Compare(key, SystemParameterKeys.HideAdditionalFieldValuesInLogViews, true))
                {
                    // A JSON null body deserialises to a null dictionary, and the loop below then
                    // throws; that also ends as an error status.
                    Dictionary<string, string> verifiedObject = JsonConvert.DeserializeObject<Dictionary<string, string>>(newValueJson);

                    foreach (var kvp in verifiedObject)
                    {
                        // Each value must equal "show", "hide" or "mask" exactly under ordinal
                        // comparison. For example, {"Name":"mask","Body":"HIDE"} fails on Body,
                        // and " show" with a space fails too.
                        if (!string.Equals(kvp.Value, "show") && !string.Equals(kvp.Value, "hide") && !string.Equals(kvp.Value, "mask"))
                        {
                            throw new Exception($"Value at key '{kvp.Key}' must be either 'show', 'hide', or 'mask'");
                        }
                    }
                }
                else if (Gallerel.Libraries.Common.Generic.Strings.Compare(key, SystemParameterKeys.ResendWebhookSettings, true))
                {
                    Gallerel.Libraries.Model.Config.SystemParameters.ResendWebhookSettings verifiedObject = JsonConvert.DeserializeObject<Gallerel.Libraries.Model.Config.SystemParameters.ResendWebhookSettings>(newValueJson);

                    // Verify that the DisplayName and URI are unique among all configurations
                    var uniqueDisplayNames = new Dictionary<string, bool>();
                    var uniqueURIs = new Dictionary<string, bool>();

                    // Both dictionaries use the default ordinal, case-sensitive comparer, so
                    // "Orders" and "orders" count as different display names. The first repeat
                    // throws and its message is returned as the error. A null DisplayName or URI
                    // makes ContainsKey throw ArgumentNullException, which is likewise reported as
                    // an error status.
                    foreach (var config in verifiedObject.Webhooks)
                    {
                        // Check for duplicate DisplayName
                        if (!uniqueDisplayNames.ContainsKey(config.DisplayName))
                        {
                            uniqueDisplayNames[config.DisplayName] = true;
                        }
                        else
                        {
                            throw new Exception($"Duplicate DisplayName '{config.DisplayName}' found in webhooks");
                        }

                        // Check for duplicate URI
                        if (!uniqueURIs.ContainsKey(config.URI))
                        {
                            uniqueURIs[config.URI] = true;
                        }
                        else
                        {
                            throw new Exception($"Duplicate URI '{config.URI}' found in webhooks");
                        }
                    }
                }
                else if (Gallerel.Libraries.Common.Generic.Strings.Compare(key, SystemParameterKeys.ResubmitContextValuesForActiveMQ, true))
                {
                    List<Gallerel.Libraries.Model.Config.SystemParameters.ResubmitContextValuesForActiveMQ> verifiedObject = JsonConvert.DeserializeObject<List<Gallerel.Libraries.Model.Config.SystemParameters.ResubmitContextValuesForActiveMQ>>(newValueJson);
                }
                else if (Gallerel.Libraries.Common.Generic.Strings.Compare(key, SystemParameterKeys.LogLocations, true))
                {
                    Gallerel.Libraries.Model.Config.SystemParameters.DatabaseLocations verifiedObject = JsonConvert.DeserializeObject<Gallerel.Libraries.Model.Config.SystemParameters.DatabaseLocations>(newValueJson);
                }
                else if (Gallerel.Libraries.Common.Generic.Strings.Compare(key, SystemParameterKeys.ProductArtifactsPath, true))
                {
                    //ProductArtifactsPath
                    List<Artifact> verifiedObject = JsonConvert.DeserializeObject<List<Artifact>>(newValueJson);
                }
                else if (Gallerel.Libraries.Common.Generic.Strings.Compare(key, SystemParameterKeys.LogStatusCodeAutoSyncPolicy, true))
                {
                    // Validate the auto sync policy before save.
                    Gallerel.Libraries.Model.Config.SystemParameters.LogStatusCodeAutoSyncPolicy verifiedObject =
                        JsonConvert.DeserializeObject<Gallerel.Libraries.Model.Config.SystemParameters.LogStatusCodeAutoSyncPolicy>(newValueJson)
                        ?? throw new Exception($"The value for '{SystemParameterKeys.LogStatusCodeAutoSyncPolicy}' must not be null.");
                    // The null guard above runs first, so a literal null body fails with that
                    // message rather than a NullReferenceException. Validate then applies the
                    // policy's own rules, and its exception message reaches the caller.
                    verifiedObject.Validate();
                }
                else if (Gallerel.Libraries.Common.Generic.Strings.Compare(key, SystemParameterKeys.ProtectedContextValues, true))
                {
                    List<SystemParameterProtectedContextValuesObject> verifiedObject = JsonConvert.DeserializeObject<List<SystemParameterProtectedContextValuesObject>>(newValueJson);
                }
                else if (Gallerel.Libraries.Common.Generic.Strings.Compare(key, SystemParameterKeys.SqlServer, true))
                {
                    Gallerel.WebAPICore.Models.Database.SqlServerDetailsDTO verifiedObject = JsonConvert.DeserializeObject<Gallerel.WebAPICore.Models.Database.SqlServerDetailsDTO>(newValueJson);
                }
                else if (Gallerel.Libraries.Common.Generic.Strings.Compare(key, SystemParameterKeys.DashboardPluginSettings, true))
                {
                    Gallerel.Libraries.Model.Config.SystemParameters.DashboardPluginSettings verifiedObject = JsonConvert.DeserializeObject<Gallerel.Libraries.Model.Config.SystemParameters.DashboardPluginSettings>(newValueJson);
                }
                else if (Gallerel.Libraries.Common.Generic.Strings.Compare(key, SystemParameterKeys.SharedFilePolicy, true))
                {
                    // Calls the same resolver that PrepareSystemParameterValueForSaveAsync uses
                    // before serialising. A value that passes here is therefore accepted by Edit
                    // as well.
                    Gallerel.Libraries.Core.SharedFilePolicyResolver.ValidateAndDeserialize(newValueJson);
                }
                else if (Gallerel.Libraries.Common.Generic.Strings.Compare(key, SystemParameterKeys.ArticleSecurityPolicy, true))
                {
                    Gallerel.Libraries.Core.ArticleSecurityPolicyResolver.ValidateAndDeserialize(newValueJson);
                }
                else if (Gallerel.Libraries.Common.Generic.Strings.Compare(key, SystemParameterKeys.AI, true))
                {
                    // Runs the strict parse and the save normalisation as a dry run. The encrypt
                    // delegate returns its input unchanged, the decrypt probe always answers true,
                    // and no stored key is passed, so nothing is encrypted and the secret manager
                    // is never called.
                    await SystemParameters.AiSettings.NormalizeForSaveAsync(SystemParameters.AiSettings.ParseStrict(newValueJson), plain => Task.FromResult(plain), _ => Task.FromResult(true), null);
                }
                else if (Gallerel.Libraries.Common.Generic.Strings.Compare(key, SystemParameterKeys.AlarmQueueSettings, true))
                {
                    Gallerel.Libraries.Model.Config.SystemParameters.AlarmQueueSettings verifiedObject =
                        JsonConvert.DeserializeObject<Gallerel.Libraries.Model.Config.SystemParameters.AlarmQueueSettings>(newValueJson)
                        ?? throw new Exception($"The value for '{SystemParameterKeys.AlarmQueueSettings}' must not be null.");
                    // Same null guard and Validate call as for the auto-sync policy.
                    verifiedObject.Validate();
                }
                else if (Gallerel.Libraries.Common.Generic.Strings.Compare(key, SystemParameterKeys.LogEventsPerDayThresholds, true))
                {
                    // Parse throws on an invalid value. Its result is discarded, because only the
                    // check matters here.
                    _ = Libraries.Model.Config.SystemParameters.LogEventsPerDayThresholds.Parse(newValueJson);
                }
                else if (Gallerel.Libraries.Common.Generic.Strings.Compare(key, SystemParameterKeys.LogSearchSettings, true))
                {
                    _ = Libraries.Model.Config.SystemParameters.LogSearchSettings.Parse(newValueJson);
                }
                else if (Gallerel.Libraries.Common.Generic.Strings.Compare(key, SystemParameterKeys.ServiceBusRelayHostSuffixes, true))
                {
                    _ = Libraries.Model.Config.SystemParameters.ServiceBusRelayHostSuffixes.Parse(newValueJson);
                }
                else
                {
                    // Keys without a branch can still be saved through Edit. There, keys without a
                    // case in the switch are stored unchecked.
                    result = "not implemented";
                }

                return Ok(ApiCollectionHelper.GetOkApiCollection(HttpContext, new { status = result, message = "" }, new Pagination(1, -1, -1), null));
            }
            catch (Exception error)
            {
                // Every exception, validation failures included, returns HTTP 200 with status
                // "error" and the exception's message, and nothing is logged. Callers must read
                // the status field, not the HTTP code.
                return Ok(ApiCollectionHelper.GetOkApiCollection(HttpContext, new { status = "error", message = error.Message }, new Pagination(1, -1, -1), null));
            }
        }

        /// <summary>
        /// Edits the System Parameter.
        /// </summary>
        /// <returns>
        ///  The edited System Parameter.
        /// </returns>
        /// <response code="200">Returns the edited System Parameter</response>
        /// <response code="401">If the user is not signed in to the Service Bus</response>
        /// <response code="404">The system parameter was not found</response>
        /// <response code="426">Client upgrade required (invalid API version)</response>
        [Route("{key}")]
        [HttpPut]
        [Authorize(Policy = "Administrator")]
        [ProducesResponseType(typeof(SystemParameter), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 404)]
        [ProducesResponseType(typeof(Error), 426)]
        public async Task<ActionResult<ApiCollection>> Edit(string key, SystemParameter p)
        {
            try
            {
                var parameter = _systemParameterManager.GetByKey(key);

                if (parameter == null)
                {
                    // An unknown key is answered with 404 before any validation runs.
                    var notFoundResult = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"Not Found. There is no System Parameter with the key '{key}'");

                    return NotFound(notFoundResult);
                }

                // All changes are made on the copy, so a validation failure below leaves the
                // cached parameter as it was.
                SystemParameter updatedParameter = Detach(parameter);

                // Only Value is taken from the request body. The key, data type and description
                // come from the stored parameter.
                updatedParameter.Value = p.Value;
                // The previous stored value is passed in so that masked secrets in the incoming
                // value can be restored from it before encryption.
                var changed = await PrepareSystemParameterValueForSaveAsync(updatedParameter, parameter.Value);

                if (changed)
                {
                    _systemParameterManager.Save(updatedParameter, (Guid)Gallerel.Libraries.Common.Generic.SequentialGuid.NewSequentialGuid());
                }

                // The response goes through ForReader, so it shows the normalised value with its
                // secrets masked again, not the text the caller sent.
                var collection = ApiCollectionHelper.GetOkApiCollection(HttpContext, ForReader(updatedParameter), new Pagination(1, -1, -1), null);

                return Ok(collection);
            }
            catch (ArgumentException argument)
            {
                // Validation errors from the preparation step are ArgumentExceptions and become a
                // 400 carrying their message. ArgumentNullException and
                // ArgumentOutOfRangeException derive from ArgumentException, so they land here
                // too.
                var badRequestError = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, argument.Message);

                return BadRequest(badRequestError);
            }
            catch (Exception error)
            {
                var returnError = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Failed to edit System Parameter");

                _logger.LogError(error, "Uri: '{SystemParametersController_Edit_RequestUri}', {SystemParametersController_Edit__ErrorMessage}", HttpContext.GetRequestUriString(), returnError.GetErrorMessageForLog());

                return StatusCode(StatusCodes.Status500InternalServerError, returnError);
            }
        }

        /// <summary>
        /// Validates and normalises a System Parameter value before it is saved, restoring masked secrets from the
        /// stored value and encrypting them.
        /// </summary>
        /// <returns>
        /// True when the value can be saved.
        /// </returns>
        private async Task<bool> PrepareSystemParameterValueForSaveAsync(SystemParameter systemParameter, string? storedValue)
        {
            // Key matching is exact and case-sensitive. Only a key spelled as in a case label is
            // checked; any other key reaches default and is stored as sent.
            switch (systemParameter.Key)
            {
                case "LogDatabaseRecovery":
                    // Empty or whitespace values are rejected before ToUpper is called, so a null
                    // value never reaches the normalisation below.
                    if (string.IsNullOrWhiteSpace(systemParameter.Value))
                    {
                        throw new ArgumentException($"Empty string is not allowed. Value for system parameter 'LogDatabaseRecovery' must be either 'SIMPLE' or 'FULL'");
                    }

                    // The value is upper-cased, then trimmed. For example, " full " becomes "FULL"
                    // and passes, " bulk " becomes "BULK" and fails, and the stored text is always
                    // "SIMPLE" or "FULL".
                    systemParameter.Value = systemParameter.Value.ToUpper().Trim();

                    // User input trying to set 'LogDatabaseRecovery' to something unspecified
                    if (systemParameter.Value != "SIMPLE" && systemParameter.Value != "FULL")
                    {
                        throw new ArgumentException($"Value for system parameter 'LogDatabaseRecovery' must be either 'SIMPLE' or 'FULL'");
                    }
                    break;
                // CustomerName and ProductKey are always rejected here, so Edit can never change
                // them. ForReader also hides ProductKey's value on every read.
                case "CustomerName":
                case "ProductKey":
                    // Key is not user editable
                    throw new ArgumentException($"This System Parameter can not be modified from here");
                case "AllowExport":
                case "AllowRepair":
                case "AllowRepositoryAutomapping":
                case "AllowResubmit":
                case "StylesheetScriptsEnabled":
                case "UseActiveDirectoryGroups":
                case "UseContracts":
                    if (string.IsNullOrWhiteSpace(systemParameter.Value))
                    {
                        throw new ArgumentException($"Empty string is not allowed. Value for system parameter '{systemParameter.Key}' must be either 'true' or 'false'");
                    }

                    // The value is lower-cased and trimmed before the check. For example, " True "
                    // becomes "true" and passes, while "yes" or "1" fail bool.TryParse, so the
                    // stored text is always "true" or "false".
                    systemParameter.Value = systemParameter.Value.ToLower().Trim();

                    // User input trying to set a boolean value to something unspecified
                    if (!bool.TryParse(systemParameter.Value, out _))
                    {
                        throw new ArgumentException($"String is not allowed. Value for system parameter '{systemParameter.Key}' must be either 'true' or 'false'");
                    }
                    break;
                case "MessageProcessingBatchSize":
                case "CleanUpOverdueInterval":
                case "CleanUpTimerInterval":
                case "DaysToKeepErrorEventsWithoutData":
                case "DaysToKeepMessageContextDefault":
                case "DaysToKeepLogAudits":
                case "DaysToKeepMonitorEvents":
                case "DaysToSplitDatabaseOn":
                case "SizeToSplitDatabaseOn":
                case "MessageProcessingMaxBodySize":
                    if (string.IsNullOrWhiteSpace(systemParameter.Value))
                    {
                        throw new ArgumentException($"Empty string is not allowed. Value for system parameter '{systemParameter.Key}' must be a positive integer");
                    }

                    // ToLower has no effect on digits; only Trim matters here, turning " 30 " into
                    // "30". int.TryParse accepts a leading sign, so "-5" passes this step, while
                    // "3.5" and "2147483648" fail it.
                    systemParameter.Value = systemParameter.Value.ToLower().Trim();

                    // User input trying to set an integer value to a nonsense string value
                    if (!int.TryParse(systemParameter.Value, out int number))
                    {
                        throw new ArgumentException($"String is not allowed. Value for system parameter '{systemParameter.Key}' must be a positive integer");
                    }

                    // The per-key range check lives in SystemParameterIntegerRules. Only the
                    // parsed number is checked; the stored text stays the trimmed input, so "007"
                    // is saved as "007".
                    SystemParameterIntegerRules.EnsureWithinBounds(systemParameter.Key, number);
                    break;
                case "ResendWebhookSettings":
                    if (string.IsNullOrWhiteSpace(systemParameter.Value))
                    {
                        throw new ArgumentException($"Empty string is not allowed. Value for system parameter 'ResendWebhookSettings' must be a valid JSON");
                    }

                    // Restore masked secrets from the stored configuration before the round trip re-encrypts them.
                    var resendWebhookSettings = SystemParameters.ResendWebhookSettings.FromStoredJson(systemParameter.Value);

                    // If FromStoredJson yields null, restoring and rewriting are skipped, and the
                    // submitted text goes straight into the converter round trip below.
                    if (resendWebhookSettings != null)
                    {
                        // StoredWebhooksOrNull turns an unreadable stored value into null, so a
                        // broken old value cannot block saving a new one.
                        SystemParameters.SystemParameterSecrets.RestoreMasked(resendWebhookSettings, StoredWebhooksOrNull(storedValue));

                        systemParameter.Value = resendWebhookSettings.ToStoredJson();
                    }

                    var jsonSerializerSettingsResend = new JsonSerializerSettings()
                    {
                        // Include the converter within the instance of JsonSerializerSettings
                        Converters = new List<JsonConverter>() { new SystemParameters.AuthenticationConverter(_secretManager.EncryptAsync, _secretManager.DecryptAsync) }
                    };

                    var resendSettings = JsonConvert.DeserializeObject<SystemParameters.ResendWebhookSettings>(systemParameter.Value, jsonSerializerSettingsResend);
                    // The serialiser's output replaces the value, so what is saved is never the
                    // submitted text as such.
                    systemParameter.Value = JsonConvert.SerializeObject(resendSettings, jsonSerializerSettingsResend);
                    break;
                case "SharedFilePolicy":
                    if (string.IsNullOrWhiteSpace(systemParameter.Value))
                    {
                        throw new ArgumentException($"Empty string is not allowed. Value for system parameter 'SharedFilePolicy' must be valid JSON");
                    }

                    var parsedSharedFilePolicy = Gallerel.Libraries.Core.SharedFilePolicyResolver.ValidateAndDeserialize(systemParameter.Value);
                    // Validates, then serialises again, so the stored text is what Serialize
                    // writes. The formatting of the request is not kept.
                    systemParameter.Value = Gallerel.Libraries.Core.SharedFilePolicyResolver.Serialize(parsedSharedFilePolicy);
                    break;
                case "ArticleSecurityPolicy":
                    if (string.IsNullOrWhiteSpace(systemParameter.Value))
                    {
                        throw new ArgumentException($"Empty string is not allowed. Value for system parameter 'ArticleSecurityPolicy' must be valid JSON");
                    }

                    // Same validate-then-serialise step as SharedFilePolicy, in one expression.
                    systemParameter.Value = Gallerel.Libraries.Core.ArticleSecurityPolicyResolver.Serialize(Gallerel.Libraries.Core.ArticleSecurityPolicyResolver.ValidateAndDeserialize(systemParameter.Value));
                    break;
                case "LogEventsPerDayThresholds":
                    // Validate, then store the normalised value.
                    systemParameter.Value = Libraries.Model.Config.SystemParameters.LogEventsPerDayThresholds.Parse(systemParameter.Value).ToJson();
                    break;
                case "LogSearchSettings":
                    // Validation only: the submitted text is stored unchanged.
                    _ = Libraries.Model.Config.SystemParameters.LogSearchSettings.Parse(systemParameter.Value);
                    break;
                case "ServiceBusRelayHostSuffixes":
                    // The parsed suffixes are written back through ToJson, so the normalised form
                    // is stored.
                    systemParameter.Value = Libraries.Model.Config.SystemParameters.ServiceBusRelayHostSuffixes.ToJson(Libraries.Model.Config.SystemParameters.ServiceBusRelayHostSuffixes.Parse(systemParameter.Value));
                    break;
                case "AI":
                    // Restore a masked API key from the stored value, then validate and encrypt.
                    var aiSettings = SystemParameters.AiSettings.ParseStrict(systemParameter.Value);
                    string? storedApiKey = SystemParameters.AiSettings.Parse(storedValue).Config.ApiKey;
                    SystemParameters.SystemParameterSecrets.RestoreMasked(aiSettings, storedApiKey);

                    // Unlike ValidateJson's dry run, this call uses the real EncryptAsync and
                    // CanDecryptAsync and receives the stored API key. The text saved afterwards
                    // is aiSettings serialised by ToJson.
                    _ = await SystemParameters.AiSettings.NormalizeForSaveAsync(aiSettings, _secretManager.EncryptAsync, CanDecryptAsync, storedApiKey);

                    systemParameter.Value = aiSettings.ToJson();
                    break;
                // Keys with no case here, including case variants of the keys above, are saved
                // exactly as sent.
                default:
                    break;
            }

            // Every path that does not throw returns true, so Edit saves whenever preparation
            // succeeds.
            return true;
        }

        /// <summary>
        /// The stored webhooks of a resend-webhook value, or null when the stored value cannot be read.
        /// </summary>
        private static SystemParameters.ResendWebhookSettings? StoredWebhooksOrNull(string? storedValue)
        {
            // Any exception, not only a parse failure, becomes null here. The restore step then
            // receives no stored webhooks.
            try
            {
                return SystemParameters.ResendWebhookSettings.FromStoredJson(storedValue);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// A mutable copy of a cached system parameter model, so that the cached instance is left untouched.
        /// </summary>
        private static SystemParameter Detach(SystemParameter cached)
        {
            // A JSON round trip gives a deep copy of whatever Newtonsoft serialises; members it
            // does not serialise are not carried over. A null result throws, so callers always get
            // an instance.
            return JsonConvert.DeserializeObject<SystemParameter>(JsonConvert.SerializeObject(cached)) ??
                throw new InvalidOperationException("The cached system parameter could not be copied.");
        }

        /// <summary>
        /// Returns the Log Events per day (Dashboard chart) thresholds and warning state.
        /// </summary>
        /// <remarks>
        /// When the parameter is absent or its value cannot be read, the thresholds fall back to the code defaults.
        /// </remarks>
        /// <returns>
        /// The thresholds and warning state.
        /// </returns>
        /// <response code="200">Returns the thresholds and warning state</response>
        /// <response code="401">If the user is not signed in to the Service Bus</response>
        /// <response code="403">If the signed-in user is not an administrator</response>
        [Route("LogEventsPerDayThresholds")]
        [HttpGet]
        [Authorize(Policy = "Administrator")]
        [ProducesResponseType(typeof(SystemParameters.LogEventsPerDayThresholds), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 403)]
        public ActionResult<ApiCollection> GetLogEventsPerDayThresholds()
        {
            // There is no try/catch, so an exception from GetByKey propagates to the framework. A
            // missing parameter gives a null Value, and FromJsonOrDefault then supplies the
            // defaults.
            var thresholds = SystemParameters.LogEventsPerDayThresholds.FromJsonOrDefault(_systemParameterManager.GetByKey(SystemParameterKeys.LogEventsPerDayThresholds)?.Value);

            return Ok(ApiCollectionHelper.GetOkApiCollection(HttpContext, thresholds, new Pagination(1, -1, -1), null));
        }

        /// <summary>
        /// Clears the Log Events per day warning (keeps the thresholds).
        /// </summary>
        /// <returns>
        /// The resulting thresholds and warning state.
        /// </returns>
        /// <response code="200">Returns the thresholds and warning state</response>
        /// <response code="400">Bad Request</response>
        /// <response code="401">If the user is not signed in to the Service Bus</response>
        /// <response code="403">If the signed-in user is not an administrator</response>
        [Route("LogEventsPerDayThresholds/Clear")]
        [HttpPut]
        [Authorize(Policy = "Administrator")]
        [ProducesResponseType(typeof(SystemParameters.LogEventsPerDayThresholds), 200)]
        [ProducesResponseType(typeof(Error), 400)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 403)]
        [ProducesResponseType(typeof(Error), 500)]
        public ActionResult<ApiCollection> ClearLogEventsPerDayWarning()
        {
            try
            {
                var current = _systemParameterManager.GetByKey(SystemParameterKeys.LogEventsPerDayThresholds);
                SystemParameters.LogEventsPerDayThresholds thresholds;

                try
                {
                    // A missing or blank stored value starts from default thresholds.
                    thresholds = string.IsNullOrWhiteSpace(current?.Value)
                        ? new SystemParameters.LogEventsPerDayThresholds()
                        : SystemParameters.LogEventsPerDayThresholds.Parse(current.Value);
                }
                catch (ArgumentException caught)
                {
                    // Only an ArgumentException from Parse becomes this 400. Any other exception
                    // reaches the outer catch and becomes a logged 500.
                    return BadRequest(ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, $"The stored LogEventsPerDayThresholds parameter cannot be read ({caught.Message}); repair it on the System Parameters page."));
                }

                // Only the clear time changes, set in UTC. The thresholds themselves are written
                // back as they were read.
                thresholds.ClearDateTime = DateTime.UtcNow;

                // The previous instance (when any) is kept on save.
                var updatedParameter = current is not null ? Detach(current) : new SystemParameter { Key = SystemParameterKeys.LogEventsPerDayThresholds, DataType = "json", Description = "When the Dashboard's Log Events per day chart warns." };
                updatedParameter.Value = thresholds.ToJson();
                _systemParameterManager.Save(updatedParameter, (Guid)Gallerel.Libraries.Common.Generic.SequentialGuid.NewSequentialGuid());

                return Ok(ApiCollectionHelper.GetOkApiCollection(HttpContext, thresholds, new Pagination(1, -1, -1), null));
            }
            catch (Exception error)
            {
                var returnError = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Failed to clear the Log Events per day warning");

                _logger.LogError(error, "Uri: '{SystemParametersController_ClearLogEventsPerDayWarning_RequestUri}', {SystemParametersController_ClearLogEventsPerDayWarning_ErrorMessage}", HttpContext.GetRequestUriString(), returnError.GetErrorMessageForLog());

                return StatusCode(StatusCodes.Status500InternalServerError, returnError);
            }
        }

        /// <summary>
        /// Gets the HideAdditionalFieldValuesInLogViews system parameter.
        /// </summary>
        /// <returns>
        /// HideAdditionalFieldValuesInLogViews system parameter, or null when it cannot be read.
        /// </returns>
        /// <response code="200">Returns the HideAdditionalFieldValuesInLogViews system parameter</response>
        [Route("HideAdditionalFieldValuesInLogViews")]
        [HttpGet]
        [Authorize(Policy = "Authenticated")]
        [ProducesResponseType(typeof(Dictionary<string, string>), 200)]
        [ProducesResponseType(typeof(Error), 500)]
        public ActionResult<ApiCollection> HideAdditionalFieldValuesInLogViews()
        {
            // Stays null unless the stored value deserialises.
            Dictionary<string, string>? settings = null;

            try
            {
                // A missing parameter makes .Value throw, and a broken value makes
                // DeserializeObject throw. Both are swallowed, nothing is logged, and the response
                // carries null.
                settings = JsonConvert.DeserializeObject<Dictionary<string, string>>(_systemParameterManager.GetByKey(SystemParameterKeys.HideAdditionalFieldValuesInLogViews).Value);
            }
            catch
            {
                // A missing or unreadable value is returned as null.
            }

            var collection = ApiCollectionHelper.GetOkApiCollection(HttpContext, settings, null);

            // Answers 201 Created, with the collection's Href as the Location header.
            return Created(collection.Collection.Href, collection);
        }

        /// <summary>
        /// Gets the DashboardPluginSettings system parameter.
        /// </summary>
        /// <returns>
        /// DashboardPluginSettings system parameter.
        /// </returns>
        /// <response code="200">Returns the DashboardPluginSettings system parameter</response>
        /// <response code="401">If the user is not signed in to the Service Bus</response>
        /// <response code="426">Client upgrade required (invalid API version)</response>
        [Route("DashboardPluginSettings")]
        [HttpGet]
        [Authorize(Policy = "Authenticated")]
        [ProducesResponseType(typeof(Dictionary<string, string>), 200)]
        [ProducesResponseType(typeof(Error), 500)]
        public ActionResult<ApiCollection> DashboardPluginSettings()
        {
            try
            {
                var systemParameter = _systemParameterManager.GetByKey(SystemParameterKeys.DashboardPluginSettings);

                // A JSON null value yields a null settings object and a 200. A missing parameter
                // throws here and ends as a logged 500.
                var parameter = JsonConvert.DeserializeObject<SystemParameters.DashboardPluginSettings>(systemParameter.Value);

                var collection = ApiCollectionHelper.GetOkApiCollection(HttpContext, parameter, new Pagination(1, -1, -1), null);

                return Ok(collection);
            }
            catch (Exception error)
            {
                var returnError = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Failed to get System Parameter DashboardPluginSettings");

                _logger.LogError(error, "Uri: '{SystemParametersController_DashboardPluginSettings_RequestUri}', {SystemParametersController_DashboardPluginSettings_ErrorMessage}", HttpContext.GetRequestUriString(), returnError.GetErrorMessageForLog());

                return StatusCode(StatusCodes.Status500InternalServerError, returnError);
            }
        }

        /// <summary>
        ///  Gets the UseActiveDirectoryGroups system parameter.
        /// </summary>
        /// <returns>
        /// UseActiveDirectoryGroup system parameter.
        /// </returns>
        /// <response code="200">Returns the UseActiveDirectoryGroup system parameter</response>
        /// <response code="500">Failed to get the System Parameter</response>
        [Route("UseActiveDirectoryGroups")]
        [HttpGet]
        [Authorize(Policy = "Authenticated")]
        [ProducesResponseType(typeof(bool), 200)]
        [ProducesResponseType(typeof(Error), 500)]
        public ActionResult<ApiCollection> UseActiveDirectoryGroups()
        {
            // Each flag endpoint delegates to GetBooleanSystemParameter. That helper parses the
            // stored text and answers 500 when the parameter is missing or its value is not a
            // boolean.
            return GetBooleanSystemParameter(SystemParameterKeys.UseActiveDirectoryGroups);
        }

        /// <summary>
        ///  Gets the UseContracts system parameter.
        /// </summary>
        /// <returns>
        /// UseContracts system parameter.
        /// </returns>
        /// <response code="200">Returns the UseContracts system parameter</response>
        /// <response code="500">Failed to get the System Parameter</response>
        [Route("UseContracts")]
        [HttpGet]
        [Authorize(Policy = "Authenticated")]
        [ProducesResponseType(typeof(bool), 200)]
        [ProducesResponseType(typeof(Error), 500)]
        public ActionResult<ApiCollection> UseContracts()
        {
            return GetBooleanSystemParameter(SystemParameterKeys.UseContracts);
        }

        /// <summary>
        ///  Gets the DisableCustomFields system parameter.
        /// </summary>
        /// <returns>
        /// DisableCustomFields system parameter.
        /// </returns>
        /// <response code="200">Returns the DisableCustomFields system parameter</response>
        /// <response code="500">Failed to get the System Parameter</response>
        [Route("DisableCustomFields")]
        [HttpGet]
        [Authorize(Policy = "Authenticated")]
        [ProducesResponseType(typeof(bool), 200)]
        [ProducesResponseType(typeof(Error), 500)]
        public ActionResult<ApiCollection> DisableCustomFields()
        {
            // DisableCustomFields has no case in PrepareSystemParameterValueForSaveAsync, so Edit
            // stores its value unchecked. A non-boolean value then surfaces here as a 500.
            return GetBooleanSystemParameter(SystemParameterKeys.DisableCustomFields);
        }

        /// <summary>
        ///  Gets the StylesheetScriptsEnabled system parameter.
        /// </summary>
        /// <returns>
        /// StylesheetScriptsEnabled system parameter.
        /// </returns>
        /// <response code="200">Returns the StylesheetScriptsEnabled system parameter</response>
        /// <response code="500">Failed to get the System Parameter</response>
        [Route("StylesheetScriptsEnabled")]
        [HttpGet]
        [Authorize(Policy = "Authenticated")]
        [ProducesResponseType(typeof(bool), 200)]
        [ProducesResponseType(typeof(Error), 500)]
        public ActionResult<ApiCollection> StylesheetScriptsEnabled()
        {
            return GetBooleanSystemParameter(SystemParameterKeys.StylesheetScriptsEnabled);
        }

        /// <summary>
        ///  Gets the AllowResubmit system parameter.
        /// </summary>
        /// <returns>
        /// AllowResubmit system parameter.
        /// </returns>
        /// <response code="200">Returns the AllowResubmit system parameter</response>
        /// <response code="500">Failed to get the System Parameter</response>
        [Route("AllowResubmit")]
        [HttpGet]
        [Authorize(Policy = "Authenticated")]
        [ProducesResponseType(typeof(bool), 200)]
        [ProducesResponseType(typeof(Error), 500)]
        public ActionResult<ApiCollection> AllowResubmit()
        {
            return GetBooleanSystemParameter(SystemParameterKeys.AllowResubmit);
        }

        /// <summary>
        ///  Gets the DaysToKeepMessageDataDefault system parameter.
        /// </summary>
        /// <returns>
        /// DaysToKeepMessageDataDefault system parameter.
        /// </returns>
        /// <response code="200">Returns the DaysToKeepMessageDataDefault system parameter</response>
        /// <response code="500">Failed to get the System Parameter</response>
        [Route("DaysToKeepMessageDataDefault")]
        [HttpGet]
        [Authorize(Policy = "Authenticated")]
        [ProducesResponseType(typeof(int), 200)]
        [ProducesResponseType(typeof(Error), 500)]
        public ActionResult<ApiCollection> DaysToKeepMessageDataDefault()
        {
            // This key has no case in PrepareSystemParameterValueForSaveAsync, so Edit stores it
            // without a range or number check. A non-numeric value surfaces here as a 500 from
            // int.Parse.
            return GetIntSystemParameter(SystemParameterKeys.DaysToKeepMessageDataDefault);
        }

        /// <summary>
        ///  Gets the DaysToKeepMessageEventsDefault system parameter.
        /// </summary>
        /// <returns>
        /// DaysToKeepMessageEventsDefault system parameter.
        /// </returns>
        /// <response code="200">Returns the DaysToKeepMessageEventsDefault system parameter</response>
        /// <response code="500">Failed to get the System Parameter</response>
        [Route("DaysToKeepMessageEventsDefault")]
        [HttpGet]
        [Authorize(Policy = "Authenticated")]
        [ProducesResponseType(typeof(int), 200)]
        [ProducesResponseType(typeof(Error), 500)]
        public ActionResult<ApiCollection> DaysToKeepMessageEventsDefault()
        {
            return GetIntSystemParameter(SystemParameterKeys.DaysToKeepMessageEventsDefault);
        }

        /// <summary>
        ///  Gets the DaysToKeepMessageContextDefault system parameter.
        /// </summary>
        /// <returns>
        /// DaysToKeepMessageContextDefault system parameter.
        /// </returns>
        /// <response code="200">Returns the DaysToKeepMessageContextDefault system parameter</response>
        /// <response code="500">Failed to get the System Parameter</response>
        [Route("DaysToKeepMessageContextDefault")]
        [HttpGet]
        [Authorize(Policy = "Authenticated")]
        [ProducesResponseType(typeof(int), 200)]
        [ProducesResponseType(typeof(Error), 500)]
        public ActionResult<ApiCollection> DaysToKeepMessageContextDefault()
        {
            return GetIntSystemParameter(SystemParameterKeys.DaysToKeepMessageContextDefault);
        }

        /// <summary>
        ///  Gets the AllowRepair system parameter.
        /// </summary>
        /// <returns>
        /// AllowRepair system parameter.
        /// </returns>
        /// <response code="200">Returns the AllowRepair system parameter</response>
        /// <response code="500">Failed to get the System Parameter</response>
        [Route("AllowRepair")]
        [HttpGet]
        [Authorize(Policy = "Authenticated")]
        [ProducesResponseType(typeof(bool), 200)]
        [ProducesResponseType(typeof(Error), 500)]
        public ActionResult<ApiCollection> AllowRepair()
        {
            return GetBooleanSystemParameter(SystemParameterKeys.AllowRepair);
        }

        private ActionResult<ApiCollection> GetIntSystemParameter(string name)
        {
            try
            {
                // int.Parse accepts surrounding whitespace and a sign. A missing parameter throws
                // NullReferenceException and non-numeric text throws FormatException; both become
                // a logged 500, while success answers 201 Created.
                var value = int.Parse(_systemParameterManager.GetByKey(name).Value);

                var collection = ApiCollectionHelper.GetOkApiCollection(HttpContext, value, null);

                return Created(collection.Collection.Href, collection);
            }
            catch (Exception error)
            {
                var returnError = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, $"Failed to get System Parameter with specified name: '{name}'");

                _logger.LogError(error, "Uri: '{SystemParametersController_GetIntSystemParameter_RequestUri}', {SystemParametersController_GetIntSystemParameter__ErrorMessage}", HttpContext.GetRequestUriString(), returnError.GetErrorMessageForLog());

                return StatusCode(StatusCodes.Status500InternalServerError, returnError);
            }
        }

        private ActionResult<ApiCollection> GetBooleanSystemParameter(string name)
        {
            try
            {
                // bool.Parse ignores case and surrounding whitespace, so "True" and " true " both
                // read as true. Any other text throws FormatException, and a missing parameter
                // throws NullReferenceException; both end as a logged 500.
                var value = bool.Parse(_systemParameterManager.GetByKey(name).Value);

                var collection = ApiCollectionHelper.GetOkApiCollection(HttpContext, value, null);

                return Created(collection.Collection.Href, collection);
            }
            catch (Exception error)
            {
                var returnError = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, $"Failed to get System Parameter with specified name: '{name}'");

                _logger.LogError(error, "Uri: '{SystemParametersController_GetBooleanSystemParameter_RequestUri}', {SystemParametersController_GetBooleanSystemParameter__ErrorMessage}", HttpContext.GetRequestUriString(), returnError.GetErrorMessageForLog());

                return StatusCode(StatusCodes.Status500InternalServerError, returnError);
            }
        }

        /// <summary>
        /// Gets the AI feature flags.
        /// </summary>
        /// <returns>
        /// Whether MCP chat, diagram AI assistance and AI for BizTalk are enabled.
        /// </returns>
        /// <response code="200">Returns the AI feature flags</response>
        /// <response code="401">If the user is not signed in to the Service Bus</response>
        [Route("AI")]
        [HttpGet]
        [Authorize(Policy = "Authenticated")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(Error), 401)]
        public ActionResult<ApiCollection> AI()
        {
            // Only the three flags are projected into the response, so users who are signed in but
            // not administrators never receive the AI configuration or its key. There is no
            // try/catch here.
            var flags = SystemParameters.AiSettings.Parse(_systemParameterManager.GetByKey(SystemParameterKeys.AI)?.Value).Flags;

            return Ok(ApiCollectionHelper.GetOkApiCollection(HttpContext, new { flags.EnableMcpChat, flags.EnableDiagramAiAssistance, flags.EnableAiForBizTalk }, null));
        }

        /// <summary>
        /// Gets the resolved Article Security Policy.
        /// </summary>
        /// <returns>
        /// The Article Security Policy.
        /// </returns>
        /// <response code="200">Returns the Article Security Policy</response>
        /// <response code="401">If the user is not signed in to the Service Bus</response>
        [Route("ArticleSecurityPolicy")]
        [HttpGet]
        [Authorize(Policy = "Authenticated")]
        [ProducesResponseType(typeof(SystemParameters.ArticleSecurityPolicy), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        public ActionResult<ApiCollection> GetArticleSecurityPolicy()
        {
            // The resolver receives the stored text, or null when the parameter is missing. No
            // exception handling is added around it.
            var policy = Gallerel.Libraries.Core.ArticleSecurityPolicyResolver.Resolve(_systemParameterManager.GetByKey(SystemParameterKeys.ArticleSecurityPolicy)?.Value);

            return Ok(ApiCollectionHelper.GetOkApiCollection(HttpContext, policy, null));
        }

        /// <summary>
        /// Gets the AI configuration, with its secrets masked.
        /// </summary>
        /// <returns>
        /// The AI configuration.
        /// </returns>
        /// <response code="200">Returns the AI configuration</response>
        /// <response code="401">If the user is not signed in to the Service Bus</response>
        /// <response code="403">If the signed-in user is not an administrator</response>
        [Route("AI/config")]
        [HttpGet]
        [Authorize(Policy = "Administrator")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 403)]
        public ActionResult<ApiCollection> AiConfig()
        {
            // Uses Parse, not ParseStrict, which is the same reader AI() uses for the flags. The
            // returned object is built only from ai.Config.
            var ai = SystemParameters.AiSettings.Parse(_systemParameterManager.GetByKey(SystemParameterKeys.AI)?.Value);

            return Ok(ApiCollectionHelper.GetOkApiCollection(HttpContext, AiConfigResponse.From(ai.Config), null));
        }

        /// <summary>
        /// Saves the AI configuration (System Parameter AI).
        /// </summary>
        /// <remarks>
        /// An omitted or empty API Key keeps the stored key, so a settings save does not have to re-send it.
        /// </remarks>
        /// <returns>
        /// The saved AI configuration.
        /// </returns>
        /// <response code="200">Returns the saved AI configuration</response>
        /// <response code="400">The configuration is missing or not valid, or the stored value cannot be read</response>
        /// <response code="401">If the user is not signed in to the Service Bus</response>
        /// <response code="403">If the signed-in user is not an administrator</response>
        /// <response code="500">Failed to save the AI configuration</response>
        [Route("AI/config")]
        [HttpPut]
        [Authorize(Policy = "Administrator")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(Error), 400)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 403)]
        [ProducesResponseType(typeof(Error), 500)]
        public async Task<ActionResult<ApiCollection>> AiConfig([FromBody] SystemParameters.AiConfig config)
        {
            if (config is null)
            {
                // A missing or null body is answered with 400 before anything is read from the
                // store.
                return BadRequest(ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "A configuration body is required."));
            }

            try
            {
                var current = _systemParameterManager.GetByKey(SystemParameterKeys.AI);
                SystemParameters.AiSettings stored;
                // Unlike Edit's AI case, the stored value is read with ParseStrict here. An
                // unreadable saved value therefore stops this save with a 400 instead of being
                // replaced.
                try
                {
                    // Read the saved settings.
                    stored = string.IsNullOrWhiteSpace(current?.Value)
                        ? new SystemParameters.AiSettings()
                        : SystemParameters.AiSettings.ParseStrict(current.Value);
                }
                catch (ArgumentException caught)
                {
                    return BadRequest(ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, $"The stored AI parameter cannot be read ({caught.Message}); repair it on the System Parameters page before saving here."));
                }

                if (string.IsNullOrWhiteSpace(config.ApiKey))
                {
                    // If apikey is empty or null, reuse the existing apikey
                    config.ApiKey = stored.Config.ApiKey;
                }

                // The request carries only an AiConfig, so the rest of the saved AI value reaches
                // the result only through Merge's use of stored.
                var merged = SystemParameters.AiSettings.Merge(stored, config);

                // Encryption uses the real secret manager, and the stored key is passed as the
                // previous key. An ArgumentException from this call becomes a 400 below.
                merged = await SystemParameters.AiSettings.NormalizeForSaveAsync(merged, _secretManager.EncryptAsync, CanDecryptAsync, stored.Config.ApiKey);

                // When the AI parameter does not exist yet, a new json parameter is created, so
                // the first save also seeds it.
                var parameter = current is not null ? Detach(current) : new SystemParameter { Key = SystemParameterKeys.AI, DataType = "json", Description = "JSON configuration for AI features." };
                parameter.Value = merged.ToJson();
                _systemParameterManager.Save(parameter, (Guid)Gallerel.Libraries.Common.Generic.SequentialGuid.NewSequentialGuid());

                // The response is built from the merged and normalised config, not from the
                // request body.
                return Ok(ApiCollectionHelper.GetOkApiCollection(HttpContext, AiConfigResponse.From(merged.Config), null));
            }
            catch (ArgumentException argument)
            {
                // Invalid configurations raised by Merge or normalisation are answered with 400
                // and their message. Anything else is logged and answered with 500.
                return BadRequest(ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, argument.Message));
            }
            catch (Exception error)
            {
                var returnError = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Failed to save the AI configuration");

                _logger.LogError(error, "Uri: '{SystemParametersController_AiConfig_RequestUri}', {SystemParametersController_AiConfig_ErrorMessage}", HttpContext.GetRequestUriString(), returnError.GetErrorMessageForLog());

                return StatusCode(StatusCodes.Status500InternalServerError, returnError);
            }
        }

        /// <summary>
        /// Whether the value decrypts with this server's secret manager to something other than itself.
        /// </summary>
        private async Task<bool> CanDecryptAsync(string value)
        {
            try
            {
                // The probe is used by NormalizeForSaveAsync.
                var plain = await _secretManager.DecryptAsync(value);

                // Returns true only when decryption changes the text. For example, if DecryptAsync
                // returns "abc" unchanged for the input "abc", the answer is false; any exception
                // also yields false.
                return !string.Equals(plain, value, StringComparison.Ordinal);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Copy of the parameter safe to return to callers: the Product key is never returned and secrets are masked.
        /// </summary>
        private SystemParameter ForReader(SystemParameter systemParameter)
        {
            if (systemParameter == null)
            {
                // A null input gives a null output. A read of an unknown key therefore returns
                // null rather than throwing.
                return null;
            }

            var parameter = Detach(systemParameter);

            if (parameter.Key == SystemParameterKeys.ProductKey)
            {
                // Matched with ordinal ==, and the value is always cleared, whatever it holds.
                parameter.Value = null;
            }
            else if (!string.IsNullOrWhiteSpace(parameter.Value))
            {
                try
                {
                    // Blank values skip masking. MaskSecrets throws when an AI value fails
                    // ParseStrict; the catch then logs only the exception's type name, so neither
                    // the value nor the exception message reaches the log.
                    parameter.Value = MaskSecrets(parameter.Key, parameter.Value);
                }
                catch (Exception caught)
                {
                    // The value cannot be read to mask it, so it is returned empty rather than unmasked.
                    _logger.LogWarning("System Parameter '{SystemParametersController_ForReader_Key}' is returned empty: its value could not be read to mask its secrets ({SystemParametersController_ForReader_Reason}).", parameter.Key, caught.GetType().Name);
                    parameter.Value = string.Empty;
                }
            }

            return parameter;
        }

        /// <summary>
        /// Masks the secrets of a System Parameter value before it is returned from the API.
        /// </summary>
        private static string MaskSecrets(string key, string value)
        {
            if (Gallerel.Libraries.Common.Generic.Strings.Compare(key, SystemParameterKeys.ResendWebhookSettings, true))
            {
                var webhooks = SystemParameters.ResendWebhookSettings.FromStoredJson(value);

                // MaskForRead is called even when FromStoredJson yields null. In that case the
                // original text is returned on the next line.
                SystemParameters.SystemParameterSecrets.MaskForRead(webhooks);

                return webhooks is null ? value : webhooks.ToStoredJson();
            }

            if (Gallerel.Libraries.Common.Generic.Strings.Compare(key, SystemParameterKeys.AI, true))
            {
                // ParseStrict throws on an unreadable AI value, which makes ForReader return the
                // parameter with an empty value. ToJsonOfStoredFields receives both the masked
                // settings and the original text.
                var ai = SystemParameters.AiSettings.ParseStrict(value);
                SystemParameters.SystemParameterSecrets.MaskForRead(ai);

                return ai.ToJsonOfStoredFields(value);
            }

            // Values of all other keys are returned exactly as stored.
            return value;
        }
    }
}
