/*
 * Before the host starts, makes sure the agent's configuration document exists on the Gallerel Web
 * API, and seeds it from the locally resolved configuration when the API answers 404. The endpoint
 * and unique id are read from the same keys that SaveProtectedSettingsToApiService uses. The
 * method polls with GET under a 90-second deadline and a growing delay, and it retries after
 * transport errors and client timeouts. The seed document is the bound SettingsRoot with Secret
 * Management defaults filled in and unprotected secrets removed, plus the UniqueId and the raw
 * services section.
 */
using Gallerel.Libraries.Agent.Authentication;
using Gallerel.Libraries.Agent.Services;
using Gallerel.Libraries.SecretManagement.Configuration;
using Gallerel.Libraries.SecretManagement.Models;
using Gallerel.Libraries.SettingsProtection;

using System.Collections;
using System.Net;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
namespace Gallerel.Agent.PickupService;
using HttpRequestException = System.Net.Http.HttpRequestException;

public static class RemoteConfigurationBootstrap
{
    /// <summary>
    /// The polling loop gives up quietly once this much time has passed since it started.
    /// </summary>
    private static readonly TimeSpan StartupTimeout = TimeSpan.FromSeconds(90);
    private const string ServicesSectionKey = "services";
    private const string ApiCertificateStoreId = "ApiCertificateStore";

    public static async Task EnsureRemoteConfigurationDocumentExistsAsync(
        this WebApplicationBuilder builder,
        Func<HttpMessageHandler>? httpMessageHandlerFactory = null)
    {
        ArgumentNullException.ThrowIfNull(builder);

        var webApiUrl = builder.Configuration["services:gallerel-webapicore:https:0"];
        if (string.IsNullOrWhiteSpace(webApiUrl))
        {
            webApiUrl = builder.Configuration["services:gallerel-webapicore:http:0"];
        }

        // With no endpoint, or a unique id that is not a non-empty GUID, nothing is requested and
        // startup goes on.
        if (string.IsNullOrWhiteSpace(webApiUrl) || !Guid.TryParse(builder.Configuration["UniqueId"], out var uniqueId) || uniqueId == Guid.Empty)
        {
            return;
        }

        var slash = webApiUrl.EndsWith('/') ? string.Empty : "/";
        var requestUri = new Uri($"{webApiUrl}{slash}api/AgentConfigurations/{uniqueId:D}");

        var credentials = GallerelApiCredentials.Read(builder.Configuration);

        // A client built from the factory owns and disposes its handler; the timeout set below
        // applies to both branches.
        using var httpClient = httpMessageHandlerFactory is null
            ? new HttpClient()
            : new HttpClient(httpMessageHandlerFactory(), disposeHandler: true) { Timeout = TimeSpan.FromSeconds(10) };

        httpClient.Timeout = TimeSpan.FromSeconds(10);

        // The token client and token service exist only when credentials were read; without them,
        // requests carry no Authorization header.
        using var tokenEndpointClient = credentials is null
            ? null
            : new OwnedHttpClientTokenEndpointClient(handlerFactory: httpMessageHandlerFactory);

        var tokenService = tokenEndpointClient is null
            ? null
            : new ClientCredentialsTokenService(tokenEndpointClient);

        // tokenService is non-null only when credentials were read, so credentials is non-null
        // wherever it is used here.
        async Task AuthorizeAsync(HttpRequestMessage request)
        {
            if (tokenService is not null)
            {
                request.Headers.Authorization = new AuthenticationHeaderValue(
                    "Bearer",
                    await tokenService.GetAccessTokenAsync(credentials!));
            }
        }

        var deadline = DateTime.UtcNow + StartupTimeout;
        // The delay doubles while it is under 5 seconds, so the waits go 1, 2, 4, 8, 8, … seconds
        // until the deadline.
        var delay = TimeSpan.FromSeconds(1);

        while (true)
        {
            try
            {
                using var request = new HttpRequestMessage(HttpMethod.Get, requestUri);
                await AuthorizeAsync(request);
                using var response = await httpClient.SendAsync(request);

                // Any success status means the document already exists, so nothing is written.
                if (response.IsSuccessStatusCode)
                {
                    return;
                }

                // Only 404 leads to seeding. Other statuses, such as 401 or 503, fall through to
                // the retry wait. An HttpRequestException from the PUT is caught and retried, but
                // the InvalidOperationException thrown for a rejected PUT propagates.
                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    await SeedFromResolvedConfigurationAsync(
                        builder, httpClient, AuthorizeAsync, requestUri, uniqueId, webApiUrl);
                    return;
                }
            }
            catch (Exception exception) when (exception is HttpRequestException or TaskCanceledException)
            {
            }

            // The deadline is checked after each attempt, so at least one request is always sent.
            // On expiry the method returns without a document.
            if (DateTime.UtcNow >= deadline)
            {
                return;
            }

            await Task.Delay(delay);
            if (delay < TimeSpan.FromSeconds(5))
            {
                delay += delay;
            }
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
        // Seeding needs the local settings file in the content root; without that file the remote
        // document stays absent.
        var localDocumentPath = Path.Combine(builder.Environment.ContentRootPath, SettingFileName.Value);
        if (!File.Exists(localDocumentPath))
        {
            return;
        }

        var json = BuildSeedDocument(builder.Configuration, uniqueId, webApiUrl);

        // The encoding writes no byte order mark.
        using var content = new StringContent(json, new System.Text.UTF8Encoding(false), "application/json");
        using var request = new HttpRequestMessage(HttpMethod.Put, requestUri) { Content = content };
        await authorizeAsync(request);
        using var response = await httpClient.SendAsync(request);

        if (!response.IsSuccessStatusCode)
        {
            var responseBody = await response.Content.ReadAsStringAsync();
            throw new InvalidOperationException(
                "Could not seed the initial agent configuration document from the resolved configuration. " +
                $"PUT {requestUri} returned {(int)response.StatusCode} ({response.StatusCode}): {responseBody}");
        }

        Console.WriteLine(
            $"Seeded the initial agent configuration document {requestUri} from the resolved configuration.");
    }

