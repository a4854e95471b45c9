using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;

using Gallerel.Libraries.Agent.Authentication;
using Gallerel.Libraries.SecretManagement.Configuration;
using Gallerel.Libraries.SecretManagement.Models;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.Boomi;

/// <summary>
/// Ensures that the agent's API-stored configuration document exists before the host is built. When the document is
/// still missing in the Gallerel agent configuration API, it is seeded once from the resolved local configuration.
/// </summary>
public static class RemoteConfigurationBootstrap
{
    private const string ServicesSectionKey = "services";
    private const string ApiCertificateStoreId = "ApiCertificateStore";
    /// <summary>
    /// Bounds the total time spent waiting for the API at startup; after this the loop gives up
    /// without seeding.
    /// </summary>
    private static readonly TimeSpan StartupTimeout = TimeSpan.FromSeconds(90);

    /// <summary>
    /// Waits for the agent configuration API to answer, seeding the local settings into the API when the document is
    /// still missing there; a no operation when the host is not configured against the Gallerel API or the document
    /// already exists.
    /// </summary>
    /// <param name="builder">The application host builder, with its configuration fully loaded.</param>
    /// <param name="httpMessageHandlerFactory">
    /// An optional hook supplying the HTTP handler of a short lived client that probes the API; the handler is
    /// disposed with the client. When omitted a default <see cref="HttpClient"/> is used for the probe.
    /// </param>
    /// <exception cref="InvalidOperationException">
    /// The initial API document could not be seeded.
    /// </exception>
    public static async Task EnsureRemoteConfigurationDocumentExistsAsync(
        this WebApplicationBuilder builder,
        Func<HttpMessageHandler>? httpMessageHandlerFactory = null)
    {
        ArgumentNullException.ThrowIfNull(builder);

        var url = builder.Configuration[SaveProtectedSettingsToApiService.WebApiHttpsEndpointKey];

        if (string.IsNullOrWhiteSpace(url))
        {
            url = builder.Configuration[SaveProtectedSettingsToApiService.WebApiHttpEndpointKey];
        }

        // Mirrors SaveProtectedSettingsToApiService.IsConfigured, so hosts not set up for the API
        // skip the bootstrap entirely.
        if (string.IsNullOrWhiteSpace(url) ||
            !Guid.TryParse(builder.Configuration[SaveProtectedSettingsToApiService.UniqueIdKey], out var uniqueId) ||
            uniqueId == Guid.Empty)
        {
            return;
        }

        var baseUrl = url.EndsWith('/') ? string.Empty : "/";
        var requestUri = new Uri($"{url}{baseUrl}api/AgentConfigurations/{uniqueId:D}");

        var credentials = GallerelApiCredentials.Read(builder.Configuration);
        // A short 10 second timeout keeps a single probe from consuming much of the 90 second
        // startup window.
        using var httpClient = httpMessageHandlerFactory is null
            ? new HttpClient { Timeout = TimeSpan.FromSeconds(10) }
            : new HttpClient(httpMessageHandlerFactory(), disposeHandler: true) { Timeout = TimeSpan.FromSeconds(10) };

        // A token client is created only when credentials are present; otherwise requests are sent
        // without authorization.
        using var tokenEndpointClient = credentials is not null
            ? new OwnedHttpClientTokenEndpointClient(httpMessageHandlerFactory: httpMessageHandlerFactory)
            : null;

        var tokenService = tokenEndpointClient is not null
            ? new ClientCredentialsTokenService(tokenEndpointClient)
            : null;

        async Task AuthorizeAsync(HttpRequestMessage request)
        {
            if (tokenService is not null)
            {
                // A token is fetched for each request, so every retry and the seeding PUT each
                // carry their own bearer header.
                request.Headers.Authorization = new AuthenticationHeaderValue(
                    "Bearer",
                    await tokenService.GetAccessTokenAsync(credentials!).ConfigureAwait(false));
            }
        }

        var deadline = DateTime.UtcNow + StartupTimeout;
        var delay = TimeSpan.FromSeconds(1);

        while (true)
        {
            try
            {
                using var request = new HttpRequestMessage(HttpMethod.Get, requestUri);
                await AuthorizeAsync(request).ConfigureAwait(false);
                using var response = await httpClient.SendAsync(request).ConfigureAwait(false);

                // Any success means the document already exists, so it is never overwritten from
                // local settings.
                if (response.IsSuccessStatusCode)
                {
                    return;
                }

                // Only 404 triggers seeding; other error statuses fall through to the retry delay
                // like a network failure.
                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    // A failed seed throws out of this loop, since InvalidOperationException is
                    // not caught below.
                    await SeedFromResolvedConfigurationAsync(builder, httpClient, AuthorizeAsync, requestUri, uniqueId, url).ConfigureAwait(false);
                    return;
                }
            }
            catch (Exception exception) when (exception is HttpRequestException or TaskCanceledException)
            {
                // The API is not reachable yet: keep retrying until the deadline.
            }

            // The deadline is checked only after an attempt, so at least one request is always
            // made.
            if (DateTime.UtcNow >= deadline)
            {
                // Give up quietly.
                return;
            }

            await Task.Delay(delay).ConfigureAwait(false);

            // The delay doubles 1, 2, 4 and stops growing at 8 seconds, because doubling halts
            // once it reaches 5 or more.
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
        // Only seed when a local settings document exists.
        var settingsFilePath = Path.Combine(builder.Environment.ContentRootPath, SettingFileName.Value);

        // With no local settings file there is nothing worth uploading, so the document stays
        // missing and nothing is sent.
        if (!File.Exists(settingsFilePath))
        {
            return;
        }

        var content = BuildSeedDocument(builder.Configuration, uniqueId, webApiUrl);

        using var seedContent = new StringContent(content, new UTF8Encoding(encoderShouldEmitUTF8Identifier: false), "application/json");
        using var seedRequest = new HttpRequestMessage(HttpMethod.Put, requestUri) { Content = seedContent };
        await authorizeAsync(seedRequest).ConfigureAwait(false);
        using var response = await httpClient.SendAsync(seedRequest).ConfigureAwait(false);

        if (!response.IsSuccessStatusCode)
        {
            var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            throw new InvalidOperationException(
                $"Could not seed the initial agent configuration document from the resolved configuration. " +
                $"PUT {requestUri} returned {(int)response.StatusCode} ({response.StatusCode}): {body}");
        }

        Console.WriteLine($"Seeded the initial agent configuration document {requestUri} from the resolved configuration.");
    }

