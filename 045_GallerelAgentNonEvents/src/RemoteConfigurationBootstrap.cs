/*
 * Seeds a central configuration document for this agent the first time it starts against the web
 * API. The extension method works out the document URL from service discovery and `UniqueId`, then
 * probes it with a GET, authenticating with a bearer token when agent credentials exist. Only a
 * `404` leads to seeding: the resolved configuration is bound to `SettingsRoot`, gaps in the
 * certificate-store wiring are filled, secret values that are not protected envelopes are removed
 * by reflection, the `services` section is copied in, and the result is sent with a PUT. Other
 * responses and network failures are retried with growing delays until the startup deadline, and
 * then the method gives up quietly.
 */
using System.Collections;
using System.Net;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

using Gallerel.Libraries.Agent.Authentication;
using Gallerel.Libraries.SecretManagement.Configuration;
using Gallerel.Libraries.SecretManagement.Models;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.NonEvents;

/// <summary>
/// One-time host startup bootstrap: when the central Agent Configuration document
/// <c>{url}/api/AgentConfigurations/{uniqueId}</c> does not exist yet (<c>404</c>), seeds it from the
/// resolved configuration of the builder (settings file, appsettings and service discovery).
///
/// The resolved configuration is bound to <see cref="SettingsRoot"/> and serialized with
/// <see cref="SettingsJsonSerializerOptions"/>. Only <c>Protected</c> secret envelopes are
/// committed; clear-text secrets are redacted.
/// The operation is idempotent (the GET probes first) and best-effort: any other response or an
/// unreachable API is retried until the startup timeout, after which host startup continues.
/// </summary>
public static class RemoteConfigurationBootstrap {

    // How long to keep retrying the first document read while the web API becomes available.
    private static readonly TimeSpan StartupTimeout = TimeSpan.FromSeconds(90);

    // Service-discovery configuration section.
    private const string ServicesSectionKey = "services";

    /// <summary>
    /// Id of the <c>ApiCertificateStore</c> named store that resolves this Agent's certificate
    /// secret reads against the configuration API.
    /// </summary>
    private const string ApiCertificateStoreId = "ApiCertificateStore";

