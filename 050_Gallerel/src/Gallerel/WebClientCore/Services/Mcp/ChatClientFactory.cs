using Microsoft.Extensions.AI;
using Gallerel.Libraries.Model.Config.SystemParameters;
using OllamaSharp;

namespace Gallerel.WebClientCore.Services.Mcp;

/// <summary>
/// A configured chat client plus the reason it could not be built when it does not exist.
/// </summary>
public sealed record ChatClientBuild(IChatClient? Client, string? Problem);

/// <summary>
/// Builds a chat client from the stored AI settings.
/// </summary>
public sealed class ChatClientFactory : IChatClientFactory
{
    /// <summary>
    /// The factory produces named HTTP clients; the Ollama client takes its base address and key
    /// header from the one handed out here.
    /// </summary>
    private readonly IHttpClientFactory httpClientFactory;

    public ChatClientFactory(IHttpClientFactory httpClientFactory)
    {
        this.httpClientFactory = httpClientFactory;
    }

    /// <summary>
    /// Never throws for a bad configuration: the result holds either a client or a message saying
    /// why there is none, never both.
    /// </summary>
    public ChatClientBuild Build(AiConfig config, string? apiKey)
    {
        if (string.IsNullOrWhiteSpace(config.Model))
        {
            return new ChatClientBuild(null, "No model is configured.");
        }

        var resolved = ModelEndpoint.Resolve(config);

        // Without a usable endpoint the resolution says why.
        if (resolved.Endpoint is null)
        {
            return new ChatClientBuild(null, resolved.Problem!);
        }

        try
        {
            var uri = resolved.Endpoint.Address;

            // Provider names are matched exactly and case-sensitively; any other spelling falls
            // through to null and is reported as unsupported.
            IChatClient? chatClient = config.Provider switch
            {
                "Ollama" => BuildOllama(config, uri, apiKey),
                "OpenAI" => BuildOpenAI(config, uri, apiKey),
                "AzureOpenAI" => BuildAzure(config, uri, apiKey),
                "OpenAICompatible" => BuildCompatible(config, uri, apiKey),
                _ => null,
            };

            // A null here means either an unknown provider or a builder that found a required
            // value missing; Missing words the message per provider.
            if (chatClient is null)
            {
                return new ChatClientBuild(null, Missing(config));
            }

            // Tool calls are driven by the function-invocation middleware.
            return new ChatClientBuild(
                new ChatClientBuilder(chatClient).UseFunctionInvocation().Build(),
                null);
        }
        catch (ArgumentException ex)
        {
            // The SDK rejects a missing credential at construction, not at call time.
            return new ChatClientBuild(null, ex.Message);
        }
    }

    private static string Missing(AiConfig config)
    {
        return config.Provider switch
        {
            "OpenAI" => "OpenAI needs an API key.",
            "AzureOpenAI" => "Azure OpenAI needs an endpoint, a deployment name and an API key.",
            _ => $"The provider '{config.Provider}' is not supported.",
        };
    }

    private OllamaApiClient BuildOllama(AiConfig config, Uri address, string? apiKey)
    {
        var httpClient = httpClientFactory.CreateClient("OllamaClient");
        // Base address and headers are set on this client instance only, so a key given for one
        // build is not sent by another.
        httpClient.BaseAddress = address;

        if (!string.IsNullOrWhiteSpace(apiKey))
        {
            httpClient.DefaultRequestHeaders.Authorization =
                new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", apiKey);
        }

        return new OllamaApiClient(httpClient, config.Model);
    }

    private static IChatClient? BuildOpenAI(AiConfig config, Uri address, string? apiKey)
    {
        // Returning null rather than building with an empty key lets the caller report a plain
        // message instead of an SDK exception.
        if (string.IsNullOrWhiteSpace(apiKey))
        {
            return null;
        }

        var options = new OpenAI.OpenAIClientOptions { Endpoint = address };
        return new OpenAI.OpenAIClient(new System.ClientModel.ApiKeyCredential(apiKey), options)
            .GetChatClient(config.Model)
            .AsIChatClient();
    }

    // Azure is addressed by deployment, which takes the place of the model.
    private static IChatClient? BuildAzure(AiConfig config, Uri address, string? apiKey)
    {
        // Both the deployment name and the key are required; either one blank yields no client.
        if (string.IsNullOrWhiteSpace(config.DeploymentName) || string.IsNullOrWhiteSpace(apiKey))
        {
            return null;
        }

        var options = new OpenAI.OpenAIClientOptions { Endpoint = address };
        return new OpenAI.OpenAIClient(new System.ClientModel.ApiKeyCredential(apiKey), options)
            .GetChatClient(config.DeploymentName)
            .AsIChatClient();
    }

    /// <summary>
    /// Never returns null, so a compatible provider only fails through an exception from the SDK.
    /// </summary>
    private static IChatClient BuildCompatible(AiConfig config, Uri address, string? apiKey)
    {
        // Local servers usually take no key, but the SDK insists on one being present.
        var credential = new System.ClientModel.ApiKeyCredential(
            string.IsNullOrWhiteSpace(apiKey) ? "no-key" : apiKey);

        var options = new OpenAI.OpenAIClientOptions { Endpoint = address };
        return new OpenAI.OpenAIClient(credential, options)
            .GetChatClient(config.Model)
            .AsIChatClient();
    }
}
