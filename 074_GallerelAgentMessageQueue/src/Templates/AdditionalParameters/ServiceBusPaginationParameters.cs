using Gallerel.Agent.Core;

namespace Gallerel.Agent.MessageQueue.Templates.AdditionalParameters;

/// <summary>
///     Additional parameters for Azure Service Bus Topic Subscription ListMessages command.
/// </summary>
[AdditionalParameters("Service Bus Topic Subscription_ListMessages")]
public class ServiceBusPaginationParameters : PaginationParametersBase;
