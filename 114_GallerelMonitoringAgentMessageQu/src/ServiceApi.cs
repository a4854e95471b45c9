/*
 * Serves a monitoring API over several message queue systems, including MSMQ and Azure Service
 * Bus. Details takes the resource, category and application names and tests the category against a
 * fixed chain of names. Depending on the match, it fills a Collection+JSON body, hands off to an
 * edit or subscription method, or returns an error response. GetActions builds the list of actions
 * a client may offer for a category. UpdateServiceSettingsFromModel copies a loaded settings model
 * onto the service settings object. Details reads _settings for configured Service Bus entries and
 * _sourceManager for Service Bus options, and every call reloads the remote configuration from the
 * settings file.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.MonitoringAgent.MessageQueue
{
    using Libraries.Azure.Models.ServiceBus;
    using Libraries.Azure.Models.Subscriptions;
    using Libraries.Common.Generic;
    using Libraries.Models.Generic.Api;
    using Libraries.Models.Generic.Api.Collection_Json;
    using Libraries.Models.Generic.Mustache.Actions;
    using Libraries.Models.Generic.Mustache.Fields;
    using Libraries.Service;
    using Libraries.Service.Contracts;
    using MonitoringAgent.MessageQueue.ActiveMQ;
    using MonitoringAgent.MessageQueue.Base.Contracts;
    using MonitoringAgent.MessageQueue.Managers;
    using MonitoringAgent.MessageQueue.Models;
    using MonitoringAgent.MessageQueue.Models.Settings;
    using MonitoringAgent.MessageQueue.ServiceBus.Helpers;
    using MonitoringAgent.MessageQueue.ServiceBus.Models;
    using MonitoringAgent.MessageQueue.ServiceBus.Models.Settings;
    using Newtonsoft.Json;
    using LazyCache;
    using System.ServiceModel.Web;
    using ApiCollection = Libraries.Models.Generic.Api.Collection_Json.ApiCollection;
    using Polly;
    using MSMQ.Helpers;
    using Action = Libraries.Models.Generic.Mustache.Actions.Action;

    /// <summary>
    ///     API for the Monitoring of multiple message queue systems.
    ///     Includes but not limited to MSMQ, Service Bus Queues and Topics.
    /// </summary>
    public partial class ServiceApi : MonitoringAgentServiceApiBase, IMessageQueueContract
    {
        /// <summary>
        /// Extended settings holding the configured ServiceBuses list. The Azure Subscription
        /// branch of Details searches this list, while the Resource Group branch searches
        /// _sourceManager instead. Being readonly, it can only be assigned during construction.
        /// </summary>
        private readonly ExtendedServiceSettings _settings;
        /// <summary>
        /// Application cache shared by the service. It is internal rather than private, so other
        /// types in the same assembly can read it.
        /// </summary>
        internal readonly IAppCache _cache;
        /// <summary>
        /// Source of the ServiceBusOptions list that the Resource Group branch of Details searches
        /// by subscription id.
        /// </summary>
        private readonly SourceManager _sourceManager;

        /// <summary>
        /// Returns the details view for one monitored item. It URL-encodes the three names, then
        /// tests categoryName against a chain of names; the first branch that matches decides the
        /// result. MSMQ, Service Bus and Resource Group fill the shared body and fall through to
        /// the OK response. The MSMQ queue types, the three Service Bus entity types and Azure
        /// Subscription return another method's response directly. A category that matches nothing
        /// returns OK with an empty Items list and no Template. Any exception becomes a logged 500
        /// response.
        /// </summary>
        public ApiCollection Details(string resourceName, string categoryName, string applicationName)
        {
            // Holds extra text for the error message built in the catch block. It stays empty
            // unless a branch sets it before something throws, and an empty value is later
            // replaced with a note about background synchronization.
            string extraDetails = string.Empty;
            try
            {
                // Reloaded from the settings file on every call rather than kept between calls. A
                // read or parse failure here lands in the catch block and produces the generic 500
                // response.
                RemoteConfigurationSettingsModel config = ReadFromSettingsFileJson<RemoteConfigurationSettingsModel>();

                // The names are passed by ref, so the call can rewrite them in place. Every
                // comparison, lookup and message below uses the values this call leaves behind.
                this.StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

                // Starts with an empty Items list, which the MSMQ, Service Bus and Resource Group
                // branches add to. Branches that return early discard this body.
                var body = new Collection { Items = new(), };

                // Some category tests pass true as a third argument to Strings.Compare and others,
                // such as the Service Bus ones, do not. A change to a category string must keep
                // the same overload to keep its matching behaviour.
                if (Strings.Compare(categoryName, "MSMQ", true))
                {
                    // FirstOrDefault yields null when no configured MSMQ entry has
                    // Name equal to applicationName, and that null is handed
                    // straight to MSMQHelper.Details. The comparison is ordinal and
                    // case-sensitive, unlike the category match.
                    body.Items.AddRange(MSMQHelper.Details(
                        config.MSMQs.Where(mqs => mqs.Name == applicationName).FirstOrDefault()
                        , applicationName, resourceName, categoryName));
                    // Names the templates the client uses to render the MSMQ service details; the
                    // shared scripts template comes first.
                    body.Template = GetTemplates(new List<string>
                    {
                        "_CommonScripts",
                        "Details"
                    });
                }
                else if (Strings.Compare(categoryName, "MSMQ Private Queue", true) ||
                         Strings.Compare(categoryName, "MSMQ Public Queue", true) ||
                         Strings.Compare(categoryName, "MSMQ System Queue", true))
                {
                    // This text is set before EditMSMQQueue is called. If that call throws, the
                    // catch keeps this remote-queue note instead of the background synchronization
                    // note. With the leading space, the final message reads "...Category: 'X'. If
                    // this is a remote queue, ...".
                    extraDetails = " If this is a remote queue, then the Details form can not be displayed since the queue properties are not remotely available, these are only available for local queues.";

                    // Returns the queue edit response in place of a details body, passing false as
                    // the last argument. Anything EditMSMQQueue throws still reaches the catch
                    // below.
                    return EditMSMQQueue(resourceName, applicationName, categoryName, false);
                }
                else if (Strings.Compare(categoryName, "Service Bus"))
                {
                    // A null return means a matching Service Bus option was found and written to
                    // myServiceBusOption. A non-null return is an error response ready to send
                    // back unchanged.
                    var errorResponse = TryLocateServiceBusOptions(applicationName, out string normalizedResourceName, out string normalizedCategoryName, out string normalizedApplicationName, out ServiceBusOption myServiceBusOption);

                    if (errorResponse == null)
                    {
                        // The cached subscription is looked up by application name, not by the
                        // option found above, so the two come from separate sources.
                        Subscription subscriptionForSpecificOption = ServiceBusHelper.GetCachedSubscriptionByName(applicationName);

                        // Monitor thresholds come from the freshly read remote configuration, so
                        // edits to that file show up on the next request.
                        StandardMonitors standardMonitorSettings = ServiceApi.GetStandardMonitorSettings(config);

                        // The details rows are built from the option, the cached subscription and
                        // the threshold settings together.
                        body.Items.AddRange(ServiceBusHelper.ServiceBusDetails(myServiceBusOption, subscriptionForSpecificOption, applicationName, standardMonitorSettings));
                        // The alerting format is sent along with the body, so the client can mark
                        // values that cross the configured thresholds.
                        body.Alerts = standardMonitorSettings.AlertingFormat;
                        // Three templates are sent: the shared scripts, the namespace details, and
                        // the list of entities inside the namespace.
                        body.Template = GetTemplates(new List<string>
                        {
                            "_CommonScripts",
                            "ServiceBusDetails",
                            "ServiceBusDetailsEntityList"
                        });
                    }
                    else
                    {
                        // The lookup's own error response is returned as is, without an OK wrapper
                        // or an ETag.
                        return errorResponse;
                    }
                }
                else if (Strings.Compare(categoryName, "Service Bus Queue"))
                {
                    // Returns the Service Bus queue edit response with false as the last argument.
                    // The shared body is not used.
                    return EditServiceBusQueue(resourceName, applicationName, false);
                }
                else if (Strings.Compare(categoryName, "Service Bus Topic"))
                {
                    // Returns the Service Bus topic edit response with false as the last argument.
                    // The shared body is not used.
                    return EditServiceBusTopic(resourceName, applicationName, false);
                }
                else if (Strings.Compare(categoryName, "Service Bus Topic Subscription"))
                {
                    // Returns the topic subscription edit response with false as the last
                    // argument. The shared body is not used.
                    return EditServiceBusTopicSubscription(resourceName, applicationName, false);
                }
                else if (Strings.Compare(categoryName, "Resource Group", true))
                {
                    // Can return null when no cached subscription matches applicationName. The
                    // null-conditional accesses below allow for that case.
                    var subscription = ServiceBusHelper.GetCachedSubscriptionByName(applicationName);
                    // string.Compare with true ignores case, so "ABC" and "abc" count as equal
                    // ids. If the subscription is null, the comparison is made against null, and
                    // it returns zero only for an option whose SubscriptionId is also null.
                    var serviceBusOption = this._sourceManager.ServiceBusOptions.FirstOrDefault(sbo => string.Compare(sbo.SubscriptionId, subscription?.SubscriptionId, true) == 0);

                    // No option matches the subscription's id. This produces a 500 response whose
                    // error code is "500" and whose title is "Not found".
                    if (serviceBusOption == null)
                    {
                        // When the subscription lookup returned null, subscription?.DisplayName
                        // gives null, and the quotes in the message come out empty.
                        return Response_InternalServerError("500", "Not found", $"There is a problem to find the subscription: '{subscription?.DisplayName}' for configuration with the Application name: '{applicationName}'");
                    }

                    // Fills body in place, including Items and whatever else the helper sets.
                    // Control then continues to the OK response at the end of the try block.
                    PopulateResourceGroupCollection(body, subscription, serviceBusOption, resourceName, config);
                }
                else if (Strings.Compare(categoryName, "Azure Subscription", true))
                {
                    // The same cached lookup as in the Resource Group branch. This branch,
                    // however, searches _settings.ServiceBuses rather than _sourceManager.
                    var subscription = ServiceBusHelper.GetCachedSubscriptionByName(applicationName);
                    // A configured bus matches only when both TenantId and SubscriptionId equal
                    // the subscription's values, ignoring case. Because the predicate first tests
                    // subscription != null, a missing subscription matches nothing and leads to
                    // the Not found response.
                    var serviceBusOption = this._settings.ServiceBuses.FirstOrDefault(sbo =>
                        subscription != null &&
                        string.Compare(sbo.TenantId, subscription.TenantId, true) == 0 &&
                        string.Compare(sbo.SubscriptionId, subscription.SubscriptionId, true) == 0);

                    // Either the subscription was not in the cache or no configured bus shares its
                    // tenant and subscription ids.
                    if (serviceBusOption == null)
                    {
                        // The message names the subscription's display name, which is blank when
                        // the cached lookup found nothing.
                        return Response_InternalServerError("500", "Not found", $"There is a problem to find the Azure Subscription: '{subscription?.DisplayName}' for configuration with the Application name: '{applicationName}'");
                    }

                    // Returns the subscription details response directly; body is not used on this
                    // path.
                    return GetSubscriptionDetails(serviceBusOption, subscription, resourceName);
                }

                // Sends the accumulated body with an ETag. This covers the MSMQ, Service Bus and
                // Resource Group branches, and also any category that matched no branch.
                return Response_Ok_WithEtag(body);
            }
            catch (Exception ex)
            {
                // Only branches that set extraDetails before failing keep their own note. Every
                // other failure gets the background synchronization hint.
                if (string.IsNullOrEmpty(extraDetails))
                {
                    // The hint starts with a CRLF line break, so it lands on its own line after
                    // the category text.
                    extraDetails = "\r\nBackground synchronization may still be in progress";
                }
                // The message includes all three names as they stood after URL encoding, followed
                // by the extra note and a retry request. It is both logged and returned to the
                // caller.
                string message = $"Failed to get the Details for Resource: '{resourceName}', Application: '{applicationName}', Category: '{categoryName}'.{extraDetails}. Please retry the operation shortly, if the problem persist, contact the System Administrator";
                // The exception is logged together with the message, while the response below
                // carries only the message text.
                LogError(message, ex);

                // Every failure inside the try block collapses into one 500 response with error
                // code "500" and title "Exception".
                return Response_InternalServerError("500", "Exception", message);
            }
        }

        /// <summary>
        ///     List all Actions supported.
        /// </summary>
        /// <param name="filter">Show the actions for the specific provided category name (Optional).</param>
        /// <returns>List of supported actions for optional category.</returns>
        public static List<Action> GetActions(string filter = "")
        {
            // Each category block below is a separate if, not an else-if. A filter that satisfies
            // several conditions collects the actions from all of them, in the order the blocks
            // appear.
            List<Action> actions = new List<Action>();

            // These four Field objects are created once, and the same instances are placed in the
            // Fields list of many actions. Changing a property on one changes it for every action
            // that holds it.
            Field resourceNameField = new Field
            {
                Name = "resourceName",
                FieldType = FieldType.Hidden,
                Description = "Name of the resource"
            };

            Field categoryNameField = new Field
            {
                Name = "categoryName",
                FieldType = FieldType.Hidden,
                Description = "Name of the category"
            };

            Field applicationNameField = new Field
            {
                Name = "applicationName",
                FieldType = FieldType.Hidden,
                Description = "Name of the application"
            };

            // Only the ActiveMQ and MSMQ ListMessages actions take the page field, since those
            // listings are paged. All other actions carry just the three hidden name fields.
            Field pageField = new Field
            {
                Name = "page",
                FieldType = FieldType.String,
                Description = "Page to show"
            };

            // Each ActionId is a fixed Guid parsed from a constant, so an action keeps the same id
            // on every call. Clients can therefore refer to an action by its id across requests.
            if (Strings.Compare(filter, "AnypointMQ Queue", true))
            {
                #region AnypointMQ Queue

                actions.Add(new Action
                {
                    ActionId = Guid.Parse("24C1F96E-0295-43F1-949F-418798D6CC1D"),
                    Name = "Edit",
                    DisplayName = "Edit",
                    Description = "Edit settings of the Queue",
                    Method = "GET",
                    Fields = new List<Field>
                    {
                        resourceNameField,
                        categoryNameField,
                        applicationNameField
                    }
                });

                #endregion
            }

            if (Strings.Compare(filter, "ActiveMQ Queue", true))
            {
                #region ActiveMQ Queue

                // ActiveMQ gets a paged message listing plus an Edit action, while AnypointMQ
                // above gets only Edit.
                actions.Add(new Action
                {
                    ActionId = Guid.Parse("338404AC-46AD-4270-B977-4B70B60EE22B"),
                    Name = "ListMessages",
                    DisplayName = "List Messages",
                    Description = "Show messages currently on the Queue",
                    Method = "GET",
                    Fields = new List<Field>
                    {
                        resourceNameField,
                        categoryNameField,
                        applicationNameField,
                        pageField
                    }
                });

                actions.Add(new Action
                {
                    ActionId = Guid.Parse("C3BA390E-DF0C-4CAB-9102-5F1A8E2FADE7"),
                    Name = "Edit",
                    DisplayName = "Edit",
                    Description = "Edit settings of the Queue",
                    Method = "GET",
                    Fields = new List<Field>
                    {
                        resourceNameField,
                        categoryNameField,
                        applicationNameField
                    }
                });

                #endregion
            }

            if (Strings.Compare(filter, "Service Bus", true))
            {
                #region Service Bus

                // The braces around this Guid are accepted by Guid.Parse, which reads both the
                // braced and the plain hyphenated forms.
                actions.Add(new Action
                {
                    ActionId = Guid.Parse("{9D859B21-6B2F-4BD4-8C79-4F420049E6CD}"),
                    Name = "Details",
                    DisplayName = "Details",
                    Description = "Show details for the Service Bus Namespace",
                    Method = "GET",
                    Fields = new List<Field>
                    {
                        resourceNameField,
                        categoryNameField,
                        applicationNameField
                    }
                });

                #endregion
            }

            // Service Bus queues get the largest action set: details, dead-letter resubmit, three
            // listings, two purges, enable, disable and edit.
            if (Strings.Compare(filter, "Service Bus Queue", true))
            {
                #region Service Bus Queue

                actions.Add(new Action
                {
                    ActionId = Guid.Parse("7DEA1151-4DD4-4781-9DAF-21F92BE80B20"),
                    Name = "Details",
                    DisplayName = "Details",
                    Description = "Show queue details",
                    Method = "GET",
                    Fields = new List<Field>
                    {
                        resourceNameField,
                        categoryNameField,
                        applicationNameField
                    }
                });

                // This resubmit action uses GET, unlike the purge, enable and disable actions,
                // which use POST.
                actions.Add(new Action
                {
                    ActionId = Guid.Parse("E6CF1604-BE91-4B01-A27D-33B6F8F0CCBB"),
                    Name = "ResubmitAllDeadLetterMessages",
                    DisplayName = "Resubmit and Delete All Dead Letter Messages",
                    Description = "Resubmit All Dead Letter Messages and remove them from DLQ",
                    Method = "GET",
                    Fields = new List<Field>
                    {
                        resourceNameField,
                        categoryNameField,
                        applicationNameField
                    }
                });

                actions.Add(new Action
                {
                    ActionId = Guid.Parse("4B748B20-7D06-409A-8DBA-4890702B96CC"),
                    Name = "ListMessages",
                    DisplayName = "List Active Messages",
                    Description = "Show messages currently on the queue",
                    Method = "GET",
                    Fields = new List<Field>
                    {
                        resourceNameField,
                        categoryNameField,
                        applicationNameField
                    }
                });

                actions.Add(new Action
                {
                    ActionId = Guid.Parse("D75BECC6-F996-407C-922F-FEA99CC7588B"),
                    Name = "ListMessagesDeadLetter",
                    DisplayName = "List Dead Letter Messages",
                    Description = "Show messages currently in the Dead Letter sub queue",
                    Method = "GET",
                    Fields = new List<Field>
                    {
                        resourceNameField,
                        categoryNameField,
                        applicationNameField
                    }
                });

                actions.Add(new Action
                {
                    ActionId = Guid.Parse("0DB98EB1-45D1-4D1F-8CF1-94E08E89BC1B"),
                    Name = "ListMessagesScheduled",
                    DisplayName = "List Scheduled Messages",
                    Description = "Show messages currently in the Scheduled sub queue",
                    Method = "GET",
                    Fields = new List<Field>
                    {
                        resourceNameField,
                        categoryNameField,
                        applicationNameField
                    }
                });

                // The two purge actions are separate: Purge removes active messages only, and
                // PurgeDeadLetter below removes dead-letter messages only.
                actions.Add(new Action
                {
                    ActionId = Guid.Parse("AC54E297-5EB8-4212-856D-AB45C870621C"),
                    Name = "Purge",
                    DisplayName = "Purge Messages",
                    Description = "Remove all active messages currently on the Queue (Not including Dead Letter)",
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
                    ActionId = Guid.Parse("BFB041A8-FDD6-46F0-A2EA-74A4185827E1"),
                    Name = "PurgeDeadLetter",
                    DisplayName = "Purge Dead Letter",
                    Description = "Remove all messages currently on the Dead Letter sub queue",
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
                    ActionId = Guid.Parse("5C72E32D-C25B-4034-8AE1-F714CAD813DE"),
                    Name = "Enable",
                    DisplayName = "Enable",
                    Description = "Enable queue",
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
                    ActionId = Guid.Parse("18EB6BE8-0492-4199-8F13-888C183230EA"),
                    Name = "Disable",
                    DisplayName = "Disable",
                    Description = "Disable queue",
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
                    ActionId = Guid.Parse("53E50193-C325-402D-9B42-30BE33861F16"),
                    Name = "Edit",
                    DisplayName = "Edit",
                    Description = "Edit queue Monitoring thresholds",
                    Method = "GET",
                    Fields = new List<Field>
                    {
                        resourceNameField,
                        categoryNameField,
                        applicationNameField
                    }
                });

                #endregion
            }

            // Topics have no message listing or purge actions here, only details, enable, disable
            // and edit.
            if (Strings.Compare(filter, "Service Bus Topic", true))
            {
                #region Service Bus Topic

                actions.Add(new Action
                {
                    ActionId = Guid.Parse("113969F8-79AE-47C6-90A9-41CE27F7DC6C"),
                    Name = "Details",
                    DisplayName = "Details",
                    Description = "Show topic details",
                    Method = "GET",
                    Fields = new List<Field>
                    {
                        resourceNameField,
                        categoryNameField,
                        applicationNameField
                    }
                });

                actions.Add(new Action
                {
                    ActionId = Guid.Parse("94C6CF91-9C05-468E-812C-A614BBF57DD3"),
                    Name = "Enable",
                    DisplayName = "Enable",
                    Description = "Enable topic",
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
                    ActionId = Guid.Parse("6BA607DE-D259-4D9A-AFCB-111298837876"),
                    Name = "Disable",
                    DisplayName = "Disable",
                    Description = "Disable topic",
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
                    ActionId = Guid.Parse("103D4F7F-4BBD-4DB3-BDEC-C61F003E802A"),
                    Name = "Edit",
                    DisplayName = "Edit",
                    Description = "Edit topic Monitoring thresholds",
                    Method = "GET",
                    Fields = new List<Field>
                    {
                        resourceNameField,
                        categoryNameField,
                        applicationNameField
                    }
                });

                #endregion
            }

            // The subscription actions mirror the queue set, without the scheduled listing and
            // without dead-letter resubmit.
            if (Strings.Compare(filter, "Service Bus Topic Subscription", true))
            {
                #region Service Bus Topic Subscription

                actions.Add(new Action
                {
                    ActionId = Guid.Parse("EE5371AA-E036-444A-91FB-2DC7875AA709"),
                    Name = "ListMessages",
                    DisplayName = "List Active Messages",
                    Description = "Show messages currently in the Active sub queue for Subscription",
                    Method = "GET",
                    Fields = new List<Field>
                    {
                        resourceNameField,
                        categoryNameField,
                        applicationNameField
                    }
                });

                actions.Add(new Action
                {
                    ActionId = Guid.Parse("F8FEFFF8-DDF6-4AEE-AE81-03C1BCE4E299"),
                    Name = "ListMessagesDeadLetter",
                    DisplayName = "List Dead Letter Messages",
                    Description = "Show messages currrently in the Dead Letter sub queue for Subscription",
                    Method = "GET",
                    Fields = new List<Field>
                    {
                        resourceNameField,
                        categoryNameField,
                        applicationNameField
                    }
                });

                actions.Add(new Action
                {
                    ActionId = Guid.Parse("7AFFB906-F914-42DD-A803-BF37EE1AD690"),
                    Name = "Purge",
                    DisplayName = "Purge Messages",
                    Description = "Remove all active messages currently on the Subscription (Not including Dead Letter)",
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
                    ActionId = Guid.Parse("C4B37690-517D-4902-A9A7-A904589147CA"),
                    Name = "PurgeDeadLetter",
                    DisplayName = "Purge Dead Letter",
                    Description = "Remove all messages currently on the Dead Letter Subscription",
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
                    ActionId = Guid.Parse("30E0D27D-B756-4F58-AF0C-690658F02C95"),
                    Name = "Enable",
                    DisplayName = "Enable",
                    Description = "Enable the Service Bus Topic Subscription",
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
                    ActionId = Guid.Parse("A29A0490-4798-42F4-9070-1C95AB6850CC"),
                    Name = "Disable",
                    DisplayName = "Disable",
                    Description = "Disable the Service Bus Topic Subscription",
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
                    ActionId = Guid.Parse("23E961D0-20F1-4D59-BCEA-2822A4B535F8"),
                    Name = "Edit",
                    DisplayName = "Edit",
                    Description = "Edit monitoring thresholds for the Subscription",
                    Method = "GET",
                    Fields = new List<Field>
                    {
                        resourceNameField,
                        categoryNameField,
                        applicationNameField
                    }
                });

                actions.Add(new Action
                {
                    ActionId = Guid.Parse("754D1E68-391B-4241-A8D0-F1EB3811E5C0"),
                    Name = "Details",
                    DisplayName = "Details",
                    Description = "Show details for Service Bus Topic Subscription",
                    Method = "GET",
                    Fields = new List<Field>
                    {
                        resourceNameField,
                        categoryNameField,
                        applicationNameField
                    }
                });

                #endregion
            }

            // The Resource Group action here pairs with the Resource Group branch in Details,
            // which fills the body and returns OK.
            if (Strings.Compare(filter, "Resource Group", true))
            {
                #region Resource Group

                actions.Add(new Action
                {
                    ActionId = Guid.Parse("9F2E4BA9-4453-46DF-A6F4-64C932C53918"),
                    DisplayName = "Details",
                    Name = "Details",
                    Description = "Show details for the Resource Group",
                    Method = "GET",
                    Fields = new List<Field>
                    {
                        resourceNameField,
                        categoryNameField,
                        applicationNameField
                    }
                });

                #endregion
            }

            // This test calls Strings.Compare without the third argument, unlike the Resource
            // Group test above. The same two-argument form is used for the Azure Subscription
            // match in Details.
            if (Strings.Compare(filter, "Azure Subscription"))
            {
                #region Azure Subscription

                actions.Add(new Action
                {
                    ActionId = Guid.Parse("A104FCE7-1FE3-45B1-A723-02C62F4A5F0B"),
                    DisplayName = "Details",
                    Name = "Details",
                    Description = "View details for the Subscription",
                    Method = "GET",
                    Fields = new List<Field>
                    {
                        resourceNameField,
                        categoryNameField,
                        applicationNameField
                    }
                });

                #endregion
            }

            // Offers a details action for the MSMQ service itself. Details answers it with the
            // MSMQ branch and its two templates.
            if (Strings.Compare(filter, "MSMQ", true))
            {
                #region Service

                actions.Add(new Action()
                {
                    ActionId = Guid.Parse("F09B82CB-E889-481F-9C37-337701819C30"),
                    Name = "Details",
                    DisplayName = "Details",
                    Description = "Show Message Queuing Service details",
                    Method = "GET",
                    Fields = new()
                    {
                        resourceNameField,
                        categoryNameField,
                        applicationNameField
                    }
                });

                #endregion
            }

            // Private and public queues get this Details action in addition to the listing, edit
            // and purge actions in the next block. A system queue or journal queue gets only those
            // next three.
            if (Strings.Compare(filter, "MSMQ Private Queue", true) ||
                Strings.Compare(filter, "MSMQ Public Queue", true))
            {
                #region Queue

                // This action uses the same Guid as the MSMQ service Details action above. The two
                // can be told apart only by the category they were requested for.
                actions.Add(new Action()
                {
                    ActionId = Guid.Parse("F09B82CB-E889-481F-9C37-337701819C30"),
                    Name = "Details",
                    DisplayName = "Details",
                    Description = "Show queue details",
                    Method = "GET",
                    Fields = new()
                    {
                        resourceNameField,
                        categoryNameField,
                        applicationNameField
                    }
                });

                #endregion
            }

            // The journal, private, public and system queue categories all share the listing, edit
            // and purge actions added in this block.
            if (Strings.Compare(filter, "MSMQ Journal Queue", true) ||
                Strings.Compare(filter, "MSMQ Private Queue", true) ||
                Strings.Compare(filter, "MSMQ Public Queue", true) ||
                Strings.Compare(filter, "MSMQ System Queue", true))
            {
                #region List Messages

                // A paged listing, like the ActiveMQ one. It takes the page field in addition to
                // the three hidden name fields.
                actions.Add(new Action()
                {
                    ActionId = Guid.Parse("16A6F3AC-12C3-4C7E-BDEE-5A54E76DBEEE"),
                    Name = "ListMessages",
                    DisplayName = "List messages",
                    Description = "Show a list with the messages currently on the queue",
                    Method = "GET",
                    Fields = new()
                    {
                        resourceNameField,
                        categoryNameField,
                        applicationNameField,
                        pageField
                    }
                });

                #endregion

                #region Edit

                actions.Add(new Action()
                {
                    ActionId = Guid.Parse("C412BC63-6B05-49E3-85CF-3F854FFB82E3"),
                    Name = "Edit",
                    DisplayName = "Edit",
                    Description = "Edit monitoring thresholds for the topicSubscription",
                    Method = "GET",
                    Fields = new()
                    {
                        resourceNameField,
                        categoryNameField,
                        applicationNameField
                    }
                });
                #endregion

                #region Purge

                // Uses POST, like the other purge actions in the list.
                actions.Add(new Action()
                {
                    ActionId = Guid.Parse("0A642D85-BEF1-4F63-B4E3-FC154584B11A"),
                    Name = "Purge",
                    DisplayName = "Purge",
                    Description = "Remove all the messages currently on the topicSubscription",
                    Method = "POST",
                    Fields = new()
                    {
                        resourceNameField,
                        categoryNameField,
                        applicationNameField
                    }
                });

                #endregion
            }

            // Returns an empty list when the filter matches none of the categories.
            return actions;
        }

        /// <summary>
        /// The settings are passed by ref but never reassigned, so only the object they refer to
        /// changes. Debug output, the environment, cache time and Service Bus list all come from
        /// the model, except cache time, which is fixed.
        /// </summary>
        public static void UpdateServiceSettingsFromModel(ref IServiceSettings settings, SettingsModel settingsModel)
        {
            // DebugFlag.DebugMode is static, so this setting applies to the whole process, not
            // only to this settings object.
            DebugFlag.DebugMode = settingsModel.Debug;

            settings.EnableDebugOutput = settingsModel.Debug;
            settings.Environment = settingsModel.Environment;
            // The cache time is always set to 10, whatever the model holds. The cast on the next
            // line throws InvalidCastException if settings is not an ExtendedServiceSettings. By
            // then the earlier assignments, including the static debug flag, have already been
            // applied.
            settings.DefaultCacheTime = 10;

            ((ExtendedServiceSettings)settings).ServiceBuses = settingsModel.ServiceBuses;
        }
    }
}
