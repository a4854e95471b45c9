/*
 * Reads the AI system parameter from the Web API, gives the page its model configuration with the
 * stored key removed, and saves edits back with a PUT. When LoadAsync finds no provider in the
 * stored setting, it builds a configuration from the legacy Mcp configuration section, saves it
 * through SaveAsync and reads the setting again, so the imported values are what it returns. Every
 * request goes through SendAsync, which hands the caller and a request factory to AssistantWebApi
 * under the named client. Error bodies are searched for the Web API's Collection.Error.Message
 * before a status-code message is used.
 */
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Gallerel.Libraries.Model.Config.SystemParameters;

namespace Gallerel.WebClientCore.Services.Mcp;

/// <summary>
/// Reads and saves the AI assistant's settings through the Web API's <c>api/SystemParameters/AI</c>
/// endpoints, as the signed-in user.
/// </summary>
public sealed class AiSettingsProvider : IAiSettingsProvider
{
    /// <summary>The named <see cref="IHttpClientFactory"/> client that carries the access token.</summary>
    public const string AssistantWebApiClient = "AssistantWebApiClient";

    public AiSettingsProvider(AssistantWebApi webApi, IConfiguration configuration, ILogger<AiSettingsProvider> logger)
    {
        this.webApi = webApi;
        this.configuration = configuration;
        this.logger = logger;
    }

    /// <inheritdoc />
    public async Task<AiFlags?> GetFlagsAsync(AssistantCaller caller, CancellationToken ct)
    {
        // When the Web API returns no entry, data is null and null is what gets passed on to
        // AiSettings.Parse.
        var data = await GetDataAsync(caller, "api/SystemParameters/AI", ct);

        return AiSettings.Parse(data?.ToString(Formatting.None)).Flags;
    }

    /// <inheritdoc />
    public async Task<AiChatSettings> LoadAsync(AssistantCaller caller, CancellationToken ct)
    {
        // Takes the Value string from the first entry's Data; an empty collection or a missing
        // Value leaves raw null, which HasModelSettings counts as not set.
        var raw = (await GetDataAsync(caller, "api/SystemParameters/GetByKey/AI", ct))?["Value"]?.Value<string>();

        // The import is tried only while no provider is stored, so once an import has saved one,
        // later loads skip it. The parsed current settings are passed so the import starts from
        // the stored values instead of an empty configuration.
        if (!HasModelSettings(raw) &&
            await TryImportLegacySettingsAsync(caller, AiSettings.Parse(raw), ct))
        {
            // Reads again after a successful import so the result reflects what the Web API
            // actually stored, not the configuration built locally.
            raw = (await GetDataAsync(caller, "api/SystemParameters/GetByKey/AI", ct))?["Value"]?.Value<string>();
        }

        var settings = AiSettings.Parse(raw);

        // The stored key is not handed to the page.
        settings.Config.ApiKey = null;

        return new AiChatSettings(settings.Config);
    }

    /// <inheritdoc />
    public async Task<AiSaveResult> SaveAsync(AssistantCaller caller, AiConfig config, CancellationToken ct)
    {
        // An HttpRequestMessage cannot be sent twice, so a factory is passed and AssistantWebApi
        // can create a fresh message whenever it needs one.
        using var response = await SendAsync(caller, () => new HttpRequestMessage(HttpMethod.Put, "api/SystemParameters/AI/config")
        {
            Content = new StringContent(JsonConvert.SerializeObject(config), Encoding.UTF8, "application/json")
        }, ct);

        var body = await response.Content.ReadAsStringAsync(ct);

        // Unlike GetDataAsync, a refusal here is returned in the result instead of thrown: the
        // body's error message is preferred, otherwise for example "The Web API answered 403.".
        return response.IsSuccessStatusCode
            ? new AiSaveResult(true, "Saved")
            : new AiSaveResult(false, ErrorMessage(body) ?? $"The Web API answered {(int)response.StatusCode}.");
    }

    /// <summary>Whether the AI setting already names a provider; an unreadable setting counts as set.</summary>
    private static bool HasModelSettings(string raw)
    {
        try
        {
            // Counts as set only when Config.Provider is a JSON string; a missing Config, or
            // {"Config":{"Provider":null}}, gives false and lets the import run.
            return !string.IsNullOrWhiteSpace(raw) && JObject.Parse(raw)["Config"]?["Provider"]?.Type == JTokenType.String;
        }
        catch (JsonException)
        {
            // Malformed JSON counts as set, so the import never writes over a setting that cannot
            // be read.
            return true;
        }
    }

