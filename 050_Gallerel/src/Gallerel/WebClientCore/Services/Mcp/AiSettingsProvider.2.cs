using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Gallerel.Libraries.Model.Config.SystemParameters;
using Gallerel.Libraries.SecretManagement;
using Gallerel.Libraries.SecretManagement.Exceptions;

namespace Gallerel.WebClientCore.Services.Mcp;

/// <summary>
/// The AI system parameter, read and saved through the Web API that stores it.
/// </summary>
public sealed class AiSettingsProvider : IAiSettingsProvider
{
    /// <summary>The named Web API client the assistant uses.</summary>
    public const string AssistantWebApiClient = "AssistantWebApiClient";

    /// <summary>Why a stored API key cannot be used by this Web Client.</summary>
    public const string KeyUndecryptableMessage = "The API key was encrypted by the Web API with a certificate this Web Client does not have; share the SecretManagement certificate or re-enter the key on the AI settings page.";

    /// <summary>The provider names of the retired appsettings section and the names they map to.</summary>
    private static readonly Dictionary<string, string> LegacyProviders = new(StringComparer.OrdinalIgnoreCase)
    {
        ["ollama"] = "Ollama",
        ["openai"] = "OpenAI",
        ["azureopenai"] = "AzureOpenAI"
    };

    private readonly IHttpClientFactory httpClientFactory;
    private readonly AssistantAuthMode authMode;
    private readonly SecretManager secretManager;
    private readonly IConfiguration configuration;
    private readonly ILogger<AiSettingsProvider> logger;

    /// <summary>Initializes a new instance of the <see cref="AiSettingsProvider" /> class.</summary>
    /// <param name="httpClientFactory">Creates the Web API clients.</param>
    /// <param name="authMode">The user's identity on the way to the Web API.</param>
    /// <param name="secretManager">Unprotects the stored API keys.</param>
    /// <param name="configuration">The retired Mcp appsettings section, read to migrate.</param>
    /// <param name="logger">Logs the migration and protection outcomes.</param>
    public AiSettingsProvider(IHttpClientFactory httpClientFactory, AssistantAuthMode authMode, SecretManager secretManager, IConfiguration configuration, ILogger<AiSettingsProvider> logger)
    {
        this.httpClientFactory = httpClientFactory;
        this.authMode = authMode;
        this.secretManager = secretManager;
        this.configuration = configuration;
        this.logger = logger;
    }

    /// <inheritdoc />
    public async Task<AiFlags> GetFlagsAsync(AssistantCaller caller, CancellationToken ct)
    {
        var data = await this.GetDataAsync(caller, "api/SystemParameters/AI", ct).ConfigureAwait(false);
        // A missing Data node is passed on as null, so the flags come from whatever
        // AiSettings.Parse gives for null.
        return AiSettings.Parse(data?.ToString(Formatting.None)).Flags;
    }

    /// <inheritdoc />
    public async Task<AiChatSettings> LoadAsync(AssistantCaller caller, CancellationToken ct)
    {
        var data = await this.GetDataAsync(caller, "api/SystemParameters/GetByKey/AI", ct).ConfigureAwait(false);
        var raw = data?["Value"]?.Value<string>();

        // Only an unparseable value or one without a string Config.Provider counts as empty; a
        // malformed stored value is never overwritten by the import.
        if (!HasModelSettings(raw) && await this.TryImportLegacySettingsAsync(caller, AiSettings.Parse(raw), ct).ConfigureAwait(false))
        {
            // Re-reads after a successful import so the returned settings are what the Web API
            // stored, not the local copy.
            data = await this.GetDataAsync(caller, "api/SystemParameters/GetByKey/AI", ct).ConfigureAwait(false);
            raw = data?["Value"]?.Value<string>();
        }

        var settings = AiSettings.Parse(raw);
        var protectedKey = settings.Config.ApiKey;

        if (string.IsNullOrEmpty(protectedKey))
        {
            return new AiChatSettings(settings.Config, ApiKey: null, KeyProblem: null);
        }

        // A non-empty key that is not in protected form is used as clear text unchanged.
        if (!AiSettings.IsProtected(protectedKey))
        {
            return new AiChatSettings(settings.Config, protectedKey, KeyProblem: null);
        }

        try
        {
            var clear = await this.secretManager.DecryptAsync(protectedKey).ConfigureAwait(false);
            return new AiChatSettings(settings.Config, clear, KeyProblem: null);
        }
        catch (DecryptionFailedException exception)
        {
            this.logger.LogWarning(exception, "The AI API key cannot be decrypted with this Web Client's SecretManagement certificate");
            return new AiChatSettings(settings.Config, ApiKey: null, KeyProblem: KeyUndecryptableMessage);
        }
    }

