namespace Gallerel.WebClientCore.Services.Mcp;

using Gallerel.Libraries.Model.Config.SystemParameters;

/// <summary>
/// Where the configured language model is served, and which address is checked to see whether it answers.
/// </summary>
/// <param name="Address">The address the model is served from.</param>
/// <param name="ProbeAddress">The provider's management address that the health probe calls.</param>
public sealed record ModelEndpoint(Uri Address, Uri ProbeAddress)
{
    /// <summary>OpenAI's own endpoint, used when no endpoint is given.</summary>
    public static readonly Uri OpenAIDefault = new("https://api.openai.com/v1");

    /// <summary>
    /// Works out where a model is served, and what that means for checking it: the OpenAI family is
    /// <c>/models</c>, the Ollama family is <c>/api/tags</c>, and an Azure endpoint is first expanded
    /// from a plain resource URL to its <c>openai/v1</c> address.
    /// </summary>
    public static ModelEndpointResolution Resolve(AiConfig config)
    {
        ArgumentNullException.ThrowIfNull(config);

        try
        {
            // Every branch builds a Uri, so a malformed endpoint from any provider lands in the
            // catch below instead of escaping to the caller.
            return config.Provider switch
            {
                "Ollama" => Required(config, address => new ModelEndpoint(address, new Uri(address, "api/tags"))),
                "OpenAI" => Found(OpenAIFamily(!string.IsNullOrWhiteSpace(config.Endpoint) ? new Uri(config.Endpoint) : OpenAIDefault)),
                "AzureOpenAI" => Required(config, address => OpenAIFamily(AzureV1Endpoint(address))),
                "OpenAICompatible" => Required(config, OpenAIFamily),
                _ => Unresolved($"The provider '{config.Provider}' is not supported.")
            };
        }
        catch (UriFormatException exception)
        {
            // The provider name is not repeated here; the exception message already says what was
            // wrong with the string.
            return Unresolved($"The endpoint is not a valid URL: {exception.Message}");
        }
    }

    private static ModelEndpointResolution Required(AiConfig config, Func<Uri, ModelEndpoint> resolve)
    {
        return string.IsNullOrWhiteSpace(config.Endpoint)
            ? Unresolved(config.Provider == "AzureOpenAI"
                ? "Azure OpenAI needs an endpoint, a deployment name and an API key."
                : $"{config.Provider} needs an endpoint.")
            : Found(resolve(new Uri(config.Endpoint)));
    }

    private static ModelEndpoint OpenAIFamily(Uri address)
        => new(address, new Uri($"{address.AbsoluteUri.TrimEnd('/')}/models"));

    private static Uri AzureV1Endpoint(Uri endpoint)
    {
        var value = endpoint.OriginalString.Trim().TrimEnd('/');
        // The longer suffix is tried first; otherwise "/openai/v1" would never match, since it
        // does not end in "/openai".
        foreach (var suffix in new[] { "/openai/v1", "/openai" })
        {
            if (value.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
            {
                value = value[..^suffix.Length];
                break;
            }
        }

        // The trailing slash matters: relative paths resolved against this address keep the "v1"
        // segment.
        return new Uri($"{value}/openai/v1/");
    }

    private static ModelEndpointResolution Found(ModelEndpoint endpoint) => new(endpoint, null);

    private static ModelEndpointResolution Unresolved(string problem) => new(null, problem);
}
