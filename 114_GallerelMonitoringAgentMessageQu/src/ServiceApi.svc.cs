/*
 * Exposes five message-queue actions (post, resubmit, delete one, delete many, download) that
 * choose ActiveMQ, MSMQ or Service Bus helper calls by comparing the category name against fixed
 * strings. Most paths first run the resource, category and application names through
 * StandardUrlEncoded, then locate connection options from the settings file or through
 * TryLocateServiceBusOptions, perform the action, and wrap an ExecutedActionMessage or a download
 * file in a Collection returned through Response_Ok. Each public method catches its own
 * exceptions, but they differ: some log and return an internal-server-error response,
 * DeleteMessage folds the error into an Ok response, and DownloadMessages uses Response_Exception.
 * Service Bus receivers are created per call and disposed in finally blocks, and the asynchronous
 * helpers are blocked on with GetAwaiter().GetResult().
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using log4net;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Models;
using Gallerel.MonitoringAgent.MessageQueue.Base.Contracts;
using Gallerel.MonitoringAgent.MessageQueue.Models;
using Gallerel.MonitoringAgent.MessageQueue.Models.Downloads;
using Gallerel.MonitoringAgent.MessageQueue.MSMQ.Models;
using Gallerel.MonitoringAgent.MessageQueue.MSMQ.Models.Actions;
using Gallerel.MonitoringAgent.MessageQueue.Models.Settings;
using System.ServiceModel.Activation;
using Gallerel.MonitoringAgent.MessageQueue.ActiveMQ.Helpers;
using Gallerel.MonitoringAgent.MessageQueue.ActiveMQ.Models.Settings;
using Gallerel.MonitoringAgent.MessageQueue.Base.Models;
using Gallerel.MonitoringAgent.MessageQueue.Base.Models.Data;
using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Helpers;
using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models;
using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.Data;
using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.Settings;
using Gallerel.MonitoringAgent.MessageQueue.MSMQ.Helpers;
using Apache.NMS;
using Apache.NMS.ActiveMQ;
using Newtonsoft.Json;

namespace Gallerel.MonitoringAgent.MessageQueue
{
    /// <summary>
    /// API Service
    /// </summary>
    public partial class ServiceApi : MonitoringAgentServiceApiBase, IMessageQueueContract
    {
        /// <summary>
        /// PostMessage
        /// </summary>
        /// <param name="resourceName">Name of the resource.</param>
        /// <param name="categoryName">Name of the category.</param>
        /// <param name="applicationName">Name of the application.</param>
        /// <param name="data">The data.</param>
        /// <returns>ApiCollection.</returns>
        public Libraries.Models.Generic.Api.Collection_Json.ApiCollection PostMessage(string resourceName, string categoryName, string applicationName, string data)
        {
            // This call and the settings read below sit outside the try, so an exception from
            // either leaves the method without reaching its catch; the names it leaves behind are
            // the ones compared and logged later.
            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);
            // Settings are read once per call; the ActiveMQ branch passes them to
            // GetActiveMQOption and the MSMQ branch searches their MSMQs list, while the Service
            // Bus branch finds its options separately.
            var settings = ReadFromSettingsFileJson<RemoteConfigurationSettingsModel>();
            try
            {
                // Every successful branch adds exactly one Item holding an ExecutedActionMessage
                // to this initially empty list.
                Libraries.Models.Generic.Api.Collection_Json.Collection collection = new Libraries.Models.Generic.Api.Collection_Json.Collection
                {
                    Items = new List<Item>()
                };

                // Each category branch ends in a return, so at most one runs; a category matching
                // none of them falls through to the bad-category response at the end of the try.
                if (Strings.Compare(categoryName, "ActiveMQ Queue", true))
                {
                    // Get ActiveMQ Options
                    var option = GetActiveMQOption(settings, applicationName);

                    // A new connection factory is built from the option on every post.
                    var connectionFactory = ActiveMQHelper.CreateConnectionFactory(option);

                    // Unlike the MSMQ and Service Bus branches, the raw data string goes to
                    // SendMessage without being parsed first.
                    ActiveMQHelper.SendMessage(connectionFactory, DestinationType.Queue, data);

                    ExecutedActionMessage feedback = new ExecutedActionMessage
                    {
                        StatusOk = true,
                        Message = "Successfully posted message to the queue"
                    };

                    collection.Items.Add(new Item { Data = feedback });
                    return Response_Ok(collection);

                }

                // Private and public MSMQ queues share this branch.
                if (Strings.Compare(categoryName, "MSMQ Private Queue", true)
                    || Strings.Compare(categoryName, "MSMQ Public Queue", true))
                {
                    // Check if we have any MSMQ configurations
                    if (settings.MSMQs == null || settings.MSMQs.Count == 0)
                    {
                        // There is no MSMQ.. 
                        throw new ArgumentException("There is no MSMQ configuration within the Monitoring Agent's configuration file for '" + applicationName + "'");
                    }

                    // Get Safely options
                    var postMessage = JsonConvert.DeserializeObject<MSMQ.Models.Actions.PostMessage>(data);

                    // A null result, such as from the JSON literal null, becomes an
                    // ArgumentException that the catch below turns into a 500 response.
                    if (postMessage is null)
                    {
                        throw new ArgumentException("Failed to convert argument 'data'");
                    }

                    // Applications are matched by exact string equality on Name, and the first
                    // match wins if names repeat.
                    var option = settings.MSMQs.FirstOrDefault(c => c.Name == applicationName);

                    // The configured connection string overwrites whatever Server value the parsed
                    // data carried.
                    postMessage.Server = option!.ConnectionString;

                    // The value returned by ActionPostMessage is placed into the feedback text
                    // below.
                    var result = MSMQHelper.ActionPostMessage(postMessage);

                    ExecutedActionMessage feedback = new ExecutedActionMessage
                    {
                        StatusOk = true,
                        Message = $"Successfully posted message {result} to the queue"
                    };

                    collection.Items.Add(new Item { Data = feedback });
                    return Response_Ok(collection);
                }

                // Queues and topic subscriptions share the posting code; they diverge only when
                // the dead-lettered original has to be removed.
                if (Strings.Compare(categoryName, "Service Bus Queue", true)
                    || Strings.Compare(categoryName, "Service Bus Topic Subscription", true))
                {
                    // A non-null response means the options could not be located and is returned
                    // as it stands; the first out value is discarded and, in this method, the
                    // third and fourth out positions are bound to nameSpaceName and keyName.
                    var response = TryLocateServiceBusOptions(applicationName, out string _, out string nameSpaceName, out string keyName, out ServiceBusOption option);

                    if (response != null)
                    {
                        return response;
                    }

                    // The helper parses data into the outgoing message plus the posting metadata
                    // used below: target entity name, the DeleteOnResubmit flag and the original
                    // sequence number.
                    var (message, postMessageData) = ServiceBusHelper.CreateServiceBusMessage(data);

                    // The message is sent to postMessageData.TargetEntityName rather than to
                    // resourceName.
                    NewServiceBusHelper.PostMessage(option, keyName, postMessageData.TargetEntityName, message).GetAwaiter().GetResult();

                    var message2 = "Successfully posted message to entity";

                    // Removal runs only after the post has returned, so an exception from the post
                    // leaves the dead-lettered original in place.
                    if (postMessageData.DeleteOnResubmit)
                    {
                        var messageReceiver = default(Azure.Messaging.ServiceBus.ServiceBusReceiver);
                        try
                        {
                            // A queue's dead-letter subqueue is opened directly from resourceName;
                            // for a topic subscription, resourceName is first split into topic and
                            // subscription names.
                            if (Strings.Compare(categoryName, "Service Bus Queue", true))
                            {
                                messageReceiver = NewServiceBusHelper.CreateMessageReceiverForSubscriptionType(option, keyName, ServiceBusResourceMessageType.DeadLetterSubQueue, resourceName);
                            }
                            else
                            {
                                ServiceBusHelper.GetTopicSubscriptionPathName(resourceName, out string topicResourceName, out string topicSubscriptionName);

                                messageReceiver = NewServiceBusHelper.CreateMessageReceiverForSubscriptionType(option, keyName, ServiceBusResourceMessageType.DeadLetterSubQueue, resourceName: topicResourceName, topicSubscriptionName: topicSubscriptionName);
                            }

                            // SequenceNumber is nullable, and .Value requires it to be set
                            // whenever DeleteOnResubmit is true; exactly one message is removed.
                            NewServiceBusHelper.RemoveMessage(messageReceiver, new List<long> { postMessageData.SequenceNumber.Value }).GetAwaiter().GetResult();
                        }
                        finally
                        {
                            // Disposal runs even when creation or removal throws; the
                            // null-conditional covers a receiver that was never created.
                            messageReceiver?.DisposeAsync().GetAwaiter().GetResult();
                        }
                        // The suffix is appended only after the removal call has completed.
                        message2 += " and deleted it from the dead letter sub queue";
                    }

                    ExecutedActionMessage feedback = new ExecutedActionMessage
                    {
                        StatusOk = true,
                        Message = message2
                    };

                    collection.Items.Add(new Item { Data = feedback });
                    return Response_Ok(collection);
                }
                // An unrecognised category yields an internal-server-error response that carries
                // the code string "400".
                return Response_InternalServerError("400", "Bad Category", $"The Category '{categoryName}' has no PostMessage implementation", null);
            }
            catch (Exception ex)
            {
                // The names in this text are the values StandardUrlEncoded left, since the catch
                // only runs for failures after that call.
                var message = $"There is a problem posting the message to entity: '{resourceName}' in Application: '{applicationName}'.\r\n{ex.Message}";
                // This method logs through the _log field, while the other actions here use
                // LogError.
                _log.Error(message, ex);

                // The caller gets the same text as the log, with advice appended.
                return Response_InternalServerError("500", "Exception", $"{message}.. Please review the diagnostics files for additional information or contact the System Administrator", null);
            }
        }

        /// <summary>
        /// Resubmit
        /// </summary>
        /// <param name="resourceName">Name of the resource.</param>
        /// <param name="categoryName">Name of the category.</param>
        /// <param name="applicationName">Name of the application.</param>
        /// <param name="data">The data.</param>
        /// <returns>ApiCollection.</returns>
        public Libraries.Models.Generic.Api.Collection_Json.ApiCollection Resubmit(string resourceName, string categoryName, string applicationName, string data)
        {
            // StatusOk starts true and becomes false only for an unsupported category or an
            // exception.
            var feedback = new ExecutedActionMessage { StatusOk = true };

            // Declared outside the try so the catch can report whichever identifiers were gathered
            // before the failure; it stays empty if the failure came earlier.
            var rowsAsStringLog = string.Empty;

            try
            {
                // Unlike PostMessage, the name handling happens inside the try, so its exceptions
                // are reported by this method's catch.
                StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

                if (Strings.Compare(categoryName, "Service Bus Queue", true)
                    || Strings.Compare(categoryName, "Service Bus Topic Subscription", true))
                {
                    // In this method the second out position is bound to keyName and the third to
                    // nameSpaceName.
                    var response = TryLocateServiceBusOptions(applicationName, out string _, out string keyName, out string nameSpaceName, out ServiceBusOption option);

                    if (response != null)
                    {
                        return response;
                    }
                    // Get Options
                    var options = JsonConvert.DeserializeObject<ResubmitOptions>(data);

                    // Undeserialisable options produce a 400 Bad Request and no resubmission.
                    if (options is null)
                    {
                        return Response_BadRequest("400", "Invalid request", $"There is a problem deserializing the Resubmit options for entity: '{resourceName}' in namespace: '{nameSpaceName}'");
                    }

                    var identifiers = new List<long>();

                    // Identifiers arrive either as a flat list or grouped per session, and both
                    // shapes are flattened into one list of longs.
                    if (options.WithSessionIdentifiers is null)
                    {
                        // For a flat list of 5 and 9 the log string becomes "5, 9", and
                        // identifiers refers to the same list object.
                        rowsAsStringLog = string.Join(", ", options.Identifiers.Select(x => x.ToString()));
                        identifiers = options.Identifiers;
                    }
                    else
                    {
                        // For groups holding 3, 4 and 7, the inner joins give "3, 4" and "7", the
                        // outer join gives "3, 4, 7", and SelectMany yields 3, 4, 7; session ids
                        // are not carried forward.
                        rowsAsStringLog = string.Join(", ", options.WithSessionIdentifiers.Select(x => string.Join(", ", x.Identifiers)));
                        identifiers = options.WithSessionIdentifiers.SelectMany(s => s.Identifiers).ToList();
                    }

                    // The message is set before any sending, so a successful response always names
                    // the requested identifiers.
                    feedback.Message = $"Resubmit messages '{rowsAsStringLog}'";

                    // A dead-letter source takes precedence over the category split below, and the
                    // helper's return value replaces resourceName.
                    if (!string.IsNullOrEmpty(options.DeadLetterSource))
                    {
                        resourceName = ServiceBusHelper.ResubmitMessageToDeadLetteredSource(resourceName, categoryName, keyName, nameSpaceName, option, options);
                    }
                    else if (Strings.Compare(categoryName, "Service Bus Queue", true))
                    {
                        // Messages are read by identifier from the subqueue chosen by the options'
                        // Tab value, then sent back as one batch to the same queue.
                        var (messages, total) = ServiceBusHelper.GetServiceBusReceivedMessagesFromEntity(option, keyName, nameSpaceName, resourceName, topicSubscriptionName: null, queueType: ServiceBusHelper.GetQueueTypeFromTabName(options.Tab), identifiers);

                        // DeadLetterSource is null or empty here because the branch above was not
                        // taken.
                        NewServiceBusHelper.SendBatchAsyncToEntityAsync(option, nameSpaceName, resourceName, messages, options.DeadLetterSource).GetAwaiter().GetResult();

                        // Originals are deleted only after the batch send has returned, and the
                        // cached queue data for this namespace and queue is cleared after that.
                        if (options.DeleteMessageOnResubmit)
                        {
                            ServiceBusHelper.DeleteMessages(option, options, nameSpaceName, resourceName);
                            NewServiceBusHelper.ClearCacheQueue(nameSpaceName, resourceName);
                        }
                    }
                    else if (Strings.Compare(categoryName, "Service Bus Topic Subscription", true))
                    {
                        // The combined resourceName is split into topic and subscription names,
                        // which are used separately below.
                        ServiceBusHelper.GetTopicSubscriptionPathName(resourceName, out string topicResourceName, out string topicSubscriptionName);

                        var (messages, total) = ServiceBusHelper.GetServiceBusReceivedMessagesFromEntity(option, keyName, nameSpaceName, topicResourceName, topicSubscriptionName, queueType: ServiceBusHelper.GetQueueTypeFromTabName(options.Tab), identifiers);

                        // Resubmitted messages are sent to the topic, not to the subscription they
                        // were read from.
                        NewServiceBusHelper.SendBatchAsyncToEntityAsync(option, nameSpaceName, topicResourceName, messages, options.DeadLetterSource).GetAwaiter().GetResult();

                        if (options.DeleteMessageOnResubmit)
                        {
                            // Deletion targets the subscription under the topic, after the send
                            // has completed.
                            ServiceBusHelper.DeleteMessages(option, options, nameSpaceName, topicResourceName, topicSubscriptionName);
                            // The cache is cleared with the topic name, matching the deletion
                            // above.
                            NewServiceBusHelper.ClearCacheTopic(nameSpaceName, topicResourceName, topicSubscriptionName);
                        }
                    }
                }
                else
                {
                    // An unsupported category is reported as Ok with StatusOk false, not as an
                    // error status.
                    feedback.Message = $"Not implemented. Failed to find Resubmit operation for category '{categoryName}'.";
                    feedback.StatusOk = false;
                }
            }
            catch (Exception ex)
            {
                // Save message to Body field, failed.
                var message = $"There is a problem resubmitting one or messages to the entity: '{resourceName}'. Identifiers: '{rowsAsStringLog}'. Error: {ex.Message}";
                // The logged message includes any identifiers collected before the exception.
                LogError(message, ex);
                feedback.Message = $"{message}.. Please review the diagnostics files for additional information or contact the System Administrator";
                feedback.StatusOk = false;

                // The 500 response carries the message without the advice suffix given to the
                // feedback.
                return Response_InternalServerError("500", "Error", message, null);
            }

            // Success and unsupported-category outcomes both end here with a single feedback item.
            return Response_Ok(new Libraries.Models.Generic.Api.Collection_Json.Collection
            {
                Items = new List<Item>
                {
                    new Item { Data = feedback}
                }
            });
        }

        /// <summary>
        /// DeleteMessage
        /// </summary>
        /// <param name="resourceName">Name of the resource.</param>
        /// <param name="categoryName">Name of the category.</param>
        /// <param name="applicationName">Name of the application.</param>
        /// <param name="data">The data.</param>
        /// <returns>ApiCollection.</returns>
        public Libraries.Models.Generic.Api.Collection_Json.ApiCollection DeleteMessage(string resourceName, string categoryName, string applicationName, string data)
        {
            // StatusOk and Message stay at their defaults unless one of the branches below sets
            // them.
            var feedback = new ExecutedActionMessage();
            var rowsAsStringLog = string.Empty;

            try
            {
                StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

                if (Strings.Compare(categoryName, "Service Bus Queue", true)
                    || Strings.Compare(categoryName, "Service Bus Topic Subscription", true))
                {
                    // The out positions match Resubmit: second is keyName, third is nameSpaceName.
                    var response = TryLocateServiceBusOptions(applicationName, out string _, out string keyName, out string nameSpaceName, out ServiceBusOption option);

                    // The check is inverted compared with the other methods: work proceeds only
                    // when no error response came back.
                    if (response == null)
                    {
                        // Get Options
                        var options = JsonConvert.DeserializeObject<ResubmitOptions>(data);
                        // Only the flat Identifiers list is read here; session-grouped identifiers
                        // are not used in this method.
                        rowsAsStringLog = string.Join(", ", options.Identifiers.Select(x => x.ToString()));

                        bool result;

                        if (Strings.Compare(categoryName, "Service Bus Queue", true))
                        {
                            // A queue is addressed by resourceName as it stands.
                            result = ServiceBusHelper.DeleteMessages(option, options, nameSpaceName: nameSpaceName, resourceName: resourceName);
                        }
                        else
                        {
                            // A topic subscription path is split before deleting, as in the other
                            // Service Bus actions.
                            ServiceBusHelper.GetTopicSubscriptionPathName(resourceName, out string topicResourceName, out string topicSubscriptionName);

                            result = ServiceBusHelper.DeleteMessages(option, options, nameSpaceName: nameSpaceName, resourceName: topicResourceName, topicSubscriptionName: topicSubscriptionName);
                        }

                        // If DeleteMessages returns false, feedback keeps its default values and
                        // is still returned through Response_Ok.
                        if (result == true)
                        {
                            feedback.StatusOk = true;
                            // SendToDeadLetter picks the wording: for identifiers 12 and 15 it
                            // reads "Moved '2' messages to the Dead Letter sub queue", otherwise
                            // "Deleted message '12, 15'".
                            feedback.Message = options.SendToDeadLetter ? $"Moved '{options.Identifiers.Count}' messages to the Dead Letter sub queue" : $"Deleted message '{rowsAsStringLog}'";
                        }
                    }
                    else
                    {
                        // Something failed
                        return response;
                    }
                }
                else
                {
                    // Only the two Service Bus categories support single deletion; others get
                    // StatusOk false in an Ok response.
                    feedback.Message = $"Not implemented. Failed to find Delete operation for category '{categoryName}'.";
                    feedback.StatusOk = false;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are not logged here; the error text goes into the feedback and the
                // method still returns Response_Ok.
                feedback.Message = $"Delete Message '{rowsAsStringLog}' failed on topicSubscription'{resourceName}'.\r\n{ex.Message}";
                feedback.StatusOk = false;
            }

            // Every path except an error response from TryLocateServiceBusOptions ends in this Ok
            // response.
            return Response_Ok(new Libraries.Models.Generic.Api.Collection_Json.Collection
            {
                Items = new List<Item>
                {
                    new Item { Data = feedback}
                }
            });
        }

        /// <summary>
        /// DeleteMessages
        /// </summary>
        /// <param name="resourceName">Name of the resource.</param>
        /// <param name="categoryName">Name of the category.</param>
        /// <param name="applicationName">Name of the application.</param>
        /// <param name="data">The data.</param>
        /// <param name="tab">The tab.</param>
        /// <returns>ApiCollection.</returns>
        public Libraries.Models.Generic.Api.Collection_Json.ApiCollection DeleteMessages(string resourceName, string categoryName, string applicationName, string data, string tab = null)
        {
            // The feedback object is handed to each category helper, and the same object is
            // returned at the end.
            var feedback = new ExecutedActionMessage();

            try
            {
                StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

                // Settings are read once and passed to the MSMQ and ActiveMQ helpers; the Service
                // Bus helpers receive no settings.
                var settings = ReadFromSettingsFileJson<RemoteConfigurationSettingsModel>();

                // Four MSMQ categories share one deletion path, with journal queues getting extra
                // name handling first.
                if (Strings.Compare(categoryName, "MSMQ Private Queue", true)
                    || Strings.Compare(categoryName, "MSMQ Public Queue", true)
                    || Strings.Compare(categoryName, "MSMQ System Queue")
                    || Strings.Compare(categoryName, "MSMQ Journal Queue", true))
                {
                    // ----- MSM Queue -----

                    var msmqJournalType = MsmqType.Public;

                    // The journal handling runs only when the resource name ends with "Journal$"
                    // and the category is the journal category; otherwise msmqJournalType stays
                    // Public.
                    if (resourceName.EndsWith("Journal$") && Strings.Compare(categoryName, "MSMQ Journal Queue"))
                    {
                        // Improves performance when deleting Journal Deliveries messages
                        GetMSMQJournalDetailsFromResourceName(resourceName, applicationName, ref msmqJournalType);

                        // The pattern removes a run of one non-slash character, word characters,
                        // an underscore, more word characters and a dollar sign; for
                        // "private$\orders_Journal$" that run is "\orders_Journal$", leaving
                        // "private$".
                        resourceName = Regex.Replace(resourceName, @"([^\/](\w+)_(\w+\$))", string.Empty);
                    }

                    // The possibly shortened resource name and the journal type from the previous
                    // step are passed together with the tab.
                    MSMQQueueDeleteMessages(resourceName, categoryName, applicationName, data, feedback, settings, tab, msmqJournalType);
                }
                else if (Strings.Compare(categoryName, "ActiveMQ Queue", true))
                {
                    // ----- ActiveMQ Queue -----

                    ActiveMqQueueDeleteMessages(resourceName, applicationName, data, feedback, settings);

                }
                else if (Strings.Compare(categoryName, "Service Bus Queue", true))
                {
                    // A non-null response from the Service Bus helper replaces the normal Ok
                    // response.
                    var response = ServiceBusQueueDeleteMessages(resourceName, applicationName, data, feedback);

                    if (response != null)
                    {
                        return response;
                    }
                }
                else if (Strings.Compare(categoryName, "Service Bus Topic Subscription", true))
                {
                    // Topic subscriptions follow the same short-circuit rule as queues.
                    var response = ServiceBusTopicSubscriptionDeleteMessages(resourceName, applicationName, data, feedback);

                    if (response != null)
                    {
                        return response;
                    }
                }
                else
                {
                    // Unrecognised categories get StatusOk false inside an Ok response.
                    feedback.Message = $"Not implemented. Failed to find Delete operation for the Category: '{categoryName}'.";
                    feedback.StatusOk = false;
                }
            }
            catch (Exception ex)
            {
                // The generated ID appears both in the logged message and in the 500 response, so
                // the two can be matched.
                feedback.Message = $"There is a problem deleting messages from Resource: '{resourceName}'. Error ID: {Guid.NewGuid()}";
                LogError($"DeleteMessages: {feedback.Message}", ex);

                return Response_InternalServerError("500", "Error", $"{feedback.Message}. Please review the diagnostics files for additional information or contact the System Administrator", null);
            }

            // Returns the feedback the branch or helper produced.
            return Response_Ok(new Libraries.Models.Generic.Api.Collection_Json.Collection
            {
                Items = new List<Item>
                {
                    new Item { Data = feedback}
                }
            });
        }

        /// <summary>
        /// DownloadMessages
        /// </summary>
        /// <param name="resourceName">Name of the resource.</param>
        /// <param name="categoryName">Name of the category.</param>
        /// <param name="applicationName">Name of the application.</param>
        /// <param name="identifier">The identifier.</param>
        /// <returns>ApiCollection.</returns>
        public ApiCollection DownloadMessages(string resourceName, string categoryName, string applicationName, string identifier)
        {
            // The whole body sits inside the try, so parsing failures are also answered by
            // Response_Exception.
            try
            {
                // Important: Otherwise Newtonsoft will fail to dezerialize string as it is seen as an escape character
                identifier = identifier.Replace(@"\", @"\\");

                // ----- ActiveMQ -----
                if (Strings.Compare(categoryName, "ActiveMQ Queue", true))
                {
                    // The ActiveMQ branch returns before StandardUrlEncoded runs, so its helper
                    // gets the names as passed in, with the identifier already backslash-doubled.
                    return DownloadActiveMQMessages(resourceName, categoryName, applicationName, identifier);
                }

                // The identifier is converted with UrlEncodedToString before being parsed as JSON
                // into the edit model, whose Tab chooses the subqueue later.
                var model = JsonConvert.DeserializeObject<EditMessageProperties>(UrlEncodedToString(identifier));
                var tab = model.Tab;

                // Stays null for any category other than Service Bus, and that null is still
                // wrapped in the Ok collection at the end.
                Gallerel.Libraries.Models.Generic.File.Transfer resultFile = null;

                StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

                // The settings are read and the result is discarded.
                _ = ReadFromSettingsFileJson<RemoteConfigurationSettingsModel>();

                // ----- ServiceBus Queues -----
                if (Strings.Compare(categoryName, "Service Bus Queue", true)
                    || Strings.Compare(categoryName, "Service Bus Topic Subscription", true))
                {
                    // The out positions match PostMessage: third is nameSpaceName, fourth is
                    // keyName.
                    var response = TryLocateServiceBusOptions(applicationName, out string _, out string nameSpaceName, out string keyName, out ServiceBusOption option);

                    if (response != null)
                    {
                        return response;
                    }

                    // For a queue the path is resourceName and the subscription stays null; for a
                    // topic subscription the path becomes the topic name and the subscription is
                    // filled by the split.
                    string subscriptionName = null;
                    var topicSubscriptionPath = resourceName;

                    if (Strings.Compare(categoryName, "Service Bus Topic Subscription", true))
                    {
                        ServiceBusHelper.GetTopicSubscriptionPathName(resourceName, out string topicResourceName, out subscriptionName);
                        topicSubscriptionPath = topicResourceName;
                    }

                    var foundMessages = new List<Azure.Messaging.ServiceBus.ServiceBusReceivedMessage>();

                    // Session mode opens one session receiver per session group and gathers every
                    // group's messages into one list.
                    if (model.UseSession)
                    {
                        foreach (var withSession in model.WithSessionIdentifiers)
                        {
                            var messageReceiver = default(Azure.Messaging.ServiceBus.ServiceBusSessionReceiver);

                            try
                            {
                                // The session path always opens the message subqueue, whereas the
                                // non-session path derives the subqueue from the tab; the lock
                                // duration is 500 seconds.
                                messageReceiver = NewServiceBusHelper.CreateSessionMessageReceiverForSubscriptionType(option, keyName, ServiceBusResourceMessageType.MessageSubQueue, topicSubscriptionPath, subscriptionName, lockDurationInSeconds: 500, withSession.SessionId).GetAwaiter().GetResult();

                                // Reading is capped at 100 rows and anchored on the group's first
                                // identifier, so every session group needs at least one
                                // identifier.
                                foundMessages.AddRange(NewServiceBusHelper.ReadServiceBusReceivedMessages(
                                    messageReceiver: messageReceiver,
                                    identifiers: withSession.Identifiers,
                                    isMessagesScheduled: model.Tab == "Scheduled",
                                    rows: 100,
                                    identifier: withSession.Identifiers.First()
                                ));
                            }
                            finally
                            {
                                // Each session receiver is disposed before the next group is
                                // opened, including when reading throws.
                                messageReceiver?.DisposeAsync().GetAwaiter().GetResult();
                            }
                        }
                    }
                    else
                    {
                        // Without sessions the flat identifier list is used, and it also needs at
                        // least one element for First below.
                        var identifiers = model.Identifiers;

                        var messageReceiver = default(Azure.Messaging.ServiceBus.ServiceBusReceiver);

                        try
                        {
                            // The tab selects which subqueue is opened, with the same 500-second
                            // lock duration.
                            messageReceiver = NewServiceBusHelper.CreateMessageReceiverForSubscriptionType(option, keyName, ServiceBusHelper.GetQueueTypeFromTabName(tab), topicSubscriptionPath, subscriptionName, lockDurationInSeconds: 500);
                            // The helper's result replaces the empty list created above.
                            foundMessages =
                                NewServiceBusHelper.ReadServiceBusReceivedMessages(
                                    messageReceiver: messageReceiver,
                                    identifiers: identifiers,
                                    isMessagesScheduled: model.Tab == "Scheduled",
                                    rows: 100,
                                    identifier: identifiers.First()
                                );
                        }
                        finally
                        {
                            messageReceiver?.DisposeAsync().GetAwaiter().GetResult();
                        }
                    }

                    // A null or empty result is turned into an exception, so the caller receives
                    // the "not found" text through Response_Exception.
                    if (foundMessages != null && foundMessages.Count > 0)
                    {
                        // All found messages are packed into one zip transfer file.
                        resultFile = ServiceBusHelper.ActionGetMessageForDownloadAsZip(foundMessages);
                    }
                    else
                    {
                        throw new Exception("Message not found. It may have been moved or consumed. Please Refresh the list.");
                    }
                }

                // The response always holds exactly one item, the file or null.
                var collection = new Libraries.Models.Generic.Api.Collection_Json.Collection { Items = new List<Item>() };

                collection.Items.Add(new Item { Data = resultFile });
                return Response_Ok(collection);
            }
            catch (Exception ex)
            {
                // The identifier in this text is the backslash-doubled value, not the one
                // originally received.
                var message = $"There is a problem downloading one or more messages from entity: '{resourceName}'. Identifiers: '{identifier}'";
                LogError(message, ex);
                // Unlike the other actions, the exception itself is passed to Response_Exception
                // together with the message.
                return Response_Exception(ex, message);
            }
        }
    }
}
