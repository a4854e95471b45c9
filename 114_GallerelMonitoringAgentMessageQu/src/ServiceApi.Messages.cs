/*
 * Serves the message-level actions of the message-queue monitoring agent: downloading messages,
 * loading a message for repair, listing messages, and routing edit and save requests. Each public
 * action first cleans the URL-encoded route values with StandardUrlEncoded, then branches on the
 * category name to ActiveMQ, MSMQ or Service Bus helpers. Most actions also load
 * RemoteConfigurationSettingsModel from the settings file on every call. Results are wrapped as
 * the Data of Items in a Collection and returned through the Response_* builders, and caught
 * exceptions become error responses, mostly with logging. The dead-letter and scheduled listings
 * reuse ListMessages with a fixed tab, and private helpers resolve resubmit flags, embedded HTML
 * templates and evaluation-type choices.
 */
using Azure.Messaging.ServiceBus;
using log4net;
using Newtonsoft.Json;
using Gallerel.Libraries.Common.Assemblies;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.ServiceContracts;
using Gallerel.Libraries.Models.Generic.Api;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.File;
using Gallerel.Libraries.Service;
using Gallerel.MonitoringAgent.MessageQueue.ActiveMQ;
using Gallerel.MonitoringAgent.MessageQueue.ActiveMQ.Helpers;
using Gallerel.MonitoringAgent.MessageQueue.ActiveMQ.Models.ViewModels;
using Gallerel.MonitoringAgent.MessageQueue.Base.Contracts;
using Gallerel.MonitoringAgent.MessageQueue.Base.Models.Settings;
using Gallerel.MonitoringAgent.MessageQueue.Models.Downloads;
using Gallerel.MonitoringAgent.MessageQueue.Models.Settings;
using Gallerel.MonitoringAgent.MessageQueue.MSMQ;
using Gallerel.MonitoringAgent.MessageQueue.MSMQ.Helpers;
using Gallerel.MonitoringAgent.MessageQueue.MSMQ.Models;
using Gallerel.MonitoringAgent.MessageQueue.MSMQ.Models.Settings;
using Gallerel.MonitoringAgent.MessageQueue.ServiceBus;
using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Exceptions;
using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Helpers;
using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models;
using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.Data;
using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.Settings;
using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ServiceModel.Web;
using System.Text.RegularExpressions;

