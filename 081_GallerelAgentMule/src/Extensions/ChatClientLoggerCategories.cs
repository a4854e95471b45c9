namespace Gallerel.Agent.Mule.Extensions;

/// <summary>
/// Logger category for the OpenAI chat client.
/// </summary>
public class OpenAIChatClientFactory
{
}

/// <summary>
/// Logger category for the Azure OpenAI chat client.
/// </summary>
public class AzureOpenAIChatClientFactory
{
}

/// <summary>
/// Logger category for the Ollama chat client.
/// </summary>
public class OllamaChatClientFactory
{
}