    /// <summary>
    /// Builds the seed document from the resolved local configuration: the protected settings, the agent identifier,
    /// the resolved secret management settings and the local service endpoint registrations.
    /// </summary>
    /// <param name="configuration">The resolved configuration.</param>
    /// <param name="uniqueId">The agent unique identifier to seed.</param>
    /// <param name="webApiUrl">The resolved web API endpoint to seed.</param>
    /// <returns>The indented JSON document to upload.</returns>
    public static string BuildSeedDocument(IConfiguration configuration, Guid uniqueId, string? webApiUrl)
    {
        ArgumentNullException.ThrowIfNull(configuration);

        // Binding yields null when the configuration has no matching values, so an empty root is
        // serialized instead.
        var settingsRoot = configuration.Get<SettingsRoot>() ?? new SettingsRoot();

        // Materialize the resolved secret management values into the settings root.
        MaterializeResolvedSecretManagement(settingsRoot, webApiUrl);

        // Persist only protected (encrypted) secrets; clear anything that is not protected.
        RedactUnprotectedSecrets(settingsRoot);

        // Falls back to an empty object when serialization does not produce a JSON object, so the
        // id and services can still be added.
        if (JsonSerializer.SerializeToNode(settingsRoot, SettingsJsonSerializerOptions.JsonSerializerOptions) is not JsonObject document)
        {
            document = [];
        }

        // The unique id is written last, overriding any UniqueId property the bound settings may
        // have produced.
        document["UniqueId"] = uniqueId.ToString("D");

        if (ToJsonObject(configuration.GetSection(ServicesSectionKey)) is JsonObject services)
        {
            document[ServicesSectionKey] = services;
        }

        return document.ToJsonString(new JsonSerializerOptions { WriteIndented = true });
    }