namespace Gallerel.MonitoringAgent.MessageQueue
{
    /// <summary>
    ///     Service API for the Message Queue Monitoringagent
    /// </summary>
    public partial class ServiceApi : MonitoringAgentServiceApiBase, IMessageQueueContract, IMonitorAgentService, IBaseContract
    {
        /// <summary>
        ///     Downloads the message.
        /// </summary>
        /// <param name="resourceName">Name of the resource.</param>
        /// <param name="categoryName">Name of the category.</param>
        /// <param name="applicationName">Name of the application.</param>
        /// <param name="identifier">The identifier.</param>
        /// <returns>ApiCollection.</returns>
        public ApiCollection DownloadMessage(string resourceName, string categoryName, string applicationName,
            string identifier)
        {
            // Backslashes are doubled before URL decoding and JSON parsing, so a literal backslash
            // in the identifier is read as a backslash by the JSON reader rather than as the start
            // of an escape sequence. For example, a\b becomes a\\b, which deserializes back to
            // a\b. This step and the parsing below sit before the try block, so their exceptions
            // reach the caller instead of the error response.
            identifier = identifier.Replace("\\", "\\\\");

            // The identifier route value is a URL-encoded JSON object. It carries the encoding,
            // formatter name, tab and the real message identifier.
            var properties =
                JsonConvert.DeserializeObject<DownloadProperties>(
                    UrlEncodedToString(identifier));

            var encoding = properties.Encoding;
            var formatterName = properties.FormatterName;
            // The parameter is overwritten with the inner identifier. The error message in the
            // catch therefore names the message rather than the whole JSON text.
            identifier = properties.Identifier;
            var tab = properties.Tab;

            try
            {
                // Clean up parameters from URL - encoding
                StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

                var settings = ReadFromSettingsFileJson<RemoteConfigurationSettingsModel>();

                // Stays null when the category is neither ActiveMQ nor MSMQ. In that case the
                // response still contains one item, and its Data is null.
                Transfer transfer = null;

                if (Strings.Compare(categoryName, "ActiveMQ Queue", true))
                {
                    // An empty identifier means the whole queue is requested. It is packed as a
                    // zip, and the empty list asks for no particular messages.
                    if (string.IsNullOrWhiteSpace(identifier))
                        transfer = ActionGetAllFilesAsZip(settings, resourceName, applicationName,
                            new List<string>(), encoding);
                    else
                        transfer = ActionGetFile(settings, resourceName, applicationName, identifier, encoding);
                }
                else
                if (Strings.Compare(categoryName, "MSMQ Private Queue", true) ||
                         Strings.Compare(categoryName, "MSMQ Public Queue", true) ||
                         Strings.Compare(categoryName, "MSMQ System Queue", true) ||
                         Strings.Compare(categoryName, "MSMQ Journal Queue", true)
                )
                {
                    // Maps the display names of the two MSMQ system dead-letter queues to their
                    // system queue paths. Any other name is left unchanged.
                    resourceName = resourceName switch
                    {
                        "Transactional dead-letter" => @"System$;DEADXACT",
                        "Dead-letter" => @"System$;DEADLETTER",
                        _ => resourceName
                    };
                    // Defaults to plain messages. For journal queues, the call below may change it
                    // through the ref argument.
                    var msmqType = MsmqType.Message;

                    // Applies only when the name ends in Journal$ and the category is the journal
                    // category. The journal details are read from the full name before the regex
                    // shortens it.
                    if (resourceName.EndsWith("Journal$") && Strings.Compare(categoryName, "MSMQ Journal Queue"))
                    {
                        GetMSMQJournalDetailsFromResourceName(resourceName, applicationName, ref msmqType);
                        // Removes each match of one non-slash character, word characters, an
                        // underscore and word characters ending in $. For example, x\q_Journal$
                        // loses \q_Journal$ and becomes x.
                        resourceName = Regex.Replace(resourceName, @"([^\/](\w+)_(\w+\$))", string.Empty);
                    }

                    // The MSMQ settings entry is matched with plain == on the application name. If
                    // nothing matches, the helper receives null.
                    if (string.IsNullOrWhiteSpace(identifier))
                        transfer = MSMQHelper.ActionGetAllFilesAsZip(
                            settings.MSMQs.FirstOrDefault(l => l.Name == applicationName), resourceName, categoryName,
                            applicationName, identifier, encoding, formatterName, tab, msmqType);
                    else
                        transfer = MSMQHelper.ActionGetFile(
                            settings.MSMQs.FirstOrDefault(l => l.Name == applicationName), resourceName, categoryName,
                            applicationName, identifier, encoding, formatterName, tab, msmqType);
                }

                // The download result is returned as the single item of a new collection.
                var collection = new Collection {Items = new List<Item>()};

                collection.Items.Add(new Item {Data = transfer});

                return Response_Ok(collection);
            }
            catch (Exception exception)
            {
                // By this point identifier holds the value taken from the decoded properties, not
                // the raw route value.
                var errorMsg = "Failed to download message '" + identifier + "'";

                LogError(errorMsg, exception);

                return Response_Exception(exception, errorMsg, "500");
            }
        }


