/*
 * Builds and sends one HTTP request per call from a service configuration and returns a ServerData
 * that records the outcome instead of throwing. The TLS validation callback copies the server's
 * chain into a local list, which is attached to the result after the call, whether the call
 * succeeded or not. A new handler and client are made for every request, so credentials, client
 * certificates and the timeout apply to that call only. Separately, a concurrent dictionary keyed
 * by application id and service name holds the certificate lists passed in through
 * UpdateCertificatesInMemory, for later reads, removal or clearing.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;

using Gallerel.Agent.WebServices.DataPipelines;
using Gallerel.Agent.WebServices.Models;
using Gallerel.Agent.WebServices.Settings;

namespace Gallerel.Agent.WebServices.Services;

/// <summary>
/// Calls the configured web services and keeps the server certificates last seen per service.
/// </summary>
public class WebRequesterHelperService(IWebHostEnvironment environment, ILogger<WebRequesterHelperService> logger) : IWebRequesterHelperService
{
    /// <summary>
    /// Keyed by Key(applicationId, name), for example application 3 and service "api" give "3_api".
    /// The concurrent dictionary lets updates and reads run from different threads without locks.
    /// </summary>
    private readonly ConcurrentDictionary<string, List<ServerDataCertificate>> _certificates = new();

    /// <summary>
    /// Sends one request as configured: query parameters, headers, body, authentication and
    /// timeout (0 or less gives 120 seconds). Failures are reported in the flags, never thrown.
    /// </summary>
    public async Task<ServerData> SendRequestAsync(WebServiceConfiguration webService)
    {
        var request = webService.Request;
        var serverData = new ServerData();
        // Set by the validation callback during the TLS handshake. It stays null for plain HTTP,
        // when evaluation is off, or when the call fails before the handshake.
        List<ServerDataCertificate>? certificates = null;

        try
        {
            // A malformed address throws here and is reported by the general catch as an internal
            // error.
            var uri = new Uri(GetUri(webService));

            // Forced HTTPS on a plain HTTP address is a missing certificate; nothing is sent.
            if (request.HttpsForce && uri.Scheme != Uri.UriSchemeHttps)
            {
                serverData.MissingCert = true;
                return serverData;
            }

            using var handler = new HttpClientHandler();
            // The callback both records the chain and decides acceptance. Any policy error rejects
            // the connection unless invalid certificates are allowed, and a rejection surfaces as
            // an exception in the general catch.
            handler.ServerCertificateCustomValidationCallback = (_, certificate, chain, errors) =>
            {
                if (request.HttpsEvaluateCertificate && certificate is not null)
                {
                    certificates = GetCertificates(certificate, chain, errors);
                }

                return errors == SslPolicyErrors.None || request.HttpsAllowInvalid;
            };

            if (request.Impersonation?.Enabled == true)
            {
                var account = (request.Impersonation.DomainUser ?? string.Empty).Split('\\', 2);
                handler.Credentials = account.Length == 2
                    ? new NetworkCredential(account[1], request.Impersonation.Password, account[0])
                    : new NetworkCredential(account[0], request.Impersonation.Password);
            }

            if (request.CertificateAuthentication?.Enabled == true)
            {
                // LoadCertificate throws when the file or input cannot be read or the store has no
                // match. The request is then reported as an internal error and is not sent.
                handler.ClientCertificates.Add(LoadCertificate(request.CertificateAuthentication));
            }

            // The timeout applies to each call made on this client, the token request as well as
            // the main one. A Timeout of 0 gives 120 seconds.
            using var client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(request.Timeout > 0 ? request.Timeout : 120) };
            // A blank method falls back to GET; any other text is sent as given.
            using var message = new HttpRequestMessage(new HttpMethod(string.IsNullOrWhiteSpace(request.Method) ? "GET" : request.Method), uri);

            if (!string.IsNullOrEmpty(request.Body))
            {
                // SOAP bodies go as text/xml and all others as application/json, both UTF-8. A
                // configured Content-Type header below can replace this.
                message.Content = new StringContent(request.Body, Encoding.UTF8, request.IsSoapRequest ? "text/xml" : "application/json");
            }

            // Headers are added in configuration order. A header that the request headers reject
            // is dropped when there is no body.
            foreach (var header in request.Headers)
            {
                // Content headers such as Content-Type belong to the body.
                if (!message.Headers.TryAddWithoutValidation(header.Name, header.Value) && message.Content is not null)
                {
                    // Removing first makes a configured header such as Content-Type replace the
                    // value StringContent set, rather than add a second one.
                    message.Content.Headers.Remove(header.Name);
                    message.Content.Headers.TryAddWithoutValidation(header.Name, header.Value);
                }
            }

            // Only one Authorization header is set, in this precedence: Basic, then OAuth2 client
            // credentials, then the username/password token.
            if (request.BasicAuthentication?.Enabled == true)
            {
                var basic = request.BasicAuthentication;
                // The credentials are "user:password" in UTF-8, base64-encoded; for example user
                // "a" and password "b" give "YTpi".
                message.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes($"{basic.User}:{basic.Password}")));
            }
            else if (request.OAuth2Authentication?.Enabled == true)
            {
                var oauth = request.OAuth2Authentication;
                var form = new Dictionary<string, string> { ["grant_type"] = "client_credentials", ["client_id"] = oauth.ClientId ?? string.Empty, ["client_secret"] = oauth.ClientSecret ?? string.Empty };
                // A blank scope is left out of the form entirely.
                if (!string.IsNullOrWhiteSpace(oauth.Scope))
                {
                    form["scope"] = oauth.Scope;
                }

                // A token is fetched for every request with the same client, so it uses this
                // handler's credentials, client certificate and timeout.
                message.Headers.Authorization = new AuthenticationHeaderValue("Bearer", await GetAccessTokenAsync(client, oauth.TokenUrl, form));
            }
            else if (request.TokenUserNamePasswordAuthentication?.Enabled == true)
            {
                var token = request.TokenUserNamePasswordAuthentication;
                var form = new Dictionary<string, string> { ["grant_type"] = "password", ["username"] = token.User ?? string.Empty, ["password"] = token.Password ?? string.Empty };
                message.Headers.Authorization = new AuthenticationHeaderValue("Bearer", await GetAccessTokenAsync(client, token.TokenUrl, form));
            }

            // Timing starts after any token request and stops after the body is read, so
            // ResponseTime covers the main request plus its download.
            var stopwatch = Stopwatch.StartNew();
            using var response = await client.SendAsync(message);
            serverData.Result = await response.Content.ReadAsStringAsync();
            serverData.ResponseTime = stopwatch.ElapsedMilliseconds;
            // SendAsync returns non-success codes without throwing, so they are recorded as they
            // are.
            serverData.HttpStatusCode = response.StatusCode;
            // A 404 the configuration does not expect means the resource is not there.
            serverData.NotFound = response.StatusCode == HttpStatusCode.NotFound
                && webService.Response.ExpectedHttpStatusCodes?.Any(c => c.HttpStatusCode == HttpStatusCode.NotFound) != true;
        }
        catch (TaskCanceledException e) when (e.InnerException is TimeoutException)
        {
            // HttpClient reports its own timeout as a cancellation that wraps a TimeoutException.
            // Other cancellations fall through to the general catch.
            serverData.Timeout = true;
            serverData.Exception = e;
        }
        catch (Exception e)
        {
            logger.LogDebug(e, "Request to web service '{Name}' failed", webService.Name);
            // Every other failure lands here and is logged at debug level only. This includes a
            // rejected certificate, a failed token request and a client certificate that cannot be
            // loaded.
            serverData.InternalError = true;
            serverData.Exception = e;
        }

        // Attached after the try, so a call rejected for its certificate still reports the chain
        // it saw.
        serverData.Certificates = certificates;

        return serverData;
    }

    /// <summary>
    /// Posts the form to the token endpoint and returns its access_token.
    /// </summary>
    private static async Task<string> GetAccessTokenAsync(HttpClient client, string? tokenUrl, Dictionary<string, string> form)
    {
        using var response = await client.PostAsync(tokenUrl, new FormUrlEncodedContent(form));
        // A non-success token response throws here, and SendRequestAsync turns that into an
        // internal error.
        response.EnsureSuccessStatusCode();
        using var json = JsonDocument.Parse(await response.Content.ReadAsStringAsync());

        // GetProperty throws when access_token is absent; a JSON null value gives the explicit
        // exception.
        return json.RootElement.GetProperty("access_token").GetString()
            ?? throw new InvalidOperationException($"The token endpoint '{tokenUrl}' returned no access_token.");
    }

    /// <summary>
    /// The address with the query parameters appended; date-time parameters are generated now.
    /// </summary>
    private static string GetUri(WebServiceConfiguration webService)
    {
        var queryParams = webService.Request.QueryParams;
        // With no parameters the address is returned exactly as configured.
        if (queryParams.Count == 0)
        {
            return webService.Uri;
        }

        // Values are data-escaped, for example "a b&c" becomes "a%20b%26c". A date-time parameter
        // with a non-blank value is first generated from it using its UTC flag, format and time
        // zone.
        var query = string.Join("&", queryParams.Select(q => q.Name + "=" + Uri.EscapeDataString(
            q.IsDateTime && !string.IsNullOrWhiteSpace(q.Value) ? DateTimeGenerator.Parse(q.Value, q.IsUTC, q.Format, q.TimeZoneId) : q.Value)));

        // An address that already has a query, such as one ending in "?a=1", gets "&b=2" appended
        // instead of "?b=2".
        return webService.Uri + (webService.Uri.Contains('?') ? "&" : "?") + query;
    }

    /// <summary>
    /// A file is looked up from the content root; raw input is PEM or base64 PKCS#12.
    /// </summary>
    private X509Certificate2 LoadCertificate(CertificateAuth auth)
    {
        switch (auth.SourceType)
        {
            case CertificateSourceType.File:
                // A relative file name is resolved against the content root; an absolute one
                // replaces it, as Path.Combine does.
                return X509CertificateLoader.LoadPkcs12FromFile(Path.Combine(environment.ContentRootPath, auth.File ?? string.Empty), auth.CertificatePassword);
            case CertificateSourceType.Input:
                var input = auth.Input ?? string.Empty;
                // Text containing "-----BEGIN" is read as PEM. Anything else must be base64
                // PKCS#12, or FromBase64String throws.
                return input.Contains("-----BEGIN") ? X509Certificate2.CreateFromPem(input) : X509CertificateLoader.LoadPkcs12(Convert.FromBase64String(input), auth.CertificatePassword);
            default:
                // Any other source type falls back to a store lookup. The first match is used, and
                // OnlyValidCertificate limits the search to valid certificates.
                using (var store = new X509Store(auth.Store.Name, auth.Store.Location))
                {
                    store.Open(OpenFlags.ReadOnly);
                    var found = store.Certificates.Find(auth.Store.FindType, auth.Store.Value, auth.Store.OnlyValidCertificate);

                    return found.Count > 0 ? found[0] : throw new InvalidOperationException($"No certificate found in {auth.Store.Location}/{auth.Store.Name} by {auth.Store.FindType} '{auth.Store.Value}'.");
                }
        }
    }

    /// <summary>
    /// The server's chain, leaf first. The leaf carries the TLS policy errors.
    /// </summary>
    private static List<ServerDataCertificate> GetCertificates(X509Certificate2 certificate, X509Chain? chain, SslPolicyErrors errors)
    {
        // Without a built chain, the leaf alone is reported with no status entries.
        var elements = chain?.ChainElements.Count > 0
            ? chain.ChainElements.Select(e => (e.Certificate, Status: e.ChainElementStatus.Select(s => s.StatusInformation.Trim()).ToList())).ToList()
            : [(certificate, new List<string>())];

        // The leaf counts as verified only with no chain status and no policy errors; the other
        // elements are judged by their own status alone. For example, a name mismatch gives the
        // leaf Errors starting with "RemoteCertificateNameMismatch" and CertificateVerified false,
        // while the issuers can stay verified.
        return [.. elements.Select((e, i) => new ServerDataCertificate
        {
            CommonName = e.Certificate.GetNameInfo(X509NameType.SimpleName, false),
            Issuer = e.Certificate.Issuer,
            FriendlyName = e.Certificate.FriendlyName,
            NotBefore = e.Certificate.NotBefore,
            NotAfter = e.Certificate.NotAfter,
            Thumbprint = e.Certificate.Thumbprint,
            SignatureAlgorithm = e.Certificate.SignatureAlgorithm.FriendlyName,
            CertificateArchived = e.Certificate.Archived,
            CertificateVerified = e.Status.Count == 0 && (i > 0 || errors == SslPolicyErrors.None),
            SslPolicyErrors = i == 0 ? errors : SslPolicyErrors.None,
            Errors = i == 0 && errors != SslPolicyErrors.None ? [errors.ToString(), .. e.Status] : e.Status
        })];
    }

    public void UpdateCertificatesInMemory(MonitorUnionType message)
    {
        var ws = message.WebServiceMonitoringType;
        if (ws?.ServerData?.Certificates is { Count: > 0 } certificates)
        {
            // Replaces any earlier list for the same key. A message without certificates leaves
            // the stored list as it was, so the last chain seen stays.
            _certificates[Key(ws.Application.ApplicationId, ws.Name)] = certificates;
        }
    }

    /// <summary>
    /// An unknown key gives a new empty list, not null.
    /// </summary>
    public List<ServerDataCertificate> GetCertificatesFromMemory(int applicationId, string name)
        => _certificates.TryGetValue(Key(applicationId, name), out var certificates) ? certificates : [];

    /// <summary>
    /// False when nothing was stored under that key.
    /// </summary>
    public bool RemoveCertificatesFromMemory(int applicationId, string name) => _certificates.TryRemove(Key(applicationId, name), out _);

    public IEnumerable<string> GetAllCertificateKeys() => _certificates.Keys;

    public void ClearAllCertificatesFromMemory() => _certificates.Clear();

    /// <summary>
    /// A null name gives a key such as "3_".
    /// </summary>
    private static string Key(int applicationId, string? name) => $"{applicationId}_{name}";
}
