/*
 * Stores monitoring thresholds for Service Bus topics and topic subscriptions in an in-memory
 * agent settings model, and switches queues, topics and subscriptions between Active and Disabled
 * through the Service Bus administration client. Both save methods first resolve the application's
 * Service Bus option with LocateServiceBusOptionAndManagers, return null if that reports an error,
 * and otherwise change that option's SpecificTopics list in place and return the same model.
 * EnableDisable picks a toggle method by category name and runs it through EnableAndDisableHelper,
 * which turns the returned status or any exception into an ExecutedActionMessage and logs
 * failures. The toggle methods block on the async administration calls. Two small helpers build
 * auto-forward dropdown items and map a tab name to a message type.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Azure;
using Azure.Messaging.ServiceBus.Administration;

using Microsoft.Extensions.Logging;


using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models;
using Gallerel.Agent.MessageQueue.Extensions;
using Gallerel.Agent.MessageQueue.Helpers;
using Gallerel.Agent.MessageQueue.Models;
using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Libraries.Service.Models;
using Gallerel.Libraries.Agent.Dtos.Actions;
using EntityStatus = Azure.Messaging.ServiceBus.Administration.EntityStatus;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Helpers;

public partial class ServiceBusHelper : IServiceBusHelper
{
  /// <summary>
  /// Builds one anonymous option per level for a selection list. Value is the enum's integer and
  /// Status is always empty. Selected is "selected" only on the level equal to the argument, so a
  /// value outside the four listed levels marks none of them.
  /// </summary>
  public List<object> GetAutoForwardLevels(AutoForwardEvaluation selected)
  {
    // The order of this array is the order of the returned options.
    var levels = new[]
      {
        AutoForwardEvaluation.UseThresholds,
        AutoForwardEvaluation.Ok,
        AutoForwardEvaluation.Warning,
        AutoForwardEvaluation.Error
        };

    return levels
      .Select(level => (object)new
      {
        Text = GetAutoForwardLevelText(level),
        Value = (int)level,
        Status = string.Empty,
        Selected = level == selected ? "selected" : string.Empty
      })
      .ToList();
  }



  /// <summary>
  /// The four known levels get fixed labels. Any other value falls back to the enum member's name.
  /// </summary>
  private static string GetAutoForwardLevelText(AutoForwardEvaluation level)
  {
    return level switch
    {
      AutoForwardEvaluation.UseThresholds => "Use configured thresholds",
      AutoForwardEvaluation.Ok => "Always OK",
      AutoForwardEvaluation.Warning => "Raise Warning",
      AutoForwardEvaluation.Error => "Raise Error",
      _ => level.ToString()
    };
  }

  /// <summary>
  /// Finds an existing entry by resource name and namespace and overwrites its fields, or appends a
  /// new entry with an empty subscription list. The returned model is the same instance that was
  /// passed in and changed.
  /// </summary>
  public AgentSettingsModel SaveTopic(
   ActionPostRequestDto data,
   AgentSettingsModel agentSettingsModel)
  {


    // The result carries Error, ServiceBusOption and NamespaceName, which are used below.
    LocateServiceBusResult locateServiceBusResult
      = LocateServiceBusOptionAndManagers(data.ApplicationName, agentSettingsModel.Monitoring.ServiceBuses);

    // A lookup error ends the call with null and the settings unchanged, so callers must handle a
    // null result.
    if (locateServiceBusResult.Error != null)
    {
      return null;
    }

    ArgumentNullException.ThrowIfNull(data);
    // Data holds the JSON text that is deserialized into TopicThresholds below.
    ArgumentNullException.ThrowIfNull(data.Data);

    var serviceBusOption = locateServiceBusResult.ServiceBusOption;
    var namespaceName = locateServiceBusResult.NamespaceName;

    //Topic
    var topicThresholds = Newtonsoft.Json.JsonConvert.DeserializeObject<TopicThresholds>(data.Data);

    // Both the topic name and the namespace must match through _messageQueueHelper.Compare. Only
    // the first match is updated.
    var specificTopic = serviceBusOption.SpecificTopics.FirstOrDefault(
      q => _messageQueueHelper.Compare(q.TopicName, data.ResourceName) &&
            _messageQueueHelper.Compare(q.ServiceBusName, namespaceName));

    if (specificTopic != null)
    {
      // TimeSpan.Parse throws on null or malformed text ("00:05:00" gives five minutes), before
      // any field of the existing entry is changed.
      var warningTimeSpan = TimeSpan.Parse(topicThresholds.WarningTimeSpan);
      var errorTimeSpan = TimeSpan.Parse(topicThresholds.ErrorTimeSpan);

      // Update existing specific topic
      specificTopic.TopicSettings.EvaluationType = topicThresholds.TopicEvaluationType;
      // TopicSettings holds a separate set of evaluation values. The entry's own evaluation fields
      // are assigned next from different properties of the thresholds.
      specificTopic.TopicSettings.WarningQuota = topicThresholds.TopicWarningQuota;
      specificTopic.TopicSettings.ErrorQuota = topicThresholds.TopicErrorQuota;

      specificTopic.Description = topicThresholds.TopicDescription;
      specificTopic.EvaluationType = topicThresholds.EvaluationType;
      specificTopic.WarningQuota = topicThresholds.WarningQuota;
      specificTopic.ErrorQuota = topicThresholds.ErrorQuota;
      specificTopic.WarningTimeSpan = warningTimeSpan;
      specificTopic.ErrorTimeSpan = errorTimeSpan;
      specificTopic.WarningLimit = topicThresholds.WarningLimit;
      specificTopic.ErrorLimit = topicThresholds.ErrorLimit;
    }
    else
    {

      // Add new specific topic
      var specificTopicSubscription = new SpecificTopic()
      {
        TopicName = data.ResourceName,
        ServiceBusName = namespaceName,
        Description = topicThresholds.TopicDescription,
        TopicSettings = new()
        {
          EvaluationType = topicThresholds.TopicEvaluationType,
          WarningQuota = topicThresholds.TopicWarningQuota,
          ErrorQuota = topicThresholds.TopicErrorQuota
        },
        SpecificTopicSubscriptions = [],
        EvaluationType = topicThresholds.EvaluationType,
        WarningQuota = topicThresholds.WarningQuota,
        ErrorQuota = topicThresholds.ErrorQuota,
        WarningTimeSpan = TimeSpan.Parse(topicThresholds.WarningTimeSpan),
        ErrorTimeSpan = TimeSpan.Parse(topicThresholds.ErrorTimeSpan),
        WarningLimit = topicThresholds.WarningLimit,
        ErrorLimit = topicThresholds.ErrorLimit
      };

      // The new entry goes at the end of the list. This method does not re-sort the list.
      serviceBusOption.SpecificTopics.Add(specificTopicSubscription);

    }

    return agentSettingsModel;
  }

  /// <summary>
  /// The resource name is split into a topic name and a subscription name. There are three cases:
  /// update a known subscription, add a subscription under a known topic, or create the topic entry
  /// along with its first subscription. The list is then re-sorted and the same model is returned.
  /// </summary>
  public AgentSettingsModel SaveTopicSubscription(
    ActionPostRequestDto data,
    AgentSettingsModel agentSettingsModel)
  {
    LocateServiceBusResult locateServiceBusResult
      = LocateServiceBusOptionAndManagers(data.ApplicationName, agentSettingsModel.Monitoring.ServiceBuses);


    if (locateServiceBusResult.Error != null)
    {
      return null;
    }

    // If the lookup succeeds without an option, this throws ArgumentNullException with the
    // parameter name "ServiceBusOption".
    var serviceBusOption = locateServiceBusResult.ServiceBusOption ?? throw new ArgumentNullException("ServiceBusOption");
    var namespaceName = locateServiceBusResult.NamespaceName;

    ArgumentNullException.ThrowIfNull(data);
    ArgumentNullException.ThrowIfNull(data.Data);

    // Subscription thresholds are read with the QueueThresholds shape.
    var subscriptionThresholds = Newtonsoft.Json.JsonConvert.DeserializeObject<QueueThresholds>(data.Data);

    // JSON text "null" deserializes to null and is rejected here.
    ArgumentNullException.ThrowIfNull(subscriptionThresholds);

    // Both names come back through out parameters. They are used for matching and are stored on
    // any new entries.
    GetTopicSubscriptionPathName(data.ResourceName, out var topicName, out var topicSubscriptionName);

    var specificTopic = serviceBusOption.SpecificTopics.FirstOrDefault(
      q => _messageQueueHelper.Compare(q.TopicName, topicName) &&
      _messageQueueHelper.Compare(q.ServiceBusName, namespaceName));

    var serviceBusOptionTopicSubscriptionDefault = serviceBusOption.TopicSubscriptionDefault;

    if (specificTopic != null)
    {
      // A subscription entry matches only when both its stored topic name and its subscription
      // name compare equal.
      var specificTopicSubscription = specificTopic
        .SpecificTopicSubscriptions.FirstOrDefault(spSub =>
      Gallerel.Libraries.Common.Generic.Strings.Compare(spSub.TopicName, topicName, true) &&
      Gallerel.Libraries.Common.Generic.Strings.Compare(spSub.SubscriptionName, topicSubscriptionName, true));

      if (specificTopicSubscription != null)
      {
        // Description and DeleteMessageOnResubmit are assigned before the TimeSpan.Parse calls. A
        // malformed time span therefore throws after these two fields have already changed.
        specificTopicSubscription.Description = subscriptionThresholds.Description;
        specificTopicSubscription.DeleteMessageOnResubmit = subscriptionThresholds.DeleteMessageOnResubmit;
        specificTopicSubscription.WarningTimeSpan = TimeSpan.Parse(subscriptionThresholds.WarningTimeSpan);
        specificTopicSubscription.ErrorTimeSpan = TimeSpan.Parse(subscriptionThresholds.ErrorTimeSpan);
        specificTopicSubscription.WarningLimit = subscriptionThresholds.WarningLimit;
        specificTopicSubscription.ErrorLimit = subscriptionThresholds.ErrorLimit;
        specificTopicSubscription.EvaluationType = subscriptionThresholds.EvaluationType;
        specificTopicSubscription.AutoForwardLevel = subscriptionThresholds.AutoForwardLevel;
        specificTopicSubscription.ErrorQuota = subscriptionThresholds.ErrorQuota;
        specificTopicSubscription.WarningQuota = subscriptionThresholds.WarningQuota;
        // A null stays null. Otherwise GetValueOrDefault returns the stored value unchanged.
        specificTopicSubscription.IgnoreDateTimeUtc = subscriptionThresholds.IgnoreDateTimeUtc is null ? null : subscriptionThresholds.IgnoreDateTimeUtc.GetValueOrDefault();
        specificTopicSubscription.OnlyIgnoreDateTimeUtcSet = subscriptionThresholds.OnlyIgnoreDateTimeUtcSet;

        specificTopicSubscription.WarningDeliveryCount = subscriptionThresholds.WarningDeliveryCount;
        specificTopicSubscription.ErrorDeliveryCount = subscriptionThresholds.ErrorDeliveryCount;
        specificTopicSubscription.DeliveryCountEvaluationType = subscriptionThresholds.DeliveryCountEvaluationType;
      }
      else
      {
        // The new subscription records the namespace and topic name alongside its own thresholds.
        specificTopic.SpecificTopicSubscriptions.Add(new()
        {
          ServiceBusName = namespaceName,
          TopicName = topicName,
          SubscriptionName = topicSubscriptionName,
          Description = subscriptionThresholds.Description,
          DeleteMessageOnResubmit = subscriptionThresholds.DeleteMessageOnResubmit,
          WarningTimeSpan = TimeSpan.Parse(subscriptionThresholds.WarningTimeSpan),
          ErrorTimeSpan = TimeSpan.Parse(subscriptionThresholds.ErrorTimeSpan),
          EvaluationType = subscriptionThresholds.EvaluationType,
          AutoForwardLevel = subscriptionThresholds.AutoForwardLevel,
          WarningLimit = subscriptionThresholds.WarningLimit,
          ErrorLimit = subscriptionThresholds.ErrorLimit,
          WarningQuota = subscriptionThresholds.WarningQuota,
          ErrorQuota = subscriptionThresholds.ErrorQuota,
          IgnoreDateTimeUtc = subscriptionThresholds.IgnoreDateTimeUtc is null ? null : subscriptionThresholds.IgnoreDateTimeUtc.GetValueOrDefault(),
          OnlyIgnoreDateTimeUtcSet = subscriptionThresholds.OnlyIgnoreDateTimeUtcSet,
          WarningDeliveryCount = subscriptionThresholds.WarningDeliveryCount,
          ErrorDeliveryCount = subscriptionThresholds.ErrorDeliveryCount,
          DeliveryCountEvaluationType = subscriptionThresholds.DeliveryCountEvaluationType
        });
      }
    }
    else
    {
      // With no entry for the topic, a new one is created. Its quotas and evaluation type come
      // from TopicDefault, while its time spans and limits come from TopicSubscriptionDefault.
      serviceBusOption.SpecificTopics.Add(new()
      {
        TopicName = topicName,
        ServiceBusName = namespaceName,
        Description = string.Empty,
        ErrorQuota = serviceBusOption.TopicDefault.ErrorQuota,
        WarningQuota = serviceBusOption.TopicDefault.WarningQuota,
        EvaluationType = serviceBusOption.TopicDefault.EvaluationType,
        WarningTimeSpan = serviceBusOption.TopicSubscriptionDefault.WarningTimeSpan,
        ErrorTimeSpan = serviceBusOption.TopicSubscriptionDefault.ErrorTimeSpan,
        WarningLimit = serviceBusOption.TopicSubscriptionDefault.WarningLimit,
        ErrorLimit = serviceBusOption.TopicSubscriptionDefault.ErrorLimit,
        SpecificTopicSubscriptions = [new() {
            // The single starting subscription receives the same fields as in the add case above.
            ServiceBusName = namespaceName,
            TopicName = topicName,
            SubscriptionName = topicSubscriptionName,
            Description = subscriptionThresholds.Description,
            DeleteMessageOnResubmit = subscriptionThresholds.DeleteMessageOnResubmit,
            WarningTimeSpan = TimeSpan.Parse(subscriptionThresholds.WarningTimeSpan),
            ErrorTimeSpan = TimeSpan.Parse(subscriptionThresholds.ErrorTimeSpan),
            EvaluationType =subscriptionThresholds.EvaluationType,
            AutoForwardLevel = subscriptionThresholds.AutoForwardLevel,
            WarningLimit = subscriptionThresholds.WarningLimit,
            ErrorLimit = subscriptionThresholds.ErrorLimit,
            WarningQuota = subscriptionThresholds.WarningQuota,
            ErrorQuota = subscriptionThresholds.ErrorQuota
            , IgnoreDateTimeUtc = subscriptionThresholds.IgnoreDateTimeUtc is null ? null : subscriptionThresholds.IgnoreDateTimeUtc.GetValueOrDefault()
            , OnlyIgnoreDateTimeUtcSet = subscriptionThresholds.OnlyIgnoreDateTimeUtcSet
            , WarningDeliveryCount = subscriptionThresholds.WarningDeliveryCount
            , ErrorDeliveryCount = subscriptionThresholds.ErrorDeliveryCount
            , DeliveryCountEvaluationType = subscriptionThresholds.DeliveryCountEvaluationType
          }]
      });
    }

    // The list is sorted by namespace, then by topic. OrderBy is stable, so entries with equal
    // keys keep their order. The property is replaced with a new list, so a reference held to the
    // old list does not see later changes.
    serviceBusOption.SpecificTopics = serviceBusOption.SpecificTopics
      .OrderBy(sq => sq.ServiceBusName)
      .ThenBy(sq => sq.TopicName)
      .ToList();

    return agentSettingsModel;
  }

  /// <summary>
  /// This is a multfunction method which can handle both queues, topics and subscriptions.
  /// </summary>
  /// <returns>The outcome of the action, or the error from locating the Service Bus</returns>
  public object EnableDisable(string resourceName, string categoryName, string applicationName, AgentSettingsModel agentSettingsModel, bool enable = true)
  {
    // true maps to Active and false maps to Disabled. The status is passed to the helper and to
    // the topic and subscription actions.
    var entityStatus = enable ? EntityStatus.Active : EntityStatus.Disabled;

    // All three strings are changed in place by reference before use. The lookup, comparisons and
    // messages below all see the changed values.
    _messageQueueHelper.StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

    LocateServiceBusResult response = LocateServiceBusOptionAndManagers(applicationName, agentSettingsModel.Monitoring.ServiceBuses);

    // A null lookup result skips every branch and reaches the exception at the end.
    if (response != null)
    {
      if (response.Error != null)
      {
        // The lookup's Error object is returned as is, not wrapped in an ExecutedActionMessage.
        // This is why the return type is object.
        return response.Error;
      }

      if (Gallerel.Libraries.Common.Generic.Strings.Compare(categoryName, "Service Bus Topic", true))
      {
        // The lambda ignores its parameter and uses the captured status. Only the category strings
        // tested in this chain are supported.
        ExecutedActionMessage executedActionMessage = EnableAndDisableHelper(
          s => TopicAction(response.ServiceBusOption, response.NamespaceName, resourceName, entityStatus),
          "Service Bus Topic",
          resourceName,
          entityStatus);

        return executedActionMessage;
      }
      else if (Gallerel.Libraries.Common.Generic.Strings.Compare(categoryName, "Service Bus Topic Subscription", true))
      {
        // The message names only the subscription, not the topic.
        GetTopicSubscriptionPathName(resourceName, out var topicName, out var topicSubscriptionName);

        ExecutedActionMessage executedActionMessage = EnableAndDisableHelper(
          s => SubscriptionAction(response.ServiceBusOption, response.NamespaceName, topicName, topicSubscriptionName, entityStatus),
          "Service Bus Topic Subscription",
          topicSubscriptionName,
          entityStatus);

        return executedActionMessage;
      }
      else if (Gallerel.Libraries.Common.Generic.Strings.Compare(categoryName, "Service Bus Queue", true))
      {
        // The queue action receives the bool rather than the status. The helper still compares the
        // result against entityStatus.
        ExecutedActionMessage executedActionMessage = EnableAndDisableHelper(
          s => EnableDisableQueue(response.ServiceBusOption, response.NamespaceName, resourceName, enable),
          "Service Bus Queue",
          resourceName,
          entityStatus);

        return executedActionMessage;
      }
    }

    // An unmatched category or a null lookup result throws. The message names the action, for
    // example "(Disable)" when enable is false.
    throw new Exception($"There is no match for category {categoryName} to support the ({(enable ? "Enable" : "Disable")}) action");
  }

  /// <summary>
  /// This is a helper methed to execute the Enable/Disable functionality for topics, subscriptions and queues.
  /// </summary>
  public ExecutedActionMessage EnableAndDisableHelper(
    Func<EntityStatus, EntityStatus?> ServiceBusToggleStatus,
    string entityType,
    string name,
    EntityStatus entityStatus)
  {
    // The delegate is invoked with the requested status. A non-null result sets StatusOk to true,
    // but Message is set only when the returned status equals the requested one. If the service
    // reports a different status, Message keeps the value of a fresh ExecutedActionMessage.
    ExecutedActionMessage executedActionMessage = new();

    try
    {
      var result = ServiceBusToggleStatus.Invoke(entityStatus);

      if (result.HasValue)
      {
        executedActionMessage.StatusOk = true;

        if (entityStatus == EntityStatus.Active && result.Value == EntityStatus.Active)
        {
          executedActionMessage.Message = $"The {entityType} '{name}' is now Enabled";
        }
        else if (entityStatus == EntityStatus.Disabled && result.Value == EntityStatus.Disabled)
        {
          executedActionMessage.Message = $"The {entityType} '{name}' is now Disabled";
        }
      }
      else
      {
        // A null status is reported as a not-found failure and logged.
        executedActionMessage = new()
        {
          Message = $"Failed to perform action on {entityType} '{name}'.\r\nThe {entityType} name was not found",
          StatusOk = false
        };

        _logger.LogError(executedActionMessage.Message);
      }
    }
    catch (Exception ex)
    {
      // StatusOk is not set here, so it keeps the default of a new ExecutedActionMessage. The
      // exception text follows a line break in the message.
      executedActionMessage = new()
      {
        Message = $"Failed to perform action on {entityType} '{name}'.\r\n{ex.Message}"
      };

      _logger.LogError(ex, executedActionMessage.Message);
    }

    return executedActionMessage;
  }

  /// <summary>
  /// Reads the queue, sets its status, sends the update through a new admin client and returns the
  /// status reported back by the service. GetAwaiter().GetResult() rethrows the original exception
  /// rather than an AggregateException, so EnableAndDisableHelper sees the service's own message.
  /// </summary>
  public EntityStatus? EnableDisableQueue(
      ServiceBusOption sbOption,
      string namespacename,
      string queueName,
      bool enable)
  {
    var q = GetQueueAsync(sbOption, namespacename, queueName).GetAwaiter().GetResult();

    // q.Value holds the properties that are changed and then sent back in the update.
    q.Value.Status = enable == true ? EntityStatus.Active : EntityStatus.Disabled;

    var sbClient = CreateServiceBusAdminClient(sbOption, namespacename);

    var done = sbClient.UpdateQueueAsync(q.Value).GetAwaiter().GetResult();

    return done.Value.Status;
  }

  /// <summary>
  /// Reads the topic, sets the requested status, updates it and returns the status from the update
  /// response. Service errors surface as exceptions, which EnableAndDisableHelper catches.
  /// </summary>
  public EntityStatus? TopicAction(
      ServiceBusOption sbOption,
      string namespaceName,
      string topicName,
      EntityStatus entityStatus)
  {
    var sbClient = CreateServiceBusAdminClient(sbOption, namespaceName);

    var getTopic = sbClient.GetTopicAsync(topicName).GetAwaiter().GetResult();

    getTopic.Value.Status = entityStatus;

    // The Response from GetTopicAsync converts implicitly to its TopicProperties, so it can be
    // passed straight to the update.
    var updatedTopic = sbClient.UpdateTopicAsync(getTopic).GetAwaiter().GetResult();

    return updatedTopic.Value.Status;
  }

  /// <summary>
  /// Works the same way as TopicAction, but addresses the subscription by both topic name and
  /// subscription name.
  /// </summary>
  public EntityStatus? SubscriptionAction(
    ServiceBusOption sbOption,
    string namespacename,
    string topicName,
    string subscriptionName,
    EntityStatus entityStatus)
  {
    var sbClient = CreateServiceBusAdminClient(sbOption, namespacename);

    var getSubscription = sbClient.GetSubscriptionAsync(topicName, subscriptionName).GetAwaiter().GetResult();

    getSubscription.Value.Status = entityStatus;

    var updatedSubscription = sbClient.UpdateSubscriptionAsync(getSubscription).GetAwaiter().GetResult();

    return updatedSubscription.Value.Status;
  }

  /// <summary>
  /// A null, empty or whitespace tab name, or "Active", gives Active. "DeadLetter" and "Scheduled"
  /// map to their own types. Any other name throws NotImplementedException.
  /// </summary>
  public ServiceBusResourceMessageType GetQueueTypeFromTabName(string tabName)
  {
    if (string.IsNullOrWhiteSpace(tabName) || Gallerel.Libraries.Common.Generic.Strings.Compare(tabName, "Active", true))
    {
      return ServiceBusResourceMessageType.Active;
    }
    else if (Gallerel.Libraries.Common.Generic.Strings.Compare(tabName, "DeadLetter", true))
    {
      return ServiceBusResourceMessageType.DeadLetter;
    }
    else if (Gallerel.Libraries.Common.Generic.Strings.Compare(tabName, "Scheduled", true))
    {
      return ServiceBusResourceMessageType.Scheduled;
    }
    throw new NotImplementedException("Queue type not implemented in GetQueueTypeFromTabName.");
  }



}