    /// <summary>
    /// Seeds the central Agent Configuration document from the resolved configuration when it is missing.
    /// Call once on the web application builder during host bootstrap, after the discovered
    /// <c>services</c> document and the environment <c>services:gallerel-webapicore</c> entry are in the
    /// builder's configuration.
    /// </summary>
    public static async Task EnsureRemoteConfigurationDocumentExistsAsync(this WebApplicationBuilder builder, Func<HttpMessageHandler?>? httpMessageHandlerFactory = null) {

        ArgumentNullException.ThrowIfNull(builder);

        // The first HTTPS endpoint of the discovered service is preferred, and the first HTTP
        // endpoint is used only when no HTTPS entry resolves.
        var webApiUrl = builder.Configuration["services:gallerel-webapicore:https:0"];
        if (string.IsNullOrWhiteSpace(webApiUrl))
            webApiUrl = builder.Configuration["services:gallerel-webapicore:http:0"];

        // Returns without doing anything when there is no URL, or when `UniqueId` is missing,
        // cannot be parsed or is `Guid.Empty`.
        if (string.IsNullOrWhiteSpace(webApiUrl) ||
            !Guid.TryParse(builder.Configuration["UniqueId"], out var uniqueId) ||
            uniqueId == Guid.Empty)
            return; // Incomplete bootstrap data: not a remote agent, or service discovery did not resolve.

        var baseUrl = webApiUrl.EndsWith('/') ? string.Empty : "/";
        var requestUri = new Uri($"{webApiUrl}{baseUrl}api/AgentConfigurations/{uniqueId:D}");

        // Probe with the Agent's own credentials.
        var credentials = GallerelApiCredentials.Read(builder.Configuration);

        // One client serves both the GET probe and the PUT. The handler factory is called once
        // here, and its handler is disposed with the client. A request that exceeds the 10-second
        // timeout surfaces as a `TaskCanceledException`, which the retry loop catches.
        var httpMessageHandler = httpMessageHandlerFactory?.Invoke();
        using var httpClient = httpMessageHandler is null
            ? new HttpClient { Timeout = TimeSpan.FromSeconds(10) }
            : new HttpClient(httpMessageHandler, disposeHandler: true) { Timeout = TimeSpan.FromSeconds(10) };

        // The token client and token service exist only when credentials were read. Without
        // credentials, every request goes out with no `Authorization` header.
        using var tokenEndpointClient = credentials is null
            ? null
            : new OwnedHttpClientTokenEndpointClient(httpMessageHandlerFactory: httpMessageHandlerFactory);

        var tokenService = tokenEndpointClient is null ? null : new ClientCredentialsTokenService(tokenEndpointClient);

        // Runs on each request, so the bearer token is fetched for every attempt. `tokenService`
        // is non-null only when `credentials` is non-null, and that is what makes the `!` hold.
        async Task Authorize(HttpRequestMessage request) {
            if (tokenService is not null)
                request.Headers.Authorization =
                    new AuthenticationHeaderValue("Bearer", await tokenService.GetAccessTokenAsync(credentials!));
        }

        // The deadline is fixed before the first attempt. The delay doubles while it is under five
        // seconds, so the waits run 1, 2, 4, 8, 8, … seconds.
        var deadline = DateTime.UtcNow + StartupTimeout;
        var delay = TimeSpan.FromSeconds(1);

        while (true) {
            try {
                using var getRequest = new HttpRequestMessage(HttpMethod.Get, requestUri);
                await Authorize(getRequest);

                using var response = await httpClient.SendAsync(getRequest);

                // Any 2xx status means the document already exists, which makes repeated startups
                // a no-op.
                if (response.IsSuccessStatusCode)
                    return; // Document already exists: nothing to do.

                // Seeding runs inside the `try`. An `HttpRequestException` or
                // `TaskCanceledException` from the PUT is therefore caught and the GET is retried,
                // while the `InvalidOperationException` for a rejected PUT propagates and stops
                // startup.
                if (response.StatusCode == HttpStatusCode.NotFound) {
                    await SeedFromResolvedConfigurationAsync(
                        builder, httpClient, Authorize, requestUri, uniqueId, webApiUrl);
                    return;
                }

                // Any other status (e.g. 401/403): back off and retry.
            }
            catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException) {
                // API host not reachable yet. Retry.
            }

            // The deadline is checked after an attempt, so at least one attempt always runs. The
            // total time can exceed 90 seconds by one delay plus the request time.
            if (DateTime.UtcNow >= deadline)
                return; // Best-effort: the real configuration startup surfaces the actionable error.

            // The current delay is waited out before it is doubled. A delay of 4 seconds is
            // followed by 8, and 8 stays 8 because it is no longer under five seconds.
            await Task.Delay(delay);
            if (delay < TimeSpan.FromSeconds(5))
                delay += delay;
        }
    }

    /// <summary>
    /// Serializes the builder's resolved configuration into the agent configuration document shape and PUTs it.
    /// </summary>
    private static async Task SeedFromResolvedConfigurationAsync(
        WebApplicationBuilder builder,
        HttpClient httpClient,
        Func<HttpRequestMessage, Task> authorizeAsync,
        Uri requestUri,
        Guid uniqueId,
        string webApiUrl) {

        // Only seed when the settings file exists; do NOT seed from partial config.
        var legacySettingsPath = Path.Combine(builder.Environment.ContentRootPath, SettingFileName.Value);

        // Without the settings file, the method returns, and the caller returns as well. No retry
        // follows and no document is written.
        if (!File.Exists(legacySettingsPath))
            return;

        var documentJson = BuildSeedDocument(builder.Configuration, uniqueId, webApiUrl);

        // Sends the JSON as UTF-8 without a byte-order mark.
        using var content = new StringContent(documentJson, new UTF8Encoding(encoderShouldEmitUTF8Identifier: false), "application/json");

        using var putRequest = new HttpRequestMessage(HttpMethod.Put, requestUri) { Content = content };

        await authorizeAsync(putRequest);

        using var response = await httpClient.SendAsync(putRequest);

        // A failed PUT reads the response body so the exception message carries the status code
        // and the server's text.
        if (!response.IsSuccessStatusCode) {
            var body = await response.Content.ReadAsStringAsync();

            throw new InvalidOperationException(
                "Could not seed the initial agent configuration document from the resolved configuration. " +
                $"PUT {requestUri} returned {(int)response.StatusCode} ({response.StatusCode}): {body}");
        }

        // Reached only after a successful PUT.
        Console.WriteLine($"Seeded the initial agent configuration document {requestUri} from the resolved configuration.");
    }

    /// <summary>
    /// Binds the resolved configuration, fills the expected <c>SecretManagement.CertificateProvider.ApiCertificateStore</c>
    /// settings and redacts non-envelope clear text so that unprotected <c>[Protect]</c> values cannot reach the
    /// central document.
    /// </summary>
    /// <param name="configuration">The host's resolved configuration.</param>
    /// <param name="uniqueId">The Agent's <c>UniqueId</c> from the environment appsettings.</param>
    /// <param name="webApiUrl">The resolved <c>gallerel-webapicore</c> HTTPS/HTTP URL.</param>
    /// <returns>The document JSON, ready to be PUT to the configuration API.</returns>
    public static string BuildSeedDocument(IConfiguration configuration, Guid uniqueId, string webApiUrl) {

        // Only `configuration` is null-checked. `webApiUrl` is used only as a fallback value for a
        // blank store URL.
        ArgumentNullException.ThrowIfNull(configuration);

        // Bind the resolved configuration to the settings model.
        var settingsRoot = configuration.Get<SettingsRoot>() ?? new SettingsRoot();

        // Defaults are filled before redaction, so the whole tree, filled values included, passes
        // through the secret walk before serialization.
        MaterializeResolvedSecretManagement(settingsRoot, webApiUrl);
        RedactUnprotectedSecrets(settingsRoot);

        // Canonical serializer options of the settings model.
        var document = JsonSerializer.SerializeToNode(settingsRoot, SettingsJsonSerializerOptions.JsonSerializerOptions) as JsonObject
            ?? new JsonObject();

        // Overwrites any `UniqueId` from serialization with the parsed GUID in hyphenated `D`
        // form.
        document["UniqueId"] = uniqueId.ToString("D");

        // The discovered service URLs are part of the resolved configuration and belong in the seed document.
        var servicesSection = configuration.GetSection(ServicesSectionKey);
        // `services` is copied from the raw configuration rather than the bound model, and it is
        // left out when the section has no children.
        var services = ToJsonObject(servicesSection);
        if (services is not null)
            document[ServicesSectionKey] = services;

        return document.ToJsonString(new JsonSerializerOptions { WriteIndented = true });
    }

    /// <summary>
    /// Fills in the ApiCertificateStore wiring where the resolved settings leave it blank.
    /// </summary>
    /// <param name="settingsRoot">The bound settings.</param>
    /// <param name="webApiUrl">The Agent's <c>gallerel-webapicore</c> URL.</param>
    private static void MaterializeResolvedSecretManagement(
        SettingsRoot settingsRoot,
        string webApiUrl) {

        // Creates the section when binding left it null. Existing values are never overwritten;
        // only blank ones are filled.
        settingsRoot.SecretManagement ??= new SecretManagementModel();

        if (string.IsNullOrWhiteSpace(settingsRoot.SecretManagement.DefaultCertificateStoreId))
            settingsRoot.SecretManagement.DefaultCertificateStoreId = ApiCertificateStoreId;

        var apiCertificateStore = settingsRoot.SecretManagement.CertificateProvider.ApiCertificateStore;

        // A blank store URL falls back to the same web API URL that is used for the document.
        if (string.IsNullOrWhiteSpace(apiCertificateStore.Url))
            apiCertificateStore.Url = webApiUrl;
    }

    /// <summary>
    /// An existing non-Protected value bound to a [Protect] property is treated like a missing value,
    /// not persisted as plaintext.
    /// </summary>
    private static void RedactUnprotectedSecrets(SettingsRoot settingsRoot) {

        // Redact the protected root sections first, then walk the whole tree.
        foreach (var property in ProtectedRootObjectProperties())
            RedactProtectedValue(settingsRoot, property);
        // The visited set compares by reference, so a shared or cyclic object is walked only once.
        // The root pass runs first because the `[Protect]` marker for root sections sits on the
        // section type's property, not on `SettingsRoot`'s property, so the tree walk alone would
        // not redact those sections.
        RedactNestedSecrets(settingsRoot, new HashSet<object>(ReferenceEqualityComparer.Instance));
    }

    /// <summary>
    /// Properties of <see cref="SettingsRoot"/> for root sections whose section property carries <c>[Protect]</c>.
    /// Fails closed when such a section has no matching property on <see cref="SettingsRoot"/>.
    /// </summary>
    private static IEnumerable<PropertyInfo> ProtectedRootObjectProperties() {

        // Section types are discovered from the SettingsRoot constructor parameters.
        var roots = typeof(SettingsRoot).GetConstructors()
            .SelectMany(constructor => constructor.GetParameters())
            .Select(parameter => parameter.ParameterType)
            .Distinct();

        // Collects the distinct parameter types across all of `SettingsRoot`'s constructors, and
        // treats each one as a candidate section type.
        foreach (var rootType in roots) {
            SettingsSectionAttribute? section = rootType.GetCustomAttribute<SettingsSectionAttribute>();

            // Only section types marked as root objects are considered.
            if (section?.RootObject != true)
                continue;

            var propertyInfo = rootType.GetProperty(
                section.SectionName, BindingFlags.Instance | BindingFlags.Public);

            // The attribute is looked up, inherited ones included, on the section type's public
            // property that has the section's name.
            if (propertyInfo?.IsDefined(typeof(ProtectAttribute), true) != true)
                continue;

            // Throws rather than skips, so a protected section that cannot be redacted stops the
            // seed. The throw happens lazily while `RedactUnprotectedSecrets` enumerates.
            yield return typeof(SettingsRoot).GetProperty(section.SectionName, BindingFlags.Instance | BindingFlags.Public)
                    ?? throw new InvalidOperationException(
                        $"The protected root section '{section.SectionName}' has no property on SettingsRoot; " +
                        "refusing to seed a document that might contain it in clear text.");
        }
    }

    /// <summary>
    /// Clears a non-Protected secret value. Unprotected entries of a writable dictionary are removed;
    /// otherwise the property is set to null. If the property cannot be written the seed
    /// fails closed instead of emitting the source value.
    /// </summary>
    private static void RedactProtectedValue(object owner, PropertyInfo property) {

        object? value = property.GetValue(owner);

        if (value is null)
            return;

        // A protected or empty string is kept. An unprotected string falls through and is set to
        // null.
        if (value is string stringValue) {
            if (IsProtected(stringValue))
                return;
        } else if (value is IDictionary<string, string> dictionary && !dictionary.IsReadOnly) {
            // The keys are copied first so entries can be removed while iterating. Null or empty
            // values count as protected and are kept.
            foreach (var key in dictionary.Keys.ToList()) {
                if (!IsProtected(dictionary[key]))
                    dictionary.Remove(key);
            }

            // A writable dictionary keeps its instance and loses only its plaintext entries.
            return;
        }

        // Every other non-null value reaches this point, including read-only dictionaries and
        // objects, and is cleared as a whole. Clearing needs a setter; without one, the seed
        // fails.
        if (!property.CanWrite)
            throw new InvalidOperationException(
                $"The [Protect] value {owner.GetType().Name}.{property.Name} cannot be left out of the " +
                "first-run seed; refusing to write it in clear text.");

        property.SetValue(owner, null);
    }

    /// <summary>
    /// Recursively clears unprotected secrets anywhere in the materialized tree, including
    /// collection items. Protected envelopes are kept exactly as they came from the source settings.
    /// </summary>
    internal static void RedactNestedSecrets(object? current, HashSet<object> visited) {

        // Null values and strings are skipped. The `Add` result also stops revisiting an object
        // that has already been walked.
        if (current is null || current is string || !visited.Add(current))
            return;

        // Walk collection items.
        if (current is IEnumerable enumerable and not IDictionary) {
            // The `IDictionary` check comes first, so non-generic dictionaries are not walked as a
            // list of entries.
            foreach (var item in enumerable)
                RedactNestedSecrets(item, visited);

            return;
        }

        if (current is IDictionary dictionary) {
            // Only values are walked; keys are never inspected.
            foreach (var item in dictionary.Values)
                RedactNestedSecrets(item, visited);

            return;
        }

        var type = current.GetType();

        // Primitives, enums and any type from a `System*` namespace end the recursion, so the walk
        // never descends into framework types.
        if (type.IsPrimitive || type.IsEnum || type.Namespace?.StartsWith("System", StringComparison.Ordinal) == true)
            return;

        foreach (var property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public)) {
            // Indexers and write-only properties are skipped, because reading them here would
            // throw or is impossible.
            if (property.GetIndexParameters().Length != 0 || !property.CanRead)
                continue;

            // A `[Protect]` property is redacted in place and not descended into.
            if (property.IsDefined(typeof(ProtectAttribute), true)) {
                RedactProtectedValue(current, property);
                continue;
            }

            RedactNestedSecrets(property.GetValue(current), visited);
        }
    }

    /// <summary>
    /// A blank value is the "not configured" state. A parseable envelope is considered protected;
    /// structurally invalid text is treated as plaintext.
    /// </summary>
    private static bool IsProtected(string value) {

        // A blank value is treated as not configured and is kept, not redacted.
        if (string.IsNullOrEmpty(value)) {
            return true;
        }

        try {
            // Parsing is used only as a validity check, and the parsed envelope is discarded.
            EncryptedEnvelope.FromEncryptedString(value);

            return true;
        }
        catch (ArgumentException) {
            // Only an `ArgumentException` marks text as plaintext. Any other exception from
            // parsing propagates out of the seed.
            return false;
        }
    }

    /// <summary>
    /// Converts a configuration section subtree into a <see cref="JsonObject"/>, preserving nested
    /// sections (services ⇒ service name ⇒ https/http) as nested objects.
    /// </summary>
    private static JsonObject? ToJsonObject(IConfigurationSection section) {

        // `result` stays null until a child exists, so an empty section returns null and is left
        // out of the document.
        JsonObject? result = null;

        foreach (var child in section.GetChildren()) {
            result ??= new JsonObject();

            // A child with children becomes a nested object, and a leaf becomes a string value.
            // For example, `services:gallerel-webapicore:https:0` becomes
            // `{"gallerel-webapicore":{"https":{"0":"<url>"}}}`, so arrays turn into objects with
            // numeric-string keys.
            result[child.Key] = child.GetChildren().Any()
                ? ToJsonObject(child)
                : JsonValue.Create(child.Value);
        }

        return result;
    }
}
