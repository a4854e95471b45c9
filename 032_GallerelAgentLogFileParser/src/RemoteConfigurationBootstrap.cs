/*
 * Before the host runs, reads the WebApi URL and the agent's GUID from configuration and polls a
 * GET on api/AgentConfigurations/{id} until it answers or a fixed deadline passes. A success
 * status ends the work, and a 404 triggers a seed. The seed binds the configuration into
 * SettingsRoot, fills in secret-management defaults, blanks unprotected [Protect] values by
 * walking the object tree with reflection, adds UniqueId and the raw services section, and PUTs
 * the result to the same URI. The GET and the PUT share one HttpClient and one bearer-token
 * authorizer.
 */
namespace Gallerel.Agent.LogFileParser;

using System.Reflection;
using System.Collections;
using System.Net;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Gallerel.Libraries.Agent.Authentication;
using Gallerel.Libraries.SecretManagement.Models;
using Gallerel.Libraries.SettingsProtection;
using Gallerel.Libraries.SecretManagement.Configuration;

/// <summary>
/// Performs best-effort bootstrap of the agent's own <c>AgentConfigurations</c> document on the Gallerel WebApi
/// before the host runs: seeds the document from the resolved configuration on first start when it is missing.
/// </summary>
public static class RemoteConfigurationBootstrap
{
    /// <summary>
    /// Used both to read the configuration section and as the property name of the copied section
    /// in the seed document.
    /// </summary>
    private const string ServicesSectionKey = "services";
    private const string ApiCertificateStoreId = "ApiCertificateStore";
    /// <summary>
    /// Bounds the whole retry loop from before the first attempt; each request may still take up to
    /// the 10 second client timeout, so the last attempt can end after the deadline.
    /// </summary>
    private static readonly TimeSpan StartupTimeout = TimeSpan.FromSeconds(90);

