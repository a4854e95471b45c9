/*
 * Declares three empty public classes in the extensions namespace.
 */
namespace Gallerel.Agent.NonEvents.Extensions;

public class OpenAIChatClientFactory
{
}

public class AzureOpenAIChatClientFactory
{
}

public class OllamaChatClientFactory
{
}