        /// <summary>
        ///     Repairs the message = send it back.
        /// </summary>
        /// <param name="resourceName">Name of the resource.</param>
        /// <param name="categoryName">Name of the category.</param>
        /// <param name="identifier">The identifier.</param>
        /// <param name="applicationName">Name of application to be able to connect.</param>
        /// <returns>ApiCollection.</returns>
        public ApiCollection RepairMessage(string resourceName, string categoryName, string applicationName,
            string identifier)
        {
            // Loads the message chosen for resubmission and returns a repair view model for it.
            // Every failure inside is reported with one generic message.
            try
            {
                // Checked before any decoding, so an empty or whitespace identifier returns 400
                // without touching configuration.
                if (string.IsNullOrWhiteSpace(identifier))
                    return Response_BadRequest("400", "Bad Request",
                        "The provided message information should not be empty", null);

                var collection = new Collection { Items = new List<Item>() };

                // Clean up parameters from URL - encoding
                StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

                // Doubled before URL decoding and JSON parsing, the same as in DownloadMessage, so
                // backslashes in the identifier survive deserialization.
                identifier = identifier.Replace("\\", "\\\\");

                var settings = ReadFromSettingsFileJson<RemoteConfigurationSettingsModel>();


                if (Strings.Compare(categoryName, "Service Bus Queue", true) ||
                    Strings.Compare(categoryName, "Service Bus Topic Subscription", true))
                {
                    // A non-null response means the Service Bus settings for the application could
                    // not be resolved. That response is returned unchanged.
                    var response = TryLocateServiceBusOptions(applicationName, out var topicName, out var subscriptionName, out var namespaceName, out var sbOption);
                    if (response != null)
                        return response;

                    // Unknown JSON members are ignored, so extra fields sent by the client do not
                    // make deserialization fail.
                    var properties =
                        JsonConvert.DeserializeObject<EditMessageProperties>(
                            UrlEncodedToString(identifier), new JsonSerializerSettings {MissingMemberHandling = MissingMemberHandling.Ignore});

                    // resourceName reaching here is the queue name or topic/subscription name.
                    var entity = resourceName;
                    // Stays null for a plain queue. For a topic subscription, the resource name is
                    // split into topic and subscription, and the topic becomes the entity.
                    string subscription = null;

                    if (Strings.Compare(categoryName, "Service Bus Topic Subscription", true))
                    {
                        ServiceBusHelper.GetTopicSubscriptionPathName(resourceName, out var tName, out var sName);
                        entity = tName;
                        subscription = sName;
                    }
                
                    var messages = new List<ServiceBusReceivedMessage>();

                    ServiceBusReceiver receiver = null;

                    try
                    {
                        // The queue type, such as the dead-letter sub-queue, is taken from the tab
                        // in the decoded properties, so the receiver reads from the same view the
                        // user is looking at.
                        receiver = NewServiceBusHelper.CreateMessageReceiverForSubscriptionType(sbOption, namespaceName, ServiceBusHelper.GetQueueTypeFromTabName(properties.Tab), entity, subscription, 500);
                
                        // Reads the messages that match the identifiers, starting from the first
                        // identifier. An empty identifier list throws here and ends in the generic
                        // catch.
                        messages = NewServiceBusHelper.ReadServiceBusReceivedMessages(
                            receiver, 
                            properties.Identifiers,
                            false,
                            1,
                            properties.Identifiers.First()
                        );
                    }
                    finally
                    {
                        // Runs even when creating the receiver or reading fails. It blocks on the
                        // asynchronous dispose so the connection is released before the method
                        // continues, and the null check covers a receiver that was never created.
                        receiver?.DisposeAsync().GetAwaiter().GetResult();
                    }

                    // Only the first message found is shown. If none was found, First throws,
                    // which produces the "may already have been consumed or deleted" response. The
                    // dead-letter flag is true only when the tab maps to the dead-letter type.
                    var viewModel =
                        new ServiceBus.Models.ViewModels.RepairMessageViewModel(new ServiceBus.Models.Data.ServiceBusMessage(messages.First(),
                        ServiceBusHelper.GetQueueTypeFromTabName(properties.Tab) ==
                               ServiceBusResourceMessageType.DeadLetter))
                        {
                            // Taken from the per-entity Service Bus configuration, so the view
                            // knows whether the original message is removed when it is
                            // resubmitted.
                            DeleteOnResubmit = GetDeleteMessageOnResubmit(sbOption, namespaceName, entity, subscription)
                        };

                    collection.Items.Add(new Item {Data = viewModel});
                }
                else
                if (Strings.Compare(categoryName, "ActiveMQ Queue", true))
                {
                    // The ActiveMQ path uses only the first identifier from the decoded properties
                    // to fetch the message.
                    var properties =
                        JsonConvert.DeserializeObject<MessageToManageProperties>(
                            UrlEncodedToString(identifier), new JsonSerializerSettings {MissingMemberHandling = MissingMemberHandling.Ignore});

                    // Wraps the first queue message returned for that identifier. An empty result
                    // throws and is reported by the catch below.
                    var viewModel =
                        new ActiveMQ.Models.ViewModels.RepairMessageViewModel(ActiveMQHelper.GetQueueMessages(
                                GetActiveMQOption(settings, applicationName), resourceName, properties.Identifiers[0])
                            .First());

                    collection.Items.Add(new Item {Data = viewModel});
                }

                // Categories that match neither branch still get an OK response with an empty
                // collection.
                return Response_Ok(collection);
            }
            catch (Exception exception)
            {
                // The same text is logged and returned for every failure in both branches, whether
                // the message was missing, the JSON was malformed or the connection failed.
                const string errorMsgLog =
                    "There is a problem finding the message to repair. It may already have been consumed or deleted. Refresh the list.";

                LogError(errorMsgLog, exception);

                // Present a friendlier message to the user
                return Response_InternalServerError("400", "Error",
                    errorMsgLog + ". Please review the diagnostics files for additional information or contact the System Administrator", null);
            }
        }

