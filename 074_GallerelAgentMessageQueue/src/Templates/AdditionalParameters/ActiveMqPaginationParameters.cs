using Gallerel.Agent.Core;

namespace Gallerel.Agent.MessageQueue.Templates.AdditionalParameters;

/// <summary>
///     Additional parameters for ActiveMQ ListMessages command.
/// </summary>
[AdditionalParameters("ActiveMQ Queue_ListMessages")]
public class ActiveMqPaginationParameters : PaginationParametersBase
{
    /// <summary>
    /// Lists only text messages when set.
    /// </summary>
    [Microsoft.AspNetCore.Mvc.FromQuery] public bool HideNonTextMessages { get; set; }
}