    /// <summary>
    /// Checks whether the agent's own <c>AgentConfigurations</c> document already exists on the Gallerel WebApi
    /// and, when it does not, seeds it from the resolved configuration. Bootstrap is best-effort and offline
    /// tolerant: transient connect failures are retried until the startup timeout and the host keeps loading
    /// afterwards. On first start the resolved configuration is PUT as the document only after the local
    /// settings file has been saved at least once so the operator has a short window to inspect and edit it
    /// before it is persisted; a seed never overwrites an existing document.
    /// </summary>
    public static async Task EnsureRemoteConfigurationDocumentExistsAsync(
        this WebApplicationBuilder builder,
        Func<HttpMessageHandler>? httpMessageHandlerFactory = null)
    {
        ArgumentNullException.ThrowIfNull(builder);

        // The first https endpoint is preferred; the http endpoint is read only when no https
        // value is configured.
        string? webApiUrl = builder.Configuration["services:gallerel-webapicore:https:0"];

        if (string.IsNullOrWhiteSpace(webApiUrl))
        {
            webApiUrl = builder.Configuration["services:gallerel-webapicore:http:0"];
        }

        // Without a URL, or with a UniqueId that is absent, unparseable or Guid.Empty, the method
        // returns quietly and sends no request.
        if (string.IsNullOrWhiteSpace(webApiUrl) ||
            !Guid.TryParse(builder.Configuration["UniqueId"], out Guid uniqueId) ||
            uniqueId == Guid.Empty)
        {
            return;
        }

        string separator = webApiUrl.EndsWith('/') ? string.Empty : "/";
        Uri requestUri = new($"{webApiUrl}{separator}api/AgentConfigurations/{uniqueId:D}");
        // When no credentials are configured, this stays null, no token client is created and
        // every request is sent without an Authorization header.
        ClientCredentialsRequest? credentials = GallerelApiCredentials.Read(builder.Configuration);

        using HttpClient httpClient = httpMessageHandlerFactory is null
            ? new HttpClient { Timeout = TimeSpan.FromSeconds(10) }
            : new HttpClient(httpMessageHandlerFactory(), disposeHandler: true) { Timeout = TimeSpan.FromSeconds(10) };

        using OwnedHttpClientTokenEndpointClient? tokenEndpointClient = credentials is not null
            ? httpMessageHandlerFactory is null
                ? new OwnedHttpClientTokenEndpointClient(tokenRequestTimeout: null)
                : new OwnedHttpClientTokenEndpointClient(tokenRequestTimeout: null, httpMessageHandlerFactory: httpMessageHandlerFactory)
            : null;

        ClientCredentialsTokenService? tokenService = tokenEndpointClient is null
            ? null
            : new ClientCredentialsTokenService(tokenEndpointClient);

        // A local function so the seed method can authorize its PUT exactly like the GET, without
        // having to know the token service or the credentials.
        async Task AuthorizeAsync(HttpRequestMessage request)
        {
            if (tokenService is not null)
            {
                request.Headers.Authorization = new AuthenticationHeaderValue(
                    "Bearer",
                    await tokenService.GetAccessTokenAsync(credentials!));
            }
        }

        // The deadline is fixed once here; the delay starts at one second and grows after each
        // failed round.
        DateTime deadline = DateTime.UtcNow + StartupTimeout;
        TimeSpan delay = TimeSpan.FromSeconds(1);

        while (true)
        {
            try
            {
                using HttpRequestMessage request = new(HttpMethod.Get, requestUri);
                // Authorization runs inside the try, so a token request failure that surfaces as
                // HttpRequestException or TaskCanceledException is retried like an unreachable
                // WebApi.
                await AuthorizeAsync(request);

                using HttpResponseMessage response = await httpClient.SendAsync(request);

                // Any 2xx status means the document exists; its content is neither read nor
                // compared.
                if (response.IsSuccessStatusCode)
                {
                    return;
                }

                // Only 404 leads to seeding. Other failure statuses, such as 401 or 500, fall
                // through and are retried until the deadline.
                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    // The method returns after this call even when the seed was skipped because no
                    // local settings file exists. An InvalidOperationException from a rejected PUT
                    // is not matched by the catch filter and escapes to the caller.
                    await SeedFromResolvedConfigurationAsync(builder, httpClient, AuthorizeAsync, requestUri, uniqueId, webApiUrl);

                    return;
                }
            }
            catch (Exception exception) when (exception is HttpRequestException or TaskCanceledException)
            {
                // WebApi is unreachable for now; retry until the startup timeout elapses.
            }

            // Checked after each failed round and before sleeping, so at least one attempt is
            // always made.
            if (DateTime.UtcNow >= deadline)
            {
                // The host keeps loading; the document can be seeded later once the WebApi is reachable.

                return;
            }

            await Task.Delay(delay);

            // Doubles while below five seconds, so the sleeps run 1, 2, 4, 8 seconds and then stay
            // at 8.
            delay = delay < TimeSpan.FromSeconds(5) ? delay + delay : delay;
        }
    }

    private static async Task SeedFromResolvedConfigurationAsync(
        WebApplicationBuilder builder,
        HttpClient httpClient,
        Func<HttpRequestMessage, Task> authorizeAsync,
        Uri requestUri,
        Guid uniqueId,
        string webApiUrl)
    {
        // Only seed once the local settings file has been saved at least once, so the operator can inspect and edit
        // the generated settings before they are persisted as the AgentConfigurations document.

        if (!File.Exists(Path.Combine(builder.Environment.ContentRootPath, SettingFileName.Value)))
        {
            return;
        }

        // The seed is built only after the settings file check, so no configuration is bound when
        // seeding is skipped.
        string seedJson = BuildSeedDocument(builder.Configuration, uniqueId, webApiUrl);

        using StringContent content = new(seedJson, new System.Text.UTF8Encoding(false), "application/json");
        using HttpRequestMessage request = new(HttpMethod.Put, requestUri) { Content = content };

        await authorizeAsync(request);

        using HttpResponseMessage response = await httpClient.SendAsync(request);

        // The response body is put into the exception message so the WebApi's rejection reason is
        // visible at startup.
        if (!response.IsSuccessStatusCode)
        {
            string body = await response.Content.ReadAsStringAsync();

            throw new InvalidOperationException(
                $"Could not seed the initial agent configuration document from the resolved configuration. " +
                $"PUT {requestUri} returned {(int)response.StatusCode} ({response.StatusCode}): {body}");
        }

        Console.WriteLine($"Seeded the initial agent configuration document {requestUri} from the resolved configuration.");
    }

    /// <summary>
    /// Builds the configuration document that seeds an agent's <c>AgentConfigurations</c> entry on its first start by
    /// serializing the resolved <c>Settings</c> tree parsed into the typed <see cref="SettingsRoot"/>, after the
    /// <c>SecretManagement</c> section has been completed with a default certificate store id and the
    /// <c>CertificateProvider.ApiCertificateStore</c> URL. Any <c>[Protect]</c> value that is not already a sealed
    /// envelope is blanked and any protected dictionary entry that is not a sealed envelope is dropped, so the document
    /// never carries plaintext where a value must stay private. The <c>UniqueId</c> and the <c>services</c> section
    /// are added to the document.
    /// </summary>
    /// <param name="configuration">The resolved host configuration to mirror into the seeded document.</param>
    /// <param name="uniqueId">The agent's stable unique identifier stored in the <c>UniqueId</c> property.</param>
    /// <param name="webApiUrl">
    /// The resolved Gallerel.WebApiCore URL used when the configuration carries no <c>SecretManagement.CertificateProvider.ApiCertificateStore.Url</c>.
    /// </param>
    /// <returns>The JSON text of the seed document.</returns>
    public static string BuildSeedDocument(IConfiguration configuration, Guid uniqueId, string webApiUrl)
    {
        ArgumentNullException.ThrowIfNull(configuration);

        // Get returns null when the configuration has nothing to bind; an empty SettingsRoot still
        // yields a document with the defaults below.
        SettingsRoot settingsRoot = configuration.Get<SettingsRoot>() ?? new SettingsRoot();

        // Defaults are filled in first so the redaction walk and the serializer both see the
        // completed SecretManagement section.
        MaterializeResolvedSecretManagement(settingsRoot, webApiUrl);
        RedactUnprotectedSecrets(settingsRoot);

        // The shared serializer options shape property names; if the result is not a JSON object,
        // the document starts empty.
        JsonObject seedObject = (JsonSerializer.SerializeToNode(settingsRoot, SettingsJsonSerializerOptions.JsonSerializerOptions) as JsonObject)
                                ?? [];

        // Written after serialization, so it replaces any UniqueId the serializer produced.
        seedObject["UniqueId"] = uniqueId.ToString("D");

        // The services section is copied straight from configuration rather than through
        // SettingsRoot, and it is left out when it has no children.
        JsonObject? servicesObject = ToJsonObject(configuration.GetSection(ServicesSectionKey));

        if (servicesObject is not null)
        {
            seedObject[ServicesSectionKey] = servicesObject;
        }

        return seedObject.ToJsonString(new JsonSerializerOptions { WriteIndented = true });
    }

    /// <summary>
    /// Ensures the seeded document carries a <c>SecretManagement</c> section with a default certificate store id
    /// and an <c>ApiCertificateStore</c> URL, falling back to the shipped store id and the resolved WebApi URL.
    /// </summary>
    private static void MaterializeResolvedSecretManagement(SettingsRoot settingsRoot, string webApiUrl)
    {
        settingsRoot.SecretManagement ??= new SecretManagementModel();

        if (string.IsNullOrWhiteSpace(settingsRoot.SecretManagement.DefaultCertificateStoreId))
        {
            // Keep the shipped store id so the seeded document resolves an API store instead of falling back to None.

            settingsRoot.SecretManagement.DefaultCertificateStoreId = ApiCertificateStoreId;
        }

        // The store options object is changed in place, so the URL set below is part of
        // settingsRoot when it is serialized.
        ApiCertificateStoreOptions apiCertificateStore = settingsRoot.SecretManagement.CertificateProvider.ApiCertificateStore;

        if (string.IsNullOrWhiteSpace(apiCertificateStore.Url))
        {
            apiCertificateStore.Url = webApiUrl;
        }
    }

    /// <summary>
    /// Walks the settings tree and blanks every <c>[Protect]</c>-annotated property that still holds unprotected
    /// plaintext and drops every protected dictionary entry that still holds unprotected plaintext, so no plaintext
    /// secret survives in the seed document.
    /// </summary>
    private static void RedactUnprotectedSecrets(object? node)
    {
        // Reference equality makes each instance be visited once, which stops cycles and repeated
        // work on shared objects, while distinct objects with equal values are still walked.
        WalkProtectedProperties(node, new HashSet<object>(ReferenceEqualityComparer.Instance));
    }

    internal static void WalkProtectedProperties(object? current, HashSet<object> visited)
    {
        // Strings are excluded before the IEnumerable check because a string would otherwise be
        // walked char by char.
        if (current is null || current is string || !visited.Add(current))
        {
            return;
        }

        // Dictionaries are walked value by value.

        if (current is IDictionary dictionary)
        {
            // Only values are descended into; dictionary keys are never inspected.
            foreach (object? value in dictionary.Values)
            {
                WalkProtectedProperties(value, visited);
            }

            return;
        }

        // Other collections are walked element by element.

        if (current is IEnumerable enumerable)
        {
            foreach (object? element in enumerable)
            {
                WalkProtectedProperties(element, visited);
            }

            return;
        }

        Type type = current.GetType();

        // Primitives, enums and System-namespace types such as DateTime or Uri hold no [Protect]
        // properties, so reflection does not descend into them.
        if (type.IsPrimitive || type.IsEnum || type.Namespace?.StartsWith("System", StringComparison.Ordinal) == true)
        {
            return;
        }

        foreach (PropertyInfo property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
        {
            // Indexers are skipped because GetValue would need index arguments; write-only
            // properties cannot be read.
            if (property.GetIndexParameters().Length != 0 || !property.CanRead)
            {
                continue;
            }

            object? value = property.GetValue(current);

            // The continue below means an object under a [Protect] property is not walked further;
            // only a string value or a string dictionary is handled.
            if (property.IsDefined(typeof(ProtectAttribute), inherit: true))
            {
                // A read-only protected string cannot be blanked and stays as it is.
                if (property.CanWrite && value is string text && !IsProtected(text))
                {
                    // Blank unprotected plaintext (for example a value read from user secrets) instead of leaking it into the seed document.

                    property.SetValue(current, null);
                }

                // Drop protected dictionary entries that still hold unprotected plaintext instead of leaking them into the seed document.

                if (value is IDictionary<string, string> protectedDictionary)
                {
                    // Keys are copied to a list first because removing entries while enumerating
                    // the live key collection would throw. Entries with null or empty values are
                    // kept, since IsProtected treats them as protected.
                    foreach (string key in protectedDictionary.Keys.ToList())
                    {
                        if (!IsProtected(protectedDictionary[key]))
                        {
                            protectedDictionary.Remove(key);
                        }
                    }
                }

                continue;
            }

            WalkProtectedProperties(value, visited);
        }
    }

    /// <summary>
    /// True for null or empty text and for any value that EncryptedEnvelope.FromEncryptedString
    /// accepts. An ArgumentException from it marks plaintext; other exception types propagate.
    /// </summary>
    private static bool IsProtected(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            // Empty values carry nothing to protect.

            return true;
        }

        try
        {
            _ = EncryptedEnvelope.FromEncryptedString(value);

            return true;
        }
        catch (ArgumentException)
        {
            return false;
        }
    }

    private static JsonObject? ToJsonObject(IConfigurationSection section)
    {
        // Stays null when the section has no children, which lets the caller omit it.
        JsonObject? result = null;

        foreach (IConfigurationSection child in section.GetChildren())
        {
            result ??= new JsonObject();

            // Leaves stay JSON strings, and indexed keys become object properties rather than
            // arrays: services:gallerel-webapicore:https:0 becomes
            // {"gallerel-webapicore":{"https":{"0":"<url>"}}}.
            result[child.Key] = child.GetChildren().Any()
                ? ToJsonObject(child)
                : JsonValue.Create(child.Value);
        }

        return result;
    }
}
