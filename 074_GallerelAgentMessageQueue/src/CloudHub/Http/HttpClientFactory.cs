using System.Net;

namespace Gallerel.Agent.MessageQueue.CloudHub.Http
{
    /// <summary>
    /// Factory class for creating HttpClient and HttpRequestMessage instances with centralized configuration.
    /// Supports proxy configuration and timeout settings.
    /// </summary>
    internal static class HttpClientFactory
    {
        /// <summary>
        /// Creates a configured HttpClient instance with optional proxy support.
        /// </summary>
        /// <param name="timeoutSeconds">Optional timeout in seconds. If null, uses default timeout.</param>
        /// <param name="useProxy">Whether to use proxy for requests.</param>
        /// <param name="proxyUri">The proxy URI to use.</param>
        /// <param name="proxyPort">The proxy port to use.</param>
        /// <param name="proxyCredential">The credentials for proxy authentication.</param>
        /// <returns>A configured HttpClient instance with proxy and timeout settings applied.</returns>
        public static HttpClient CreateClient(int? timeoutSeconds = null, bool useProxy = false, string? proxyUri = null, int? proxyPort = null, ICredentials? proxyCredential = null)
        {
            var handler = new HttpClientHandler();

            // Configure proxy if needed
            if (useProxy && !string.IsNullOrEmpty(proxyUri))
            {
                var proxyAddress = proxyPort.HasValue
                    ? $"{proxyUri}:{proxyPort.Value}"
                    : proxyUri;

                // With useProxy true but an empty proxyUri, the handler keeps its default proxy
                // behaviour.
                handler.Proxy = new WebProxy(proxyAddress)
                {
                    Credentials = proxyCredential
                };
                handler.UseProxy = true;
            }

            // The handler is owned by the client and is released when the caller disposes the
            // client.
            var client = new HttpClient(handler);

            // Apply timeout from parameter, or use default
            if (timeoutSeconds.HasValue)
            {
                client.Timeout = TimeSpan.FromSeconds(timeoutSeconds.Value);
            }
            else
            {
                // 100 seconds matches the HttpClient default, so setting it explicitly only keeps
                // the value fixed here.
                client.Timeout = TimeSpan.FromSeconds(100);
            }

            return client;
        }

        /// <summary>
        /// Creates an HttpRequestMessage with common configuration including authentication headers.
        /// </summary>
        /// <param name="method">The HTTP method to use.</param>
        /// <param name="requestUri">The request URI.</param>
        /// <param name="content">Optional request content.</param>
        /// <param name="authorizationHeader">Optional authorization header value.</param>
        /// <param name="customHeaders">Optional dictionary of custom headers to add.</param>
        /// <returns>A configured HttpRequestMessage instance.</returns>
        public static HttpRequestMessage CreateRequest(
            HttpMethod method,
            string requestUri,
            string? content = null,
            string? authorizationHeader = null,
            Dictionary<string, string>? customHeaders = null)
        {
            var request = new HttpRequestMessage(method, requestUri);

            // Add content if provided
            if (!string.IsNullOrEmpty(content))
            {
                // Null and empty content both produce a request with no body and no content type.
                request.Content = new StringContent(content, System.Text.Encoding.UTF8, "application/json");
            }

            // Add authorization header if provided
            if (!string.IsNullOrEmpty(authorizationHeader))
            {
                // Added without validation so schemes such as a lowercase "bearer" are sent
                // exactly as given.
                request.Headers.TryAddWithoutValidation("Authorization", authorizationHeader);
            }

            // Add custom headers if provided
            if (customHeaders != null)
            {
                foreach (var header in customHeaders)
                {
                    // Headers with an empty name or value are skipped; Add validates the rest and
                    // throws on a malformed name.
                    if (!string.IsNullOrEmpty(header.Key) && !string.IsNullOrEmpty(header.Value))
                    {
                        request.Headers.Add(header.Key, header.Value);
                    }
                }
            }

            return request;
        }
    }
}