    /// <inheritdoc />
    public async Task<AiSaveResult> SaveAsync(AssistantCaller caller, AiConfig config, CancellationToken ct)
    {
        // The request is passed as a factory because SendAsync builds it only after the identity
        // checks have passed.
        using var response = await this.SendAsync(caller, () => new HttpRequestMessage(HttpMethod.Put, "api/SystemParameters/AI/config")
        {
            Content = new StringContent(JsonConvert.SerializeObject(config), Encoding.UTF8, "application/json")
        }, ct).ConfigureAwait(false);

        var body = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
        return response.IsSuccessStatusCode
            ? new AiSaveResult(Saved: true, Message: "Saved")
            : new AiSaveResult(Saved: false, Message: ErrorMessage(body) ?? $"The Web API answered {(int)response.StatusCode}.");
    }

    /// <summary>Tells a stored value that carries the model settings from one that carries none.</summary>
    /// <param name="raw">The stored value, or null.</param>
    /// <returns>True when the value has the model settings or cannot be read.</returns>
    private static bool HasModelSettings(string? raw)
    {
        try
        {
            return !string.IsNullOrWhiteSpace(raw) && JObject.Parse(raw)["Config"]?["Provider"]?.Type == JTokenType.String;
        }
        catch (JsonException)
        {
            // An unreadable value reports true so the legacy import does not replace data it
            // cannot interpret.
            return true;
        }
    }

    /// <summary>
    /// Copies the model settings from the retired appsettings section (<c>Mcp.Provider</c>, <c>Mcp.Model</c>, ...)
    /// into the AI system parameter when the stored settings carry none.
    /// </summary>
    private async Task<bool> TryImportLegacySettingsAsync(AssistantCaller caller, AiSettings current, CancellationToken ct)
    {
        var section = this.configuration.GetSection("Mcp");
        var provider = section["Provider"];
        var model = section["Model"];

        // Both Provider and Model are needed; without either there is nothing to import and the
        // stored value stays as it is.
        if (string.IsNullOrWhiteSpace(provider) || string.IsNullOrWhiteSpace(model))
        {
            return false;
        }

        // The provider names are matched case-insensitively, e.g. "OLLAMA" maps to "Ollama".
        if (!LegacyProviders.TryGetValue(provider, out var canonical))
        {
            this.logger.LogWarning("The legacy assistant provider {Provider} is not supported any more; configure the assistant on the AI settings page", provider);
            return false;
        }

        var config = current.Config;
        // The import edits the parsed current config in place, so fields not set here keep their
        // stored values.
        config.Provider = canonical;
        config.Model = model;
        // OpenAI gets no endpoint. AzureOpenAI falls back to the model name when DeploymentName is
        // absent, e.g. Model "gpt-4o" with no DeploymentName saves DeploymentName "gpt-4o".
        config.Endpoint = canonical == "OpenAI" ? null : section["Endpoint"];
        config.DeploymentName = canonical == "AzureOpenAI" ? section["DeploymentName"] ?? model : null;

        var apiKey = section["ApiKey"];
        // A key already in protected form is dropped, because this client may not be able to
        // decrypt it. Only a clear-text key is carried over.
        config.ApiKey = string.IsNullOrWhiteSpace(apiKey) || AiSettings.IsProtected(apiKey) ? null : apiKey;
        // A blank legacy prompt leaves the stored SystemPrompt unchanged. McpServerScope, unlike
        // the prompt, is always overwritten, even with null.
        if (!string.IsNullOrWhiteSpace(section["SystemPrompt"]))
        {
            config.SystemPrompt = section["SystemPrompt"];
        }

        config.McpServerScope = section["McpServerScope"];

        var result = await this.SaveAsync(caller, config, ct).ConfigureAwait(false);
        if (result.Saved)
        {
            this.logger.LogWarning("Imported the assistant's model settings from the legacy Mcp appsettings section into the AI system parameter");
        }
        else
        {
            this.logger.LogWarning("The legacy Mcp appsettings section could not be imported into the AI system parameter: {Message}", result.Message);
        }

        return result.Saved;
    }

