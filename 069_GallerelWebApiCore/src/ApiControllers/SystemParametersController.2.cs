/*
 * Exposes HTTP endpoints for reading, validating and editing stored system parameters, all backed
 * by one SystemParameterManager, with secrets handled through SecretManager. Administrator
 * endpoints list parameters, dry-run a JSON value against the schema for its key, and save edits.
 * Authenticated endpoints read single boolean, integer, JSON and AI-flag values. An edit follows a
 * fixed path: look up the stored entity, copy it, apply the client value, normalise it per key,
 * then save the copy. Maintenance mode saves its flag and then empties a shared object cache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System.Threading.Tasks;
using LazyCache;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.AspNetCore.SettingModels;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.SystemParameters;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Common;
using Gallerel.Libraries.Common.Cache;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Models.Generic.Artifacts;
using Gallerel.Libraries.SecretManagement;
using Gallerel.WebAPICore.Models.Database;
using Gallerel.WebAPICore.Models.SystemParameters;

namespace Gallerel.WebApiCore.ApiControllers
{
    /// <summary>
    /// Every route sits under api/SystemParameters; each action declares its own policy, either
    /// Administrator or Authenticated.
    /// </summary>
    [ApiController]
    [Route("api/SystemParameters")]
    public class SystemParametersController : ControllerBase
    {
        internal static string RoutePrefix = "SystemParameters";

        private readonly ILogger<SystemParametersController> _logger;
        private readonly IAppCache _appCache;

        /// <summary>
        /// Every read and write goes through this manager. GetByKey can return null for an unknown
        /// key, and the actions that check for that answer with an error payload instead.
        /// </summary>
        readonly SystemParameterManager _systemParameterManager;
        /// <summary>
        /// Supplies EncryptAsync and DecryptAsync, used for webhook authentication entries and the
        /// AI API key, and by CanDecryptAsync to test whether a value is already encrypted.
        /// </summary>
        private readonly SecretManager _secretManager;

        public SystemParametersController(ILogger<SystemParametersController> logger, IAppCache appCache,
            SystemParameterManager systemParameterManager, SecretManager secretManager)
        {
            _logger = logger;
            _appCache = appCache;

            _systemParameterManager = systemParameterManager;
            _secretManager = secretManager;
        }

        /// <summary>
        /// Returns every parameter in one collection, with the ProductKey value blanked. Any
        /// failure is logged with the request URI and answered with a 500 collection carrying a
        /// generic message.
        /// </summary>
        [ProducesResponseType(statusCode: 200, Type = typeof(IEnumerable<SystemParameter>))]
        [ProducesResponseType(statusCode: 401, Type = typeof(Error))]
        [ProducesResponseType(statusCode: 426, Type = typeof(Error))] // License expired.
        [Route("")]
        [HttpGet]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> List()
        {
            try
            {
                // Materialising the sequence once means the blanking loop and the pagination count
                // work on the same list.
                var systemParameters = _systemParameterManager.GetAll().ToList();

                foreach (var systemParameter in systemParameters)
                {
                    // The key is compared with ==, which is an exact, case-sensitive match against
                    // the constant.
                    if (systemParameter.Key == SystemParameterKeys.ProductKey)
                    {
                        systemParameter.Value = null; // Avoid exposing the product key in the response, it is sensitive information.
                    }
                }

                // A single page covers the whole list, so the pagination total equals the number
                // of parameters returned.
                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, systemParameters,
                    new Pagination(systemParameters.Count()));

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                // The exception detail goes only to the log, and the client sees the fixed
                // message.
                var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError,
                    "Failed to list System Parameters");

                _logger.LogError(ex, "Uri: '{SystemParametersController_List_RequestUri}', {SystemParametersController_List__ErrorMessage}",
                    HttpContext.GetRequestUriString(),
                    apiCollection.GetErrorMessageForLog());

                return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
            }
        }

        /// <summary>
        /// Fetches one parameter by its route key, blanking ProductKey the same way List does.
        /// </summary>
        [ProducesResponseType(statusCode: 200, Type = typeof(SystemParameter))]
        [ProducesResponseType(statusCode: 401, Type = typeof(Error))]
        [ProducesResponseType(statusCode: 426, Type = typeof(Error))] // License expired.
        [Route("GetByKey/{key}")]
        [HttpGet]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> GetSystemParameter(string key)
        {
            try
            {
                var systemParameter = _systemParameterManager.GetByKey(key);

                // The null check lets an unknown key fall through to the OK response instead of
                // throwing.
                if (systemParameter is not null && systemParameter.Key == SystemParameterKeys.ProductKey)
                {
                    systemParameter.Value = null; // Avoid exposing the product key in the response, it is sensitive information.
                }

                // An unknown key still returns 200, with a null item and a pagination count of 1.
                var apiCollection =
                    ApiCollectionHelper.GetOkApiCollection(HttpContext, systemParameter, new Pagination(1));

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollection =
                    ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError,
                        $"Failed to get System Parameter by key '{key}'");

                _logger.LogError(ex, "Uri: '{SystemParametersController_GetSystemParameter_RequestUri}', {SystemParametersController_GetSystemParameter__ErrorMessage}",
                    HttpContext.GetRequestUriString(),
                    apiCollection.GetErrorMessageForLog());

                return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
            }
        }
        
 /// <summary>
 /// Dry-runs a JSON body against the schema tied to a parameter key, without saving anything. It
 /// always answers 200; the payload's result field is "Ok", "not implemented" or "error", and body
 /// carries the error message when there is one.
 /// </summary>
 [ProducesResponseType(statusCode: 200, Type = typeof(string))]
        [ProducesResponseType(statusCode: 401, Type = typeof(Error))]
        [ProducesResponseType(statusCode: 426, Type = typeof(Error))] // License expired.
        [Route("{key}/ValidateJson")]
        [HttpPost]
        [Authorize(Policy = "Administrator")]
        public async Task<ActionResult<ApiCollection>> ValidateJson(string key)
        {
            try
            {
                // The key must exist as a stored parameter before any schema check is attempted.
                var systemParameter = _systemParameterManager.GetByKey(key);
                if (systemParameter is null)
                {
                    return Ok(ApiCollectionHelper.GetOkApiCollection(HttpContext,
                        new { result = "error", body = $"Failed to get System Parameter by key '{key}'" },
                        new Pagination(1)));
                }

                // The raw request body is read as text, because its expected shape depends on the
                // route key and not on a bound model type.
                string body = await new StreamReader(Request.Body).ReadToEndAsync();

                // Stays "Ok" unless the key matches no branch. Validation failures never reach the
                // final return, because they throw into the catch.
                var result = "Ok";
                // Each branch deserializes the body into the type registered for that key and
                // discards the result. For most keys, a body that parses is enough to pass.
                if (key.Compare(SystemParameterKeys.ContextPropertiesFilters, ignoreCase: true))
                {
                    // A body of literal null deserializes to null without throwing, so it passes
                    // here.
                    ContextPropertiesFilter contextPropertiesFilter = JsonConvert.DeserializeObject<ContextPropertiesFilter>(body);
                }
                else if (key.Compare(SystemParameterKeys.DatabaseMaintenance, ignoreCase: true))
                {
                    DatabaseMaintenance databaseMaintenance = JsonConvert.DeserializeObject<DatabaseMaintenance>(body);
                }
                else if (key.Compare(SystemParameterKeys.HideAdditionalFieldValuesInLogViews))
                {
                    // A null dictionary, from a body of null, makes the foreach throw, and the
                    // catch reports that as an error.
                    var dictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(body);
                    foreach (var kv in dictionary)
                    {
                        // The check is an exact, case-sensitive match. {"A":"hide"} passes, while
                        // {"A":"Hide"} or {"A":""} throws with the offending key in the message.
                        if (!string.Equals(kv.Value, "show") && !string.Equals(kv.Value, "hide") && !string.Equals(kv.Value, "mask"))
                        {
                            throw new Exception($"Value at key '{kv.Key}' must be either 'show', 'hide', or 'mask'");
                        }
                    }
                }
                else if (key.Compare(SystemParameterKeys.ResendWebhookSettings, ignoreCase: true))
                {
                    // Rejects webhook lists in which two entries share a DisplayName or a URI.
                    ResendWebhookSettings resendWebhookSettings = JsonConvert.DeserializeObject<ResendWebhookSettings>(body);

                    // Kolla att det är samma värden:
                    Dictionary<string, bool> displayNames = [];
                    // Both dictionaries serve only as seen-sets. The first repeat of either field
                    // throws, so with entries [x,u1], [y,u1] the second entry fails on URI.
                    Dictionary<string, bool> URIs = [];
                    foreach (var webhook in resendWebhookSettings.Webhooks)
                    {
                        if (!displayNames.ContainsKey(webhook.DisplayName))
                        {
                            displayNames[webhook.DisplayName] = true;
                        }
                        else
                        {
                            throw new Exception($"Duplicate DisplayName '{webhook.DisplayName}' found in webhooks");
                        }

                        if (!URIs.ContainsKey(webhook.URI))
                        {
                            URIs[webhook.URI] = true;
                        }
                        else
                        {
                            throw new Exception($"Duplicate URI '{webhook.URI}' found in webhooks");
                        }
                    }
                }
                else if (key.Compare(SystemParameterKeys.ResubmitContextValuesForActiveMQ, ignoreCase: true))
                {
                    // These branches, down to DashboardPluginSettings, check only that the body
                    // deserializes into the key's type; they apply no further rules.
                    List<ResubmitContextValuesForActiveMQ> resubmitContextValues = JsonConvert.DeserializeObject<List<ResubmitContextValuesForActiveMQ>>(body);
                }
                else if (key.Compare(SystemParameterKeys.LogLocations, ignoreCase: true))
                {
                    DatabaseLocations logLocations = JsonConvert.DeserializeObject<DatabaseLocations>(body);
                }
                else if (key.Compare(SystemParameterKeys.ProductArtifactsPath, ignoreCase: true))
                {
                    List<Artifact> artifacts = JsonConvert.DeserializeObject<List<Artifact>>(body);
                }
                else if (key.Compare(SystemParameterKeys.LogStatusCodeAutoSyncPolicy, ignoreCase: true))
                {
                    // A body of null is turned into an explicit error before Validate is called on
                    // the result.
                    LogStatusCodeAutoSyncPolicy policy = JsonConvert.DeserializeObject<LogStatusCodeAutoSyncPolicy>(body)
                        ?? throw new Exception($"The value for '{SystemParameterKeys.LogStatusCodeAutoSyncPolicy}' must not be null.");

                    // Beyond parsing, the policy object applies its own rules, and any exception
                    // it throws becomes the error result.
                    policy.Validate();
                }
                else if (key.Compare(SystemParameterKeys.ProtectedContextValues, ignoreCase: true))
                {
                    var protectedContextValues = JsonConvert.DeserializeObject<List<SystemParameterProtectedContextValuesObject>>(body);
                }
                else if (key.Compare(SystemParameterKeys.SqlServer, ignoreCase: true))
                {
                    SqlServerDetailsDTO _ = JsonConvert.DeserializeObject<SqlServerDetailsDTO>(body);
                }
                else if (key.Compare(SystemParameterKeys.DashboardPluginSettings, ignoreCase: true))
                {
                    DashboardPluginSettings _ = JsonConvert.DeserializeObject<DashboardPluginSettings>(body);
                }
                else if (key.Compare(SystemParameterKeys.SharedFilePolicy, ignoreCase: true))
                {
                    // Uses the same resolver as the save path in
                    // PrepareSystemParameterValueForSaveAsync, so the dry run and the save judge a
                    // body the same way.
                    _ = SharedFilePolicyResolver.ValidateAndDeserialize(body);
                }
                else if (key.Compare(SystemParameterKeys.AI, ignoreCase: true))
                {
                    // Runs the save-time normalisation with inert delegates. Encryption returns
                    // the text unchanged, the decrypt test always answers true, and no current key
                    // is supplied, so the structure is checked without touching the secret
                    // manager.
                    _ = await AiSettings.NormalizeForSaveAsync(
                            AiSettings.ParseStrict(body),
                            plain => Task.FromResult(plain),
                            _ => Task.FromResult(true),
                            decryptedCurrentApiKey: null);
                }
                else if (key.Compare(SystemParameterKeys.AlarmQueueSettings, ignoreCase: true))
                {
                    // Like the auto-sync policy, a null body is rejected before the settings
                    // validate themselves.
                    AlarmQueueSettings settings = JsonConvert.DeserializeObject<AlarmQueueSettings>(body)
                        ?? throw new Exception(
                            $"The value for '{SystemParameterKeys.AlarmQueueSettings}' must not be null.");
                    settings.Validate();
                }
                else
                {
                    // A known parameter whose key has no schema branch is reported as not
                    // implemented instead of Ok.
                    result = "not implemented";
                }

                // The body field is empty on success; only the catch fills it with a message.
                return Ok(ApiCollectionHelper.GetOkApiCollection(HttpContext,
                    new { result = result, body = "" },
                    new Pagination(1)));
            }
            catch (Exception ex)
            {
                // Every failure, including JSON syntax errors, duplicate checks and Validate
                // failures, is returned as a 200 with result "error", so callers must inspect the
                // payload rather than the status code.
                return Ok(ApiCollectionHelper.GetOkApiCollection(HttpContext,
                    new { result = "error", body = ex.Message },
                    new Pagination(1)));
            }
        }

        /// <summary>
        /// Saves a new value for an existing parameter. Only p.Value is taken from the request; the
        /// key, type and other fields come from the stored entity.
        /// </summary>
        [ProducesResponseType(statusCode: 200, Type = typeof(SystemParameter))]
        [ProducesResponseType(statusCode: 401, Type = typeof(Error))]
        [ProducesResponseType(statusCode: 426, Type = typeof(Error))] // License expired.
        [Route("{key}")]
        [HttpPut]
        [Authorize(Policy = "Administrator")]
        public async Task<ActionResult<ApiCollection>> Edit(string key, SystemParameter p)
        {
            try
            {
                // An unknown key is answered with a 200 error payload, in the same shape
                // ValidateJson uses, instead of a 404.
                var cached = _systemParameterManager.GetByKey(key);
                if (cached is null)
                {
                    return Ok(ApiCollectionHelper.GetOkApiCollection(HttpContext,
                        new { result = "error", body = $"Failed to get System Parameter by key '{key}'" },
                        new Pagination(1)));
                }

                // The value is assigned to a detached copy, so a failed preparation or save leaves
                // the entity held by the manager as it was.
                var systemParameter = Detach(cached);
                systemParameter.Value = p.Value;

                // AI secrets are protected before the write, so the stored value is already encrypted when it is saved.
                var valueIsValid = await PrepareSystemParameterValueForSaveAsync(systemParameter);

                // PrepareSystemParameterValueForSaveAsync only returns true; an invalid value
                // throws and never reaches this check.
                if (valueIsValid)
                {
                    // A new sequential GUID is passed as the second Save argument on each edit.
                    _systemParameterManager.Save(systemParameter, SequentialGuid.NewSequentialGuid());
                }

                // The response echoes the prepared copy, so the client sees the normalised value,
                // such as trimmed and lower-cased booleans or the re-serialized JSON.
                return Ok(ApiCollectionHelper.GetOkApiCollection(HttpContext, systemParameter, new Pagination(1)));
            }
            catch (ArgumentException arEx)
            {
                // Any ArgumentException raised while preparing or saving becomes a 400 that
                // carries its own message.
                return BadRequest(ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, arEx.Message));
            }
            catch (Exception ex)
            {
                // The plain Exceptions thrown by the per-key checks land here, so they reach the
                // client as a 500 with the generic edit message, and their specific text appears
                // only in the log.
                var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError,
                    "Failed to edit System Parameter");

                _logger.LogError(ex, "Uri: '{SystemParametersController_Edit_RequestUri}', {SystemParametersController_Edit__ErrorMessage}",
                    HttpContext.GetRequestUriString(),
                    apiCollection.GetErrorMessageForLog());

                return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
            }
        }

        /// <summary>
        /// Validates the system parameter to be saved and converts its <see cref="SystemParameter.Value"/> so the
        /// system parameter editor and the AI configuration endpoint never diverge on how AI settings are written.
        /// </summary>
        /// <param name="systemParameter">
        /// The edited copy, carrying the value submitted with the request. It is rewritten in place so the caller saves a
        /// prepared value rather than the raw JSON the client sent.
        /// </param>
        /// <returns><see langword="true"/> when the parameter must be saved.</returns>
        async Task<bool> PrepareSystemParameterValueForSaveAsync(SystemParameter systemParameter)
        {
            // The recovery model is normalised and checked before the per-key switch. It has no
            // case of its own below, so it passes through the switch untouched.
            if (systemParameter.Key == "LogDatabaseRecovery")
            {
                if (string.IsNullOrWhiteSpace(systemParameter.Value))
                {
                    throw new Exception("Empty string is not allowed. Value for system parameter 'LogDatabaseRecovery' must be either 'SIMPLE' or 'FULL'");
                }

                // Upper-casing happens before trimming, so " full " becomes "FULL" and is
                // accepted, while "bulk" is rejected.
                systemParameter.Value = systemParameter.Value.ToUpper().Trim();
                if (!(systemParameter.Value == "SIMPLE" || systemParameter.Value == "FULL"))
                {
                    throw new Exception("Value for system parameter 'LogDatabaseRecovery' must be either 'SIMPLE' or 'FULL'");
                }
            }

            // Keys with no case, and keys that match none of the listed cases, are saved with the
            // submitted value as it is.
            switch (systemParameter.Key)
            {
                // These identity and licence keys always throw, so they can never be saved through
                // this path.
                case "ID":
                case "CustomerName":
                case "ProductKey":
                    {
                        throw new Exception("This System Parameter can not be modified from here");
                    }
                // Boolean flags: the value is trimmed and lower-cased before parsing, so the
                // stored form is "true" or "false".
                case "MaintenanceMode":
                case "UseContracts":
                case "DisableCustomFields":
                case "UseActiveDirectoryGroups":
                case "AllowRepair":
                case "AllowResubmit":
                case "TreatRunningInstancesAsDisabled":
                case "StylesheetScriptsEnabled":
                case "AllowRepositoryAutomapping":
                case "AllowExport":
                    {
                        if (string.IsNullOrWhiteSpace(systemParameter.Value))
                        {
                            throw new Exception($"Empty string is not allowed. Value for system parameter '{systemParameter.Key}' must be either 'true' or 'false'");
                        }

                        // For example, " True " is stored as "true". A non-empty, non-boolean
                        // value such as "yes" throws.
                        systemParameter.Value = systemParameter.Value.ToLower().Trim();
                        if (!bool.TryParse(systemParameter.Value, out _))
                        {
                            throw new Exception($"String is not allowed. Value for system parameter '{systemParameter.Key}' must be either 'true' or 'false'");
                        }

                        break;
                    }
                // Numeric settings: the value must parse as a 32-bit integer and then pass the
                // per-key bounds check.
                case "MessageProcessingBatchSize":
                case "MessageProcessingMaxBodySize":
                case "MessageProcessingTimerInterval":
                case "SizeToSplitDatabaseOn":
                case "DaysToSplitDatabaseOn":
                case "DaysToKeepMessageContextDefault":
                case "DaysToKeepMonitorEvents":
                case "DaysToKeepLogAudits":
                case "DaysToKeepErrorEventsWithoutData":
                case "CleanUpTimerInterval":
                case "CleanUpOverdueInterval":
                    {
                        if (string.IsNullOrWhiteSpace(systemParameter.Value))
                        {
                            throw new Exception($"Empty string is not allowed. Value for system parameter '{systemParameter.Key}' must be a positive integer");
                        }

                        systemParameter.Value = systemParameter.Value.ToLower().Trim();
                        // A value that overflows int, such as "99999999999", fails TryParse here
                        // and throws the "must be a positive integer" message. Negative numbers
                        // parse and are left to the bounds check.
                        if (!int.TryParse(systemParameter.Value, out var intValue))
                        {
                            throw new Exception($"String is not allowed. Value for system parameter '{systemParameter.Key}' must be a positive integer");
                        }

                        // The parsed number decides the range check, but the trimmed string is
                        // what gets stored.
                        SystemParameterIntegerRules.EnsureWithinBounds(systemParameter.Key, intValue);

                        break;
                    }
                // Webhook settings are round-tripped through Json.NET with the authentication
                // converter, and the converter's output replaces the submitted text.
                case "ResendWebhookSettings":
                    {
                        // Validate the JSON:
                        if (string.IsNullOrWhiteSpace(systemParameter.Value))
                        {
                            throw new Exception("Empty string is not allowed. Value for system parameter 'ResendWebhookSettings' must be a valid JSON");
                        }

                        // The converter receives the secret manager's encrypt and decrypt
                        // functions as delegates, so its handling of authentication entries
                        // applies during both the read and the write below.
                        var jsonSerializerSettings = new JsonSerializerSettings()
                        {
                            Converters = [new AuthenticationConverter(_secretManager.EncryptAsync, _secretManager.DecryptAsync)]
                        };

                        // The same serializer settings are used for both directions, so the stored
                        // JSON is whatever the converter writes, not the client's original text.
                        ResendWebhookSettings resendWebhookSettings = JsonConvert.DeserializeObject<ResendWebhookSettings>(systemParameter.Value, jsonSerializerSettings);
                        systemParameter.Value = JsonConvert.SerializeObject(resendWebhookSettings, jsonSerializerSettings);
                        break;
                    }
                // The policy is validated and then re-serialized through the resolver, so the
                // stored text is the resolver's canonical form.
                case SystemParameterKeys.SharedFilePolicy:
                    {
                        if (string.IsNullOrWhiteSpace(systemParameter.Value))
                        {
                            throw new Exception("Empty string is not allowed. Value for system parameter 'SharedFilePolicy' must be valid JSON");
                        }

                        var sharedFilePolicy = SharedFilePolicyResolver.ValidateAndDeserialize(systemParameter.Value);
                        systemParameter.Value = SharedFilePolicyResolver.Serialize(sharedFilePolicy);
                        break;
                    }
                // Needs both the submitted settings and the currently stored ones, because
                // normalisation compares the incoming API key against the stored key.
                case SystemParameterKeys.AI:
                    {
                        // Encrypt a newly submitted API key before it is written, so the stored value is protected
                        // in the same way as when it is saved from the AI configuration endpoint.
                        var submitted = AiSettings.ParseStrict(systemParameter.Value);
                        // The stored value is read with the lenient Parse, and is null when the AI
                        // parameter does not exist yet. Only the submission goes through
                        // ParseStrict.
                        var stored = AiSettings.Parse(_systemParameterManager.GetByKey(SystemParameterKeys.AI)?.Value);

                        // Unlike ValidateJson, real encryption and the real decrypt test are
                        // passed here, and the normalised settings are serialized back as the
                        // stored value.
                        systemParameter.Value = (await AiSettings.NormalizeForSaveAsync(
                                submitted, _secretManager.EncryptAsync, CanDecryptAsync, stored.Config.ApiKey))
                            .ToJson();
                        break;
                    }
            }

            // Reaching this line means every check for the key passed or none applied.
            return true;
        }

        /// <summary>
        /// Returns whether a stored value is an encrypted secret: only a value the secret manager itself decrypts counts.
        /// </summary>
        private async Task<bool> CanDecryptAsync(string value)
        {
            // DecryptAsync returning its input unchanged, or throwing, both count as not
            // encrypted.
            try
            {
                var decrypted = await _secretManager.DecryptAsync(value);
                // An ordinal comparison: a value only counts as a secret when decryption produces
                // different text. A plain "abc" that comes back as "abc" yields false.
                return !string.Equals(decrypted, value, StringComparison.Ordinal);
            }
            catch (Exception)
            {
                // Any decryption failure, such as malformed input, is treated as not encrypted
                // instead of being rethrown.
                return false;
            }
        }

        /// <summary>
        /// Returns an independent copy of <paramref name="cached"/>, so editing and validating a system parameter never
        /// mutates the cache.
        /// </summary>
        private static SystemParameter Detach(SystemParameter cached)
        {
            // The copy is made by a Json.NET round trip, so only members Json.NET serializes are
            // carried over. A null result throws InvalidOperationException, which the callers turn
            // into a 500.
            return JsonConvert.DeserializeObject<SystemParameter>(JsonConvert.SerializeObject(cached))
                ?? throw new InvalidOperationException("The cached system parameter could not be copied.");
        }

        /// <summary>
        /// Gets a value indicating whether Active Directory groups are used. 
        /// </summary>
        [ProducesResponseType(statusCode: 200, Type = typeof(bool))]
        [ProducesResponseType(statusCode: 500, Type = typeof(Error))]
        [Route("UseActiveDirectoryGroups")]
        [HttpGet]
        [Authorize(Policy = "Authenticated")]
        public ActionResult<ApiCollection> UseActiveDirectoryGroups()
        {
            // This and the other flag readers below differ only in the key they pass to
            // GetBooleanSystemParameter or GetIntSystemParameter.
            return GetBooleanSystemParameter(SystemParameterKeys.UseActiveDirectoryGroups);
        }

        /// <summary>
        /// Gets a value indicating whether contracts are enabled. 
        /// </summary>
        [ProducesResponseType(statusCode: 200, Type = typeof(bool))]
        [ProducesResponseType(statusCode: 500, Type = typeof(Error))]
        [Route("UseContracts")]
        [HttpGet]
        [Authorize(Policy = "Authenticated")]
        public ActionResult<ApiCollection> UseContracts()
        {
            return GetBooleanSystemParameter(SystemParameterKeys.UseContracts);
        }

        /// <summary>
        /// Gets a value indicating whether custom fields are disabled.
        /// </summary>
        [ProducesResponseType(statusCode: 200, Type = typeof(bool))]
        [ProducesResponseType(statusCode: 500, Type = typeof(Error))]
        [Route("DisableCustomFields")]
        [HttpGet]
        [Authorize(Policy = "Authenticated")]
        public ActionResult<ApiCollection> DisableCustomFields()
        {
            return GetBooleanSystemParameter(SystemParameterKeys.DisableCustomFields);
        }

        /// <summary>
        /// Gets a value indicating whether XSLT may run scripts (see <see cref="SystemParameterKeys.StylesheetScriptsEnabled"/>).
        /// </summary>
        [ProducesResponseType(statusCode: 200, Type = typeof(bool))]
        [ProducesResponseType(statusCode: 500, Type = typeof(Error))]
        [Route("StylesheetScriptsEnabled")]
        [HttpGet]
        [Authorize(Policy = "Authenticated")]
        public ActionResult<ApiCollection> StylesheetScriptsEnabled()
        {
            return GetBooleanSystemParameter(SystemParameterKeys.StylesheetScriptsEnabled);
        }

        /// <summary>
        /// Gets a value indicating whether resubmit is allowed.
        /// </summary>
        [ProducesResponseType(statusCode: 200, Type = typeof(bool))]
        [ProducesResponseType(statusCode: 500, Type = typeof(Error))]
        [Route("AllowResubmit")]
        [HttpGet]
        [Authorize(Policy = "Authenticated")]
        public ActionResult<ApiCollection> AllowResubmit()
        {
            return GetBooleanSystemParameter(SystemParameterKeys.AllowResubmit);
        }

        /// <summary>
        /// Gets integer representation of number of days Log Data should be preserved before it's being archived or deleted from database.
        /// </summary>
        [ProducesResponseType(statusCode: 200, Type = typeof(int))]
        [ProducesResponseType(statusCode: 500, Type = typeof(Error))]
        [Route("DaysToKeepMessageDataDefault")]
        [HttpGet]
        [Authorize(Policy = "Authenticated")]
        public ActionResult<ApiCollection> DaysToKeepMessageDataDefault()
        {
            // Read through the integer helper, so a stored value that is not a valid int yields a
            // 500 instead of a default.
            return GetIntSystemParameter(SystemParameterKeys.DaysToKeepMessageDataDefault);
        }

        /// <summary>
        /// Gets integer representation of number of days Log Messages should be preserved before it's being archived or deleted from database.
        /// </summary>
        [ProducesResponseType(statusCode: 200, Type = typeof(int))]
        [ProducesResponseType(statusCode: 500, Type = typeof(Error))]
        [Route("DaysToKeepMessageEventsDefault")]
        [HttpGet]
        [Authorize(Policy = "Authenticated")]
        public ActionResult<ApiCollection> DaysToKeepMessageEventsDefault()
        {
            return GetIntSystemParameter(SystemParameterKeys.DaysToKeepMessageEventsDefault);
        }

        /// <summary>
        /// Gets integer representation of number of days Log Context should be preserved before it's being archived or deleted from database.
        /// </summary>
        [ProducesResponseType(statusCode: 200, Type = typeof(int))]
        [ProducesResponseType(statusCode: 500, Type = typeof(Error))]
        [Route("DaysToKeepMessageContextDefault")]
        [HttpGet]
        [Authorize(Policy = "Authenticated")]
        public ActionResult<ApiCollection> DaysToKeepMessageContextDefault()
        {
            return GetIntSystemParameter(SystemParameterKeys.DaysToKeepMessageContextDefault);
        }

        /// <summary>
        /// Gets a value indicating whether repairs are allowed.
        /// </summary>
        [ProducesResponseType(statusCode: 200, Type = typeof(bool))]
        [ProducesResponseType(statusCode: 500, Type = typeof(Error))]
        [Route("AllowRepair")]
        [HttpGet]
        [Authorize(Policy = "Authenticated")]
        public ActionResult<ApiCollection> AllowRepair()
        {
            return GetBooleanSystemParameter(SystemParameterKeys.AllowRepair);
        }

        /// <summary>
        /// Parses the stored value as an int. A missing key (null entity) or an unparsable value
        /// throws and becomes a logged 500 naming the key.
        /// </summary>
        ActionResult<ApiCollection> GetIntSystemParameter(string name)
        {
            try
            {
                var boolValue = int.Parse(_systemParameterManager.GetByKey(name).Value);

                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, boolValue);
                // Success is answered through Created, using the collection's Href as the
                // location.
                return Created(apiCollection.Collection.Href, apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError,
                    $"Failed to get System Parameter with specified name: '{name}'");

                _logger.LogError(ex, "Uri: '{SystemParametersController_GetIntSystemParameter_RequestUri}', {SystemParametersController_GetIntSystemParameter__ErrorMessage}",
                    HttpContext.GetRequestUriString(),
                    apiCollection.GetErrorMessageForLog());

                return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
            }
        }

        /// <summary>
        /// The boolean counterpart of GetIntSystemParameter: bool.Parse accepts "true" or "false"
        /// in any letter case, and anything else goes to the 500 path.
        /// </summary>
        ActionResult<ApiCollection> GetBooleanSystemParameter(string name)
        {
            try
            {
                var boolValue = bool.Parse(_systemParameterManager.GetByKey(name).Value);

                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, boolValue);
                return Created(apiCollection.Collection.Href, apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError,
                    $"Failed to get System Parameter with specified name: '{name}'");

                _logger.LogError(ex, "Uri: '{SystemParametersController_GetBooleanSystemParameter_RequestUri}', {SystemParametersController_GetBooleanSystemParameter__ErrorMessage}",
                    HttpContext.GetRequestUriString(),
                    apiCollection.GetErrorMessageForLog());

                return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
            }
        }

        /// <summary>
        /// Switches maintenance mode on or off, accepting either GET or PUT with a JSON boolean
        /// body. The flag is saved first, then the shared object cache is emptied, then the
        /// maintenance marker is re-added when turning it on.
        /// </summary>
        [HttpGet]
        [HttpPut]
        [ActionName("MaintenanceMode")]
        [Route("MaintenanceMode")]
        [ProducesResponseType(statusCode: 200, Type = typeof(int))]
        [ProducesResponseType(statusCode: 401, Type = typeof(Error))]
        [ProducesResponseType(statusCode: 426)]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> MaintenanceMode([FromServices] IOptionsSnapshot<ConnectionStringsSettingsModel> connectionStringsSettingsModelSnapshot, [FromBody] bool isMaintenance)
        {
            try
            {
                // A new sequential GUID is passed as the user id for this save.
                var userId = SequentialGuid.NewSequentialGuid();
                // A missing MaintenanceMode parameter makes the next line throw, and the catch
                // turns that into a 500.
                var maintenanceModeProperty = _systemParameterManager.GetByKey("MaintenanceMode");
                // Lower-casing stores the same "true"/"false" form that Edit produces for boolean
                // keys.
                maintenanceModeProperty.Value = isMaintenance.ToString().ToLower();
                _systemParameterManager.Save(maintenanceModeProperty, userId);

                _logger.LogInformation("Application_End");

                // The object cache is resolved by the configuration database connection string, so
                // it is the cache CacheManager holds for that connection.
                var cachingService =
                   new CachingService((System.Runtime.Caching.ObjectCache)CacheManager
                                          .Instance
                                          .GetCache(connectionStringsSettingsModelSnapshot.Value.GallerelConfigDatabaseConnectionString));

                _logger.LogInformation($"Clear cache for file locks");

                // list all keys:
                var cacheKeys = cachingService.ObjectCache.Select(kvp => kvp.Key).ToList();
                // The keys are copied into a list first, so removing entries does not change the
                // cache while it is being enumerated.
                foreach (var cacheKey in cacheKeys)
                {
                    _logger.LogInformation($"cacheKey:{cacheKey}");
                    cachingService.ObjectCache.Remove(cacheKey);
                }

                _logger.LogInformation($"Clear cache for file locks DONE!");

                // This runs only after the clear loop; adding the marker earlier would remove it
                // again.
                if (isMaintenance)
                {
                    cachingService.Add("SystemParameters/MaintenanceMode", true);
                }

                // The response always carries true, whichever mode was set.
                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, true);
                return Created(apiCollection.Collection.Href, apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError,
                    $"Failed to set System Parameter 'MaintenanceMode' with value: {isMaintenance}");

                _logger.LogError(ex, "Uri: '{SystemParametersController_MaintenanceMode_RequestUri}', {SystemParametersController_MaintenanceMode__ErrorMessage}",
                    HttpContext.GetRequestUriString(),
                    apiCollection.GetErrorMessageForLog());

                return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
            }
        }

        /// <summary>
        /// Returns the feature flags of the AI Advisor: frontend clients use them to show or hide their AI controls.
        /// Only the boolean feature flags are returned; the API key and system prompt are never exposed here.
        /// </summary>
        [ProducesResponseType(statusCode: 200)]
        [ProducesResponseType(statusCode: 401, Type = typeof(Error))]
        [Route("AI")]
        [HttpGet]
        [Authorize(Policy = "Authenticated")]
        public ActionResult<ApiCollection> AI()
        {
            // Only the flags are read. There is no try/catch here, so a parse failure propagates
            // out of the action.
            var aiConfig = AiSettings.Parse(_systemParameterManager.GetByKey(SystemParameterKeys.AI)?.Value);

            var flags = aiConfig.Flags;
            // The anonymous object limits the payload to three named flags, so fields added to the
            // flags type later are not exposed automatically.
            var result = new
            {
                flags.EnableMcpChat,
                flags.EnableDiagramAiAssistance,
                flags.EnableAiForBizTalk
            };

            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, result);
            return Ok(apiCollection);
        }

        /// <summary>
        /// Returns the full AI Advisor configuration for administrators. The API key is masked, so the real value stays server side only.
        /// </summary>
        [ProducesResponseType(statusCode: 200)]
        [ProducesResponseType(statusCode: 401, Type = typeof(Error))]
        [ProducesResponseType(statusCode: 403, Type = typeof(Error))]
        [Route("AI/config")]
        [HttpGet]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> AiConfig()
        {
            // The lenient Parse is used, so this read does not apply the strict checks the save
            // paths use.
            var aiConfig = AiSettings.Parse(_systemParameterManager.GetByKey(SystemParameterKeys.AI)?.Value);

            // AiConfigResponse.From builds the outgoing shape from the config section alone, and
            // the flags section is not part of it.
            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, AiConfigResponse.From(aiConfig.Config));
            return Ok(apiCollection);
        }

        /// <summary>
        /// Saves the AI Advisor configuration as its own request. An empty API key keeps the stored key.
        /// </summary>
        [ProducesResponseType(statusCode: 200)]
        [ProducesResponseType(statusCode: 400, Type = typeof(Error))]
        [ProducesResponseType(statusCode: 401, Type = typeof(Error))]
        [ProducesResponseType(statusCode: 403, Type = typeof(Error))]
        [ProducesResponseType(statusCode: 500, Type = typeof(Error))]
        [Route("AI/config")]
        [HttpPut]
        [Authorize(Policy = "Administrator")]
        public async Task<ActionResult<ApiCollection>> AiConfig([FromBody] AiConfig config)
        {
            // Saves the AI section on its own. The stored settings are read strictly, the incoming
            // config is merged over them, the API key is normalised, and a detached or new entity
            // is saved.
            try
            {
                // A body that fails to bind, or is literal null, arrives as null and is rejected
                // before any stored value is read.
                if (config is null)
                {
                    return BadRequest(ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "A configuration body is required."));
                }

                // A missing parameter, or a blank stored value, starts from default settings; a
                // blank value is not treated as an error.
                var current = _systemParameterManager.GetByKey(SystemParameterKeys.AI);
                AiSettings existing;
                try
                {
                    // Strict parsing means a corrupt stored value blocks this save, so the merge
                    // does not overwrite fields it could not read.
                    existing = string.IsNullOrWhiteSpace(current?.Value)
                        ? new AiSettings()
                        : AiSettings.ParseStrict(current.Value);
                }
                catch (ArgumentException ex)
                {
                    // This message points the administrator to the generic editor, where the raw
                    // value can be rewritten as a whole.
                    return BadRequest(ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest,
                        $"The stored AI parameter cannot be read ({ex.Message}); repair it on the System Parameters page before saving here."));
                }

                // A blank key in the request means "keep", so the stored key, which may already be
                // encrypted, is carried into the merge.
                if (string.IsNullOrWhiteSpace(config.ApiKey))
                {
                    config.ApiKey = existing.Config.ApiKey;
                }

                // The incoming config is merged over the existing settings, so the result is built
                // from both the stored settings and the request.
                var incoming = AiSettings.Merge(existing, config);
                // Runs the same normalisation as the generic AI edit case, with the stored key
                // passed for comparison, so a carried-over encrypted key is recognised through
                // CanDecryptAsync.
                incoming = await AiSettings.NormalizeForSaveAsync(
                    incoming,
                    _secretManager.EncryptAsync,
                    CanDecryptAsync,
                    existing.Config.ApiKey);

                // Clone rather than mutate the cached entity directly, mirroring the generic edit path, so that
                // writing onto it does not taint the cache even when the Save below fails.
                var parameter = current is not null ? Detach(current) : new SystemParameter
                {
                    Key = SystemParameterKeys.AI,
                    DataType = "json",
                    Description = "JSON configuration for AI features."
                };

                // The merged and normalised settings replace the parameter's whole value, not just
                // the config section.
                parameter.Value = incoming.ToJson();

                // Saving happens after the value is fully prepared. A Save failure falls through
                // to the 500 handler, and the manager's own copy is untouched because parameter is
                // detached.
                _systemParameterManager.Save(parameter, SequentialGuid.NewSequentialGuid());

                // The reply is built from the saved settings, through the same response shape as
                // the GET.
                return Ok(ApiCollectionHelper.GetOkApiCollection(HttpContext, AiConfigResponse.From(incoming.Config)));
            }
            catch (ArgumentException ex)
            {
                // ArgumentExceptions from strict parsing of the request, merging or normalisation
                // are reported as 400 with their message.
                return BadRequest(ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, ex.Message));
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError,
                    "Failed to save the AI configuration");

                _logger.LogError(ex, "Uri: '{SystemParametersController_AiConfig_RequestUri}', {SystemParametersController_AiConfig_ErrorMessage}",
                    HttpContext.GetRequestUriString(),
                    apiCollection.GetErrorMessageForLog());

                return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
            }
        }

        /// <summary>
        /// Gets the value deciding which parts of an Additional Field value to hide.
        /// </summary>
        [ProducesResponseType(statusCode: 200, Type = typeof(Dictionary<string, string>))]
        [ProducesResponseType(statusCode: 500, Type = typeof(Error))]
        [Route("HideAdditionalFieldValuesInLogViews")]
        [HttpGet]
        [Authorize(Policy = "Authenticated")]
        public ActionResult<ApiCollection> HideAdditionalFieldValuesInLogViews()
        {
            // Starts as null, so any failure, whether a missing key, a null value or invalid JSON,
            // is answered with a null payload and not an error.
            Dictionary<string, string> dic = null;
            try
            {
                // A missing parameter throws a NullReferenceException here, which the empty catch
                // swallows in the same way as a JSON error.
                dic = JsonConvert.DeserializeObject<Dictionary<string, string>>(_systemParameterManager.GetByKey(SystemParameterKeys.HideAdditionalFieldValuesInLogViews).Value);
            }
            catch
            {
                // No adjustments
            }

            // Success and failure both go through Created, so a null dictionary still gets the
            // success status.
            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, dic);
            return Created(apiCollection.Collection.Href, apiCollection);
        }

        /// <summary>
        /// Gets the value of the DashboardPluginSettings parameter.
        /// </summary>
        [ProducesResponseType(statusCode: 200, Type = typeof(Dictionary<string, string>))]
        [ProducesResponseType(statusCode: 500, Type = typeof(Error))]
        [Route("DashboardPluginSettings")]
        [HttpGet]
        [Authorize(Policy = "Authenticated")]
        public ActionResult<ApiCollection> DashboardPluginSettings()
        {
            try
            {
                // The null-forgiving operators only silence compiler warnings. A missing key still
                // throws at the dereference, and the catch answers with a 500.
                var parameterValue = _systemParameterManager.GetByKey(SystemParameterKeys.DashboardPluginSettings)!;
                // Json.NET returns null for a value of literal null, and the collection is then
                // built around a null item.
                var dic = JsonConvert.DeserializeObject<DashboardPluginSettings>(parameterValue!.Value);

                var apiCollection =
                    ApiCollectionHelper.GetOkApiCollection(HttpContext, dic, new Pagination(1));

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                // The parse error is logged, and the client receives only the fixed message.
                var apiCollection =
                    ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError,
                        $"Failed to get System Parameter DashboardPluginSettings");

                _logger.LogError(ex, "Uri: '{SystemParametersController_DashboardPluginSettings_RequestUri}', {SystemParametersController_DashboardPluginSettings_ErrorMessage}",
                    HttpContext.GetRequestUriString(),
                    apiCollection.GetErrorMessageForLog());

                return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
            }
        }
    }
}
