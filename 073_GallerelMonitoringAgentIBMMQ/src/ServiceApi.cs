/*
 * Exposes the web API of an IBM MQ monitoring agent. It lists actions per category, edits
 * per-queue thresholds, lists, posts, deletes, downloads and purges messages, shows queue manager
 * details, and loads or saves the agent's JSON configuration. Source builds the monitored
 * inventory by polling every enabled queue manager in parallel. It gathers channels, listeners,
 * queues and topics as resources and grades each one from inhibit flags, depth limits, depth
 * quotas and the age of the oldest message. Handlers that take route arguments URL-decode them
 * first, then usually read the settings file and match a queue manager by name against
 * applicationName. Built inventories and configuration responses are cached under keys created in
 * the constructor, and the configuration entry is removed whenever settings are written here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ServiceModel.Web;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Gallerel.MonitoringAgent.IBMMQ.Extensions;
using Gallerel.MonitoringAgent.IBMMQ.Helpers;
using Gallerel.MonitoringAgent.IBMMQ.Models;
using Gallerel.MonitoringAgent.IBMMQ.Models.Actions;
using Gallerel.MonitoringAgent.IBMMQ.Models.Settings;
using Newtonsoft.Json;
using log4net;
using Gallerel.MonitoringAgent.IBMMQ.Contracts;
using Gallerel.Libraries.Api.Extensions;
using Gallerel.Libraries.Common.Assemblies;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Contracts.ServiceContracts;
using Gallerel.Libraries.Models.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.AutoFields;
using Gallerel.Libraries.Models.Generic.Converters;
using Gallerel.Libraries.Models.Generic.File;
using Gallerel.Libraries.Models.Generic.Mustache.Actions;
using Gallerel.Libraries.Models.Generic.Mustache.Fields;
using Gallerel.Libraries.Service.Models;
using Error = Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error;
using IBM.WMQ;
using Gallerel.Libraries.Service;
using Topic = Gallerel.Libraries.IBM.MQ.Models.Topic;
using Polly;
using System.Threading;
using System.Diagnostics;
using Source = Gallerel.Libraries.Contracts.DataContracts.Source;

namespace Gallerel.MonitoringAgent.IBMMQ
{
    public class ServiceApi : MonitoringAgentServiceApiBase, IIBMMQContract
    {
        /// <summary>
        /// Shared log4net logger; only DownloadMessages writes to it directly, while the other
        /// handlers use the base class logging helpers.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger("ServiceApi");

        /// <summary>
        /// Cache key for the rendered configuration collection; being static, every instance reads
        /// and clears the same entry, and each constructor call replaces it with a new GUID.
        /// </summary>
        private static string _configurationCacheKey;
        /// <summary>
        /// Cache key for the built Source inventory; like the configuration key it is static and
        /// regenerated by each constructor call, so an entry cached under an earlier key is no
        /// longer looked up.
        /// </summary>
        private static string _sourceCacheKey;
        /// <summary>
        /// Service settings supplied by the host, cast to the extended type; provides
        /// EnableDebugOutput and DefaultCacheTime, and is updated in place when a configuration is
        /// saved.
        /// </summary>
        private ExtendedServiceSettings _settings;

        /// <summary>
        /// Wraps each action returned by GetActions for the filter in its own collection item; an
        /// unauthenticated caller gets an unauthorized response before any action is built.
        /// </summary>
        public override ApiCollection Actions(string filter = "")
        {
            if (!IsAuthenticated()) { return Response_Unauthorized(); }

            var collection = new Collection { Version = _version, Items = new List<Item>() };

            foreach (var action in GetActions(filter))
            {
                var item = new Item { Data = action };
                collection.Items.Add(item);
            }

            return Response_Ok_WithEtag(collection);
        }

        /// <summary>
        /// Builds the fixed action catalogue for one category name. "Local Queue" yields
        /// ListMessages, Edit and Purge, "Queue Manager" yields Details, and any other filter,
        /// including the default empty string, yields an empty list. The same Field instances are
        /// shared by several actions, so changing one field object changes it in every action that
        /// lists it.
        /// </summary>
        public static List<Gallerel.Libraries.Models.Generic.Mustache.Actions.Action> GetActions(string filter = "")
        {
            var results = new List<Gallerel.Libraries.Models.Generic.Mustache.Actions.Action>();

            // resourceName, categoryName and applicationName match the parameters of handlers such
            // as Edit and Purge below; page matches the page parameter of ListMessages.
            var fieldResourceName = new Field() { Name = "resourceName", FieldType = FieldType.String, Description = "Name of the resource" };
            var fieldCategoryName = new Field() { Name = "categoryName", FieldType = FieldType.String, Description = "Name of the category" };
            var fieldApplicationName = new Field() { Name = "applicationName", FieldType = FieldType.String, Description = "Name of the application" };
            var fieldPageNumber = new Field() { Name = "page", FieldType = FieldType.Int, Description = "Page to show" };

            // Local Queue
            if (Gallerel.Libraries.Common.Generic.Strings.Compare(filter, "Local Queue", true))
            {
                // ListMessages is the only action that also takes the page field, which
                // ListMessages clamps to at least 1.
                results.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action
                {
                    ActionId = Guid.Parse("37780CFF-ED20-42CE-A0D5-03E19E886BA4"),
                    Name = "ListMessages",
                    DisplayName = "List Messages",
                    Description = "Shows a list of the messages on the Queue",
                    Method = "GET",
                    Fields = new List<Field>
                    {
                        fieldResourceName,
                        fieldCategoryName,
                        fieldApplicationName,
                        fieldPageNumber,
                    }
                });

                // Edit renders the threshold form that EditIBMMQQueue builds for the queue.
                results.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action
                {
                    ActionId = Guid.Parse("1ED3D70A-3B09-455C-A4E2-5085B0F33425"),
                    Name = "Edit",
                    DisplayName = "Edit",
                    Description = "Edit thresholds for Queue",
                    Method = "GET",
                    Fields = new List<Field>
                    {
                        fieldResourceName,
                        fieldCategoryName,
                        fieldApplicationName,
                    }
                });

                // Purge is the only POST action in the catalogue; it maps to Purge below, which
                // empties the queue through MQHelper.Purge.
                results.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action
                {
                    ActionId = Guid.Parse("83AA64C8-BEEE-49BD-AF84-D16F2CC53252"),
                    Name = "Purge",
                    DisplayName = "Purge",
                    Description = "Purges all messages on the Queue",
                    Method = "POST",
                    Fields = new List<Field>
                    {
                        fieldResourceName,
                        fieldCategoryName,
                        fieldApplicationName,
                    }
                });

                return results;
            }

            // The Queue Manager category exposes only Details, which is served by
            // QueueManagerDetails.
            if (Gallerel.Libraries.Common.Generic.Strings.Compare(filter, "Queue Manager", true))
            {
                results.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action
                {
                    ActionId = Guid.Parse("66673024-BE63-45EA-9E2A-1D3F53C385C5"),
                    Name = "Details",
                    DisplayName = "Details",
                    Description = "Show details about the queue manager",
                    Method = "GET",
                    Fields = new List<Field>
                    {
                        fieldResourceName,
                        fieldCategoryName,
                        fieldApplicationName,
                    }
                });

                return results;
            }

            return results;
        }

        /// <summary>
        /// Creates a list of evaluation types.
        /// </summary>
        /// <param name="evaluationTypes">The list of evaluation types.</param>
        /// <param name="evaluationType">The evaluation type.</param>
        /// <returns></returns>
        private List<Object> GetEvaluationTypes(List<EvaluationType> evaluationTypes, EvaluationType evaluationType)
        {
            // Produces one option object per evaluation type for the edit template. Only the entry
            // equal to evaluationType has selected set to "selected"; all others get an empty
            // string. Example: with Percent current, only the Percent entry is selected, and each
            // entry's value is its integer enum value.
            var result = new List<object>();
            evaluationTypes.ForEach(e => result.Add(new { displayValue = GetDisplayValues(e), value = (int)e, route = string.Empty, selected = (evaluationType == e) ? "selected" : string.Empty }));
            return result;
        }

        /// <summary>
        /// Gets the evaluation type string.
        /// </summary>
        /// <param name="e">The value.</param>
        /// <returns></returns>
        private static string GetDisplayValues(EvaluationType e)
        {
            // ComesFirst is the one value whose display text differs from its enum name, gaining a
            // space; every other value shows its ToString text, so Fixed shows "Fixed".
            if (e == EvaluationType.ComesFirst) return "Comes First";
            return e.ToString();
        }

        /// <summary>
        /// Entry point for the threshold edit form. Only the five queue categories are handled, and
        /// any other category returns an error response with code "400". Exceptions, such as an
        /// unknown queue manager or a failed connection, become a "500" response carrying the
        /// exception message.
        /// </summary>
        public ApiCollection Edit(string resourceName, string categoryName, string applicationName)
        {
            // Decoding comes first so the category test and the name matches below see plain text
            // rather than URL-encoded values.
            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            try
            {
                var collection = new Collection { Items = new List<Item>() };

                if (IsWebSphereMqCategoryName(categoryName))
                    return (EditIBMMQQueue(resourceName, categoryName, applicationName, collection));

                return Response_InternalServerError("400", "Bad Category", $"The Category '{categoryName}'. Did not match any of the Categories that have implemented Edit thresholds", null);
            }
            catch (Exception err)
            {
                return Response_InternalServerError("500", "Exception", $"Failed to Edit Queue settings for '{resourceName}'.\r\n{err.Message}");
            }
        }

        /// <summary>
        /// Combines the stored thresholds for the queue with its live inhibit state into the data
        /// the IBMMQEdit template renders.
        /// </summary>
        private ApiCollection EditIBMMQQueue(string resourceName, string categoryName, string applicationName, Collection collection)
        {
            // Settings are re-read from the file and passed through RefreshToLatestVersion on
            // every call, so the form shows the latest saved thresholds.
            var settingsModel = (RemoteConfigurationSettingsModel)Core.RefreshToLatestVersion(ReadFromSettingsFileJson<RemoteConfigurationSettingsModel>());
            // The queue manager is matched by Strings.Compare on its configured Name; no match
            // throws, which Edit reports as a "500".
            var queueManager = settingsModel.QueueManagers.FirstOrDefault(qm => Strings.Compare(qm.Name, applicationName, false)) ?? throw new Exception("Could not find Queue Manager");

            // The specific queue lookup uses string.Compare with ignoreCase false, so the name
            // must match case for case; without a match the queue manager's own defaults are
            // shown.
            var specificQueue = queueManager.SpecificQueues.FirstOrDefault(q => string.Compare(q.Name, resourceName, false) == 0);
            // The queue manager is used as a QuotaTimeLimit here, so its thresholds act as
            // defaults until a specific queue replaces them below.
            QuotaTimeLimit quotaTimeLimit = queueManager;

            // Tells the form whether the shown thresholds are inherited from the queue manager
            // (true) or come from a specific queue entry (false).
            var useQueueManagerDefaults = true;
            string description = string.Empty;

            if (specificQueue != null)
            {
                useQueueManagerDefaults = false;
                quotaTimeLimit = specificQueue;
                description = specificQueue.Description;
            }

            var localQueueIsInhibited = false;

            using (var mqHandler = new Gallerel.Libraries.IBM.MQ.MQHandler())
            {
                // A default token, which is never cancelled, fills the ref parameter of
                // ConnectToQueueManager.
                var cancellationToken = new CancellationToken();

                // Makes a single connection attempt; a failure here is outside the inner try, so
                // it surfaces through Edit's catch as a "500".
                MQHelper.ConnectToQueueManager(queueManager, mqHandler, ref cancellationToken, tryCount: 1);

                try
                {
                    // The live queue list is read only to find the inhibited state; if this read
                    // throws, the form is still returned with inhibited left false.
                    var queues = mqHandler.GetQueues(queueManager.FilterSystemEnabled);
                    if (queues != null)
                    {
                        var queue = queues.FirstOrDefault(q => q.Name == resourceName);

                        if (queue != null)
                            localQueueIsInhibited = !queue.Properties.AllowGetMessages;
                    }
                }
                catch (Exception)
                {

                }
            }

            // The item mixes identity and connection fields with a nested queueConfig holding the
            // thresholds, the evaluation options and the inhibit flag.
            collection.Items.Add(new Item
            {
                Data = new
                {
                    useQueueManagerDefaults,
                    resourceName,
                    applicationName,
                    categoryName,
                    queueManager.Server,
                    queueManager.Channel,
                    queueManager.Port,
                    queueManager.Manager,
                    queueManager.Description,
                    queueConfig = new
                    {
                        inhibited = localQueueIsInhibited,
                        description = description,
                        warningTimeSpan = quotaTimeLimit.WarningTimeSpan,
                        errorTimeSpan = quotaTimeLimit.ErrorTimeSpan,
                        warningLimit = quotaTimeLimit.WarningLimit,
                        errorLimit = quotaTimeLimit.ErrorLimit,
                        warningQuota = quotaTimeLimit.WarningQuota,
                        errorQuota = quotaTimeLimit.ErrorQuota,
                        evaluationTypes = GetEvaluationTypes(new List<EvaluationType> { EvaluationType.None, EvaluationType.Fixed, EvaluationType.Percent, EvaluationType.ComesFirst }, quotaTimeLimit.EvaluationType),
                        evaluationType = (int)quotaTimeLimit.EvaluationType,
                    }
                }
            });

            // The shared scripts template is loaded alongside the form template, in that order.
            collection.Template = GetTemplates(new List<string> { "_CommonScripts", "IBMMQEdit" });
            return Response_Ok_WithEtag(collection);
        }


        /// <summary>
        /// Checks the three route arguments and then authentication, returning an error response on
        /// the first failure or null when the request may proceed. Arguments are checked before
        /// authentication, so a missing argument yields a bad request even for an unauthenticated
        /// caller. The decoding here changes only this method's own copies, so callers must still
        /// decode their values.
        /// </summary>
        private ApiCollection ValidateArgsAndConnection(string resourceName, string categoryName, string applicationName)
        {
            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            if (string.IsNullOrEmpty(resourceName))
            {
                return Response_BadRequest(
                    "-1",
                    "Argument for 'resourceName' is missing.",
                    "The name of the resource must be provided.");
            }

            if (string.IsNullOrEmpty(categoryName))
            {
                return Response_BadRequest(
                    "-1",
                    "Argument for 'categoryName' is missing.",
                    "The name of the category must be provided.");
            }

            if (string.IsNullOrEmpty(applicationName) && !string.IsNullOrEmpty(categoryName))
            {
                return Response_BadRequest(
                    "-1",
                    "Argument for 'applicationName' is missing.",
                    "The name of the application must be provided.");
            }

            if (!IsAuthenticated())
            {
                return Response_Unauthorized();
            }

            return null;
        }

        /// <summary>
        /// Deletes the listed messages from a queue and reports the outcome as an executed-action
        /// item rendered with the Execute template. Apart from the unauthorized and
        /// empty-identifier cases, the HTTP response is OK even when deletion failed, and StatusOk
        /// in the item carries the result.
        /// </summary>
        public ApiCollection DeleteMessages(string resourceName, string categoryName, string applicationName, string data)
        {
            if (!IsAuthenticated()) { return Response_Unauthorized(); }

            var executedActionMessage = new ExecutedActionMessage();
            var collection = new Collection { Items = new List<Item>() };

            try
            {
                // This preset failure message is what the caller sees when the category is not a
                // queue category, since nothing below replaces it in that case.
                executedActionMessage.Message = $"Not implemented. Failed to find Delete operation for category '{categoryName}'.";
                executedActionMessage.StatusOk = false;

                StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);
                var settingsModel = (RemoteConfigurationSettingsModel)Core.RefreshToLatestVersion(ReadFromSettingsFileJson<RemoteConfigurationSettingsModel>());

                if (IsWebSphereMqCategoryName(categoryName))
                {
                    // An unknown queue manager throws and is reported through the catch as a
                    // failed delete.
                    var queueManager = TryGetQueueManagerOrThrow(applicationName, settingsModel);

                    // data is the JSON request body; a body that deserializes to null throws, and
                    // the catch below reports it.
                    var messageProperties = JsonConvert.DeserializeObject<MessageProperties>(data) ?? throw new Exception("delete action data is empty");
                    // Null identifiers are dropped first, so the emptiness check and the reported
                    // count cover only real identifiers. Example: [null, "a", "b"] leaves two and
                    // reports "Deleted '2' message(s)".
                    messageProperties.Identifiers.RemoveAll(item => item == null);
                    if (!messageProperties.Identifiers.Any())
                    {
                        executedActionMessage.Message = "Message(s) identifiers is empty";
                        executedActionMessage.StatusOk = false;
                        LogError(executedActionMessage.Message);
                        // An empty identifier list returns a bad request with code "404" instead
                        // of the Execute item.
                        return Response_BadRequest("404", "Not Found", executedActionMessage.Message);
                    }
                    // UrlEncodedToString is passed as a delegate, so MQHelper applies the decoding
                    // to the identifiers itself.
                    MQHelper.RemoveMessageFromQueue(queueManager, resourceName, messageProperties.Identifiers, UrlEncodedToString);

                    executedActionMessage.StatusOk = true;
                    executedActionMessage.Message = $"Deleted '{messageProperties.Identifiers.Count}' message(s)";
                }
            }
            catch (Exception err)
            {
                executedActionMessage.Message = $"Failed to delete 1 or more messages from queue'{resourceName}'.\r\n" + err.Message;
                executedActionMessage.StatusOk = false;
                LogError(executedActionMessage.Message, err);
            }

            collection.Items.Add(new Item { Data = executedActionMessage });
            collection.Template = GetTemplate("Execute");
            return Response_Ok(collection);
        }

        /// <summary>
        /// Posts a message described by the JSON body. Only the five queue categories are accepted;
        /// a body that deserializes to null gives a "400" bad-data response, and exceptions give a
        /// "500" naming the queue.
        /// </summary>
        public ApiCollection PostMessage(string resourceName, string categoryName, string applicationName, string data)
        {
            if (!IsAuthenticated()) { return Response_Unauthorized(); }

            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);
            // Unlike the other handlers, this reads the settings without passing them through
            // RefreshToLatestVersion.
            var settingsModel = ReadFromSettingsFileJson<RemoteConfigurationSettingsModel>();

            try
            {
                var collection = new Collection { Items = new List<Item>() };

                if (IsWebSphereMqCategoryName(categoryName))
                {
                    // The queue manager is matched by name against applicationName, as in
                    // EditIBMMQQueue.
                    var queueManager = settingsModel.QueueManagers.FirstOrDefault(qm => Strings.Compare(qm.Name, applicationName, false));
                    var message = JsonConvert.DeserializeObject<PostMessage>(data);

                    if (message != null)
                    {
                        // The target comes from the queue manager and the deserialized message;
                        // resourceName is not passed and appears only in the error text.
                        MQHelper.PostMessage(queueManager, message);

                        var actionMessage = new ExecutedActionMessage
                        {
                            StatusOk = true,
                            Message = $"Successfully posted message to the queue"
                        };

                        collection.Items.Add(new Item { Data = actionMessage });
                        return Response_Ok(collection);
                    }

                    return Response_InternalServerError("400", "Bad data", $"There is a problem deserializing the data to be posted to the queue.");
                }

                return Response_InternalServerError("400", "Bad Category", $"The Category '{categoryName}' did not match any of the Categories that have implemented Post Message");
            }
            catch (Exception err)
            {
                return Response_InternalServerError("500", "Exception", $"Failed to Post Message to queue '{resourceName}'.\r\n{err.Message}");
            }
        }

        /// <summary>
        /// Only the "Queue Manager" category is served; anything else returns not found with code
        /// "404".
        /// </summary>
        public ApiCollection Details(string resourceName, string categoryName, string applicationName)
        {
            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            if (Strings.Compare(categoryName, "Queue Manager"))
            {
                return QueueManagerDetails(resourceName, categoryName, applicationName);
            }
            
            return Response_NotFound("404", "Wrong Category", "The category used for this action has no implementation");
        }

        /// <summary>
        /// Renders the stored connection settings of the queue manager named by applicationName;
        /// nothing is read from the live queue manager. Errors are logged and returned as "500".
        /// </summary>
        private ApiCollection QueueManagerDetails(string resourceName, string categoryName, string applicationName)
        {
            try
            {
                var settingsModel =
                    (RemoteConfigurationSettingsModel)Core.RefreshToLatestVersion(
                        ReadFromSettingsFileJson<RemoteConfigurationSettingsModel>());

                // No match means the current configuration no longer lists this queue manager,
                // which the exception text explains to the user.
                var queueManager = settingsModel.QueueManagers.FirstOrDefault(qm => Strings.Compare(qm.Name, applicationName, false)) ?? throw new Exception("There is a problem to match the queue manager with the current configuration. Someone may have recently changed the configuration. Please wait a while, then retry the operation.");

                var collection = new Collection { Items = new List<Item>() };

                collection.Items.Add(new Item
                {
                    Data = new
                    {
                        resourceName,
                        applicationName,
                        queueManager.Server,
                        queueManager.Channel,
                        queueManager.Port,
                        queueManager.Manager,
                        queueManager.Description
                    }
                });

                collection.Template = GetTemplates(new List<string> { "_CommonScripts", "QueueManagerDetails" });
                return Response_Ok(collection);
            }
            catch (Exception err)
            {
                var errorMessage = $"There is a problem to show the details about the resource: '{resourceName}'.\r\n{err.Message}";
                LogError(errorMessage, err);
                return Response_InternalServerError("500", "Exception", errorMessage);
            }
        }

        /// <summary>
        /// Returns messages from a queue as a file transfer item; identifier carries URL-encoded
        /// JSON with the message identifiers and an encoding. The queue manager is resolved before
        /// the category check, so an unknown application fails for every category.
        /// </summary>
        public ApiCollection DownloadMessages(string resourceName, string categoryName, string applicationName, string identifier)
        {
            if (!IsAuthenticated()) { return Response_Unauthorized(); }

            try
            {
                var collection = new Collection { Items = new List<Item>() };

                StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);
                var settingsModel = (RemoteConfigurationSettingsModel)Core.RefreshToLatestVersion(ReadFromSettingsFileJson<RemoteConfigurationSettingsModel>());
                var queueManager = TryGetQueueManagerOrThrow(applicationName, settingsModel);

                // For a non-queue category no transfer is built and this stays null.
                Gallerel.Libraries.Models.Generic.File.Transfer fileTransfer = null;
                
                if (IsWebSphereMqCategoryName(categoryName))
                {
                    // Raw backslashes are doubled before decoding so that JSON parsing reads each
                    // one as a literal backslash instead of an escape; for example a\b becomes
                    // a\\b, which deserializes back to a\b.
                    identifier = UrlEncodedToString(identifier.Replace(@"\", @"\\"));

                    var properties = JsonConvert.DeserializeObject<MessageProperties>(identifier) ?? throw new Exception("download properties is empty");
                    fileTransfer = MQHelper.ActionGetFile(queueManager, resourceName, properties.Identifiers, properties.Encoding);
                }
                
                collection.Items.AddIfNotNull(new Item { Data = fileTransfer });
                return Response_Ok(collection);
            }
            catch (Exception ex)
            {
                // The message uses identifier as it stands when the failure happened, so it may
                // already be decoded.
                var message = $"Failed to download message '{identifier}'";
                _log.Error(message, ex);
                return Response_Exception(ex, message);
            }
        }

        /// <summary>
        /// Returns the first queue manager whose Name matches applicationName through
        /// Strings.Compare; no match throws, and each caller turns that into its own error
        /// response.
        /// </summary>
        private static QueueManager TryGetQueueManagerOrThrow(string applicationName, RemoteConfigurationSettingsModel settingsModel)
        {
            var queueManager = settingsModel.QueueManagers.FirstOrDefault(qm => Strings.Compare(qm.Name, applicationName, false)) 
                ?? throw new Exception("Could not find a queue manager name that match the configured queue managers");
            return queueManager;
        }

        /// <summary>
        /// Purges all messages in the queue.
        /// </summary>
        /// <param name="resourceName">Name of the queue.</param>
        /// <param name="categoryName">Category of the queue</param>
        /// <param name="applicationName">Queue Manager name</param>
        /// <returns></returns>
        public ApiCollection Purge(string resourceName, string categoryName, string applicationName)
        {
            // Validation works on its own copies of the arguments, so the values are decoded again
            // below before use.
            var possibleErrorResult = ValidateArgsAndConnection(resourceName, categoryName, applicationName);

            if (possibleErrorResult != null)
            {
                return possibleErrorResult;
            }

            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            // A fresh correlation id goes into every log line of this purge, tying the
            // information, debug and error entries of one request together.
            var correlationId = System.Guid.NewGuid();
            LogInformation($"CorrelationId: {correlationId}, Purge IBM MQ queue '{resourceName}' of Category '{categoryName}' on server (Application) '{applicationName}'.");

            var timer = new System.Diagnostics.Stopwatch();
            timer.Start();

            var executedActionMessage = new ExecutedActionMessage();

            try
            {
                // Settings are re-read and refreshed for each purge, then handed to MQHelper.Purge
                // with the decoded queue and application names.
                MQHelper.Purge(
                    (RemoteConfigurationSettingsModel)Core.RefreshToLatestVersion(
                        ReadFromSettingsFileJson<RemoteConfigurationSettingsModel>()),
                    resourceName,
                    applicationName);

                executedActionMessage.Message = $"Successfully purged queue '{resourceName}'";
                executedActionMessage.StatusOk = true;

                // Elapsed time is logged on success only when debug output is enabled, because
                // LogDebug checks EnableDebugOutput.
                LogDebug($"CorrelationId: {correlationId}, Time to Execute {timer.Elapsed.TotalMilliseconds} ms");
            }
            catch (Exception err)
            {
                executedActionMessage.Message = $"Action failed for resource '{resourceName}'.\r\n" + err.Message;
                executedActionMessage.StatusOk = false;
                LogError($"CorrelationId: {correlationId}, {executedActionMessage.Message}, Time to Execute {timer.Elapsed.TotalMilliseconds} ms", err);
            }

            timer.Stop();

            var collection = new Collection { Items = new List<Item>() };
            collection.Items.Add(new Item { Data = executedActionMessage });

            // Both outcomes return HTTP OK; the client tells them apart by the template and by
            // StatusOk in the item.
            if (executedActionMessage.StatusOk)
            {
                collection.Template = GetTemplate("Execute");
            }
            else
            {
                collection.Template = GetTemplate("Exception");
            }

            return Response_Ok(collection);
        }

        public ApiCollection ListMessages(string resourceName, string categoryName, string applicationName, string tab, int page)
        {
            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            try
            {
                // Page numbers start at 1; zero or negative values are clamped to the first page,
                // so page -3 shows page 1.
                if (page <= 0)
                {
                    page = 1;
                }

                var collection = new Collection { Items = new List<Item>() };

                // Only "Local Queue" is listed, matching the catalogue in GetActions; the other
                // queue types get a "400" bad-category response.
                if (Gallerel.Libraries.Common.Generic.Strings.Compare(categoryName, "Local Queue", true))
                {
                    var settingsModel = (RemoteConfigurationSettingsModel)Core.RefreshToLatestVersion(ReadFromSettingsFileJson<RemoteConfigurationSettingsModel>());

                    // The page size is fixed at 10, and the clamped page number is passed to
                    // MQHelper.ActionListMessages.
                    collection.Items.Add(new Item
                    {
                        Data = MQHelper.ActionListMessages(settingsModel, resourceName, categoryName, applicationName, 10, page)
                    });

                    collection.Template = GetTemplates(new List<string> { "_CommonScripts", "ListMessages" });
                    return Response_Ok_WithEtag(collection);
                }

                return Response_InternalServerError("400", "Bad Category", $"The Category '{categoryName}'. Did not match any of the Categories that have implemented ListMessages");
            }
            catch (Exception err)
            {
                // Failures are rendered as an Error item in the Exception template with an OK HTTP
                // status, so the page shows the message rather than a transport error.
                var errorMessage = new Error { Message = $"Failed to list the messages in queue '{resourceName}'. Error: \r\n\"{err.Message}." + $"\"\r\n Please review the diagnostics file", Title = "Action failed" };
                LogError(errorMessage.Message, err);

                var collection = new Collection { Items = new List<Item> { new Item { Data = errorMessage } }, Template = GetTemplate("Exception") };
                return Response_Ok(collection);
            }
        }

        /// <summary>
        /// Turns a URL-encoded time span into text for TimeSpan parsing. Null, empty or whitespace
        /// input becomes "0.00:00:00", which TimeSpan.Parse reads as zero. Otherwise Flurl removes
        /// percent escapes, and the false argument keeps a plus sign as a plus instead of a space.
        /// </summary>
        internal static string UrlEncodedToTimeSpan(string encodedString)
        {
            if (string.IsNullOrWhiteSpace(encodedString))
                return "0.00:00:00";

            return Flurl.Url.Decode(encodedString, false);
        }

        /// <summary>
        /// Maps each short template name to an embedded .html resource under this assembly's
        /// Templates folder, so "ListMessages" becomes the Templates.ListMessages.html resource.
        /// All of them are loaded together in list order.
        /// </summary>
        private static Template GetTemplates(List<string> names)
        {
            return EmbeddedResources.GetTemplates(names.Select(n => $"Gallerel.MonitoringAgent.IBMMQ.Templates.{n}.html").ToList(), Assembly.GetAssembly(typeof(ServiceApi)));
        }

        /// <summary>
        /// Single-template form of GetTemplates, using the same resource naming.
        /// </summary>
        private static Template GetTemplate(string name)
        {
            return EmbeddedResources.GetTemplate($"Gallerel.MonitoringAgent.IBMMQ.Templates.{name}.html", Assembly.GetAssembly(typeof(ServiceApi)));
        }

        /// <summary>
        /// True for the five queue categories that support queue actions; other categories, such as
        /// "Queue Manager", fall through to each caller's bad-category response.
        /// </summary>
        private static bool IsWebSphereMqCategoryName(string categoryName)
        {
            return Strings.Compare(categoryName, "Alias Queue", true) ||
                    Strings.Compare(categoryName, "Cluster Queue", true) ||
                    Strings.Compare(categoryName, "Local Queue", true) ||
                    Strings.Compare(categoryName, "Model Queue", true) ||
                    Strings.Compare(categoryName, "Remote Queue", true);
        }

        /// <summary>
        /// Casts the settings to ExtendedServiceSettings, so the host must supply that type or
        /// construction throws an InvalidCastException.
        /// </summary>
        public ServiceApi(string version, ref Gallerel.Libraries.Api.ApiConnection apiConnection, string currentUser, ref Libraries.Service.Contracts.IServiceSettings settings)
            : base(version, ref apiConnection, currentUser, ref settings, typeof(ServiceApi))
        {
            _settings = (ExtendedServiceSettings)settings;

            // New GUID keys per instance; because the fields are static, a new instance moves all
            // instances onto the new keys.
            _configurationCacheKey = Guid.NewGuid().ToString();
            _sourceCacheKey = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Debug lines are suppressed unless EnableDebugOutput is set in the current settings,
        /// which SaveConfiguration can change at run time.
        /// </summary>
        protected void LogDebug(string msg)
        {
            if (_settings.EnableDebugOutput)
            {
                Log(msg, Gallerel.Libraries.Models.Generic.Diagnostics.LogLevel.DEBUG);
            }
        }

        /// <summary>
        /// Returns the monitored inventory: ten category definitions plus applications and
        /// resources gathered live from the enabled queue managers. The built source is cached
        /// under _sourceCacheKey for DefaultCacheTime, so repeated calls within that window do not
        /// reconnect. Failures are logged and rethrown rather than turned into a response.
        /// </summary>
        public override Source Source()
        {
            if (!IsAuthenticated()) { return Source_Unauthorized(); }

            try
            {
                var cacheHandler = new Cache();
                var source = (Source)cacheHandler.Get(_sourceCacheKey);

                if (source == null)
                {
                    source = new Source
                    {
                        Extensions = SourceExtensions.None,
                        Categories = new List<Category>
                        {
                            CategoriesHelper.CreateCategoryWebSphereMqManager(),
                            CategoriesHelper.CreateCategoryWebSphereMqQueue(),
                            CategoriesHelper.CreateCategoryWebSphereMqAliasQueue(),
                            CategoriesHelper.CreateCategoryWebSphereMqTopic(),
                            CategoriesHelper.CreateCategoryWebSphereMqListener(),
                            CategoriesHelper.CreateCategoryWebSphereMqChannel(),
                            CategoriesHelper.CreateCategoryWebSphereMqClientConnection(),
                            CategoriesHelper.CreateCategoryWebSphereMqClusterQueue(),
                            CategoriesHelper.CreateCategoryWebSphereMqModelQueue(),
                            CategoriesHelper.CreateCategoryWebSphereMqRemoteQueue()
                        }
                    };

                    // The settings are read from file and refreshed before polling, so the poll
                    // uses the saved queue managers, filters and thresholds.
                    var settingsModel = (RemoteConfigurationSettingsModel)Core.RefreshToLatestVersion(ReadFromSettingsFileJson<RemoteConfigurationSettingsModel>());

                    // Blocks on the async gather, so this returns only after every queue manager
                    // has either answered or reached its timeout.
                    var resource = GetResources(settingsModel, _settings.EnableDebugOutput).Result;
                    source.Applications = resource.Applications;
                    source.Resources = resource.Resources;

                    // Saving settings clears only the configuration entry, so a cached source
                    // keeps the earlier inventory until this entry expires.
                    cacheHandler.Add(_sourceCacheKey, source, Gallerel.Libraries.Api.Extensions.CachePriority.Default, _settings.DefaultCacheTime);
                }

                return Source_Ok_WithEtag(source);
            }
            catch (Exception err)
            {
                LogError("Problem to get Source", err);
                throw;
            }
        }

        /// <summary>
        /// Polls the enabled queue managers concurrently and merges their resources. Application
        /// ids are numbered from 1 in the order the enabled queue managers appear. The second pass
        /// repeats that numbering, so both loops must keep the same filter and order for the ids to
        /// line up. A configured specific queue with no matching queue-category resource in its
        /// application gets a placeholder resource.
        /// </summary>
        private async Task<ResourceApplication> GetResources(SettingsModel settingsModel, bool enableDebugOutput)
        {
            var applications = new List<Application>();
            var resources = new List<Resource>();
            var queueTasks = new List<Task<List<Resource>>>();

            int applicationId = 0;
            foreach (var item in settingsModel.QueueManagers.Where(qm => qm.Enabled))
            {
                applicationId++;
                applications.Add(new Application { ApplicationId = applicationId, Name = item.Name });
                // Each poll task starts as soon as it is created, and the list order matches the
                // application ids.
                queueTasks.Add(AsyncConnectAndGetResources(settingsModel, applicationId, item));
            }
            // Wait for all the tasks to finish.
            await Task.WhenAll(queueTasks);


            // Now when all tasks are done, add results
            foreach (var task in queueTasks)
            {
                // Results are appended in application order, not completion order, because the
                // task list keeps the order the tasks were started in.
                resources.AddRange(task.Result);
            }


            // Reset so the second pass assigns the same ids as the first.
            applicationId = 0;
            foreach (var queueManager in settingsModel.QueueManagers.Where(qm => qm.Enabled))
            {
                applicationId++;

                foreach (var specificQueue in queueManager.SpecificQueues)
                {
                    // Only queue categories count as a match, so a channel or topic sharing a
                    // specific queue's name does not hide a missing queue.
                    if (!resources.Any(r => (r.CategoryId == MessageQueueCategories.WebSphereMqAliasQueue ||
                                             r.CategoryId == MessageQueueCategories.WebSphereMqClusterQueue ||
                                             r.CategoryId == MessageQueueCategories.WebSphereMqLocalQueue ||
                                             r.CategoryId == MessageQueueCategories.WebSphereMqModelQueue ||
                                             r.CategoryId == MessageQueueCategories.WebSphereMqRemoteQueue) &&
                                             r.ApplicationId == applicationId &&
                                             Strings.Compare(r.Name, specificQueue.Name, true)))
                    {
                        // A missing specific queue is reported as an unavailable local queue
                        // whatever its real type, as its log text warns the user.
                        resources.Add(new Resource
                        {
                            ApplicationId = applicationId,
                            CategoryId = MessageQueueCategories.WebSphereMqLocalQueue,
                            Name = specificQueue.Name,
                            StatusCode = ResourceStatusCode.Unavailable,
                            LogText = $"This queue no longer exists or cannot be accessed with the current credentials. Note that the queue category assigned by the system may be misleading for this type of error."
                        });
                    }
                }
            }


            return new ResourceApplication { Resources = resources, Applications = applications };
        }

        /// <summary>
        /// Runs one queue manager poll on a worker with a per-manager timeout, and turns a timeout
        /// into a single unavailable queue manager resource.
        /// </summary>
        private Task<List<Resource>> AsyncConnectAndGetResources(SettingsModel settingsModel, int applicationId, QueueManager queueManager)
        {
            // PollTimeout, in seconds, is clamped to the range 5 to 600: 2 becomes 5, 900 becomes
            // 600, and 30 stays 30.
            var timeout = queueManager.PollTimeout;
            if (timeout < 5) timeout = 5;
            if (timeout > 600) timeout = 600; // Max 10 minutes

            // Inside the task, application 1 starts at once and application 3 waits 2000 ms, so
            // queue managers are contacted a second apart; this wait happens before the timeout
            // clock below starts.
            return Task<List<Resource>>.Factory.StartNew(() =>
            {
                // Stagger Async calls, do not call IBM MQ at the same time.
                Thread.Sleep((applicationId - 1) * 1000);

                var cts = new CancellationTokenSource();
                // The token goes to the inner poll, whose loops check it and throw once cts.Cancel
                // runs after a timeout.
                var token = cts.Token; // doNotDelete!

                Exception lastError = null;
                
                // The inner task does the actual polling, and the outer task only waits on it, so
                // the outer task stops waiting after the clamped timeout even if the inner work is
                // still running.
                var task = System.Threading.Tasks.Task.Run(() => ConnectToQueueManagerAndGetData(settingsModel, applicationId, queueManager, ref lastError, token), token);
                {
                    // Completed in time: returns whatever the poll collected, which may already
                    // include error statuses.
                    if (task.Wait(TimeSpan.FromSeconds(timeout)))
                        return task.Result;

                    // Requests cancellation so the inner loops stop at their next token check.
                    cts.Cancel();

                    // Computed only for the log line below, as true when the configured server
                    // equals this machine's name.
                    bool useCCDT = queueManager.Server == Environment.MachineName;
                    LogError($"Timeout to get information from Queue manager name, channel name : queueManagerName='{queueManager.Manager}', channelInfo='string.Empty, useXAClient='{false}, useSSL='{queueManager.UseSSL}, useCCDT='{useCCDT}, port='{queueManager.Port}', channelName='{queueManager.Channel}', hostName='{queueManager.Server}', userName='{(queueManager.AuthenticationEnabled ? queueManager.Username : string.Empty)}'");
                    
                    // The resource text uses lastError's message when one is set, and otherwise
                    // names the queue manager, server, channel and timeout.
                    var text = lastError != null ? lastError.Message : $"Failed to evaluate Queue Manager '{queueManager.Manager}' on Server '{queueManager.Server}', Name='{queueManager.Name}', Channel '{queueManager.Channel}', Timeout after '{timeout}' seconds.";
                    var errorResource = new Resource
                    {
                        CategoryId = MessageQueueCategories.WebSphereMqQueueManager,
                        ApplicationId = applicationId,
                        Name = queueManager.Manager,
                        StatusCode = ResourceStatusCode.Unavailable,
                        LogText = text
                    };

                    try
                    {
                        // Attaches a fault-only continuation that reads the exception, so a later
                        // failure of the abandoned task is observed rather than left unobserved.
                        task.ContinueWith(t => t.Exception, TaskContinuationOptions.OnlyOnFaulted);
                    }
                    catch
                    {

                    }

                    // On timeout this single resource is all that is returned for the application;
                    // anything the inner poll had collected is dropped.
                    return new List<Resource> { errorResource };
                }
            });
        }

        /// <summary>
        /// Connects to one queue manager and collects resources in a fixed order: the queue manager
        /// itself, then channels, listeners, queues and topics. The queue manager resource starts
        /// with status Null and becomes Unavailable with a log text when a step throws. Resources
        /// gathered before the failure stay in the list. A cancellation from the token surfaces as
        /// an exception and is handled the same way.
        /// </summary>
        private List<Resource> ConnectToQueueManagerAndGetData(SettingsModel settingsModel, int applicationId, QueueManager queueManager, ref Exception lastError,
         CancellationToken token)
        {
            List<Resource> resources = new List<Resource>();

            var queueManagerResource = new Resource
            {
                CategoryId = MessageQueueCategories.WebSphereMqQueueManager,
                ApplicationId = applicationId,
                Name = queueManager.Manager,
                StatusCode = ResourceStatusCode.Null
            };

            resources.Add(queueManagerResource);

            using (var mqHandler = new Gallerel.Libraries.IBM.MQ.MQHandler())
            {
                try
                {
                    // Allows up to three connection attempts here, against one in the edit form.
                    MQHelper.ConnectToQueueManager(queueManager, mqHandler, ref token, 3);

                    ChannelsResources(applicationId, queueManager, resources, mqHandler, token, _settings.EnableDebugOutput);

                    ListenersResources(applicationId, queueManager, resources, mqHandler, token, _settings.EnableDebugOutput);

                    Queues_TopicsResources(settingsModel, applicationId, queueManager, resources, mqHandler, token, _settings.EnableDebugOutput);

                    // Disconnect runs only after all three collections succeed; the using block
                    // disposes the handler in every case.
                    mqHandler.Disconnect();
                }
                catch (IBM.WMQ.MQException mqerr)
                {
                    // MQRC_UNKNOWN_OBJECT_NAME is not treated as a failure: the queue manager
                    // keeps status Null and nothing is logged.
                    if (mqerr.ReasonCode != MQC.MQRC_UNKNOWN_OBJECT_NAME)
                    {
                        queueManagerResource.LogText = $"Failed to evaluate Queue Manager '{queueManager.Manager}' on Server '{queueManager.Server}', Name='{queueManager.Name}', Channel='{queueManager.Channel}', MQException: '{ mqerr.Message}'.";
                        queueManagerResource.StatusCode = ResourceStatusCode.Unavailable;

                        LogError(queueManagerResource.LogText, mqerr);
                    }
                }
                catch (Exception error)
                {
                    queueManagerResource.StatusCode = ResourceStatusCode.Unavailable;
                    queueManagerResource.LogText = $"Failed to evaluate Queue Manager '{queueManager.Manager}' on Server '{queueManager.Server}', Name='{queueManager.Name}', Channel='{queueManager.Channel}', Exception: '{error.Message}'.";

                    LogError(queueManagerResource.LogText, error);
                }

                // Pauses 100 ms before the handler is disposed, on success and failure alike.
                Thread.Sleep(100);
            }

            return resources;
        }

        /// <summary>
        /// Adds queue and topic resources and grades each one. Queues are processed in name order:
        /// excluded names are skipped, clashing names get a suffix, and a status is then chosen by
        /// type. Remote queues get no checks, alias queues are checked for their base object and
        /// inhibit flags, and a local queue with both get and put inhibited is a warning. All other
        /// queues go through depth, quota and message-age evaluation. Topics follow in the order
        /// returned and are checked for put inhibit and subscriptions. A cancelled token throws
        /// from either loop.
        /// </summary>
        private void Queues_TopicsResources(SettingsModel settingsModel, int applicationId, QueueManager queueManager, List<Resource> resources,
            Gallerel.Libraries.IBM.MQ.MQHandler mQHandler, CancellationToken token, bool enableDebugOutput)
        {
            // Null results from the handler become empty lists, so the loops below need no null
            // checks.
            var queues = mQHandler.GetQueues(4, queueManager.FilterSystemEnabled) ?? new List<Gallerel.Libraries.IBM.MQ.Models.QueueInformation>();
            var topics = mQHandler.GetTopics(queueManager.FilterSystemEnabled) ?? new List<Topic>();

            foreach (var queue in queues.OrderBy(q => q.Name))
            {
                if (token.IsCancellationRequested) token.ThrowIfCancellationRequested();

                // Any enabled exclude filter whose regular expression matches the name, ignoring
                // case, removes the queue from monitoring; a filter ^SYSTEM\. would skip
                // SYSTEM.DEFAULT.LOCAL.QUEUE.
                if (!queueManager.ExcludeFilters.Where(f => f.Enabled).Any(f => Regex.IsMatch(queue.Name, f.Filter, RegexOptions.IgnoreCase)))
                {
                    var resource = new Resource
                    {
                        ApplicationId = applicationId,
                        Name = queue.Name,
                        Description = queue.Description,
                        StatusCode = ResourceStatusCode.Null
                    };

                    // Queue types other than these five leave CategoryId at its default value.
                    if (queue.QueueType == Gallerel.Libraries.IBM.MQ.Models.QueueType.Local) resource.CategoryId = MessageQueueCategories.WebSphereMqLocalQueue;
                    else if (queue.QueueType == Gallerel.Libraries.IBM.MQ.Models.QueueType.Alias) resource.CategoryId = MessageQueueCategories.WebSphereMqAliasQueue;
                    else if (queue.QueueType == Gallerel.Libraries.IBM.MQ.Models.QueueType.Cluster) resource.CategoryId = MessageQueueCategories.WebSphereMqClusterQueue;
                    else if (queue.QueueType == Gallerel.Libraries.IBM.MQ.Models.QueueType.Remote) resource.CategoryId = MessageQueueCategories.WebSphereMqRemoteQueue;
                    else if (queue.QueueType == Gallerel.Libraries.IBM.MQ.Models.QueueType.Model) resource.CategoryId = MessageQueueCategories.WebSphereMqModelQueue;
                    
                    // The name is made unique, ignoring case, against every non-topic resource
                    // already added, including channels, listeners and the queue manager itself; a
                    // clash adds a suffix such as " [1]".
                    var uniqueName = GetUniqueNameAndCount(resources.Where(r => r.CategoryId != MessageQueueCategories.WebSphereMqTopic).Select(r => r.Name), queue.Name, out int nameCount);

                    if (uniqueName != null)
                    {
                        // Appended directly to the queue's own description, with no separator in
                        // between.
                        resource.Description += $"Original name is: {queue.Name}. The [{nameCount}] at the end is to handle the fact that Resources in Gallerel are unique by case ignored names";
                        resource.Name = uniqueName;
                    }

                    resources.Add(resource);

                    // Remote queues stay at status Null with no further checks.
                    if (queue.QueueType != Gallerel.Libraries.IBM.MQ.Models.QueueType.Remote)
                    {
                        if (queue.QueueType == Gallerel.Libraries.IBM.MQ.Models.QueueType.Alias)
                        {
                            if (queue.Properties != null)
                            {
                                // Alias properties are cast to AliasQueueProperties to reach the
                                // base object's name and type.
                                var baseQueueName = ((Gallerel.Libraries.IBM.MQ.Models.AliasQueueProperties)queue.Properties).BaseQueueName;
                                // A blank base name is a warning, and the log text says whether
                                // the missing base is a queue or a topic.
                                if (string.IsNullOrWhiteSpace(baseQueueName))
                                {
                                    resource.StatusCode = ResourceStatusCode.Warning;
                                    if (((Gallerel.Libraries.IBM.MQ.Models.AliasQueueProperties)queue.Properties).BaseQueueType == Gallerel.Libraries.IBM.MQ.Models.BaseQueueTypeEnum.Queue)
                                    {
                                        resource.LogText = "Missing base object of queue type";
                                    }
                                    else
                                    {
                                        resource.LogText = "Missing base object of topic type";
                                    }
                                }
                                else
                                {
                                    // Trimmed so that padded names compare equal; the candidate
                                    // names below are trimmed too.
                                    baseQueueName = baseQueueName.Trim();

                                    var Found = false;
                                    var FoundTopic = false;
                                    var ErrMessage = $"An invalid configuration has been detected, or there is an access rights issue. The base queue '{baseQueueName}' no longer exists or cannot be accessed";
                                    if (((Gallerel.Libraries.IBM.MQ.Models.AliasQueueProperties)queue.Properties).BaseQueueType == Gallerel.Libraries.IBM.MQ.Models.BaseQueueTypeEnum.Queue)
                                    {
                                        // A base queue counts as found only if it is a local,
                                        // remote or cluster queue; an alias or model queue with
                                        // that name does not satisfy it.
                                        Found = queues.Any(q => q.Name.Trim().Compare(baseQueueName) && (q.QueueType == Gallerel.Libraries.IBM.MQ.Models.QueueType.Local || q.QueueType == Gallerel.Libraries.IBM.MQ.Models.QueueType.Remote || q.QueueType == Gallerel.Libraries.IBM.MQ.Models.QueueType.Cluster));
                                    }
                                    else
                                    {
                                        // For a topic base, the error text is switched to name a
                                        // topic.
                                        FoundTopic = topics.Any(t => t.Name.Trim().Compare(baseQueueName));
                                        ErrMessage = $"An invalid configuration has been detected, or there is an access rights issue. The base topic '{baseQueueName}' no longer exists or cannot be accessed";
                                    }

                                    // On this path the status is still Null, so a base object that
                                    // was not found becomes an Error with the text chosen above.
                                    if (!(Found | FoundTopic) && resource.StatusCode == ResourceStatusCode.Null)
                                    {
                                        resource.StatusCode = ResourceStatusCode.Error;
                                        resource.LogText = ErrMessage;
                                    }
                                }

                                // The inhibit warning applies only if nothing worse was found, so
                                // a missing base object keeps its Error text.
                                if (!queue.Properties.AllowGetMessages &&
                                    !queue.Properties.AllowPutMessages &&
                                    resource.StatusCode == ResourceStatusCode.Null)
                                {
                                    resource.StatusCode = ResourceStatusCode.Warning;
                                    resource.LogText = $"Inhibited - The Alias queue is not operational";
                                }
                            }
                            else
                            {
                                // Without properties the alias cannot be assessed and is marked
                                // Unavailable.
                                resource.StatusCode = ResourceStatusCode.Unavailable;
                                resource.LogText = $"The system cannot retrieve properties and, hence, cannot determine the queue's state.";
                            }
                        }
                        else if (queue.QueueType == Gallerel.Libraries.IBM.MQ.Models.QueueType.Local && queue.Properties != null && !queue.Properties.AllowGetMessages && !queue.Properties.AllowPutMessages)
                        {
                            // A local queue with both gets and puts inhibited is a warning and
                            // skips threshold evaluation; with only one of them inhibited it goes
                            // on to evaluation.
                            resource.StatusCode = ResourceStatusCode.Warning;
                            resource.LogText = $"Inhibited - The queue is not operational";
                        }
                        else
                        {
                            try
                            {
                                // Specific queue settings are matched to the queue name through
                                // Strings.Compare; without a match the queue manager's thresholds
                                // apply.
                                var specificQueue = queueManager.SpecificQueues.FirstOrDefault(q => Strings.Compare(queue.Name, q.Name, false));
                                QuotaTimeLimit quotaTimeLimit = specificQueue ?? /* Set default quota like within queueManager */ (QuotaTimeLimit)queueManager;

                                if (specificQueue != null)
                                {
                                    // The specific queue's description is used alone when the
                                    // queue has none, and otherwise added on a new line.
                                    if (string.IsNullOrWhiteSpace(resource.Description))
                                    {
                                        resource.Description = specificQueue.Description;
                                    }
                                    else
                                    {
                                        resource.Description += "\r\n" + specificQueue.Description;
                                    }
                                }

                                try
                                {
                                    // Depth stays 0 when the evaluation type is None, because
                                    // QueueDepth is then never called.
                                    var numberOfMessagesInQueue = 0;
                                    // message evaluations
                                    if (quotaTimeLimit.EvaluationType != Models.Settings.EvaluationType.None)
                                    {
                                        numberOfMessagesInQueue = mQHandler.QueueDepth(queue.Name);

                                        if (quotaTimeLimit.EvaluationType == EvaluationType.Fixed || quotaTimeLimit.EvaluationType == EvaluationType.ComesFirst)
                                        {
                                            // Check limits and set status accordingly
                                            if (quotaTimeLimit.ErrorLimit >= 0 && numberOfMessagesInQueue > quotaTimeLimit.ErrorLimit)
                                            {
                                                // In the limit checks, a negative limit disables
                                                // that check. Example: ErrorLimit 100, WarningLimit
                                                // 50 and depth 75 give a warning, and evaluation
                                                // goes on. Depth 150 gives an error, and continue
                                                // moves to the next queue, skipping the quota and
                                                // age checks.
                                                resource.LogText = $"Number of messages on the queue exceeds the error limit threshold of {quotaTimeLimit.ErrorLimit}";
                                                resource.StatusCode = ResourceStatusCode.Error;
                                                continue; // Then we are done !
                                            }
                                            else if (quotaTimeLimit.WarningLimit >= 0 && numberOfMessagesInQueue > quotaTimeLimit.WarningLimit)
                                            {
                                                resource.LogText = $"Number of messages on the queue exceeds the warning limit threshold of {quotaTimeLimit.WarningLimit}";
                                                resource.StatusCode = ResourceStatusCode.Warning;
                                                // Continue, for date evaluations
                                            }
                                        }

                                        if (quotaTimeLimit.EvaluationType == EvaluationType.Percent || quotaTimeLimit.EvaluationType == EvaluationType.ComesFirst)
                                        {
                                            // Check quota and set status accordingly
                                            if (queue.Properties != null && ((Gallerel.Libraries.IBM.MQ.Models.LocalQueueProperties)queue.Properties).MaxDepth.HasValue)
                                            {
                                                // The quota check needs the queue's MaxDepth and is
                                                // skipped without it; a quota of zero or less
                                                // disables that check. Usage 85 against ErrorQuota
                                                // 80 is an error that ends the evaluation, and usage
                                                // 60 against WarningQuota 50 is a warning. With
                                                // ComesFirst, the limit checks above run first, then
                                                // these.
                                                var usagePercentage = MQHelper.GetUsagePercentage(numberOfMessagesInQueue, ((Gallerel.Libraries.IBM.MQ.Models.LocalQueueProperties)queue.Properties).MaxDepth.Value);

                                                if (quotaTimeLimit.ErrorQuota > 0 &&
                                                    usagePercentage > quotaTimeLimit.ErrorQuota)
                                                {
                                                    resource.LogText = $"Number of messages on the queue exceeds the error quota threshold of {quotaTimeLimit.ErrorQuota}%";
                                                    resource.StatusCode = ResourceStatusCode.Error;
                                                    continue; // Then we are done !
                                                }
                                                else if (quotaTimeLimit.WarningQuota > 0 &&
                                                    usagePercentage > quotaTimeLimit.WarningQuota)
                                                {
                                                    resource.LogText = $"Number of messages on the queue exceeds the warning quota threshold of {quotaTimeLimit.WarningQuota}%";
                                                    resource.StatusCode = ResourceStatusCode.Warning;
                                                    // Continue, for date evaluations
                                                }
                                            }
                                        }
                                    }

                                    // Age is checked only on queues that allow gets, and only when
                                    // the evaluation type is None or the depth read above is
                                    // positive.
                                    if (queue.Properties.AllowGetMessages)
                                    {
                                        // Now, evaluate age from Put Timestamp of the 1st object.
                                        if (quotaTimeLimit.EvaluationType == Models.Settings.EvaluationType.None ||
                                            numberOfMessagesInQueue > 0)
                                        {
                                            // MinValue marks a missing timestamp and skips both
                                            // age checks.
                                            var firstTimeStampUtc = DateTime.MinValue;

                                            try
                                            {
                                                // Writes the queue name to trace output before
                                                // browsing.
                                                Trace.WriteLine(queue.Name);

                                                // Exposes the underlying MQQueueManager that
                                                // PeekMessage needs for its browse.
                                                var advancedQueueManager = mQHandler.AdvancedQueueManager();

                                                // Browse Queue for 1st message (MQOPEN with MQOO_BROWSE)
                                                var mqMessage = PeekMessage(advancedQueueManager, queue.Name, enableDebugOutput);

                                                // An empty queue resets the status and log text,
                                                // which clears any warning left by the depth or
                                                // quota checks, then moves on to the next queue.
                                                if (mqMessage == null)
                                                {
                                                    // 2033 - MQRC_NO_MSG_AVAILABLE - Cannot peek the message from the queue.
                                                    resource.StatusCode = ResourceStatusCode.Null; // Reset the status code
                                                    resource.LogText = string.Empty; // Reset the log text
                                                    continue; // Then we are done !
                                                }

                                                // PutDateTime is compared against UtcNow, so it is
                                                // treated as UTC and converted to local time only
                                                // for display.
                                                firstTimeStampUtc = mqMessage.PutDateTime;

                                                if (firstTimeStampUtc != DateTime.MinValue)
                                                {
                                                    // Check against DateTimeUtc First
                                                    var tooOldDateTime = DateTime.UtcNow.Subtract(quotaTimeLimit.ErrorTimeSpan);
                                                    // Age error: the first message is older than
                                                    // ErrorTimeSpan. Example: a one-hour ErrorTimeSpan
                                                    // and a message put 90 minutes ago give an Error and
                                                    // end this queue's evaluation.
                                                    if (firstTimeStampUtc < tooOldDateTime)
                                                    {
                                                        resource.StatusCode = ResourceStatusCode.Error;
                                                        resource.LogText = $"1st message on queue arrived at '{DateTimes.ToFormattedDateTime(firstTimeStampUtc.ToLocalTime(), settingsModel.CultureInfo)}' and is older than error threshold {TimeSpans.ToReadableString(quotaTimeLimit.ErrorTimeSpan)}";
                                                        continue; // Then we are done !
                                                    }
                                                }

                                                if (firstTimeStampUtc != DateTime.MinValue)
                                                {
                                                    var warningDateTime = DateTime.UtcNow.Subtract(quotaTimeLimit.WarningTimeSpan);
                                                    // Age warning: with a 30-minute WarningTimeSpan, a
                                                    // message put 45 minutes ago is a warning, and its
                                                    // text replaces any depth or quota warning text.
                                                    if (firstTimeStampUtc < warningDateTime)
                                                    {
                                                        resource.StatusCode = ResourceStatusCode.Warning;
                                                        resource.LogText = $"1st message on queue arrived at '{DateTimes.ToFormattedDateTime(firstTimeStampUtc.ToLocalTime(), settingsModel.CultureInfo)}' and is older than warning threshold {TimeSpans.ToReadableString(quotaTimeLimit.WarningTimeSpan)}";
                                                    }
                                                }
                                            }
                                            catch (MQException err)
                                            {
                                                // No message available is the empty-queue case and
                                                // resets the status as the null peek does; any other
                                                // reason code marks the queue as Error with the MQ
                                                // message.
                                                if (err.ReasonCode == MQC.MQRC_NO_MSG_AVAILABLE)
                                                {
                                                    // Normal behavior
                                                    resource.StatusCode = ResourceStatusCode.Null;
                                                    resource.LogText = string.Empty;
                                                }
                                                else
                                                {
                                                    resource.StatusCode = ResourceStatusCode.Error;
                                                    resource.LogText = err.Message;
                                                    continue; // Handled, Then we are done !
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception err)
                                {
                                    // Any other failure while evaluating marks this queue as
                                    // Error, and the loop goes on with the next queue.
                                    LogError("Problem evaluating queue", err);
                                    resource.StatusCode = ResourceStatusCode.Error;
                                    resource.LogText = err.Message;
                                }
                            }
                            catch
                            {
                                // ignored
                            }
                        }
                    }
                }
            }

            // Topics are not sorted, unlike queues, and go through the same exclude filters.
            foreach (var topic in topics)
            {
                if (token.IsCancellationRequested) token.ThrowIfCancellationRequested();

                if (!queueManager.ExcludeFilters.Where(f => f.Enabled).Any(f => Regex.IsMatch(topic.Name, f.Filter, RegexOptions.IgnoreCase)))
                {
                    var resource = new Resource
                    {
                        ApplicationId = applicationId,
                        CategoryId =  MessageQueueCategories.WebSphereMqTopic,
                        Name = topic.Name,
                        Description = topic.Description,
                        StatusCode = ResourceStatusCode.Null
                    };

                    // Topic names are made unique only against other topics, so a topic may share
                    // a name with a queue; the note replaces the description here instead of
                    // appending to it.
                    var uniqueName = GetUniqueNameAndCount(resources.Where(r => r.CategoryId == MessageQueueCategories.WebSphereMqTopic).Select(r => r.Name), topic.Name, out int nameCount);
                    if (uniqueName != null)
                    {
                        resource.Description = $"Original name is: {topic.Name}. The [{nameCount}] at the end is to handle the fact that Resources in Gallerel are unique by case ignored names";
                        resource.Name = uniqueName;
                    }

                    resources.Add(resource);

                    // A topic that does not allow puts is a warning, provided nothing was found
                    // before.
                    if (!topic.Properties.AllowPutMessages && resource.StatusCode == ResourceStatusCode.Null)
                    {
                        resource.StatusCode = ResourceStatusCode.Warning;
                        resource.LogText = "Put is inhibited, the topic is not operational";
                    }

                    // With zero subscriptions the status becomes Warning only if it is still Null,
                    // and the text is appended after ". " so a put-inhibit message is kept. With
                    // both problems the text reads "Put is inhibited, the topic is not
                    // operational. Configuration error, ...".
                    if (topic.Properties.SubscriptionCount == 0)
                    {
                        if (resource.StatusCode == ResourceStatusCode.Null) resource.StatusCode = ResourceStatusCode.Warning;
                        if (!string.IsNullOrWhiteSpace(resource.LogText)) resource.LogText += ". ";
                        resource.LogText += "Configuration error, there are no subscriptions, the topic is not operational";
                    }
                }
            }
        }

        /// <summary>
        /// Adds one resource per listener in name order after the exclude filters; a running
        /// listener gets status Null, and any other gets an Error with "Not running".
        /// </summary>
        private static void ListenersResources(int applicationId, QueueManager queueManager, List<Resource> resources,
            Gallerel.Libraries.IBM.MQ.MQHandler mQHandler, CancellationToken token, bool enableDebugOutput)
        {
            foreach (var listener in mQHandler.GetListeners(queueManager.FilterSystemEnabled).OrderBy(l => l.Name))
            {
                if (token.IsCancellationRequested) token.ThrowIfCancellationRequested();

                if (!queueManager.ExcludeFilters.Where(f => f.Enabled).Any(f => Regex.IsMatch(listener.Name, f.Filter, RegexOptions.IgnoreCase)))
                {
                    var resource = new Resource { ApplicationId = applicationId, CategoryId = MessageQueueCategories.WebSphereMqListener, Name = listener.Name, Description = listener.Description };

                    if (listener.IsRunning) resource.StatusCode = ResourceStatusCode.Null;
                    else
                    {
                        resource.StatusCode = ResourceStatusCode.Error;
                        resource.LogText = "Not running";
                    }

                    resources.Add(resource);
                }
            }
        }

        /// <summary>
        /// Adds channel resources in name order after the exclude filters. Client connection
        /// channels get their own category and all others the channel category. Stopped, Paused and
        /// Retrying are errors, and any other status is Null.
        /// </summary>
        private static void ChannelsResources(int applicationId, QueueManager queueManager, List<Resource> resources,
            Gallerel.Libraries.IBM.MQ.MQHandler mQHandler, CancellationToken token, bool enableDebugOutput)
        {
            foreach (var channel in mQHandler.GetChannels(queueManager.FilterSystemEnabled).OrderBy(l => l.Name))
            {
                if (token.IsCancellationRequested) token.ThrowIfCancellationRequested();

                if (!queueManager.ExcludeFilters.Where(f => f.Enabled).Any(f => Regex.IsMatch(channel.Name, f.Filter, RegexOptions.IgnoreCase)))
                {
                    var resource = new Resource { ApplicationId = applicationId, Name = channel.Name };

                    if (channel.ChannelType == Gallerel.Libraries.IBM.MQ.Models.ChannelType.ClientConnection)
                    {
                        resource.CategoryId = MessageQueueCategories.WebSphereMqClientConnection;
                    }
                    else
                    {
                        resource.CategoryId = MessageQueueCategories.WebSphereMqChannel;
                    }

                    if (channel.Status == Gallerel.Libraries.IBM.MQ.Models.ChannelInformationStatus.Stopped)
                    {
                        resource.StatusCode = ResourceStatusCode.Error;
                        resource.LogText = "Stopped";
                    }
                    else if (channel.Status == Gallerel.Libraries.IBM.MQ.Models.ChannelInformationStatus.Paused)
                    {
                        resource.StatusCode = ResourceStatusCode.Error;
                        resource.LogText = "Paused";
                    }
                    else if (channel.Status == Gallerel.Libraries.IBM.MQ.Models.ChannelInformationStatus.Retrying)
                    {
                        resource.StatusCode = ResourceStatusCode.Error;
                        resource.LogText = "Retrying";
                    }
                    else
                    {
                        resource.StatusCode = ResourceStatusCode.Null;
                    }

                    resources.Add(resource);
                }
            }
        }

        /// <summary>
        /// Browses the first message on a queue without removing it, returning the message or null
        /// when the queue is empty. The queue is opened for browse and fails if the queue manager
        /// is quiescing. Once opened it is closed in every case.
        /// </summary>
        public MQMessage PeekMessage(MQQueueManager queueManager, string queueName, bool enableDebugOutput)
        {
            // Expiry and persistence are set on the receiving message object before the get fills
            // it.
            var r = new MQMessage { Expiry = 10000, Persistence = MQC.MQPER_NOT_PERSISTENT };
            var options = new MQGetMessageOptions();

            var queue = queueManager.AccessQueue(queueName, MQC.MQOO_BROWSE + MQC.MQOO_FAIL_IF_QUIESCING);

            try
            {
                // BROWSE_FIRST positions the browse cursor at the head of the queue, so each call
                // reads the oldest available message.
                options.Options = MQC.MQGMO_BROWSE_FIRST;

                queue.Get(r, options);
            }
            catch (MQException ex)
            {
                // Only the no-message reason becomes null; other MQ failures propagate to the
                // caller, whose MQException handler marks the queue as Error.
                if (ex.ReasonCode == MQC.MQRC_NO_MSG_AVAILABLE)
                {
                    r = null;
                }
                else
                {
                    throw;
                }
            }
            finally
            {
                // Ensure queue closed
                queue.Close();
            }

            return r;
        }

        /// <summary>
        /// Finds the lowest suffix count that makes resourceName unique among the names in result,
        /// comparing without case. It returns null with nameCount 0 when the plain name is free,
        /// and otherwise the suffixed name. Example: with "Q1" and "q1 [1]" present, count 0
        /// clashes with "Q1", count 1 clashes with "q1 [1]", and count 2 is free, so "Q1 [2]" is
        /// returned with nameCount 2.
        /// </summary>
        private static string GetUniqueNameAndCount(IEnumerable<string> result, string resourceName, out int nameCount)
        {
            var cnt = 0;
            // result is enumerated again for each candidate count.
            while (result.Any(r => String.Compare(r, resourceName + AppendCount(cnt), true) == 0))
            {
                cnt++;
            }
            nameCount = cnt;

            if (cnt > 0)
                return $"{resourceName} [{cnt}]";

            return null;
        }

        /// <summary>
        /// Count 0 means no suffix; a positive count gives " [n]" with a leading space, matching
        /// the format GetUniqueNameAndCount returns.
        /// </summary>
        private static string AppendCount(int cnt)
        {
            if (cnt > 0) return $" [{cnt}]";
            else return string.Empty;
        }

        /// <summary>
        /// Returns the configuration collection, from cache when present; any exception becomes a
        /// bare "500" with empty title and message.
        /// </summary>
        public override ApiCollection Configuration()
        {
            try
            {
                if (!IsAuthenticated()) { return Response_Unauthorized(); }
                return Response_Ok_WithEtag(GetCollectionConfiguration());
            }
            catch
            {
                return Response_InternalServerError("500", string.Empty, string.Empty);
            }
        }

        /// <summary>
        /// Saves a configuration posted as JSON. Protected strings arrive encrypted and are
        /// decrypted while reading, mirroring the encryption GetCollectionConfiguration applies
        /// when serializing. An invalid configuration is rejected with its validation errors, and
        /// nothing is written. On success the response is the freshly rebuilt configuration.
        /// </summary>
        public override ApiCollection SaveConfiguration(string settings)
        {
            try
            {
                if (!IsAuthenticated()) { return Response_Unauthorized(); }

                var settingsModel = (SettingsModel)Core.RefreshToLatestVersion(JsonToSettings<RemoteConfigurationSettingsModel>(settings, ProtectedStringConverterSettings.Decrypt));

                if (!settingsModel.IsValidConfiguration(out var errors))
                    return Response_BadRequest("400", "Error in configuration detected", "Correct the configuration to be able to save", errors);

                // Must run before GetCollectionConfiguration below; otherwise that call could
                // return the cached old configuration.
                SaveSettingsAndClearCache(settingsModel);

                return Response_Ok(GetCollectionConfiguration());
            }
            catch (Exception err)
            {
                return Response_InternalServerError("500", $"Error while saving settings", err.ToString());
            }
        }

        /// <summary>
        /// Updates the in-memory settings, writes the file, then removes the cached configuration
        /// so the next read rebuilds it from the new file.
        /// </summary>
        private void SaveSettingsAndClearCache(SettingsModel settingsModel)
        {
            UpdateServiceSettingsFromModel(ref _settings, settingsModel);
            WriteToSettingsFileJson(settingsModel);
            new Cache().Remove(_configurationCacheKey);
        }

        /// <summary>
        /// Copies debug, environment and culture from the model; other service settings, such as
        /// DefaultCacheTime, keep their values.
        /// </summary>
        public static void UpdateServiceSettingsFromModel(ref ExtendedServiceSettings settings, SettingsModel settingsModel)
        {
            settings.EnableDebugOutput = settingsModel.Debug;
            settings.Environment = settingsModel.Environment;
            settings.CultureInfo = settingsModel.CultureInfo;
        }

        /// <summary>
        /// Directory of the executing assembly, taken from its CodeBase URI; unescaping turns
        /// escapes such as %20 back into spaces before the directory part is taken.
        /// </summary>
        public static string AssemblyDirectory
        {
            get
            {
                UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                string path = Uri.UnescapeDataString(uri.Path);
                return System.IO.Path.GetDirectoryName(path);
            }
        }

        /// <summary>
        /// Creates or updates the threshold settings of one queue under its queue manager and
        /// writes the file. An existing entry, matched by name with case counted, is overwritten in
        /// full; a missing one is added and the list re-sorted by name. Time spans go through
        /// TimeSpan.Parse, so a badly formatted value throws and returns a "500" before the file is
        /// written.
        /// </summary>
        public ApiCollection SaveSpecificQueue(string resourceName, string categoryName, string applicationName, string data)
        {
            if (!IsAuthenticated()) { return Response_Unauthorized(); }

            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            try
            {
                var configData = JsonConvert.DeserializeObject<QueueThresholdsConfigData>(data);

                var collection = new Collection { Items = new List<Item>() };

                if (Strings.Compare(categoryName, "Local Queue", true) ||
                    Strings.Compare(categoryName, "Alias Queue", true) ||
                    Strings.Compare(categoryName, "Cluster Queue", true) ||
                    Strings.Compare(categoryName, "Remote Queue", true) ||
                    Strings.Compare(categoryName, "Model Queue", true))
                {
                    var settingsModel = (RemoteConfigurationSettingsModel)
                        Core.RefreshToLatestVersion(ReadFromSettingsFileJson<RemoteConfigurationSettingsModel>());

                    // An application name that MQHelper.GetQueueManager cannot resolve leads to a
                    // "400" response naming the missing broker.
                    var queueManager = MQHelper.GetQueueManager(settingsModel, applicationName);
                    if (queueManager != null)
                    {
                        var specificQueue = queueManager.SpecificQueues.FirstOrDefault(q => string.Compare(q.Name, resourceName, false) == 0);

                        if (specificQueue != null)
                        {
                            specificQueue.Description = configData.Description;
                            specificQueue.WarningTimeSpan = TimeSpan.Parse(configData.WarningTimeSpan);
                            specificQueue.ErrorTimeSpan = TimeSpan.Parse(configData.ErrorTimeSpan);
                            specificQueue.WarningLimit = configData.WarningLimit;
                            specificQueue.ErrorLimit = configData.ErrorLimit;
                            specificQueue.EvaluationType = configData.EvaluationType;
                            specificQueue.WarningQuota = configData.WarningQuota;
                            specificQueue.ErrorQuota = configData.ErrorQuota;
                            SaveConfigToFile(settingsModel);
                        }
                        else
                        {
                            // Create a queue with custom threshold setting if not found.
                            queueManager.SpecificQueues.Add(new SpecificQueue
                            {
                                Name = resourceName,
                                Description = configData.Description,
                                WarningTimeSpan = TimeSpan.Parse(configData.WarningTimeSpan),
                                ErrorTimeSpan = TimeSpan.Parse(configData.ErrorTimeSpan),
                                WarningLimit = configData.WarningLimit,
                                ErrorLimit = configData.ErrorLimit,
                                EvaluationType = configData.EvaluationType,
                                ErrorQuota = configData.ErrorQuota,
                                WarningQuota = configData.WarningQuota
                            });
                            // Keeps the specific queues in name order in the saved file.
                            queueManager.SpecificQueues = queueManager.SpecificQueues.OrderBy(sq => sq.Name).ToList();
                            SaveConfigToFile(settingsModel);
                        }

                        var executedActionMessage = new ExecutedActionMessage { StatusOk = true };
                        collection.Items.Add(new Item { Data = executedActionMessage });
                        return Response_Ok(collection);
                    }

                    return Response_InternalServerError("400", "Bad Category", $"Can not find a broker with the name: '{applicationName}'.");
                }

                return Response_InternalServerError("400", "Bad Category", $"The Category '{categoryName}' does not match any of the Categories implementing the Edit Queue Thresholds action");
            }
            catch (Exception err)
            {
                return Response_InternalServerError("500", "Exception", $"Failed to save '{categoryName}' configuration '{resourceName}'.\r\n{err.Message}");
            }
        }

        /// <summary>
        /// Writes the settings and clears the cached configuration; being static, it leaves
        /// _settings unchanged, unlike SaveSettingsAndClearCache.
        /// </summary>
        private static void SaveConfigToFile(SettingsModel settingsModel)
        {
            WriteToSettingsFileJson(settingsModel);
            new Cache().Remove(_configurationCacheKey);
        }

        /// <summary>
        /// Builds the configuration response, serving it from cache when an entry exists under
        /// _configurationCacheKey. On a miss the settings are read and refreshed. Queue managers,
        /// specific queues and exclude filters are sorted in place by name or filter text. The
        /// model is then serialized with protected strings encrypted, paired with the JSON schema,
        /// and cached for DefaultCacheTime.
        /// </summary>
        private Collection GetCollectionConfiguration()
        {
            // Get configuration from cache if possible
            var cacheHandler = new Cache();
            var remoteConfigurationCollection = (RemoteConfiguration)cacheHandler.Get(_configurationCacheKey);

            if (remoteConfigurationCollection == null)
            {
                remoteConfigurationCollection = new RemoteConfiguration();

                var settingsModel = (RemoteConfigurationSettingsModel)Core.RefreshToLatestVersion(ReadFromSettingsFileJson<RemoteConfigurationSettingsModel>());

                if (settingsModel.QueueManagers != null && settingsModel.QueueManagers.Count > 0)
                {
                    if (settingsModel.QueueManagers.Count > 1)
                        settingsModel.QueueManagers.Sort((a, b) => a.Name.CompareTo(b.Name));

                    foreach (var qm in settingsModel.QueueManagers)
                    {
                        if (qm.SpecificQueues != null && qm.SpecificQueues.Count > 1)
                            qm.SpecificQueues.Sort((a, b) => a.Name.CompareTo(b.Name));

                        if (qm.ExcludeFilters != null && qm.ExcludeFilters.Count > 1)
                            qm.ExcludeFilters.Sort((a, b) => a.Filter.CompareTo(b.Filter));
                    }
                }

                remoteConfigurationCollection.Settings = SettingsToJson(settingsModel, Formatting.None, ProtectedStringConverterSettings.Encrypt);
                remoteConfigurationCollection.Schema = RemoteConfigJsonHelper.GetSchema();

                // Add configuration to cache
                cacheHandler.Add(_configurationCacheKey, remoteConfigurationCollection, Gallerel.Libraries.Api.Extensions.CachePriority.Default, _settings.DefaultCacheTime);
            }

            return CreateCollection_SingleOk(remoteConfigurationCollection);
        }

        /// <summary>
        /// Delegates to the base export, typed with SettingsModel.
        /// </summary>
        public override ApiCollection ExportConfiguration()
        {
            return ExportConfiguration<SettingsModel>();
        }

        /// <summary>
        /// Removes the cached configuration before importing, so the next configuration read
        /// reflects the import.
        /// </summary>
        public override ApiCollection ImportConfiguration(string settings)
        {
            // Clear configuration from cache
            var cacheHandler = new Cache();
            cacheHandler.Remove(_configurationCacheKey);

            return ImportConfiguration<SettingsModel>(settings);
        }
        #region DateTime Formatting (Obsolete)

        /// <summary>
        /// Formats a date and time with the culture named in settings, falling back to the current
        /// culture when the name is null or not a known culture; DateTime.ToString with a format
        /// provider uses the general "G" pattern.
        /// </summary>
        public static string GetCultureDateTimeFormat(string settingsCultureInfo, DateTime dateTime)
        {
            var cultureInfo = System.Globalization.CultureInfo.CurrentCulture;
            try
            {
                cultureInfo = new System.Globalization.CultureInfo(settingsCultureInfo);
            }
            catch
            {
                // ignored
            }

            return dateTime.ToString(cultureInfo.DateTimeFormat);
        }
        #endregion
    }
}
