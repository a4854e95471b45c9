/*
 * Exposes HTTP endpoints on the actions controller that change, post to, delete from or download
 * Azure Storage items and Data Factory pipeline settings through injected action services. Each
 * endpoint follows the same path: log the request, resolve the subscription, resource group and
 * account or application from the request's application name, pull optional fields from the
 * payload, then dispatch on the category name to one service call. A failed service result becomes
 * a 400 response, while any thrown exception, including the argument errors raised for unsupported
 * categories, becomes a 500 carrying the exception message. Writes invalidate the shared Azure
 * action cache only after success, and the download endpoint reads through that cache.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Azure.Common;
using Gallerel.Agent.Azure.Models.Actions;
using Gallerel.Agent.Azure.Services.Actions;
using Gallerel.Agent.Azure.Settings;
using Gallerel.SourceGenerators.ActionControllerBase;
using Gallerel.Libraries.Agent.Dtos.Actions;
using Gallerel.Libraries.Agent.Dtos.ApiCollection;

namespace Gallerel.Agent.Azure.Controllers
{
    public partial class ActionsController : ActionsControllerGenerated
    {
        /// <summary>
        /// SaveSpecificDataFactoryPipeline action to save a specific pipeline evaluation configuration.
        /// </summary>
        /// <param name="data">Action post request data containing the pipeline settings to save.</param>
        [Route("savespecificdatafactorypipeline")]
        [HttpPost]
        public async Task<ActionResult<ApiCollectionDto>> SaveSpecificDataFactoryPipeline([FromBody] ActionPostRequestDto data)
        {
            // Everything runs inside one try, so argument errors thrown by the category switch,
            // parsing failures and service exceptions all end in the catch and return 500 with the
            // exception text instead of escaping the action.
            try
            {
                // The request is logged before any parsing, so a request that fails later still
                // leaves a record of its category and resource.
                _logger.LogInformation("SaveSpecificDataFactoryPipeline action requested for category '{CategoryName}', resource '{ResourceName}'",
                    data.CategoryName, data.ResourceName);

                // The application name is split into application, resource group and subscription
                // parts; a null name becomes an empty string first so the splitter always gets a
                // non-null input.
                AgentHelper.SplitApplicationName(data.ApplicationName ?? string.Empty, out var applicationName, out var resourceGroupName, out var subscriptionName);

                // This lookup may yield null; that case is handled only after field parsing, at
                // the subscription check further down.
                SubscriptionSettings subscription = AgentHelper.GetSubscription(subscriptionName, _agentSettings);

                // Pipeline settings sit inside a nested "data" field of the payload, so the nested
                // object is extracted once and every later field is read from it, not from the top
                // level.
                var dataObject = ParseDataField(data.Data, "data", "");

                var lookbackTimeSpan = ParseDataField(dataObject, "lookbackTimeSpan", "");
                var clearDateTimeUTC = ParseDataField(dataObject, "clearDateTimeUTC", "");
                var useGlobalThresholds = ParseDataField(dataObject, "useGlobalThresholds", "");
                var enableRunDurationTolerance = ParseDataField(dataObject, "enableRunDurationTolerance", "");
                // Each threshold is converted to a nullable integer, which lets the service
                // receive an absent value that is distinct from zero.
                var maxExecutionCountWarning = ParseNullableInt(ParseDataField(dataObject, "maxExecutionCountWarning", ""));
                var maxExecutionCountError = ParseNullableInt(ParseDataField(dataObject, "maxExecutionCountError", ""));
                var minExecutionCountWarning = ParseNullableInt(ParseDataField(dataObject, "minExecutionCountWarning", ""));
                var minExecutionCountError = ParseNullableInt(ParseDataField(dataObject, "minExecutionCountError", ""));
                var durationWarning = ParseNullableInt(ParseDataField(dataObject, "durationWarning", ""));
                var durationError = ParseNullableInt(ParseDataField(dataObject, "durationError", ""));
                var allowedThresholdExceedCount = ParseNullableInt(ParseDataField(dataObject, "allowedThresholdExceedCount", ""));
                var description = ParseDataField(dataObject, "description", "");
                var interimStatusCode = ParseDataField(dataObject, "interimStatusCode", "");

                // The clear date string is converted here and passed to the service unchanged.
                var utcDateTime = ParseUtcDateTime(clearDateTimeUTC);
                bool? useGlobalThresholdsParsed = null;
                // bool.TryParse ignores case and surrounding whitespace, so " True " parses to
                // true; an empty, missing or unrecognised value such as "yes" leaves the flag
                // null.
                if (bool.TryParse(useGlobalThresholds, out var useGlobalThresholdsValue))
                {
                    useGlobalThresholdsParsed = useGlobalThresholdsValue;
                }

                bool? enableRunDurationToleranceParsed = null;
                // Same tri-state conversion as above: true, false, or null when the field is
                // absent or not a boolean.
                if (bool.TryParse(enableRunDurationTolerance, out var enableRunDurationToleranceValue))
                {
                    enableRunDurationToleranceParsed = enableRunDurationToleranceValue;
                }

                // Returned as 400 before any service call, so a configuration naming a
                // subscription the agent no longer knows fails without reaching Azure.
                if (subscription == null)
                    return BadRequestWithError("Input data is incorrect", "No match; it appears this Azure subscription no longer exists. Please remove it from the Agent configuration or contact the System Administrator to review the configuration and access rights.");

                // Only the "Data Factory Pipeline" category is accepted; empty strings for the
                // lookback span, description and interim status code are sent as null, so the
                // service sees absent values instead of blank ones. Any other category throws
                // ArgumentException, which the catch turns into a 500.
                object actionResult = data.CategoryName switch
                {
                    "Data Factory Pipeline" when subscription != null => await _dataFactoryActionService.SaveSpecificPipelineAsync(
                        data.ResourceName,
                        resourceGroupName,
                        subscription,
                        applicationName,
                        string.IsNullOrEmpty(lookbackTimeSpan) ? null : lookbackTimeSpan,
                        utcDateTime,
                        maxExecutionCountWarning,
                        maxExecutionCountError,
                        minExecutionCountWarning,
                        minExecutionCountError,
                        durationWarning,
                        durationError,
                        string.IsNullOrEmpty(description) ? null : description,
                        useGlobalThresholdsParsed,
                        enableRunDurationToleranceParsed,
                        allowedThresholdExceedCount,
                        string.IsNullOrEmpty(interimStatusCode) ? null : interimStatusCode),
                    "Data Factory Pipeline" => throw new ArgumentException("Invalid ApplicationName: unable to parse Azure resource ID for SaveSpecificDataFactoryPipeline operation."),
                    _ => throw new ArgumentException($"Category '{data.CategoryName}' does not support the SaveSpecificDataFactoryPipeline action.")
                };

                // The result is typed as object, so this failure check applies only when the
                // service returned a DataFactoryActionResult; ErrorMessage is preferred, and
                // Message fills in when it is null.
                if (actionResult is DataFactoryActionResult dataFactoryResult && !dataFactoryResult.Success)
                {
                    return BadRequestWithError("Bad Settings",
                                               dataFactoryResult.ErrorMessage ?? dataFactoryResult.Message);
                }

                // Reached only after a successful save, because the failure branch above returns
                // first, so cached Azure action results are discarded only when something was
                // changed.
                await InvalidateAzureActionCacheAsync();

                // The service result is returned as is here, while the storage actions below pass
                // theirs through CreateStorageActionResult.
                return OkExecuteAction(actionResult);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error executing SaveSpecificDataFactoryPipeline action for category '{CategoryName}'", data.CategoryName);
                // The client receives only the exception message with status 500; the full
                // exception goes to the log.
                return StatusCode(500, ex.Message);
            }
        }

        /// <summary>
        /// SaveSpecificQueue action to save a specific queue evaluation configuration.
        /// </summary>
        /// <param name="data">Action post request data containing the queue settings to save.</param>
        [Route("savespecificqueue")]
        [HttpPost]
        public async Task<ActionResult<ApiCollectionDto>> SaveSpecificQueue([FromBody] ActionPostRequestDto data)
        {
            try
            {
                _logger.LogInformation("SaveSpecificQueue action requested for category '{CategoryName}', resource '{ResourceName}'",
                    data.CategoryName, data.ResourceName);

                // ParseApplicationName returns the split parts together with the matched
                // subscription; the parts are read by position, with index 1 taken as the storage
                // resource group and index 2 as the storage account.
                var (appParts, subscription) = AgentHelper.ParseApplicationName(data.ApplicationName, _agentSettings);
                // With fewer than three parts both names stay null, which makes the guarded switch
                // arm below fail and the fallback arm for the same category throw.
                string storageResourceGroupName = appParts.Length >= 3 ? appParts[1] : null;
                string storageAccountName = appParts.Length >= 3 ? appParts[2] : null;

                // The payload is unwrapped and handed to the service as a whole; unlike the
                // pipeline action, no field is read or validated in the controller.
                var normalizedData = UnwrapNestedData(data.Data);

                // The guarded arm needs the category match plus a subscription, resource group and
                // account. The second arm matches the same category without the guard, so it
                // catches any of those being missing and throws. Every other category lands on the
                // discard arm. Both throws reach the catch and become 500.
                StorageActionResult saveResult = data.CategoryName switch
                {
                    "Storage - Queue" when subscription != null && storageResourceGroupName != null && storageAccountName != null => await _storageActionService.SaveSpecificQueueAsync(
                        storageAccountName,
                        data.ResourceName,
                        subscription.SubscriptionId,
                        storageResourceGroupName,
                        normalizedData),
                    "Storage - Queue" => throw new ArgumentException("Invalid ApplicationName: unable to resolve subscription from display-name 3-part Application for SaveSpecificQueue operation."),
                    _ => throw new ArgumentException($"Category '{data.CategoryName}' does not support the SaveSpecificQueue action.")
                };

                // A failure reported by the service is a 400 rather than a 500, and the cache is
                // left untouched.
                if (!saveResult.Success)
                {
                    return BadRequestWithError("Save Failed",
                                               saveResult.ErrorMessage ?? saveResult.Message);
                }

                await InvalidateAzureActionCacheAsync();

                // CreateStorageActionResult shapes the service result before it is wrapped in the
                // success response.
                return OkExecuteAction(CreateStorageActionResult(saveResult));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error executing SaveSpecificQueue action for category '{CategoryName}'", data.CategoryName);
                return StatusCode(500, ex.Message);
            }
        }

        /// <summary>
        /// SaveSpecificFile action to save a specific file evaluation configuration.
        /// </summary>
        /// <param name="data">Action post request data containing the file settings to save.</param>
        [Route("savespecificfile")]
        [HttpPost]
        public async Task<ActionResult<ApiCollectionDto>> SaveSpecificFile([FromBody] ActionPostRequestDto data)
        {
            try
            {
                _logger.LogInformation("SaveSpecificFile action requested for category '{CategoryName}', resource '{ResourceName}'",
                    data.CategoryName, data.ResourceName);

                // Same positional parsing as the queue action: parts 1 and 2 are the resource
                // group and account only when at least three parts exist.
                var (appParts, subscription) = AgentHelper.ParseApplicationName(data.ApplicationName, _agentSettings);
                string storageResourceGroupName = appParts.Length >= 3 ? appParts[1] : null;
                string storageAccountName = appParts.Length >= 3 ? appParts[2] : null;

                var normalizedData = UnwrapNestedData(data.Data);

                // Only "Storage - File Share" is accepted. The service gets the account name
                // first, the share's resource name second, and the subscription id rather than the
                // settings object.
                StorageActionResult saveResult = data.CategoryName switch
                {
                    "Storage - File Share" when subscription != null && storageResourceGroupName != null && storageAccountName != null => await _storageActionService.SaveSpecificFileAsync(
                        storageAccountName,
                        data.ResourceName,
                        subscription.SubscriptionId,
                        storageResourceGroupName,
                        normalizedData),
                    "Storage - File Share" => throw new ArgumentException("Invalid ApplicationName: unable to resolve subscription from display-name 3-part Application for SaveSpecificFile operation."),
                    _ => throw new ArgumentException($"Category '{data.CategoryName}' does not support the SaveSpecificFile action.")
                };

                // A failed save returns 400 and skips cache invalidation.
                if (!saveResult.Success)
                {
                    return BadRequestWithError("Save Failed",
                                               saveResult.ErrorMessage ?? saveResult.Message);
                }

                // Cache invalidation follows only a successful file save.
                await InvalidateAzureActionCacheAsync();

                return OkExecuteAction(CreateStorageActionResult(saveResult));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error executing SaveSpecificFile action for category '{CategoryName}'", data.CategoryName);
                return StatusCode(500, ex.Message);
            }
        }

        /// <summary>
        /// SaveSpecificBlob action to save a specific blob evaluation configuration.
        /// </summary>
        /// <param name="data">Action post request data containing the blob settings to save.</param>
        [Route("savespecificblob")]
        [HttpPost]
        public async Task<ActionResult<ApiCollectionDto>> SaveSpecificBlob([FromBody] ActionPostRequestDto data)
        {
            try
            {
                _logger.LogInformation("SaveSpecificBlob action requested for category '{CategoryName}', resource '{ResourceName}'",
                    data.CategoryName, data.ResourceName);

                var (appParts, subscription) = AgentHelper.ParseApplicationName(data.ApplicationName, _agentSettings);
                string storageResourceGroupName = appParts.Length >= 3 ? appParts[1] : null;
                string storageAccountName = appParts.Length >= 3 ? appParts[2] : null;

                var normalizedData = UnwrapNestedData(data.Data);

                // Only "Storage - Blob Container" reaches SaveSpecificBlobAsync, with the same
                // argument order as the queue and file actions.
                StorageActionResult saveResult = data.CategoryName switch
                {
                    "Storage - Blob Container" when subscription != null && storageResourceGroupName != null && storageAccountName != null => await _storageActionService.SaveSpecificBlobAsync(
                        storageAccountName,
                        data.ResourceName,
                        subscription.SubscriptionId,
                        storageResourceGroupName,
                        normalizedData),
                    "Storage - Blob Container" => throw new ArgumentException("Invalid ApplicationName: unable to resolve subscription from display-name 3-part Application for SaveSpecificBlob operation."),
                    _ => throw new ArgumentException($"Category '{data.CategoryName}' does not support the SaveSpecificBlob action.")
                };

                if (!saveResult.Success)
                {
                    return BadRequestWithError("Save Failed",
                                               saveResult.ErrorMessage ?? saveResult.Message);
                }

                await InvalidateAzureActionCacheAsync();

                // The same result shaping is used for all three storage save actions.
                return OkExecuteAction(CreateStorageActionResult(saveResult));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error executing SaveSpecificBlob action for category '{CategoryName}'", data.CategoryName);
                return StatusCode(500, ex.Message);
            }
        }

        /// <summary>
        /// PostMessage action to post a message to an Azure Storage Queue.
        /// </summary>
        /// <param name="data">Action post request data containing the message to post. The message may be Base64 encoded.</param>
        [Route("postmessage")]
        [HttpPost]
        public async Task<ActionResult<ApiCollectionDto>> PostMessage([FromBody] ActionPostRequestDto data)
        {
            try
            {
                _logger.LogInformation("PostMessage action requested for category '{CategoryName}', resource '{ResourceName}'",
                    data.CategoryName, data.ResourceName);

                var (appParts, subscription) = AgentHelper.ParseApplicationName(data.ApplicationName, _agentSettings);
                string storageResourceGroupName = appParts.Length >= 3 ? appParts[1] : null;
                string storageAccountName = appParts.Length >= 3 ? appParts[2] : null;

                // The payload is unwrapped before the "message" field is read from it.
                var normalizedData = UnwrapNestedData(data.Data);

                // The "message" field comes base64 encoded from the UI.
                var messageBase64 = ParseDataField(normalizedData, "message", "");
                // Stays empty when the field is missing or whitespace-only, so an empty message is
                // still sent to the service.
                string messageText = string.Empty;

                if (!string.IsNullOrWhiteSpace(messageBase64))
                {
                    try
                    {
                        // Example: "aGk=" decodes to the bytes 0x68 0x69, which UTF-8 reads as
                        // "hi". A value of length 3 such as "hi!" throws FormatException and is
                        // sent raw by the catch, but plain text that happens to be valid Base64,
                        // such as "abcd", is decoded and sent as its decoded bytes.
                        var messageBytes = Convert.FromBase64String(messageBase64);
                        messageText = System.Text.Encoding.UTF8.GetString(messageBytes);
                    }
                    catch (FormatException)
                    {
                        // Fallback: if it's not valid Base64, use the raw value directly.
                        messageText = messageBase64;
                    }
                }

                // Only queues accept messages, and the decoded text, not the Base64 field, is
                // handed to PostMessageAsync.
                StorageActionResult postResult = data.CategoryName switch
                {
                    "Storage - Queue" when subscription != null && storageResourceGroupName != null && storageAccountName != null => await _storageActionService.PostMessageAsync(
                        storageAccountName,
                        data.ResourceName,
                        subscription.SubscriptionId,
                        storageResourceGroupName,
                        messageText),
                    "Storage - Queue" => throw new ArgumentException("Invalid ApplicationName: unable to resolve subscription from display-name 3-part Application for PostMessage operation."),
                    _ => throw new ArgumentException($"Category '{data.CategoryName}' does not support the PostMessage action.")
                };

                if (!postResult.Success)
                {
                    return BadRequestWithError("Post Message Failed",
                                               postResult.ErrorMessage ?? postResult.Message);
                }

                // Posting counts as a change, so the cache is invalidated just as after a save.
                await InvalidateAzureActionCacheAsync();

                return OkExecuteAction(CreateStorageActionResult(postResult));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error executing PostMessage action for category '{CategoryName}'", data.CategoryName);
                return StatusCode(500, ex.Message);
            }
        }

        /// <summary>
        /// DeleteQueueMessage action to delete a current message from an Azure Storage Queue.
        /// </summary>
        /// <param name="data">Action post request. Required: Application (3-part name holding resource group and storage account) and Resource (Queue name). Optional: data.messageId and data.popReceipt (if omitted, Agent retrieves current values from queue).</param>
        [Route("deletequeuemessage")]
        [HttpPost]
        public async Task<ActionResult<ApiCollectionDto>> DeleteQueueMessage([FromBody] ActionPostRequestDto data)
        {
            try
            {
                _logger.LogInformation("DeleteQueueMessage action requested for category '{CategoryName}', resource '{ResourceName}'",
                    data.CategoryName, data.ResourceName);

                var (appParts, subscription) = AgentHelper.ParseApplicationName(data.ApplicationName, _agentSettings);
                string storageResourceGroupName = appParts.Length >= 3 ? appParts[1] : null;
                string storageAccountName = appParts.Length >= 3 ? appParts[2] : null;

                // Extract optional parameters from data
                var dataObject = ParseDataField(data.Data, "data", "");
                // The message id is looked up in three places in order: the nested data object,
                // then the top-level payload, then the nested value itself when it is a bare
                // string.
                string messageIdRaw = ParseDataField(dataObject, "messageId", "");

                if (string.IsNullOrWhiteSpace(messageIdRaw))
                {
                    // Reached when the nested object has no messageId, for example when the client
                    // sent messageId beside data instead of inside it.
                    messageIdRaw = ParseDataField(data.Data, "messageId", "");
                }

                // A nested value that is non-blank and does not start with "{" after leading
                // whitespace is taken as the id itself; for example, a data value of "abc-123"
                // becomes the message id.
                if (string.IsNullOrWhiteSpace(messageIdRaw) &&
                    !string.IsNullOrWhiteSpace(dataObject) &&
                    !dataObject.TrimStart().StartsWith("{", StringComparison.Ordinal))
                {
                    messageIdRaw = dataObject;
                }

                // A found id is URL-unescaped, so "a%2Bb" becomes "a+b"; when no id is found, an
                // empty string is passed and the service decides what that means.
                string messageId = string.IsNullOrWhiteSpace(messageIdRaw)
                    ? string.Empty
                    : Uri.UnescapeDataString(messageIdRaw);
                // The pop receipt is read only from the top-level payload, never from the nested
                // data object, and is not unescaped.
                string popReceipt = ParseDataField(data.Data, "popReceipt", "");

                // Queues are the only accepted category, and the message id and pop receipt are
                // passed exactly as resolved above.
                StorageActionResult deleteResult = data.CategoryName switch
                {
                    "Storage - Queue" when subscription != null && storageResourceGroupName != null && storageAccountName != null => await _storageActionService.DeleteMessageAsync(
                        storageAccountName,
                        data.ResourceName,
                        subscription.SubscriptionId,
                        storageResourceGroupName,
                        messageId,
                        popReceipt),
                    "Storage - Queue" => throw new ArgumentException("Invalid ApplicationName: unable to resolve subscription from display-name 3-part Application for DeleteQueueMessage operation."),
                    _ => throw new ArgumentException($"Category '{data.CategoryName}' does not support the DeleteQueueMessage action.")
                };

                if (!deleteResult.Success)
                {
                    return BadRequestWithError("Delete Message Failed",
                                               deleteResult.ErrorMessage ?? deleteResult.Message);
                }

                await InvalidateAzureActionCacheAsync();

                // The response is built from the service fields directly instead of through
                // CreateStorageActionResult; it adds the queue name and replaces a null error
                // message with an empty string.
                var resultData = new
                {
                    success = deleteResult.Success,
                    message = deleteResult.Message,
                    errorMessage = deleteResult.ErrorMessage ?? string.Empty,
                    storageAccountName = deleteResult.StorageAccountName,
                    queueName = deleteResult.QueueName,
                    timestamp = deleteResult.Timestamp
                };

                return OkExecuteAction(resultData);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error executing DeleteQueueMessage action for category '{CategoryName}'", data.CategoryName);
                return StatusCode(500, ex.Message);
            }
        }

        /// <summary>
        /// DeleteStorageItem action to delete a blob or file from Azure Storage.
        /// </summary>
        /// <param name="data">Action post request. Required: Application (3-part name holding resource group and storage account). Optional: data.identifier (The source blob or file name. If omitted, the Resource Name is used as a fallback.).</param>
        [Route("deletestorageitem")]
        [HttpPost]
        public async Task<ActionResult<ApiCollectionDto>> DeleteStorageItem([FromBody] ActionPostRequestDto data)
        {
            try
            {
                _logger.LogInformation("DeleteStorageItem action requested for category '{CategoryName}', resource '{ResourceName}'",
                    data.CategoryName, data.ResourceName);

                var (appParts, subscription) = AgentHelper.ParseApplicationName(data.ApplicationName, _agentSettings);
                string storageResourceGroupName = appParts.Length >= 3 ? appParts[1] : null;
                string storageAccountName = appParts.Length >= 3 ? appParts[2] : null;

                // Extract optional identifier from data, default to ResourceName if not provided
                var dataObject = ParseDataField(data.Data, "data", "");
                // The identifier follows the same three-step lookup as the queue message id:
                // nested object, top-level payload, then a bare nested string.
                string identifier = ParseDataField(dataObject, "identifier", "");

                if (string.IsNullOrWhiteSpace(identifier))
                {
                    identifier = ParseDataField(data.Data, "identifier", "");
                }

                if (string.IsNullOrWhiteSpace(identifier) &&
                    !string.IsNullOrWhiteSpace(dataObject) &&
                    !dataObject.TrimStart().StartsWith("{", StringComparison.Ordinal))
                {
                    identifier = dataObject;
                }

                // With nothing found, the resource name becomes the item to delete and is passed
                // on as given. Only an identifier found in the payload is URL-unescaped, so
                // "dir%2Ffile.txt" becomes "dir/file.txt".
                if (string.IsNullOrWhiteSpace(identifier))
                {
                    identifier = data.ResourceName;
                }
                else
                {
                    identifier = Uri.UnescapeDataString(identifier);
                }

                // The or pattern shares one guard, so blob containers and file shares take the
                // same path, and the category name is forwarded as the last argument. Unlike the
                // other storage actions, the resource name itself is not passed, only the resolved
                // identifier.
                StorageActionResult deleteResult = data.CategoryName switch
                {
                    "Storage - Blob Container" or "Storage - File Share" when
                        subscription != null && storageResourceGroupName != null && storageAccountName != null =>
                            await _storageActionService.DeleteStorageItemAsync(
                                storageAccountName,
                                identifier,
                                subscription.SubscriptionId,
                                storageResourceGroupName,
                                data.CategoryName),
                    "Storage - Blob Container" or "Storage - File Share" =>
                        throw new ArgumentException("Invalid ApplicationName: unable to resolve subscription from display-name 3-part Application for DeleteStorageItem operation."),
                    _ => throw new ArgumentException($"Category '{data.CategoryName}' does not support the DeleteStorageItem action.")
                };

                // A failed delete returns 400 and skips cache invalidation.
                if (!deleteResult.Success)
                {
                    return BadRequestWithError("Delete Failed",
                                               deleteResult.ErrorMessage ?? deleteResult.Message);
                }

                await InvalidateAzureActionCacheAsync();

                // The fields mirror the service result, with a null error message replaced by an
                // empty string.
                var resultData = new
                {
                    success = deleteResult.Success,
                    accepted = !deleteResult.Success,
                    completed = deleteResult.Success,
                    message = deleteResult.Message,
                    errorMessage = deleteResult.ErrorMessage ?? string.Empty,
                    storageAccountName = deleteResult.StorageAccountName,
                    timestamp = deleteResult.Timestamp
                };

                return OkExecuteAction(resultData);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error executing DeleteStorageItem action for category '{CategoryName}'", data.CategoryName);
                return StatusCode(500, ex.Message);
            }
        }

        /// <summary>
        /// Download action to download a blob or file from Azure Storage.
        /// </summary>
        /// <param name="resourceName">Container, file share or queue name.</param>
        /// <param name="categoryName">Category name (Storage - Blob Container, Storage - File Share or Storage - Queue).</param>
        /// <param name="applicationName">Application name in 3-part format holding resource group and storage account.</param>
        /// <param name="identifier">The source blob or file name. For blobs, this can also be a blob path when EvaluationDepth=2.</param>
        [Route("download")]
        [HttpGet]
        public async Task<ActionResult<ApiCollectionDto>> Download(string resourceName, string categoryName, string applicationName, string identifier)
        {
            try
            {
                _logger.LogInformation("Download action requested for category '{CategoryName}', resource '{ResourceName}'",
                    categoryName, resourceName);

                // Name parsing happens before the identifier check, so a bad application name does
                // not stop the request here; it fails only inside the cached factory below.
                var (appParts, subscription) = AgentHelper.ParseApplicationName(applicationName, _agentSettings);
                string storageAcctResourceGroupName = appParts.Length >= 3 ? appParts[1] : null;
                string storageAcctAccountName = appParts.Length >= 3 ? appParts[2] : null;

                // The identifier is required. Checking it before UnescapeDataString turns a
                // missing query value into an ArgumentNullException naming the parameter, which
                // the catch returns as a 500.
                ArgumentNullException.ThrowIfNull(identifier, nameof(identifier));
                // Query values may arrive percent-encoded; "a%2Fb.csv" becomes "a/b.csv".
                identifier = Uri.UnescapeDataString(identifier);

                // Storage categories pair the container, share or queue name with the item as
                // "resource,item"; resource "logs" and identifier "a/b.csv" give "logs,a/b.csv".
                // Other categories keep the bare identifier, but they then fail in the factory
                // below.
                var downloadItemPath = categoryName switch
                {
                    "Storage - Blob Container" or "Storage - File Share" or "Storage - Queue" =>
                        $"{resourceName},{identifier}",
                    _ => identifier,
                };

                // The cache key combines the action name, category and item path, so the example
                // above is cached under "Download:Storage - Blob Container:logs,a/b.csv". The same
                // item under another category gets its own entry. The factory runs the category
                // switch, so errors for unresolved names or unsupported categories are raised from
                // inside it.
                var actionResult = await GetCachedAzureActionAsync(
                    $"{nameof(Download)}:{categoryName}:{downloadItemPath}",
                    "storage",
                    resourceName,
                    applicationName,
                    async _ => categoryName switch
                    {
                        "Storage - Blob Container" or "Storage - File Share" or "Storage - Queue" when subscription != null && storageAcctResourceGroupName != null && storageAcctAccountName != null => await _storageActionService.DownloadStorageContentAsync(
                            storageAcctAccountName,
                            downloadItemPath,
                            subscription.SubscriptionId,
                            storageAcctResourceGroupName,
                            categoryName),
                        "Storage - Blob Container" or "Storage - File Share" or "Storage - Queue" =>
                            throw new ArgumentException("Invalid ApplicationName: unable to resolve subscription from display-name 3-part Application for DownloadStorageContent operation."),
                        _ => throw new ArgumentException($"Category '{categoryName}' does not support the DownloadStorageContent action.")
                    });

                // A failed result becomes a 400 with its error message, falling back to Message
                // when that is null.
                if (!actionResult.Success)
                {
                    return BadRequestWithError("Download Failed",
                                               actionResult.ErrorMessage ?? actionResult.Message);
                }

                // Used only as the format when the service leaves Format null.
                const string downloadSuccessFormat = "ZIP";

                // Null service fields are replaced with defaults: the unescaped identifier for the
                // name, an empty content string, size 0, the generic binary content type, and ZIP
                // as the format.
                var resultData = new
                {
                    success = actionResult.Success,
                    isAccepted = !actionResult.Success,
                    isCompleted = actionResult.Success,
                    message = actionResult.Message,
                    errorMessage = actionResult.ErrorMessage ?? string.Empty,
                    name = actionResult.Name ?? identifier,
                    content = actionResult.Content ?? string.Empty,
                    size = actionResult.Size ?? 0,
                    contentType = actionResult.ContentType ?? "application/octet-stream",
                    format = actionResult.Format ?? downloadSuccessFormat,
                    storageAccountName = actionResult.StorageAccountName,
                    timestamp = actionResult.Timestamp
                };

                return OkExecuteAction(resultData);
            }
            catch (Exception ex)
            {
                // The log names the DownloadStorageContent operation rather than the Download
                // action.
                _logger.LogError(ex, "Error executing DownloadStorageContent action for category '{CategoryName}'", categoryName);
                return StatusCode(500, ex.Message);
            }
        }
    }
}
