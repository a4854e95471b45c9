/*
 * Delivers alarms to an HTTP endpoint. Worker loads the settings through a SecretManager-backed
 * converter. For real alarms it drops monitor views whose worst resource state is not enabled for
 * sending. It then serializes the alarm, optionally compresses it, and POSTs it with the
 * configured headers and an optional authentication token. Every failure becomes an error history
 * entry and feeds one aggregated exception in the returned AlarmDistribution. HTTP clients come
 * from named factory clients, static fallback clients, or a static per-proxy-URL cache that all
 * instances share; UpdateSettings migrates stored settings and SettingsInheritance merges
 * overrides onto defaults.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json.Linq;
using Gallerel.AspNetCore.Helpers;
using Gallerel.Libraries.Model.Config.SystemParameters;
using Gallerel.Libraries.Model.Core;
using Gallerel.Libraries.Plugins.Core.Alarms;
using Gallerel.Libraries.Plugins.Core.Alarms.Models;
using Gallerel.Libraries.Plugins.Core.AlarmPlugin.Models;
using Gallerel.Libraries.SecretManagement;
using Gallerel.Plugin.Alarm.Webhook.Helpers;
using Gallerel.Plugin.Alarm.Webhook.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Gallerel.Plugin.Alarm.Webhook;

/// <summary>
/// Holds no per-alarm state. The injected factories are the only instance fields, and the client
/// caches are static, so they are shared by every instance.
/// </summary>
public sealed class HttpAlarm : AlarmPluginDistribution
{
    private readonly IServiceScopeFactory _servicesFactory;
    private readonly IHttpClientFactory _httpClientFactory;

    private const string WebhookUserAgent = "Gallerel Webhook Alarm";

    // Keep one custom-proxy client per configured proxy URL.
    private static readonly ConcurrentDictionary<string, Lazy<HttpClient>> _customProxyClients = new();
    /// <summary>
    /// Applied only to clients built in this class (the fallbacks and custom-proxy clients);
    /// factory-created clients are not given a timeout here.
    /// </summary>
    private static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(30);

    // Fallback handler when no IHttpClientFactory is provided - avoid per-instance socket exhaustion.
    private static readonly Lazy<HttpClient> _fallbackNoProxyClient = new(() =>
    {
        // Built on the first .Value access only. The 5-minute pooled connection lifetime recycles
        // connections so a long-lived static client picks up DNS changes.
        var handler = new SocketsHttpHandler
        {
            UseProxy = false,
            PooledConnectionLifetime = TimeSpan.FromMinutes(5)
        };
        var client = new HttpClient(handler);
        client.Timeout = DefaultTimeout;
        client.DefaultRequestHeaders.Add("User-Agent", WebhookUserAgent);
        return client;
    });

    /// <summary>
    /// Used for ProxyMode.System when no factory exists. The handler uses the system proxy and
    /// authenticates to it with the process's default credentials.
    /// </summary>
    private static readonly Lazy<HttpClient> _fallbackSystemProxyClient = new(() =>
    {
        var handler = new SocketsHttpHandler
        {
            UseProxy = true,
            DefaultProxyCredentials = System.Net.CredentialCache.DefaultCredentials,
            PooledConnectionLifetime = TimeSpan.FromMinutes(5)
        };
        var client = new HttpClient(handler);
        client.Timeout = DefaultTimeout;
        client.DefaultRequestHeaders.Add("User-Agent", WebhookUserAgent);
        return client;
    });

    /// <summary>
    /// Passing a null factory makes GetHttpClient fall back to the static clients for the None and
    /// System proxy modes.
    /// </summary>
    public HttpAlarm(IServiceScopeFactory servicesFactory) : this(servicesFactory, null)
    {
        // Delegate to primary constructor
    }

    public HttpAlarm(IServiceScopeFactory servicesFactory, IHttpClientFactory httpClientFactory)
    {
        _servicesFactory = servicesFactory ?? throw new ArgumentNullException(nameof(servicesFactory));
        _httpClientFactory = httpClientFactory;
        AlarmPluginId = 3;
    }

    public override Guid PluginGUID => PluginGuids.Webhook;

    public override string Name => "Webhook";

    public override string Description => "Send an alarm object in raw JSON or compressed GZIP base64 format to the specified HTTP Endpoint.";

    public override string Version => "7.4.0.1";

    public override bool UsingStylesheet => false;

    public override LightStylesheet Stylesheet => null;

    /// <summary>
    /// Compact JSON of the default model. UpdateSettings returns it when given blank input.
    /// </summary>
    public override string Settings => JObject.FromObject(SettingsModel.DefaultSettingsModel()).ToString(Formatting.None);

    public override string SettingsSchema => SchemaJsonHelper.GetSettingsSchema();

    /// <summary>
    /// Static merge of instance settings over defaults. Both converter delegates return the secret
    /// unchanged, so secret values pass through as stored, without encryption or decryption. Each
    /// Override flag copies its whole group from the input; groups whose flag is false keep the
    /// default values. The override flags themselves stay as they are in the defaults.
    /// </summary>
    public static string SettingsInheritance(string inputSettings, string defaultSettings,
        out bool overrideStylesheetOptions)
    {
        AuthenticationConverter converter = new(
        secret => Task.FromResult(secret),
        secret => Task.FromResult(secret));

        var webhookSettings = JsonConvert.DeserializeObject<SettingsModel>(inputSettings, converter);
        var settingsModel = JsonConvert.DeserializeObject<SettingsModel>(defaultSettings, converter);

        // Always false, whatever the settings contain.
        overrideStylesheetOptions = false; // Receiver does not use stylesheets.

        if (webhookSettings.OverrideBasicOptions)
        {
            settingsModel.WebClientURL = webhookSettings.WebClientURL;
            settingsModel.URL = webhookSettings.URL;
            settingsModel.Compress = webhookSettings.Compress;
            settingsModel.TestURL = webhookSettings.TestURL;
            settingsModel.HTTPHeaders = webhookSettings.HTTPHeaders;
        }

        if (webhookSettings.OverrideAuthenticationOptions)
        {
            settingsModel.Authentication = webhookSettings.Authentication;
        }

        if (webhookSettings.OverrideMonitoringStateOptions)
        {
            settingsModel.SendOnOK = webhookSettings.SendOnOK;
            settingsModel.SendOnUnavailable = webhookSettings.SendOnUnavailable;
            settingsModel.SendOnError = webhookSettings.SendOnError;
            settingsModel.SendOnSourceError = webhookSettings.SendOnSourceError;
            settingsModel.SendOnWarning = webhookSettings.SendOnWarning;
        }

        if (webhookSettings.OverrideProxyOptions)
        {
            settingsModel.ProxyMode = webhookSettings.ProxyMode;
            settingsModel.ProxyUrl = webhookSettings.ProxyUrl;
        }

        return JsonConvert.SerializeObject(settingsModel, converter);
    }

    /// <summary>
    /// Creates a new DI scope on every call and hands the converter both the encrypt and decrypt
    /// delegates. The converter decides which one applies during deserialization.
    /// </summary>
    public SettingsModel LoadHttpSettings(string jsonSettings)
    {
        // Decrypt inbound secret values before deserializing settings.
        using var scope = _servicesFactory.CreateScope();
        var secretManager = scope.ServiceProvider.GetRequiredService<SecretManager>();

        var httpSettings = JsonConvert.DeserializeObject<SettingsModel>(jsonSettings, new AuthenticationConverter(
            secretManager.EncryptAsync,
            secretManager.DecryptAsync));

        return httpSettings;
    }

    public override string UpdateSettings(string settings)
    {
        if (string.IsNullOrWhiteSpace(settings))
        {
            return Settings;
        }

        var newSettings = LoadHttpSettings(settings);

        // A missing version cannot be placed in the chain, so the whole input is discarded.
        if (string.IsNullOrWhiteSpace(newSettings.Version))
        {
            // Something really strange with these settings... set defaults.
            newSettings = SettingsModel.DefaultSettingsModel();
            // Serialized without the secret converter; the default model is returned as-is.
            return JsonConvert.SerializeObject(newSettings, Formatting.None);
        }

        var startVersion = newSettings.Version;

        // Update from 7.0.x to 7.1.x
        if (newSettings.Version == "1")
        {
            newSettings.Version = "2";

            newSettings.SendOnOK = true;
            newSettings.SendOnWarning = true;
            newSettings.SendOnError = true;
            newSettings.SendOnSourceError = true;
            newSettings.SendOnUnavailable = true;
        }

        // Update from 7.1.x to 7.2.x
        if (newSettings.Version == "2")
        {
            newSettings.Version = "2.1";

            // Any headers present in version-2 settings are replaced by an empty collection.
            newSettings.HTTPHeaders = [];
        }

        // Update from 7.2.x/7.3.x to 7.4.x
        if (newSettings.Version is "2.1" or "7.3.0.0")
        {
            newSettings.Version = "7.4.0.0";

            newSettings.OverrideProxyOptions = false;
            newSettings.ProxyMode = ProxyMode.None;
            // Custom proxy mode is never set by migration, so migrated settings cannot reach the
            // empty-ProxyUrl error in GetHttpClient.
            newSettings.ProxyUrl = string.Empty;
        }

        // Update from 7.4.x to 7.4.x
        if (newSettings.Version == "7.4.0.0")
        {
            newSettings.Version = "7.4.0.1";
        }

        // If no step ran, the caller gets back the exact input string and nothing is re-encrypted.
        if (!string.Equals(newSettings.Version, startVersion, StringComparison.Ordinal))
        {
            // Encrypt outbound secret values before settings are persisted.
            using var scope = _servicesFactory.CreateScope();
            var secretManager = scope.ServiceProvider.GetRequiredService<SecretManager>();
            return JsonConvert.SerializeObject(newSettings, new AuthenticationConverter(
                secretManager.EncryptAsync,
                secretManager.DecryptAsync));
        }

        return settings;
    }

    public override AlarmDistribution ExecuteAlarm(AlarmObject alarm, LightStylesheet stylesheet, string settings, CancellationToken cancellationToken)
    {
        // Real alarms use URL and the SendOn filters; ExecuteTestAlarm uses TestURL with no
        // filtering.
        return Worker(alarm, settings, false, cancellationToken);
    }

    /// <summary>
    /// Create an HttpClient that targets the configured proxy mode without mutating a shared client instance.
    /// Custom proxy clients are cached per-url so they can be safely reused across alarm executions.
    /// </summary>
    private static HttpClient GetHttpClient(IHttpClientFactory factory, SettingsModel settings)
    {
        // Custom mode never uses the factory, even when one was injected.
        if (settings.ProxyMode == ProxyMode.Custom)
        {
            if (string.IsNullOrWhiteSpace(settings.ProxyUrl))
            {
                // Worker catches InvalidOperationException and reports it as a configuration error
                // rather than a network failure.
                throw new InvalidOperationException("Proxy Mode is Custom but ProxyUrl is empty.");
            }

            // Cache per-url - SocketsHttpHandler is safe to reuse across HttpClient instances
            string cacheKey = settings.ProxyUrl.Trim().ToLowerInvariant();
            return _customProxyClients.GetOrAdd(cacheKey, key => new Lazy<HttpClient>(() => BuildCustomProxyHttpClient(key), LazyThreadSafetyMode.ExecutionAndPublication)).Value;
        }

        if (factory != null)
        {
            // Named clients
            string name = settings.ProxyMode == ProxyMode.System ? "WebhookAlarmClient.WithSystemProxy" : "WebhookAlarmClient.NoProxy";
            // Timeout and User-Agent for these named clients are not set here, unlike the clients
            // this class builds itself.
            return factory.CreateClient(name);
        }

        // No factory available: use static fallback clients.
        return settings.ProxyMode == ProxyMode.System ? _fallbackSystemProxyClient.Value : _fallbackNoProxyClient.Value;
    }

    /// <summary>
    /// Builds a new HttpClient instance with the specified custom proxy URL.
    /// This method does not use IHttpClientFactory as we need a client with a custom proxy configuration.
    /// </summary>
    private static HttpClient BuildCustomProxyHttpClient(string proxyUrl)
    {
        // Build a WebProxy from the configured URL
        WebProxy webProxy = new(proxyUrl)
        {
            Credentials = CredentialCache.DefaultCredentials
        };

        // Besides the 5-minute lifetime, idle pooled connections close after 2 minutes.
        var handler = new SocketsHttpHandler
        {
            UseProxy = true,
            Proxy = webProxy,
            PooledConnectionLifetime = TimeSpan.FromMinutes(5),
            PooledConnectionIdleTimeout = TimeSpan.FromMinutes(2)
        };

        var client = new HttpClient(handler);
        client.Timeout = DefaultTimeout;
        // Clients are cached and shared, so only default headers that never change per request are
        // set on them.
        client.DefaultRequestHeaders.Add("User-Agent", WebhookUserAgent);
        return client;
    }

    /// <summary>
    /// Records the failure twice: as an error history entry for the affected monitor views, and as
    /// an exception for the aggregate. A 401 gets wording that points to a secured endpoint; the
    /// response body is included verbatim in both cases.
    /// </summary>
    private static void HandleHttpError(
        List<Exception> alarmExceptions,
        List<AlarmHistory> result,
        List<int> monitorViewIds,
        HttpResponseMessage response,
        string responseBody,
        bool isTest,
        string deliveryConfiguration)
    {
        var messagePrefix = isTest ? "[Test] " : string.Empty;

        // Check for authentication failures specifically
        HttpStatusCode statusCode = response.StatusCode;
        string message = statusCode == HttpStatusCode.Unauthorized
            ? $"{messagePrefix}Webhook call using '{deliveryConfiguration}' configuration failed due to a secured endpoint. HTTP status code: {statusCode}, Response: {responseBody}"
            : $"{messagePrefix}Webhook call using '{deliveryConfiguration}' configuration failed. HTTP status code: {statusCode}, Response: {responseBody}";

        result.Add(AlarmHistory.Error(message, monitorViewIds));
        alarmExceptions.Add(new Exception(message));
    }

    /// <summary>
    /// Reached only when the caller did not cancel. A TaskCanceledException is then what HttpClient
    /// raises when its Timeout elapses.
    /// </summary>
    private static void HandleTimeout(
        List<Exception> alarmExceptions,
        List<AlarmHistory> result,
        List<int> monitorViewIds,
        TaskCanceledException ex,
        bool isTest,
        string deliveryConfiguration)
    {
        var messagePrefix = isTest ? "[Test] " : string.Empty;
        string message = $"{messagePrefix}Webhook call using '{deliveryConfiguration}' configuration timed out. Exception: {ex.Message}";
        result.Add(AlarmHistory.Error(message, monitorViewIds));
        alarmExceptions.Add(new Exception(message));
    }

    private static void HandleNetworkError(
        List<Exception> alarmExceptions,
        List<AlarmHistory> result,
        List<int> monitorViewIds,
        HttpRequestException ex,
        bool isTest,
        string deliveryConfiguration)
    {
        var messagePrefix = isTest ? "[Test] " : string.Empty;
        // Adds only the first inner exception's message, e.g. "Send failed (Connection refused)".
        string innerMsg = ex.InnerException != null ? ex.Message + " (" + ex.InnerException.Message + ")" : ex.Message;
        string message = $"{messagePrefix}Webhook call using '{deliveryConfiguration}' configuration failed. Exception: {innerMsg}";
        result.Add(AlarmHistory.Error(message, monitorViewIds));
        alarmExceptions.Add(new Exception(message));
    }

    /// <summary>
    /// Used for empty custom proxy URLs and for bad delivery URIs. A relative URI on a client
    /// without a BaseAddress raises InvalidOperationException from SendAsync.
    /// </summary>
    private static void HandleConfigurationError(
        List<Exception> alarmExceptions,
        List<AlarmHistory> result,
        List<int> monitorViewIds,
        Exception ex,
        bool isTest,
        string deliveryConfiguration)
    {
        var messagePrefix = isTest ? "[Test] " : string.Empty;
        string message = $"{messagePrefix}Webhook call using '{deliveryConfiguration}' configuration failed due to invalid plugin configuration. Exception: {ex.Message}";
        result.Add(AlarmHistory.Error(message, monitorViewIds));
        alarmExceptions.Add(new Exception(message));
    }

    /// <summary>
    /// Null means success. With errors "A" and "B" the message is "Failed to send the Webhook
    /// alarm. Errors = A | B", and the first error becomes the inner exception. Aggregate has no
    /// seed, which is safe because the list is non-empty here.
    /// </summary>
    private static Exception GetExceptionFromDistribution(List<Exception> alarmExceptions)
    {
        if (alarmExceptions.Count > 0)
        {
            return new Exception("Failed to send the Webhook alarm. Errors = " + alarmExceptions.Select(ex => GetAllMessages(ex)).Aggregate((current, next) => current + " | " + next), alarmExceptions.First());
        }

        return null;
    }

    /// <summary>
    /// Walks the inner-exception chain recursively, e.g. outer "X" with inner "Y" gives "X, Inner
    /// Error: Y,".
    /// </summary>
    private static string GetAllMessages(Exception ex)
    {
        if (ex.InnerException is not null)
        {
            return ex.Message + ", Inner Error: " + GetAllMessages(ex.InnerException) + ",";
        }

        return ex.Message;
    }

    public override AlarmDistribution ExecuteTestAlarm(AlarmObject alarm, LightStylesheet stylesheet, string settings, CancellationToken cancellationToken)
    {
        return Worker(alarm, settings, true, cancellationToken);
    }

    private AlarmDistribution Worker(AlarmObject alarm, string settings, bool isTest, CancellationToken cancellationToken)
    {
        if (settings == null)
        {
            throw new ArgumentNullException("HTTP Webhook Plugin: parameter 'settings' was null but must be set!");
        }

        var alarmSettings = LoadHttpSettings(settings);

        var additionMessage = string.Empty;

        bool compressPayload = alarmSettings.Compress;
        string deliveryUri = alarmSettings.URL;
        var deliveryConfiguration = "Default";
        // A test run swaps the target to TestURL and prefixes the success message with "[Test] ".
        if (isTest)
        {
            deliveryConfiguration = "Test";
            deliveryUri = alarmSettings.TestURL;
            additionMessage = "[Test] ";
        }

        var httpHeaders = alarmSettings.HTTPHeaders;

        // Mutates the caller's alarm, so the normalized URL is part of the serialized payload.
        alarm.WebClientUrl = GetWebClientUrlWithTrailingSlash(alarmSettings.WebClientURL);

        var alarmExceptions = new List<Exception>();

        List<AlarmHistory> result = [];

        if (!isTest)
        {
            // Replaces the alarm's list with the filtered one, so the payload, the resource counts
            // and the history IDs cover only the kept views.
            alarm.MonitorViews = SendOnCheck(alarm.MonitorViews, alarmSettings);
        }

        // Did we have any monitorviews?
        if (alarm.MonitorViews.Count > 0)
        {
            // If filtering left no views, nothing is sent, and the result has empty history and a
            // null exception.
            var monitorViewIds = alarm.MonitorViews.Select(mv => mv.MonitorViewId).ToList();

            // The "Users" property is left out of the serialized alarm.
            var serializerSettings = new JsonSerializerSettings
            {
                ContractResolver = new IgnorePropertyResolver("Users")
            };

            var message = JsonConvert.SerializeObject(alarm, serializerSettings);

            string contentType = "application/json;charset=utf-8";
            if (compressPayload) // Compress the payload?
            {
                // The compressed string is sent as plain text instead of JSON.
                message = StringCompressor.CompressString(message);
                contentType = "text/plain;charset=utf-8";
            }

            // Find all resources in the alarms.
            List<LightResource> resources = alarm.MonitorViews.SelectMany(mv => mv.ChangedResources).ToList();

            // Built before sending but used only when the call succeeds; failure handlers write
            // their own messages.
            additionMessage = $"{additionMessage}Webhook with URI: '{deliveryUri}' was successfully called using the '{deliveryConfiguration}' configuration." +
                                   $" Compress flag is: '{compressPayload}'." +
                                   $" {resources.Count()} resources with changed state" +
                                   $" in {alarm.MonitorViews.Count()} Monitor Views ({string.Join(", ", alarm.MonitorViews.Select(a => a.Name))}).";

            // Add the number of resources per state to the message
            foreach (var resultGroup in resources.GroupBy(
                c => c.StatusCode.StatusCode))
            {
                // One sentence per distinct status code, named after the first resource in that
                // group. Three resources with codes 2, 2, 1 give a "2 Resources" and a "1
                // Resources" sentence.
                additionMessage = additionMessage + $" {resultGroup.Count()} Resources in the '{resultGroup.First().StatusCode.Name}' state.";
            }

            // UTF-8 encoding matches the charset declared in both content types.
            byte[] b = Encoding.UTF8.GetBytes(message);

            try
            {
                // Not disposed, because the client is shared, cached or factory-managed.
                HttpClient client = GetHttpClient(_httpClientFactory, alarmSettings);

                using var request = new HttpRequestMessage(HttpMethod.Post, deliveryUri);
                var content = new ByteArrayContent(b);
                content.Headers.ContentType = MediaTypeHeaderValue.Parse(contentType);
                request.Content = content;

                // Headers the request collection rejects, such as content headers, go to the
                // content collection instead. A rejection there is silently ignored.
                foreach (var httpHeader in httpHeaders)
                {
                    // First, try to add to HttpRequestMessage header collection
                    // Then try content headers if HttpRequest one doesn't accept it
                    if (!request.Headers.TryAddWithoutValidation(httpHeader.Key, httpHeader.Value))
                    {
                        request.Content.Headers.TryAddWithoutValidation(httpHeader.Key, httpHeader.Value);
                    }
                }

                // Use Authentication
                if (alarmSettings.Authentication != null && !string.IsNullOrEmpty(alarmSettings.Authentication.Type))
                {
                    // Blocks on the token call and reuses the same client, so the token request
                    // goes through the same proxy setup.
                    var authToken = TokenServiceHelper.GetAuthenticationToken(alarmSettings.Authentication, true, client, cancellationToken).GetAwaiter().GetResult(); // GetAuthenticationToken now returns just token value
                    if (!string.IsNullOrEmpty(authToken))
                    {
                        // Removes any Authorization header added from the configured headers, so
                        // the fetched token wins.
                        request.Headers.Remove("Authorization");
                        request.Headers.TryAddWithoutValidation("Authorization", authToken); // authToken already includes scheme
                    }
                }

                // Synchronous wait on the send; the cancellation token still reaches the request.
                using var response = client.SendAsync(request, cancellationToken).GetAwaiter().GetResult();

                var responseBody = response.Content.ReadAsStringAsync(cancellationToken).GetAwaiter().GetResult();

                // 304 Not Modified counts as a successful delivery.
                if (response.IsSuccessStatusCode || response.StatusCode == HttpStatusCode.NotModified)
                {
                    result.Add(AlarmHistory.OK(additionMessage + $" HTTP status code: {response.StatusCode}. Body='{responseBody}'", monitorViewIds));
                }
                else
                {
                    HandleHttpError(alarmExceptions, result, monitorViewIds, response, responseBody, isTest, deliveryConfiguration);
                }
            }
            catch (InvalidOperationException ex)
            {
                HandleConfigurationError(alarmExceptions, result, monitorViewIds, ex, isTest, deliveryConfiguration);
            }
            catch (UriFormatException ex)
            {
                HandleConfigurationError(alarmExceptions, result, monitorViewIds, ex, isTest, deliveryConfiguration);
            }
            catch (TaskCanceledException ex)
            {
                // HttpClient raises TaskCanceledException for both timeouts and caller
                // cancellation. Only caller cancellation propagates; a timeout is recorded like
                // any other failure.
                if (cancellationToken.IsCancellationRequested)
                {
                    throw; // Always rethrow if user requested cancellation
                }
                HandleTimeout(alarmExceptions, result, monitorViewIds, ex, isTest, deliveryConfiguration);
            }
            catch (HttpRequestException ex)
            {
                HandleNetworkError(alarmExceptions, result, monitorViewIds, ex, isTest, deliveryConfiguration);
            }
        }

        return new AlarmDistribution
        {
            History = result,
            Exception = GetExceptionFromDistribution(alarmExceptions)
        };
    }

    /// <summary>
    /// Worst state among the view's changed resources, starting from 0. Codes 1 and 3 give 3; a
    /// view with no changed resources gives 0.
    /// </summary>
    private int GetResourcesStatusCode(LightMonitorView mv)
    {
        var maxStatusCode = 0;

        foreach (var resource in mv.ChangedResources)
        {
            if (resource.StatusCode.StatusCode > maxStatusCode)
            {
                maxStatusCode = resource.StatusCode.StatusCode;
            }
        }

        return maxStatusCode;
    }

    /// <summary>
    /// Keeps a view only if the SendOn flag for its worst code is set. With only SendOnError on, a
    /// view whose worst code is 2 is kept and one at 3 is dropped. Codes outside 0–4 are never
    /// kept.
    /// </summary>
    private List<LightMonitorView> SendOnCheck(List<LightMonitorView> monitorViews, SettingsModel settingsModel)
    {
        var results = new List<LightMonitorView>();

        foreach (var monitorView in monitorViews)
        {
            var maxStatusCode = GetResourcesStatusCode(monitorView);

            if ((settingsModel.SendOnOK && maxStatusCode == 0) ||
                (settingsModel.SendOnWarning && maxStatusCode == 1) ||
                (settingsModel.SendOnError && maxStatusCode == 2) ||
                (settingsModel.SendOnUnavailable && maxStatusCode == 3) ||
                (settingsModel.SendOnSourceError && maxStatusCode == 4))
            {
                results.Add(monitorView);
            }
        }

        return results;
    }

    private string GetWebClientUrlWithTrailingSlash(string webClientURI)
    {
        if (!string.IsNullOrWhiteSpace(webClientURI) &&
            !webClientURI.EndsWith("/"))
        {
            return webClientURI + "/";
        }

        return webClientURI;
    }
}
