using Gallerel.Agent.FileFolder;

namespace Gallerel.Agent.FileFolder.Extensions;

/// <summary>
/// Factory for creating OpenAI chat clients.
/// This is a marker class used for logger resolution.
/// </summary>
public class OpenAIChatClientFactory
{
}

/// <summary>
/// Factory for creating Azure OpenAI chat clients.
/// This is a marker class used for logger resolution.
/// </summary>
public class AzureOpenAIChatClientFactory
{
}

/// <summary>
/// Factory for creating Ollama chat clients.
/// This is a marker class used for logger resolution.
/// </summary>
public class OllamaChatClientFactory
{
}