        /// <summary>
        /// Returns true only when a configured entry for this namespace explicitly enables deleting
        /// the original message on resubmit.
        /// </summary>
        private static bool GetDeleteMessageOnResubmit(ServiceBusOption sbOption, string namespaceName, string entityName, string subscriptionName = null)
        {
            // With a subscription name, the topic is looked up by topic name together with
            // namespace name.
            if (!string.IsNullOrWhiteSpace(subscriptionName))
            {
                var filteredTopic = sbOption.SpecificTopics.FirstOrDefault(q => Strings.Compare(q.TopicName, entityName) && Strings.Compare(q.ServiceBusName, namespaceName));
                if (filteredTopic != null)
                {
                    var filteredSubscription = filteredTopic.SpecificTopicSubscriptions.FirstOrDefault(s => Strings.Compare(s.SubscriptionName, subscriptionName));
                    // The comparison with true turns a missing subscription entry into false.
                    return filteredSubscription?.DeleteMessageOnResubmit == true;
                }
            }

            // Reached for queues, and also for subscriptions whose topic has no configured entry.
            // In that second case the topic name is looked up among the configured queues.
            var filteredQueue = sbOption.SpecificQueues.FirstOrDefault(q => Strings.Compare(q.QueueName, entityName) && Strings.Compare(q.ServiceBusName, namespaceName));
            return filteredQueue != null && filteredQueue.DeleteMessageOnResubmit;
        }