    private static void MaterializeResolvedSecretManagement(SettingsRoot settingsRoot, string? webApiUrl)
    {
        settingsRoot.SecretManagement ??= new Gallerel.Libraries.SecretManagement.Configuration.SecretManagementModel();

        // An unset default store is pointed at the API certificate store, so the seeded agent
        // resolves certificates through the API.
        if (string.IsNullOrWhiteSpace(settingsRoot.SecretManagement.DefaultCertificateStoreId))
        {
            settingsRoot.SecretManagement.DefaultCertificateStoreId = ApiCertificateStoreId;
        }

        var apiCertificateStoreOptions = settingsRoot.SecretManagement.CertificateProvider.ApiCertificateStore;

        if (string.IsNullOrWhiteSpace(apiCertificateStoreOptions.Url))
        {
            // Falls back to the same endpoint used for the configuration API when no store URL is
            // configured.
            apiCertificateStoreOptions.Url = webApiUrl;
        }
    }

    /// <summary>
    /// Walks the object graph and, for every <see cref="ProtectAttribute"/> annotated property, replaces a writable
    /// string value that is not a protected <see cref="EncryptedEnvelope"/> with <c>null</c> and removes unprotected
    /// entries from a string dictionary value.
    /// </summary>
    /// <param name="node">Current object, dictionary, collection or value.</param>
    private static void RedactUnprotectedSecrets(object? node)
    {
        RedactUnprotectedSecrets(node, new HashSet<object>(ReferenceEqualityComparer.Instance));
    }

    internal static void RedactUnprotectedSecrets(object? current, HashSet<object> visited)
    {
        // Strings are skipped before being treated as char sequences; the visited set stops cycles
        // and repeated references.
        if (current is null || current is string || !visited.Add(current))
        {
            return;
        }

        // Dictionaries implement IEnumerable too, so they are excluded here and walked by value
        // below.
        if (current is IEnumerable enumerable && current is not IDictionary)
        {
            foreach (var item in enumerable)
            {
                RedactUnprotectedSecrets(item, visited);
            }

            return;
        }

        if (current is IDictionary dictionary)
        {
            foreach (var value in dictionary.Values)
            {
                RedactUnprotectedSecrets(value, visited);
            }

            return;
        }

        var type = current.GetType();

        // Framework types are not descended into, which avoids reflecting over their internal
        // properties.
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

            if (property.IsDefined(typeof(ProtectAttribute), inherit: true))
            {
                // A non-protected string is nulled only when it is writable; a read-only one is
                // left untouched.
                if (property.CanWrite && value is string text && !IsProtected(text))
                {
                    property.SetValue(current, null);
                    continue;
                }

                if (value is IDictionary<string, string> secrets)
                {
                    // Keys are copied first because removing entries while enumerating the live
                    // dictionary would throw.
                    foreach (var key in secrets.Keys.ToList())
                    {
                        if (!IsProtected(secrets[key]))
                        {
                            secrets.Remove(key);
                        }
                    }
                }
            }
            else
            {
                RedactUnprotectedSecrets(value, visited);
            }
        }
    }

    private static bool IsProtected(string? value)
    {
        // A null or empty secret carries no value, so it counts as protected and is kept.
        if (string.IsNullOrEmpty(value))
        {
            // Nothing to leak.
            return true;
        }

        try
        {
            // The parse result is discarded; a value counts as protected only when this parse
            // succeeds.
            EncryptedEnvelope.FromEncryptedString(value);
            return true;
        }
        catch (ArgumentException)
        {
            return false;
        }
    }

    private static JsonObject? ToJsonObject(IConfigurationSection section)
    {
        JsonObject? result = null;

        foreach (var child in section.GetChildren())
        {
            result ??= [];
            // Sections with children become nested objects; leaves keep their string value, so
            // every value is written as a string.
            result[child.Key] = child.GetChildren().Any() ? ToJsonObject(child) : child.Value;
        }

        return result;
    }
}
