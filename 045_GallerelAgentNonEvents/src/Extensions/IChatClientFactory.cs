/*
 * Declares a single factory method that supplies an IChatClient, the Microsoft.Extensions.AI chat
 * abstraction, to its callers.
 */
using System.Collections.Concurrent;

using Microsoft.Extensions.AI;

using Gallerel.Agent.NonEvents.Models.Settings;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SecretManagement.Configuration;

using OllamaSharp;

using OpenAI;

namespace Gallerel.Agent.NonEvents.Extensions;

public interface IChatClientFactory
{
    IChatClient GetChatClient();
}