        /// <summary>
        ///     List messages in Queue
        /// </summary>
        /// <param name="resourceName">Name of the resource.</param>
        /// <param name="categoryName">Name of the category.</param>
        /// <param name="applicationName">Application Name</param>
        /// <param name="tab">The tab.</param>
        /// <param name="page">The page.</param>
        /// <param name="numberOfItems">Max items.</param>
        /// <param name="reload">If we should re-load listing.</param>
        /// <param name="startPeekFrom">MessageID to start peek from.</param>
        /// <returns>ApiCollection.</returns>
        public ApiCollection ListMessages(string resourceName, string categoryName, string applicationName,
            string tab, int page, int numberOfItems, bool reload, long startPeekFrom)
        {
            // Clean up parameters from URL - encoding
            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            // Loaded outside the try, so a failure to read the settings file is not turned into
            // one of the error responses below.
            var settings = ReadFromSettingsFileJson<RemoteConfigurationSettingsModel>();

            try
            {
                var collection = new Collection {Items = new List<Item>()};
                // Page numbers start at 1, so 0 is treated as the first page.
                page = page == 0 ? 1 : page;

                // For ActiveMQ a page size of zero or less defaults to 25.
                if (Strings.Compare(categoryName, "ActiveMQ Queue", true))
                    return ActiveMQ_ListMessages(resourceName, applicationName, page,
                        numberOfItems <= 0 ? 25 : numberOfItems, settings, collection);


                if (Strings.Compare(categoryName, "MSMQ Private Queue", true) ||
                         Strings.Compare(categoryName, "MSMQ Public Queue", true) ||
                         Strings.Compare(categoryName, "MSMQ System Queue", true) ||
                         Strings.Compare(categoryName, "MSMQ Journal Queue", true)
                )
                {
                    // MSMQ uses the same default page size of 25 when the requested size is zero
                    // or less.
                    numberOfItems = numberOfItems <= 0 ? 25 : numberOfItems;

                    var msmqType = MsmqType.Message;

                    if (resourceName.EndsWith("Journal$") && Strings.Compare(categoryName, "MSMQ Journal Queue"))
                    {
                        GetMSMQJournalDetailsFromResourceName(resourceName, applicationName, ref msmqType);
                        resourceName = Regex.Replace(resourceName, @"([^\/](\w+)_(\w+\$))", string.Empty);
                        // Journal queues default to the journal tab when the caller gave no tab.
                        if (string.IsNullOrEmpty(tab))
                            tab = "journal";
                    }
                    
                    // Unlike DownloadMessage, this lookup uses Strings.Compare with its flag set.
                    var msmqOption =
                        settings.MSMQs.FirstOrDefault(l => Strings.Compare(l.Name, applicationName, true));

                    // An unmatched application name is reported as a configuration error before
                    // any queue access.
                    if (msmqOption == null)
                        return Response_InternalServerError("400", "Bad Configuration",
                            $"There is a problem matching a configuration for  Application with name: '{applicationName}'",
                            null);

                    collection.Items.Add(new Item
                    {
                        Data = MSMQHelper.ActionListMessages(msmqOption, categoryName,
                            resourceName, applicationName, numberOfItems, page, tab, msmqType)
                    });

                    // The common scripts and the MSMQ listing template are attached so the client
                    // can render the result.
                    collection.Template = GetTemplates(new List<string>
                     {
                       "_CommonScripts", "MSMQListMessages"
                    });

                    return Response_Ok_WithEtag(collection);
                }

                if (Strings.Compare(categoryName, "Service Bus Queue", true))
                {
                    // A page size below 25 is raised to 25 only when no peek start is given. For
                    // example, 10 with startPeekFrom 0 becomes 25, 10 with startPeekFrom 42 stays
                    // 10, and 50 stays 50.
                    return GetPaginatedMessages(resourceName, null,
                        applicationName, tab, page, numberOfItems < 25 && startPeekFrom <= 0 ? 25 : numberOfItems, startPeekFrom);
                }

                if (Strings.Compare(categoryName, "Service Bus Topic Subscription", true))
                {
                    // The combined resource name is split into topic and subscription, and both
                    // are passed on to the paged listing.
                    ServiceBusHelper.GetTopicSubscriptionPathName(resourceName, out var topicName, out var subscriptionName);

                    return GetPaginatedMessages(topicName, subscriptionName,
                        applicationName, tab, page, numberOfItems < 25 && startPeekFrom <= 0 ? 25 : numberOfItems, startPeekFrom);
                }

                // Reached when no branch above returned, that is, for any category without a
                // listing implementation.
                return Response_InternalServerError("400", "Bad Category",
                    $"The Category '{categoryName}' does not match any of the Categories implementing Action ListMessages",
                    null);
            }
            catch (UnauthorizedAccessException exception)
            {
                // These catch blocks run from the most specific to the most general, so an access
                // error and a Service Bus bad request each get their own response before the
                // general handler.
                const string errorText = "Unauthorized";

                LogError(errorText, exception);

                return Response_InternalServerError("500", errorText,
                    $"There is a problem to list messages on entity: '{resourceName}'. Please review the diagnostics files for additional information or contact the System Administrator", null);
            }
            catch (ServiceBusBadRequestException exception)
            {
                // The exception text is passed to the client, and nothing is logged for this case.
                return Response_BadRequest("400", "Bad Request",
                    $"Unable to list messages on entity: '{resourceName}'. {exception.Message}", null);
            }
            catch (Exception exception)
            {
                var exceptionMessage = $"There is a problem to list messages on Service Bus entity: '{resourceName}', Application: '{applicationName}', Category: '{categoryName}', Error message: {exception.Message}";

                // A disabled topic or subscription is recognized by its exact message text. It is
                // replaced with a user-facing instruction and is not logged.
                if (exception.Message == ServiceBusHelper.DISABLEDTOPIC_SUBSCRIPTION_MESSAGE)
                    exceptionMessage = "You cannot list messages because the Topic/Subscription is disabled. Please re-enable it first and retry the operation.";
                else
                    LogError(exceptionMessage, exception);

                return Response_InternalServerError("500", string.Empty, exceptionMessage + ". Please review the diagnostics files for additional information or contact the System Administrator", null);
            }
        }