    /// <summary>
    /// Reads one Web API endpoint and unpacks the response envelope.
    /// </summary>
    private async Task<JToken?> GetDataAsync(AssistantCaller caller, string url, CancellationToken ct)
    {
        using var response = await this.SendAsync(caller, () => new HttpRequestMessage(HttpMethod.Get, url), ct).ConfigureAwait(false);
        var body = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);

        if (!response.IsSuccessStatusCode)
        {
            // A failed GET throws and carries the Web API's own message when the body has one.
            // SaveAsync instead returns the failure as a result.
            throw new InvalidOperationException(ErrorMessage(body) ?? $"The Web API answered {(int)response.StatusCode} for {url}.");
        }

        // Only the first item's Data is used. A missing collection or an empty one gives null.
        return JObject.Parse(body)["Collection"]?["Items"]?.FirstOrDefault()?["Data"];
    }

    /// <summary>
    /// Sends one request to the Web API with the user's forwarded token or, in Windows mode, as the user's Windows identity.
    /// </summary>
    private async Task<HttpResponseMessage> SendAsync(AssistantCaller caller, Func<HttpRequestMessage> request, CancellationToken ct)
    {
        var client = this.httpClientFactory.CreateClient(AssistantWebApiClient);

        if (!this.authMode.UsesIdentityProvider)
        {
            if (!OperatingSystem.IsWindows() || caller.User.Identity is not WindowsIdentity windowsIdentity)
            {
                throw new InvalidOperationException("Windows authentication needs a Windows host and a signed-in Windows identity.");
            }

            // The request is built inside the impersonated callback, so the HTTP call runs as the
            // user's Windows account.
            return await WindowsIdentity.RunImpersonatedAsync(
                windowsIdentity.AccessToken,
                () => client.SendAsync(request(), ct)).ConfigureAwait(false);
        }

        // Token forwarding needs the caller's HTTP context to read the stored sign-in tokens.
        var context = caller.HttpContext ?? throw new InvalidOperationException("The hub connection has no HTTP context.");
        var expiresAt = await context.GetTokenAsync("expires_at").ConfigureAwait(false);
        var token = await
            context.GetTokenAsync("access_token").ConfigureAwait(false);
        // A token within 30 seconds of expiry counts as expired, so a call does not start with a
        // token that lapses in flight. A missing expires_at skips the time check.
        if (string.IsNullOrEmpty(token) || (expiresAt is not null && DateTimeOffset.Parse(expiresAt, System.Globalization.CultureInfo.InvariantCulture) <= DateTimeOffset.UtcNow.AddSeconds(30)))
        {
            throw new AssistantSessionExpiredException();
        }

        var requestMessage = request();
        requestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return await client.SendAsync(requestMessage, ct).ConfigureAwait(false);
    }

    /// <summary>Picks the plain text the Web API answers with on a failed request.</summary>
    private static string? ErrorMessage(string body)
    {
        try
        {
            // Null is returned when the body is not JSON or has no error message, so callers fall
            // back to the status code.
            return JObject.Parse(body)["Collection"]?["Error"]?["Message"]?.Value<string>();
        }
        catch (JsonException)
        {
            return null;
        }
    }
}
