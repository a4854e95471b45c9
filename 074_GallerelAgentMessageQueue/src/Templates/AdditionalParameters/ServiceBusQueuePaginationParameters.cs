using Gallerel.Agent.Core;

namespace Gallerel.Agent.MessageQueue.Templates.AdditionalParameters;

/// <summary>
///     Additional parameters for Azure Service Bus Queue ListMessages command.
/// </summary>
[AdditionalParameters("Service Bus Queue_ListMessages")]
public class ServiceBusQueuePaginationParameters : PaginationParametersBase;
