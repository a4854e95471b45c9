/*
 * Declares three public classes named for OpenAI, Azure OpenAI and Ollama chat-client factories,
 * each with an empty body and no members.
 */
using System.Security.Cryptography;
using Microsoft.Extensions.AI;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Caching.Hybrid;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Gallerel.Agent.PickupService.Abstractions;
using OllamaSharp;
using OpenAI;

namespace Gallerel.Agent.PickupService.Extensions;

public class OpenAIChatClientFactory
{
}

public class AzureOpenAIChatClientFactory
{
}

public class OllamaChatClientFactory
{
}