        /// <summary>
        ///     List Messages on Deadletter
        /// </summary>
        /// <param name="resourceName">Name of the resource.</param>
        /// <param name="categoryName">Name of the category.</param>
        /// <param name="applicationName">Application Name</param>
        /// <returns>ApiCollection.</returns>
        public ApiCollection ListMessagesDeadLetter(string resourceName, string categoryName, string applicationName)
        {
            // Page 0 becomes page 1 and size 0 becomes the default 25 inside ListMessages. Reload
            // is true and there is no peek start.
            return ListMessages(resourceName, categoryName, applicationName, "DeadLetter", 0, 0, true, 0);
        }

        /// <summary>
        ///     List Messages on Scheduled
        /// </summary>
        /// <param name="resourceName">Name of the resource.</param>
        /// <param name="categoryName">Name of the category.</param>
        /// <param name="applicationName">Application Name</param>
        /// <returns>ApiCollection.</returns>
        public ApiCollection ListMessagesScheduled(string resourceName, string categoryName, string applicationName)
        {
            // Same defaults as the dead-letter listing, but with the Scheduled tab.
            return ListMessages(resourceName, categoryName, applicationName, "Scheduled", 0, 0, true, 0);
        }

        /// <summary>
        ///     Edits the queue settings.
        /// </summary>
        /// <param name="resourceName">Name of the resource.</param>
        /// <param name="categoryName">Name of the category.</param>
        /// <param name="applicationName"></param>
        /// <returns>ApiCollection.</returns>
        public ApiCollection Edit(string resourceName, string categoryName, string applicationName)
        {
            // Clean up parameters from URL - encoding
            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            // Dispatches to the edit view for each supported category. Service Bus Topic and
            // AnypointMQ Queue are accepted here but not in the listing methods of this file.
            try
            {
                if (Strings.Compare(categoryName, "ActiveMQ Queue", true))
                    return EditActiveMQ(resourceName, categoryName, applicationName);
                if (Strings.Compare(categoryName, "MSMQ Private Queue", true) ||
                    Strings.Compare(categoryName, "MSMQ Public Queue", true) ||
                    Strings.Compare(categoryName, "MSMQ System Queue", true) ||
                    Strings.Compare(categoryName, "MSMQ Journal Queue", true)
                )

                    return EditMSMQQueue(resourceName, applicationName, categoryName, true);
                if (Strings.Compare(categoryName, "Service Bus Queue", true))
                    return EditServiceBusQueue(resourceName, applicationName, true);
                if (Strings.Compare(categoryName, "Service Bus Topic", true))
                    return EditServiceBusTopic(resourceName, applicationName, true);
                if (Strings.Compare(categoryName, "Service Bus Topic Subscription", true))
                    return EditServiceBusTopicSubscription(resourceName, applicationName, true);
                if (Strings.Compare(categoryName, "AnypointMQ Queue", true))
                    return EditAnypointMQ(resourceName, categoryName, applicationName);

                return Response_InternalServerError("400", "Bad Category",
                    $"The Category '{categoryName}'. Does not match any of the Categories implementing the Edit thresholds Action",
                    null);
            }
            catch (Exception exception)
            {
                // Any exception becomes a 500 response that carries the exception message. It is
                // not logged here.
                return Response_InternalServerError("500", "Exception",
                    $"Failed to Edit Queue settings for '{resourceName}'.\r\n{exception.Message}", null);
            }
        }

        /// <summary>
        /// Writes to the debug log only while DebugFlag.DebugMode is on.
        /// </summary>
        private static void LogDebug(string msg)
        {
            if (DebugFlag.DebugMode)
                _log.Debug(msg);
        }