    /// <summary>
    /// Copies the assistant's model settings from the legacy Mcp appsettings section into the
    /// AI system parameter when it holds none yet. The API key only copies over when it is a
    /// plain value, not a protected secrets reference.
    /// </summary>
    private async Task<bool> TryImportLegacySettingsAsync(AssistantCaller caller, AiSettings current, CancellationToken ct)
    {
        var section = configuration.GetSection("Mcp");

        var provider = section["Provider"];
        var model = section["Model"];

        // Provider and Model are both required; without either there is nothing to import and
        // LoadAsync keeps the stored value.
        if (string.IsNullOrWhiteSpace(provider) || string.IsNullOrWhiteSpace(model))
        {
            return false;
        }

        // The lookup ignores case, so "OpenAI" and "openai" both become "OpenAI"; any other name
        // only logs a warning and skips the import.
        if (!LegacyProviders.TryGetValue(provider, out var canonical))
        {
            logger.LogWarning("The legacy assistant provider {Provider} is not supported any more; configure the assistant on the AI settings page", provider);

            return false;
        }

        // The current configuration is changed in place, so fields not assigned below keep their
        // stored values when it is saved.
        var config = current.Config;

        config.Provider = canonical;
        config.Model = model;
        // OpenAI gets no endpoint. AzureOpenAI falls back to the model name for its deployment, so
        // Model "m1" with no DeploymentName gives DeploymentName "m1"; other providers get no
        // deployment name.
        config.Endpoint = canonical == "OpenAI" ? null : section["Endpoint"];
        config.DeploymentName = canonical == "AzureOpenAI" ? (section["DeploymentName"] ?? model) : null;

        var apiKey = section["ApiKey"];
        // A blank key, or one AiSettings.IsProtected reports as protected, is saved as null
        // instead of being copied.
        config.ApiKey = string.IsNullOrWhiteSpace(apiKey) || AiSettings.IsProtected(apiKey) ? null : apiKey;

        // SystemPrompt replaces the stored prompt only when it is non-blank, whereas
        // McpServerScope below is always overwritten, possibly with null.
        if (!string.IsNullOrWhiteSpace(section["SystemPrompt"]))
        {
            config.SystemPrompt = section["SystemPrompt"];
        }

        config.McpServerScope = section["McpServerScope"];

        // Saved through the same PUT the settings page uses, as the caller; a refusal only logs,
        // and LoadAsync then carries on with the setting it already had.
        var result = await SaveAsync(caller, config, ct);

        if (result.Saved)
        {
            logger.LogWarning("Imported the assistant's model settings from the legacy Mcp appsettings section into the AI system parameter");
        }
        else
        {
            logger.LogWarning("The legacy Mcp appsettings section could not be imported into the AI system parameter: {Message}", result.Message);
        }

        return result.Saved;
    }

    /// <summary>
    /// Reads the <c>Data</c> of the first entry in the Web API response collection at
    /// <paramref name="url"/>, or null when there is none; throws when the Web API refuses.
    /// </summary>
    private async Task<JToken> GetDataAsync(AssistantCaller caller, string url, CancellationToken ct)
    {
        using var response = await SendAsync(caller, () => new HttpRequestMessage(HttpMethod.Get, url), ct);

        // The body is read before the status is checked so an error message can be taken from it.
        var body = await response.Content.ReadAsStringAsync(ct);

        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(
                ErrorMessage(body) ?? $"The Web API answered {(int)response.StatusCode} for {url}.");
        }

        // Expects {"Collection":{"Items":[{"Data":...}]}}; a body that is not a JSON object makes
        // JObject.Parse throw instead of returning null.
        var data = JObject.Parse(body)["Collection"]?["Items"];

        return data?.FirstOrDefault()?["Data"];
    }

    /// <summary>Sends a request to the Web API as the signed-in user.</summary>
    private Task<HttpResponseMessage> SendAsync(AssistantCaller caller, Func<HttpRequestMessage> request, CancellationToken ct)
    {
        return webApi.SendAsync(caller, request, AssistantWebApiClient, HttpCompletionOption.ResponseContentRead, ct);
    }

    /// <summary>The message of the Web API error response, or null when the body has none.</summary>
    private static string? ErrorMessage(string? body)
    {
        try
        {
            // A body that is not JSON, or has no Collection.Error.Message, gives null, so callers
            // fall back to their status-code message.
            return (string?)JObject.Parse(body)["Collection"]?["Error"]?["Message"];
        }
        catch (JsonException)
        {
            return null;
        }
    }

    private readonly AssistantWebApi webApi;
    private readonly IConfiguration configuration;
    private readonly ILogger<AiSettingsProvider> logger;

    /// <summary>
    /// The assistant providers the legacy configuration could name, mapped case-insensitively
    /// to the provider keys of the AI setting.
    /// </summary>
    private static readonly Dictionary<string, string> LegacyProviders = new(StringComparer.OrdinalIgnoreCase)
    {
        ["ollama"] = "Ollama",
        ["openai"] = "OpenAI",
        ["azureopenai"] = "AzureOpenAI"
    };
}