    /// <summary>
    /// Redaction runs after the defaults are filled in, and both run before serialization. UniqueId
    /// and services are then added at the JSON level, so they appear whatever the model holds.
    /// </summary>
    public static string BuildSeedDocument(
        IConfiguration configuration,
        Guid uniqueId,
        string webApiUrl)
    {
        ArgumentNullException.ThrowIfNull(configuration);

        var settingsRoot = configuration.Get<SettingsRoot>() ?? new SettingsRoot();
        MaterializeResolvedSecretManagement(settingsRoot, webApiUrl);
        RedactUnprotectedSecrets(settingsRoot);

        var serialized = JsonSerializer.SerializeToNode(settingsRoot, SettingsJsonSerializerOptions.JsonSerializerOptions);

        // If serialization does not produce a JSON object, an empty object takes its place.
        var root = serialized as JsonObject ?? [];
        root[SaveProtectedSettingsToApiService.UniqueIdKey] = uniqueId.ToString("D");

        // The services section is copied as it stands in configuration and is left out when it has
        // no children.
        var services = ToJsonObject(configuration.GetSection(ServicesSectionKey));
        if (services is not null)
        {
            root[ServicesSectionKey] = services;
        }

        return root.ToJsonString(new JsonSerializerOptions { WriteIndented = true });
    }

    /// <summary>
    /// Completes the Secret Management settings of the model before the document is seeded: the
    /// default certificate store falls back to the ApiCertificateStore, and that store's URL falls
    /// back to the Web API endpoint.
    /// </summary>
    /// <remarks>
    /// Existing non-empty values are kept.
    /// </remarks>
    private static void MaterializeResolvedSecretManagement(SettingsRoot settingsRoot, string webApiUrl)
    {
        settingsRoot.SecretManagement ??= new SecretManagementModel();

        if (string.IsNullOrWhiteSpace(settingsRoot.SecretManagement.DefaultCertificateStoreId))
        {
            settingsRoot.SecretManagement.DefaultCertificateStoreId = ApiCertificateStoreId;
        }

        var store = settingsRoot.SecretManagement.CertificateProvider.ApiCertificateStore;
        if (string.IsNullOrWhiteSpace(store.Url))
        {
            store.Url = webApiUrl;
        }
    }

    /// <summary>
    /// Walks the object graph; the reference-equality visited set stops cycles and skips instances
    /// that are reached twice.
    /// </summary>
    private static void RedactUnprotectedSecrets(object? node)
    {
        RedactUnprotectedSecrets(node, new HashSet<object>(ReferenceEqualityComparer.Instance));
    }

    private static void RedactUnprotectedSecrets(object? current, HashSet<object> visited)
    {
        // Strings are checked first because they are IEnumerable and would otherwise be walked
        // character by character.
        if (current is null or string || !visited.Add(current))
        {
            return;
        }

        // Dictionaries are excluded here, so for them only the values are walked, in the branch
        // below.
        if (current is IEnumerable enumerable and not IDictionary)
        {
            foreach (var item in enumerable)
            {
                RedactUnprotectedSecrets(item, visited);
            }

            return;
        }

        if (current is IDictionary dictionary)
        {
            foreach (var item in dictionary.Values)
            {
                RedactUnprotectedSecrets(item, visited);
            }

            return;
        }

        var type = current.GetType();
        // Primitives, enums and types from System namespaces have no properties walked.
        if (type.IsPrimitive || type.IsEnum || (type.Namespace?.StartsWith("System", StringComparison.Ordinal) ?? false))
        {
            return;
        }

        foreach (var property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
        {
            if (property.GetIndexParameters().Length != 0 || !property.CanRead)
            {
                continue;
            }

            var value = property.GetValue(current);
            // A [Protect] string that is non-empty and not a valid envelope is set to null.
            // Protected values and non-string values are kept, and the property is not descended
            // into.
            if (property.IsDefined(typeof(ProtectAttribute), inherit: true))
            {
                if (property.CanWrite && value is string stringValue && !IsProtected(stringValue))
                {
                    property.SetValue(current, null);
                }

                continue;
            }

            RedactUnprotectedSecrets(value, visited);
        }
    }

    /// <summary>
    /// Null or empty counts as protected, so those values are kept. A value counts as protected
    /// when FromEncryptedString does not throw ArgumentException; other exceptions propagate.
    /// </summary>
    private static bool IsProtected(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return true;
        }

        try
        {
            EncryptedEnvelope.FromEncryptedString(value);
            return true;
        }
        catch (ArgumentException)
        {
            return false;
        }
    }

    /// <summary>
    /// Returns null for a section with no children. Leaf values become JSON strings, and array
    /// entries become object keys such as "0" and "1".
    /// </summary>
    private static JsonObject? ToJsonObject(IConfigurationSection section)
    {
        JsonObject? obj = null;

        foreach (var child in section.GetChildren())
        {
            obj ??= [];

            obj[child.Key] = child.GetChildren().Any()
                ? ToJsonObject(child)
                : JsonValue.Create(child.Value);
        }

        return obj;
    }
}