        /// <summary>
        ///     Saves the queue settings.
        /// </summary>
        /// <param name="resourceName">Name of the resource.</param>
        /// <param name="categoryName">Name of the category.</param>
        /// <param name="applicationName"></param>
        /// <returns>ApiCollection.</returns>
        public ApiCollection Save(string resourceName, string categoryName, string applicationName, 
            string data)
        {
            // Clean up parameters from URL - encoding
            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            try
            {
                // Both the Azure subscription and the resource group categories are saved by the
                // same method.
                if (Strings.Compare(categoryName, "Azure Subscription", true))
                    return SaveResourceGroupConfiguration(resourceName, applicationName, data);
                if (Strings.Compare(categoryName, "Resource Group", true))
                    return SaveResourceGroupConfiguration(resourceName, applicationName, data);

                // Every other category is rejected without reading the data.
                return Response_InternalServerError("400", "Bad Category",
                    $"The category '{categoryName}' does not implement the Save method", null);
            }
            catch (Exception exception)
            {
                return Response_InternalServerError("500", "Exception",
                    $"Failed to save '{categoryName}' configuration '{resourceName}'.\r\n{exception.Message}", null);
            }
        }

        /// <summary>
        /// Returns null when the arguments and the caller's authentication are acceptable, or
        /// otherwise the error response to send back. The checks run in order: resource, category,
        /// application, then authentication.
        /// </summary>
        private ApiCollection ValidateArgsAndConnection(string resourceName, string categoryName, string applicationName)
        {
            // Clean up parameters from URL - encoding
            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            if (string.IsNullOrEmpty(resourceName))
                return Response_BadRequest("-1", "Argument for 'entityName' is missing.",
                    "The name of the resource must be provided.", null);

            if (string.IsNullOrEmpty(categoryName))
                return Response_BadRequest("-1", "Argument for 'categoryName' is missing.",
                    "The name of the category must be provided.", null);

            if (string.IsNullOrEmpty(applicationName) && !string.IsNullOrEmpty(categoryName))
                return Response_BadRequest("-1", "Argument for 'applicationName' is missing.",
                    "The name of the application must be provided.", null);

            // Authorized ok? 
            // 0. No credentials, return Http status 401 (Unauthorized)
            if (!IsAuthenticated())
                return Response_Unauthorized();

            // A null result tells the caller to continue with the action.
            return null; // OK
        }

        /// <summary>
        ///     Gets the templates.
        /// </summary>
        /// <param name="names">The names.</param>
        /// <returns>Template.</returns>
        private static Gallerel.Libraries.Models.Generic.Api.Collection_Json.Template GetTemplates(List<string> names)
        {
            // Template names resolve to embedded resources in this assembly. For example,
            // "MSMQListMessages" becomes
            // "Gallerel.MonitoringAgent.MessageQueue.Templates.MSMQListMessages.html".
            return EmbeddedResources.GetTemplates(
                names.Select(n => $"Gallerel.MonitoringAgent.MessageQueue.Templates.{n}.html").ToList(),
                Assembly.GetAssembly(typeof(ServiceApi)));
        }

        /// <summary>
        ///     Gets the template.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>Template.</returns>
        private static Gallerel.Libraries.Models.Generic.Api.Collection_Json.Template GetTemplate(string name)
        {
            // Uses the same resource naming scheme as GetTemplates, but for a single template.
            return EmbeddedResources.GetTemplate($"Gallerel.MonitoringAgent.MessageQueue.Templates.{name}.html",
                Assembly.GetAssembly(typeof(ServiceApi)));
        }

        /// <summary>
        ///     Gets the evaluation types.
        /// </summary>
        /// <param name="evaluationTypes">The evaluation types.</param>
        /// <param name="evaluationType">Type of the evaluation.</param>
        /// <returns>List&lt;System.Object&gt;.</returns>
        private List<object> GetEvaluationTypes(List<EvaluationType> evaluationTypes, EvaluationType evaluationType)
        {
            // Builds the entries of a selection list, one per evaluation type, in the order given.
            var result = new List<object>();

            evaluationTypes.ForEach(e =>
            {
                // Value is the numeric enum value. Selected holds "selected" only for the entry
                // that equals the current evaluation type.
                result.Add(new
                {
                    Text = GetDisplayValues(e),
                    Value = (int) e,
                    Mapping = string.Empty,
                    Selected = evaluationType == e ? "selected" : string.Empty
                });
            });

            return result;
        }

        private static string GetDisplayValues(EvaluationType e)
        {
            // WhicheverComesFirst is shown as "Comes First", and every other value shows its enum
            // name.
            return e == EvaluationType.WhicheverComesFirst ? "Comes First" : e.ToString();
        }
    }
}
