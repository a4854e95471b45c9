using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

using Microsoft.Azure.Relay;

namespace Gallerel.MonitoringAgent.IBMMQHost
{
    internal sealed partial class RelayProxy
    {
        private const long MaxRequestBodyBytes = 64L * 1024 * 1024;

        /// <summary>
        /// Forwards one relayed request to the local WCF endpoint: the hybrid connection's entity
        /// path is taken off the front of the path, the body and end-to-end headers go along, and the
        /// local answer (status, headers, body) is written back to the relay.
        /// </summary>
        private async Task ProcessRequestAsync(RelayedHttpListenerContext ctx)
        {
            var request = ctx.Request;
            var path = (request.Url.AbsolutePath ?? string.Empty).TrimStart('/');
            var entityPath = string.IsNullOrEmpty(_entityPath) ? null : _entityPath.Trim('/');

            if (entityPath != null && path.StartsWith(entityPath, StringComparison.OrdinalIgnoreCase) && HasSegmentBoundary(path, entityPath.Length))
                path = path.Substring(entityPath.Length);

            var upstreamUri = new UriBuilder(new Uri(_localBaseUri, CollapseSlashes(path).TrimStart('/'))) { Query = request.Url.Query.TrimStart('?') }.Uri;
            var method = request.HttpMethod ?? "GET";

            try
            {
                var body = await BufferRequestBodyAsync(request.InputStream, MaxRequestBodyBytes).ConfigureAwait(false);
                using (body.Buffer)
                using (var requestMessage = new HttpRequestMessage(new HttpMethod(method), upstreamUri))
                {
                    var hasBody = body.Length > 0 && MethodAllowsBody(method);
                    if (hasBody)
                        requestMessage.Content = new ByteArrayContent(body.Buffer.ToArray());

                    foreach (var key in request.Headers.AllKeys)
                    {
                        var values = request.Headers.GetValues(key);
                        if (values == null || IsHopByHopHeader(key) || string.Equals(key, "Host", StringComparison.OrdinalIgnoreCase))
                            continue;

                        if (!IsContentHeader(key))
                            requestMessage.Headers.TryAddWithoutValidation(key, values);
                        else if (hasBody && !string.Equals(key, "Content-Length", StringComparison.OrdinalIgnoreCase))
                            requestMessage.Content.Headers.TryAddWithoutValidation(key, values);
                    }

                    using (var response = await _httpClient.SendAsync(requestMessage, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false))
                    {
                        ctx.Response.StatusCode = response.StatusCode;
                        foreach (var header in response.Headers)
                            if (!IsHopByHopHeader(header.Key))
                                ctx.Response.Headers[header.Key] = string.Join(",", header.Value);
                        foreach (var header in response.Content.Headers)
                            ctx.Response.Headers[header.Key] = string.Join(",", header.Value);

                        using (var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                            await stream.CopyToAsync(ctx.Response.OutputStream).ConfigureAwait(false);
                    }
                }

                await ctx.Response.CloseAsync().ConfigureAwait(false);
            }
            catch (RequestBodyTooLargeException ex)
            {
                await WritePlainTextResponseAsync(ctx, HttpStatusCode.RequestEntityTooLarge, ex.Message).ConfigureAwait(false);
            }
            catch (TaskCanceledException ex)
            {
                _log.Error($"Proxy timeout for {method} {request.Url.AbsolutePath}", ex);
                await WritePlainTextResponseAsync(ctx, HttpStatusCode.GatewayTimeout, "Proxy timeout").ConfigureAwait(false);
            }
        }
    }
}
