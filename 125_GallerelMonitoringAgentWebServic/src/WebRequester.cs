/*
 * Polls a configured web service endpoint through HttpWebRequest and packs the outcome into
 * ServerData: body, status code, elapsed milliseconds, the server certificates it captured and
 * failure flags. SendRequest repeats Send while the result is an InternalError. Send builds a
 * fresh request, adds credentials, a client certificate, headers and one Authorization scheme,
 * then writes the body and reads the answer. The TLS validation callback fills a local certificate
 * list through GetCertificates, and Send copies that list into the result after the try block.
 * GetAccessToken and LoadCertificate throw on failure, and Send turns those exceptions into flags.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.Loggers;
using Gallerel.MonitoringAgent.WebServices.Models;
using Newtonsoft.Json.Linq;

namespace Gallerel.MonitoringAgent.WebServices
{
    /// <summary>
    /// Sends the request a web service configuration describes and reports what came back. Failures
    /// are reported in the flags of ServerData, never thrown.
    /// </summary>
    public class WebRequester : Log4NetLogger
    {
        public WebRequester(ref IServiceSettings settings) : base(ref settings)
        {
        }

        /// <summary>
        /// A request that fails before any answer (InternalError) is sent again, up to tries more
        /// times; a timeout or an answer of any status is reported at once.
        /// </summary>
        public ServerData SendRequest(WebService webService, int tries)
        {
            var serverData = Send(webService);
            // The first send is outside the loop, so tries counts extra attempts: tries 2 gives at
            // most three sends, while 0 or a negative value gives exactly one. MissingCert and
            // Timeout results leave InternalError unset, so the loop ends on them.
            for (var attempt = 0; serverData.InternalError && attempt < tries; attempt++)
            {
                serverData = Send(webService);
            }

            return serverData;
        }

        private ServerData Send(WebService webService)
        {
            var request = webService.Request;
            var serverData = new ServerData();
            // Written by the certificate validation callback during the handshake. It stays null
            // when no handshake happens, when evaluation is off, or when the callback gets no
            // certificate.
            List<ServerDataCertificate> certificates = null;
            HttpWebRequest http = null;

            try
            {
                var uri = new Uri(webService.GeneratedURI);

                // A required certificate on a plain HTTP address is a missing certificate; nothing
                // is sent.
                if (request.HttpsForce && uri.Scheme != Uri.UriSchemeHttps)
                {
                    serverData.MissingCert = true;
                    return serverData;
                }

                // Seconds become milliseconds with a fallback: Timeout 30 gives 30000, while 0 or
                // a negative value gives 120000. The same value bounds the connect, the stream
                // reads and writes, and any token request.
                var timeout = (int)TimeSpan.FromSeconds(request.Timeout > 0 ? request.Timeout : 120).TotalMilliseconds;
                http = (HttpWebRequest)WebRequest.Create(uri);
                http.Method = string.IsNullOrWhiteSpace(request.Method) ? "GET" : request.Method.Trim().ToUpperInvariant();
                http.Timeout = timeout;
                http.ReadWriteTimeout = timeout;
                // A new connection for every poll, so the server certificate is seen (and rated) on
                // each one and the response time always includes the connect.
                http.KeepAlive = false;
                // Each request has a connection group of its own, closed when it ends: Mono keeps a
                // timed-out connection in its group, and two of them would use up the host's
                // connection limit for every later request.
                http.ConnectionGroupName = Guid.NewGuid().ToString("N");
                // The certificate list is built before the accept decision is returned, so it is
                // recorded even when the handshake is rejected. A rejection makes sending throw,
                // and that exception lands in one of the catches below.
                http.ServerCertificateValidationCallback = (sender, certificate, chain, errors) =>
                {
                    if (request.HttpsEvaluateCertificate && certificate != null)
                    {
                        certificates = GetCertificates(new X509Certificate2(certificate), chain, errors);
                    }

                    return errors == SslPolicyErrors.None || request.HttpsAllowInvalid;
                };

                // NetworkCredential gets the domain only when the user's domain part is non-empty,
                // so a bare user name is sent without one.
                if (request.Impersonation != null && request.Impersonation.Enabled && request.Impersonation.DomainUser != null)
                {
                    var domain = request.Impersonation.DomainUser.GetDomain();
                    http.Credentials = string.IsNullOrEmpty(domain)
                        ? new NetworkCredential(request.Impersonation.DomainUser.GetUser(), (string)request.Impersonation.Password)
                        : new NetworkCredential(request.Impersonation.DomainUser.GetUser(), (string)request.Impersonation.Password, domain);
                }

                if (request.CertificateAuthentication != null && request.CertificateAuthentication.Enabled)
                {
                    http.ClientCertificates.Add(LoadCertificate(request.CertificateAuthentication));
                }

                // Headers are set before authentication. An Authorization header given here is
                // therefore replaced when one of the schemes below is enabled, and a Content-Type
                // given here wins over the default chosen for the body.
                foreach (var header in request.Headers ?? new List<RequestHeader>())
                {
                    SetHeader(http, header.Name, header.Value);
                }

                // Only one scheme is applied, by precedence: Basic, then OAuth2 client
                // credentials, then the password grant. Basic encodes "user:password" as UTF-8 and
                // then base64.
                if (request.BasicAuthentication != null && request.BasicAuthentication.Enabled)
                {
                    var basic = request.BasicAuthentication;
                    http.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(basic.User + ":" + (string)basic.Password));
                }
                else if (request.OAuth2Authentication != null && request.OAuth2Authentication.Enabled)
                {
                    var oauth = request.OAuth2Authentication;
                    var form = "grant_type=client_credentials&client_id=" + Uri.EscapeDataString(oauth.ClientId ?? string.Empty) + "&client_secret=" + Uri.EscapeDataString((string)oauth.ClientSecret ?? string.Empty);
                    if (!string.IsNullOrWhiteSpace(oauth.Scope))
                    {
                        form += "&scope=" + Uri.EscapeDataString(oauth.Scope);
                    }

                    // The token is fetched anew on every Send, retries included. Any failure there
                    // throws into the general catch and marks an InternalError.
                    http.Headers[HttpRequestHeader.Authorization] = "Bearer " + GetAccessToken(oauth.TokenUrl, form, timeout);
                }
                else if (request.TokenUserNamePasswordAuthentication != null && request.TokenUserNamePasswordAuthentication.Enabled)
                {
                    var token = request.TokenUserNamePasswordAuthentication;
                    var form = "grant_type=password&username=" + Uri.EscapeDataString(token.User ?? string.Empty) + "&password=" + Uri.EscapeDataString((string)token.Password ?? string.Empty);
                    http.Headers[HttpRequestHeader.Authorization] = "Bearer " + GetAccessToken(token.TokenUrl, form, timeout);
                }

                // Started after any token request, so ResponseTime covers only writing the body
                // and reading the main answer.
                var stopwatch = Stopwatch.StartNew();

                if (!string.IsNullOrEmpty(request.Body))
                {
                    // An empty ContentType means no header supplied one: SOAP bodies default to
                    // XML, anything else to JSON.
                    if (string.IsNullOrEmpty(http.ContentType))
                    {
                        http.ContentType = request.IsSoapRequest ? "text/xml; charset=utf-8" : "application/json; charset=utf-8";
                    }

                    var body = Encoding.UTF8.GetBytes(request.Body);
                    using (var stream = http.GetRequestStream())
                    {
                        stream.Write(body, 0, body.Length);
                    }
                }

                HttpWebResponse response;
                try
                {
                    response = (HttpWebResponse)http.GetResponse();
                }
                catch (WebException e) when (e.Status == WebExceptionStatus.ProtocolError && e.Response != null)
                {
                    // An answer with an error status is still an answer, rated by the expected
                    // status codes.
                    response = (HttpWebResponse)e.Response;
                }

                // The whole body is read before the time is taken, so ResponseTime includes the
                // download. Status and text are kept for error statuses too.
                using (response)
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    serverData.Result = reader.ReadToEnd();
                    serverData.HttpStatusCode = response.StatusCode;
                }

                serverData.ResponseTime = stopwatch.ElapsedMilliseconds;
            }
            catch (WebException e) when (e.Status == WebExceptionStatus.Timeout)
            {
                // A timeout leaves InternalError unset, so SendRequest does not retry it, and no
                // log entry is written.
                serverData.Timeout = true;
                serverData.Exception = e;
            }
            catch (Exception e)
            {
                // Traced only: the work item reports the failure.
                Log("Request to web service '" + webService.Name + "' failed: " + e.Message);

                serverData.InternalError = true;
                serverData.Exception = e;
            }
            finally
            {
                // Skipped when http was never created, as with an invalid URI or the forced-HTTPS
                // early return.
                http?.ServicePoint.CloseConnectionGroup(http.ConnectionGroupName);
            }

            // Set after the try, so certificates gathered during a handshake survive a later
            // timeout or failure.
            serverData.Certificates = certificates;

            return serverData;
        }

        /// <summary>
        /// Headers that HttpWebRequest keeps as properties are set through them.
        /// </summary>
        private static void SetHeader(HttpWebRequest http, string name, string value)
        {
            // Names are matched case-insensitively after trimming. HttpWebRequest rejects these
            // restricted headers through its Headers collection, so they go through properties.
            // Connection is dropped because Send sets KeepAlive itself.
            switch ((name ?? string.Empty).Trim().ToLowerInvariant())
            {
                case "content-type": http.ContentType = value; break;
                case "accept": http.Accept = value; break;
                case "user-agent": http.UserAgent = value; break;
                case "referer": http.Referer = value; break;
                case "host": http.Host = value; break;
                case "connection": break;
                default: http.Headers[name] = value; break;
            }
        }

        /// <summary>
        /// Posts the form to the token endpoint and returns its access_token.
        /// </summary>
        private static string GetAccessToken(string tokenUrl, string form, int timeout)
        {
            var http = (HttpWebRequest)WebRequest.Create(tokenUrl);
            http.Method = "POST";
            http.Timeout = timeout;
            http.ContentType = "application/x-www-form-urlencoded";
            var body = Encoding.UTF8.GetBytes(form);
            using (var stream = http.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }

            using (var response = http.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                // An error status makes GetResponse throw a WebException, and non-JSON text makes
                // Parse throw; either one reaches Send's general catch. A missing access_token
                // yields null and is reported below.
                var token = (string)JObject.Parse(reader.ReadToEnd())["access_token"];
                return token ?? throw new InvalidOperationException("The token endpoint '" + tokenUrl + "' returned no access_token.");
            }
        }

        /// <summary>
        /// A file is looked up beside the agent; raw input is a base64 certificate (PKCS#12 or DER)
        /// or PEM text.
        /// </summary>
        private static X509Certificate2 LoadCertificate(CertificateAuth auth)
        {
            switch (auth.SourceType)
            {
                case SourceType.File:
                    // Path.Combine returns auth.File unchanged when it is already rooted, so
                    // absolute paths work as well as paths relative to the agent.
                    return new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, auth.File ?? string.Empty), (string)auth.CertificatePassword);
                case SourceType.Input:
                    var input = auth.Input ?? string.Empty;
                    // The PEM marker decides the format. PEM text is passed as ASCII bytes without
                    // a password; anything else must be base64 and is opened with the password, so
                    // invalid base64 throws FormatException.
                    return input.Contains("-----BEGIN")
                        ? new X509Certificate2(Encoding.ASCII.GetBytes(input))
                        : new X509Certificate2(Convert.FromBase64String(input), (string)auth.CertificatePassword);
                default:
                    // Every other source type reads a certificate store and returns the first
                    // match. OnlyValidCertificate limits matches to certificates that pass
                    // validation, and the store is closed even when nothing is found.
                    var store = new X509Store(auth.Store.Name, auth.Store.Location);
                    try
                    {
                        store.Open(OpenFlags.ReadOnly);
                        var found = store.Certificates.Find(auth.Store.FindType, auth.Store.Value, auth.Store.OnlyValidCertificate);
                        return found.Count > 0 ? found[0] : throw new InvalidOperationException($"No certificate found in {auth.Store.Location}/{auth.Store.Name} by {auth.Store.FindType} '{auth.Store.Value}'.");
                    }
                    finally
                    {
                        store.Close();
                    }
            }
        }

        /// <summary>
        /// The server's chain, leaf first. The leaf carries the TLS policy errors. Mono leaves the
        /// status of an element it did not verify null.
        /// </summary>
        private static List<ServerDataCertificate> GetCertificates(X509Certificate2 certificate, X509Chain chain, SslPolicyErrors errors)
        {
            // With a built chain, each element keeps its trimmed status messages. Without one,
            // only the leaf is listed, with no statuses.
            var elements = chain != null && chain.ChainElements.Count > 0
                ? chain.ChainElements.Cast<X509ChainElement>().Select(e => new { e.Certificate, Status = (e.ChainElementStatus ?? new X509ChainStatus[0]).Select(s => s.StatusInformation.Trim()).ToList() }).ToList()
                : new[] { new { Certificate = certificate, Status = new List<string>() } }.ToList();

            // Policy errors belong to the connection, so only index 0 gets them. Example: a leaf
            // with empty chain status but a host name mismatch gets CertificateVerified false and
            // Errors ["RemoteCertificateNameMismatch"], while an intermediate with empty status is
            // verified and has no errors.
            return elements.Select((e, i) => new ServerDataCertificate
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
                Errors = i == 0 && errors != SslPolicyErrors.None ? new[] { errors.ToString() }.Concat(e.Status).ToList() : e.Status
            }).ToList();
        }
    }
}
